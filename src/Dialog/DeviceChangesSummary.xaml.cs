using System.Windows;

namespace soldaNix.Dialog
{
    /// <summary>
    /// Lists the pending device changes of one upload type; confirming sets DialogResult true.
    /// </summary>
    public partial class DeviceChangesSummary : Window
    {
        public DeviceChangesSummary(int uploadType)
        {
            InitializeComponent();
            changesListBox.ItemsSource = DeviceChanges.Instance.GetDeviceChanges(uploadType);
        }

        private void BtnConfirm_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
