using System;
using System.Windows.Forms;

namespace CompartilhadorWelteRia
{
    internal static class Program
    {
        /// <summary>
        /// Shows the sign-in dialog; exit status 0 when its DialogResult is OK, 1 otherwise.
        /// </summary>
        [STAThread]
        private static int Main()
        {
            using (LoginForm login = new LoginForm())
            {
                return login.ShowDialog() == DialogResult.OK ? 0 : 1;
            }
        }
    }
}
