/*
 * Tests restoring the database by copying a file over the active one, as BackupRestore does. They
 * check that DBUpdateAndVerify accepts a real backup, and rejects both a file that is not a
 * database and a database without this program's tables.
 */
using soldaNix.Classes;
using Xunit;

namespace soldaNix.Tests
{
    public class BackupTests : DatabaseTest
    {
        // What BackupRestore does: disconnect, copy the file over the active one, reconnect, verify.
        private bool RestoreFrom(string file)
        {
            // Disconnecting first means the file is not held open while it is overwritten.
            db.DBDisconnect();
            File.Copy(file, path, true);
            db.DBConnect();
            return db.DBUpdateAndVerify();
        }

        [Fact]
        public void DatabaseCopiedAwayAndBackIsSound()
        {
            int id = db.AddLibraryArea("Cleanroom A", 0);
            string backup = path + ".bak";
            db.DBDisconnect();
            File.Copy(path, backup);
            db.DBConnect();
            // Added after the copy, so a correct restore leaves only the first area.
            db.AddLibraryArea("Added after the backup", 0);

            Assert.True(RestoreFrom(backup));
            Assert.Equal(new[] { id }, db.GetLibraryAreaLocations(true).Select(a => a.LibraryAreaID));
            Assert.NotNull(db.AuthenticateAppUser("admin", "admin"));
            File.Delete(backup);
        }

        [Fact]
        public void FileThatIsNotADatabaseFails()
        {
            string junk = path + ".txt";
            // 4096 bytes of text with no SQLite header.
            File.WriteAllText(junk, new string('x', 4096));
            Assert.False(RestoreFrom(junk));
            File.Delete(junk);
        }

        [Fact]
        public void AnotherProgramsDatabaseFails()
        {
            string other = path + ".other";
            // A valid SQLite file holding only an unrelated table.
            using (var conn = new SQLite.SQLiteConnection(other))
                conn.Execute("CREATE TABLE Notes (Text TEXT)");
            Assert.False(RestoreFrom(other));
            File.Delete(other);
        }
    }
}
