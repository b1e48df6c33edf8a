/*
 * Adds or edits one library user (a name and a numeric PIN) in a modal window. The caller picks
 * the mode with the constructor's opMode, 0 to add and 1 to edit. For an edit it fills the
 * original* fields before showing the window. Save checks the input, tests the name
 * case-insensitively against the in-memory OCLibraryUsers collection, writes to SQLite through the
 * shared Database instance, copies the change into that collection and writes audit records.
 * DialogResult is set to true only when a record was saved.
 */
using SQLite;
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using soldaNix.Classes;


namespace soldaNix.Dialog
{
    public partial class UserDialog : Window
    {
        Device roamConn = Device.GetInstance();
        public SQLiteConnection beldalixDBConn;
        /// <summary>
        /// Holds the key of the record that gets updated in edit mode. In add mode it is set to the
        /// ID read back from the inserted object.
        /// </summary>
        public int originalUserID;
        public string originalUserName;
        public string originalUserPIN;
        /// <summary>
        /// Set to 0 to add and 1 to edit. With any other value, save writes nothing and the window
        /// stays open.
        /// </summary>
        public int operationMode;
        /// <summary>
        /// Passed back on update so that editing a name or PIN keeps the stored RFID.
        /// </summary>
        public string originalUserRFID;
        public bool WarningDisplayed;

        public UserDialog(string windowTitle = null, int opMode = 0)
        {
             
            this.InitializeComponent();
            this.DataContext = DeviceChanges.Instance;
            operationMode = opMode;
           

            // Only caps how much can be typed. Save still needs at least four characters, whatever
            // this setting is.
            txtLibraryUserPIN.MaxLength = Properties.Settings.Default.AppUserPinLength;

            txtLibraryUserName.Focus();
        }

        private void BtnSave_Click(object sender, RoutedEventArgs e)
        {
            Classes.Database database = Classes.Database.GetInstance();
            // Connects on every save and then reuses the connection the singleton hands out.
            database.DBConnect();
            beldalixDBConn = database.GetConnectionSingleton();
            bool saved = false;

            if (txtLibraryUserName.Text.Trim() == "")
            {
                MessageDialog dialog = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("UsernameCannotBeEmpy"));
                dialog.ShowDialog();
                return;
            }

            // The length is counted after trimming, so "  12" counts as 2 characters and is
            // refused.
            if (txtLibraryUserPIN.Password.Trim().Length < 4)
            {
                MessageDialog dialog = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("PINMustBeFourDigits"));
                dialog.ShowDialog();
                return;
            }
            int userPIN;
            // The PIN is stored as a number, so leading zeros are lost: "0123" is saved as 123 and
            // compared and listed as "123". Text that is not all digits, pasted in, is refused.
            if (!int.TryParse(txtLibraryUserPIN.Password, NumberStyles.None, null, out userPIN))
            {
                MessageDialog dialog = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("PINMustBeFourDigits"));
                dialog.ShowDialog();
                return;
            }
            string searchUserName = txtLibraryUserName.Text.Trim();

            // A new user always starts unarchived, with device index 0 and an empty RFID. The edit
            // path replaces the RFID before it updates.
            LibraryUsersTbl user = new LibraryUsersTbl
                {LibraryUserID = originalUserID, LibraryUserName = searchUserName, LibraryUserPIN = userPIN, LibraryUserArchived = 0, LibraryUserDeviceIndexNo = 0, LibraryUserRFID=""};

            //Add
            if (operationMode == 0)
            {
                // The match ignores case, so adding "anna" is refused when "Anna" already exists.
                if (Models.Collections.OCLibraryUsers.FirstOrDefault(user => user.LibraryUserName.ToLower() == searchUserName.ToLower()) == null)
                {
                    beldalixDBConn.Insert(user);

                    this.originalUserID = user.LibraryUserID;
                    Models.Collections.OCLibraryUsers.Add(new Models.LibraryUsers
                    {
                        LibraryUserID = originalUserID, LibraryUserName = searchUserName, LibraryUserPIN = userPIN.ToString(),
                        LibraryUserArchived = 0, LibraryUserDeviceIndexNo = 0, LibraryUserRFID=""
                    });
                    saved = true;
                    database.AddAuditLogRecord_Create(Enums.AuditTask.LibraryUserConfiguration, Enums.AuditRecordType.UserRecord,searchUserName);
                }
                else
                {
                    MessageDialog dialog = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("UsernameAlreadyExists"));
                    dialog.ShowDialog();
                }
                    
            }

            //Edit
            if (operationMode == 1)
            {
                // A rename that only changes case, such as "anna" to "Anna", skips the duplicate
                // check. Otherwise the check would find the user's own entry.
                if (searchUserName.ToLower() != originalUserName.ToLower())
                {
                    if (Models.Collections.OCLibraryUsers.FirstOrDefault(user => user.LibraryUserName.ToLower() == searchUserName.ToLower()) != null)
                    {
                        MessageDialog dialog = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("UsernameAlreadyExists"));
                        dialog.ShowDialog();
                        
                    }
                    else
                    {
                        saved = true;
                    }

                }
                else
                {
                    saved = true;
                }

                if (saved)
                {
                    user.LibraryUserRFID = originalUserRFID;
                    beldalixDBConn.Update(user);

                    // Updates the existing collection item in place, found by ID, instead of
                    // replacing it, so anything bound to that object sees the change.
                    var editUser = Models.Collections.OCLibraryUsers.FirstOrDefault(user => user.LibraryUserID == originalUserID);
                    if (editUser != null)
                    {
                        editUser.LibraryUserName = searchUserName;
                        editUser.LibraryUserPIN = userPIN.ToString();
                    }
                    // This compare is case-sensitive, so the case-only rename "anna" to "Anna"
                    // still gets an audit entry.
                    if (originalUserName != searchUserName)
                    {
                        database.AddAuditLogRecord_Edit(Enums.AuditTask.LibraryUserConfiguration, Enums.AuditRecordType.UserRecord, originalUserName, Localisation.GetResourceString("Username"), originalUserName, searchUserName);
                    }

                    // Compares the PIN as text after parsing. A loaded "0123" against a saved 123
                    // is "0123" versus "123", so it is logged as a change. Both values are masked
                    // in the log.
                    if (originalUserPIN != userPIN.ToString())
                    {
                        database.AddAuditLogRecord_Edit(Enums.AuditTask.LibraryUserConfiguration, Enums.AuditRecordType.UserRecord, originalUserName, Localisation.GetResourceString("PIN"), "****", "****");
                    }
                }
            }

            // Any failed check leaves the window open so the user can correct the input.
            if (saved)
                DialogResult = true;
        }

        public void NumericOnly(Object sender, TextCompositionEventArgs e)
        {
            // Runs on each typed composition. Pasted text does not pass through here and is caught
            // by the parse at save.
            Regex regex = new Regex("[0-9]");
            e.Handled = !regex.IsMatch(e.Text.Trim());
        }
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            Dispatcher.Invoke(Close);
        }
        /// <summary>
        /// Enter in a field saves and Escape cancels, so the form can be used from the keyboard
        /// alone.
        /// </summary>
        private void fieldKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                BtnSave_Click(sender, e);
            }
            else if (e.Key == Key.Escape)
            {
                BtnCancel_Click(sender, e);
            }
        }

        /// <summary>
        /// Lets Escape close the window even when focus is not in a field.
        /// </summary>
        private void dialogueKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                BtnCancel_Click(sender, e);
            }
        }
    }

}
