/*
 * Turns the integer codes kept in the database tables into display text, mostly through
 * Localisation.GetResourceString, which returns the key itself when no resource matches. Each
 * method compares its code with fixed values and falls back to a default for anything else, so an
 * unexpected code never throws. The last three decode audit codes whose case values come from
 * constants in Globals, Enums, Audit_Type, Audit_Category and SettingsCode.
 */
namespace soldaNix.Classes
{
    /// <summary>
    /// Turns the numbers stored in the database back into words for the views, the audit trail
    /// and its CSV export.
    /// </summary>
    public static class GlobalConverters
    {
        // SystemLog action types, as Database.AddAuditLogRecord_* writes them. The callers of
        // AddAuditLogRecord_Action pass OperationAction.
        public const int OperationCreate = 100;
        /// <summary>
        /// The action codes step by ten from 100 to 140. GetOperationTypeStr matches exactly these
        /// five and shows any other value as Unknown.
        /// </summary>
        public const int OperationEdit = 110;
        public const int OperationArchive = 120;
        public const int OperationAction = 130;
        public const int OperationRestore = 140;

        /// <summary>
        /// Only 1 reads as Yes; 0, 2, -1 and every other value read as No.
        /// </summary>
        public static string GetYesNoStr(int value)
        {
            return Localisation.GetResourceString(value == 1 ? "Yes" : "No");
        }

        public static string GetUserLevelStr(int level)
        {
            return level switch
            {
                (int)Globals.UserLevels.Operator => Localisation.GetResourceString("Operator"),
                (int)Globals.UserLevels.Supervisor => Localisation.GetResourceString("Supervisor"),
                (int)Globals.UserLevels.Admin => Localisation.GetResourceString("Admin"),
                _ => Localisation.GetResourceString("Unknown")
            };
        }

        /// <summary>
        /// 0 is 50 L/min and 1 is 100 L/min, as RecipeDialog's flow rate combo.
        /// </summary>
        public static string GetFlowRateStr(int flowRate)
        {
            // Any non-zero code, not just 1, gives 100 L/min. The text is returned as it stands,
            // with no resource lookup, so it reads the same in every language.
            return flowRate == 0 ? "50 L/min" : "100 L/min";
        }

        /// <summary>
        /// 0 is an area tour and 1 a location tour, as TourAddEdit stores them.
        /// </summary>
        public static string GetTourTypeStr(int tourType)
        {
            // Any non-zero value counts as a location tour.
            return Localisation.GetResourceString(tourType == 0 ? "AreaTour" : "LocationTour");
        }

        public static string GetOperationTypeStr(int operationType)
        {
            return operationType switch
            {
                OperationCreate => Localisation.GetResourceString("Create"),
                OperationEdit => Localisation.GetResourceString("Edit"),
                OperationArchive => Localisation.GetResourceString("Archive"),
                OperationAction => Localisation.GetResourceString("Action"),
                OperationRestore => Localisation.GetResourceString("Restore"),
                _ => Localisation.GetResourceString("Unknown")
            };
        }

        /// <summary>
        /// Traced through the constants, the cases are 10 areas, 30 tours, 40 library users, 50
        /// recipes, 60 device and 110 application. Switch labels must be distinct constants, so a
        /// new case needs a number not in that list.
        /// </summary>
        public static string GetEntityTypeStr(int entityType)
        {
            return entityType switch
            {
                (int)Audit_Type.Library_Areas => Localisation.GetResourceString("LibraryAreas"),
                (int)SettingsCode.AddGroup.Tour => Localisation.GetResourceString("LibraryTours"),
                Enums.AuditTask.LibraryUserConfiguration => Localisation.GetResourceString("LibraryUsers"),
                50 => Localisation.GetResourceString("LibraryRecipes"),
                (int)Globals.AuditTrailModules.Device => Localisation.GetResourceString("Device"),
                Globals.AuditLogItems.AppUsers => Localisation.GetResourceString("Application"),
                _ => Localisation.GetResourceString("Unknown")
            };
        }

        /// <summary>
        /// The cases resolve to 0 user, 10 recipe, 20 area, 30 database, 40 tour, 50 library user
        /// and 60 settings. A number can mean something different here than in GetEntityTypeStr: 40
        /// is a tour here and library users there.
        /// </summary>
        public static string GetRecordTypeStr(int recordType)
        {
            return recordType switch
            {
                0 => Localisation.GetResourceString("User"),
                10 => Localisation.GetResourceString("Recipe"),
                (int)Audit_Category.Devices => Localisation.GetResourceString("Area"),
                30 => Localisation.GetResourceString("Database"),
                (int)SettingsCode.TourAdditionalLocation.Tour => Localisation.GetResourceString("Tour"),
                Enums.AuditRecordType.UserRecord => Localisation.GetResourceString("LibraryUser"),
                (int)Globals.AuditTrailModuleEvents.Settings => Localisation.GetResourceString("Settings"),
                _ => Localisation.GetResourceString("Unknown")
            };
        }
    }
}
