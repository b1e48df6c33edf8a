using soldaNix.Classes;
using soldaNix.Properties;
using Xunit;

// The database and the collections are shared, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace soldaNix.Tests
{
    /// <summary>
    /// Each test gets a new database file, opened the way the program opens it, with the first
    /// account signed in.
    /// </summary>
    public abstract class DatabaseTest : IDisposable
    {
        protected readonly Database db = Database.GetInstance();
        protected readonly string path = Path.Combine(Path.GetTempPath(), $"soldaNix-{Guid.NewGuid():N}.db");

        protected DatabaseTest()
        {
            Settings.Default.AppActiveDatabasePath = path;
            db.DBDisconnect();
            db.DBConnect();
            UserSession.CurrentUser = db.AuthenticateAppUser("admin", "admin");
        }

        public void Dispose()
        {
            db.DBDisconnect();
            File.Delete(path);
        }
    }
}
