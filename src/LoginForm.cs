/*
 * Shows a modal sign-in dialog whose DialogResult tells the caller whether to open the utility.
 * Pressing Enter in the password box or clicking Entrar runs TryLogin, which compares the typed
 * values with two constants. A match closes the dialog with OK, and the third failure closes it
 * with Cancel after a warning.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Drawing;
using System.Management;
using System.Windows.Forms;

namespace CompartilhadorWelteRia
{
    internal sealed class LoginForm : Form
    {
        private const string ProgramAccessUser = "Suporte";
        private const string ProgramAccessPassword = "<PROGRAM_ACCESS_PASSWORD>";

        private TextBox txtUser;
        private TextBox txtPassword;
        private Button btnEnter;
        private Button btnCancel;
        /// <summary>
        /// Counts failed tries for this form's lifetime and is never reset, so failures add up
        /// until the third.
        /// </summary>
        private int attempts;

        public LoginForm()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            this.Text = "Acesso ao Compartilhador";
            StartPosition = FormStartPosition.CenterScreen;
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ClientSize = new Size(420, 190);
            this.Font = new Font("Segoe UI", 9F);

            TableLayoutPanel layout = new TableLayoutPanel();
            layout.Dock = DockStyle.Fill;
            layout.Padding = new Padding(16);
            layout.ColumnCount = 2;
            layout.RowCount = 4;
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100F));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
            this.Controls.Add(layout);

            Label info = new Label();
            info.Text = "Informe o usuario de suporte para abrir este utilitario.";
            info.AutoSize = true;
            info.Margin = new Padding(0, 0, 0, 12);
            layout.Controls.Add(info, 0, 0);
            layout.SetColumnSpan(info, 2);

            Label lblUser = new Label();
            lblUser.Text = "Usuario:";
            lblUser.AutoSize = true;
            lblUser.Anchor = AnchorStyles.Left;
            lblUser.Margin = new Padding(0, 0, 8, 8);
            layout.Controls.Add(lblUser, 0, 1);

            txtUser = new TextBox();
            txtUser.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            txtUser.Margin = new Padding(0, 0, 0, 8);
            txtUser.Text = ProgramAccessUser;
            layout.Controls.Add(txtUser, 1, 1);

            Label lblPassword = new Label();
            lblPassword.Text = "Senha:";
            lblPassword.AutoSize = true;
            lblPassword.Anchor = AnchorStyles.Left;
            lblPassword.Margin = new Padding(0, 0, 8, 8);
            layout.Controls.Add(lblPassword, 0, 2);

            txtPassword = new TextBox();
            txtPassword.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            txtPassword.Margin = new Padding(0, 0, 0, 8);
            txtPassword.UseSystemPasswordChar = true;
            txtPassword.KeyDown += TxtPassword_KeyDown;
            layout.Controls.Add(txtPassword, 1, 2);

            FlowLayoutPanel buttons = new FlowLayoutPanel();
            buttons.FlowDirection = FlowDirection.RightToLeft;
            buttons.Dock = DockStyle.Fill;
            buttons.AutoSize = true;
            layout.Controls.Add(buttons, 0, 3);
            layout.SetColumnSpan(buttons, 2);

            btnEnter = new Button();
            btnEnter.Text = "Entrar";
            btnEnter.AutoSize = true;
            btnEnter.Click += BtnEnter_Click;
            buttons.Controls.Add(btnEnter);

            btnCancel = new Button();
            btnCancel.Text = "Cancelar";
            btnCancel.AutoSize = true;
            btnCancel.Click += delegate(object sender, EventArgs args)
            {
                DialogResult = DialogResult.Cancel;
                Close();
            };
            buttons.Controls.Add(btnCancel);

            AcceptButton = btnEnter;
            CancelButton = btnCancel;
        }

        private void TxtPassword_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                TryLogin();
                e.Handled = true;
                e.SuppressKeyPress = true;
            }
        }

        private void BtnEnter_Click(object sender, EventArgs e)
        {
            TryLogin();
        }

        private void TryLogin()
        {
            // The user name is trimmed and compared ignoring case, so " suporte " matches, while
            // the password is compared exactly and untrimmed.
            string user = (txtUser.Text ?? string.Empty).Trim();
            string password = txtPassword.Text ?? string.Empty;

            if (string.Equals(user, ProgramAccessUser, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(password, ProgramAccessPassword, StringComparison.Ordinal))
            {
                DialogResult = DialogResult.OK;
                Close();
                return;
            }

            attempts++;
            // With a limit of 3, the first two failures show a retry warning and the third closes
            // the dialog.
            if (attempts >= 3)
            {
                MessageBox.Show("Acesso negado. O programa sera fechado.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                DialogResult = DialogResult.Cancel;
                Close();
                return;
            }

            MessageBox.Show("Usuario ou senha incorretos.", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            txtPassword.Clear();
            txtPassword.Focus();
        }
    }
}
