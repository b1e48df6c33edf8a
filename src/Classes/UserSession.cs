namespace soldaNix.Classes
{
    /// <summary>
    /// The signed-in application user.
    /// </summary>
    public static class UserSession
    {
        public static AppUsersTbl CurrentUser { get; set; }

        /// <summary>
        /// True when the signed-in user's level is at least the one given. Callers return
        /// silently otherwise.
        /// </summary>
        public static bool HasRequiredLevel(Globals.UserLevels level)
        {
            return CurrentUser != null && CurrentUser.AppUserLevel >= (int)level;
        }
    }
}
