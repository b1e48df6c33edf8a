/*
 * Maps the SQLite tables to classes for SQLite-net: each [Table] attribute names the table, and
 * each public property is a column of the same name. Every class has an integer key that SQLite
 * numbers on insert. Flags such as Archived and Disabled are ints holding 0 or 1. Links between
 * tables are plain ID columns with no constraint declared here, so keeping them consistent falls
 * to the code that writes the rows.
 */
using System;
using SQLite;

namespace soldaNix.Classes
{
    // The database's tables. A class's name is its table's plus Tbl.

    [Table("AppUsers")]
    public class AppUsersTbl
    {
        [PrimaryKey, AutoIncrement]
        public int AppUserID { get; set; }
        public string AppUserName { get; set; }
        /// <summary>Security.SHA256Encode of the password.</summary>
        public string AppUserPassword { get; set; }
        /// <summary>
        /// Holds a Globals.UserLevels value from 2 to 4. UserSession.HasRequiredLevel compares it
        /// with &gt;=, so a higher number grants everything a lower one does.
        /// </summary>
        public int AppUserLevel { get; set; }
        /// <summary>
        /// Defaults to an empty string, so a new row stores "" rather than null when no notes are
        /// given.
        /// </summary>
        public string AppUserNotes { get; set; } = "";
        public int AppUserDisabled { get; set; }
        public int AppUserArchived { get; set; }
    }

    [Table("SystemLog")]
    public class SystemLogTbl
    {
        [PrimaryKey, AutoIncrement]
        public int SystemLogID { get; set; }
        public DateTime SystemLogTimeStamp { get; set; }
        public string SystemLogUser { get; set; }
        public int SystemLogUserID { get; set; }
        public string SystemLogMachine { get; set; }
        public string SystemLogDetail { get; set; }
        /// <summary>
        /// Holds one of the GlobalConverters.Operation codes, 100 to 140. The entity and record
        /// types below are decoded by GetEntityTypeStr and GetRecordTypeStr.
        /// </summary>
        public int SystemLogActionType { get; set; }
        public int SystemLogEntityType { get; set; }
        public int SystemLogRecordType { get; set; }
    }

    [Table("SystemLogUserLoginAttempts")]
    public class SystemLogUserLoginAttemptsTbl
    {
        [PrimaryKey, AutoIncrement]
        public int AttemptID { get; set; }
        public DateTime AttemptTime { get; set; }
        /// <summary>
        /// Stores the name as typed rather than an ID, so it can record a name that matches no
        /// account.
        /// </summary>
        public string AppUserNameAttempt { get; set; }
        /// <summary>1 success, 0 failure.</summary>
        public int AttemptSuccess { get; set; }
    }

    [Table("LibraryAreas")]
    public class LibraryAreasTbl
    {
        [PrimaryKey, AutoIncrement]
        public int LibraryAreaID { get; set; }
        public string LibraryAreaName { get; set; }
        public int LibraryAreaArchived { get; set; }
    }

    [Table("LibraryLocations")]
    public class LibraryLocationsTbl
    {
        [PrimaryKey, AutoIncrement]
        public int LibraryLocationID { get; set; }
        public string LibraryLocationName { get; set; }
        /// <summary>
        /// Points at LibraryAreas.LibraryAreaID. Collections.AddLibraryLocation uses it to find the
        /// area whose Locations list receives the new row.
        /// </summary>
        public int LibraryLocationAreaID { get; set; }
        public int LibraryLocationArchived { get; set; }
    }

    [Table("LibraryRecipes")]
    public class LibraryRecipesTbl
    {
        [PrimaryKey, AutoIncrement]
        public int LibraryRecipeID { get; set; }
        /// <summary>Stored in English, e.g. "2000L Intermittent 100 L/min".</summary>
        public string LibraryRecipeName { get; set; }
        /// <summary>0 is 50 L/min, 1 is 100 L/min.</summary>
        public int LibraryRecipeFlowRate { get; set; }
        /// <summary>Seconds between runs.</summary>
        public int LibraryRecipeInterval { get; set; }
        public int LibraryRecipeNoRuns { get; set; }
        public int LibraryRecipeTargetVolume { get; set; }
        public int LibraryRecipeArchived { get; set; }
    }

    [Table("LibraryTours")]
    public class LibraryToursTbl
    {
        [PrimaryKey, AutoIncrement]
        public int LibraryTourID { get; set; }
        public string LibraryTourName { get; set; }
        /// <summary>
        /// The recipe's ID and its name are both kept on the tour.
        /// Collections.UpdateLibraryTourRecipe changes the two together so they stay paired.
        /// </summary>
        public int LibraryTourRecipeID { get; set; }
        public string LibraryTourRecipeName { get; set; }
        public int LibraryTourAreaID { get; set; }
        public string LibraryTourAreaName { get; set; }
        /// <summary>0 area tour, 1 location tour.</summary>
        public int LibraryTourType { get; set; }
    }

    [Table("LibraryTourDetails")]
    public class LibraryTourDetailsTbl
    {
        [PrimaryKey, AutoIncrement]
        public int LibraryTourDetailsID { get; set; }
        public int LibraryTourDetailsTourID { get; set; }
        public int LibraryTourDetailsAreaID { get; set; }
        public string LibraryTourDetailsAreaName { get; set; }
        public int LibraryTourDetailsLocationID { get; set; }
        public string LibraryTourDetailsLocationName { get; set; }
        public int LibraryTourDetailsSequence { get; set; }
    }

    [Table("LibraryUsers")]
    public class LibraryUsersTbl
    {
        [PrimaryKey, AutoIncrement]
        public int LibraryUserID { get; set; }
        public string LibraryUserName { get; set; }
        /// <summary>
        /// Because this is an int, leading zeros are lost: 0123 is stored as 123, and Collections
        /// turns it back into the string "123".
        /// </summary>
        public int LibraryUserPIN { get; set; }
        public int LibraryUserArchived { get; set; }
        public int LibraryUserDeviceIndexNo { get; set; }
        public string LibraryUserRFID { get; set; }
    }
}
