/*
 * Builds the vehicle-selection database schema and fills it with data. Each public Create*Tables
 * method picks a family of eight table names, a file path and a version, and creates the SQL CE
 * file when needed. It then calls CreateTables, which opens the shared connection, drops
 * same-named tables and recreates an eight-level table chain with its indexes. The Insert* methods
 * write lists of records into those tables over the same connection: an updatable SQL CE result
 * set by default, or one OLE DB INSERT per row after SetAccessMode. Row failures go to a log
 * instead of stopping a batch, and further methods add protocol, news and exclusivity tables
 * before the caller closes the connection.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System;
using System.Linq;
using System.IO;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Data.OleDb;
using SqlCEUtils;

namespace MelbeBex.Common.External.VehicleSelection
{
    /// <summary>
    /// Holds one connection and one set of table names at a time, so a table-creating call and the
    /// inserts that follow must run on the same instance. A later Create*Tables call sends every
    /// following insert to the new names.
    /// </summary>
    public class XDBCreator
    {
        /// <summary>
        /// Password given to the constructor. In this class only CompactDatabase reads it, for
        /// non-Pocket PC files; CreateDatabase and OpenConnectionToDB pass their own fixed value.
        /// </summary>
        private string XPassword = null;
        /// <summary>
        /// Shared connection used by every table and insert method. OpenConnectionToDB decides
        /// whether it is reused or replaced; while it is null the type checks in the insert methods
        /// match nothing, so they do nothing.
        /// </summary>
        DbConnection conn = null;
        /// <summary>
        /// Set only by SetAccessMode and never cleared. Once true, CreateDatabase does nothing,
        /// OpenConnectionToDB builds an OLE DB connection, and the OBD protocol and function
        /// methods return early.
        /// </summary>
        private bool accessMode = false;

        public bool AccessMode
        {
            get { return accessMode; }
        }

        // Table names
        private string brandTable = null;       // Vehicle manufacturer
        private string modelTable = null;       // Vehicle series
        private string yearTable = null;        // Vehicle year
        private string systemTypeTable = null;  // System type
        private string engineTable = null;      // Engine
        private string systemTable = null;      // System (ex: "Fuel system")
        private string gearboxTable = null;     // Gearbox
        private string equipmentTable = null;   // Equipment

        public bool CDP = false;
        public bool CDPScan = false;

        /// <summary>
        /// Rewritten by every CreateTables call and true only through CreatePocketPCTables.
        /// OpenConnectionToDB and CompactDatabase read it to choose the password-protected Pocket
        /// PC connection string.
        /// </summary>
        private bool isPPC = false;
        /// <summary>
        /// Database file used to create, open and compact SQL CE files. CreateVCITables leaves it
        /// unchanged, so it keeps pointing at whatever file an earlier call set.
        /// </summary>
        private string pathToFile = null;
        /// <summary>
        /// Built by CreatePocketPCTables and reused by OpenConnectionToDB and CompactDatabase for
        /// that file.
        /// </summary>
        private string PPCconnectionString = null;
        private string accessConnectionString = null;

        /// <summary>
        /// Version string of the data set. Its second dot-separated part decides the layout of the
        /// equipment table.
        /// </summary>
        private string version = null;
        /// <summary>
        /// Reads the number between the first and second dot: for "2.13.0" Split gives "13", and 13
        /// &gt; 12 returns true, while "2.12" returns false. Null or empty gives false, which is
        /// the case for CreatePocketPCTables on a fresh instance because it never sets version. A
        /// non-empty value with no dot, or a non-numeric second part, throws. CreateTables and
        /// InsertVehicleEquipments both call this, so version must not change between building the
        /// table and filling it, or the ordinals stop matching.
        /// </summary>
        private bool UseSystemIdColumns()
        {
            if (string.IsNullOrEmpty(version))
                return false;
                
            return int.Parse(version.Split('.')[1]) > 12;
        }

        /// <summary>
        /// Per-row error messages, mostly in the form "ID: message". Appended to by every insert
        /// method on this instance and never cleared.
        /// </summary>
        private List<string> log = new List<string>();
        /// <summary>
        /// Statements that ApplyIndexes runs in list order.
        /// </summary>
        private List<string> indexcmds = new List<string>();

        /// <summary>
        /// Only stores the password; no file or connection exists until a Create*Tables or
        /// SetAccessMode call.
        /// </summary>
        public XDBCreator(string password)
        {
            XPassword = password;
        }

        /// <summary>
        /// Switches the instance to a Jet OLE DB file at outpath. Call it before any Create*Tables
        /// method: CreateDatabase then returns at once, and CreateTables gets an OLE DB connection
        /// from OpenConnectionToDB instead of a SQL CE one.
        /// </summary>
        public void SetAccessMode(string outpath)
        {
            // An existing file at outpath is kept as it is; only a missing one is created.
            CreateAccessDatabase(outpath);
            accessConnectionString = "Provider=Microsoft.Jet.OLEDB.4.0" +
                ";Data Source=" + outpath;

            accessMode = true;
        }

        /// <summary>
        /// Returns the live list itself rather than a copy, so entries added by later inserts also
        /// show up in a list obtained earlier.
        /// </summary>
        public List<string> GetLog()
        { return log; }

        /// <summary>
        /// One row for the OBDProtocolTo* tables. OBD1_Prot fills the first column and Function the
        /// second (Adjustment, Coding or Test); pFunction and HelpID fill the rest, as
        /// InsertOBDProtocolToFunction decides.
        /// </summary>
        public class OBDProtocolToOBDFunction
        {
            public string OBD1_Prot;
            public int Function;
            public string pFunction;
            public int HelpID = 0;
        }

        /// <summary>
        /// Create tables in a SQL CE file.
        /// </summary>
        public void CreateADP186Tables(string outpath, string version)
        {
            // Passes an empty appendix, so the names come out as X_186, Xx_186 and so on.
            CreateADP186Tables(outpath, version, string.Empty);
        }

        /// <summary>
        /// Create tables in a SQL CE file.
        /// </summary>
        public void CreateADP186Tables(string outpath, string version, string appendix)
        {
            // The test is case-sensitive: "out" becomes "out.sdf", but "out.SDF" becomes
            // "out.SDF.sdf".
            if (!outpath.EndsWith(".sdf")) outpath += ".sdf";

            // The path and version must be stored before CreateDatabase and CreateTables, which
            // read them from these fields.
            this.pathToFile = outpath;
            this.version = version;

            // Table names
            brandTable = "X_186" + appendix;             // Vehicle manufacturer
            modelTable = "Xx_186" + appendix;            // Vehicle series
            yearTable = "Xxx_186" + appendix;            // Vehicle year
            systemTypeTable = "Xxxx_186" + appendix;     // System type
            engineTable = "Xxxxx_186" + appendix;        // Engine
            systemTable = "Xxxxxx_186" + appendix;       // System (ex: "Fuel system")
            gearboxTable = "Xxxxxxx_186" + appendix;     // Gearbox
            equipmentTable = "Xxxxxxxx_186" + appendix;  // Equipment

            // Any earlier file is deleted, so each call starts from an empty database holding only
            // these eight tables.
            if (File.Exists(outpath))
                File.Delete(outpath);

            CreateDatabase();
            CreateTables();
        }

        public void CreateCDPTables(string outpath, string version, bool pro)
        {
            CreateCDPTables(outpath, version, pro, string.Empty);
        }

        /// <summary>
        /// Unlike CreateADP186Tables, this keeps an existing file and does not append .sdf, so
        /// several table families can share one database. Only the eight tables with the chosen
        /// names are dropped and recreated.
        /// </summary>
        public void CreateCDPTables(string outpath, string version, bool pro, string appendix)
        {
            this.pathToFile = outpath;
            this.version = version;

            // CreateDatabase runs while the name fields may still hold an earlier call's names; it
            // reads only pathToFile and accessMode, so this does not matter.
            if (!File.Exists(outpath))
                CreateDatabase();

            // pro selects the CDPPro names, otherwise the CDPScan names. The appendix follows
            // either one, e.g. "X_CDPScan" + "_2" gives X_CDPScan_2.
            if (pro)
            {
                // Table names
                brandTable = "X_CDPPro" + appendix;             // Vehicle manufacturer
                modelTable = "Xx_CDPPro" + appendix;            // Vehicle series
                yearTable = "Xxx_CDPPro" + appendix;            // Vehicle year
                systemTypeTable = "Xxxx_CDPPro" + appendix;     // System type
                engineTable = "Xxxxx_CDPPro" + appendix;        // Engine
                systemTable = "Xxxxxx_CDPPro" + appendix;       // System (ex: "Fuel system")
                gearboxTable = "Xxxxxxx_CDPPro" + appendix;     // Gearbox
                equipmentTable = "Xxxxxxxx_CDPPro" + appendix;  // Equipment
            }
            else
            {
                // Table names
                brandTable = "X_CDPScan" + appendix;             // Vehicle manufacturer
                modelTable = "Xx_CDPScan" + appendix;            // Vehicle series
                yearTable = "Xxx_CDPScan" + appendix;            // Vehicle year
                systemTypeTable = "Xxxx_CDPScan" + appendix;     // System type
                engineTable = "Xxxxx_CDPScan" + appendix;        // Engine
                systemTable = "Xxxxxx_CDPScan" + appendix;       // System (ex: "Fuel system")
                gearboxTable = "Xxxxxxx_CDPScan" + appendix;     // Gearbox
                equipmentTable = "Xxxxxxxx_CDPScan" + appendix;  // Equipment
            }

            CreateTables();
        }

        /// <summary>
        /// Sets no path and creates no file, so it works on the database chosen by an earlier call
        /// on this instance, through pathToFile or the current mode.
        /// </summary>
        public void CreateVCITables(string version, string appendix)
        {
            this.version = version;

            // Table names
            brandTable = "X_VCI" + appendix;             // Vehicle manufacturer
            modelTable = "Xx_VCI" + appendix;            // Vehicle series
            yearTable = "Xxx_VCI" + appendix;            // Vehicle year
            systemTypeTable = "Xxxx_VCI" + appendix;     // System type
            engineTable = "Xxxxx_VCI" + appendix;        // Engine
            systemTable = "Xxxxxx_VCI" + appendix;       // System (ex: "Fuel system")
            gearboxTable = "Xxxxxxx_VCI" + appendix;     // Gearbox
            equipmentTable = "Xxxxxxxx_VCI" + appendix;  // Equipment

            CreateTables();
        }

        /// <summary>
        /// Uses fixed names with no appendix. An existing file is kept and only a missing one is
        /// created, so the Cars tables can sit beside other families.
        /// </summary>
        public void CreateCarsTables(string outpath, string version)
        {
            if (!outpath.EndsWith(".sdf")) 
                outpath += ".sdf";

            this.pathToFile = outpath;
            this.version = version;

            // Table names
            this.brandTable = "X_Cars";             // Vehicle manufacturer
            this.modelTable = "Xx_Cars";            // Vehicle series
            this.yearTable = "Xxx_Cars";            // Vehicle year
            this.systemTypeTable = "Xxxx_Cars";     // System type
            this.engineTable = "Xxxxx_Cars";        // Engine
            this.systemTable = "Xxxxxx_Cars";       // System (ex: "Fuel system")
            this.gearboxTable = "Xxxxxxx_Cars";     // Gearbox
            this.equipmentTable = "Xxxxxxxx_Cars";  // Equipment

            if (!File.Exists(outpath))
                CreateDatabase();

            CreateTables();
        }

        public void CreateTrucksTables(string outpath, string version)
        {
            this.CreateTrucksTables(outpath, version, string.Empty);
        }

        /// <summary>
        /// Works like CreateADP186Tables: appends .sdf when it is missing, deletes any existing
        /// file and creates a fresh database before the tables.
        /// </summary>
        public void CreateTrucksTables(string outpath, string version, string extraAppendix)
        {
            if (!outpath.EndsWith(".sdf"))
                outpath += ".sdf";

            this.pathToFile = outpath;
            this.version = version;

            // Table names
            brandTable = "X_Trucks" + extraAppendix;             // Vehicle manufacturer
            modelTable = "Xx_Trucks" + extraAppendix;            // Vehicle series
            yearTable = "Xxx_Trucks" + extraAppendix;            // Vehicle year
            systemTypeTable = "Xxxx_Trucks" + extraAppendix;     // System type
            engineTable = "Xxxxx_Trucks" + extraAppendix;        // Engine
            systemTable = "Xxxxxx_Trucks" + extraAppendix;       // System (ex: "Fuel system")
            gearboxTable = "Xxxxxxx_Trucks" + extraAppendix;     // Gearbox
            equipmentTable = "Xxxxxxxx_Trucks" + extraAppendix;  // Equipment

            if (File.Exists(outpath))
                File.Delete(outpath);

            CreateDatabase();
            CreateTables();
        }

        /// <summary>
        /// Builds a separate password-protected file with unsuffixed names (X, Xx, ...). The file
        /// is created directly through SqlCeEngine, with the caller's password and the ppc2003
        /// compatibility encryption mode, rather than through CreateDatabase. version is not set
        /// here, so the equipment layout depends on any version left by an earlier call, and is the
        /// narrower one on a fresh instance.
        /// </summary>
        public void CreatePocketPCTables(string outpath, string password)
        {
            if (!outpath.EndsWith(".sdf")) outpath += ".sdf";

            this.pathToFile = outpath;

            // CreateTables(true) sets this again. It makes OpenConnectionToDB replace conn with a
            // connection built from PPCconnectionString.
            this.isPPC = true;
            // The password is placed into the connection string exactly as given.
            PPCconnectionString = "Data Source=" + outpath + ";Password=" + password;

            PPCconnectionString += ";encryption mode=ppc2003 compatibility";

            // Table names
            brandTable = "X";             // Vehicle manufacturer
            modelTable = "Xx";            // Vehicle series
            yearTable = "Xxx";            // Vehicle year
            systemTypeTable = "Xxxx";     // System type
            engineTable = "Xxxxx";        // Engine
            systemTable = "Xxxxxx";       // System (ex: "Fuel system")
            gearboxTable = "Xxxxxxx";     // Gearbox
            equipmentTable = "Xxxxxxxx";  // Equipment

            if (File.Exists(outpath))
                File.Delete(outpath);

            // The engine is disposed once the file exists; OpenConnectionToDB opens the file again
            // later.
            using (SqlCeEngine engine = new SqlCeEngine(PPCconnectionString))
            {
                engine.CreateDatabase();
            }

            // true adds the extra lookup indexes that only this format receives.
            CreateTables(true);
        }

        /// <summary>
        /// Returns true without doing anything in Access mode, since SetAccessMode already created
        /// the file. Otherwise it asks DbConnectionProvider to create the SQL CE file at
        /// pathToFile, prints the path and result to the console and returns that result. The
        /// callers in this class ignore the value.
        /// </summary>
        private bool CreateDatabase()
        {
            if (accessMode) return true;

            bool retVal = DbConnectionProvider.CreateSqlCEDatabase<SqlCeEngine>(pathToFile,
                "<database-password>");
            
            Console.WriteLine("Database created at {0}:{1}", this.pathToFile, retVal);
            return retVal;
        }

        /// <summary>
        /// Writes the byte array Resources.empty to path only when no file is there; an existing
        /// file is left untouched.
        /// </summary>
        private void CreateAccessDatabase(string path)
        {
            if (File.Exists(path)) return;

            File.WriteAllBytes(path, Resources.empty);
        }

        /// <summary>
        /// Used by every format except Pocket PC; it also resets isPPC to false.
        /// </summary>
        private void CreateTables()
        {
            CreateTables(false);
        }

		/// <summary>
		/// Opens or reuses the connection, then builds the full statement list before running any
		/// of it. The list holds drops for current names that already exist, eight CREATE TABLE
		/// statements, the shared indexes and, for ppc, extra indexes. Statements run in list order
		/// with no try, so the first failure throws and leaves the tables made so far in place.
		/// </summary>
		private void CreateTables(bool ppc)
		{
            // Stored before OpenConnectionToDB, which reads it to pick the connection string.
            isPPC = ppc;

			OpenConnectionToDB();
			DbCommand cmd = conn.CreateCommand();

			List<string> sqlCmds = new List<string>();

            // Drop tables if they already exist
            if (conn is SqlCeConnection)
            {
                cmd.CommandText =
                    "SELECT TABLE_NAME " +
                    "FROM INFORMATION_SCHEMA.TABLES";

                // Only the eight names of the current family are dropped; tables of other families
                // in the same file are left alone.
                var tableNames = new List<string>()
                {
                    brandTable, modelTable, yearTable, systemTypeTable, engineTable, systemTable, gearboxTable, equipmentTable
                };

                // Drops are collected rather than run here, because the same command object is
                // busy with the open reader. They run after it is disposed, at the head of the
                // list and before any CREATE.
                using (var reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        var tname = reader.GetString(0);
                        if (tableNames.Contains(tname))
                        {
                            sqlCmds.Add("DROP TABLE " + tname);
                        }
                    }
                }
            }
            
			// The eight tables form a chain. Each table after this one starts with a column
			// holding the parent table's primary key (MaerkeNr, ModellNr, AarNr, SystypNr, xNr,
			// xxNr, xxxNr), and key widths grow by two characters per level, from 2 to 16. The
			// column order here fixes the ordinals the Insert* methods write to.
			sqlCmds.Add(
                "CREATE TABLE " + brandTable + " (" +
                "MaerkeNr nchar(2) PRIMARY KEY, " +
                "Maerke nvarchar(21))");

            // Modell_Sort defaults to 0 and is the only integer column in the chain;
            // InsertVehicleModels fills it with SetInt32.
            sqlCmds.Add(
                "CREATE TABLE " + modelTable + " (" +
                "MaerkeNr nchar(2), " +
                "ModellNr nchar(4) PRIMARY KEY, " +
                "Modell nvarchar(50), " +
				"Modell_Sort int default 0)");

			sqlCmds.Add(
                "CREATE TABLE " + yearTable + " (" +
                "ModellNr nchar(4), " +
                "AarNr nchar(6) PRIMARY KEY, " +
                "Aar nvarchar(10), " +
				"AarNr_descr_ID nvarchar(6))");

            sqlCmds.Add(
                "CREATE TABLE " + systemTypeTable + " (" +
                "AarNr nchar(6), " +
                "SystypNr nchar(8) PRIMARY KEY, " +
                "Systyp nchar(2))");

            sqlCmds.Add(
                "CREATE TABLE " + engineTable + " (" +
                "SystypNr nchar(8), " +
                "xNr nchar(10) PRIMARY KEY, " +
                "x nvarchar(50), " +
				"x_descr_ID nvarchar(6), " +
				"PKT_X nvarchar(3), " +
                "Volym nvarchar(255))");

            sqlCmds.Add(
                "CREATE TABLE " + systemTable + " (" +
                "xNr nchar(10), " +
                "xxNr nvarchar(12) PRIMARY KEY, " +
                "xx nvarchar(80), " +
				"xx_descr_ID nvarchar(6), " +
				"PKT_xx nvarchar(3), " +
				"PKT_xxd nvarchar(3))");

            sqlCmds.Add(
                "CREATE TABLE " + gearboxTable + " (" +
                "xxNr nvarchar(12), " +
                "xxxNr nvarchar(14) PRIMARY KEY, " +
                "xxx nvarchar(30), " +
               "xxx_descr_ID nvarchar(6))");

            // When the second part of the version is above 12, System_Id and System_Id_2 follow
            // OBD1_Prot, moving every later column two places right. OBD2_Prot is ordinal 9 in
            // that layout and 7 otherwise, matching InsertVehicleEquipments.
            if (UseSystemIdColumns())
            {
                sqlCmds.Add(
                    "CREATE TABLE " + equipmentTable + " (" +
                    "xxxNr nvarchar(14), " +
                    "xxxxNr nvarchar(16) PRIMARY KEY, " +
                    "xxxx nvarchar(55), " +
                    "xxxx_descr_ID nvarchar(6), " +
                    "Par_Prot nvarchar(50), " +
                    "Blink_Prot nvarchar(50), " +
                    "OBD1_Prot nvarchar(50), " +
                    "System_Id nvarchar(16), " +
                    "System_Id_2 nvarchar(16), " +
                    "OBD2_Prot nvarchar(2), " +
                    "ECU_Par nvarchar(12), " +
                    "ECU_Blink nvarchar(12), " +
                    "ECU_OBD nvarchar(12), " +
                    "NON_EU nvarchar(2))");
            }
            else
            {
                sqlCmds.Add(
                    "CREATE TABLE " + equipmentTable + " (" +
                    "xxxNr nvarchar(14), " +
                    "xxxxNr nvarchar(16) PRIMARY KEY, " +
                    "xxxx nvarchar(55), " +
                    "xxxx_descr_ID nvarchar(6), " +
                    "Par_Prot nvarchar(50), " +
                    "Blink_Prot nvarchar(50), " +
                    "OBD1_Prot nvarchar(50), " +
                    "OBD2_Prot nvarchar(2), " +
                    "ECU_Par nvarchar(12), " +
                    "ECU_Blink nvarchar(12), " +
                    "ECU_OBD nvarchar(12), " +
                    "NON_EU nvarchar(2))");
            }

			// Each child table gets an index on its parent-key column, the column a lookup from
			// parent to children filters on. These indexes all share the name backindex, one per
			// table.
			sqlCmds.Add("CREATE INDEX backindex ON " + modelTable + " (MaerkeNr)");
			sqlCmds.Add("CREATE INDEX backindex ON " + yearTable + " (ModellNr)");
			sqlCmds.Add("CREATE INDEX backindex ON " + systemTypeTable + " (AarNr)");
			sqlCmds.Add("CREATE INDEX backindex ON " + engineTable + " (SystypNr)");
			sqlCmds.Add("CREATE INDEX backindex ON " + systemTable + " (xNr)");
			sqlCmds.Add("CREATE INDEX backindex ON " + gearboxTable + " (xxNr)");
			sqlCmds.Add("CREATE INDEX backindex ON " + equipmentTable + " (xxxNr)");

            // Equipment rows are also indexed by OBD1_Prot, the column the OBDProtocolTo* and
            // FunctionNews tables are keyed by.
            sqlCmds.Add("CREATE INDEX obdprotindex ON " + equipmentTable + " (OBD1_Prot)");

            // Pocket PC files get further indexes on name and description-ID columns, including
            // parent-plus-name indexes on the model and engine tables.
            if (ppc)
            {
                sqlCmds.Add("CREATE INDEX Maerke_index ON " + brandTable + " (Maerke)");
                sqlCmds.Add("CREATE INDEX MaerkeNr_Modell_index ON " + modelTable + " (MaerkeNr, Modell)");
                sqlCmds.Add("CREATE INDEX AarNr_descr_ID_index ON " + yearTable + " (AarNr_descr_ID)");
                sqlCmds.Add("CREATE INDEX SystypNr_x_index ON " + engineTable + " (SystypNr, x)");
                sqlCmds.Add("CREATE INDEX descr_ID_index ON " + engineTable + " (x_descr_ID)");
                sqlCmds.Add("CREATE INDEX descr_ID_index ON " + systemTable + " (xx_descr_ID)");
                sqlCmds.Add("CREATE INDEX descr_ID_index ON " + gearboxTable + " (xxx_descr_ID)");
                sqlCmds.Add("CREATE INDEX descr_ID_index ON " + equipmentTable + " (xxxx_descr_ID)");
            }

            // One command object runs every statement; only its text changes.
            foreach (string sql in sqlCmds)
            {
                cmd.CommandText = sql;
                cmd.ExecuteNonQuery();
            }
		}

        /// <summary>
        /// Runs each stored statement in list order on the current connection, which must already
        /// be open. A statement that fails throws and stops the rest.
        /// </summary>
        public void ApplyIndexes()
        {
            DbCommand cmd = conn.CreateCommand();
            foreach (string s in indexcmds)
            {
                cmd.CommandText = s;
                cmd.ExecuteNonQuery();
            }
        }

		/// <summary>
		/// Picks the connection by mode. Access and Pocket PC modes dispose any existing connection
		/// and build a new one from their stored string on every call. Plain SQL CE mode asks
		/// DbConnectionProvider for a connection only when conn is null and otherwise keeps the
		/// existing one. The resulting connection is then opened if its state is Closed.
		/// </summary>
		public void OpenConnectionToDB()
        {
            if ((accessMode || isPPC) && conn != null)
                conn.Dispose();

            if (accessMode)
                conn = new OleDbConnection(accessConnectionString);

            // In Access mode conn was set just above, so this branch is skipped.
            if (!isPPC && conn == null)
            {
                conn = DbConnectionProvider.GetCEConnection<SqlCeConnection>(
                    pathToFile,
                    "<database-password>");                    
            }

            // Runs after the SQL CE branch, which is skipped because isPPC is true, and overrides
            // the Access connection if both flags are set.
            if (isPPC)
                conn = new SqlCeConnection(PPCconnectionString);

            // if state is closed, open connection
            if (conn.State == System.Data.ConnectionState.Closed)
                conn.Open();
		}

        /// <summary>
        /// Closes the shared connection and optionally disposes it. conn must be non-null, so
        /// OpenConnectionToDB has to have run first.
        /// </summary>
        public void CloseConnectionToDB(bool dispose)
        {
            conn.Close();
            if (dispose) conn.Dispose();
        }

        /// <summary>
        /// Writes brands into the brandTable of the current family over the connection opened by a
        /// Create*Tables or OpenConnectionToDB call. If conn is neither SQL CE nor OLE DB,
        /// including null, nothing happens.
        /// </summary>
        public void InsertVehicleBrands(List<VehicleBrand> vb)
        {
            if (conn is SqlCeConnection)
            {
                // TableDirect opens the whole table as an updatable result set, so no SQL text is
                // built per row. Rows go to whichever table brandTable names when this runs.
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = conn as SqlCeConnection;
                cmd.CommandText = brandTable;
                cmd.CommandType = CommandType.TableDirect;

                SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
                // One record buffer is reused. Each pass sets every column before Insert, so no
                // value carries over from the previous row.
                SqlCeUpdatableRecord record = rs.CreateRecord();

                foreach (VehicleBrand b in vb)
                {
                    // Null list entries are skipped.
                    if (b == null) continue;

                    // Ordinals follow the CREATE TABLE order: 0 is MaerkeNr and 1 is Maerke.
                    record.SetString(0, b.MaerkeNr);
                    record.SetString(1, b.Maerke);
                    try
                    {
                        rs.Insert(record);
                    }
                    catch (Exception e)
                    {
                        // A failed row, such as a repeated MaerkeNr that breaks the primary key,
                        // is logged with the brand's ID and skipped; the rest of the list is still
                        // inserted.
                        log.Add(b.ID + ": " + e.Message);
                    }
                }
                // The result set and command are released once the whole list has been processed.
                rs.Close();
                rs.Dispose();

                cmd.Dispose();
            }
            else if (conn is OleDbConnection)
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    // Opens the connection if it was closed, so the OLE DB path also runs after
                    // CloseConnectionToDB(false).
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    foreach (VehicleBrand b in vb)
                    {
                        // Each brand builds its own INSERT text for the given table name, and the
                        // command object is reused with the new text.
                        cmd.CommandText = b.GetSQLInsertCommand(brandTable);
                        // Only in the Access path, brand numbers 04 and 22 have their accented
                        // names replaced in the statement text, e.g. Citroën becomes Citroen. The
                        // SQL CE path stores Maerke unchanged.
                        if (b.MaerkeNr == "04")
                            cmd.CommandText = cmd.CommandText.Replace("Citroën", "Citroen");
                        else if (b.MaerkeNr == "22")
                            cmd.CommandText = cmd.CommandText.Replace("Škoda", "Skoda");

                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Add(b.ID + ": " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern as InsertVehicleBrands, for modelTable. SQL CE rows go through a reused
        /// updatable record, OLE DB rows through each object's own INSERT text, and failures are
        /// logged per row.
        /// </summary>
        public void InsertVehicleModels(List<VehicleModel> vb)
        {
            if (conn is SqlCeConnection)
            {
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = conn as SqlCeConnection;
                cmd.CommandText = modelTable;
                cmd.CommandType = CommandType.TableDirect;

                SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
                SqlCeUpdatableRecord record = rs.CreateRecord();

                foreach (VehicleModel b in vb)
                {
                    if (b == null) continue;

                    // Ordinals 0 to 3 are MaerkeNr, ModellNr, Modell and Modell_Sort; SetInt32
                    // matches the int column.
                    record.SetString(0, b.MaerkeNr);
                    record.SetString(1, b.ModellNr);
                    record.SetString(2, b.Modell);
                    record.SetInt32(3, b.Modell_Sort);

                    try
                    {
                        rs.Insert(record);
                    }
                    catch (Exception e)
                    {
                        log.Add(b.ID + ": " + e.Message);
                    }
                }
                rs.Close();
                rs.Dispose();

                cmd.Dispose();
            }
            else if (conn is OleDbConnection)
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    foreach (VehicleModel b in vb)
                    {
                        cmd.CommandText = b.GetSQLInsertCommand(modelTable);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Add(b.ID + ": " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same two-path pattern, for yearTable.
        /// </summary>
        public void InsertVehicleYears(List<VehicleYear> vb)
        {
            if (conn is SqlCeConnection)
            {
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = conn as SqlCeConnection;
                cmd.CommandText = yearTable;
                cmd.CommandType = CommandType.TableDirect;

                SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
                SqlCeUpdatableRecord record = rs.CreateRecord();

                foreach (VehicleYear b in vb)
                {
                    if (b == null) continue;

                    record.SetString(0, b.ModellNr);
                    record.SetString(1, b.AarNr);
                    record.SetString(2, b.Aar);
                    // The numeric description ID is written as text, since the column is
                    // nvarchar(6).
                    record.SetString(3, b.AarNr_descr_ID.ToString());

                    try
                    {
                        rs.Insert(record);
                    }
                    catch (Exception e)
                    {
                        log.Add(b.ID + ": " + e.Message);
                    }

                }
                rs.Close();
                rs.Dispose();

                cmd.Dispose();
            }
            else if (conn is OleDbConnection)
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    foreach (VehicleYear b in vb)
                    {
                        cmd.CommandText = b.GetSQLInsertCommand(yearTable);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Add(b.ID + ": " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, for systemTypeTable; the ordinals are AarNr, SystypNr and Systyp.
        /// </summary>
        public void InsertVehicleSystemTypes(List<VehicleSystemType> vb)
        {
            if (conn is SqlCeConnection)
            {
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = conn as SqlCeConnection;
                cmd.CommandText = systemTypeTable;
                cmd.CommandType = CommandType.TableDirect;

                SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
                SqlCeUpdatableRecord record = rs.CreateRecord();

                foreach (VehicleSystemType b in vb)
                {
                    if (b == null) continue;

                    record.SetString(0, b.AarNr);
                    record.SetString(1, b.SystypNr);
                    record.SetString(2, b.Systyp);

                    try
                    {
                        rs.Insert(record);
                    }
                    catch (Exception e)
                    {
                        log.Add(b.ID + ": " + e.Message);
                    }
                }
                rs.Close();
                rs.Dispose();

                cmd.Dispose();
            }
            else if (conn is OleDbConnection)
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    foreach (VehicleSystemType b in vb)
                    {
                        cmd.CommandText = b.GetSQLInsertCommand(systemTypeTable);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Add(b.ID + ": " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, for engineTable.
        /// </summary>
        public void InsertVehicleEngines(List<VehicleEngine> vb)
        {
            if (conn is SqlCeConnection)
            {
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = conn as SqlCeConnection;
                cmd.CommandText = engineTable;
                cmd.CommandType = CommandType.TableDirect;

                SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
                SqlCeUpdatableRecord record = rs.CreateRecord();

                foreach (VehicleEngine b in vb)
                {
                    if (b == null) continue;

                    // Properties are matched to columns by ordinal, not by name: SysTypNr goes to
                    // SystypNr, EngineNumber to xNr, EngineName to x and PointsCode to PKT_X.
                    record.SetString(0, b.SysTypNr);
                    record.SetString(1, b.EngineNumber);
                    record.SetString(2, b.EngineName);
                    record.SetString(3, b.x_descr_ID.ToString());
                    record.SetString(4, b.PointsCode);
                    record.SetString(5, b.Volym);

                    try
                    {
                        rs.Insert(record);
                    }
                    catch (Exception e)
                    {
                        log.Add(b.ID + ": " + e.Message);
                    }
                }
                rs.Close();
                rs.Dispose();

                cmd.Dispose();
            }
            else if (conn is OleDbConnection)
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    foreach (VehicleEngine b in vb)
                    {
                        cmd.CommandText = b.GetSQLInsertCommand(engineTable);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Add(b.ID + ": " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, for systemTable.
        /// </summary>
        public void InsertVehicleSystems(List<VehicleSystem> vb)
        {
            if (conn is SqlCeConnection)
            {
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = conn as SqlCeConnection;
                cmd.CommandText = systemTable;
                cmd.CommandType = CommandType.TableDirect;

                SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
                SqlCeUpdatableRecord record = rs.CreateRecord();

                foreach (VehicleSystem b in vb)
                {
                    if (b == null) continue;

                    // SystemNumber fills the parent column xNr, SubsystemNumber the key xxNr and
                    // SubsystemName xx. The description ID follows as text, then the two PKT_xx
                    // columns.
                    record.SetString(0, b.SystemNumber);
                    record.SetString(1, b.SubsystemNumber);
                    record.SetString(2, b.SubsystemName);
                    record.SetString(3, b.xx_descr_ID.ToString());
                    record.SetString(4, b.SubsystemPointsCode);
                    record.SetString(5, b.SubsystemPointsDetail);

                    try
                    {
                        rs.Insert(record);
                    }
                    catch (Exception e)
                    {
                        log.Add(b.ID + ": " + e.Message);
                    }
                }
                rs.Close();
                rs.Dispose();

                cmd.Dispose();
            }
            else if (conn is OleDbConnection)
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    foreach (VehicleSystem b in vb)
                    {
                        cmd.CommandText = b.GetSQLInsertCommand(systemTable);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Add(b.ID + ": " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, for gearboxTable.
        /// </summary>
        public void InsertVehicleGearboxes(List<VehicleGearbox> vb)
        {
            if (conn is SqlCeConnection)
            {
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = conn as SqlCeConnection;
                cmd.CommandText = gearboxTable;
                cmd.CommandType = CommandType.TableDirect;

                SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
                SqlCeUpdatableRecord record = rs.CreateRecord();

                foreach (VehicleGearbox b in vb)
                {
                    if (b == null) continue;

                    // SubsystemNumber here is the parent key xxNr, GearboxNumber the key xxxNr and
                    // GearboxName xxx.
                    record.SetString(0, b.SubsystemNumber);
                    record.SetString(1, b.GearboxNumber);
                    record.SetString(2, b.GearboxName);
                    record.SetString(3, b.xxx_descr_ID.ToString());

                    try
                    {
                        rs.Insert(record);
                    }
                    catch (Exception e)
                    {
                        log.Add(b.ID + ": " + e.Message);
                    }
                }
                rs.Close();
                rs.Dispose();

                cmd.Dispose();
            }
            else if (conn is OleDbConnection)
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    foreach (VehicleGearbox b in vb)
                    {
                        cmd.CommandText = b.GetSQLInsertCommand(gearboxTable);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Add(b.ID + ": " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same pattern, for equipmentTable, with the SQL CE column layout chosen per row by
        /// UseSystemIdColumns. It must give the same answer it gave when CreateTables built the
        /// table.
        /// </summary>
        public void InsertVehicleEquipments(List<VehicleEquipment> vb)
        {
            if (conn is SqlCeConnection)
            {
                SqlCeCommand cmd = new SqlCeCommand();
                cmd.Connection = conn as SqlCeConnection;
                cmd.CommandText = equipmentTable;
                cmd.CommandType = CommandType.TableDirect;

                SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable);
                SqlCeUpdatableRecord record = rs.CreateRecord();

                foreach (VehicleEquipment b in vb)
                {
                    if (b == null) continue;

                    // The two branches match through ordinal 6. In the wider layout, System_Id and
                    // System_Id_2 take ordinals 7 and 8 and the rest shift by two, so NON_EU lands
                    // on 13 instead of 11.
                    if (UseSystemIdColumns())
                    {
                        record.SetString(0, b.GroupNumber);
                        record.SetString(1, b.EquipmentNumber);
                        record.SetString(2, b.EquipmentName);
                        record.SetString(3, b.xxxx_descr_ID.ToString());
                        record.SetString(4, b.Par_Prot);
                        record.SetString(5, b.Blink_Prot);
                        record.SetString(6, b.OBD1_Prot);
                        record.SetString(7, b.System_Id);
                        record.SetString(8, b.System_Id_2);
                        record.SetString(9, b.OBD2_Prot);
                        record.SetString(10, b.ECU_Par);
                        record.SetString(11, b.ECU_Blink);
                        record.SetString(12, b.ECU_OBD);
                        record.SetString(13, b.NON_EU);
                    }
                    else
                    {
                        record.SetString(0, b.GroupNumber);
                        record.SetString(1, b.EquipmentNumber);
                        record.SetString(2, b.EquipmentName);
                        record.SetString(3, b.xxxx_descr_ID.ToString());
                        record.SetString(4, b.Par_Prot);
                        record.SetString(5, b.Blink_Prot);
                        record.SetString(6, b.OBD1_Prot);
                        record.SetString(7, b.OBD2_Prot);
                        record.SetString(8, b.ECU_Par);
                        record.SetString(9, b.ECU_Blink);
                        record.SetString(10, b.ECU_OBD);
                        record.SetString(11, b.NON_EU);
                    }

                    try
                    {
                        rs.Insert(record);
                    }
                    catch (Exception e)
                    {
                        log.Add(b.ID + ": " + e.Message);
                    }
                }
                rs.Close();
                rs.Dispose();

                cmd.Dispose();
            }
            else if (conn is OleDbConnection)
            {
                using (DbCommand cmd = conn.CreateCommand())
                {
                    if (conn.State == ConnectionState.Closed)
                        conn.Open();

                    foreach (VehicleEquipment b in vb)
                    {
                        // The OLE DB path leaves column choice to GetSQLInsertCommand and does not
                        // consult UseSystemIdColumns.
                        cmd.CommandText = b.GetSQLInsertCommand(equipmentTable);
                        try
                        {
                            cmd.ExecuteNonQuery();
                        }
                        catch (Exception e)
                        {
                            log.Add(b.ID + ": " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Because of the Conditional attribute, calls to this method are left out at compile time
        /// unless the DEV symbol is defined where they are made. Access files are never compacted,
        /// and onlyIfPPC limits compacting to Pocket PC files.
        /// </summary>
        [System.Diagnostics.Conditional("DEV")]
        public void CompactDatabase(bool onlyIfPPC)
        {
            if (accessMode) return;
            if (onlyIfPPC && !isPPC) return;

            // The Pocket PC file is compacted in place, with its own connection string as both
            // source and destination.
            if (isPPC)
            {
                using (SqlCeEngine engine =
                    new SqlCeEngine(PPCconnectionString))
                {
                    engine.Compact(PPCconnectionString);
                }
                return;
            }

            // Other SQL CE files are compacted through DbConnectionProvider with the constructor's
            // password.
            DbConnectionProvider.CompactCEDatabase<SqlCeEngine>(pathToFile,
                    XPassword);
        }

        /// <summary>
        /// Adds three protocol-to-function tables, each with an index on OBD1_Prot, over the
        /// connection already opened. Returns false in Access mode or at the first statement that
        /// throws, for example when a table already exists. Statements before the failing one stay
        /// applied; true means all six ran.
        /// </summary>
        public bool CreateOBDProtocolInfoTables()
        {
            if (accessMode)
                return false;

            DbCommand cmd = conn.CreateCommand();

            List<string> sqlCmds = new List<string>();

            // The Adjustment and Test tables have four columns (protocol, function, pFunction,
            // HelpID), while Coding has three, with HelpID at ordinal 2.
            // InsertOBDProtocolToFunction relies on this layout.
            sqlCmds.Add("CREATE TABLE OBDProtocolToAdjustment " +
                "(\tOBD1_Prot nvarchar(80) NOT NULL, " +
                "Adjustment int NOT NULL, " + 
                "pFunction nvarchar(10) NOT NULL, " +
                "HelpID int )");
            sqlCmds.Add("CREATE TABLE OBDProtocolToCoding     " +
                "(\tOBD1_Prot nvarchar(80) NOT NULL, " +
                "Coding int NOT NULL, " +
                "HelpID int )");
            sqlCmds.Add("CREATE TABLE OBDProtocolToTest       " +
                "(\tOBD1_Prot nvarchar(80) NOT NULL, " +
                "Test int NOT NULL, " +
                "pFunction nvarchar(10) NOT NULL, " +
                "HelpID int )");

            // All three indexes share the name prot_index, one per table.
            sqlCmds.Add("create index prot_index  on OBDProtocolToTest (OBD1_Prot)");
            sqlCmds.Add("create index prot_index  on OBDProtocolToAdjustment (OBD1_Prot)");
            sqlCmds.Add("create index prot_index  on OBDProtocolToCoding (OBD1_Prot)");

            foreach (string sql in sqlCmds)
            {
                cmd.CommandText = sql;
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Writes each integer into column 0 of the named table through a TableDirect result set,
        /// and does nothing in Access mode. conn must be an open SqlCeConnection, since the cast
        /// result is used directly. A failing value is logged with a fixed prefix rather than an
        /// ID, and the loop continues.
        /// </summary>
        public void InsertFunctions(string table, List<int> values)
        {
            if (accessMode) return;

            using (SqlCeCommand cmd =
                (conn as SqlCeConnection).CreateCommand())
            {
                cmd.CommandText = table;
                cmd.CommandType = CommandType.TableDirect;
                using (SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable))
                {
                    SqlCeUpdatableRecord record = rs.CreateRecord();
                    foreach (int v in values)
                    {
                        record.SetInt32(0, v);

                        try
                        {
                            rs.Insert(record);
                        }
                        catch (Exception e)
                        {
                            log.Add("InsertFunctions: " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Fills the OBDProtocolTo* table named by table. Null entries are skipped, and failed rows
        /// are logged with a fixed prefix.
        /// </summary>
        public void InsertOBDProtocolToFunction(string table,
            List<OBDProtocolToOBDFunction> functions)
        {
            if (accessMode) return;

            using (SqlCeCommand cmd =
                (conn as SqlCeConnection).CreateCommand())
            {
                cmd.CommandText = table;
                cmd.CommandType = CommandType.TableDirect;
                using (SqlCeResultSet rs = cmd.ExecuteResultSet(ResultSetOptions.Updatable))
                {
                    SqlCeUpdatableRecord record = rs.CreateRecord();
                    foreach (OBDProtocolToOBDFunction f in functions)
                    {
                        if (f == null) continue;
                        record.SetString(0, f.OBD1_Prot);
                        record.SetInt32(1, f.Function);
                        // A non-empty pFunction means a four-column table (Adjustment or Test):
                        // pFunction goes to ordinal 2 and HelpID to 3. A null or empty one means
                        // the three-column Coding layout, with HelpID at ordinal 2. For OBD1_Prot
                        // "P", Function 5, no pFunction and HelpID 0, the row is (P, 5, 0).
                        if (!string.IsNullOrEmpty(f.pFunction))
                        {
                            record.SetString(2, f.pFunction);
                            record.SetInt32(3, f.HelpID);
                        }
                        else
                        {
                            record.SetInt32(2, f.HelpID);
                        }

                        try
                        {
                            rs.Insert(record);
                        }
                        catch (Exception e)
                        {
                            log.Add("InsertOBDProtocolToFunction: " + e.Message);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates ExclusiveCdpPlusXNr and fills it with the given values, one per row, on SQL CE
        /// only. The CREATE runs outside any try, so if the table already exists it throws before
        /// any row is written. Null values are skipped, and insert failures are logged with the
        /// value.
        /// </summary>
        public void CreateExclusiveCdpPlusTable(IEnumerable<string> exclusive)
        {
            if (conn is SqlCeConnection)
            {
                using (SqlCeCommand cmd =
                    (conn as SqlCeConnection).CreateCommand())
                {
                    cmd.CommandText =
                        "CREATE TABLE ExclusiveCdpPlusXNr(xNr nvarchar(16))";
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();

                    // Once the table exists, the same command switches to TableDirect on it to get
                    // an updatable result set.
                    cmd.CommandText =
                        "ExclusiveCdpPlusXNr";
                    cmd.CommandType = CommandType.TableDirect;

                    using (SqlCeResultSet rs =
                        cmd.ExecuteResultSet(ResultSetOptions.Updatable))
                    {
                        SqlCeUpdatableRecord record = rs.CreateRecord();
                        foreach (string p in exclusive)
                        {
                            if (p == null) continue;
                            record.SetString(0, p);

                            try
                            {
                                rs.Insert(record);
                            }
                            catch (Exception e)
                            {
                                log.Add(p + ": " + e.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates XNews, keyed on xxxxNr, and fills it from strings of the form key;number, on SQL
        /// CE only.
        /// </summary>
        public void CreateNewsTable(List<string> list)
        {
            if (conn is SqlCeConnection)
            {
                using (SqlCeCommand cmd =
                    (conn as SqlCeConnection).CreateCommand())
                {
                    cmd.CommandText =
                        "CREATE TABLE XNews " +
                        "( xxxxNr nvarchar(16) PRIMARY KEY, newPath tinyint)";
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();

                    cmd.CommandText =
                        "XNews";
                    cmd.CommandType = CommandType.TableDirect;

                    using (SqlCeResultSet rs =
                        cmd.ExecuteResultSet(ResultSetOptions.Updatable))
                    {
                        SqlCeUpdatableRecord record = rs.CreateRecord();
                        foreach (string p in list)
                        {
                            if (p == null) continue;

                            // For "A1;2", Split gives ["A1", "2"], so xxxxNr is A1 and newPath is
                            // 2. Parsing sits outside the try, so an entry with no semicolon, or
                            // whose second part is not a number from 0 to 255, throws and ends the
                            // method. Only Insert failures, such as a repeated key, are logged.
                            var sp = p.Split(';');
                            record.SetString(0, sp[0]);
                            record.SetByte(1, byte.Parse(sp[1]));

                            try
                            {
                                rs.Insert(record);
                            }
                            catch (Exception e)
                            {
                                log.Add(p + ": " + e.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates FunctionNews with an index on both columns and fills it from protocol;function
        /// strings, on SQL CE only.
        /// </summary>
        public void CreateFunctionNewsTable(List<string> list)
        {
            if (conn is SqlCeConnection)
            {
                using (SqlCeCommand cmd =
                    (conn as SqlCeConnection).CreateCommand())
                {
                    cmd.CommandText =
                        "CREATE TABLE FunctionNews " +
                        "( OBD1_Prot nvarchar(64), func int)";
                    cmd.CommandType = CommandType.Text;
                    cmd.ExecuteNonQuery();

                    // The index is created before any rows are inserted, while cmd is still in
                    // Text mode.
                    cmd.CommandText =
                        "CREATE INDEX searchindex ON FunctionNews (OBD1_Prot, func)";
                    cmd.ExecuteNonQuery();

                    cmd.CommandText =
                        "FunctionNews";
                    cmd.CommandType = CommandType.TableDirect;

                    using (SqlCeResultSet rs =
                        cmd.ExecuteResultSet(ResultSetOptions.Updatable))
                    {
                        SqlCeUpdatableRecord record = rs.CreateRecord();
                        foreach (string p in list)
                        {
                            if (p == null) continue;

                            // For "P7;42" the row is OBD1_Prot P7 and func 42. A malformed entry
                            // throws from the Split indexing or int.Parse outside the try, while
                            // Insert failures are logged. The table has no primary key, so
                            // repeated pairs are all stored.
                            var sp = p.Split(';');
                            record.SetString(0, sp[0]);
                            record.SetInt32(1, int.Parse(sp[1]));

                            try
                            {
                                rs.Insert(record);
                            }
                            catch (Exception e)
                            {
                                log.Add(p + ": " + e.Message);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Uses the CDP name family with an appendix. outfile is used as given: no .sdf suffix is
        /// added and no database is created here, so it relies on a file or connection already in
        /// place. Existing tables with the same names are dropped and recreated.
        /// </summary>
        public void CreateCDPTablesWoW(string outfile, string version, string appendix)
        {
            this.pathToFile = outfile;
            this.version = version;

            // Table names
            brandTable = "X_CDP" + appendix;             // Vehicle manufacturer
            modelTable = "Xx_CDP" + appendix;            // Vehicle series
            yearTable = "Xxx_CDP" + appendix;            // Vehicle year
            systemTypeTable = "Xxxx_CDP" + appendix;     // System type
            engineTable = "Xxxxx_CDP" + appendix;        // Engine
            systemTable = "Xxxxxx_CDP" + appendix;       // System (ex: "Fuel system")
            gearboxTable = "Xxxxxxx_CDP" + appendix;     // Gearbox
            equipmentTable = "Xxxxxxxx_CDP" + appendix;  // Equipment

            CreateTables();
        }
    }
}
