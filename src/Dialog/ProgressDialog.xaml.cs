/*
 * A WPF window that reports progress in two ways: a byte-count overload that derives the bar's
 * percentage and a megabyte label, and a percentage overload that also sets the heading and shows
 * or hides the cancel button from showCancelButton.
 */
using System.Windows;

namespace soldaNix.Dialog
{
    /// <summary>
    /// Interaction logic for ProgressDialog.xaml
    /// </summary>
    public partial class ProgressDialog : Window
    {
        /// <summary>
        /// Only the percentage overload reads this, so set it before that call.
        /// </summary>
        internal bool showCancelButton = false;


        public ProgressDialog()
        {
            InitializeComponent();
        }


        public void UpdateProgress(long bytesTransferred, long totalBytes)
        {
            double transferredMB = bytesTransferred / (1024.0 * 1024.0);
            double totalMB = totalBytes / (1024.0 * 1024.0);

            // Returning early avoids dividing by a zero total. For example, 5 MB of 10 MB sets the
            // bar to 50 and shows "5.00 / 10.00 MB".
            if (totalBytes == 0)
            {
                progressBar.Value = 0;
                progressTextBlock.Text = $"0 / 0 MB";
                return;
            }

            double percentage = ((double)bytesTransferred / totalBytes) * 100;
            progressBar.Value = percentage;

            progressTextBlock.Text = $"{transferredMB:F2} / {totalMB:F2} MB";
        }


        public void UpdateProgress(long percValue, string heading)
        {
            double percentage = percValue;
            progressBar.Value = percentage;
            // A value of 42 shows "42%".
            progressTextBlock.Text = $"{percentage}%";

            this.titleTextBlock.Text = heading;

            if (this.showCancelButton == true)
            {
                this.cancelButton.Visibility = Visibility.Visible;
            }
            else
            {
                this.cancelButton.Visibility = Visibility.Hidden;
            }
        }


        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {

        }
    }
}
