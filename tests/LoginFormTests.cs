/*
 * Tests run the sign-in dialog end to end, showing it modally either directly or through the
 * assembly entry point while a WinForms timer feeds it scripted steps. On each tick the timer
 * closes any warning box and records its text into the shared warnings list, posts the next step
 * to the dialog, or closes a dialog that outlasted its steps and flags it. Steps find controls by
 * walking the control tree. Assertions then check the dialog result or exit status and the
 * warnings in the order they appeared.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace CompartilhadorWelteRia.Tests
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, so two tests never share
    /// Application.OpenForms at once.
    /// </summary>
    [Collection("WinForms")]
    public class LoginFormTests
    {
        // The password constant as src/LoginForm.cs holds it.
        private const string Password = "<PROGRAM_ACCESS_PASSWORD>";
        private const string Wrong = "Usuario ou senha incorretos.";

        /// <summary>
        /// Drive's timer fills this; xUnit builds a new instance per test, so each test starts with
        /// it empty.
        /// </summary>
        private readonly List<string> warnings = new List<string>();

        [Fact]
        public void StartShowsTheDialogAndExitsZeroAfterSigningInWithEnter()
        {
            string seen = null;
            object status = Drive(() => typeof(LoginForm).Assembly.EntryPoint.Invoke(null, null), login =>
            {
                TextBox password = Box(login, true);
                // Records the state before any edit: title, placement, prefilled user, empty
                // password and its masking.
                seen = string.Join("|", login.Text, login.StartPosition, Box(login, false).Text, password.Text, password.UseSystemPasswordChar);
                password.Text = Password;
                // Enter is first offered to key preprocessing, so the dialog's accept button acts
                // on it.
                Press(password, Keys.Enter);
            });

            Assert.Equal("Acesso ao Compartilhador|CenterScreen|Suporte||True", seen);
            Assert.Equal(0, status);
            Assert.Empty(warnings);
        }

        [Fact]
        public void SignInTrimsTheUserIgnoringItsCaseButTakesThePasswordExactly()
        {
            // The lowercased password fails once with a warning, then the padded lowercase user
            // with the exact password is accepted.
            DialogResult result = ShowDialog(
                login => SignIn(login, " suporte ", Password.ToLowerInvariant()),
                login => SignIn(login, " suporte ", Password));

            Assert.Equal(new[] { Wrong }, warnings);
            Assert.Equal(DialogResult.OK, result);
        }

        [Fact]
        public void WrongSignInsWarnClearAndAddUpUntilTheThirdCancels()
        {
            string afterFirst = null;
            DialogResult result = ShowDialog(
                login => SignIn(login, "Suporte2", Password),
                login =>
                {
                    // After a failed attempt the password box is expected empty and focused,
                    // giving "|True".
                    afterFirst = Box(login, true).Text + "|" + (login.ActiveControl == Box(login, true));
                    SignIn(login, "Suporte", string.Empty);
                },
                login => SignIn(login, "Suporte", Password + " "));

            Assert.Equal("|True", afterFirst);
            Assert.Equal(new[] { Wrong, Wrong, "Acesso negado. O programa sera fechado." }, warnings);
            Assert.Equal(DialogResult.Cancel, result);
        }

        [Fact]
        public void CancelarAndEscCancel()
        {
            Assert.Equal(DialogResult.Cancel, ShowDialog(login => Click(login, "Cancelar")));
            // Main maps Cancel to exit status 1.
            Assert.Equal(1, Drive(() => typeof(LoginForm).Assembly.EntryPoint.Invoke(null, null), login => Press(Box(login, true), Keys.Escape)));
            Assert.Empty(warnings);
        }

        private DialogResult ShowDialog(params Action<LoginForm>[] steps)
        {
            using (LoginForm login = new LoginForm())
            {
                return Drive(login.ShowDialog, steps);
            }
        }

        // Runs show while a timer closes each warning box, keeping its text, or else takes the
        // next step on the open dialog; fails when the dialog outlasts the steps.
        private T Drive<T>(Func<T> show, params Action<LoginForm>[] steps)
        {
            Queue<Action<LoginForm>> pending = new Queue<Action<LoginForm>>(steps);
            bool leftOpen = false;
            // This timer ticks on the UI thread, so it keeps firing inside the modal loop that
            // show runs.
            using (Timer timer = new Timer { Interval = 300 })
            {
                timer.Tick += delegate
                {
                    // Any open form that is not a LoginForm is taken to be the warning box.
                    Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(f => !(f is LoginForm));
                    LoginForm login = Application.OpenForms.OfType<LoginForm>().FirstOrDefault();
                    if (box != null)
                    {
                        // Mono's message box keeps its text in this field.
                        warnings.Add((string)box.GetType().GetField("msgbox_text", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(box));
                        box.Close();
                    }
                    else if (login != null && pending.Count > 0)
                    {
                        Action<LoginForm> step = pending.Dequeue();
                        // Posting the step lets this tick return before the step runs, so later
                        // ticks can reach any warning box the step opens.
                        login.BeginInvoke((Action)(() => step(login)));
                    }
                    else if (login != null)
                    {
                        // Set before closing so the assertion after show fails instead of the test
                        // hanging.
                        leftOpen = true;
                        login.Close();
                    }
                };
                timer.Start();
                T result = show();
                Assert.False(leftOpen, "The dialog outlasted the steps.");
                return result;
            }
        }

        private static void SignIn(LoginForm login, string user, string password)
        {
            Box(login, false).Text = user;
            Box(login, true).Text = password;
            Click(login, "Entrar");
        }

        // Hands a key down to the control as the message loop does: key preprocessing first
        // (AcceptButton, CancelButton), then the control itself.
        private static void Press(Control control, Keys key)
        {
            // 0x100 is WM_KEYDOWN, with the key code as its wParam.
            Message message = Message.Create(control.Handle, 0x100, (IntPtr)key, IntPtr.Zero);
            if (control.PreProcessControlMessage(ref message) != PreProcessControlState.MessageProcessed)
            {
                // WndProc is protected, so it is reached by reflection when preprocessing leaves
                // the key unhandled.
                typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { message });
            }
        }

        private static IEnumerable<Control> All(Control parent)
        {
            // Flattens the tree depth-first, each control before its own children.
            return parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));
        }

        private static TextBox Box(LoginForm login, bool password)
        {
            // Single throws unless exactly one text box matches, so the form must hold one masked
            // and one unmasked box.
            return All(login).OfType<TextBox>().Single(t => t.UseSystemPasswordChar == password);
        }

        private static void Click(LoginForm login, string text)
        {
            // Buttons are found by caption, which must be unique, and PerformClick raises Click as
            // a user click would.
            All(login).OfType<Button>().Single(b => b.Text == text).PerformClick();
        }
    }
}
