/*
 * Holds the program's single SQLite connection and carries out all of its database work: opening
 * and seeding the file, signing users in and maintaining them, writing audit rows, and reading and
 * writing library areas, locations, recipes, tours and sample records. Every query goes through
 * the connection field. That field is null until DBConnect and again after DBDisconnect, so
 * DBConnect has to come first. Around a file copy the order is DBDisconnect, copy, DBConnect, then
 * DBUpdateAndVerify. Passwords are kept only as SHA256Encode hashes, and audit rows name the user
 * held in UserSession.CurrentUser.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using SQLite;
using soldaNix.Models;
using soldaNix.Properties;

namespace soldaNix.Classes
{
    /// <summary>
    /// The program's SQLite database, at Settings.AppActiveDatabasePath, through one shared
    /// connection.
    /// </summary>
    public class Database
    {
        // Stamped into a new file as PRAGMA application_id, so a restored file can be told apart
        // from another program's database.
        private const int ApplicationID = 0x736F6C64;

        /// <summary>
        /// Built by the static initializer, with no connection opened, so GetInstance never touches
        /// the file.
        /// </summary>
        private static readonly Database instance = new Database();
        /// <summary>
        /// None of the query methods below check this for null, so calling one before DBConnect or
        /// after DBDisconnect throws a NullReferenceException.
        /// </summary>
        private SQLiteConnection connection;

        public static Database GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// Gives null while the database is closed. A reference kept across DBDisconnect points to
        /// a closed connection.
        /// </summary>
        public SQLiteConnection GetConnectionSingleton()
        {
            return connection;
        }

        /// <summary>
        /// Opens the database when it is closed and creates the tables it lacks. An empty path
        /// setting is filled with a file in the user's local application data.
        /// </summary>
        public void DBConnect()
        {
            // A second call does nothing, so reopening on another path needs DBDisconnect first.
            if (connection != null)
                return;

            // The chosen path is saved at once, so later runs open the same file.
            if (string.IsNullOrEmpty(Settings.Default.AppActiveDatabasePath))
            {
                string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "soldaNix");
                Directory.CreateDirectory(folder);
                Settings.Default.AppActiveDatabasePath = Path.Combine(folder, "beldalix.db");
                Settings.Default.Save();
            }

            // sqlite-net's default open flags create the file when it does not exist.
            connection = new SQLiteConnection(Settings.Default.AppActiveDatabasePath);
            try
            {
                // Reading sqlite_master is the first real read, so a file that is not a database
                // throws here. A file with no schema objects is treated as new and gets the ID.
                // This happens before CreateTables because afterwards the count is never 0. A
                // database that already has tables keeps whatever ID it had, and DBUpdateAndVerify
                // judges that ID.
                if (connection.ExecuteScalar<int>("SELECT count(*) FROM sqlite_master") == 0)
                    connection.Execute($"PRAGMA application_id = {ApplicationID}");
                // For a table that already exists, sqlite-net's CreateTable adds any columns the
                // model class has gained, which brings an older file up to date.
                CreateTables();
            }
            catch (SQLiteException)
            {
                // A file that is not a database stays open, so DBUpdateAndVerify can say so.
            }
        }

        /// <summary>
        /// Closes the connection, so the file can be copied by backup and restore.
        /// </summary>
        public void DBDisconnect()
        {
            // Clearing the field is what lets the next DBConnect open again, because DBConnect
            // returns early on a non-null connection. A second call does nothing.
            connection?.Close();
            connection = null;
        }

        /// <summary>
        /// After a restore: brings the tables up to date and tells whether the file is a sound
        /// database of this program.
        /// </summary>
        public bool DBUpdateAndVerify()
        {
            // Relies on the connection DBConnect leaves open, even for a file that is not a
            // database. CreateTables runs before the checks, so a file that then fails may already
            // have gained tables and the admin row.
            try
            {
                CreateTables();
                // A sound file gives the single row "ok". Otherwise the first row describes a
                // problem. A file stamped by another program fails the second test.
                return connection.ExecuteScalar<string>("PRAGMA integrity_check") == "ok"
                    && connection.ExecuteScalar<int>("PRAGMA application_id") == ApplicationID;
            }
            catch (SQLiteException)
            {
                // Reached when the file is not a database, or is damaged badly enough that SQLite
                // refuses it.
                return false;
            }
        }

        /// <summary>
        /// A new database holds one user, admin / admin, who is asked for a new password at the
        /// first sign-in.
        /// </summary>
        private void CreateTables()
        {
            // Cheap on tables that already exist, so this can run on every connect and after every
            // restore.
            connection.CreateTable<AppUsersTbl>();
            connection.CreateTable<SystemLogTbl>();
            connection.CreateTable<SystemLogUserLoginAttemptsTbl>();
            connection.CreateTable<LibraryAreasTbl>();
            connection.CreateTable<LibraryLocationsTbl>();
            connection.CreateTable<LibraryRecipesTbl>();
            connection.CreateTable<LibraryToursTbl>();
            connection.CreateTable<LibraryTourDetailsTbl>();
            connection.CreateTable<LibraryUsersTbl>();
            connection.CreateTable<SampleRecords>();

            // The count includes disabled and archived users, so archiving admin does not bring
            // back a fresh admin. Only an empty table does.
            if (connection.Table<AppUsersTbl>().Count() == 0)
            {
                connection.Insert(new AppUsersTbl
                {
                    AppUserName = "admin",
                    AppUserPassword = Security.SHA256Encode("admin"),
                    AppUserLevel = (int)Globals.UserLevels.Admin
                });
            }
        }

        #region App users

        /// <summary>
        /// The user whose name and password match, or null. Disabled and archived users fail.
        /// Every call writes one login-attempt row.
        /// </summary>
        public AppUsersTbl AuthenticateAppUser(string userName, string password)
        {
            // The name is compared exactly, while AppUserNameTaken ignores case. So a user stored
            // as "admin" cannot sign in as "Admin".
            string passwordHash = Security.SHA256Encode(password);
            AppUsersTbl user = connection.Table<AppUsersTbl>().FirstOrDefault(u => u.AppUserName == userName && u.AppUserPassword == passwordHash && u.AppUserDisabled == 0 && u.AppUserArchived == 0);

            // Written for failures and successes alike, with the name as typed, because a failed
            // attempt has no user ID.
            connection.Insert(new SystemLogUserLoginAttemptsTbl
            {
                AttemptTime = DateTime.Now,
                AppUserNameAttempt = userName,
                AttemptSuccess = user != null ? 1 : 0
            });
            return user;
        }

        /// <summary>
        /// The new user's ID, or 0 when the name is taken, whatever its case.
        /// </summary>
        public int AddAppUser(string userName, string password, Globals.UserLevels level, string notes, int disabled)
        {
            // 0 can never be a real ID, because IDs start at 1.
            if (AppUserNameTaken(userName))
                return 0;

            var user = new AppUsersTbl
            {
                AppUserName = userName,
                AppUserPassword = Security.SHA256Encode(password),
                AppUserLevel = (int)level,
                AppUserNotes = notes,
                AppUserDisabled = disabled
            };
            // Insert fills in the generated key on user, which is where the returned ID comes
            // from.
            connection.Insert(user);
            return user.AppUserID;
        }

        /// <summary>
        /// False, with nothing changed, when another user has the name, whatever its case.
        /// </summary>
        public bool UpdateAppUser(int userID, string userName, Globals.UserLevels level, string notes, int disabled, int archived)
        {
            // Passing userID leaves the user's own row out, so changing only the case of one's own
            // name, "bob" to "Bob", is allowed.
            if (AppUserNameTaken(userName, userID))
                return false;
            // The password is left alone here. The result is true only when exactly one row
            // changed, so an unknown userID also gives false.
            return connection.Execute("UPDATE AppUsers SET AppUserName = ?, AppUserLevel = ?, AppUserNotes = ?, AppUserDisabled = ?, AppUserArchived = ? WHERE AppUserID = ?",
                userName, (int)level, notes, disabled, archived, userID) == 1;
        }

        /// <summary>
        /// Whether a user other than exceptUserID has the name, whatever its case. IDs start at 1.
        /// </summary>
        private bool AppUserNameTaken(string userName, int exceptUserID = 0)
        {
            // SQLite's lower() folds only ASCII letters, so "Émile" and "émile" count as different
            // names. The default exceptUserID of 0 matches no row, so every user counts.
            return connection.ExecuteScalar<int>("SELECT count(*) FROM AppUsers WHERE lower(AppUserName) = lower(?) AND AppUserID <> ?", userName, exceptUserID) > 0;
        }

        public void UpdateAppUserPassword(int userID, string password)
        {
            // An unknown ID changes nothing and reports nothing.
            connection.Execute("UPDATE AppUsers SET AppUserPassword = ? WHERE AppUserID = ?", Security.SHA256Encode(password), userID);
        }

        /// <summary>
        /// Disabled and archived are separate flags. AuthenticateAppUser refuses a user with either
        /// one set.
        /// </summary>
        public void DisableAppUser(int userID)
        {
            connection.Execute("UPDATE AppUsers SET AppUserDisabled = 1 WHERE AppUserID = ?", userID);
        }

        public void EnableAppUser(int userID)
        {
            connection.Execute("UPDATE AppUsers SET AppUserDisabled = 0 WHERE AppUserID = ?", userID);
        }

        public void ArchiveAppUser(int userID)
        {
            connection.Execute("UPDATE AppUsers SET AppUserArchived = 1 WHERE AppUserID = ?", userID);
        }

        public void RestoreAppUser(int userID)
        {
            connection.Execute("UPDATE AppUsers SET AppUserArchived = 0 WHERE AppUserID = ?", userID);
        }

        public AppUsersTbl GetAppUser(int userID)
        {
            // Find gives null for an unknown ID.
            return connection.Find<AppUsersTbl>(userID);
        }

        #endregion

        #region Audit trail

        // One SystemLog row per call; the numbers are the ones GlobalConverters turns into words.
        private void AddAuditLogRecord(int actionType, int entityType, int recordType, string detail)
        {
            // Rows written with no one signed in carry the name "" and ID 0. The time is local
            // time.
            connection.Insert(new SystemLogTbl
            {
                SystemLogTimeStamp = DateTime.Now,
                SystemLogUser = UserSession.CurrentUser?.AppUserName ?? "",
                SystemLogUserID = UserSession.CurrentUser?.AppUserID ?? 0,
                SystemLogMachine = Environment.MachineName,
                SystemLogDetail = detail,
                SystemLogActionType = actionType,
                SystemLogEntityType = entityType,
                SystemLogRecordType = recordType
            });
        }

        public void AddAuditLogRecord_Create(int entityType, int recordType, string name)
        {
            AddAuditLogRecord(GlobalConverters.OperationCreate, entityType, recordType, name);
        }

        public void AddAuditLogRecord_Edit(int entityType, int recordType, string entityName, string field, string oldValue, string newValue)
        {
            // For example, entity "Pump", field "Flow", old 5 and new 7 give the detail "Pump:
            // Flow 5 -> 7".
            AddAuditLogRecord(GlobalConverters.OperationEdit, entityType, recordType, $"{entityName}: {field} {oldValue} -> {newValue}");
        }

        public void AddAuditLogRecord_Archive(int entityType, int recordType, string name)
        {
            AddAuditLogRecord(GlobalConverters.OperationArchive, entityType, recordType, name);
        }

        public void AddAuditLogRecord_Restore(int entityType, int recordType, string name)
        {
            AddAuditLogRecord(GlobalConverters.OperationRestore, entityType, recordType, name);
        }

        /// <summary>
        /// The detail comes before actionType here, unlike in the private method, so the two are
        /// swapped when passed on.
        /// </summary>
        public void AddAuditLogRecord_Action(int entityType, string detail, int actionType, int recordType)
        {
            AddAuditLogRecord(actionType, entityType, recordType, detail);
        }

        #endregion

        #region Library

        public int AddLibraryArea(string areaName, int archived)
        {
            var area = new LibraryAreasTbl { LibraryAreaName = areaName, LibraryAreaArchived = archived };
            // The generated key is written into area by Insert and returned.
            connection.Insert(area);
            return area.LibraryAreaID;
        }

        public void UpdateLibraryArea(int areaID, string areaName)
        {
            // Only the name changes. The archived flag stays as it was.
            connection.Execute("UPDATE LibraryAreas SET LibraryAreaName = ? WHERE LibraryAreaID = ?", areaName, areaID);
        }

        public int AddLibraryLocation(int areaID, string locationName)
        {
            // The archived flag is left at its default.
            var location = new LibraryLocationsTbl { LibraryLocationName = locationName, LibraryLocationAreaID = areaID };
            connection.Insert(location);
            return location.LibraryLocationID;
        }

        /// <summary>
        /// The areas, each with its own locations, archived ones only when asked.
        /// </summary>
        public List<LibraryAreas> GetLibraryAreaLocations(bool includeArchived)
        {
            // Both tables are read whole and filtered in memory. The locations are loaded once and
            // matched to each area, which keeps it to one query per table. Locations under an
            // archived or missing area are not returned, even when they are active themselves.
            var locations = connection.Table<LibraryLocationsTbl>().ToList().Where(l => includeArchived || l.LibraryLocationArchived == 0).ToList();
            // For example, with includeArchived false, an active area holding one active and one
            // archived location comes back with one location.
            return connection.Table<LibraryAreasTbl>().ToList()
                .Where(a => includeArchived || a.LibraryAreaArchived == 0)
                .Select(a => new LibraryAreas
                {
                    LibraryAreaID = a.LibraryAreaID,
                    LibraryAreaName = a.LibraryAreaName,
                    LibraryAreaArchived = a.LibraryAreaArchived,
                    Locations = new ObservableCollection<LibraryLocations>(locations
                        .Where(l => l.LibraryLocationAreaID == a.LibraryAreaID)
                        .Select(l => new LibraryLocations
                        {
                            LibraryLocationID = l.LibraryLocationID,
                            LibraryLocationName = l.LibraryLocationName,
                            LibraryLocationAreaID = l.LibraryLocationAreaID,
                            LibraryLocationArchived = l.LibraryLocationArchived
                        }))
                })
                .ToList();
        }

        public int AddLibraryRecipe(string recipeName, int flowRate, int interval, int noRuns, int targetVolume)
        {
            var recipe = new LibraryRecipesTbl
            {
                LibraryRecipeName = recipeName,
                LibraryRecipeFlowRate = flowRate,
                LibraryRecipeInterval = interval,
                LibraryRecipeNoRuns = noRuns,
                LibraryRecipeTargetVolume = targetVolume
            };
            connection.Insert(recipe);
            return recipe.LibraryRecipeID;
        }

        public void UpdateLibraryRecipe(int recipeID, string recipeName, int flowRate, int interval, int noRuns, int targetVolume)
        {
            connection.Execute("UPDATE LibraryRecipes SET LibraryRecipeName = ?, LibraryRecipeFlowRate = ?, LibraryRecipeInterval = ?, LibraryRecipeNoRuns = ?, LibraryRecipeTargetVolume = ? WHERE LibraryRecipeID = ?",
                recipeName, flowRate, interval, noRuns, targetVolume, recipeID);
        }

        /// <summary>
        /// The ID of the recipe with this stored name, or 0 when there is none.
        /// </summary>
        public int GetLibraryRecipeID(string recipeName)
        {
            // The name must match exactly, including case. When several recipes share it, only one
            // of their IDs comes back.
            return connection.Table<LibraryRecipesTbl>().FirstOrDefault(r => r.LibraryRecipeName == recipeName)?.LibraryRecipeID ?? 0;
        }

        public LibraryRecipesTbl GetLibraryRecipe(int recipeID)
        {
            return connection.Find<LibraryRecipesTbl>(recipeID);
        }

        public string GetLibraryRecipeName(int recipeID)
        {
            // An unknown ID gives "".
            return GetLibraryRecipe(recipeID)?.LibraryRecipeName ?? "";
        }

        public List<LibraryToursTbl> GetLibraryToursByRecipeID(int recipeID)
        {
            return connection.Table<LibraryToursTbl>().Where(t => t.LibraryTourRecipeID == recipeID).ToList();
        }

        public void UpdateLibraryTourRecipe(int tourID, string recipeName, int recipeID)
        {
            // A tour keeps its own copy of the recipe name. After a rename, each tour from
            // GetLibraryToursByRecipeID needs this call for the names to agree.
            connection.Execute("UPDATE LibraryTours SET LibraryTourRecipeName = ?, LibraryTourRecipeID = ? WHERE LibraryTourID = ?", recipeName, recipeID, tourID);
        }

        /// <summary>
        /// Turns the English run-mode words of a stored recipe name into the current strings.
        /// </summary>
        public string localiseRecipeName(string recipeName)
        {
            // This is a plain, case-sensitive substring replace: "Continuous 5 min" becomes the
            // resource text for Continuous followed by " 5 min". A missing resource leaves the
            // word as it was.
            return recipeName
                .Replace("Intermittent", Localisation.GetResourceString("Intermittent"))
                .Replace("Continuous", Localisation.GetResourceString("Continuous"));
        }

        #endregion

        #region Samples

        public int AddSampleRecord(SampleRecords sampleRecord)
        {
            // The ID is read back from sampleRecord after Insert fills in the key.
            connection.Insert(sampleRecord, typeof(SampleRecords));
            return sampleRecord.SampleRecordID;
        }

        public void UpdateSampleRecordUploadedToEnVigil(int sampleRecordID, bool uploaded)
        {
            // sqlite-net stores the bool as the integer 1 or 0.
            connection.Execute("UPDATE SampleRecords SET SampleRecordUploadedToEnVigil = ? WHERE SampleRecordID = ?", uploaded, sampleRecordID);
        }

        #endregion
    }
}
