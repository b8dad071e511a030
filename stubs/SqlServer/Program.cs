// Stand-in for Microsoft SQL Server, which cannot be had on this machine. It listens on 127.0.0.1 and
// speaks as much TDS 7.4 as System.Data.SqlClient needs from MelbeBex.Common.External: PRELOGIN (no
// encryption), LOGIN7 (credentials are not checked), SQL batches and RPC sp_executesql with NVARCHAR
// and INT parameters, results with NVARCHAR and INT columns, and ERROR for a statement that fails.
// Each statement runs as it is, through Microsoft.Data.Sqlite, on the SQLite file named after the
// login's database in the data folder. Not a database engine of its own.
//
//     SqlServer <port> <data folder>     (port 0 picks a free one; the first line printed names it)
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    /// <summary>
    /// The listener and one session a client.
    /// </summary>
    internal static class Program
    {
        private const byte TokenColumnMetadata = 0x81;
        private const byte TokenRow = 0xD1;
        private const byte TokenDone = 0xFD;
        private const byte TokenDoneProc = 0xFE;
        private const byte TokenDoneInProc = 0xFF;
        private const ushort DoneMore = 0x01;
        private const ushort DoneError = 0x02;
        private const ushort DoneCount = 0x10;

        /// <summary>
        /// SQL_Latin1_General_CP1_CI_AS, the collation of every NVARCHAR.
        /// </summary>
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private static string dataFolder;

        private static void Main(string[] args)
        {
            dataFolder = args[1];
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0], CultureInfo.InvariantCulture));
            listener.Start();
            Console.WriteLine("Listening on 127.0.0.1," + ((IPEndPoint)listener.LocalEndpoint).Port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Answers one message after the other until the client goes.
        /// </summary>
        private static void Serve(TcpClient client)
        {
            SqliteConnection connection = null;
            try
            {
                using (NetworkStream stream = client.GetStream())
                {
                    while (true)
                    {
                        byte type;
                        byte[] message = ReadMessage(stream, out type);
                        MemoryStream reply = new MemoryStream();
                        BinaryWriter writer = new BinaryWriter(reply);
                        byte doneToken = type == 0x03 ? TokenDoneProc : TokenDone;
                        try
                        {
                            switch (type)
                            {
                                case 0x12:
                                    PreLogin(writer);
                                    break;
                                case 0x10:
                                    connection = Login(message, writer);
                                    break;
                                case 0x01:
                                    int start = BitConverter.ToInt32(message, 0);
                                    Execute(connection, Encoding.Unicode.GetString(message, start, message.Length - start), new List<KeyValuePair<string, object>>(), writer, doneToken);
                                    break;
                                case 0x03:
                                    List<KeyValuePair<string, object>> parameters = ReadRpcParameters(message);
                                    // Whatever procedure the RPC names, its first parameter runs
                                    // as the statement and its second, the declarations, is
                                    // skipped, so parameter types come from the values alone; SQL
                                    // Server runs the named procedure and applies the declared
                                    // types.
                                    Execute(connection, (string)parameters[0].Value, parameters.Skip(2), writer, doneToken);
                                    break;
                                default:
                                    // Other requests, such as an attention or a transaction
                                    // manager request, are answered with an error, where SQL
                                    // Server carries them out.
                                    throw new NotSupportedException("TDS message type " + type + " is not supported.");
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failure drops everything written for the request, including result
                            // sets already read, so the client gets only the error; SQL Server
                            // sends the results it produced before the error.
                            reply.SetLength(0);
                            WriteError(writer, ex.Message);
                            WriteDone(writer, doneToken, DoneError, 0);
                        }
                        writer.Flush();
                        WriteMessage(stream, reply.ToArray());
                    }
                }
            }
            catch (IOException)
            {
            }
            finally
            {
                if (connection != null)
                {
                    connection.Dispose();
                }
                client.Dispose();
            }
        }

        #region Messages

        /// <summary>
        /// Reads the packets of one message and returns their data; the type is the packets' type.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            MemoryStream message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                byte[] data = new byte[((header[2] << 8) | header[3]) - header.Length];
                stream.ReadExactly(data);
                message.Write(data, 0, data.Length);
            }
            while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        /// <summary>
        /// Writes a reply as tabular-result packets of at most 4096 bytes, the size before any change.
        /// </summary>
        private static void WriteMessage(Stream stream, byte[] data)
        {
            int offset = 0;
            do
            {
                int length = Math.Min(4096 - 8, data.Length - offset);
                byte status = (byte)(offset + length == data.Length ? 0x01 : 0x00);
                stream.Write(new byte[] { 0x04, status, (byte)((length + 8) >> 8), (byte)(length + 8), 0, 0, 1, 0 }, 0, 8);
                stream.Write(data, offset, length);
                offset += length;
            }
            while (offset < data.Length);
        }

        /// <summary>
        /// Answers with the version and that encryption is not supported.
        /// </summary>
        private static void PreLogin(BinaryWriter writer)
        {
            writer.Write(new byte[] { 0x00, 0, 11, 0, 6, 0x01, 0, 17, 0, 1, 0xFF });
            writer.Write(new byte[] { 11, 0, 0, 0, 0, 0 });
            writer.Write((byte)0x02);
        }

        /// <summary>
        /// Opens the SQLite file named by the login's database and acknowledges the login.
        /// </summary>
        private static SqliteConnection Login(byte[] message, BinaryWriter writer)
        {
            string database = Encoding.Unicode.GetString(message, BitConverter.ToUInt16(message, 68), BitConverter.ToUInt16(message, 70) * 2);
            SqliteConnection connection = new SqliteConnection("Data Source=" + Path.Combine(dataFolder, database) + ";Pooling=False");
            connection.Open();

            // No packet size change is sent after login, unlike SQL Server, and the packet size
            // asked for in the login is not read.
            WriteToken(writer, 0xE3, body =>
            {
                body.Write((byte)0x01);
                WriteBVarChar(body, database);
                WriteBVarChar(body, string.Empty);
            });
            WriteToken(writer, 0xE3, body =>
            {
                body.Write(new byte[] { 0x07, (byte)Collation.Length });
                body.Write(Collation);
                body.Write((byte)0);
            });
            WriteToken(writer, 0xAD, body =>
            {
                body.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
                WriteBVarChar(body, "SqlServer stand-in");
                body.Write(new byte[] { 11, 0, 0, 0 });
            });
            WriteDone(writer, TokenDone, 0, 0);
            return connection;
        }

        /// <summary>
        /// Reads the parameters of an RPC, sp_executesql's: the statement, its declarations, then the values.
        /// </summary>
        private static List<KeyValuePair<string, object>> ReadRpcParameters(byte[] message)
        {
            int position = BitConverter.ToInt32(message, 0);
            int nameLength = BitConverter.ToUInt16(message, position);
            position += nameLength == 0xFFFF ? 4 : 2 + (nameLength * 2);
            position += 2;

            List<KeyValuePair<string, object>> parameters = new List<KeyValuePair<string, object>>();
            while (position < message.Length)
            {
                string name = Encoding.Unicode.GetString(message, position + 1, message[position] * 2);
                position += 1 + (message[position] * 2) + 1;
                byte type = message[position++];
                object value = DBNull.Value;
                int length;
                if (type == 0xE7)
                {
                    position += 2 + Collation.Length;
                    length = BitConverter.ToUInt16(message, position);
                    position += 2;
                    if (length != 0xFFFF)
                    {
                        value = Encoding.Unicode.GetString(message, position, length);
                        position += length;
                    }
                }
                else if (type == 0x26)
                {
                    length = message[position + 1];
                    position += 2;
                    if (length != 0)
                    {
                        value = BitConverter.ToInt32(message, position);
                        position += length;
                    }
                }
                else
                {
                    throw new NotSupportedException("Parameter type " + type + " is not supported.");
                }
                parameters.Add(new KeyValuePair<string, object>(name, value));
            }
            return parameters;
        }

        #endregion

        #region Results

        /// <summary>
        /// Runs the SQL on SQLite and writes each result set, then the final DONE (or DONEPROC) with the rows changed.
        /// </summary>
        private static void Execute(SqliteConnection connection, string sql, IEnumerable<KeyValuePair<string, object>> parameters, BinaryWriter writer, byte doneToken)
        {
            byte tableDoneToken = doneToken == TokenDoneProc ? TokenDoneInProc : TokenDone;
            using (SqliteCommand command = connection.CreateCommand())
            {
                command.CommandText = sql;
                foreach (KeyValuePair<string, object> parameter in parameters)
                {
                    command.Parameters.AddWithValue(parameter.Key, parameter.Value);
                }
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    do
                    {
                        if (reader.FieldCount > 0)
                        {
                            WriteTable(reader, writer, tableDoneToken);
                        }
                    }
                    while (reader.NextResult());
                    WriteDone(writer, doneToken, reader.RecordsAffected < 0 ? (ushort)0 : DoneCount, Math.Max(reader.RecordsAffected, 0));
                }
            }
        }

        /// <summary>
        /// Writes one result set: a column is INT when it holds integers only, otherwise NVARCHAR(4000).
        /// </summary>
        private static void WriteTable(SqliteDataReader reader, BinaryWriter writer, byte doneToken)
        {
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[reader.FieldCount];
                reader.GetValues(row);
                rows.Add(row);
            }
            // Types come from the values, not from the declared columns that SQL Server reports: a
            // result with no rows gives every column as NVARCHAR, and an integer beyond the Int32
            // range throws at the checked cast below instead of arriving as BIGINT.
            bool[] isInt = Enumerable.Range(0, reader.FieldCount)
                .Select(i => rows.Any(r => r[i] is long) && rows.All(r => r[i] is long || r[i] is DBNull))
                .ToArray();

            writer.Write(TokenColumnMetadata);
            writer.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                // Every column is sent with user type 0 and flagged nullable, whatever its
                // definition.
                writer.Write(0u);
                writer.Write((ushort)0x0001);
                if (isInt[i])
                {
                    writer.Write(new byte[] { 0x26, 4 });
                }
                else
                {
                    writer.Write((byte)0xE7);
                    writer.Write((ushort)8000);
                    writer.Write(Collation);
                }
                WriteBVarChar(writer, reader.GetName(i));
            }

            foreach (object[] row in rows)
            {
                writer.Write(TokenRow);
                for (int i = 0; i < row.Length; i++)
                {
                    if (isInt[i])
                    {
                        writer.Write((byte)(row[i] is DBNull ? 0 : 4));
                        if (!(row[i] is DBNull))
                        {
                            writer.Write(checked((int)(long)row[i]));
                        }
                    }
                    else if (row[i] is DBNull)
                    {
                        writer.Write((ushort)0xFFFF);
                    }
                    else
                    {
                        byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(row[i], CultureInfo.InvariantCulture));
                        writer.Write((ushort)text.Length);
                        writer.Write(text);
                    }
                }
            }
            WriteDone(writer, doneToken, DoneMore | DoneCount, rows.Count);
        }

        /// <summary>
        /// Writes an error of severity 16, which the client raises as a SqlException.
        /// </summary>
        private static void WriteError(BinaryWriter writer, string text)
        {
            WriteToken(writer, 0xAA, body =>
            {
                body.Write(50000);
                body.Write(new byte[] { 1, 16 });
                body.Write((ushort)text.Length);
                body.Write(Encoding.Unicode.GetBytes(text));
                WriteBVarChar(body, "SqlServer stand-in");
                WriteBVarChar(body, string.Empty);
                body.Write(1);
            });
        }

        private static void WriteDone(BinaryWriter writer, byte token, ushort status, long rowCount)
        {
            writer.Write(token);
            writer.Write(status);
            writer.Write((ushort)0);
            writer.Write(rowCount);
        }

        /// <summary>
        /// Writes a token with its two-byte length before the body.
        /// </summary>
        private static void WriteToken(BinaryWriter writer, byte token, Action<BinaryWriter> writeBody)
        {
            MemoryStream body = new MemoryStream();
            writeBody(new BinaryWriter(body));
            writer.Write(token);
            writer.Write((ushort)body.Length);
            writer.Write(body.ToArray());
        }

        private static void WriteBVarChar(BinaryWriter writer, string text)
        {
            writer.Write((byte)text.Length);
            writer.Write(Encoding.Unicode.GetBytes(text));
        }

        #endregion
    }
}
