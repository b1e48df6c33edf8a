using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using soldaNix.Models;
using soldaNix.Classes;

using SQLite;

namespace soldaNix.Dialog
{
    /// <summary>
    /// Interaction logic for AreaDialog.xaml
    /// </summary>
    public partial class AreaDialog : Window
    {
        // Create global database object
        public SQLiteConnection beldalixDBConn;

        // Mode of Operation: 0==Create; 1==Edit
        public int operationMode;

        // Vars to hold original area id and name
        public int originalAreaID;
        /// <summary>
        /// The caller sets operationMode before showing the dialog, and for edit mode also
        /// originalAreaID and originalAreaName. Edit mode calls Trim on originalAreaName.
        /// </summary>
        public string originalAreaName;

        private int insertID;


        public AreaDialog()
        {
            InitializeComponent();

            //Databind to Device Changes for Instance
            this.DataContext = DeviceChanges.Instance;

            // set focus
            txtLibraryAreaName.Focus();
        }


        private void Save_Click(object sender, RoutedEventArgs e)
        {
            // Connect to DB
            Database database = Classes.Database.GetInstance();
            database.DBConnect();
            beldalixDBConn = database.GetConnectionSingleton();

            // Get library area name, removing leading/trailing spaces
            string sAreaName = txtLibraryAreaName.Text.Trim();

            //Check if area name is empty
            if (sAreaName.Trim() == "")
            {
                // The text is already trimmed, so whitespace-only input is rejected here too.
                MessageDialog dialog = new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("EnterNameForArea"));
                dialog.ShowDialog();
                return;
            }

            //Create area
            LibraryAreasTbl thisArea = new LibraryAreasTbl
            {
                LibraryAreaName = sAreaName,
                LibraryAreaID = originalAreaID
            };


            // If in create mode
            if (operationMode == 0)
            {
                //Check if area already exists
                bool doesAreaAlreadyExist = Collections.OCLibraryAreas.FirstOrDefault(area => area.LibraryAreaName.ToLower() == sAreaName.ToLower()) != null;

                // The duplicate check is case-insensitive and runs against the in-memory list, not
                // the database.
                if (doesAreaAlreadyExist == false)
                {
                    //Add item and log
                    insertID = database.AddLibraryArea(sAreaName, 0);
                    // The database insert runs first so that the in-memory entry carries the id
                    // the database assigned.
                    Collections.AddLibraryArea(insertID, sAreaName, 0);

                    database.AddAuditLogRecord_Create((int)Audit_Type.Library_Areas, (int)Audit_Category.Devices, sAreaName);
                } else
                {
                    // Show dialog if area already exists
                    MessageDialog dialog = new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("AreaNameAlreadyExists"));
                    dialog.ShowDialog();
                    return;
                }
            }
            // If in edit mode
            else if (operationMode == 1)
            {
                //If the area name has changed
                if (sAreaName.ToLower() != originalAreaName.Trim().ToLower())
                {
                    //Check if area already exists
                    bool doesAreaAlreadyExist = Collections.OCLibraryAreas.FirstOrDefault(area => area.LibraryAreaName.ToLower() == sAreaName.ToLower()) != null;

                    if (doesAreaAlreadyExist == true)
                    {
                        // Show dialog area name already exists
                        MessageDialog dialog = new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("AreaNameAlreadyExists"));
                        dialog.ShowDialog();
                        return;
                    }

                    // This is reached only when the name differs ignoring case. A change of case
                    // alone skips the update and the audit entry.
                    database.UpdateLibraryArea(thisArea.LibraryAreaID, thisArea.LibraryAreaName);
                    Collections.UpdateLibraryArea(thisArea.LibraryAreaID, thisArea.LibraryAreaName);

                    // Add Audit Log record of Edit
                    database.AddAuditLogRecord_Edit((int)Audit_Type.Library_Areas, (int)Audit_Category.Devices, originalAreaName, Localisation.GetResourceString("AreaName"), originalAreaName, sAreaName);
                }
            }

            // Setting DialogResult closes the window and makes ShowDialog return true. The early
            // returns above leave it open so the name can be corrected. An edit with an unchanged
            // name also ends here, with nothing written.
            DialogResult = true;
        }


        private void Cancel_Click(object sender, RoutedEventArgs e)
        {
            // DialogResult is not set, so ShowDialog returns false.
            this.Dispatcher.Invoke(this.Close);
        }


        //Used to capture the enter key for resulting action
        private void fieldKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Enter)
            {
                this.Save_Click(sender, e);
            }
            else if (e.Key == Key.Escape)
            {
                this.Cancel_Click(sender, e);
            }
        }
        /// <summary>
        /// This handles Escape anywhere in the window, not just in the fields.
        /// </summary>
        private void dialogueKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Cancel_Click(sender, e);
            }
        }
    }
}
