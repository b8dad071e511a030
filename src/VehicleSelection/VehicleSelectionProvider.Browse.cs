/*
 * Resolves each step of a vehicle selection chain (brand, model, year, system type, engine,
 * system, gearbox, equipment) either from the in-memory customMmod rows or from database tables
 * through the shared xCommand. Every public method first runs the two connection and table guards.
 * Most methods then use customMmod whenever it holds at least one row, and otherwise fill an SQL
 * template constant with EscapeSqlValue-quoted values and read the results while holding dbLock.
 * List getters take the parent item chosen one step earlier and return its children. Accessors
 * look up one item by ID, or by name within a parent, and return null when nothing matches.
 */
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Linq;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;

namespace MelbeBex.Common.External.VehicleSelection
{
    public partial class VehicleSelectionProvider : IDisposable
    {
        #region Query statements

        #region Brands statements

        /// <summary>
        /// Templates take the table name as {0} and lookup values as {1} and {2}. Those values land
        /// inside single-quoted literals, so callers pass them through EscapeSqlValue to keep an
        /// embedded quote from ending the literal.
        /// </summary>
        private const string SQL_SELECT_BRAND_FROM_ID_MMMOD =
            "SELECT MaerkeNr, Maerke FROM {0} WHERE MaerkeNr ='{1}'";

        private const string SQL_SELECT_BRAND_FROM_NAME_MMMOD =
            "SELECT MaerkeNr, Maerke FROM {0} WHERE Maerke ='{1}'";

        #endregion

        #region Model statements

        /// <summary>
        /// SELECT * returns every column of the model table, so the readers below look columns up
        /// by name and read Modell_Sort only when more than three columns come back.
        /// </summary>
        private const string SQL_SELECT_MODEL_FROM_ID_MMMOD =
            "SELECT * FROM {0} WHERE ModellNr='{1}' ORDER BY Modell";

        private const string SQL_SELECT_MODEL_FROM_NAME_MMMOD =
            "SELECT * FROM {0} WHERE Modell='{1}' AND MaerkeNr ='{2}' ORDER BY Modell";
        #endregion

        #region Year statements

        private const string SQL_SELECT_YEAR_FROM_ID_MMMOD =
            "SELECT ModellNr, AarNr, Aar, AarNr_descr_ID FROM {0} WHERE AarNr='{1}' ORDER BY Aar";

        private const string SQL_SELECT_YEAR_FROM_NAME_MMMOD =
            "SELECT ModellNr, AarNr, Aar, AarNr_descr_ID FROM {0} WHERE Aar='{1}' AND ModellNr='{2}' ORDER BY Aar";

        #endregion

        #region SystemType Queries

        /// <summary>
        /// DISTINCT returns each (AarNr, SystypNr, Systyp) triple once, even when several rows
        /// share it.
        /// </summary>
        private const string SQL_SELECT_ALL_SYSTEM_BY_YEAR_FORM_MMOD =
            "SELECT DISTINCT AarNr,SystypNr, Systyp FROM {0} WHERE AarNr='{1}'";

        private const string SQL_SELECT_SYSTEM_BY_ID_FROM_MMMOD =
            "SELECT DISTINCT AarNr,SystypNr, Systyp FROM {0} WHERE SystypNr='{1}'";

        #endregion

        #region Engine Queries

        /// <summary>
        /// ORDER BY x is the only ordering the database engine list gets, because GetEngines does
        /// not sort that result itself.
        /// </summary>
        private const string SQL_SELECT_ENGINES_FROM_MOTOR =
            "SELECT SysTypNr, xNr, x, x_descr_ID, PKT_x, Volym FROM {0} WHERE SysTypNr='{1}' ORDER BY x";

        private const string SQL_SELECT_ENGINE_FROM_ID_MOTOR =
            "SELECT SysTypNr, xNr, x, x_descr_ID, PKT_x, Volym FROM {0} WHERE xNr='{1}'";

        private const string SQL_SELECT_ENGINE_FROM_NAME_MOTOR =
            "SELECT SysTypNr, xNr, x, x_descr_ID, PKT_x, Volym FROM {0} WHERE x='{1}' AND SysTypNr='{2}'";

