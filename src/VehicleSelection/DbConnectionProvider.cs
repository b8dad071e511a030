using System;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.IO;

namespace SqlCEUtils
{
    /// <summary>
    /// Creates, opens, compacts and re-keys SQL CE database files.
    /// </summary>
    public static class DbConnectionProvider
    {
        /// <summary>
        /// The password an X database is created and prepared under.
        /// </summary>
        private const string DefaultXPassword = "<database-password>";

        /// <summary>
        /// Creates the database file with the password; true where the file is there afterwards.
        /// </summary>
        public static bool CreateSqlCEDatabase<T>(string path, string password) where T : SqlCeEngine
        {
            using (T engine = Create<T>(path, password))
            {
                engine.CreateDatabase();
            }
            return File.Exists(path);
        }

        /// <summary>
        /// Returns a connection to the database file, not yet open.
        /// </summary>
        public static T GetCEConnection<T>(string path, string password) where T : DbConnection
        {
            return Create<T>(path, password);
        }

        /// <summary>
        /// Compacts the database file, which has the given password.
        /// </summary>
        public static void CompactCEDatabase<T>(string path, string password) where T : SqlCeEngine
        {
            using (T engine = Create<T>(path, password))
            {
                engine.Compact(null);
            }
        }

        /// <summary>
        /// Changes the password of an X database from the default one to the given one, in place.
        /// </summary>
        public static void SetNewPasswordOnXDatabase<T>(string path, string password) where T : SqlCeEngine
        {
            using (T engine = Create<T>(path, DefaultXPassword))
            {
                engine.Compact(GetConnectionString(string.Empty, password));
            }
        }

        private static T Create<T>(string path, string password)
        {
            return (T)Activator.CreateInstance(typeof(T), GetConnectionString(path, password));
        }

        private static string GetConnectionString(string path, string password)
        {
            return "Data Source=" + path + ";Password=" + password;
        }
    }
}
