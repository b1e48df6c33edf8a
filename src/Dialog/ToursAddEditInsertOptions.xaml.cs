using System.Windows;

namespace soldaNix.Dialog
{
    /// <summary>
    /// Asked when an area is dropped on a tour of locations: replace the locations with the area,
    /// add the area's locations, or neither.
    /// </summary>
    public partial class ToursAddEditInsertOptions : Window
    {
        public bool ChangeAreaClicked { get; private set; }
        public bool InsertAllLocationsClicked { get; private set; }

        public ToursAddEditInsertOptions()
        {
            InitializeComponent();
        }

        private void BtnChangeArea_Click(object sender, RoutedEventArgs e)
        {
            ChangeAreaClicked = true;
            Close();
        }

        private void BtnInsertAllLocations_Click(object sender, RoutedEventArgs e)
        {
            InsertAllLocationsClicked = true;
            Close();
        }
    }
}
