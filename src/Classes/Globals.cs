namespace soldaNix.Classes
{
    public static class Globals
    {
        /// <summary>
        /// Stored as AppUserLevel; AppUserDialog maps combo index i to level i + 2.
        /// </summary>
        public enum UserLevels
        {
            Operator = 2,
            Supervisor = 3,
            Admin = 4
        }

        // Audit entity types. BackupRestore passes 110 as a literal for the application.
        public static class AuditLogItems
        {
            public const int AppUsers = 110;
        }

        public enum AuditTrailModules
        {
            Device = 60
        }

        public enum AuditTrailModuleEvents
        {
            Settings = 60
        }

        /// <summary>
        /// SynchroniseDialog's downloadOrUpload: 0 downloads, 1 uploads.
        /// </summary>
        public enum DeviceCommands
        {
            SendDeviceRecipe = 1
        }

        /// <summary>
        /// Kinds of pending device changes; 100 stands for all of them.
        /// </summary>
        public enum DeviceDataUploadTypes
        {
            DeviceRecipe = 1,
            All = 100
        }

        public enum PetriDishEnable
        {
            Off = 0,
            On = 1
        }

        public enum TourRFIDPopup
        {
            Off = 0,
            Unauthorised = 2
        }

        /// <summary>
        /// Language code and name, in the device's own language numbering (row index).
        /// </summary>
        public static readonly string[,] appLanguages =
        {
            { "en", "English" },
            { "de", "Deutsch" },
            { "fr", "Français" },
            { "es", "Español" },
            { "it", "Italiano" }
        };
    }

    public static class Enums
    {
        public static class AuditTask
        {
            public const int LibraryUserConfiguration = 40;
        }

        public static class AuditRecordType
        {
            public const int UserRecord = 50;
        }
    }

    public enum Audit_Type
    {
        Library_Areas = 10
    }

    public enum Audit_Category
    {
        Devices = 20
    }

    public static class SettingsCode
    {
        public enum AddGroup
        {
            Tour = 30
        }

        public enum TourAdditionalLocation
        {
            Tour = 40
        }
    }
}
