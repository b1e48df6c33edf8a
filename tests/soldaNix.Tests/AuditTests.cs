/*
 * Tests that audit records of each kind carry the signed-in user's ID and the machine name, and
 * that the audit trail's filter selects them by user and whole days.
 */
using soldaNix.Classes;
using Xunit;

namespace soldaNix.Tests
{
    public class AuditTests : DatabaseTest
    {
        // The audit trail's filter, as AppLogs builds it: user, whole days, newest first.
        private List<SystemLogTbl> Filtered(string user, DateTime from, DateTime to)
        {
            DateTime fromDate = from.Date;
            // The end is widened to 23:59:59 of its day, so a range from today to today covers the
            // whole of today; for DateTime.MaxValue, its date 9999-12-31 plus that time stays
            // within range.
            DateTime toDate = to.Date.AddHours(23).AddMinutes(59).AddSeconds(59);
            return db.GetConnectionSingleton().Table<SystemLogTbl>()
                .Where(x => x.SystemLogUser == user)
                .Where(x => x.SystemLogTimeStamp >= fromDate && x.SystemLogTimeStamp <= toDate)
                .OrderByDescending(x => x.SystemLogTimeStamp)
                .ToList();
        }

        [Fact]
        public void RecordsCarryTheSignedInUserAndReadBackThroughTheFilter()
        {
            // Create, edit and action records, all written while signed in as admin.
            db.AddAuditLogRecord_Create(Globals.AuditLogItems.AppUsers, 0, "carol");
            db.AddAuditLogRecord_Edit(50, 10, "1000L Continuous 50 L/min", "Interval", "0Secs", "60Secs");
            db.AddAuditLogRecord_Action(110, "Backup created: x.zip", 130, 30);

            var today = Filtered("admin", DateTime.Today, DateTime.Today);
            Assert.Equal(3, today.Count);
            Assert.All(today, r => Assert.Equal(UserSession.CurrentUser.AppUserID, r.SystemLogUserID));
            Assert.All(today, r => Assert.Equal(Environment.MachineName, r.SystemLogMachine));

            var edit = today.Single(r => r.SystemLogEntityType == 50);
            // Each writer sets its own action type; the edit record also keeps the old and new
            // values in its detail text.
            Assert.Equal(GlobalConverters.OperationEdit, edit.SystemLogActionType);
            Assert.Equal(10, edit.SystemLogRecordType);
            Assert.Contains("0Secs", edit.SystemLogDetail);
            Assert.Contains("60Secs", edit.SystemLogDetail);

            var action = today.Single(r => r.SystemLogRecordType == 30);
            Assert.Equal((GlobalConverters.OperationAction, 110), (action.SystemLogActionType, action.SystemLogEntityType));
        }

        [Fact]
        public void FilterLeavesOutOtherUsersAndOtherDays()
        {
            db.AddAuditLogRecord_Archive(110, 0, "carol");
            // Replacing CurrentUser is enough to attribute later records to another user.
            UserSession.CurrentUser = new AppUsersTbl { AppUserID = 7, AppUserName = "bob" };
            db.AddAuditLogRecord_Restore(110, 0, "carol");

            Assert.Single(Filtered("admin", DateTime.Today, DateTime.Today));
            Assert.Equal(GlobalConverters.OperationRestore, Filtered("bob", DateTime.MinValue, DateTime.MaxValue).Single().SystemLogActionType);
            // A range starting tomorrow finds nothing written today.
            Assert.Empty(Filtered("admin", DateTime.Today.AddDays(1), DateTime.MaxValue));
        }
    }
}
