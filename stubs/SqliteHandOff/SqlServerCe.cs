// Stand-in for Microsoft SQL Server Compact (System.Data.SqlServerCe), a Windows-only native engine that
// no registry serves: only the members this project calls, handing the work to SQLite (see HandOff.cs).
using System;
using System.Data;
using Microsoft.Data.Sqlite;
using SqliteHandOff;

namespace System.Data.SqlServerCe
{
    /// <summary>
    /// A connection to an .sdf file: "Data Source=…;Password=…".
    /// </summary>
    public class SqlCeConnection : HandOffConnection
    {
        /// <summary>
        /// Creates a connection, not yet open.
        /// </summary>
        public SqlCeConnection(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Creates a command on this connection.
        /// </summary>
        public new SqlCeCommand CreateCommand()
        {
            SqlCeCommand command = new SqlCeCommand();
            command.Connection = this;
            return command;
        }

        /// <summary>
        /// Creates a command on this connection.
        /// </summary>
        protected override System.Data.Common.DbCommand CreateDbCommand()
        {
            return this.CreateCommand();
        }
    }

    /// <summary>
    /// A command on an .sdf file; with CommandType.TableDirect its text names a table.
    /// </summary>
    public class SqlCeCommand : HandOffCommand
    {
        /// <summary>
        /// The connection the command runs on.
        /// </summary>
        public new SqlCeConnection Connection
        {
            get { return (SqlCeConnection)this.DbConnection; }
            set { this.DbConnection = value; }
        }

        /// <summary>
        /// Opens the table named by CommandText for inserting rows.
        /// </summary>
        public SqlCeResultSet ExecuteResultSet(ResultSetOptions options)
        {
            return new SqlCeResultSet(this.Sqlite, this.CommandText);
        }
    }

    /// <summary>
    /// How a result set is opened.
    /// </summary>
    [Flags]
    public enum ResultSetOptions
    {
        /// <summary>Read only.</summary>
        None = 0,

        /// <summary>Rows can be inserted.</summary>
        Updatable = 1
    }

    /// <summary>
    /// A table opened directly, for inserting rows by column position.
    /// </summary>
    public class SqlCeResultSet : IDisposable
    {
        private readonly SqliteConnection sqlite;
        private readonly string table;
        private readonly int fieldCount;

        internal SqlCeResultSet(SqliteConnection sqlite, string table)
        {
            this.sqlite = sqlite;
            this.table = table;
            using (SqliteCommand command = sqlite.CreateCommand())
            {
                command.CommandText = "SELECT COUNT(*) FROM pragma_table_info(@table)";
                command.Parameters.AddWithValue("@table", table);
                this.fieldCount = Convert.ToInt32(command.ExecuteScalar());
            }
            if (this.fieldCount == 0)
            {
                throw new InvalidOperationException("The specified table does not exist. [ " + table + " ]");
            }
        }

        /// <summary>
        /// Creates a record with one value a column, all NULL.
        /// </summary>
        public SqlCeUpdatableRecord CreateRecord()
        {
            return new SqlCeUpdatableRecord(this.fieldCount);
        }

        /// <summary>
        /// Inserts the record's values into the table's columns by position.
        /// </summary>
        public void Insert(SqlCeUpdatableRecord record)
        {
            using (SqliteCommand command = this.sqlite.CreateCommand())
            {
                string[] names = new string[this.fieldCount];
                for (int i = 0; i < this.fieldCount; i++)
                {
                    names[i] = "@p" + i;
                    command.Parameters.AddWithValue(names[i], record.Values[i] ?? DBNull.Value);
                }
                command.CommandText = "INSERT INTO \"" + this.table + "\" VALUES (" + string.Join(", ", names) + ")";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Closes the result set.
        /// </summary>
        public void Close()
        {
        }

        /// <summary>
        /// Closes the result set.
        /// </summary>
        public void Dispose()
        {
            this.Close();
        }
    }

    /// <summary>
    /// The values of one row to insert; they stay set from one insert to the next.
    /// </summary>
    public class SqlCeUpdatableRecord
    {
        internal SqlCeUpdatableRecord(int fieldCount)
        {
            this.Values = new object[fieldCount];
        }

        internal object[] Values { get; private set; }

        /// <summary>
        /// Sets a column's value.
        /// </summary>
        public void SetString(int ordinal, string value)
        {
            this.Values[ordinal] = value;
        }

        /// <summary>
        /// Sets a column's value.
        /// </summary>
        public void SetInt32(int ordinal, int value)
        {
            this.Values[ordinal] = value;
        }

        /// <summary>
        /// Sets a column's value.
        /// </summary>
        public void SetByte(int ordinal, byte value)
        {
            this.Values[ordinal] = value;
        }
    }

    /// <summary>
    /// A named parameter.
    /// </summary>
    public class SqlCeParameter : SqliteParameter
    {
        /// <summary>
        /// Creates a parameter with its value.
        /// </summary>
        public SqlCeParameter(string parameterName, object value)
            : base(parameterName, value)
        {
        }
    }

    /// <summary>
    /// Creates and compacts .sdf files.
    /// </summary>
    public class SqlCeEngine : IDisposable
    {
        private readonly string path;
        private readonly string password;

        /// <summary>
        /// An engine on the file named by "Data Source=…;Password=…".
        /// </summary>
        public SqlCeEngine(string connectionString)
        {
            this.path = HandOffConnection.ReadConnectionString(connectionString, out this.password);
        }

        /// <summary>
        /// Creates the file, encrypted with the password.
        /// </summary>
        public void CreateDatabase()
        {
            using (SqliteConnection sqlite = HandOffConnection.OpenSqlite(this.path, this.password, SqliteOpenMode.ReadWriteCreate))
            using (SqliteCommand command = sqlite.CreateCommand())
            {
                // SQLite writes nothing to a new file until asked to: write its first page now.
                command.CommandText = "PRAGMA user_version = 1";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Compacts the file; the destination's password, where it differs, becomes the file's.
        /// </summary>
        public void Compact(string destinationConnectionString)
        {
            string newPassword = this.password;
            if (!string.IsNullOrEmpty(destinationConnectionString))
            {
                HandOffConnection.ReadConnectionString(destinationConnectionString, out newPassword);
            }

            using (SqliteConnection sqlite = HandOffConnection.OpenSqlite(this.path, this.password, SqliteOpenMode.ReadWrite))
            using (SqliteCommand command = sqlite.CreateCommand())
            {
                if (newPassword != this.password)
                {
                    command.CommandText = "SELECT quote(@password)";
                    command.Parameters.AddWithValue("@password", newPassword);
                    command.CommandText = "PRAGMA rekey = " + (string)command.ExecuteScalar();
                    command.Parameters.Clear();
                    command.ExecuteNonQuery();
                }
                command.CommandText = "VACUUM";
                command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// Releases the engine.
        /// </summary>
        public void Dispose()
        {
        }
    }
}
