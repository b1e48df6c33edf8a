// Stand-in for the enVigil server, which cannot be had here. Listens on 127.0.0.1 at the port
// given on its command line; each message is [DB]name[\DB][SQL]statement[\SQL], whose statement
// it runs on its own SQLite file (a Plates table with the columns the export writes), answering
// "->OK" or the error text.
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using SQLite;

namespace EnvigilServer
{
    /// <summary>
    /// Main opens one SQLite connection and hands it to every accepted client, each served on its
    /// own task. Serve buffers ASCII text until a [\SQL] marker arrives, so a message split across
    /// reads, or several messages in one read, are each cut out whole. It locks the shared
    /// connection around Handle, so statements from different clients run one at a time.
    /// </summary>
    public static class Program
    {
        /// <summary>The default of the program's AppExportEnvigilPortNo setting.</summary>
        public const int DefaultPort = 5050;

        private const string SqlStart = "[SQL]";
        private const string SqlEnd = "[\\SQL]";

        /// <summary>Arguments: [PORT] [FILE].</summary>
        public static async Task Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : DefaultPort;
            string file = args.Length > 1 ? args[1] : "envigil.db";
            SQLiteConnection db = OpenDatabase(file);

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine($"enVigil stand-in on 127.0.0.1:{port}, database {file}");
            while (true)
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                _ = Task.Run(() => Serve(client, db));
            }
        }

        public static SQLiteConnection OpenDatabase(string file)
        {
            var db = new SQLiteConnection(file);
            db.Execute("CREATE TABLE IF NOT EXISTS Plates (PlateID INTEGER PRIMARY KEY AUTOINCREMENT, Operator TEXT, ControllerName TEXT, " +
                       "ControllerID INTEGER, LocationName TEXT, LocationID INTEGER, SystemName TEXT, SampleStart TEXT, SampleEnd TEXT, " +
                       "ActiveAirHeadStatus INTEGER, AssemblySerialNumber TEXT, PlateBarcode TEXT, RecipeName TEXT, SampledVolume REAL, " +
                       "Type INTEGER, PlateStatus INTEGER, PlateNumber TEXT, Lot TEXT, ExpiryDate TEXT, ProductionBatch TEXT)");
            return db;
        }

        private static async Task Serve(TcpClient client, SQLiteConnection db)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                var buffer = new byte[4096];
                var pending = new StringBuilder();
                int read;
                while ((read = await stream.ReadAsync(buffer)) > 0)
                {
                    pending.Append(Encoding.ASCII.GetString(buffer, 0, read));
                    int end;
                    while ((end = pending.ToString().IndexOf(SqlEnd, StringComparison.Ordinal)) >= 0)
                    {
                        string message = pending.ToString(0, end + SqlEnd.Length);
                        pending.Remove(0, end + SqlEnd.Length);
                        string reply;
                        lock (db)
                            reply = Handle(message, db);
                        await stream.WriteAsync(Encoding.ASCII.GetBytes(reply));
                    }
                }
            }
        }

        /// <summary>
        /// Runs the statement of one message: "->OK", or the error text.
        /// </summary>
        public static string Handle(string message, SQLiteConnection db)
        {
            int start = message.IndexOf(SqlStart, StringComparison.Ordinal);
            int end = message.IndexOf(SqlEnd, StringComparison.Ordinal);
            if (!message.StartsWith("[DB]") || start < 0 || end < start)
                return "Malformed message";
            try
            {
                db.ExecuteScalar<string>(message.Substring(start + SqlStart.Length, end - start - SqlStart.Length));
                return "->OK";
            }
            catch (SQLiteException ex)
            {
                return ex.Message;
            }
        }
    }
}
