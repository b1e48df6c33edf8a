/*
 * Asks the signed-in user to re-enter their password and reports the outcome through DialogResult.
 * The constructor takes the user id from UserSession. BtnOK_Click checks the typed password with
 * AuthenticateAppUser under the session's user name. Only a match sets DialogResult to true;
 * Cancel, Escape or closing the window leave it unset.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using SQLite;
using soldaNix.Classes;

namespace soldaNix.Dialog
{
    /// <summary>
    /// Interaction logic for AppUserPassword.xaml
    /// </summary>
    public partial class AppUserPassword : Window
    {
        // General
        public Database beldalixDB;
        public SQLiteConnection beldalixDBConn;

        // Data
        public int userID = 0;

        /// <summary>
        /// The password is checked against whoever is signed in. An id of 0 is rejected straight
        /// away: the dialog closes as soon as it is shown, so ShowDialog returns false.
        /// </summary>
        public AppUserPassword()
        {
            InitializeComponent();
            beldalixDB = Database.GetInstance();

            // userID only gates the constructor check and Window_Loaded; authentication reads the
            // name from the session instead.
            userID = UserSession.CurrentUser.AppUserID;
            if(userID == 0)
            {
                MessageBox.Show("Invalid User ID", "User Password", MessageBoxButton.OK, MessageBoxImage.Error);
                Loaded += (s, e) => this.Close();
            }
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(new Action(() => this.Close()));
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            // Only an empty box is caught here; a whitespace-only password is passed to
            // authentication as typed.
            if (string.IsNullOrEmpty(txtUserPassword.Password))
            {
                new MessageDialog(Localisation.GetResourceString("Warning"), "Enter password").ShowDialog();
                txtUserPassword.Focus();
                return;
            }

            // A non-null result means the name and password matched, and the true DialogResult is
            // what ShowDialog returns to the opener.
            if (beldalixDB.AuthenticateAppUser(UserSession.CurrentUser.AppUserName, txtUserPassword.Password) != null)
            {
                DialogResult = true;
                this.Close();
                return;
            }

            // A wrong password keeps the dialog open for another try, with focus back in the box
            // and no limit on attempts.
            new MessageDialog(Localisation.GetResourceString("Warning"), "Incorrect password").ShowDialog();
            txtUserPassword.Focus();
        }

        private void dialogueKeyDown(object sender, KeyEventArgs e)
        {
            // Escape cancels on key down here and again on key up through fieldKeyUp.
            if (e.Key == Key.Escape)
                BtnCancel_Click(sender, e);
        }

        private void fieldKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
                BtnOK_Click(sender, e);
        }

        private void fieldKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                BtnCancel_Click(sender, e);
        }


        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus moves to the password box only when the user's record is found.
            if (userID != 0)
            {
                var user = beldalixDB.GetAppUser(userID);
                if(user != null)
                    txtUserPassword.Focus();
            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                this.DragMove();
            }
        }
    }
}
