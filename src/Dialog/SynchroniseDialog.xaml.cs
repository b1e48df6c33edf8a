/*
 * Runs one device download or upload on a background task and shows its progress. The constructor
 * hooks a DeviceWorker's progress events and completion callback, then starts the task that
 * downloadOrUpload selects. The worker may raise events from the background task, so each handler
 * posts its UI change through the supplied dispatcher. When the worker finishes, the dialog awaits
 * the task and closes. Callers then read deviceCompleted, deviceAborted and hasDifferences.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using soldaNix.Classes;
using soldaNix.Data;
using System.Windows.Threading;

namespace soldaNix.Dialog
{
    public partial class SynchroniseDialog : Window
    {
        private Task deviceTask;
        public bool deviceCompleted { get; private set; }
        /// <summary>
        /// Set when the user cancels, or when the awaited task throws in OnDeviceCompleted.
        /// </summary>
        public bool deviceAborted { get; private set; } = false;

        /// <summary>
        /// Only the download path assigns this, so it stays false after an upload.
        /// </summary>
        public bool hasDifferences { get; private set; }

        public DeviceWorker deviceWorker;
        private Dispatcher dispatcher;
        private CancellationTokenSource cancellationTokenSource;
        /// <summary>
        /// The constructor overwrites this with itemOption, which later selects which pending
        /// changes ResetDeviceChanges clears.
        /// </summary>
        int uploadOption = (int)Globals.DeviceDataUploadTypes.All;

        /// <summary>
        /// 0-Download, 1-Upload, Constant.REQ_ALL/Constant.REQ_CASE_FORMS/Constant.REQ_BELDALIX_FORMS/Constant.REQ_BREATHTEST on upload only
        /// </summary>
        /// <param name="downloadOrUpload"></param>
        /// <param name="_dispatcher">Needed to Invoke updating</param>

        public SynchroniseDialog(int downloadOrUpload, int itemOption, Dispatcher _dispatcher)
        {
            InitializeComponent();
            dispatcher = _dispatcher;
            uploadOption = itemOption;

            deviceWorker = new DeviceWorker(dispatcher, DeviceChanges.Instance);
            deviceWorker.ProgressChanged += DeviceWorker_ProgressChanged;
            deviceWorker.ProgressMode += DeviceWorker_ProgressModeChange;
            deviceWorker.SetDeviceCompletedCallback(OnDeviceCompleted);
            cancellationTokenSource = new CancellationTokenSource();
            if (downloadOrUpload == 0)
            {
                txtProgressTitle.Text = Localisation.GetResourceString("Downloading");
                // The same token goes to Task.Run and to DownloadAsync. A cancel before the task
                // starts skips the delegate, and a later cancel is left to the worker.
                deviceTask=Task.Run(async () => hasDifferences = await deviceWorker.DownloadAsync(cancellationTokenSource.Token, itemOption), cancellationTokenSource.Token);
            }
            else if (downloadOrUpload == 1)
            {
                // Uploads hide the cancel button, so CancelButton_Click cannot abort them.
                cancelButton.Visibility = Visibility.Hidden;
                txtProgressTitle.Text = Localisation.GetResourceString("Uploading");
                deviceTask=Task.Run(() => deviceWorker.Upload(cancellationTokenSource.Token,itemOption), cancellationTokenSource.Token);
            }
            else
            { this.Close(); }
        }

        /// <summary>
        /// Update the progress info
        /// </summary>
        /// <param name="progressPercentage"></param>
        /// <param name="statusMessage"></param>
        private void DeviceWorker_ProgressChanged(int progressPercentage, string statusMessage)
        {
            // BeginInvoke queues the update without waiting, so the worker is not held up by the
            // UI thread.
            dispatcher.BeginInvoke(new Action(() =>
            {
                progressBar.Value = progressPercentage;
                progressInfo.Content = statusMessage;
            }));
        }

        /// <summary>
        /// Update the progress bar mode
        /// </summary>
        private void DeviceWorker_ProgressModeChange(int progressMode)
        {
            dispatcher.BeginInvoke(new Action(() =>
            {
                // Mode 1 switches the bar to indeterminate; any other value restores percentage
                // display.
                if (progressMode == 1)
                {
                    progressBar.IsIndeterminate = true;
                }
                else
                {
                    progressBar.IsIndeterminate = false;
                }
            }));
        }

        /// <summary>
        /// When Completed, get ready to close.
        /// </summary>
        private void OnDeviceCompleted()
        {
            dispatcher.BeginInvoke(new Action(async () =>
            {
                // The worker calls back from inside the task, whose failure shows once it has
                // ended. A failure counts as an abort, so callers keep their pending changes.
                try { await deviceTask; }
                catch (Exception ex)
                {
                    deviceAborted = true;
                    new MessageDialog(Localisation.GetResourceString("Error"), ex.Message).ShowDialog();
                }
                if(this.DataContext is DeviceChanges deviceChanges)
                {deviceChanges.ResetDeviceChanges(uploadOption);}
                // This is set whether or not the task threw, so callers check deviceAborted to
                // tell the two outcomes apart.
                deviceCompleted = true;
                Close();
            }));
        }

        /// <summary>
        /// Cancel or Abort the task
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing once the task has finished, since completion closes the window itself.
            if (deviceTask != null && !deviceTask.IsCompleted)
            {
                // Cancellation is cooperative, so the window closes without waiting for the worker
                // to stop.
                cancellationTokenSource.Cancel();
                deviceAborted=true;
                this.Close();
            }
        }
    }
}
