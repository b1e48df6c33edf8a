/*
 * Acts as the application's shell. The constructor connects the database, loads the library
 * collections, requires a sign-in and reads the connected device's recipes before showing the
 * Recipes page. Each button either swaps the page in mainFrame or opens a dialog. The download
 * path reads the device's samples, lets the user tick the ones to keep, then hands over to
 * SynchroniseDialog, whose download stores the ticked samples.
 */
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using soldaNix.Classes;
using soldaNix.Dialog;
using soldaNix.Models;
using soldaNix.Pages;

namespace meldaRia
{
    /// <summary>
    /// Opens the database, fills the collections, signs a user in and reads the connected device's
    /// recipes, then offers the pages and the device and export actions.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            // The connection must be open before the collections are filled, because
            // PopulateLibraryCollectionsFromDB reads every table through it.
            Database.GetInstance().DBConnect();
            Collections.PopulateLibraryCollectionsFromDB();

            // Any result other than true, including closing the dialog, ends the program. The
            // return is needed because Shutdown does not stop this constructor, so the device read
            // and navigation below would otherwise still run.
            if (new LoginDialog().ShowDialog() != true)
            {
                Application.Current.Shutdown();
                return;
            }
            // Without a device, OCDeviceRecipes stays as it was, which is empty at start.
            if (Device.GetInstance().isConnected)
                Collections.SetDeviceRecipes(new DeviceFunctions().ReadRecipes());
            mainFrame.Navigate(new Recipes());
        }

        private void BtnRecipes_Click(object sender, RoutedEventArgs e)
        {
            mainFrame.Navigate(new Recipes());
        }

        private void BtnLibrary_Click(object sender, RoutedEventArgs e)
        {
            mainFrame.Navigate(new Library());
        }

        private void BtnUsers_Click(object sender, RoutedEventArgs e)
        {
            mainFrame.Navigate(new soldaNix.Pages.AppUsers());
        }

        private void BtnLogs_Click(object sender, RoutedEventArgs e)
        {
            mainFrame.Navigate(new AppLogs());
        }

        private void BtnDeviceSettings_Click(object sender, RoutedEventArgs e)
        {
            mainFrame.Navigate(new DeviceSettings());
        }

        private void BtnBackupRestore_Click(object sender, RoutedEventArgs e)
        {
            mainFrame.Navigate(new BackupRestore());
        }

        /// <summary>
        /// Offers the device's samples that the database lacks, then reads the device's recipes
        /// and stores the samples ticked.
        /// </summary>
        private void BtnDownload_Click(object sender, RoutedEventArgs e)
        {
            if (!Device.GetInstance().isConnected)
            {
                new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("ErrorDeviceNotConnected")).ShowDialog();
                return;
            }

            // FillSamplesTransition keeps only samples whose reference is not already in
            // OCSampleRecords, so a device holding nothing new skips the dialog.
            Collections.FillSamplesTransition(new DeviceFunctions().ReadSamples());
            if (Collections.OCSamplesTransition.Count > 0)
            {
                var samplesDialog = new SamplesTransitionDialog { Owner = this };
                samplesDialog.ShowDialog();
                // Clearing the offer when the user declines makes the download store nothing,
                // because StoreSelectedSamples only takes ticked items still in
                // OCSamplesTransition.
                if (!samplesDialog.DownloadSamples)
                    Collections.OCSamplesTransition.Clear();
            }

            // 0 selects a download, per SynchroniseDialog's downloadOrUpload, and All covers every
            // kind of pending change. The dialog runs even when no samples were offered, so the
            // device recipes are still read.
            new SynchroniseDialog(0, (int)Globals.DeviceDataUploadTypes.All, Dispatcher) { Owner = this }.ShowDialog();
        }

        private void BtnExportEnvigil_Click(object sender, RoutedEventArgs e)
        {
            // The filtered records are copied into a new collection, so the export dialog works on
            // the records that were unsent at this moment, not on a live view.
            var notUploaded = new ObservableCollection<SampleRecords>(Collections.OCSampleRecords.Where(s => !s.SampleRecordUploadedToEnVigil));
            if (notUploaded.Count == 0)
            {
                new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("NoSampleRecordsToExport")).ShowDialog();
                return;
            }
            new ExportEnvigil(notUploaded) { Owner = this }.ShowDialog();
        }

        private void BtnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            // The password dialog must return true before the change dialog opens for the
            // signed-in user.
            if (new AppUserPassword { Owner = this }.ShowDialog() == true)
                new AppUserDialog(UserSession.CurrentUser.AppUserID) { changePasswordMode = true, Owner = this }.ShowDialog();
        }
    }
}
