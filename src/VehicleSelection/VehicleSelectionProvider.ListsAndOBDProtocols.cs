/*
 * Reads vehicle-selection data (brands, models, years, system types, engines, systems, gearboxes,
 * equipment and their OBD protocols) either from a SQL Server database or, when the in-memory list
 * customMmod holds rows, from that list instead. Every database query goes through the single
 * shared xCommand, so query methods that return a finished result take dbLock and set CommandText
 * and parameters inside it. ExecuteReaderWithParameters binds the values as @p0, @p1 and so on,
 * and clears them again after the reader is opened. The ExecuteFor_ methods hand back open
 * readers, which the caller must dispose. SetupSQLServerEdition creates the connection and command
 * that the query methods use, and Dispose releases them again.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Linq;
using MelbeBex.Common.External.Text;
using MelbeBex.Common.Protocol;

namespace MelbeBex.Common.External.VehicleSelection
{
    /// <summary>
    /// Provides services for accessing the VS database.
    /// </summary>
    public partial class VehicleSelectionProvider : IDisposable
    {
        #region Get

        /// <summary>
        /// Retrieves the system with the given ID, or null if there is none.
        /// </summary>
        /// <param name="id"></param>
        public VehicleSystem GetSystemFromID(string id)
        {
            // Both precondition checks run before the empty-id shortcut, so they apply even when
            // the id is null or empty.
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (string.IsNullOrEmpty(id)) return null;
            // An over-long id is cut, not rejected: if MaxIDLength were N, only the first N
            // characters are compared, so two ids that differ only after position N find the same
            // system.
            if (id.Length > VehicleSystem.MaxIDLength) id = id.Substring(0, VehicleSystem.MaxIDLength);

            // A non-empty customMmod replaces the database entirely: the first row whose xxNr
            // matches is returned, or null if none does, and no lock is taken on this path.
            if ((this.customMmod != null) && (this.customMmod.Count > 0))
            {
                return this.customMmod.
                    Where(t => { return t.xxNr == id; }).
                    Select(t => { return new VehicleSystem(t.xNr, t.xxNr, t.xx, t.xx_descr_ID, t.Pkt_xx, t.Pkt_xxd); }).
                    FirstOrDefault();
            }

            // dbLock serializes use of the shared xCommand, whose CommandText and Parameters are
            // overwritten by every query.
            lock (dbLock)
            {
                VehicleSystem ret = null;
                // Only the table name is concatenated into the SQL; the id is bound as @p0 by
                // ExecuteReaderWithParameters.
                String sql = "SELECT xNr, xxNr, xx, xx_descr_ID, PKT_xx, PKT_xxd FROM " + SystemTableName + " WHERE xxNr=@p0";
                using (DbDataReader dr = this.ExecuteReaderWithParameters(sql, id))
                {
                    // Only the first matching row is read; any further rows with the same id are
                    // ignored.
                    if (dr.Read())
                    {
                        // The description id column is read as text and parsed; DBNull gives an
                        // empty string, and that or any non-numeric text leaves dictid at 0.
                        string str = dr[3].ToString();
                        int dictid = 0;
                        int.TryParse(str, out dictid);
                        // The remaining columns are read with GetString, which expects non-null
                        // text in each of them.
                        ret = new VehicleSystem(dr.GetString(0), dr.GetString(1), dr.GetString(2), dictid, dr.GetString(4), dr.GetString(5));
                    }
                }
                // The reader is already disposed here, and ret stays null when no row matched.
                return ret;
            }
        }

        /// <summary>
        /// Retrieves the gearbox with the given ID, or null if there is none.
        /// </summary>
        /// <param name="id"></param>
        public VehicleGearbox GetGearboxFromID(string id)
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (string.IsNullOrEmpty(id)) return null;
            // Same truncation rule as for systems, using the gearbox length limit.
            if (id.Length > VehicleGearbox.MaxIDLength) id = id.Substring(0, VehicleGearbox.MaxIDLength);

            if ((this.customMmod != null) && (this.customMmod.Count > 0))
            {
                // The in-memory path matches on xxxNr and builds the gearbox from the same four
                // fields that the SQL path selects.
                return this.customMmod.
                    Where(t => { return t.xxxNr == id; }).
                    Select(t => { return new VehicleGearbox(t.xxNr, t.xxxNr, t.xxx, t.xxx_descr_ID); }).
                    FirstOrDefault();
            }

            lock (dbLock)
            {
                VehicleGearbox ret = null;
                // The gearbox id is bound as @p0; column order here must match the GetString
                // indexes below.
                String sql = "SELECT xxNr, xxxNr, xxx, xxx_descr_ID FROM " + GearboxTableName + " WHERE xxxNr=@p0";
                using (DbDataReader dr = this.ExecuteReaderWithParameters(sql, id))
                {
                    if (dr.Read())
                    {
                        string str = dr[3].ToString();
                        int dictid = 0;
                        int.TryParse(str, out dictid);
                        ret = new VehicleGearbox(dr.GetString(0), dr.GetString(1), dr.GetString(2), dictid);
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Retrieves the equipment with the given ID, or null if there is none.
        /// </summary>
        /// <param name="xxxxNr"></param>
        public VehicleEquipment GetEquipmentFromID(string xxxxNr)
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if (string.IsNullOrEmpty(xxxxNr)) return null;
            // Same truncation rule, using the equipment length limit.
            if (xxxxNr.Length > VehicleEquipment.MaxIDLength) xxxxNr = xxxxNr.Substring(0, VehicleEquipment.MaxIDLength);

            if ((this.customMmod != null) && (this.customMmod.Count > 0))
            {
                // The first row whose xxxxNr matches wins; the constructor takes all twelve
                // fields, NON_EU included.
                return this.customMmod.
                    Where(t => { return t.xxxxNr == xxxxNr; }).
                    Select(t => { return new VehicleEquipment(t.xxxNr, t.xxxxNr, t.xxxx, t.xxxx_descr_ID, t.Par_Prot, t.Blink_Prot, t.OBD1_Prot, t.OBD2_Prot, t.ECU_Par, t.ECU_Blink, t.ECU_OBD, t.NON_EU); }).
                    FirstOrDefault();
            }

            lock (dbLock)
            {
                VehicleEquipment ret = null;
                // The query selects eleven columns, so indexes 0 to 10 below are the only valid
                // ones.
                String sql = "SELECT xxxNr, xxxxNr, xxxx, xxxx_descr_ID, Par_Prot, Blink_Prot, OBD1_Prot, OBD2_Prot, ECU_Par, ECU_Blink, ECU_OBD FROM " + EquipmentTableName + " WHERE xxxxNr = @p0";
                using (DbDataReader dr = this.ExecuteReaderWithParameters(sql, xxxxNr))
                {
                    if (dr.Read())
                    {
                        string str = dr[3].ToString();
                        int dictid = 0;
                        int.TryParse(str, out dictid);
                        ret = new VehicleEquipment(dr.GetString(0), dr.GetString(1), dr.GetString(2), dictid, dr.GetString(4), dr.GetString(5), dr.GetString(6), dr.GetString(7), dr.GetString(8), dr.GetString(9), dr.GetString(10), "");
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Returns the translated description of a system type number.
        /// </summary>
        /// <param name="systyp"></param>
        public string GetSystemTypeDescription(string systyp)
        {
            // A one-character code is left-padded, so "7" becomes "07" and maps to text 175180. An
            // empty string, a code longer than two characters such as "007", or any code outside
            // "01" to "16" falls to the default and yields an empty string.
            if (systyp.Length == 1) systyp = "0" + systyp;

            switch (systyp)
            {
                case "01": return GetText(3918);
                case "02": return GetText(4283);
                case "03": return GetText(4284);
                case "04": return GetText(4285);
                case "05": return GetText(42657);
                case "06": return GetText(4287);
                // The entries that pass a second argument give TextProvider a fallback string
                // along with the text id.
                case "07": return GetText(175180, "Climate");
                case "08": return GetText(4289);
                case "09": return GetText(4290);
                case "10": return GetText(3987);
                case "11": return GetText(4292);
                case "12": return GetText(4293);
                case "13": return GetText(3112);
                case "14": return GetText(116398);
                case "15": return GetText(175182, "EV");
                case "16": return GetText(14062, "Suspension");
                default: return string.Empty;
            }
        }

        /// <summary>
        /// Forwards the text id and the fallback string to the TextProvider singleton.
        /// </summary>
        private string GetText(int textId, string alt)
        {
            return TextProvider.Instance.GetText(textId, alt);
        }

        /// <summary>
        /// Forwards only the text id, with no fallback, to the TextProvider singleton.
        /// </summary>
        private string GetText(int textId)
        {
            return TextProvider.Instance.GetText(textId);
        }

        /// <summary>
        /// Retrieves all brands.
        /// </summary>
        public List<VehicleBrand> GetAllBrands()
        {
            // Delegates to GetBrands and runs no connection or table checks of its own.
            return GetBrands();
        }

        /// <summary>
        /// Retrieves all models.
        /// </summary>
        public List<VehicleModel> GetAllModels()
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            lock (dbLock)
            {
                List<VehicleModel> ret = new List<VehicleModel>();
                // SELECT * leaves the column order open, so the columns below are looked up by
                // name with GetOrdinal.
                this.xCommand.CommandText = "SELECT * FROM " + ModelTableName;
                using (DbDataReader dr = this.xCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ret.Add(new VehicleModel(dr.GetString(dr.GetOrdinal("MaerkeNr")), dr.GetString(dr.GetOrdinal("ModellNr")), dr.GetString(dr.GetOrdinal("Modell"))));
                        // Modell_Sort is read only when the table has more than three columns, and
                        // it is set on the model just added.
                        if (dr.FieldCount > 3) ret[ret.Count - 1].Modell_Sort = dr.GetInt32(dr.GetOrdinal("Modell_Sort"));
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Retrieves all years.
        /// </summary>
        public List<VehicleYear> GetAllYears()
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            lock (dbLock)
            {
                List<VehicleYear> ret = new List<VehicleYear>();
                this.xCommand.CommandText = "SELECT ModellNr, AarNr, Aar, AarNr_descr_ID FROM " + YearTableName;
                using (DbDataReader dr = this.xCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        VehicleYear year;
                        // A null description id is handled explicitly and becomes 0; a non-null
                        // value is parsed as in the other methods, so non-numeric text also ends
                        // up as 0.
                        if (dr.IsDBNull(3))
                        {
                            year = new VehicleYear(dr.GetString(0), dr.GetString(1), dr.GetString(2), 0);
                        }
                        else
                        {
                            string str = dr[3].ToString();
                            int dictid = 0;
                            int.TryParse(str, out dictid);
                            year = new VehicleYear(dr.GetString(0), dr.GetString(1), dr.GetString(2), dictid);
                        }
                        ret.Add(year);
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Retrieves all system types.
        /// </summary>
        public List<VehicleSystemType> GetAllSystemTypes()
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            lock (dbLock)
            {
                List<VehicleSystemType> ret = new List<VehicleSystemType>();
                // DISTINCT removes rows whose three selected values are identical.
                this.xCommand.CommandText = "SELECT DISTINCT AarNr,SystypNr, Systyp FROM " + SystemTypeTableName;
                using (DbDataReader dr = this.xCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        ret.Add(new VehicleSystemType(dr.GetString(0), dr.GetString(1), dr.GetString(2)));
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Retrieves all engines.
        /// </summary>
        public List<VehicleEngine> GetAllEngines()
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            lock (dbLock)
            {
                List<VehicleEngine> ret = new List<VehicleEngine>();
                // Column 3 is the description id and is parsed below; columns 4 and 5 are passed
                // through as text.
                this.xCommand.CommandText = "SELECT SysTypNr, xNr, x, x_descr_ID, PKT_x, Volym FROM " + EngineTableName;
                using (DbDataReader dr = this.xCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        string str = dr[3].ToString();
                        int dictid = 0;
                        int.TryParse(str, out dictid);
                        ret.Add(new VehicleEngine(dr.GetString(0), dr.GetString(1), dr.GetString(2), dictid, dr.GetString(4), dr.GetString(5)));
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Retrieves all systems.
        /// </summary>
        public List<VehicleSystem> GetAllSystems()
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            lock (dbLock)
            {
                List<VehicleSystem> ret = new List<VehicleSystem>();
                // Same column list as GetSystemFromID, without the filter, so every row becomes
                // one VehicleSystem.
                this.xCommand.CommandText = "SELECT xNr, xxNr, xx, xx_descr_ID, PKT_xx, PKT_xxd FROM " + SystemTableName;
                using (DbDataReader dr = this.xCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        string str = dr[3].ToString();
                        int dictid = 0;
                        int.TryParse(str, out dictid);
                        ret.Add(new VehicleSystem(dr.GetString(0), dr.GetString(1), dr.GetString(2), dictid, dr.GetString(4), dr.GetString(5)));
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Retrieves all gearboxes.
        /// </summary>
        public List<VehicleGearbox> GetAllGearboxes()
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            lock (dbLock)
            {
                List<VehicleGearbox> ret = new List<VehicleGearbox>();
                // Same column list as GetGearboxFromID, without the filter.
                this.xCommand.CommandText = "SELECT xxNr, xxxNr, xxx, xxx_descr_ID FROM " + GearboxTableName;
                using (DbDataReader dr = this.xCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        string str = dr[3].ToString();
                        int dictid = 0;
                        int.TryParse(str, out dictid);
                        ret.Add(new VehicleGearbox(dr.GetString(0), dr.GetString(1), dr.GetString(2), dictid));
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Retrieves all equipments.
        /// </summary>
        public List<VehicleEquipment> GetAllEquipments()
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            lock (dbLock)
            {
                List<VehicleEquipment> ret = new List<VehicleEquipment>();
                // DISTINCT spans all twelve columns, so two rows that differ in any one of them
                // both appear in the result.
                this.xCommand.CommandText = "SELECT DISTINCT xxxNr, xxxxNr, xxxx, xxxx_descr_ID, Par_Prot, Blink_Prot, OBD1_Prot, OBD2_Prot, ECU_Par, ECU_Blink, ECU_OBD, NON_EU FROM " + EquipmentTableName;
                using (DbDataReader dr = this.xCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        string str = dr[3].ToString();
                        int dictid = 0;
                        int.TryParse(str, out dictid);
                        ret.Add(new VehicleEquipment(dr.GetString(0), dr.GetString(1), dr.GetString(2), dictid, dr.GetString(4), dr.GetString(5), dr.GetString(6), dr.GetString(7), dr.GetString(8), dr.GetString(9), dr.GetString(10), dr.GetString(11)));
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Retrieves the IDs of all equipments that use the given OBD protocol.
        /// </summary>
        /// <param name="protocolName"></param>
        public List<string> GetEquipmentIDsFromProtocolName(string protocolName)
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            lock (dbLock)
            {
                List<string> ret = new List<string>();
                // This method has no customMmod branch and always queries the database. The match
                // on OBD1_Prot is exact, and a null protocolName is bound as an empty string.
                String sql = "SELECT DISTINCT xxxxNr FROM " + EquipmentTableName + " WHERE OBD1_Prot =  @p0";
                using (DbDataReader dr = this.ExecuteReaderWithParameters(sql, protocolName))
                {
                    while (dr.Read())
                    {
                        ret.Add(dr.GetString(0));
                    }
                }
                return ret;
            }
        }

        #endregion
        #region Dispose

        /// <summary>
        /// Closes the database connection and clears the reference.
        /// </summary>
        public void Dispose()
        {
            // The flag is cleared first, and each field is nulled after release, so a second
            // Dispose call finds nothing left to release.
            HasBeenInitializedWithLocalDatabase = false;
            if (this.xCommand != null)
            {
                this.xCommand.Dispose();
                this.xCommand = null;
            }
            if (this.xConnection != null)
            {
                // The connection is closed and then disposed, and the field is set to null.
                this.xConnection.Close();
                this.xConnection.Dispose();
                this.xConnection = null;
            }
        }

        #endregion
        #region ExecuteFor_

        /// <summary>
        /// Retrieves all OBD functions for a CarSelectionPart.
        /// </summary>
        /// <param name="selection"></param>
        /// <returns></returns>
        public DbDataReader ExecuteFor_GetOBDFunctionsFromSelection(CarSelectionPart selection)
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            // The selection id plus "%" turns LIKE into a prefix match, so an id "AB" matches
            // "AB", "AB1" and "ABC". Rows with an empty OBD1_Prot are excluded.
            String sql = "SELECT xxxxNr, OBD1_Prot FROM " + EquipmentTableName + " WHERE xxxxNr LIKE  @p0 AND OBD1_Prot <> ''";
            // The reader is returned open and outside dbLock; the caller owns it and must dispose
            // it.
            return this.ExecuteReaderWithParameters(sql, selection.GetID() + "%");
        }

        /// <summary>
        /// Retrieves all OBD functions for a VehicleYear.
        /// </summary>
        /// <param name="year"></param>
        /// <returns></returns>
        public DbDataReader ExecuteFor_GetOBDFunctionsFromYear(VehicleYear year)
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            String sql = "SELECT xxxxNr, OBD1_Prot FROM " + EquipmentTableName + " WHERE xxxxNr LIKE  @p0 AND OBD1_Prot <> ''";
            // Same prefix query as the CarSelectionPart version, keyed on the year's id.
            return this.ExecuteReaderWithParameters(sql, year.GetID() + "%");
        }

        /// <summary>
        /// Determines if a given selection might have OBD functions.
        /// </summary>
        /// <param name="year"></param>
        public bool MightHaveOBDFunctions(VehicleYear year)
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            lock (dbLock)
            {
                String sql = "SELECT xxxxNr, OBD1_Prot FROM " + EquipmentTableName + " WHERE xxxxNr LIKE  @p0 AND OBD1_Prot <> ''";
                // Only existence matters: one matching row with a non-empty OBD1_Prot is enough to
                // return true.
                using (DbDataReader dr = this.ExecuteReaderWithParameters(sql, year.GetID() + "%"))
                {
                    if (dr.Read()) return true;
                    return false;
                }
            }
        }

        /// <summary>
        /// Retrieves the distinct OBD protocol names for a CarSelectionPart.
        /// </summary>
        /// <param name="carpart"></param>
        public DbDataReader ExecuteFor_GetOBDProtocolNamesFromCarSelectionPart(CarSelectionPart carpart)
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            String sql = "SELECT DISTINCT OBD1_Prot FROM " + EquipmentTableName + " WHERE xxxxNr LIKE  @p0 AND OBD1_Prot <> ''";
            // Returns an open reader that lists each non-empty protocol once; the caller must
            // dispose it.
            return this.ExecuteReaderWithParameters(sql, carpart.GetID() + "%");
        }

        /// <summary>
        /// Retrieves the distinct OBD protocol names for a CarSelectionPart.
        /// </summary>
        /// <param name="carpart"></param>
        public List<string> GetOBDProtocolNamesFromCarSelectionPart(CarSelectionPart carpart)
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();
            
            if ((this.customMmod != null) && (this.customMmod.Count > 0))
            {
                // The in-memory equivalent of the SQL below: a StartsWith prefix match, a
                // non-empty OBD1_Prot, and duplicates removed with Distinct.
                return this.customMmod.
                    Where(t => { return t.xxxxNr.StartsWith(carpart.GetID()) && !string.IsNullOrEmpty(t.OBD1_Prot); }).
                    Select(t => { return t.OBD1_Prot; }).
                    Distinct().ToList();
            }

            lock (dbLock)
            {
                List<string> ret = new List<string>();
                String sql = "SELECT DISTINCT OBD1_Prot FROM " + EquipmentTableName + " WHERE xxxxNr LIKE  @p0 AND OBD1_Prot <> ''";

                using (DbDataReader dr = this.ExecuteReaderWithParameters(sql, carpart.GetID() + "%"))
                {
                    while (dr.Read())
                    {
                        string str = dr[0].ToString();
                        // Empty values are skipped; DBNull also converts to an empty string and is
                        // dropped.
                        if (str.Length > 0) ret.Add(str);
                    }
                }
                return ret;
            }

        }

        /// <summary>
        /// Retrieves all "equipment;protocol" pairs referred to in VS. Protocols starting with "8"
        /// additionally get one "equipment;protocol;address" entry per IDT address in their protocol data.
        /// </summary>
        /// <param name="protocolType"></param>
        public List<string> ExecuteFor_GetAllProtocolsReferedToInVS_NEW(VehicleSelectionProtocolType protocolType)
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            // The enum member's name serves both as the column name in SQL and as the property
            // name read by reflection on customMmod rows, so all three must match.
            string protType = Enum.GetName(typeof(VehicleSelectionProtocolType), protocolType);
            List<string> lines = new List<string>();

            if ((this.customMmod != null) && (this.customMmod.Count>0))
            {
                // Builds one "equipmentId;protocol" line for each row whose protocol property is
                // non-empty. Distinct is applied to the row objects before the projection, not to
                // the resulting strings.
                lines = customMmod.
                    Where(u => { return u.GetType().GetProperty(protType).GetValue(u, null).ToString() != string.Empty; }).
                    Distinct().
                    Select(v => { return v.xxxxNr + ";" + v.GetType().GetProperty(protType).GetValue(v, null).ToString(); }).
                    ToList();

                // Rows whose protocol starts with "8" also have their protocol data fetched; that
                // data is split into lines, and the lines that start with "IDT" in any letter case
                // are kept.
                foreach (var item in customMmod.Where(u => { return u.GetType().GetProperty(protType).GetValue(u, null).ToString().StartsWith("8"); }).Distinct())
                {
                    var protocollist = MelbeBex.Common.Protocol.ProtocolProvider.GetInstance().
                        GetOBDProtocolData(item.GetType().GetProperty(protType).GetValue(item, null).ToString()).
                        Split('\n').
                        Where(u => { return u.StartsWith("IDT", StringComparison.OrdinalIgnoreCase); }).ToList();
                    
                    foreach (string protocoladres in protocollist)
                    {
                        // The address is the third space-separated token, so a line "IDT a b"
                        // yields "b". A line with fewer than three tokens throws
                        // IndexOutOfRangeException.
                        String idtadres = protocoladres.Split(' ')[2];
                        var templ = item.xxxxNr + ";" + item.GetType().GetProperty(protType).GetValue(item, null).ToString();
                        // Each "equipmentId;protocol;address" line is added only once, however
                        // many IDT lines repeat the same address.
                        if (!lines.Contains(templ + ";" + idtadres))
                            lines.Add(templ + ";" + idtadres);
                    }
                }
                return lines;
            }

            lock (dbLock)
            {
                // The protocol column is concatenated into the SQL, and only non-empty values are
                // kept; DISTINCT applies to the (equipment, protocol) pair.
                String sql = "SELECT DISTINCT xxxxNr, " + protType + " FROM " + EquipmentTableName + " WHERE " + protType + " <> ''";
                this.xCommand.CommandText = sql;

                using (DbDataReader dr = this.xCommand.ExecuteReader())
                {
                    while (dr.Read())
                    {
                        string systemid = dr.GetString(0);
                        string protocol = dr.GetString(1);
                        var temp = systemid + ";" + protocol;
                        // Example: row ("E1", "8A") whose data contains "IDT x A1" twice adds
                        // "E1;8A" and then "E1;8A;A1" only once.
                        if (protocol.StartsWith("8"))
                        {
                            lines.Add(temp); //add the original "draget obd1 protocol"
                            List<String> protocols = new List<string>(MelbeBex.Common.Protocol.ProtocolProvider.GetInstance().
                                    GetOBDProtocolData(protocol).Split('\n')); //Get PCM protocol data and fetches all "protocol lines"
                            foreach (string protocoladres in protocols.FindAll(s => { return s.StartsWith("IDT", StringComparison.OrdinalIgnoreCase); })) //find all IDT or Idt in the protocol data
                            {
                                String idtadres = protocoladres.Split(' ')[2]; //fetch the protocol address
                                if (!lines.Contains(temp + ";" + idtadres))
                                    lines.Add(temp + ";" + idtadres); //add a new line <mmodnr>;<80_2_97_33>;<ID007D> if the id has not already been added to the linelist
                            }
                            // Skips the generic Add below, so an "8" row's plain pair is not added
                            // a second time.
                            continue;
                        }
                        // Protocols not starting with "8" get only the plain
                        // "equipmentId;protocol" line, with no duplicate check.
                        lines.Add(temp);
                    }
                }
                return lines;
            }
        }

        /// <summary>
        /// Retrieves the distinct non-empty values of an equipment field for a CarSelectionPart.
        /// </summary>
        public List<string> GetDistinctValuesFromFieldInEquipmentBasedOnCarSelectionPart(string field, CarSelectionPart carpart)
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if ((this.customMmod != null) && (this.customMmod.Count > 0))
            {
                return customMmod.
                    Where(t => { return t.xxxxNr.StartsWith(carpart.GetID()); }).
                    Select(t => { return t.GetType().GetProperties().First(p => { return p.Name == field; }).GetValue(t,null).ToString(); }).
                    Where(t => { return t.Length > 0; }).
                    Distinct().ToList();
            }

            lock (dbLock)
            {
                List<String> ret = new List<String>();
                // The field name is concatenated into the SQL as the column name, and the prefix
                // match uses @p0.
                String sql = "SELECT DISTINCT " + field + " FROM " + EquipmentTableName + "  WHERE xxxxNr LIKE  @p0";
                using (DbDataReader dr = this.ExecuteReaderWithParameters(sql, carpart.GetID() + "%"))
                {
                    while (dr.Read())
                    {
                        string str = dr[0].ToString();
                        // Empty values are dropped on this path too, matching the in-memory filter
                        // above.
                        if (str.Length > 0) ret.Add(str);
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Retrieves the equipments with an OBD protocol for a CarSelectionPart, optionally filtered by OBD ECU.
        /// </summary>
        public List<VehicleEquipment> GetVehicleEquipmentsWithOBDFromCarSelectionPart(CarSelectionPart carpart, string ecu_obd)
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            if ((this.customMmod != null) && (this.customMmod.Count > 0))
            {
                return this.customMmod.
                    Where(t => {
                        // A null or empty ecu_obd turns off the ECU filter; otherwise ECU_OBD must
                        // equal it exactly.
                        return  t.xxxxNr.StartsWith(carpart.GetID())
                                && !string.IsNullOrEmpty(t.OBD1_Prot)
                                && (string.IsNullOrEmpty(ecu_obd) || t.ECU_OBD == ecu_obd); }).
                    Select(t => { return new VehicleEquipment(t.xxxNr,t.xxxxNr,t.xxxx,t.xxxx_descr_ID,t.Par_Prot,t.Blink_Prot,t.OBD1_Prot,t.OBD2_Prot,t.ECU_Par,t.ECU_Blink,t.ECU_OBD); }).
                    ToList();
            }

            lock (dbLock)
            {
                List<VehicleEquipment> ret = new List<VehicleEquipment>();
                String sql = "SELECT xxxNr, xxxxNr, xxxx, xxxx_descr_ID, Par_Prot, Blink_Prot, OBD1_Prot, OBD2_Prot, ECU_Par, ECU_Blink, ECU_OBD FROM " + EquipmentTableName + "  WHERE xxxxNr LIKE  @p0 AND OBD1_Prot <> ''";
                DbDataReader reader;
                // With an ECU filter, the extra condition uses @p1, and the values bind by
                // position: the prefix becomes @p0 and ecu_obd becomes @p1.
                if (!string.IsNullOrEmpty(ecu_obd)) reader = this.ExecuteReaderWithParameters(sql + " AND ECU_OBD=@p1", carpart.GetID() + "%", ecu_obd);
                else reader = this.ExecuteReaderWithParameters(sql, carpart.GetID() + "%");
                using (DbDataReader dr = reader)
                {
                    while (dr.Read())
                    {
                        string str = dr[3].ToString();
                        int dictid = 0;
                        int.TryParse(str, out dictid);
                        // The row is built exactly as on the in-memory path: eleven fields, with
                        // the description id parsed to 0 when it is not numeric.
                        ret.Add(new VehicleEquipment(dr.GetString(0), dr.GetString(1), dr.GetString(2), dictid, dr.GetString(4), dr.GetString(5), dr.GetString(6), dr.GetString(7), dr.GetString(8), dr.GetString(9), dr.GetString(10)));
                    }
                }
                return ret;
            }
        }

        /// <summary>
        /// Counts the equipments with an OBD protocol for a CarSelectionPart, optionally filtered by OBD ECU.
        /// Returns -1 if the count could not be read.
        /// </summary>
        public int GetVehicleEquipmentsWithOBDFromCarSelectionPartCount(CarSelectionPart carpart, string ecu_obd)
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            lock (dbLock)
            {
                // Uses the same filters as GetVehicleEquipmentsWithOBDFromCarSelectionPart, but
                // has no customMmod branch, so it always counts database rows.
                String sql = "SELECT count(*) as num FROM " + EquipmentTableName + "  WHERE xxxxNr LIKE  @p0 AND OBD1_Prot <> ''";
                DbDataReader reader;
                if (!string.IsNullOrEmpty(ecu_obd)) reader = this.ExecuteReaderWithParameters(sql + " AND ECU_OBD=@p1", carpart.GetID() + "%", ecu_obd);
                else reader = this.ExecuteReaderWithParameters(sql, carpart.GetID() + "%");
                // count(*) returns one row, so the count is read from it; -1 is returned only when
                // no row could be read.
                using (DbDataReader dr = reader) { if (dr.Read()) { return dr.GetInt32(0); } }
                return -1;
            }
        }

        /// <summary>
        /// Retrieves the distinct protocols of the given type referred to in VS.
        /// </summary>
        public DbDataReader ExecuteFor_GetAllProtocolsReferedToInVS(VehicleSelectionProtocolType protocolType)
        {
            this.CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
            this.CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

            string protType = Enum.GetName(typeof(VehicleSelectionProtocolType), protocolType);
            // Runs on xCommand with no parameters, because ExecuteReaderWithParameters clears them
            // after every use. The reader is returned open and must be disposed by the caller.
            this.xCommand.CommandText = "SELECT DISTINCT " + protType + " FROM " + EquipmentTableName + " WHERE " + protType + " <> ''";

            return this.xCommand.ExecuteReader();
        }

        /// <summary>
        /// Executes the given query and returns its reader.
        /// </summary>
        public DbDataReader ExecuteFor_ExecuteThisQueryPlease(string sql)
        {
            // Runs the given SQL on the shared command with no checks and no lock, and returns the
            // open reader to the caller.
            this.xCommand.CommandText = sql;
            return this.xCommand.ExecuteReader();
        }

        /// <summary>
        /// Returns the names of the tables currently in use.
        /// </summary>
        public List<string> GetCurrentXTableNames()
        {
            // The names are always added in the same fixed order: brand, model, year, system type,
            // engine, system, gearbox, equipment.
            List<string> list = new List<string>();
            list.Add(this.BrandTableName);
            list.Add(this.ModelTableName);
            list.Add(this.YearTableName);
            list.Add(this.SystemTypeTableName);
            list.Add(this.EngineTableName);
            list.Add(this.SystemTableName);
            list.Add(this.GearboxTableName);
            list.Add(this.EquipmentTableName);
            return list;
        }

        #endregion
        #region Methods

        private DbDataReader ExecuteReaderWithParameters(string sql, params string[] values)
        {
            this.xCommand.Parameters.Clear();
            for (int i = 0; i < values.Length; i++)
            {
                DbParameter parameter = this.xCommand.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? string.Empty;
                this.xCommand.Parameters.Add(parameter);
            }
            this.xCommand.CommandText = sql;
            try
            {
                return this.xCommand.ExecuteReader();
            }
            finally
            {
                // The finally block runs whether or not ExecuteReader throws, so the next query on
                // the shared command starts with no leftover parameters.
                this.xCommand.Parameters.Clear();
            }
        }

        private void CloseDatabaseConnection()
        {
            // This has no null checks and is called only when the initialized flag is set. The
            // fields are not nulled here because SetupSQLServerEdition replaces them right away.
            this.xCommand.Dispose();
            xConnection.Close();
            xConnection.Dispose();
            HasBeenInitializedWithLocalDatabase = false;
        }

        /// <summary>
        /// Opens a connection to a SQL Server database with the given connection string.
        /// </summary>
        /// <param name="connectionString"></param>
        public void SetupSQLServerEdition(string connectionString)
        {
            // Calling setup again closes the previous connection and command before opening new
            // ones.
            if (HasBeenInitializedWithLocalDatabase) CloseDatabaseConnection();

            try
            {
                // A SqlException is traced and rethrown; any other exception type propagates
                // untraced. In both cases the flag stays false.
                xConnection = new System.Data.SqlClient.SqlConnection(connectionString);
                xConnection.Open();
                xCommand = xConnection.CreateCommand();
            }
            catch (SqlException ex)
            {
                Trace.WriteLine(ex.Message);
                throw;
            }
            // The flag becomes true only after the connection has opened and the command has been
            // created.
            HasBeenInitializedWithLocalDatabase = true;
        }

        #endregion
    }
}
