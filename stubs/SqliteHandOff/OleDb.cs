// Stand-in for the Jet engine behind System.Data.OleDb ("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=…"),
// whose served package works on Windows only: only the members this project calls, handing the work to
// SQLite (see HandOff.cs). The .mdb file is a SQLite file; a zero-length file is an empty database.
using SqliteHandOff;

namespace System.Data.OleDb
{
    /// <summary>
    /// A connection to an .mdb file.
    /// </summary>
    public class OleDbConnection : HandOffConnection
    {
        /// <summary>
        /// Creates a connection, not yet open.
        /// </summary>
        public OleDbConnection(string connectionString)
            : base(connectionString)
        {
        }

        /// <summary>
        /// Creates a command on this connection.
        /// </summary>
        protected override System.Data.Common.DbCommand CreateDbCommand()
        {
            OleDbCommand command = new OleDbCommand();
            command.Connection = this;
            return command;
        }
    }

    /// <summary>
    /// A command on an .mdb file.
    /// </summary>
    public class OleDbCommand : HandOffCommand
    {
    }
}
