/*
 * Provides a WPF dialog that creates or edits a tour: a name, a recipe, and an ordered sequence of
 * library areas or locations dragged from a tree view onto a canvas. TreeView_MouseMove packs the
 * dragged area or location into a DataObject. Canvas_Drop unpacks it, applies the
 * area-versus-location rules and passes it to CreateTourItem, which appends it to canvasTourItems
 * and lays it out as a flowchart box. Canvas_Redraw rebuilds the canvas from that list after every
 * removal, reorder or resize. BtnSave writes the list to the database and the shared Collections
 * caches, using each item's position as its sequence. In edit mode TourFetchDetailsData first
 * loads the stored tour and records the original values that BtnClose and the audit entries
 * compare against.
 */
using MahApps.Metro.IconPacks;
using SQLite;
using soldaNix.Classes;
using soldaNix.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;

namespace soldaNix.Dialog
{
    public partial class TourAddEdit : Window
    {
        /// <summary>
        /// Ordered items of the tour, each a LibraryAreas or a LibraryLocations. An item's position
        /// becomes its stored sequence number on save, and the first item decides whether the tour
        /// is an area tour or a location tour.
        /// </summary>
        private List<object> canvasTourItems = new List<object>();
        /// <summary>
        /// Snapshot of the items loaded in edit mode, in stored sequence order, which BtnSave uses
        /// to audit location changes by position and by item count.
        /// </summary>
        private List<object> originalDroppedItems = new List<object>();

        private Database beldalixDB = Database.GetInstance();

        /// <summary>
        /// The original item count, recipe index and tour type are captured by TourFetchDetailsData
        /// in edit mode; in add mode they keep their default of 0, and BtnClose and BtnSave compare
        /// against that.
        /// </summary>
        private int _opMode, originalItemCount, originalRecipeIndex, originalTourType;
        /// <summary>
        /// _tourRecipeID first holds the recipe to preselect; in edit mode TourFetchDetailsData
        /// then replaces it with the recipe ID stored on the tour.
        /// </summary>
        public int _tourID, _tourRecipeID;
        public SQLite.SQLiteConnection beldalixDBConn;

        private string originalRecipeName = "";
        private string originalTourName = "";
        /// <summary>
        /// Horizontal gap between flowchart columns and vertical gap before the next box. vGap
        /// starts at 50, CreateTourItem drops it to 10 after placing a box, and Canvas_Redraw
        /// restores both values.
        /// </summary>
        private double hGap = 10;
        private double vGap = 50;
        /// <summary>
        /// Layout counters advanced by CreateTourItem. flowchartRowCount is the 1-based row of the
        /// box being placed and resets when a column fills; Canvas_Redraw sets all three back to 0.
        /// </summary>
        private int flowchartItemCount;
        private int flowchartRowCount;
        private int flowchartColumnCount;
        /// <summary>
        /// Canvas drag state shared by the three mouse handlers attached in CreateTourItem.
        /// _startPoint is also read by TreeView_MouseMove as its reference point for the drag
        /// threshold.
        /// </summary>
        private bool isDragging = false;
        private Point _startPoint;
        /// <summary>
        /// Centre of the most recently placed box, used as the start of the connector line to the
        /// next box; it is null until the first box is placed.
        /// </summary>
        private Point? lastItemPosition = null;
        private UIElement draggedElement = null;
        /// <summary>
        /// Cleared by the constructor when recipes, areas or locations are missing, just before it
        /// closes the window. It is public, so it can be read after construction.
        /// </summary>
        public bool dialogInitResult = true;

        /// <summary>
        /// Add or edit a tour
        /// </summary>
        /// <param name="operationMode">0 to add a new tour, 1 to edit an existing one</param>
        public TourAddEdit(int operationMode = 0, int tourID = 0, int tourRecipeID = 0)
        {
            // InitializeComponent has to run first, because every later step touches named
            // controls such as libraryAreasTreeView, cboRecipes and txtTourName.
            InitializeComponent();

            _opMode = operationMode;
            _tourID = tourID;
            _tourRecipeID = tourRecipeID;

            // Opens the connection and keeps the shared connection object that
            // PopulateRecipeComboBox and TourFetchDetailsData use below.
            beldalixDB.DBConnect();
            beldalixDBConn = beldalixDB.GetConnectionSingleton();

            this.DataContext = DeviceChanges.Instance;

            // Populate from database
            ObservableCollection<LibraryAreas> libraryAreas = new ObservableCollection<LibraryAreas>(beldalixDB.GetLibraryAreaLocations(false));
            // Now filter to remove areas with no locations
            libraryAreas = new ObservableCollection<LibraryAreas>(libraryAreas.Where(area => area.Locations.Count > 0));

            // The tree view is bound to the filtered copy, so an area with zero locations never
            // appears and can't be dragged. Each node supplies the object that TreeView_MouseMove
            // later packs as drag data.
            libraryAreasTreeView.ItemsSource = libraryAreas;

            // Populate recipe list
            PopulateRecipeComboBox(_opMode);

            // Populate from database
            TourFetchDetailsData(_tourID);

            // Control message visibility
            UpdateEmptyMessageVisibility();

            // Show tour type
            UpdateTourTypeText();

            // Set textbox focus
            txtTourName.Focus();

            // Each of the three checks below shows its own warning, so several messages can appear
            // in turn; any failed check clears dialogInitResult.
            if(cboRecipes.Items.Count == 0)
            {
                new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("TourNoRecipesExist"), MessageBoxButton.OK, false).ShowDialog();
                dialogInitResult = false;
            }

            // Checks the shared area cache rather than the filtered list. Areas can exist there
            // while none of them has locations, and the next check catches that case.
            if(Collections.OCLibraryAreas.Count == 0)
            {
                new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("TourNoAreasExist"), MessageBoxButton.OK, false).ShowDialog();
                dialogInitResult = false;

            }

