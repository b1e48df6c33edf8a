/*
 * Plain model classes for application users, the library (areas, locations, recipes, tours, tour
 * details and device users), device recipes and downloaded samples. Classes deriving from Notifier
 * raise PropertyChanged only for properties whose setters go through Set. Auto-properties beside
 * them change silently, so a bound view shows edits to those only after it rebinds or reloads.
 * SampleRecords is the one class here mapped to a SQLite table, and SampleRecordsTransition adds
 * to it a selection flag kept out of the mapped columns.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using SQLite;

namespace soldaNix.Models
{
    /// <summary>
    /// Base of the models that are edited in place or bound two-way, so the views follow.
    /// </summary>
    public abstract class Notifier : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised by Set with the property's name; null until a view or other listener subscribes.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The compiler fills in the caller's property name through CallerMemberName, so a setter
        /// calls Set(ref field, value) with no name; passing one explicitly would announce a
        /// different property.
        /// </summary>
        protected void Set<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            field = value;
            // Notifies on every assignment, including one that leaves the value as it was.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Only the name, level, notes, disabled and archived properties notify; the ID and password
    /// are plain auto-properties.
    /// </summary>
    public class AppUsers : Notifier
    {
        private string appUserName;
        private int appUserLevel, appUserDisabled, appUserArchived;
        private string appUserNotes;

        public int AppUserID { get; set; }
        public string AppUserName { get => appUserName; set => Set(ref appUserName, value); }
        public string AppUserPassword { get; set; }
        public int AppUserLevel { get => appUserLevel; set => Set(ref appUserLevel, value); }
        public string AppUserNotes { get => appUserNotes; set => Set(ref appUserNotes, value); }
        /// <summary>
        /// Disabled and archived are held as ints; the tests treat 1 as set and 0 as clear.
        /// </summary>
        public int AppUserDisabled { get => appUserDisabled; set => Set(ref appUserDisabled, value); }
        public int AppUserArchived { get => appUserArchived; set => Set(ref appUserArchived, value); }
    }

    public class LibraryAreas : Notifier
    {
        private string libraryAreaName;

        public int LibraryAreaID { get; set; }
        public string LibraryAreaName { get => libraryAreaName; set => Set(ref libraryAreaName, value); }
        public int LibraryAreaArchived { get; set; }
        /// <summary>
        /// Starts as an empty collection, so an area with no locations can be bound and appended to
        /// without a null check, and added locations appear under the area in a bound tree.
        /// </summary>
        public ObservableCollection<LibraryLocations> Locations { get; set; } = new ObservableCollection<LibraryLocations>();
    }

    /// <summary>
    /// Not a Notifier, so changes to a location's fields after binding are not announced.
    /// LibraryLocationAreaID holds the owning area's LibraryAreaID, which the library page uses to
    /// find the area of a selected location.
    /// </summary>
    public class LibraryLocations
    {
        public int LibraryLocationID { get; set; }
        public string LibraryLocationName { get; set; }
        public int LibraryLocationAreaID { get; set; }
        public int LibraryLocationArchived { get; set; }
    }

    public class LibraryRecipes : Notifier
    {
        private string libraryRecipeName;

        public int LibraryRecipeID { get; set; }
        public string LibraryRecipeName { get => libraryRecipeName; set => Set(ref libraryRecipeName, value); }
        public int LibraryRecipeFlowRate { get; set; }
        public int LibraryRecipeInterval { get; set; }
        public int LibraryRecipeNoRuns { get; set; }
        public int LibraryRecipeTargetVolume { get; set; }
        public int LibraryRecipeArchived { get; set; }
    }

    public class LibraryTours : Notifier
    {
        /// <summary>
        /// The recipe's ID and its name are kept side by side, both notifying, so a tour list can
        /// show the name without looking the recipe up.
        /// </summary>
        private string libraryTourName, libraryTourRecipeName;
        private int libraryTourRecipeID;

        public int LibraryTourID { get; set; }
        public string LibraryTourName { get => libraryTourName; set => Set(ref libraryTourName, value); }
        public int LibraryTourRecipeID { get => libraryTourRecipeID; set => Set(ref libraryTourRecipeID, value); }
        public string LibraryTourRecipeName { get => libraryTourRecipeName; set => Set(ref libraryTourRecipeName, value); }
        public int LibraryTourAreaID { get; set; }
        public int LibraryTourType { get; set; }
    }

    /// <summary>
    /// Carries a tour's ID, an area and location ID and a sequence number, with no change
    /// notification.
    /// </summary>
    public class LibraryTourDetails
    {
        public int LibraryTourDetailsID { get; set; }
        public int LibraryTourDetailsTourID { get; set; }
        public int LibraryTourDetailsAreaID { get; set; }
        public int LibraryTourDetailsLocationID { get; set; }
        public int LibraryTourDetailsSequence { get; set; }
    }

    public class LibraryUsers : Notifier
    {
        private string libraryUserName, libraryUserPIN;

        public int LibraryUserID { get; set; }
        public string LibraryUserName { get => libraryUserName; set => Set(ref libraryUserName, value); }
        public string LibraryUserPIN { get => libraryUserPIN; set => Set(ref libraryUserPIN, value); }
        public int LibraryUserArchived { get; set; }
        public int LibraryUserDeviceIndexNo { get; set; }
        public string LibraryUserRFID { get; set; }
    }

    /// <summary>
    /// A recipe on the device's list, as the Recipes page shows it and the device holds it.
    /// </summary>
    public class DeviceRecipes
    {
        public int DeviceRecipeID { get; set; }
        public string DeviceRecipeName { get; set; }
        public int DeviceRecipeFlowRate { get; set; }
        public int DeviceRecipeInterval { get; set; }
        public int DeviceRecipeNoRuns { get; set; }
        public int DeviceRecipeTargetVolume { get; set; }
    }

    /// <summary>
    /// A sample taken by the device, stored in the SampleRecords table once downloaded.
    /// </summary>
    [Table("SampleRecords")]
    public class SampleRecords
    {
        /// <summary>
        /// SQLite-net fills this in on insert, so a new record's ID stays 0 until it is stored.
        /// </summary>
        [PrimaryKey, AutoIncrement]
        public int SampleRecordID { get; set; }
        /// <summary>
        /// Text columns default to an empty string rather than null, so a record filled from
        /// partial data still stores a value in each.
        /// </summary>
        public string SampleRecordUniqueRef { get; set; } = "";
        public DateTime SampleRecordStartDateTime { get; set; }
        public DateTime SampleRecordEndDateTime { get; set; }
        /// <summary>1 is a completed sample.</summary>
        public int SampleRecordStatus { get; set; }
        public int SampleRecordVolume { get; set; }
        public int SampleRecordFlowRate { get; set; }
        public string SampleRecordPlateID { get; set; } = "";
        public string SampleRecordArea { get; set; } = "";
        public string SampleRecordLocation { get; set; } = "";
        public string SampleRecordUser { get; set; } = "";
        public int SampleRecordTargetVolume { get; set; }
        public int SampleRecordTargetFlowRate { get; set; }
        public int SampleRecordNoRuns { get; set; }
        public int SampleRecordInterval { get; set; }
        public string SampleRecordTour { get; set; } = "";
        public string SampleRecordRecipe { get; set; } = "";
        public string SampleRecordPlateNo { get; set; } = "";
        public string SampleRecordPlateLot { get; set; } = "";
        public string SampleRecordPlateBatch { get; set; } = "";
        public DateTime SampleRecordPlateExpiry { get; set; }
        public string SampleRecordVerification { get; set; } = "";
        public bool SampleRecordUploadedToEnVigil { get; set; }
    }

    /// <summary>
    /// A sample on the device that the database lacks, offered in SamplesTransitionDialog.
    /// </summary>
    public class SampleRecordsTransition : SampleRecords, INotifyPropertyChanged
    {
        /// <summary>
        /// Starts true, so every sample offered for download begins ticked.
        /// </summary>
        private bool isSelected = true;

        /// <summary>
        /// Declared here because SampleRecords does not derive from Notifier; only IsSelected
        /// raises it.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Ignore keeps this flag out of the columns SQLite-net maps for this type.
        /// </summary>
        [Ignore]
        public bool IsSelected
        {
            get => isSelected;
            set
            {
                isSelected = value;
                // Raised on every assignment, so a bound check box follows each change.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
            }
        }
    }
}
