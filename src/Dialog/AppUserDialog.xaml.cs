/*
 * Runs a WPF dialog that creates an app user when userID is 0, edits that user otherwise, or only
 * sets a new password when changePasswordMode is set. Window_Loaded fills the fields from the
 * database and keeps the original values. BtnOK_Click reads the form, runs validateInput, writes
 * to the database and mirrors the change through Collections. It then compares the new values with
 * the kept originals and writes one audit record per changed field. The two PasswordChanged
 * handlers only drive the strength and match progress bars; they never block saving.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using SQLite;
using soldaNix.Classes;
using System.Windows.Documents;
using soldaNix.Models;

namespace soldaNix.Dialog
{
    /// <summary>
    /// Interaction logic for AppUserDialog.xaml
    /// </summary>
    public partial class AppUserDialog : Window
    {
        // General
        public Database beldalixDB;
        public SQLiteConnection beldalixDBConn;

        // Data
        public int userID = 0;

        /// <summary>
        /// Read in Window_Loaded and BtnOK_Click, so it must be set before the window loads; when
        /// true, the other fields are locked, Cancel is hidden and a password is required.
        /// </summary>
        internal bool changePasswordMode = false;
        /// <summary>
        /// Never read here; it is only set after a non-blank password is saved for an existing
        /// user, in either mode.
        /// </summary>
        internal bool PasswordChanged = false;

        // DATA
        int originalUserDisabled = 0;
        int originalUserEnabled = 0;
        /// <summary>
        /// Snapshot taken in Window_Loaded when editing; BtnOK_Click compares each against the
        /// saved value and logs only the fields that differ. In create mode they keep their
        /// defaults and are not compared.
        /// </summary>
        int originalUserArchived = 0;
        int originalUserLevel = 0;
        string originalUsername;
        string originalUserNotes;

        /// <summary>
        /// A userID of 0 opens the dialog in create mode; any other value selects the record that
        /// Window_Loaded loads and BtnOK_Click updates.
        /// </summary>
        public AppUserDialog(int userID = 0)
        {
            InitializeComponent();
            beldalixDB = Database.GetInstance();
            this.userID = userID;
        }

        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            // Closing this way saves nothing and leaves PasswordChanged false.
            Dispatcher.Invoke(new Action(() => this.Close()));
        }

        private void BtnOK_Click(object sender, RoutedEventArgs e)
        {
            

            // A RichTextBox text range ends with a paragraph break, so Trim helps an unchanged
            // note compare equal to originalUserNotes.
            TextRange txt = new TextRange(this.txtUserNotes.Document.ContentStart, this.txtUserNotes.Document.ContentEnd);
            string userNotes = txt.Text.Trim();

            int lastInsertID = 0;
            // The combo box lists levels starting at 2: index 0 is stored as level 2, index 1 as
            // level 3, and Window_Loaded reverses this by subtracting 2. With nothing selected, -1
            // becomes level 1.
            int currUserLevel = cboUserLevel.SelectedIndex;
            currUserLevel += 2;
            // Checkbox states become 0 or 1, the same form as the flags read back in
            // Window_Loaded.
            int chkdisabled = 0;
            if (chkUserDisabled.IsChecked == true)
                chkdisabled = 1;
            int chkarchived = 0;
            if (chkUserArchived.IsChecked == true)
                chkarchived = 1;

            // Any failure has already shown its own message, so returning here simply leaves the
            // dialog open for correction.
            if (validateInput() != true)
                return;

            if (userID == 0)
            {
                // A returned id of 0 is taken as a refused insert and reported as a duplicate
                // name, with nothing added to Collections or logged. The archived flag is not
                // passed on creation, so chkarchived only counts when editing.
                lastInsertID = beldalixDB.AddAppUser(txtUsername.Text.Trim(), txtUserPassword.Password, (Globals.UserLevels)currUserLevel, userNotes, chkdisabled);
                if(lastInsertID == 0)
                {
                    new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("UsernameAlreadyExists")).ShowDialog();
                    return;
                }

                // Only after the database accepts the row is the copy added through Collections,
                // using the id the database returned.
                Collections.AddAppUser(lastInsertID, txtUsername.Text.Trim(), txtUserPassword.Password, (Globals.UserLevels)currUserLevel, userNotes, chkdisabled);
                beldalixDB.AddAuditLogRecord_Create(Globals.AuditLogItems.AppUsers, 0, txtUsername.Text);
            }
            else
            {
                // Name, level, notes and flags are written to the database in both modes; the
                // password is handled separately further down.
                if (beldalixDB.UpdateAppUser(userID, txtUsername.Text.Trim(), (Globals.UserLevels)currUserLevel, userNotes, chkdisabled, chkarchived))
                {
                    // Only update the collection if the password has not been updated
                    if (changePasswordMode == false)
                    {
                        Collections.UpdateAppUser(userID, txtUsername.Text.Trim(), (Globals.UserLevels)currUserLevel, userNotes, chkdisabled, chkarchived);
                        // Each changed field gets its own audit entry under the name the user had
                        // when the dialog opened. For example, renaming bob to rob logs Username
                        // from bob to rob under bob.
                        if (originalUsername != txtUsername.Text)
                            beldalixDB.AddAuditLogRecord_Edit(Globals.AuditLogItems.AppUsers, 0, originalUsername, Localisation.GetResourceString("Username"), originalUsername, txtUsername.Text);
                        // Levels and flags are logged as readable text through GlobalConverters
                        // rather than as raw numbers.
                        if (originalUserLevel != currUserLevel)
                            beldalixDB.AddAuditLogRecord_Edit(Globals.AuditLogItems.AppUsers, 0, originalUsername, Localisation.GetResourceString("UserLevel"), GlobalConverters.GetUserLevelStr(originalUserLevel), GlobalConverters.GetUserLevelStr(currUserLevel));
                        if (originalUserNotes != userNotes)
                            beldalixDB.AddAuditLogRecord_Edit(Globals.AuditLogItems.AppUsers, 0, originalUsername, Localisation.GetResourceString("UserNotes"), originalUserNotes, userNotes);
                        if (originalUserDisabled != chkdisabled)
                            beldalixDB.AddAuditLogRecord_Edit(Globals.AuditLogItems.AppUsers, 0, originalUsername, Localisation.GetResourceString("Disabled"), GlobalConverters.GetYesNoStr(originalUserDisabled), GlobalConverters.GetYesNoStr(chkdisabled));
                        if (originalUserArchived != chkarchived)
                            beldalixDB.AddAuditLogRecord_Edit(Globals.AuditLogItems.AppUsers, 0, originalUsername, Localisation.GetResourceString("Archived"), GlobalConverters.GetYesNoStr(originalUserArchived), GlobalConverters.GetYesNoStr(chkarchived));
                    }
                }
                // A refused update, such as another user's name, changes nothing and keeps the
                // dialog open.
                else
                {
                    new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("UsernameAlreadyExists")).ShowDialog();
                    return;
                }
                // On edit, a blank password box keeps the current password; any non-blank value
                // has already passed validateInput.
                if (txtUserPassword.Password.Trim() != "")
                {
                    if (changePasswordMode == true)
                    {
                        // Password mode writes only to the database, with no Collections update,
                        // audit entry or success message.
                        beldalixDB.UpdateAppUserPassword(userID, txtUserPassword.Password);
                    }
                    else
                    {
                        // Only update the helper class whe saving without password changing
                        Collections.UpdateAppUserPassword(userID, txtUserPassword.Password);
                        // Update sql directly
                        beldalixDB.UpdateAppUserPassword(userID, txtUserPassword.Password);

                        // Both old and new values are masked, so the audit log holds no password
                        // text.
                        beldalixDB.AddAuditLogRecord_Edit(Globals.AuditLogItems.AppUsers, 0, originalUsername, Localisation.GetResourceString("Password"), "*******", "*******");                        
                        new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("PasswordChangeSuccess")).ShowDialog();
                    }
                    PasswordChanged = true;
                }
                    
            }
            // Reached after a create or a successful update; refused saves have already returned
            // above.
            Dispatcher.Invoke(new Action(() => this.Close()));
        }

        private void dialogueKeyDown(object sender, KeyEventArgs e)
        {
            // Escape cancels on key down here and also on key up through fieldKeyUp.
            if (e.Key == Key.Escape)
                BtnCancel_Click(sender, e);
        }

        private void EvaluateMatchingPasswords(string password, string confirmPassword)
        {
            // If either box is empty, the bar resets to 0 and keeps whatever colour it had.
            if(password.Trim() == "" || confirmPassword.Trim() == "")
            {
                passwordConfirmStrengthIndicator.Value = 0;
                return;
            }
                

            passwordConfirmStrengthIndicator.Foreground = Brushes.Green;
            // Zip compares position by position up to the shorter string, and the matches are
            // divided by the first password's length: "Abc!" against "Abx!" matches 3 of 4, giving
            // 75.
            passwordConfirmStrengthIndicator.Value = 0;

            // Compare the passwords
            double passStrength = password.Zip(confirmPassword, (c1, c2) => c1 == c2).Count(eq => eq) / (double)password.Length * 100;
            // Update the progress bar
            passwordConfirmStrengthIndicator.Value = passStrength;
        }

        private void EvaluatePasswordStrength(string password)
        {
            // Three tests, one point each, each worth a third of the bar. "abcdefg" passes only
            // the length test, giving 33.33 and red, while passing all three gives 99.99 and
            // green. Digits add nothing.
            int strength = 0;

            // Check length
            if (password.Length >= 7)
                strength++;

            // Check for uppercase letters
            if (password.Any(char.IsUpper))
                strength++;


            // Check for special characters
            if (password.Any(ch => !char.IsLetterOrDigit(ch)))
                strength++;

            // Set progress bar value and color based on strength
            passwordStrengthIndicator.Value = (strength * 33.33);
            // Zero points, as with an empty password, shows grey at 0.
            passwordStrengthIndicator.Foreground = strength switch
            {
                1 => Brushes.Red,
                2 => Brushes.Orange,
                3 => Brushes.Green,
                _ => Brushes.Gray
            };
        }

        private void fieldKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in a field submits exactly like OK, including validation.
            if (e.Key == Key.Return)
                BtnOK_Click(sender, e);
        }

        private void fieldKeyUp(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
                BtnCancel_Click(sender, e);
        }

        private void txtConfirmPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            // Only updates the match bar; the real equality check is in validateInput.
            EvaluateMatchingPasswords(txtUserPassword.Password, txtConfirmPassword.Password);
        }

        private void txtUserPassword_PasswordChanged(object sender, RoutedEventArgs e)
        {
            EvaluatePasswordStrength(txtUserPassword.Password);
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, each showing its own message; true is
        /// returned only when every check passes.
        /// </summary>
        private bool validateInput()
        {

            if (txtUsername.Text.Trim() == "")
            {
                new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("UsernameCannotBeEmpy")).ShowDialog();
                return false;
            }

            // char.IsPunctuation covers marks such as '.', '-', '_' or '@', but not symbol
            // categories such as '+' or '$'.
            if (txtUsername.Text.Trim().Any(char.IsPunctuation))
            {
                new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("UsernameCannotContainSpecialChars")).ShowDialog();
                return false;
            }

            // Tested on the untrimmed text, so leading or trailing spaces are rejected too.
            if (txtUsername.Text.Contains(" "))
            {
                new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("UsernameCannotContainSpaces")).ShowDialog();
                return false;
            }

            // Password rules apply in password mode, when creating, or when anything was typed
            // while editing; an edit with an empty password box skips them all.
            if (changePasswordMode == true || userID == 0 || txtUserPassword.Password.Length > 0)
            {
                if (txtUserPassword.Password.Trim() == "")
                {
                    new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("PleaseEnterPassword")).ShowDialog();
                    return false;
                }

                if(txtUserPassword.Password.Trim().ToLower() == "admin")
                {
                    new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("PasswordCannotBeAdmin")).ShowDialog();
                    return false;
                }

                if (txtUserPassword.Password.Contains(" "))
                {
                    new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("PasswordCannotContainSpaces")).ShowDialog();
                    return false;
                }

                // At least one punctuation character is required, so "Password1$" fails here while
                // "Password1!" passes.
                if (txtUserPassword.Password.Any(char.IsPunctuation) == false)
                {
                    new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("PasswordMustContainSymbol")).ShowDialog();
                    return false;
                }

                // The comparison ignores case, so "Bob!" is also rejected as a password for user
                // "bob!".
                if (txtUserPassword.Password.Trim().ToLower() == txtUsername.Text.Trim().ToLower())
                {
                    new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("PasswordCannotBeSameAsUsername")).ShowDialog();
                    return false;
                }

                // These are the same 7-character and uppercase thresholds that
                // EvaluatePasswordStrength scores. Since a punctuation mark also counts as a
                // special character there, any password reaching this point that passes these
                // checks shows the full three points on the bar.
                if (txtUserPassword.Password.Trim().Length < 7 || txtUserPassword.Password.Trim().Any(char.IsUpper) == false)
                {
                    new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("PasswordNote")).ShowDialog();
                    return false;
                }

                // Both boxes are trimmed before comparing, so the match bar and this check can
                // disagree on surrounding whitespace.
                if (txtUserPassword.Password.Trim() != txtConfirmPassword.Password.Trim())
                {
                    new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("PasswordsDoNotMatch")).ShowDialog();
                    return false;
                }
            }
            return true;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Load user details on edit
            if (userID != 0)
            {
                // If no record is found, the fields stay blank, but the password-mode locks below
                // still apply.
                var user = beldalixDB.GetAppUser(userID);
                if(user != null)
                {
                    txtUsername.Text = user.AppUserName;
                    // Reverses the offset used in BtnOK_Click: stored level 2 selects index 0.
                    cboUserLevel.SelectedIndex = (user.AppUserLevel - 2);
                    chkUserDisabled.IsChecked = (user.AppUserDisabled == 1);
                    chkUserArchived.IsChecked = (user.AppUserArchived == 1);
                    txtUserNotes.Document.Blocks.Clear();
                    // The stored notes replace the editor's content as a single paragraph.
                    txtUserNotes.Document.Blocks.Add(new Paragraph(new Run(user.AppUserNotes.ToString())));

                    originalUsername = user.AppUserName;
                    originalUserNotes = user.AppUserNotes;
                    originalUserLevel = user.AppUserLevel;
                    originalUserDisabled = user.AppUserDisabled;
                    originalUserArchived = user.AppUserArchived;

                    // Disable admin account edit
                    if (user.AppUserName.ToLower().Trim() == "admin")
                    {
                        // The account named admin, matched ignoring case and surrounding spaces,
                        // keeps its name, level and flags; only notes and password stay editable.
                        cboUserLevel.IsEnabled = false;
                        txtUsername.IsEnabled = false;
                        chkUserDisabled.IsEnabled = false;
                        chkUserArchived.IsEnabled = false;

                        txtUserPassword.Focus();
                    }
                    else
                    {
                        txtUserPassword.Focus();
                    }
                }

                // Runs after the record is loaded, so it overrides the enabled states set above.
                // Cancel is hidden, though Escape still reaches BtnCancel_Click through the key
                // handlers.
                if(changePasswordMode == true)
                {
                    txtUsername.IsEnabled = false;
                    cboUserLevel.IsEnabled = false;
                    txtUserNotes.IsEnabled = false;
                    btnCancel.Visibility = Visibility.Collapsed;
                    txtUserPassword.BorderBrush = Brushes.Blue;
                    txtConfirmPassword.BorderBrush = Brushes.Blue;

                    txtUserPassword.Focus();
                    dialogMessage.Text = Localisation.GetResourceString("PleaseEnterNewPassword");
                }

            }
        }

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (e.ChangedButton == MouseButton.Left)
            {
                // Lets the borderless dialog be dragged by pressing the left button anywhere on
                // it.
                this.DragMove();
            }
        }
    }
}