            // Reached when areas exist but every one of them is empty, because libraryAreas was
            // filtered to areas that have at least one location.
            if(libraryAreas.Count == 0)
            {
                new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("TourNoLocationsExist"), MessageBoxButton.OK, false).ShowDialog();
                dialogInitResult = false;
            }

            if(dialogInitResult == false)
            {
                // Close is called while the constructor is still running; dialogInitResult stays
                // false afterwards.
                this.Close();
            }
        }

        /// <summary>
        /// Stores the given list as canvasTourItems by reference, not as a copy. It does not call
        /// InitializeComponent or connect to the database, so none of the named controls are
        /// created on an instance built this way.
        /// </summary>
        public TourAddEdit(List<object> droppedItems)
        {
            canvasTourItems = droppedItems;
        }

        /// <summary>
        /// Walks up the visual tree from current, including current itself, and returns the first
        /// element of type T. It returns null once it passes the root without a match; for example,
        /// a TextBlock inside a TreeViewItem's header returns that TreeViewItem.
        /// </summary>
        private static T FindAncestor<T>(DependencyObject current) where T : DependencyObject
        {
            do
            {
                if (current is T)
                {
                    return (T)current;
                }
                current = VisualTreeHelper.GetParent(current);
            }
            while (current != null);
            return null;
        }

        /// <summary>
        /// Asks for confirmation only when the item count, tour name or selected recipe index
        /// differs from the values captured on load. In add mode those values are 0, "" and 0, and
        /// an untouched add dialog has recipe 0 preselected, so it closes without a prompt.
        /// </summary>
        private void BtnClose(object sender, RoutedEventArgs e)
        {
            if(canvasTourItems.Count != originalItemCount || txtTourName.Text != originalTourName || cboRecipes.SelectedIndex != originalRecipeIndex)
            {
                MessageDialog mDialog = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("TourChanges"), MessageBoxButton.YesNo, false);
                mDialog.ShowDialog();
                // DialogResult is true only when the user confirms discarding the changes; any
                // other answer leaves the dialog open.
                if(mDialog.DialogResult == true)
                {
                    this.Close();
                }
            }
            else
            {
                this.Close();
            }
        }

        /// <summary>
        /// Validates the input, then either inserts a new tour (mode 0) or rewrites an existing one
        /// (mode 1), keeping the database and the Collections caches in step. A failed check
        /// returns with the dialog still open; the window closes only at the end.
        /// </summary>
        private void BtnSave(object sender, RoutedEventArgs e)
        {
            // Reconnects before writing, so beldalixDBConn refers to the current shared
            // connection.
            beldalixDB.DBConnect();
            beldalixDBConn = beldalixDB.GetConnectionSingleton();

            int tourId;
            string sTourName = txtTourName.Text.Trim();
            string selectedRecipeName = "";
            int selectedRecipeId = 0;

            if (cboRecipes.SelectedItem is RecipeItem selectedRecipe)
            {
                // Get the recipe name from the database using Recipe ID
                selectedRecipeName = beldalixDB.GetLibraryRecipeName(selectedRecipe.Id);
                // The stored recipe name comes from the database rather than from the ComboBox,
                // whose entries show localised names. With no recipe selected, the name stays ""
                // and the ID stays 0, and the recipe check below rejects that.
                selectedRecipeId = selectedRecipe.Id;
            }

            // The same record object serves the insert and, once its ID is set, the update. Its
            // area fields and tour type are filled in later from the first canvas item.
            LibraryToursTbl insertRecord = new LibraryToursTbl
            {
                LibraryTourName = sTourName,
                LibraryTourRecipeID = selectedRecipeId,
                LibraryTourRecipeName = selectedRecipeName
            };

            // Validate user input
            if (sTourName == "")
            {
                // Validation runs in the order name, recipe, items, and only the first failure is
                // reported.
                new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("TourNameBlank"), MessageBoxButton.OK, false).ShowDialog();
                return;
            }

            // Validate user input
            if (selectedRecipeName == "")
            {
                new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("RecipeMustBeSelected"), MessageBoxButton.OK, false).ShowDialog();
                return;
            }

            // Validate user input
            if (canvasTourItems.Count == 0)
            {
                // The later reads of canvasTourItems[0] rely on this check having already rejected
                // an empty list.
                new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("TourNoItems"), MessageBoxButton.OK, false).ShowDialog();
                return;
            }

            // Modes 0 and 1 are handled by two separate if statements; any other mode value skips
            // both and just closes the window.
            if (_opMode == 0)
            {
                // Check for duplicate tour name
                if (!Collections.OCLibraryTours.Any(tour => tour.LibraryTourName.Trim().ToLower() == sTourName.ToLower()))
                {
                    // Check if an area or locations were dropped
                    if (canvasTourItems[0] is LibraryAreas)
                    {
                        // The first item decides the tour type. An area gives type 0 and puts that
                        // area's ID and name on the tour; a location gives type 1 with area ID 0
                        // and an empty area name.
                        LibraryAreas droppedArea = (LibraryAreas)canvasTourItems[0];

                        insertRecord.LibraryTourAreaID = droppedArea.LibraryAreaID;
                        insertRecord.LibraryTourAreaName = droppedArea.LibraryAreaName;
                        insertRecord.LibraryTourType = 0;
                    }
                    else
                    {
                        insertRecord.LibraryTourAreaID = 0;
                        insertRecord.LibraryTourAreaName = "";
                        insertRecord.LibraryTourType = 1;
                    }

                    // After Insert, the generated LibraryTourID is read back from insertRecord. It
                    // is then reused for the cache entry and for every detail row below.
                    beldalixDBConn.Insert(insertRecord);

                    // Also update the collection
                    Collections.OCLibraryTours.Add(new LibraryTours
                    {
                        LibraryTourName = sTourName,
                        LibraryTourRecipeID = selectedRecipeId,
                        LibraryTourRecipeName = selectedRecipeName,
                        LibraryTourID = insertRecord.LibraryTourID,
                        LibraryTourAreaID = insertRecord.LibraryTourAreaID,
                        LibraryTourType = insertRecord.LibraryTourType
                    });

                    tourId = insertRecord.LibraryTourID;

                    // i is the zero-based position in canvasTourItems and is stored as each
                    // detail's sequence, so the saved order is exactly the canvas list order; for
                    // example, [Loc 7, Loc 3] gives sequences 0 and 1.
                    int i = 0;
                    // Each item's new row ID, by its position, for the cached details below.
                    int[] newDetailsIDs = new int[canvasTourItems.Count];
                    foreach (var item in canvasTourItems)
                    {
                        if (item is LibraryAreas area)
                        {
                            LibraryTourDetailsTbl tourDetail = new LibraryTourDetailsTbl
                            {
                                LibraryTourDetailsTourID = tourId,
                                LibraryTourDetailsAreaID = area.LibraryAreaID,
                                LibraryTourDetailsLocationID = 0,
                                LibraryTourDetailsSequence = i,
                                LibraryTourDetailsAreaName = area.LibraryAreaName,
                                LibraryTourDetailsLocationName = ""
                            };
                            // Each inserted row's generated ID is kept at the item's index, so the
                            // second loop can give the cached copy the matching ID. An item of
                            // neither type adds no row and leaves 0 at its index.
                            beldalixDBConn.Insert(tourDetail);
                            newDetailsIDs[i] = tourDetail.LibraryTourDetailsID;
                        }
                        else if (item is LibraryLocations location)
                        {
                            // For a location, the area name is looked up in the shared area cache
                            // by the location's area ID, because the location object only carries
                            // that ID.
                            LibraryTourDetailsTbl tourDetail = new LibraryTourDetailsTbl
                            {
                                LibraryTourDetailsTourID = tourId,
                                LibraryTourDetailsAreaID = location.LibraryLocationAreaID,
                                LibraryTourDetailsAreaName = Collections.OCLibraryAreas.FirstOrDefault(area => area.LibraryAreaID == location.LibraryLocationAreaID).LibraryAreaName,
                                LibraryTourDetailsLocationID = location.LibraryLocationID,
                                LibraryTourDetailsLocationName = location.LibraryLocationName,
                                LibraryTourDetailsSequence = i
                            };
                            beldalixDBConn.Insert(tourDetail);
                            newDetailsIDs[i] = tourDetail.LibraryTourDetailsID;
                        }
                        i++;
                    }
                    // This second pass mirrors the rows into Collections.OCLibraryTourDetails only
                    // after every insert has run. It uses the same position-based sequence and the
                    // saved row IDs.
                    i = 0;
                    foreach (var item in canvasTourItems)
                    {
                        if (item is LibraryAreas area)
                        {
                            Collections.OCLibraryTourDetails.Add(new LibraryTourDetails
                            {
                                LibraryTourDetailsID = newDetailsIDs[i],
                                LibraryTourDetailsTourID = tourId,
                                LibraryTourDetailsAreaID = area.LibraryAreaID,
                                LibraryTourDetailsLocationID = 0,
                                LibraryTourDetailsSequence = i
                            });
                        }
                        else if (item is LibraryLocations location)
                        {
                            Collections.OCLibraryTourDetails.Add(new LibraryTourDetails
                            {
                                LibraryTourDetailsID = newDetailsIDs[i],
                                LibraryTourDetailsTourID = tourId,
                                LibraryTourDetailsAreaID = location.LibraryLocationAreaID,
                                LibraryTourDetailsLocationID = location.LibraryLocationID,
                                LibraryTourDetailsSequence = i
                            });
                        }
                        i++;
                    }

                    // Add an audit log record
                    beldalixDB.AddAuditLogRecord_Create((int)SettingsCode.AddGroup.Tour, (int)SettingsCode.TourAdditionalLocation.Tour, sTourName);
                }
                else
                {
                    // Any existing tour with the same trimmed name, ignoring case, blocks the add;
                    // for example, "North Wing" matches an existing " north wing ".
                    new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("TourNameExists"), MessageBoxButton.OK, false).ShowDialog();
                    return;
                }
            }
            // Edit mode rewrites the tour row and all of its detail rows from the current canvas,
            // and adds an audit entry for each changed property.
            if (_opMode == 1)
            {
                // Check for duplicate tour name but allow the same one through
                if (!Collections.OCLibraryTours.Any(tour => tour.LibraryTourName.Trim().ToLower() == sTourName.ToLower() && tour.LibraryTourID != _tourID))
                {
                    // Setting the primary key makes the record describe the existing tour row, so
                    // the Update below targets it.
                    insertRecord.LibraryTourID = _tourID;

                    // Type and area fields are recomputed from the current first item exactly as
                    // in add mode, so a tour can change type when it is edited.
                    if (canvasTourItems[0] is LibraryAreas)
                    {
                        LibraryAreas droppedArea = (LibraryAreas)canvasTourItems[0];

                        insertRecord.LibraryTourAreaID = droppedArea.LibraryAreaID;
                        insertRecord.LibraryTourType = 0;
                        insertRecord.LibraryTourAreaName = droppedArea.LibraryAreaName;
                    }
                    else
                    {
                        insertRecord.LibraryTourAreaID = 0;
                        insertRecord.LibraryTourAreaName = "";
                        insertRecord.LibraryTourType = 1;  // In/out tours = 1, area tours = 0

                    }

                    // Update writes the record's columns to the row matching its primary key.
                    beldalixDBConn.Update(insertRecord);

                    // The cached tour is updated in place; if it is not in the cache, only the
                    // database changes.
                    LibraryTours updateTour = Collections.OCLibraryTours.FirstOrDefault(tour => tour.LibraryTourID == _tourID);
                    if (updateTour != null)
                    {
                        updateTour.LibraryTourName = sTourName;
                        updateTour.LibraryTourRecipeID = selectedRecipeId;
                        updateTour.LibraryTourRecipeName = selectedRecipeName;
                        updateTour.LibraryTourAreaID = insertRecord.LibraryTourAreaID;
                        updateTour.LibraryTourType = insertRecord.LibraryTourType;
                    }

                    // Add an audit log record
                    if (originalTourName != sTourName)
                    {
                        // Audit entries compare against the values captured by
                        // TourFetchDetailsData. They always name the tour by its original name,
                        // even when the edit renames it.
                        beldalixDB.AddAuditLogRecord_Edit((int)SettingsCode.AddGroup.Tour, (int)SettingsCode.TourAdditionalLocation.Tour, originalTourName, Localisation.GetResourceString("TourName"), originalTourName, sTourName);
                    }
                    if (originalRecipeName != insertRecord.LibraryTourRecipeName)
                    {
                        beldalixDB.AddAuditLogRecord_Edit((int)SettingsCode.AddGroup.Tour, (int)SettingsCode.TourAdditionalLocation.Tour, originalTourName, Localisation.GetResourceString("TourRecipe"), originalRecipeName, selectedRecipeName);
                    }
                    if (originalTourType != insertRecord.LibraryTourType)
                    {
                        // Tour types are logged as text via GetTourTypeStr, so a change from 0 to
                        // 1 records the two type strings rather than the numbers.
                        beldalixDB.AddAuditLogRecord_Edit((int)SettingsCode.AddGroup.Tour, (int)SettingsCode.TourAdditionalLocation.Tour, originalTourName, Localisation.GetResourceString("TourType"), GlobalConverters.GetTourTypeStr(originalTourType), GlobalConverters.GetTourTypeStr(insertRecord.LibraryTourType));
                    }

                    // Delete all old entries... 
                    beldalixDBConn.Execute("DELETE FROM LibraryTourDetails WHERE LibraryTourDetailsTourID = ?", _tourID);
                    // Details are replaced wholesale rather than compared: this tour's database
                    // rows and cached entries are removed, then rebuilt from canvasTourItems with
                    // sequences renumbered from 0.
                    Collections.ClearDeviceTourDetails(_tourID);

                    // ...and add them back in
                    int i = 0;
                    foreach (var item in canvasTourItems)
                    {
                        if (item is LibraryAreas area)
                        {
                            LibraryTourDetailsTbl tourDetail = new LibraryTourDetailsTbl
                            {
                                LibraryTourDetailsTourID = _tourID,
                                LibraryTourDetailsAreaID = area.LibraryAreaID,
                                LibraryTourDetailsLocationID = 0,
                                LibraryTourDetailsSequence = i,
                                LibraryTourDetailsAreaName = area.LibraryAreaName,
                                LibraryTourDetailsLocationName = ""
                            };
                            beldalixDBConn.Insert(tourDetail);

                            // Unlike add mode, each cache entry is added straight after its row is
                            // inserted, using that row's generated ID.
                            Collections.AddLibraryTourDetails(tourDetail.LibraryTourDetailsID, _tourID, area.LibraryAreaID, 0, i);
                        }
                        else if (item is LibraryLocations location)
                        {
                            LibraryTourDetailsTbl tourDetail = new LibraryTourDetailsTbl
                            {
                                LibraryTourDetailsTourID = _tourID,
                                LibraryTourDetailsAreaID = location.LibraryLocationAreaID,
                                LibraryTourDetailsAreaName = Collections.OCLibraryAreas.FirstOrDefault(area => area.LibraryAreaID == location.LibraryLocationAreaID).LibraryAreaName,
                                LibraryTourDetailsLocationID = location.LibraryLocationID,
                                LibraryTourDetailsLocationName = location.LibraryLocationName,
                                LibraryTourDetailsSequence = i
                            };
                            beldalixDBConn.Insert(tourDetail);

                            Collections.AddLibraryTourDetails(tourDetail.LibraryTourDetailsID, _tourID, location.LibraryLocationAreaID, location.LibraryLocationID, i);

                            // Track changes to specific locations
                            if (canvasTourItems.Count == originalDroppedItems.Count)
                            {
                                // Location audits compare by position and only when the item count
                                // is unchanged. For example, an original [B, C] saved as [C, B]
                                // logs "location 1" B→C and "location 2" C→B. An original area at
                                // that position gives null here and is skipped.
                                LibraryLocations origLocation = originalDroppedItems[i] as LibraryLocations;
                                if (origLocation != null)
                                {
                                    if (origLocation.LibraryLocationName != location.LibraryLocationName)
                                    {
                                        beldalixDB.AddAuditLogRecord_Edit((int)SettingsCode.AddGroup.Tour, (int)SettingsCode.TourAdditionalLocation.Tour, originalTourName, $"{Localisation.GetResourceString("TourLocation")} {i + 1}", origLocation.LibraryLocationName, location.LibraryLocationName);
                                    }
                                }
                            }
                        }
                        i++;
                    }

                    // Track changes to number of locations
                    if (canvasTourItems.Count != originalDroppedItems.Count)
                    {
                        // A changed item count is logged once as the old and new totals, in place
                        // of per-position entries.
                        beldalixDB.AddAuditLogRecord_Edit((int)SettingsCode.AddGroup.Tour, (int)SettingsCode.TourAdditionalLocation.Tour, originalTourName, Localisation.GetResourceString("TourLocationsCount"), originalDroppedItems.Count.ToString(), canvasTourItems.Count.ToString());
                    }
                }
                else
                {
                    new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("TourNameExists"), MessageBoxButton.OK, false).ShowDialog();
                    return;
                }
            }
            // Reached after a successful add or update, or straight away when the mode is neither
            // 0 nor 1.
            this.Close();
        }

        /// <summary>
        /// Handles a drop from the tree view. It unpacks the area or location, rejects duplicates
        /// and enforces that a tour holds either an area or a list of locations, asking before the
        /// canvas is cleared. It then appends one box or, for the insert-all choice, the area's
        /// missing locations.
        /// </summary>
        private void Canvas_Drop(object sender, DragEventArgs e)
        {
            Point position = e.GetPosition(tourCanvas);
            bool clearCollections = false;
            bool insertAllLocations = false;

            object transferData = null;

            // These format names must match the ones TreeView_MouseMove uses when building the
            // DataObject; any other drag leaves transferData null and the drop does nothing.
            if (e.Data.GetDataPresent("libraryAreasFormat"))
            {
                //  An area was dragged
                transferData = e.Data.GetData("libraryAreasFormat") as LibraryAreas;
            }
            else if (e.Data.GetDataPresent("libraryLocationsFormat"))
            {
                // A location was dragged
                transferData = e.Data.GetData("libraryLocationsFormat") as LibraryLocations;
            }

            if (transferData != null)
            {
                // Check for duplicates
                foreach (object item in canvasTourItems)
                {
                    // Duplicates are checked only within the same type, by ID. Dropping location
                    // 12 when location 12 is already present returns silently, while dropping its
                    // area is handled by the rules below.
                    if (item is LibraryAreas && transferData is LibraryAreas)
                    {
                        if ((item as LibraryAreas).LibraryAreaID == (transferData as LibraryAreas).LibraryAreaID)
                        {
                            // Duplicate area dropped
                            return;
                        }
                    }
                    else if (item is LibraryLocations && transferData is LibraryLocations)
                    {
                        if ((item as LibraryLocations).LibraryLocationID == (transferData as LibraryLocations).LibraryLocationID)
                        {
                            // Duplicate location dropped
                            return;
                        }
                    }
                }

                if (transferData is LibraryAreas)
                {
                    // Checks to see if tour canvas items already contains at least one LibraryAreas object.
                    if (canvasTourItems.Any(item => item is LibraryAreas))
                    {
                        // The canvas already holds an area. On confirmation the canvas is cleared
                        // and the new area replaces it, also taking over the tour name.
                        MessageDialog mDialog = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("TourTypeChangeArea"), MessageBoxButton.YesNo, false);

                        mDialog.ShowDialog();
                        if (mDialog.DialogResult == false)
                        {
                            return;
                        }
                        clearCollections = true;
                        txtTourName.Text = (transferData as LibraryAreas).LibraryAreaName;
                    }
                    else if (canvasTourItems.Any(item => item is LibraryLocations))
                    {
                        // The canvas holds locations. The options dialog chooses between replacing
                        // them with the area (name locked to the area name) and appending all of
                        // the area's locations; any other outcome cancels the drop.
                        ToursAddEditInsertOptions insertOptions = new ToursAddEditInsertOptions();
                        insertOptions.ShowDialog();
                        if (insertOptions.ChangeAreaClicked == true)
                        {
                            clearCollections = true;
                            txtTourName.Text = (transferData as LibraryAreas).LibraryAreaName;
                            SetTourNameReadOnly(true);
                        }
                        else if (insertOptions.InsertAllLocationsClicked == true)
                        {
                            insertAllLocations = true;
                        }
                        else
                        {
                            return;
                        }
                    }
                    else
                    {
                        // Tour canvas contains nothing so init with this area
                        txtTourName.Text = (transferData as LibraryAreas).LibraryAreaName;
                        // This is the first item on an empty canvas, so the area tour takes its
                        // name from the area and the name box is locked.
                        SetTourNameReadOnly(true);
                    }
                }
                else if (transferData is LibraryLocations)
                {
                    // Checks to see if tour canvas items already contains at least one LibraryAreas object.
                    if (canvasTourItems.Any(item => item is LibraryAreas))
                    {
                        // Ask the user if they want to clear the canvas
                        MessageDialog mDialog = new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("TourTypeChangeToLocations"), MessageBoxButton.YesNo, false);

                        mDialog.ShowDialog();
                        if (mDialog.DialogResult == false)
                        {
                            return;
                        }
                        // Switching from an area tour to locations unlocks and blanks the name,
                        // because it no longer comes from an area.
                        SetTourNameReadOnly(false);
                        txtTourName.Text = "";
                        clearCollections = true;
                    }

                    // No locations yet, which also covers an empty canvas. The name box is
                    // unlocked and clearCollections is set, so any items left on the canvas are
                    // removed before this first location is added.
                    if(canvasTourItems.Count(item => item is LibraryLocations) == 0)
                    {
                        SetTourNameReadOnly(false);
                        clearCollections = true;
                    }
                }

                if (clearCollections)
                {
                    // Clearing empties both the canvas and the list. Canvas_Redraw then runs on
                    // the empty list to reset the layout counters, so the next box starts in row 1
                    // of column 0.
                    tourCanvas.Children.Clear();
                    canvasTourItems.Clear();
                    Canvas_Redraw();
                }

                if(insertAllLocations == true)
                {
                    // Adds each of the area's locations that is not already on the canvas, in the
                    // area's order and after the existing items. For example, a canvas holding
                    // [Loc 5] and an area with locations 4, 5 and 6 gives [Loc 5, Loc 4, Loc 6];
                    // the area itself is not added.
                    foreach(LibraryLocations location in (transferData as LibraryAreas).Locations)
                    {
                        if(!(canvasTourItems.Any(item => item is LibraryLocations && (item as LibraryLocations).LibraryLocationID == location.LibraryLocationID)))
                        {
                            UIElement myUIElement = CreateTourItem(location);
                            tourCanvas.Children.Add(myUIElement);
                        }
                    }
                    
                }
                else
                {
                    // CreateTourItem appends the item to canvasTourItems itself, so only the
                    // returned box is added here.
                    UIElement myUIElement = CreateTourItem(transferData);
                    tourCanvas.Children.Add(myUIElement);
                }

                // Both calls read canvasTourItems, so they run after the list has changed.
                UpdateEmptyMessageVisibility();
                UpdateTourTypeText();
            }
        }

        /// <summary>
        /// Rebuilds every box from canvasTourItems in list order. This is how removals, reorders,
        /// resizes and clears become visible on the canvas.
        /// </summary>
        private void Canvas_Redraw()
        {
            // reset canvas local variables
            vGap = 50; hGap = 10;
            // Counters restart from 0, so the first rebuilt box lands at row 1, column 0 and gets
            // no connector line.
            flowchartColumnCount = 0; flowchartRowCount = 0; flowchartItemCount = 0;
            tourCanvas.Children.Clear();
            int itemCount = canvasTourItems.Count;

            // A copy is needed because CreateTourItem appends each item back to canvasTourItems;
            // redrawing straight from the list would grow it while iterating over it.
            List<object> oldItems = new List<object>();
            canvasTourItems.ForEach(oldItems.Add);
            canvasTourItems.Clear();

            // redraw all canvas items
            for (int k = 0; k < itemCount; k++)
            {
                var droppedItem = oldItems[k];
                if (droppedItem != null)
                {
                    UIElement myUIElement = CreateTourItem(droppedItem);
                    tourCanvas.Children.Add(myUIElement);
                }
                else
                {
                    // A null entry is not recreated, so it drops out of the list, and a warning is
                    // shown.
                    new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("TourInvalidItem"), MessageBoxButton.OK, false).ShowDialog();

                    itemCount--;
                    continue;
                }
            }
        }

        /// <summary>
        /// Appends the item to canvasTourItems, builds its box (icon, remove button, caption) with
        /// drag handlers, draws a connector from the previous box and positions the box by the
        /// current row and column. The caller adds the returned box to the canvas. Returns null for
        /// anything other than an area or a location.
        /// </summary>
        private UIElement CreateTourItem(object item)
        {
            // Increment the number of the tour item
            flowchartItemCount++;
            // The row count is 1-based for the box being placed; it was left at 0 after a reset or
            // a column wrap.
            flowchartRowCount++;

            // Add this dropped location to the list
            canvasTourItems.Add(item);

            bool isLocation = false;
            string content;
            string imageUri;

            if (item is LibraryAreas area)
            {
                // Add locations to the name
                string locations = "";

                int i = 0;
                foreach (LibraryLocations location in area.Locations)
                {
                    // if there's more than 8 locations dropped onto an area, show the three dots to indicate that more locations exist
                    if (i < 8)
                    {
                        // Area captions list at most 8 location names under the area name, each
                        // preceded by a line holding "|", then add a single "..." line if there
                        // are more. For example, 10 locations show 8 names followed by "...".
                        locations += "\r\n|\r\n" + location.LibraryLocationName;
                    }
                    else if (i == 8)
                    {
                        locations += "\r\n...";
                    }
                    i++;
                }
                content = area.LibraryAreaName + locations;
                imageUri = "pack://application:,,,/Imgs/icon_area.png";
            }
            else if(item is LibraryLocations libraryLocation)
            {    // Item is a LibraryLocations instance
                
                // Location captions read "Area - Location". The area name is looked up in the
                // shared area cache by the location's area ID.
                content = Collections.OCLibraryAreas.FirstOrDefault(area => area.LibraryAreaID == libraryLocation.LibraryLocationAreaID).LibraryAreaName + " - " + libraryLocation.LibraryLocationName;
                imageUri = "pack://application:,,,/Imgs/icon_location.png";
                isLocation = true;
            }
            else
            {
                return null;
            }

            
            
            Image areaLocationImage = new Image()
            {
                Source = new BitmapImage(new Uri(imageUri)),
                Width = 36,
                Height = 36
            };
            areaLocationImage.Margin = new Thickness(5);

            TextBlock areaLocationText = new TextBlock();

            // Location captions get a fixed height of 40. Area captions have no height set, so
            // they grow with the listed locations.
            if (isLocation)
            {
                areaLocationText = new TextBlock
                {
                    Text = content ?? "",
                    Width = 150,
                    Height = 40,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(5),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center
                };
            }
            else
            {
                areaLocationText = new TextBlock
                {
                    Text = content ?? "",
                    Width = 150,
                    TextWrapping = TextWrapping.Wrap,
                    Margin = new Thickness(5),
                    HorizontalAlignment = HorizontalAlignment.Center,
                    TextAlignment = TextAlignment.Center
                };
            }

            Image removeButtonImage = new Image()
            {
                Source = new BitmapImage(new Uri("pack://application:,,,/Imgs/OverLay_Cross.png")),
                Width = 12,
                Height = 12,
                Margin = new Thickness(3),
                HorizontalAlignment = HorizontalAlignment.Right
            };

            Button removeButton = new Button
            {
                Content = removeButtonImage,
                Width = 24,
                Height = 24,
                Margin = new Thickness(5),
                HorizontalAlignment = HorizontalAlignment.Right,
                Background = Brushes.Transparent,
                BorderBrush = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Cursor = Cursors.Hand,
                Style = Application.Current.Resources["MaterialDesignFloatingActionMiniAccentButton"] as Style,
                HorizontalContentAlignment = HorizontalAlignment.Right,
                VerticalAlignment = VerticalAlignment.Top
            };

            StackPanel containerStackPanel = new StackPanel
            {
                Orientation = Orientation.Vertical,
                AllowDrop = true,
                Margin = new Thickness(5)
            };

            // Removing a box takes its item out of canvasTourItems, then Canvas_Redraw rebuilds
            // the canvas from the items that remain, in order.
            removeButton.Click += (sender, e) =>
            {
                //remove the selected flowchart item
                tourCanvas.Children.Remove(removeButton);
                tourCanvas.Children.Remove(areaLocationImage);
                tourCanvas.Children.Remove(areaLocationText);
                canvasTourItems.Remove(item);
                UpdateEmptyMessageVisibility();
                UpdateTextBlockPosition();
                UpdateTourTypeText();
                Canvas_Redraw();

                // In add mode, removing the last item when it was an area unlocks and clears the
                // tour name that the area had set.
                if(canvasTourItems.Count == 0 && _opMode != 1 && item is LibraryAreas) // Don't allow editing in edit mode
                {
                    SetTourNameReadOnly(false);
                    txtTourName.Text = "";
                }

            };

            Grid imageGrid = new Grid();
            imageGrid.Children.Add(areaLocationImage);
            imageGrid.Children.Add(removeButton);
            containerStackPanel.Children.Add(imageGrid);
            containerStackPanel.Children.Add(areaLocationText);

            // Handle mouse down to start dragging flowchart item
            containerStackPanel.MouseLeftButtonDown += (sender, e) =>
            {
                // Check if an element is already being dragged
                if (isDragging)
                {
                    return;
                }
                // request drag from point clicked
                _startPoint = e.GetPosition(tourCanvas);
                // Remembers which box is moving and the pointer position in canvas coordinates;
                // later moves are measured from here.
                draggedElement = containerStackPanel;
                isDragging = true;
                // move item(s) over the top of any other flowchart canvas items whilst dragging (zindex stops items drawing behind existing items)
                Panel.SetZIndex(draggedElement, 1000);
            };
            // Handle mouse move to update the position of the dragged element
            containerStackPanel.MouseMove += (sender, e) =>
            {
                // Check if the sending element is being dragged and recipe canvas item
                if (!isDragging || sender != draggedElement)
                {
                    // Moves over any box other than the one being dragged are ignored.
                    return;
                }
                // hilight border around item to show its being dragged
                draggedElement.Effect = new DropShadowEffect { Color = Colors.Gray, Direction = 320, ShadowDepth = 5, Opacity = 0.5, BlurRadius = 10 };

                // Calculate the new position of the flowchart item
                Point currentPoint = e.GetPosition(tourCanvas);

                // Calculate the change in position
                double currentItemLeft = Canvas.GetLeft(draggedElement);
                double currentItemTop = Canvas.GetTop(draggedElement);

                // Update the position of the flowchart item
                Canvas.SetLeft(draggedElement, currentItemLeft + (currentPoint.X - _startPoint.X));
                // Moves the box by the pointer change since the last event, then stores the new
                // pointer position so each step is incremental. For example, a box at (10, 60)
                // with the pointer going from (20, 70) to (25, 80) moves to (15, 70).
                Canvas.SetTop(draggedElement, currentItemTop + (currentPoint.Y - _startPoint.Y));
                _startPoint = currentPoint;
            };
            // Handle mouse up to stop dragging the flowchart item and reorder the array depending on the final position of the item dragged
            containerStackPanel.MouseLeftButtonUp += async (sender, e) =>
            {
                // Check if an element is selected
                if (!isDragging)
                {
                    return;
                }

                // Mouse button released so drag is over
                isDragging = false;

                // Get the new position of the flowchart item after the drag is stopped
                draggedElement.IsHitTestVisible = false;
                // The hit test runs after a 50 ms pause with the dragged box excluded from hit
                // testing, so it reports the element under the pointer rather than the box itself.
                await Task.Delay(50);
                DependencyObject hitTestResult = tourCanvas.InputHitTest(e.GetPosition(tourCanvas)) as DependencyObject;

                draggedElement.IsHitTestVisible = true;

                int oldIndex = tourCanvas.Children.IndexOf(containerStackPanel);
                // Canvas children are boxes with connector lines between them, so within one
                // column a box's child index halved gives its list position. For example, children
                // [box0, line, box1, line, box2] put box2 at index 4, which is position 2.
                oldIndex = oldIndex / 2; // container contains label and border UIElement

                // Climbs from the hit element to the direct canvas child that contains it, such as
                // a box or a line. If no such child exists, the walk ends at null and no reorder
                // happens.
                while (hitTestResult != null && VisualTreeHelper.GetParent(hitTestResult) != tourCanvas)
                {
                    hitTestResult = VisualTreeHelper.GetParent(hitTestResult);
                }

                if (hitTestResult is UIElement hitItem)
                {
                    // Get the new index of the flowchart item that was dropped on
                    int newIndex = tourCanvas.Children.IndexOf(hitItem);
                    // The same halving applies here, so a line at an odd index maps to the box
                    // before it; for example, index 3 gives position 1.
                    newIndex = newIndex / 2; // container contains label and border UIElement

                    // Ensure new index is within bounds
                    if (newIndex < 0)
                    {
                        newIndex = 0;
                    }
                    // Clamps the index into [0, count-1]; with 3 items, a computed index of 5
                    // becomes 2.
                    if (newIndex > canvasTourItems.Count - 1)
                    {
                        newIndex = canvasTourItems.Count - 1;
                    }

                    // Update the flowchart item positions based on the new index
                    if (newIndex >= 0 && newIndex != oldIndex)
                    {
                        // The two items swap places rather than shifting. For example, dragging
                        // the first box of [A, B, C] onto C gives [C, B, A].
                        object swap;

                        // Swap the items in the list
                        swap = canvasTourItems[oldIndex];
                        // Copy destination objet
                        canvasTourItems[oldIndex] = canvasTourItems[newIndex];
                        // Overwrite destination with copy of source
                        canvasTourItems[newIndex] = swap;
                    }
                }
                // Reset dragging state
                draggedElement = containerStackPanel;
                // Restores the normal z-order, then the redraw snaps every box back to its
                // computed slot, even when no swap happened.
                Panel.SetZIndex(draggedElement, 0);
                // re-draw all canvas items
                Canvas_Redraw();
            };

            // Calculate the size of the container stack panel
            containerStackPanel.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            // Measuring and arranging the detached box gives it an actual size, which the layout
            // maths below needs before the box is on the canvas.
            containerStackPanel.Arrange(new Rect(containerStackPanel.DesiredSize));
            double itemHeight = containerStackPanel.ActualHeight;
            double itemWidth = containerStackPanel.ActualWidth;


            // Calculate the number of items (Y) that can fit in a flowchart row height
            int numOfItemsOnY = (int)(tourCanvas.ActualHeight / (containerStackPanel.ActualHeight) - 1.5);

            // Calculate the new position of the flowchart item
            double newItemLeft = (itemWidth + hGap) * flowchartColumnCount;
            // Left is the column times (width + hGap), and top is (row - 1) times (height + vGap).
            // For example, width 160 and height 100 in column 1, row 3 with vGap 10 give (170,
            // 220). The first row of a column always lands at top 0.
            double newItemTop = (itemHeight + vGap) * (flowchartRowCount - 1);

            double canvasCentreX = tourCanvas.ActualWidth / 2;
            // The connector runs from the previous box's centre to the top centre of this box,
            // both shifted right by 5. No connector is drawn for the first row of a column, so
            // columns are not joined.
            double itemCentreX = containerStackPanel.ActualWidth / 2;

            // Create a new line (pointer) if current item is not in row 1
            if (lastItemPosition != null && flowchartRowCount != 1)
            {
                // Create a new line from the last item to the current item
                Line line = new Line
                {
                    X1 = lastItemPosition.Value.X + 5,
                    Y1 = lastItemPosition.Value.Y + itemHeight / 2,  // Center of last item
                    X2 = newItemLeft + itemCentreX + 5,
                    Y2 = newItemTop,
                    Stroke = Brushes.Black, // Line color
                    StrokeThickness = 1  // Line thickness
                };

                // Add the line to the canvas
                tourCanvas.Children.Add(line);
            }

            // Update the last item position
            lastItemPosition = new Point(newItemLeft + itemCentreX, newItemTop + itemHeight / 2);  // center of last item

            // If the tour has gone past the bottom of the canvas then start a new column
            if (flowchartRowCount > numOfItemsOnY)
            {
                // Restore vertical gap
                vGap = 50;
                // Reset back to first row
                flowchartRowCount = 0;
                // Move over a column on the x-axis
                flowchartColumnCount++;
            }
            else
            {
                // Reduce the vertical gap for next flowchart item
                vGap = 10;
            }

            // Info text for debugging
            debugInfo.Text = $"(Canvas size: {tourCanvas.ActualWidth} x {tourCanvas.ActualHeight}) (Items: {flowchartItemCount}) (Window: {ActualWidth} x {ActualHeight})\r\n";
            // Diagnostic text showing the canvas size, item count, window size and the new box
            // position and height.
            debugInfo.Text += $"(New XY:{newItemLeft} x {newItemTop}) (itemHeight:{itemHeight})\r\n";

            // The position is set on the box here; the caller adds it to the canvas.
            Canvas.SetLeft(containerStackPanel, newItemLeft);
            Canvas.SetTop(containerStackPanel, newItemTop);

            return containerStackPanel;
        }

        /// <summary>
        /// Locks the tour name and greys it for area tours, where the name comes from the area;
        /// unlocking restores a white background.
        /// </summary>
        private void SetTourNameReadOnly(bool readOnly)
        {
            if(readOnly == true)
            {
                txtTourName.IsReadOnly = true;
                txtTourName.Background = Brushes.LightGray;
            }
            else
            {
                txtTourName.IsReadOnly = false;
                txtTourName.Background = Brushes.White;
            }
        }

        /// <summary>
        /// Loads non-archived recipes into the ComboBox for mode 0 or 1. Any other mode leaves the
        /// list empty, which the constructor then reports as no recipes existing.
        /// </summary>
        private void PopulateRecipeComboBox(int templateOrDevice)
        {
            // Recipes cannot be added to a tour unless it's a library template
            if (templateOrDevice == 0 || templateOrDevice == 1)
            {
                // Retrieve data from the database
                List<LibraryRecipesTbl> libraryRecipes = beldalixDBConn.Table<LibraryRecipesTbl>().Where(recipe => recipe.LibraryRecipeArchived == 0).ToList();

                // Add recipes to the ComboBox
                foreach (LibraryRecipesTbl recipe in libraryRecipes)
                {
                    // Each entry keeps the recipe ID for saving and shows the localised name,
                    // because RecipeItem.ToString returns Name.
                    cboRecipes.Items.Add(new RecipeItem { Id = recipe.LibraryRecipeID, Name = beldalixDB.localiseRecipeName(recipe.LibraryRecipeName) });
                }
            }
        }

        /// <summary>
        /// Runs whenever the canvas size changes, including its first layout. The redraw recomputes
        /// rows per column from the new height, so boxes can move between columns. The constructor
        /// does not draw the items loaded in edit mode, so they appear through this redraw.
        /// </summary>
        private void TourCanvas_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // used for debugging as it's called on app load
            debugInfo.Text = $"Canvas size: {tourCanvas.ActualWidth} x {tourCanvas.ActualHeight} Items: {flowchartItemCount} Window: {ActualWidth} x {ActualHeight}";
            UpdateEmptyMessageVisibility();
            UpdateTextBlockPosition();
            UpdateTourTypeText();

            Canvas_Redraw();
        }

        /// <summary>
        /// In edit mode, reads the tour's detail rows in sequence order and resolves each against
        /// the cached areas and locations into canvasTourItems and originalDroppedItems. It then
        /// fills in the name and recipe and records the original values used for change checks and
        /// auditing.
        /// </summary>
        private void TourFetchDetailsData(int tourID)
        {
            LibraryToursTbl returnTour = beldalixDBConn.Table<LibraryToursTbl>().FirstOrDefault(tour => tour.LibraryTourID == tourID);   // used to get the tour type, name and recipe

            if (_opMode == 1)
            {
                var query = from tour in beldalixDBConn.Table<LibraryTourDetailsTbl>()
                            where tour.LibraryTourDetailsTourID == tourID
                            orderby tour.LibraryTourDetailsSequence
                            select tour;

                List<LibraryTourDetailsTbl> result = query.ToList();

                canvasTourItems.Clear();

                foreach (var tourDetail in result)
                {
                    // The stored tour type decides how rows are resolved: type 0 rows by area ID
                    // to an area, type 1 rows by area ID and then location ID to a location. A row
                    // whose area or location is no longer cached shows a warning and is left out.
                    if (returnTour.LibraryTourType == 0) // Area tour
                    {
                        LibraryAreas foundLibraryArea = Collections.OCLibraryAreas.FirstOrDefault(area => area.LibraryAreaID == tourDetail.LibraryTourDetailsAreaID);
                        if (foundLibraryArea != null)
                        {
                            canvasTourItems.Add(foundLibraryArea);
                            originalDroppedItems.Add(Collections.OCLibraryAreas.FirstOrDefault(area => area.LibraryAreaID == tourDetail.LibraryTourDetailsAreaID));
                            originalTourType = 0;
                        }
                        else
                        {
                            new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("TourInvalidItem"), MessageBoxButton.OK, false).ShowDialog();
                        }

                        // Area tours keep the name locked and location tours leave it editable.
                        // This runs once per row, so a tour with no detail rows leaves the name
                        // box unchanged.
                        SetTourNameReadOnly(true);

                    }
                    else if (returnTour.LibraryTourType == 1) // In/out tour
                    {
                        LibraryAreas foundLibraryArea = Collections.OCLibraryAreas.FirstOrDefault(area => area.LibraryAreaID == tourDetail.LibraryTourDetailsAreaID);

                        if (foundLibraryArea != null)
                        {
                            LibraryLocations foundLibraryLocation = foundLibraryArea.Locations.FirstOrDefault(location => location.LibraryLocationID == tourDetail.LibraryTourDetailsLocationID);

                            if (foundLibraryLocation != null)
                            {
                                canvasTourItems.Add(foundLibraryLocation);
                                originalDroppedItems.Add(foundLibraryArea.Locations.FirstOrDefault(location => location.LibraryLocationID == tourDetail.LibraryTourDetailsLocationID));
                                originalTourType = 1;
                            }
                            else 
                            { 
                                new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("TourInvalidItem"), MessageBoxButton.OK, false).ShowDialog();
                            }
                        }
                        else
                        {
                            new MessageDialog(Localisation.GetResourceString("Warning"), Localisation.GetResourceString("TourInvalidItem"), MessageBoxButton.OK, false).ShowDialog();
                        }

                        SetTourNameReadOnly(false);
                    }
                }

                // Select the tour's recipe
                cboRecipes.SelectedIndex = cboRecipes.Items.IndexOf(cboRecipes.Items.Cast<RecipeItem>().FirstOrDefault(item => item.Id == _tourRecipeID));

                txtTourName.Text = returnTour.LibraryTourName;
                // _tourRecipeID only takes the stored value now; the selection above used the ID
                // passed to the constructor. An unmatched ID gives IndexOf(null), which is -1, so
                // nothing is selected.
                _tourRecipeID = returnTour.LibraryTourRecipeID;


                // Keep track of original tour name, tour type, recipe name and items that have been dropped in for changes to be tracked
                originalTourName = txtTourName.Text.Trim();
                // The originals are captured after the name and recipe are set, so they reflect
                // the loaded state. originalRecipeName is the ComboBox text, which is the
                // localised display name.
                originalItemCount = canvasTourItems.Count;
                originalRecipeName = cboRecipes.Text;
                originalRecipeIndex = cboRecipes.SelectedIndex;
            }

            // If called from the mainwindow with default values, select the first recipe as default
            if(_tourRecipeID == 0)
            {
                // In add mode, or when the stored recipe ID is 0, the first recipe is selected. In
                // edit mode this check sees the stored ID, because _tourRecipeID was replaced
                // above.
                cboRecipes.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// Starts a drag from the tree view once the pointer, with the left button held, has moved
        /// past the system drag distance from _startPoint. The TreeViewItem under the pointer
        /// supplies an area or a location as data, in the format that Canvas_Drop looks for.
        /// </summary>
        private void TreeView_MouseMove(object sender, MouseEventArgs e)
        {
            Point mousePos = e.GetPosition(null);
            Vector diff = _startPoint - mousePos;

            if (e.LeftButton == MouseButtonState.Pressed &&
                (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance))
            {
                TreeView treeView = sender as TreeView;
                TreeViewItem treeViewItem = FindAncestor<TreeViewItem>((DependencyObject)e.OriginalSource);

                if (treeView == null || treeViewItem == null)
                {
                    return;
                }

                if (treeViewItem.DataContext is LibraryAreas libraryArea)
                {
                    // If a library area tree view item was dragged then pass it as drag data to the tour canvas
                    DataObject data = new DataObject("libraryAreasFormat", libraryArea);
                    // DoDragDrop returns only when the drag ends, so if the item was dropped on
                    // the canvas, Canvas_Drop has already run by then.
                    DragDrop.DoDragDrop(treeViewItem, data, DragDropEffects.Copy);
                } 
                else if (treeViewItem.DataContext is LibraryLocations libraryLocation)
                {
                    // If a location tree view item was dragged then pass it as drag data to the tour canvas
                    DataObject data = new DataObject("libraryLocationsFormat", libraryLocation);
                    DragDrop.DoDragDrop(treeViewItem, data, DragDropEffects.Copy);
                }
            }
        }

        /// <summary>
        /// Shows the empty-canvas message and the drop icon only while canvasTourItems is empty,
        /// then recentres the message.
        /// </summary>
        private void UpdateEmptyMessageVisibility()
        {
            emptyMessage.Visibility = canvasTourItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            dropIcon.Visibility = canvasTourItems.Count == 0 ? Visibility.Visible : Visibility.Collapsed;
            UpdateTextBlockPosition();
        }

        /// <summary>
        /// Centres the message from actual sizes; for example, a canvas 800 wide and a message 200
        /// wide give left 300. Before the first layout, both widths are 0.
        /// </summary>
        private void UpdateTextBlockPosition()
        {
            // Center the blank message
            double left = (tourCanvas.ActualWidth - emptyMessage.ActualWidth) / 2;
            double top = (tourCanvas.ActualHeight - emptyMessage.ActualHeight) / 2;

            Canvas.SetLeft(emptyMessage, left);
            Canvas.SetTop(emptyMessage, top);
        }

        /// <summary>
        /// The first item alone decides the tour type label, and an empty list clears it.
        /// </summary>
        private void UpdateTourTypeText()
        {
            if(canvasTourItems.Count > 0)
            {
                if (canvasTourItems[0] is LibraryAreas)
                {
                    txtTourType.Content = Localisation.GetResourceString("AreaTour");
                }
                else if (canvasTourItems[0] is LibraryLocations)
                {
                    txtTourType.Content = Localisation.GetResourceString("LocationTour");
                }
            }
            else
            {
                txtTourType.Content = "";
            }
        }

        /// <summary>
        /// ComboBox entry pairing a recipe ID with its display name; ToString supplies the text the
        /// ComboBox shows.
        /// </summary>
        public class RecipeItem
        {
            public int Id { get; set; }
            public string Name { get; set; }

            public override string ToString()
            {
                return Name;
            }
        }
    }
}
