/*
 * Holds the in-memory copies of the database that the views bind to, plus the methods that keep
 * them matching writes made elsewhere. PopulateLibraryCollectionsFromDB fills the library and
 * sample collections once the database is connected. Most Add and Update methods change only the
 * collections and take IDs from the caller, so the matching database write has to happen
 * separately. Samples move in two steps: FillSamplesTransition offers the device's unknown
 * samples, the user ticks some, and StoreSelectedSamples writes the ticked ones and empties the
 * offer. SetDeviceRecipes replaces the device recipe list wholesale.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using soldaNix.Classes;

namespace soldaNix.Models
{
    /// <summary>
    /// The collections the views bind to, filled from the database at start and kept in step
    /// with it. Apart from OCAppUsers they are created once and refilled, never replaced: the
    /// recipe name converters keep the reference they took at construction.
    /// </summary>
    public static class Collections
    {
        /// <summary>
        /// Unlike the others, this property has a setter, because GetAppUsersFromDB swaps in a new
        /// instance. Anything bound to or holding the old instance keeps the old list, so callers
        /// must read the property again after a reload.
        /// </summary>
        public static ObservableCollection<AppUsers> OCAppUsers { get; private set; } = new ObservableCollection<AppUsers>();
        public static ObservableCollection<LibraryAreas> OCLibraryAreas { get; } = new ObservableCollection<LibraryAreas>();
        public static ObservableCollection<LibraryRecipes> OCLibraryRecipes { get; } = new ObservableCollection<LibraryRecipes>();
        public static ObservableCollection<LibraryTours> OCLibraryTours { get; } = new ObservableCollection<LibraryTours>();
        public static ObservableCollection<LibraryTourDetails> OCLibraryTourDetails { get; } = new ObservableCollection<LibraryTourDetails>();
        public static ObservableCollection<LibraryUsers> OCLibraryUsers { get; } = new ObservableCollection<LibraryUsers>();
        public static ObservableCollection<DeviceRecipes> OCDeviceRecipes { get; } = new ObservableCollection<DeviceRecipes>();
        public static ObservableCollection<SampleRecords> OCSampleRecords { get; } = new ObservableCollection<SampleRecords>();
        public static ObservableCollection<SampleRecordsTransition> OCSamplesTransition { get; } = new ObservableCollection<SampleRecordsTransition>();

        /// <summary>
        /// Fetched from the singleton on every use rather than cached.
        /// </summary>
        private static Database DB => Database.GetInstance();

        /// <summary>
        /// Clearing and re-adding keeps the same collection instance, so bindings and the
        /// converters that hold it see the new contents. Each Add raises its own change
        /// notification.
        /// </summary>
        private static void Refill<T>(ObservableCollection<T> collection, IEnumerable<T> items)
        {
            collection.Clear();
            foreach (T item in items)
                collection.Add(item);
        }

        /// <summary>
        /// Needs an open connection, so it runs after Database.DBConnect. App users are not loaded
        /// here; they wait for GetAppUsersFromDB.
        /// </summary>
        public static void PopulateLibraryCollectionsFromDB()
        {
            var conn = DB.GetConnectionSingleton();
            Refill(OCLibraryAreas, DB.GetLibraryAreaLocations(false));
            // ToList reads the whole table first, so the mapping runs in memory. Names pass
            // through localiseRecipeName, so the text held here can differ from the English stored
            // in the table.
            Refill(OCLibraryRecipes, conn.Table<LibraryRecipesTbl>().ToList().Select(r => new LibraryRecipes
            {
                LibraryRecipeID = r.LibraryRecipeID,
                LibraryRecipeName = DB.localiseRecipeName(r.LibraryRecipeName),
                LibraryRecipeFlowRate = r.LibraryRecipeFlowRate,
                LibraryRecipeInterval = r.LibraryRecipeInterval,
                LibraryRecipeNoRuns = r.LibraryRecipeNoRuns,
                LibraryRecipeTargetVolume = r.LibraryRecipeTargetVolume,
                LibraryRecipeArchived = r.LibraryRecipeArchived
            }));
            Refill(OCLibraryTours, conn.Table<LibraryToursTbl>().ToList().Select(t => new LibraryTours
            {
                LibraryTourID = t.LibraryTourID,
                LibraryTourName = t.LibraryTourName,
                LibraryTourRecipeID = t.LibraryTourRecipeID,
                LibraryTourRecipeName = t.LibraryTourRecipeName,
                LibraryTourAreaID = t.LibraryTourAreaID,
                LibraryTourType = t.LibraryTourType
            }));
            Refill(OCLibraryTourDetails, conn.Table<LibraryTourDetailsTbl>().ToList().Select(d => new LibraryTourDetails
            {
                LibraryTourDetailsID = d.LibraryTourDetailsID,
                LibraryTourDetailsTourID = d.LibraryTourDetailsTourID,
                LibraryTourDetailsAreaID = d.LibraryTourDetailsAreaID,
                LibraryTourDetailsLocationID = d.LibraryTourDetailsLocationID,
                LibraryTourDetailsSequence = d.LibraryTourDetailsSequence
            }));
            // The Where comes before ToList, so SQLite-net applies the unarchived filter in the
            // query and archived library users never reach the collection. The int PIN becomes a
            // string here.
            Refill(OCLibraryUsers, conn.Table<LibraryUsersTbl>().Where(u => u.LibraryUserArchived == 0).ToList().Select(u => new LibraryUsers
            {
                LibraryUserID = u.LibraryUserID,
                LibraryUserName = u.LibraryUserName,
                LibraryUserPIN = u.LibraryUserPIN.ToString(),
                LibraryUserArchived = u.LibraryUserArchived,
                LibraryUserDeviceIndexNo = u.LibraryUserDeviceIndexNo,
                LibraryUserRFID = u.LibraryUserRFID
            }));
            // SampleRecords is itself the mapped row type, so rows are loaded as they are, with no
            // copy.
            Refill(OCSampleRecords, conn.Table<SampleRecords>().ToList());
        }

        #region App users

        /// <summary>
        /// Replaces OCAppUsers with the users in the database, archived ones only when asked.
        /// </summary>
        public static void GetAppUsersFromDB(bool includeArchived)
        {
            // The filter runs in memory after the whole table is read. With includeArchived true
            // every row is kept; otherwise only rows with AppUserArchived 0. Disabled users are
            // kept either way, and the password column is copied as the stored hash.
            OCAppUsers = new ObservableCollection<AppUsers>(DB.GetConnectionSingleton().Table<AppUsersTbl>().ToList()
                .Where(u => includeArchived || u.AppUserArchived == 0)
                .Select(u => new AppUsers
                {
                    AppUserID = u.AppUserID,
                    AppUserName = u.AppUserName,
                    AppUserPassword = u.AppUserPassword,
                    AppUserLevel = u.AppUserLevel,
                    AppUserNotes = u.AppUserNotes,
                    AppUserDisabled = u.AppUserDisabled,
                    AppUserArchived = u.AppUserArchived
                }));
        }

        private static AppUsers FindAppUser(int userID)
        {
            // Returns the first match or null. The methods below therefore do nothing for an
            // unknown ID, and with duplicate IDs only the first copy changes.
            return OCAppUsers.FirstOrDefault(u => u.AppUserID == userID);
        }

        public static void AddAppUser(int userID, string userName, string password, Globals.UserLevels level, string notes, int disabled)
        {
            // The password is hashed here, so callers pass plain text and the collection holds the
            // same SHA-256 form as the table. AppUserArchived keeps its default of 0.
            OCAppUsers.Add(new AppUsers
            {
                AppUserID = userID,
                AppUserName = userName,
                AppUserPassword = Security.SHA256Encode(password),
                AppUserLevel = (int)level,
                AppUserNotes = notes,
                AppUserDisabled = disabled
            });
        }

        public static void UpdateAppUser(int userID, string userName, Globals.UserLevels level, string notes, int disabled, int archived)
        {
            // The password is left untouched; UpdateAppUserPassword changes it.
            AppUsers user = FindAppUser(userID);
            if (user == null)
                return;
            user.AppUserName = userName;
            user.AppUserLevel = (int)level;
            user.AppUserNotes = notes;
            user.AppUserDisabled = disabled;
            user.AppUserArchived = archived;
        }

        public static void UpdateAppUserPassword(int userID, string password)
        {
            // With a null-conditional assignment, the right side is evaluated only when a user is
            // found, so nothing is hashed for an unknown ID.
            FindAppUser(userID)?.AppUserPassword = Security.SHA256Encode(password);
        }

        public static void DisableAppUser(int userID)
        {
            FindAppUser(userID)?.AppUserDisabled = 1;
        }

        public static void EnableAppUser(int userID)
        {
            FindAppUser(userID)?.AppUserDisabled = 0;
        }

        public static void ArchiveAppUser(int userID)
        {
            FindAppUser(userID)?.AppUserArchived = 1;
        }

        public static void RestoreAppUser(int userID)
        {
            FindAppUser(userID)?.AppUserArchived = 0;
        }

        #endregion

        #region Library

        public static void AddLibraryArea(int areaID, string areaName, int archived)
        {
            OCLibraryAreas.Add(new LibraryAreas { LibraryAreaID = areaID, LibraryAreaName = areaName, LibraryAreaArchived = archived });
        }

        public static void UpdateLibraryArea(int areaID, string areaName)
        {
            OCLibraryAreas.FirstOrDefault(a => a.LibraryAreaID == areaID)?.LibraryAreaName = areaName;
        }

        public static void AddLibraryLocation(int locationID, int areaID, string locationName)
        {
            // If no area has areaID, the location is dropped without notice.
            OCLibraryAreas.FirstOrDefault(a => a.LibraryAreaID == areaID)?.Locations.Add(new LibraryLocations
            {
                LibraryLocationID = locationID,
                LibraryLocationName = locationName,
                LibraryLocationAreaID = areaID
            });
        }

        public static void AddLibraryRecipe(int recipeID, string recipeName, int flowRate, int interval, int noRuns, int targetVolume)
        {
            // The name is stored as passed, not run through localiseRecipeName as it is on load.
            OCLibraryRecipes.Add(new LibraryRecipes
            {
                LibraryRecipeID = recipeID,
                LibraryRecipeName = recipeName,
                LibraryRecipeFlowRate = flowRate,
                LibraryRecipeInterval = interval,
                LibraryRecipeNoRuns = noRuns,
                LibraryRecipeTargetVolume = targetVolume
            });
        }

        public static void UpdateLibraryRecipe(int recipeID, string recipeName, int flowRate, int interval, int noRuns, int targetVolume)
        {
            LibraryRecipes recipe = OCLibraryRecipes.FirstOrDefault(r => r.LibraryRecipeID == recipeID);
            if (recipe == null)
                return;
            recipe.LibraryRecipeName = recipeName;
            recipe.LibraryRecipeFlowRate = flowRate;
            recipe.LibraryRecipeInterval = interval;
            recipe.LibraryRecipeNoRuns = noRuns;
            recipe.LibraryRecipeTargetVolume = targetVolume;
        }

        public static void UpdateLibraryTourRecipe(int tourID, string recipeName, int recipeID)
        {
            LibraryTours tour = OCLibraryTours.FirstOrDefault(t => t.LibraryTourID == tourID);
            if (tour == null)
                return;
            // Name and ID are set together so the tour's copy of the recipe stays paired.
            tour.LibraryTourRecipeName = recipeName;
            tour.LibraryTourRecipeID = recipeID;
        }

        public static void AddLibraryTourDetails(int detailsID, int tourID, int areaID, int locationID, int sequence)
        {
            OCLibraryTourDetails.Add(new LibraryTourDetails
            {
                LibraryTourDetailsID = detailsID,
                LibraryTourDetailsTourID = tourID,
                LibraryTourDetailsAreaID = areaID,
                LibraryTourDetailsLocationID = locationID,
                LibraryTourDetailsSequence = sequence
            });
        }

        /// <summary>
        /// Removes the detail rows of one tour.
        /// </summary>
        public static void ClearDeviceTourDetails(int tourID)
        {
            // ToList takes a snapshot first, because removing from OCLibraryTourDetails while the
            // Where still enumerates it would throw.
            foreach (var detail in OCLibraryTourDetails.Where(d => d.LibraryTourDetailsTourID == tourID).ToList())
                OCLibraryTourDetails.Remove(detail);
        }

        #endregion

        #region Device and samples

        /// <summary>
        /// Puts a library recipe on the device's list under the next free ID.
        /// </summary>
        public static DeviceRecipes AddDeviceRecipe(LibraryRecipes recipe)
        {
            // The ID is one more than the highest held, or 1 when the list is empty. With IDs 1, 2
            // and 5 the new recipe gets 6, and gaps are not reused. All values, including the
            // displayed name, are copied from the library recipe.
            var deviceRecipe = new DeviceRecipes
            {
                DeviceRecipeID = OCDeviceRecipes.Select(r => r.DeviceRecipeID).DefaultIfEmpty(0).Max() + 1,
                DeviceRecipeName = recipe.LibraryRecipeName,
                DeviceRecipeFlowRate = recipe.LibraryRecipeFlowRate,
                DeviceRecipeInterval = recipe.LibraryRecipeInterval,
                DeviceRecipeNoRuns = recipe.LibraryRecipeNoRuns,
                DeviceRecipeTargetVolume = recipe.LibraryRecipeTargetVolume
            };
            OCDeviceRecipes.Add(deviceRecipe);
            return deviceRecipe;
        }

        /// <summary>
        /// Takes the device's recipe list; true when it differs from the one held.
        /// </summary>
        public static bool SetDeviceRecipes(IList<DeviceRecipes> deviceRecipes)
        {
            // Lists are compared pairwise and in order, on ID and name only. The same pairs in
            // another order differ, a list that differs only in flow rate does not, and a
            // different count always differs. The comparison must run before Refill overwrites the
            // held list.
            bool differs = !deviceRecipes.Select(r => (r.DeviceRecipeID, r.DeviceRecipeName))
                .SequenceEqual(OCDeviceRecipes.Select(r => (r.DeviceRecipeID, r.DeviceRecipeName)));
            Refill(OCDeviceRecipes, deviceRecipes);
            return differs;
        }

        /// <summary>
        /// Offers the device's samples whose reference the database lacks.
        /// </summary>
        public static void FillSamplesTransition(IEnumerable<SampleRecordsTransition> deviceSamples)
        {
            // A HashSet gives one lookup per device sample. For example, with references A and B
            // stored and the device holding A, B and C, only C is offered. Two device samples
            // sharing a new reference are both offered.
            var known = OCSampleRecords.Select(s => s.SampleRecordUniqueRef).ToHashSet();
            Refill(OCSamplesTransition, deviceSamples.Where(s => !known.Contains(s.SampleRecordUniqueRef)));
        }

        /// <summary>
        /// Stores the ticked samples as sample records, then empties the offer. Returns how many
        /// were stored.
        /// </summary>
        public static int StoreSelectedSamples()
        {
            // The snapshot is taken first because the offer is cleared afterwards. Each ticked
            // sample is written to the database and then added to OCSampleRecords; unticked ones
            // are discarded by the clear.
            var selected = OCSamplesTransition.Where(s => s.IsSelected).ToList();
            foreach (var sample in selected)
            {
                DB.AddSampleRecord(sample);
                OCSampleRecords.Add(sample);
            }
            OCSamplesTransition.Clear();
            // DeviceWorker.DownloadAsync treats any count above zero as a change.
            return selected.Count;
        }

        public static void UpdateSampleRecordUploadedToEnVigil(int sampleRecordID, bool uploaded)
        {
            // Does nothing when no record has that ID.
            OCSampleRecords.FirstOrDefault(s => s.SampleRecordID == sampleRecordID)?.SampleRecordUploadedToEnVigil = uploaded;
        }

        #endregion
    }
}