        #endregion

        #region Systems Queries

        private const string SQL_SELECT_SYSTEMS_FROM_SYSTEM =
            "SELECT xNr, xxNr, xx, xx_descr_ID, PKT_xx, PKT_xxd FROM {0} WHERE xNr='{1}'";

        #endregion

        #region Gearbox Queries

        private const string SQL_SELECT_GEARBOXS_FROM_GETRIEBE =
            "SELECT xxNr, xxxNr, xxx, xxx_descr_ID FROM {0} WHERE xxNr='{1}'";

        #endregion

        #region Equipment queries

        private const string SQL_SELECT_EQUIPMENTS_FROM_AUSSTATTUNG =
            "SELECT xxxNr, xxxxNr, xxxx, xxxx_descr_ID, Par_Prot, Blink_Prot, OBD1_Prot, OBD2_Prot, ECU_Par, ECU_Blink, ECU_OBD FROM {0} WHERE xxxNr = '{1}'";

        /// <summary>
        /// Keeps rows whose OBD1_Prot is non-empty or whose xxxxNr has "14" at characters 7 and 8
        /// (1-based mid). For example, "ABCDEF14XY" matches. The mid call is rewritten to substring
        /// for SqlCe and SqlClient commands.
        /// </summary>
        private const string SQL_SELECT_EQUIPMENT_OPTIMIZED_FROM_AUSSTATTUNG = 
            "SELECT xxxxNr, OBD1_Prot FROM {0} WHERE OBD1_Prot <> '' OR mid(xxxxNr,7,2) = '14'";

        /// <summary>
        /// Keeps only rows with a non-empty Par_Prot and returns equipment number and parallel
        /// protocol pairs.
        /// </summary>
        private const string SQL_SELECT_EQUIPMENT_OPTIMIZED_PARALLEL_FROM_AUSSTATTUNG = 
            "SELECT xxxxNr, Par_Prot FROM {0} WHERE Par_Prot <> ''";

        #endregion

        #endregion Query statements

        #region Methods

        #region Vehicle selection Methods : getters

        /// <summary>
        /// Returns the distinct system types of a year, sorted by the type's own comparison. The
        /// in-memory path matches rows on year.ID, while the database path queries by year.AarNr.
        /// </summary>
        public List<VehicleSystemType> GetSystemTypes(VehicleYear year, bool isCDPPlus)
        {
            // Both guards throw InvalidOperationException before any lookup, so calls made before
            // connecting and setting the table names fail at once.
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            // A non-null, non-empty customMmod replaces the database as the data source. An empty
            // list falls through to the SQL query.
            if (customMmod != null && customMmod.Count > 0)
            {
                // Many rows of one year carry the same system type, and Distinct collapses them
                // using VehicleSystemType's Equals and GetHashCode.
                var list = customMmod
                             .Where(b => b.AarNr == year.ID)
                             .Select(b => new VehicleSystemType(b.AarNr, b.SystypNr, b.Systyp))
                             .Distinct()
                             .ToList();

                // List.Sort with no comparer uses the element's default comparison, so
                // VehicleSystemType must be comparable or Sort throws InvalidOperationException.
                list.Sort();

                return list;
            }

            // dbLock serialises every use of the single shared xCommand. Without it, two threads
            // could overwrite CommandText between setting it and executing it, or open a second
            // reader on the same command.
            lock (dbLock)
            {
                List<VehicleSystemType> systemTypes = new List<VehicleSystemType>();

                xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_ALL_SYSTEM_BY_YEAR_FORM_MMOD, SystemTypeTableName, EscapeSqlValue(year.AarNr));

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // GetString requires non-null string values. The arguments follow the
                        // SELECT order AarNr, SystypNr, Systyp.
                        systemTypes.Add(new VehicleSystemType(reader.GetString(0), reader.GetString(1), reader.GetString(2)));
                    }
                }

                // The database list is sorted with the same comparison as the in-memory list.
                systemTypes.Sort();

