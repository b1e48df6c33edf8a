using System.Windows;

namespace soldaNix.Dialog
{
    /// <summary>
    /// A message with OK, or with Yes and No. OK and Yes set DialogResult true, No false.
    /// </summary>
    public partial class MessageDialog : Window
    {
        /// <summary>
        /// The callers that pass the last two always pass false and ""; they change nothing.
        /// </summary>
        public MessageDialog(string title, string message, MessageBoxButton buttons = MessageBoxButton.OK, bool unusedFlag = false, string unusedText = "")
        {
            InitializeComponent();
            Title = title;
            txtMessage.Text = message;
            if (buttons != MessageBoxButton.YesNo)
            {
                btnYes.Content = "OK";
                btnNo.Visibility = Visibility.Collapsed;
            }
        }

        private void BtnYes_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void BtnNo_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
