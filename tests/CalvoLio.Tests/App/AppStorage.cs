using System;
using System.IO;
using System.Runtime.CompilerServices;
using Microsoft.Data.Sqlite;
using Microsoft.EntityFrameworkCore;
using CalvoLio.Data;
using CalvoLio.Utils;

namespace CalvoLio.Tests.App
{
    /// <summary>
    /// Points the app's storage (local application data follows XDG_DATA_HOME) at a temp folder
    /// before any test runs.
    /// </summary>
    static class AppStorage
    {
        [ModuleInitializer]
        internal static void Init()
        {
            string folder = Path.Combine(Path.GetTempPath(), "calvolio-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", folder);
            AppDomain.CurrentDomain.ProcessExit += (sender, e) =>
            {
                SqliteConnection.ClearAllPools();
                Directory.Delete(folder, true);
            };
        }

        /// <summary>
        /// Deletes the database file and builds a new one through the migrations.
        /// </summary>
        public static DatabaseContext NewDatabase()
        {
            SqliteConnection.ClearAllPools();
            File.Delete(StorageUtils.GetLocalApplicationDatabasePath());
            var db = new DatabaseContext();
            db.Database.Migrate();
            return db;
        }
    }
}
