// Stand-in shared by the SQL Server Compact and Jet stand-ins: a connection and a command that hand
// their work to SQLite (Microsoft.Data.Sqlite over SQLite3 Multiple Ciphers, so that a Password
// really encrypts the file and a wrong one is refused). Not a database engine of its own.
using System;
using System.Data;
using System.Data.Common;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqliteHandOff
{
    /// <summary>
    /// A connection to the SQLite file named by the connection string's Data Source.
    /// </summary>
    public abstract class HandOffConnection : DbConnection
    {
        private string connectionString;
        private string dataSource;
        private string password;

        /// <summary>
        /// Creates a connection from a "Data Source=…;Password=…" string; other keys are ignored.
        /// </summary>
        protected HandOffConnection(string connectionString)
        {
            this.ConnectionString = connectionString;
        }

        internal SqliteConnection Sqlite { get; private set; }

        /// <summary>
        /// The connection string as given.
        /// </summary>
        public override string ConnectionString
        {
            get { return this.connectionString; }
            set
            {
                this.connectionString = value;
                this.dataSource = ReadConnectionString(value, out this.password);
            }
        }

        /// <summary>
        /// Always empty: a file holds one database.
        /// </summary>
        public override string Database
        {
            get { return string.Empty; }
        }

        /// <summary>
        /// The path of the database file.
        /// </summary>
        public override string DataSource
        {
            get { return this.dataSource; }
        }

        /// <summary>
        /// The version of the SQLite library doing the work.
        /// </summary>
        public override string ServerVersion
        {
            get { return this.Sqlite == null ? string.Empty : this.Sqlite.ServerVersion; }
        }

        /// <summary>
        /// Open while a SQLite connection is held.
        /// </summary>
        public override ConnectionState State
        {
            get { return this.Sqlite == null ? ConnectionState.Closed : ConnectionState.Open; }
        }

        /// <summary>
        /// Opens the file, which must exist, with the password.
        /// </summary>
        public override void Open()
        {
            this.Sqlite = OpenSqlite(this.dataSource, this.password, SqliteOpenMode.ReadWrite);
        }

        /// <summary>
        /// Closes the file.
        /// </summary>
        public override void Close()
        {
            if (this.Sqlite != null)
            {
                this.Sqlite.Dispose();
                this.Sqlite = null;
            }
        }

        /// <summary>
        /// Not supported: a file holds one database.
        /// </summary>
        public override void ChangeDatabase(string databaseName)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Not supported by the stand-in.
        /// </summary>
        protected override DbTransaction BeginDbTransaction(IsolationLevel isolationLevel)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Closes the file.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            this.Close();
            base.Dispose(disposing);
        }

        internal static string ReadConnectionString(string connectionString, out string password)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString ?? string.Empty;
            object dataSource;
            object value;
            password = builder.TryGetValue("Password", out value) ? (string)value : string.Empty;
            return builder.TryGetValue("Data Source", out dataSource) ? (string)dataSource : string.Empty;
        }

        internal static SqliteConnection OpenSqlite(string path, string password, SqliteOpenMode mode)
        {
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = path;
            builder.Password = password;
            builder.Mode = mode;
            builder.Pooling = false;
            SqliteConnection sqlite = new SqliteConnection(builder.ToString());
            try
            {
                sqlite.Open();
            }
            catch
            {
                sqlite.Dispose();
                throw;
            }
            return sqlite;
        }
    }

    /// <summary>
    /// A command run on SQLite. Its parameters are bound and its text translated each time it runs,
    /// so that it can run again while a reader it returned is still open.
    /// </summary>
    public abstract class HandOffCommand : DbCommand
    {
        private readonly SqliteCommand parameterHolder = new SqliteCommand();

        /// <summary>
        /// The SQL text, or the table's name for TableDirect.
        /// </summary>
        public override string CommandText { get; set; }

        /// <summary>
        /// Kept, not used.
        /// </summary>
        public override int CommandTimeout { get; set; }

        /// <summary>
        /// Text, or TableDirect.
        /// </summary>
        public override CommandType CommandType { get; set; }

        /// <summary>
        /// Kept, not used.
        /// </summary>
        public override bool DesignTimeVisible { get; set; }

        /// <summary>
        /// Kept, not used.
        /// </summary>
        public override UpdateRowSource UpdatedRowSource { get; set; }

        /// <summary>
        /// The connection the command runs on.
        /// </summary>
        protected override DbConnection DbConnection { get; set; }

        /// <summary>
        /// The parameters, bound by name when the command runs.
        /// </summary>
        protected override DbParameterCollection DbParameterCollection
        {
            get { return this.parameterHolder.Parameters; }
        }

        /// <summary>
        /// Not supported by the stand-in.
        /// </summary>
        protected override DbTransaction DbTransaction { get; set; }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public override void Cancel()
        {
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public override void Prepare()
        {
        }

        /// <summary>
        /// Runs the command and returns the number of rows it changed.
        /// </summary>
        public override int ExecuteNonQuery()
        {
            using (SqliteCommand command = this.CreateSqliteCommand())
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Runs the command and returns the first column of its first row; a whole number as Int32, as COUNT(*) is.
        /// </summary>
        public override object ExecuteScalar()
        {
            using (SqliteCommand command = this.CreateSqliteCommand())
            {
                object value = command.ExecuteScalar();
                return value is long ? (object)Convert.ToInt32(value) : value;
            }
        }

        /// <summary>
        /// Creates a parameter for the collection.
        /// </summary>
        protected override DbParameter CreateDbParameter()
        {
            return new SqliteParameter();
        }

        /// <summary>
        /// Runs the command and returns its reader.
        /// </summary>
        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return this.CreateSqliteCommand().ExecuteReader(behavior);
        }

        internal SqliteConnection Sqlite
        {
            get
            {
                HandOffConnection connection = this.DbConnection as HandOffConnection;
                if (connection == null || connection.Sqlite == null)
                {
                    throw new InvalidOperationException("The connection is not open.");
                }
                return connection.Sqlite;
            }
        }

        private SqliteCommand CreateSqliteCommand()
        {
            SqliteCommand command = this.Sqlite.CreateCommand();
            command.CommandText = Translate(this.CommandText);
            foreach (SqliteParameter parameter in this.parameterHolder.Parameters)
            {
                command.Parameters.AddWithValue(parameter.ParameterName, parameter.Value ?? DBNull.Value);
            }
            return command;
        }

        /// <summary>
        /// Rewrites what SQL Server Compact and Jet accept and SQLite does not.
        /// </summary>
        private static string Translate(string sql)
        {
            RegexOptions options = RegexOptions.IgnoreCase;

            // sp_rename 'old', 'new'
            sql = Regex.Replace(sql, @"^\s*sp_rename\s+'([^']*)'\s*,\s*'([^']*)'\s*$", "ALTER TABLE \"$1\" RENAME TO \"$2\"", options);

            // An index name belongs to its table there; in SQLite it belongs to the file.
            sql = Regex.Replace(sql, @"CREATE\s+INDEX\s+(\w+)\s+ON\s+(\w+)", "CREATE INDEX $2_$1 ON $2", options);

            // The table names, compared without regard to case.
            sql = Regex.Replace(sql, @"INFORMATION_SCHEMA\.TABLES", "(SELECT name COLLATE NOCASE AS TABLE_NAME FROM sqlite_master WHERE type = 'table')", options);

            sql = Regex.Replace(sql, @"\bLEN\s*\(", "LENGTH(", options);
            sql = Regex.Replace(sql, @"\bmid\s*\(", "substr(", options);
            return sql;
        }
    }
}