                return systemTypes;
            }
        }

        /// <summary>
        /// Returns the engines of one system type. The in-memory path filters by systemType.ID,
        /// removes duplicates and sorts. The database path keeps the ORDER BY x order of its query
        /// and is not re-sorted.
        /// </summary>
        public List<VehicleEngine> GetEngines(VehicleSystemType systemType)
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (customMmod != null && customMmod.Count > 0)
            {
                var list = customMmod
                             .Where(b => b.SystypNr == systemType.ID)
                             .Select(b => new VehicleEngine(b.SystypNr, b.xNr, b.x, b.x_descr_ID, b.Pkt_x, b.Volym))
                             .Distinct()
                             .ToList();

                list.Sort();

                return list;
            }


            lock (dbLock)
            {
                List<VehicleEngine> engines = new List<VehicleEngine>();

                // SysTypNr is the parent key here. The constructor arguments below follow the
                // SELECT order SysTypNr, xNr, x, x_descr_ID, PKT_x, Volym.
                xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_ENGINES_FROM_MOTOR, EngineTableName, EscapeSqlValue(systemType.SystypNr));

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // The description ID is read as text whatever its column type. A DBNull
                        // becomes an empty string, TryParse fails and engDescr stays 0, while
                        // "125" gives 125.
                        string engineDescr = reader[3].ToString();
                        int engDescr = 0;
                        int.TryParse(engineDescr, out engDescr);
                        engines.Add(new VehicleEngine(reader.GetString(0), reader.GetString(1), reader.GetString(2), engDescr, reader.GetString(4), reader.GetString(5)));
                    }
                }

                return engines;
            }

        }

        /// <summary>
        /// Returns the systems under one engine, queried by engine.EngineNumber. Only the in-memory
        /// list is sorted; database rows come back in reader order because the systems query has no
        /// ORDER BY.
        /// </summary>
        public List<VehicleSystem> GetSystems(VehicleEngine engine)
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (customMmod != null && customMmod.Count > 0)
            {
                var list = customMmod
                             .Where(b => b.xNr == engine.ID)
                             .Select(b => new VehicleSystem(b.xNr, b.xxNr, b.xx, b.xx_descr_ID, b.Pkt_xx, b.Pkt_xxd))
                             .Distinct()
                             .ToList();

                list.Sort();

                return list;
            }

            lock (dbLock)
            {
                List<VehicleSystem> systems = new List<VehicleSystem>();

                xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_SYSTEMS_FROM_SYSTEM, SystemTableName, EscapeSqlValue(engine.EngineNumber));

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Uses the same description parsing as for engines: a null or non-numeric
                        // value yields 0.
                        string moduleDescr = reader[3].ToString();
                        int modDescr = 0;
                        int.TryParse(moduleDescr, out modDescr);
                        systems.Add(new VehicleSystem(reader.GetString(0), reader.GetString(1), reader.GetString(2), modDescr, reader.GetString(4), reader.GetString(5)));
                    }
                }

                return systems;
            }
        }

        /// <summary>
        /// Returns the gearboxes of one system. The database path looks them up by
        /// system.SubsystemNumber and the in-memory path by system.ID, and only the in-memory list
        /// is de-duplicated and sorted.
        /// </summary>
        public List<VehicleGearbox> GetGearboxes(VehicleSystem system)
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (customMmod != null && customMmod.Count > 0)
            {
                var list = customMmod
                             .Where(b => b.xxNr == system.ID)
                             .Select(b => new VehicleGearbox(b.xxNr, b.xxxNr, b.xxx, b.xxx_descr_ID))
                             .Distinct()
                             .ToList();

                list.Sort();

                return list;
            }

            lock (dbLock)
            {
                List<VehicleGearbox> gearboxes = new List<VehicleGearbox>();

                xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_GEARBOXS_FROM_GETRIEBE, GearboxTableName, EscapeSqlValue(system.SubsystemNumber));

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A non-numeric or null description ID becomes 0 through TryParse.
                        string gearboxDescr = reader[3].ToString();
                        int gearDescr = 0;
                        int.TryParse(gearboxDescr, out gearDescr);
                        gearboxes.Add(new VehicleGearbox(reader.GetString(0), reader.GetString(1), reader.GetString(2), gearDescr));
                    }
                }

                return gearboxes;
            }
        }

        /// <summary>
        /// Returns the equipment variants of one gearbox with their protocol and ECU columns. The
        /// database path filters by gearbox.GearboxNumber and the in-memory path by gearbox.ID.
        /// </summary>
        public List<VehicleEquipment> GetEquipments(VehicleGearbox gearbox)
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (customMmod != null && customMmod.Count > 0)
            {
                // The in-memory rows carry NON_EU, which is passed as the twelfth constructor
                // argument.
                var list = customMmod
                             .Where(b => b.xxxNr == gearbox.ID)
                             .Select(b => new VehicleEquipment(b.xxxNr, b.xxxxNr, b.xxxx, b.xxxx_descr_ID, b.Par_Prot, b.Blink_Prot, b.OBD1_Prot, b.OBD2_Prot, b.ECU_Par, b.ECU_Blink, b.ECU_OBD, b.NON_EU))
                             .Distinct()
                             .ToList();

                list.Sort();

                return list;
            }


            lock (dbLock)
            {
                List<VehicleEquipment> equipments = new List<VehicleEquipment>();

                xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_EQUIPMENTS_FROM_AUSSTATTUNG, EquipmentTableName, EscapeSqlValue(gearbox.GearboxNumber));

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string equipmentDescr = reader[3].ToString();
                        int equipDescr = 0;
                        int.TryParse(equipmentDescr, out equipDescr);
                        // The equipment query selects no NON_EU column, so the last argument is
                        // string.Empty. Columns 4 to 10 map in order to Par_Prot, Blink_Prot,
                        // OBD1_Prot, OBD2_Prot, ECU_Par, ECU_Blink and ECU_OBD.
                        equipments.Add(new VehicleEquipment(reader.GetString(0), reader.GetString(1), reader.GetString(2), equipDescr,
                            reader.GetString(4), reader.GetString(5), reader.GetString(6), reader.GetString(7),
                            reader.GetString(8), reader.GetString(9), reader.GetString(10), string.Empty));
                    }
                }

                return equipments;
            }
        }

        /// <summary>
        /// Builds a map from equipment number to OBD1 protocol for every row the optimized query
        /// selects. It reads the database even when customMmod holds rows.
        /// </summary>
        public Dictionary<string, string> GetEquipmentsAndProtocols()
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            lock (dbLock)
            {
                Dictionary<string, string> equipmentProtDictionary = new Dictionary<string, string>();

                // The command's provider type picks the SQL dialect. An OleDb command runs the
                // template as is, while SqlCe and SqlClient commands get mid( replaced with
                // substring(, which takes the same 1-based start and length.
                if (xCommand is OleDbCommand)
                {
                    // Only the table name is inserted here, and no culture is passed to Format.
                    xCommand.CommandText = string.Format(SQL_SELECT_EQUIPMENT_OPTIMIZED_FROM_AUSSTATTUNG, EquipmentTableName);
                }
                else if (xCommand is SqlCeCommand || xCommand is SqlCommand)
                {
                    xCommand.CommandText = string.Format(SQL_SELECT_EQUIPMENT_OPTIMIZED_FROM_AUSSTATTUNG, EquipmentTableName).Replace("mid(", "substring(");
                }

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // Dictionary.Add throws ArgumentException on a repeated equipment number,
                        // so each xxxxNr must appear once among the selected rows. A row whose
                        // protocol column is null makes GetString throw.
                        equipmentProtDictionary.Add(reader.GetString(0), reader.GetString(1));
                    }
                }

                return equipmentProtDictionary;
            }
        }

        /// <summary>
        /// Works like GetEquipmentsAndProtocols but maps each equipment number to its Par_Prot, and
        /// it also reads the database regardless of customMmod.
        /// </summary>
        public Dictionary<string, string> GetEquipmentsAndProtocolsParallel()
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            lock (dbLock)
            {
                Dictionary<string, string> equipmentProtDictionary = new Dictionary<string, string>();

                if (xCommand is OleDbCommand)
                {
                    xCommand.CommandText = string.Format(SQL_SELECT_EQUIPMENT_OPTIMIZED_PARALLEL_FROM_AUSSTATTUNG, EquipmentTableName);
                }

                if (xCommand is SqlCeCommand || xCommand is SqlCommand)
                {
                    xCommand.CommandText = string.Format(SQL_SELECT_EQUIPMENT_OPTIMIZED_PARALLEL_FROM_AUSSTATTUNG, EquipmentTableName).Replace("mid(", "substring(");
                }

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        // A duplicate equipment number makes Add throw. Leaving the using and lock
                        // blocks still disposes the reader and releases dbLock.
                        equipmentProtDictionary.Add(reader.GetString(0), reader.GetString(1));
                    }
                }

                return equipmentProtDictionary;
            }
        }

        #endregion Vehicle selection Methods : getters


        #region Vehicle selection Methods : accessors


        /// <summary>
        /// Finds one brand by its number and returns null for a null or empty id or when no row
        /// matches.
        /// </summary>
        public VehicleBrand GetBrandFromID(string id)
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            // An id longer than VehicleBrand.MaxIDLength is cut to its first MaxIDLength
            // characters before matching, so only that prefix is compared with MaerkeNr.
            if (id.Length > VehicleBrand.MaxIDLength)
            {
                id = id.Substring(0, VehicleBrand.MaxIDLength);
            }

            if (customMmod != null && customMmod.Count > 0)
            {
                // FirstOrDefault returns null when no row has this number, just as brand stays
                // null in the database path.
                return customMmod
                     .Where(b => b.MaerkeNr == id)
                     .Select(b => new VehicleBrand(b.MaerkeNr, b.Maerke))
                     .FirstOrDefault();
            }

            lock (dbLock)
            {
                VehicleBrand brand = null;

                xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_BRAND_FROM_ID_MMMOD, BrandTableName, EscapeSqlValue(id));

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    // Only the first returned row is used, and any further rows are ignored.
                    if (reader.Read())
                    {
                        brand = new VehicleBrand(reader.GetString(0), reader.GetString(1));
                    }
                }


                return brand;
            }
        }

        /// <summary>
        /// Finds a brand by its exact name. Unlike the ID lookup, the name is not truncated. The
        /// in-memory comparison is ordinal, while the SQL comparison follows the database's
        /// collation.
        /// </summary>
        public VehicleBrand GetBrandFromName(string name)
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (string.IsNullOrEmpty(name))
            {
                return null;
            }

            if (customMmod!= null && customMmod.Count > 0)
            {
                return customMmod
                      .Where(b => b.Maerke == name)
                      .Select(b => new VehicleBrand(b.MaerkeNr, b.Maerke))
                      .FirstOrDefault();
            }

            lock (dbLock)
            {
                VehicleBrand brand = null;

                xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_BRAND_FROM_NAME_MMMOD, BrandTableName, EscapeSqlValue(name));

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        brand = new VehicleBrand(reader.GetString(0), reader.GetString(1));
                    }
                }


                return brand;
            }
        }

        /// <summary>
        /// Finds a model by its number, first truncating an over-long id to
        /// VehicleModel.MaxIDLength characters.
        /// </summary>
        public VehicleModel GetModelFromID(string id)
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            if (id.Length > VehicleModel.MaxIDLength)
            {
                id = id.Substring(0, VehicleModel.MaxIDLength);
            }

            if (customMmod != null && customMmod.Count > 0)
            {
                return customMmod
                     .Where(b => b.ModellNr == id)
                     .Select(b => new VehicleModel(b.MaerkeNr, b.ModellNr, b.Modell, b.Modell_Sort))
                     .FirstOrDefault();
            }

            lock (dbLock)
            {
                VehicleModel model = null;

                xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_MODEL_FROM_ID_MMMOD, ModelTableName, EscapeSqlValue(id));

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        int sort = 0;

                        // When more than three columns come back, an int column named Modell_Sort
                        // must exist or GetOrdinal or GetInt32 throws. With three or fewer
                        // columns, sort stays 0.
                        if (reader.FieldCount > 3)
                        {
                            sort = reader.GetInt32(reader.GetOrdinal("Modell_Sort"));
                        }

                        // Columns are read by name because SELECT * leaves their positions to the
                        // table layout.
                        model = new VehicleModel(reader.GetString(reader.GetOrdinal("MaerkeNr")), reader.GetString(reader.GetOrdinal("ModellNr")), reader.GetString(reader.GetOrdinal("Modell")), sort);
                    }
                }


                return model;
            }
        }

        /// <summary>
        /// Finds a model by name within a brand. brand must not be null, since its MaerkeNr is read
        /// on both paths, and name gets no empty check or truncation.
        /// </summary>
        public VehicleModel GetModelFromName(string name, VehicleBrand brand)
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (customMmod != null && customMmod.Count > 0)
            {
                return customMmod
                     .Where(b => b.Modell == name && b.MaerkeNr == brand.MaerkeNr)
                     .Select(b => new VehicleModel(b.MaerkeNr, b.ModellNr, b.Modell, b.Modell_Sort))
                     .FirstOrDefault();
            }

            lock (dbLock)
            {
                VehicleModel model = null;

                // EscapeSqlValue turns a null name into null, which Format writes as an empty
                // literal, so it matches only models named ''.
                xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_MODEL_FROM_NAME_MMMOD, ModelTableName, EscapeSqlValue(name), EscapeSqlValue(brand.MaerkeNr));

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        int sort = 0;

                        if (reader.FieldCount > 3)
                        {
                            sort = reader.GetInt32(reader.GetOrdinal("Modell_Sort"));
                        }

                        model = new VehicleModel(reader.GetString(reader.GetOrdinal("MaerkeNr")), reader.GetString(reader.GetOrdinal("ModellNr")), reader.GetString(reader.GetOrdinal("Modell")), sort);
                    }
                }

                return model;
            }
        }

        /// <summary>
        /// Finds a year row by its number after truncating it to VehicleYear.MaxIDLength. A missing
        /// or non-numeric description ID becomes 0.
        /// </summary>
        public VehicleYear GetYearFromID(string id)
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            if (id.Length > VehicleYear.MaxIDLength)
            {
                id = id.Substring(0, VehicleYear.MaxIDLength);
            }

            if (customMmod != null && customMmod.Count > 0)
            {
                return customMmod
                     .Where(b => b.AarNr == id)
                     .Select(b => new VehicleYear(b.ModellNr, b.AarNr, b.Aar, b.AarNr_descr_ID))
                     .FirstOrDefault();
            }

            lock (dbLock)
            {
                VehicleYear year = null;
                xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_YEAR_FROM_ID_MMMOD, YearTableName, EscapeSqlValue(id));

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        // A DBNull description returns early with 0. Returning from inside the
                        // using and lock blocks still disposes the reader and releases dbLock.
                        if (reader.IsDBNull(3))
                        {
                            year = new VehicleYear(reader.GetString(0), reader.GetString(1), reader.GetString(2), 0);
                            return year;
                        }

                        // A non-null but non-numeric description such as "n/a" also ends as 0
                        // through TryParse.
                        string yearDescr = reader[3].ToString();
                        int yrDescr = 0;
                        int.TryParse(yearDescr, out yrDescr);
                        year = new VehicleYear(reader.GetString(0), reader.GetString(1), reader.GetString(2), yrDescr);
                    }
                }

                return year;
            }
        }

        /// <summary>
        /// Finds the year named data under one model. vehicleModel must not be null, and data is
        /// matched as given with no truncation.
        /// </summary>
        public VehicleYear GetYearFromName(string data, VehicleModel vehicleModel)
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (customMmod != null && customMmod.Count > 0)
            {
                return customMmod
                     .Where(b => b.Aar == data && b.ModellNr == vehicleModel.ModellNr)
                     .Select(b => new VehicleYear(b.ModellNr, b.AarNr, b.Aar, b.AarNr_descr_ID))
                     .FirstOrDefault();
            }

            lock (dbLock)
            {
                VehicleYear year = null;
                xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_YEAR_FROM_NAME_MMMOD, YearTableName, EscapeSqlValue(data), EscapeSqlValue(vehicleModel.ModellNr));

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        if (reader.IsDBNull(3))
                        {
                            year = new VehicleYear(reader.GetString(0), reader.GetString(1), reader.GetString(2), 0);
                            return year;
                        }

                        string yearDescr = reader[3].ToString();
                        int yrDescr = 0;
                        int.TryParse(yearDescr, out yrDescr);
                        year = new VehicleYear(reader.GetString(0), reader.GetString(1), reader.GetString(2), yrDescr);
                    }
                }

                return year;
            }
        }

        /// <summary>
        /// Finds a system type by its number. In memory, the first of possibly many rows sharing
        /// that SystypNr is returned.
        /// </summary>
        public VehicleSystemType GetSystemTypeFromID(string id)
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            if (id.Length > VehicleSystemType.MaxIDLength)
            {
                id = id.Substring(0, VehicleSystemType.MaxIDLength);
            }

            if (customMmod != null && customMmod.Count > 0)
            {
                return customMmod
                     .Where(b => b.SystypNr == id)
                     .Select(b => new VehicleSystemType(b.AarNr, b.SystypNr, b.Systyp))
                     .FirstOrDefault();
            }

            lock (dbLock)
            {
                VehicleSystemType systemType = null;
                // The DISTINCT query can return several rows when one SystypNr occurs under
                // different AarNr values, and only the first row read is kept.
                xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_SYSTEM_BY_ID_FROM_MMMOD, SystemTypeTableName, EscapeSqlValue(id));

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        systemType = new VehicleSystemType(reader.GetString(0), reader.GetString(1), reader.GetString(2));
                    }
                }

                return systemType;
            }
        }

        /// <summary>
        /// Finds an engine by its number after truncating it to VehicleEngine.MaxIDLength, with the
        /// same description parsing as GetEngines.
        /// </summary>
        public VehicleEngine GetEngineFromID(string id)
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            if (id.Length > VehicleEngine.MaxIDLength)
            {
                id = id.Substring(0, VehicleEngine.MaxIDLength);
            }

            if (customMmod != null && customMmod.Count > 0)
            {
                return customMmod
                     .Where(b => b.xNr == id)
                     .Select(b => new VehicleEngine(b.SystypNr, b.xNr, b.x, b.x_descr_ID, b.Pkt_x, b.Volym))
                     .FirstOrDefault();
            }

            lock (dbLock)
            {
                VehicleEngine engine = null;
                xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_ENGINE_FROM_ID_MOTOR, EngineTableName, EscapeSqlValue(id));

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        string engineDescr = reader[3].ToString();
                        int engDescr = 0;
                        int.TryParse(engineDescr, out engDescr);
                        engine = new VehicleEngine(reader.GetString(0), reader.GetString(1), reader.GetString(2), engDescr, reader.GetString(4), reader.GetString(5));
                    }
                }


                return engine;
            }
        }

        /// <summary>
        /// Finds an engine by name within a system type, matching SystypNr on both paths.
        /// vehicleSystemType must not be null.
        /// </summary>
        public VehicleEngine GetEngineFromName(string data, VehicleSystemType vehicleSystemType)
        {
            CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (customMmod != null && customMmod.Count > 0)
            {
                return customMmod
                     .Where(b => b.x == data && b.SystypNr == vehicleSystemType.SystypNr)
                     .Select(b => new VehicleEngine(b.SystypNr, b.xNr, b.x, b.x_descr_ID, b.Pkt_x, b.Volym))
                     .FirstOrDefault();
            }

            lock (dbLock)
            {
                VehicleEngine engine = null;
                xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_ENGINE_FROM_NAME_MOTOR, EngineTableName,
                                                                                                                      EscapeSqlValue(data),
                                                                                                                      EscapeSqlValue(vehicleSystemType.SystypNr));

                using (DbDataReader reader = xCommand.ExecuteReader())
                {
                    if (reader.Read())
                    {
                        string engineDescr = reader[3].ToString();
                        int engDescr = 0;
                        int.TryParse(engineDescr, out engDescr);
                        engine = new VehicleEngine(reader.GetString(0), reader.GetString(1), reader.GetString(2), engDescr, reader.GetString(4), reader.GetString(5));
                    }
                }

                return engine;
            }
        }

        #endregion Vehicle selection Methods : accessors

        /// <summary>
        /// Doubles every single quote so a value stays inside a template's quoted literal: it's
        /// becomes it''s. Null stays null, which string.Format renders as an empty string.
        /// </summary>
        private static string EscapeSqlValue(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion Methods These are the methods called after database connect succees

    }
}
