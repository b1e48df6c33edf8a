/*
 * A WPF page that binds its tree of areas and locations and its tour and user lists to the shared
 * collections in Collections, so dialogs that change those collections show here without a reload.
 * Add and edit buttons open the matching dialog; for an edit they pass mode 1 and the selected
 * row's values. A location is instead added inline: it is written to the database, then to the
 * in-memory collection, then to the audit log.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using soldaNix.Classes;
using soldaNix.Dialog;
using soldaNix.Models;

namespace soldaNix.Pages
{
    /// <summary>
    /// The library: areas with their locations, tours and device users, each added and edited
    /// through its dialog.
    /// </summary>
    public partial class Library : Page
    {
        private Database beldalixDB = Database.GetInstance();

        public Library()
        {
            InitializeComponent();
            beldalixDB.DBConnect();
            // The tree holds areas with their locations beneath them through each area's
            // Locations, so its selection may be either type.
            areasTreeView.ItemsSource = Collections.OCLibraryAreas;
            toursListView.ItemsSource = Collections.OCLibraryTours;
            usersListView.ItemsSource = Collections.OCLibraryUsers;
        }

        /// <summary>
        /// The area selected in the tree, or the area of the selected location.
        /// </summary>
        private LibraryAreas SelectedArea()
        {
            // For a location, the owning area is found by LibraryLocationAreaID; no selection, or
            // an area ID missing from the collection, gives null.
            return areasTreeView.SelectedItem switch
            {
                LibraryAreas area => area,
                LibraryLocations location => Collections.OCLibraryAreas.FirstOrDefault(a => a.LibraryAreaID == location.LibraryLocationAreaID),
                _ => null
            };
        }

        private void BtnAddArea_Click(object sender, RoutedEventArgs e)
        {
            new AreaDialog { operationMode = 0 }.ShowDialog();
        }

        private void BtnEditArea_Click(object sender, RoutedEventArgs e)
        {
            LibraryAreas area = SelectedArea();
            // With nothing selected there is nothing to edit, so the click does nothing.
            if (area == null)
                return;
            // The original ID and name go to the dialog separately from its text box, which is
            // prefilled with the name to edit.
            var areaDialog = new AreaDialog { operationMode = 1, originalAreaID = area.LibraryAreaID, originalAreaName = area.LibraryAreaName };
            areaDialog.txtLibraryAreaName.Text = area.LibraryAreaName;
            areaDialog.ShowDialog();
        }

        private void BtnAddLocation_Click(object sender, RoutedEventArgs e)
        {
            LibraryAreas area = SelectedArea();
            string locationName = txtLocationName.Text.Trim();
            // With a location selected, its area is used, so the new location becomes its sibling;
            // no selection and a blank or whitespace-only name both show the same message.
            if (area == null || locationName == "")
            {
                new MessageDialog(Localisation.GetResourceString("Information"), Localisation.GetResourceString("EnterNameForLocation")).ShowDialog();
                return;
            }
            // The database assigns the new ID, and the collection entry reuses it so the two stay
            // matched.
            int locationID = beldalixDB.AddLibraryLocation(area.LibraryAreaID, locationName);
            Collections.AddLibraryLocation(locationID, area.LibraryAreaID, locationName);
            beldalixDB.AddAuditLogRecord_Create((int)Audit_Type.Library_Areas, (int)Audit_Category.Devices, area.LibraryAreaName + " - " + locationName);
            // Cleared only after the add, so a refused name stays in the box.
            txtLocationName.Clear();
        }

        private void BtnAddTour_Click(object sender, RoutedEventArgs e)
        {
            // The dialog closes itself in its constructor when there is nothing to build a tour
            // from, and a closed window cannot be shown.
            var tourDialog = new TourAddEdit();
            if (tourDialog.dialogInitResult)
                tourDialog.ShowDialog();
        }

        private void BtnEditTour_Click(object sender, RoutedEventArgs e)
        {
            if (toursListView.SelectedItem is not LibraryTours tour)
                return;
            var tourDialog = new TourAddEdit(1, tour.LibraryTourID, tour.LibraryTourRecipeID);
            if (tourDialog.dialogInitResult)
                tourDialog.ShowDialog();
        }

        private void BtnAddUser_Click(object sender, RoutedEventArgs e)
        {
            new UserDialog().ShowDialog();
        }

        private void BtnEditUser_Click(object sender, RoutedEventArgs e)
        {
            if (usersListView.SelectedItem is not LibraryUsers user)
                return;
            // Mode 1 with the original name, PIN and RFID copied in; the name and PIN boxes are
            // prefilled separately, the PIN through the password box's Password property.
            var userDialog = new UserDialog(null, 1)
            {
                originalUserID = user.LibraryUserID,
                originalUserName = user.LibraryUserName,
                originalUserPIN = user.LibraryUserPIN,
                originalUserRFID = user.LibraryUserRFID
            };
            userDialog.txtLibraryUserName.Text = user.LibraryUserName;
            userDialog.txtLibraryUserPIN.Password = user.LibraryUserPIN;
            userDialog.ShowDialog();
        }
    }
}
