using System.Windows;
using soldaNix.Classes;

namespace soldaNix.Dialog
{
    /// <summary>
    /// Signs a user in: DialogResult true once UserSession.CurrentUser is set. The dialog stays
    /// open after a failed try.
    /// </summary>
    public partial class LoginDialog : Window
    {
        public LoginDialog()
        {
            InitializeComponent();
            txtUsername.Focus();
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            string userName = txtUsername.Text.Trim();
            if (userName == "" || txtPassword.Password == "")
            {
                new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("EnterUsernameAndPassword")).ShowDialog();
                return;
            }

            AppUsersTbl user = Database.GetInstance().AuthenticateAppUser(userName, txtPassword.Password);
            if (user == null)
            {
                new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("LoginFailed")).ShowDialog();
                txtPassword.Clear();
                txtPassword.Focus();
                return;
            }
            UserSession.CurrentUser = user;

            // Only the first account can still have the default password: AppUserDialog refuses
            // it, and asks for a new one here. Without a new password the sign-in is not completed.
            if (user.AppUserName == "admin" && txtPassword.Password == "admin")
            {
                AppUserDialog changePassword = new AppUserDialog(user.AppUserID) { changePasswordMode = true };
                changePassword.ShowDialog();
                if (!changePassword.PasswordChanged)
                {
                    UserSession.CurrentUser = null;
                    return;
                }
            }

            DialogResult = true;
        }
    }
}
