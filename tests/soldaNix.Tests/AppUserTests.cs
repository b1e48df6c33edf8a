/*
 * Tests of application user accounts against the database fixture inherited from DatabaseTest,
 * which starts each test signed in as admin. They cover sign-in and its attempt log, password
 * storage, disabling and archiving, case-insensitive name uniqueness, and edits that must reach
 * both the database and the in-memory list in Collections. The tests update that list with
 * separate calls after each database call.
 */
using soldaNix.Classes;
using soldaNix.Models;
using Xunit;
using static soldaNix.Classes.Globals;

namespace soldaNix.Tests
{
    public class AppUserTests : DatabaseTest
    {
        /// <summary>
        /// Attempts in insertion order, sorted by their ID.
        /// </summary>
        private List<SystemLogUserLoginAttemptsTbl> Attempts() =>
            db.GetConnectionSingleton().Table<SystemLogUserLoginAttemptsTbl>().OrderBy(a => a.AttemptID).ToList();

        [Fact]
        public void SignInReturnsTheUserAndLogsEveryAttempt()
        {
            Assert.Equal("admin", UserSession.CurrentUser.AppUserName);
            Assert.Null(db.AuthenticateAppUser("admin", "wrong"));
            Assert.Null(db.AuthenticateAppUser("nobody", "admin"));

            var attempts = Attempts();
            // The first attempt is the fixture's sign-in as admin, logged as a success; a wrong
            // password and an unknown name are both logged with the name typed and success 0.
            Assert.Equal(new[] { "admin", "admin", "nobody" }, attempts.Select(a => a.AppUserNameAttempt));
            Assert.Equal(new[] { 1, 0, 0 }, attempts.Select(a => a.AttemptSuccess));
        }

        [Fact]
        public void PasswordsAreStoredHashed()
        {
            // The stored value differs from the password admin signs in with, so it is not kept as
            // plain text.
            Assert.NotEqual("admin", db.GetAppUser(UserSession.CurrentUser.AppUserID).AppUserPassword);
        }

        [Fact]
        public void DisabledAndArchivedUsersCannotSignIn()
        {
            int id = db.AddAppUser("carol", "Secret#1", UserLevels.Operator, "", 0);

            // Either flag on its own blocks sign-in, and clearing it lets the same password in
            // again.
            db.DisableAppUser(id);
            Assert.Null(db.AuthenticateAppUser("carol", "Secret#1"));
            db.EnableAppUser(id);
            Assert.NotNull(db.AuthenticateAppUser("carol", "Secret#1"));

            db.ArchiveAppUser(id);
            Assert.Null(db.AuthenticateAppUser("carol", "Secret#1"));
            db.RestoreAppUser(id);
            Assert.NotNull(db.AuthenticateAppUser("carol", "Secret#1"));
        }

        [Fact]
        public void AddingATakenNameInAnyCaseGivesZero()
        {
            Assert.NotEqual(0, db.AddAppUser("carol", "Secret#1", UserLevels.Operator, "", 0));
            // Name clashes are checked without regard to case, and a refused add returns 0 instead
            // of an ID.
            Assert.Equal(0, db.AddAppUser("Carol", "Other#22", UserLevels.Admin, "", 0));
            Assert.Equal(0, db.AddAppUser("admin", "Other#22", UserLevels.Admin, "", 0));
        }

        [Fact]
        public void EditAndPasswordChangeReachDatabaseAndList()
        {
            int id = db.AddAppUser("carol", "Secret#1", UserLevels.Operator, "", 0);
            // The list is loaded first so that the later Collections calls have a row to change.
            Collections.GetAppUsersFromDB(false);

            Assert.True(db.UpdateAppUser(id, "carol2", UserLevels.Supervisor, "night shift", 0, 0));
            // Another user's name, in any case, is refused and changes nothing; a user's own is not.
            Assert.False(db.UpdateAppUser(id, "Admin", UserLevels.Admin, "", 0, 0));
            Assert.True(db.UpdateAppUser(UserSession.CurrentUser.AppUserID, "admin", UserLevels.Admin, "", 0, 0));
            // The database and the list are changed by separate calls; skipping either leaves them
            // out of step.
            Collections.UpdateAppUser(id, "carol2", UserLevels.Supervisor, "night shift", 0, 0);
            db.UpdateAppUserPassword(id, "Newer#22");
            Collections.UpdateAppUserPassword(id, "Newer#22");

            // After the change, the old password no longer signs in.
            Assert.Null(db.AuthenticateAppUser("carol2", "Secret#1"));
            var signedIn = db.AuthenticateAppUser("carol2", "Newer#22");
            Assert.Equal((int)UserLevels.Supervisor, signedIn.AppUserLevel);
            Assert.Equal("night shift", signedIn.AppUserNotes);
            var listed = Collections.OCAppUsers.Single(u => u.AppUserID == id);
            Assert.Equal("carol2", listed.AppUserName);
            // The list's copy of the password matches the value stored in the database.
            Assert.Equal(signedIn.AppUserPassword, listed.AppUserPassword);
        }

        [Fact]
        public void ArchivedUsersAreListedOnlyWhenAsked()
        {
            int id = db.AddAppUser("carol", "Secret#1", UserLevels.Operator, "", 0);
            db.ArchiveAppUser(id);

            // The flag chooses whether archived users are loaded: false leaves them out, true
            // includes them with AppUserArchived at 1.
            Collections.GetAppUsersFromDB(false);
            Assert.DoesNotContain(Collections.OCAppUsers, u => u.AppUserID == id);
            Collections.GetAppUsersFromDB(true);
            Assert.Contains(Collections.OCAppUsers, u => u.AppUserID == id && u.AppUserArchived == 1);

            // These change only the in-memory row: restore clears archived to 0 and disable sets
            // disabled to 1.
            Collections.RestoreAppUser(id);
            Collections.DisableAppUser(id);
            var user = Collections.OCAppUsers.Single(u => u.AppUserID == id);
            Assert.Equal((0, 1), (user.AppUserArchived, user.AppUserDisabled));
        }

        [Fact]
        public void RequiredLevelIsAMinimum()
        {
            Assert.True(UserSession.HasRequiredLevel(UserLevels.Admin));
            // A supervisor passes for operator and supervisor but not admin, so the level is
            // compared as a minimum; with no user signed in, even operator fails.
            UserSession.CurrentUser = new AppUsersTbl { AppUserLevel = (int)UserLevels.Supervisor };
            Assert.True(UserSession.HasRequiredLevel(UserLevels.Operator));
            Assert.True(UserSession.HasRequiredLevel(UserLevels.Supervisor));
            Assert.False(UserSession.HasRequiredLevel(UserLevels.Admin));
            UserSession.CurrentUser = null;
            Assert.False(UserSession.HasRequiredLevel(UserLevels.Operator));
        }
    }
}
