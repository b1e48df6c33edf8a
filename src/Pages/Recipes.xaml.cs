/*
 * Lists the device recipes and lets users add recipes from library templates and upload pending
 * recipe changes to the device. The constructor connects the shared database, binds the page to
 * the shared DeviceChanges instance for the changes button, and binds the list to the shared
 * recipe collection. An upload shows a summary of the pending changes, then a synchronise dialog,
 * and clears those changes unless the sync was aborted.
 */
using SQLite;
using soldaNix.Dialog;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace soldaNix.Pages
{
    /// <summary>
    /// Interaction logic for Recipes.xaml
    /// </summary>
    public partial class Recipes : Page
    {
        private Classes.Database beldalixDB = Classes.Database.GetInstance();
        private Classes.Device roamConn = Classes.Device.GetInstance();
        /// <summary>
        /// Shared pending-change tracker: it is the page's DataContext and also where changes are
        /// reset after an upload.
        /// </summary>
        private DeviceChanges deviceChanges = DeviceChanges.Instance;
        public SQLiteConnection beldalixDBConn;

        public Recipes()
        {
            InitializeComponent();

            // Database initialization
            beldalixDB.DBConnect();
            beldalixDBConn = beldalixDB.GetConnectionSingleton();

            // Bind deviceChanges changes to changes button
            DataContext = deviceChanges;

            // Bind DeviceRecipe to ListView ItemSource.
            deviceRecipeListView.ItemsSource = Models.Collections.OCDeviceRecipes;
        }

        /// <summary>
        /// Rescales the columns in proportion to their current widths when the list width changes
        /// by 20 pixels or more, leaving room for a vertical scroll bar. For example, with widths
        /// 100, 200 and 300 (600 in total) and 900 pixels to share, the second column becomes 300
        /// and the third 450. The first column is always set to 100.
        /// </summary>
        private void DeviceRecipeListView_SizeChangedAutoStretch(object sender, SizeChangedEventArgs e)
        {
            ListView lstView = sender as ListView;
            if (lstView == null) return;
            GridView gv = lstView.View as GridView;
            if (gv == null) return;

            var workingWidth = lstView.ActualWidth - SystemParameters.VerticalScrollBarWidth;
            if (gv.Columns.Count == 0) return;

            double preDefinedWidth = 0;
            foreach (var column in gv.Columns)
            {
                preDefinedWidth += column.Width;
            }

            // A change in height alone leaves the width difference at 0 and is skipped, as are
            // small width changes.
            if (Math.Abs(e.NewSize.Width - e.PreviousSize.Width) < 20) return; //don't resize when height changes

            foreach (var column in gv.Columns)
            {
                var colPerc = column.Width / preDefinedWidth * 100;
                var newWidth = workingWidth / 100 * colPerc;

                if (gv.Columns.IndexOf(column) == 0)
                    newWidth = 100;

                column.Width = newWidth;
            }
        }

        // Open Library Recipes Dialog
        private void BtnAddDeviceRecipeFromTemplates_Click(object sender, RoutedEventArgs e)
        {
            // Operator level is enough to add recipes from templates, whereas uploading needs
            // Supervisor.
            if (!Classes.UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Operator))
            {
                return;
            }

            LibraryRecipesDlg addDeviceRecipeFromTemplateDlg = new LibraryRecipesDlg();
            addDeviceRecipeFromTemplateDlg.ShowDialog();
        }
        #region Recipe Update Functions- write unsent records and get current recipes

        private void btnUploadRecipes(object sender, RoutedEventArgs e)
        {
            if (!Classes.UserSession.HasRequiredLevel(Classes.Globals.UserLevels.Supervisor))
            {
                return;
            }

            //Show unsent recipe records
            int uploadType = (int)Classes.Globals.DeviceDataUploadTypes.DeviceRecipe;
            DeviceChangesSummary confirmDlg = new DeviceChangesSummary(uploadType);
            CenterDialog(confirmDlg);
            confirmDlg.ShowDialog();

            //Check for confirmation
            if (confirmDlg.DialogResult.GetValueOrDefault())
            {
                // The sync dialog receives the send-recipe command, the upload type and this
                // page's Dispatcher.
                SynchroniseDialog syncDlg = new SynchroniseDialog((int)Classes.Globals.DeviceCommands.SendDeviceRecipe, uploadType, Dispatcher);
                CenterDialog(syncDlg);
                syncDlg.ShowDialog();
                bool deviceSyncAborted = syncDlg.deviceAborted;
                // The pending changes of this upload type are cleared after the sync dialog
                // closes, unless the upload was aborted or failed: they are then sent next time.
                if (!deviceSyncAborted)
                    deviceChanges.ResetDeviceChanges(uploadType);
            }
        }

        /// <summary>
        /// Centres a dialog over the main window using both windows' Width and Height. For example,
        /// a main window with Left 100 and Width 1200 and a dialog 400 wide gives Left = 100 + 600
        /// − 200 = 500.
        /// </summary>
        public static void CenterDialog(Window dialog)
        {
            dialog.WindowStartupLocation = WindowStartupLocation.Manual;
            dialog.Left = Application.Current.MainWindow.Left + Application.Current.MainWindow.Width / 2 - dialog.Width / 2;
            dialog.Top = Application.Current.MainWindow.Top + Application.Current.MainWindow.Height / 2 - dialog.Height / 2;
        }
        #endregion

    }
}
