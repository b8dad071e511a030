/*
 * Checks rows of customMmod for consistency, reports the findings as text, and answers whether a
 * car-selection part or an OBD function is flagged as new by querying news tables through the
 * shared command xCommand. Each uniqueness check groups rows by xxxxNr and reports every xxxxNr
 * whose rows carry more than one distinct value in one column, and ValidateCustomMmod_All
 * concatenates those reports for ResultsOfUniquenessTestsToString. Every database method holds
 * dbLock for its whole use of xCommand, clearing its parameters before adding new ones through
 * AddParameter. Once OverrideIsNew, or a failed news query, sets the override list, IsNew answers
 * from that list and stops querying.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Linq;
using System.Text;

namespace MelbeBex.Common.External.VehicleSelection
{
    public partial class VehicleSelectionProvider : IDisposable
    {
        /// <summary>
        /// Flat row of vehicle-selection data; the uniqueness checks group these rows by xxxxNr and
        /// compare single columns across each group.
        /// </summary>
        public class Mmod
        {
            public string MaerkeNr { get; set; }
            public string Maerke { get; set; }
            public string ModellNr { get; set; }
            public string Modell { get; set; }
            public int Modell_Sort { get; set; }
            public string AarNr { get; set; }
            public string Aar { get; set; }
            public int AarNr_descr_ID { get; set; }
            public string SystypNr { get; set; }
            public string Systyp { get; set; }
            public string xNr { get; set; }
            public string x { get; set; }
            public int x_descr_ID { get; set; }
            public string Pkt_x { get; set; }
            public string Volym { get; set; }
            public string xxNr { get; set; }
            public string xx { get; set; }
            public int xx_descr_ID { get; set; }
            public string Pkt_xx { get; set; }
            public string Pkt_xxd { get; set; }
            public string xxxNr { get; set; }
            public string xxx { get; set; }
            public int xxx_descr_ID { get; set; }
            public string xxxxNr { get; set; }
            public string xxxx { get; set; }
            public int xxxx_descr_ID { get; set; }
            public string Par_Prot { get; set; }
            public string Blink_Prot { get; set; }
            public string OBD1_Prot { get; set; }
            public string OBD2_Prot { get; set; }
            public string ECU_Par { get; set; }
            public string ECU_Blink { get; set; }
            public string ECU_OBD { get; set; }
            public string NON_EU { get; set; }
        }

        /// <summary>
        /// Same row with the text id of an OBD function attached.
        /// </summary>
        public class MmodWithOBDFunction : Mmod
        {
            public int OBDFunctionTextID { get; set; }
        }

        /// <summary>
        /// One column that has more than one distinct value for a single xxxxNr; NumRows counts
        /// those distinct values, not source rows.
        /// </summary>
        public class ResultOfUniquenessCheck
        {
            public int NumRows { get; set; }
            public string ID { get; set; }
            public string FieldName { get; set; }
            public List<Locations> LocationInfo { get; set; }
            /// <summary>
            /// One distinct value of the checked column under an ID, with Num rows carrying it.
            /// </summary>
            public class Locations
            {
                public int Num { get; set; }
                public string ID { get; set; }
                public string Field { get; set; }

                public override string ToString()
                {
                    return ID + " | " + Field + " [" + Num + "]";
                }
            }
        }

        /// <summary>
        /// Counts rows per (xxxxNr, OBD2_Prot) pair, then keeps the xxxxNr values that have more
        /// than one pair. Example: rows A/P1, A/P1, A/P2 give locations (A, P1, 2) and (A, P2, 1),
        /// so one result with ID A, NumRows 2 and both locations; an xxxxNr with a single value
        /// yields nothing.
        /// </summary>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueOBD2Prot()
        {
            var subtable = from m in customMmod
                           group m by new { m.xxxxNr, m.OBD2_Prot } into g
                           select new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.xxxxNr, Field = g.Key.OBD2_Prot.ToString() };

            // LocationInfo is rebuilt for each result by filtering the whole first-level grouping
            // for the same ID.
            return (from s in subtable
                   group s by new { s.ID } into g2
                   where g2.Count() > 1
                   select new ResultOfUniquenessCheck()
                   {
                       FieldName = "OBD2_Prot",
                       NumRows = g2.Count(),
                       ID = g2.Key.ID,
                       LocationInfo = subtable.Where(k => k.ID == g2.Key.ID).ToList()
                   }).ToList();
        }
        /// <summary>
        /// Same two-level grouping as the OBD2_Prot check, applied to Par_Prot.
        /// </summary>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueParProt()
        {
            var subtable = from m in customMmod
                           group m by new { m.xxxxNr, m.Par_Prot } into g
                           select new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.xxxxNr, Field = g.Key.Par_Prot.ToString() };

            return (from s in subtable
                   group s by new { s.ID } into g2
                   where g2.Count() > 1
                   select new ResultOfUniquenessCheck()
                   {
                       FieldName = "Par_Prot",
                       NumRows = g2.Count(),
                       ID = g2.Key.ID,
                       LocationInfo = subtable.Where(k => k.ID == g2.Key.ID).ToList()
                   }).ToList();
        }
        /// <summary>
        /// Same two-level grouping on xxxx_descr_ID; the int is turned to text only for the Field
        /// shown in the report.
        /// </summary>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueXXXXDescriptionID()
        {
            var subtable = from m in customMmod
                           group m by new { m.xxxxNr, m.xxxx_descr_ID } into g
                           select new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.xxxxNr, Field = g.Key.xxxx_descr_ID.ToString() };

            return (from s in subtable
                   group s by new { s.ID } into g2
                   where g2.Count() > 1
                   select new ResultOfUniquenessCheck()
                   {
                       FieldName = "xxxx_descr_ID",
                       NumRows = g2.Count(),
                       ID = g2.Key.ID,
                       LocationInfo = subtable.Where(k => k.ID == g2.Key.ID).ToList()
                   }).ToList();
        }
        /// <summary>
        /// Same two-level grouping on the xxxx text itself.
        /// </summary>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueXXXX()
        {
            var subtable = from m in customMmod
                           group m by new { m.xxxxNr, m.xxxx } into g
                           select new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.xxxxNr, Field = g.Key.xxxx.ToString() };

            return (from s in subtable
                   group s by new { s.ID } into g2
                   where g2.Count() > 1
                   select new ResultOfUniquenessCheck()
                   {
                       FieldName = "xxxx",
                       NumRows = g2.Count(),
                       ID = g2.Key.ID,
                       LocationInfo = subtable.Where(k => k.ID == g2.Key.ID).ToList()
                   }).ToList();
        }
        /// <summary>
        /// Runs each column check in a fixed order and appends its results, so the combined list is
        /// ordered by check and then by the order each check returns; an empty list means no column
        /// had conflicting values.
        /// </summary>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_All()
        {
            List<ResultOfUniquenessCheck> list = new List<ResultOfUniquenessCheck>();
            list.AddRange(ValidateCustomMmod_UniqueModellName());
            list.AddRange(ValidateCustomMmod_UniqueModellSort());
            list.AddRange(ValidateCustomMmod_UniqueAar());
            list.AddRange(ValidateCustomMmod_UniqueAarDescriptionId());
            list.AddRange(ValidateCustomMmod_UniquePKTX());
            list.AddRange(ValidateCustomMmod_UniqueVolym());
            list.AddRange(ValidateCustomMmod_UniqueXDescriptionID());
            list.AddRange(ValidateCustomMmod_UniqueXDescription());
            list.AddRange(ValidateCustomMmod_UniquePKTXX());
            list.AddRange(ValidateCustomMmod_UniquePKTXXD());
            list.AddRange(ValidateCustomMmod_UniqueXXDescriptionID());
            list.AddRange(ValidateCustomMmod_UniqueXXDescription());
            list.AddRange(ValidateCustomMmod_UniqueXXXDescriptionID());
            list.AddRange(ValidateCustomMmod_UniqueXXXDescription());
            list.AddRange(ValidateCustomMmod_UniqueBlinkProt());
            list.AddRange(ValidateCustomMmod_UniqueECUBlink());
            list.AddRange(ValidateCustomMmod_UniqueECUOBD());
            list.AddRange(ValidateCustomMmod_UniqueECUPar());
            list.AddRange(ValidateCustomMmod_UniqueOBD1Prot());
            list.AddRange(ValidateCustomMmod_UniqueOBD2Prot());
            list.AddRange(ValidateCustomMmod_UniqueParProt());
            list.AddRange(ValidateCustomMmod_UniqueXXXXDescriptionID());
            list.AddRange(ValidateCustomMmod_UniqueXXXX());
            return list;
        }
        /// <summary>
        /// Formats the results as plain text: a dashed border, then for each result a line with its
        /// ID, count and column name, one indented line per distinct value with its row count, and
        /// another border. An empty list gives just the single border.
        /// </summary>
        public static string ResultsOfUniquenessTestsToString(List<ResultOfUniquenessCheck> list)
        {
            StringBuilder sb=new StringBuilder ();
            string borderStart = "---------------------------------------------------------------------";
            sb.Append(borderStart);
            foreach (var item in list)
            {
                sb.AppendLine();
                sb.Append(item.ID);
                sb.Append(" har flera värden (" + item.NumRows + " st) på " + item.FieldName);
                sb.AppendLine();
                foreach (var item2 in item.LocationInfo)
                {
                    sb.AppendLine("     " + item2.Field + " (" + item2.Num + "st)");
                }
                sb.AppendLine();
                sb.Append(borderStart);                
            }
            return sb.ToString();
        }
        /// <summary>
        /// Returns each xxxxNr that occurs on more than one row, once per such key, regardless of
        /// whether the rows differ.
        /// </summary>
        public List<string> ValidateCustomMmod_CheckForDublicateRows()
        {

            var idCounts = from c in this.customMmod
                           group c by c.xxxxNr into g
                           where g.Count() > 1
                           select g.Key;
            return idCounts.ToList();
        }
        /// <summary>
        /// Once a list is set here, IsNew answers from it instead of the database; passing null
        /// restores the database lookup.
        /// </summary>
        public void OverrideIsNew(List<string> xxxxNrs)
        {
            overridenNewCarSelectionPart = xxxxNrs;
        }
        /// <summary>
        /// Reports a part as new when some xxxxNr begins with the part's ID, either in the override
        /// list or in the xnews table. Example: ID "12" matches "1234" in both paths, since the
        /// query pattern is "12%".
        /// </summary>
        public bool IsNew(CarSelectionPart item)
        {
            if (overridenNewCarSelectionPart != null)
            {
                // Matching is by prefix: the stored xxxxNr must start with the part's ID, not the
                // other way round.
                return overridenNewCarSelectionPart.Exists(x => x.StartsWith(item.ID));
            }
            else
            {
                lock (dbLock)
                {
                    try
                    {
                        xCommand.CommandText = "select * from xnews where xxxxnr like @id";
                        xCommand.Parameters.Clear();
                        AddParameter("@id", item.ID + "%");
                        using (var r = xCommand.ExecuteReader())
                        {
                            // Only the existence of a first row matters; the columns are never
                            // read.
                            return r.Read();
                        }
                    }
                    catch
                    {
                        // Any failure of the query replaces the lookup with an empty override
                        // list, so this and every later call return false without touching the
                        // database until OverrideIsNew is called again.
                        overridenNewCarSelectionPart = new List<string>();
                        return false;
                    }
                }
            }
        }
        /// <summary>
        /// Always reports no change; the part is not examined.
        /// </summary>
        public bool HasChanged(CarSelectionPart item)
        {
            return false;
        }
        /// <summary>
        /// True when FunctionNews holds a row for this protocol and function text id together;
        /// unlike IsNew, a failed query returns false for this call only and leaves the lookup
        /// unchanged.
        /// </summary>
        public bool IsOBDFunctionNew(string OBD1_Prot, int textid)
        {
            lock (dbLock)
            {
                try
                {
                    xCommand.CommandText = "select * from FunctionNews where OBD1_Prot=@prot and func =@func";
                    xCommand.Parameters.Clear();
                    // A null protocol is sent as an empty string, so it matches only rows whose
                    // OBD1_Prot is empty.
                    AddParameter("@prot", OBD1_Prot ?? "");
                    AddParameter("@func", textid);
                    using (var r = xCommand.ExecuteReader())
                    {
                        return r.Read();
                    }
                }
                catch
                {
                    return false;
                }
            }
        }
        public List<VehicleEngine> GetEnginesOnModelWithNames(string modelID, List<string> names)
        {
            lock (dbLock)
            {
                List<VehicleEngine> Engines = new List<VehicleEngine>();
                // Returning before the statement is built keeps an empty name list from producing
                // "( x like )"; no query is run in that case.
                if (names.Count == 0) return Engines;
                xCommand.Parameters.Clear();
                AddParameter("@p", modelID + "%");
                // EngineTableName is joined into the text directly, while every value goes through
                // parameters.
                string sql = "select SysTypNr, xNr, x, x_descr_ID, PKT_x, Volym from " + this.EngineTableName + " WHERE xNr like @p and ( x like ";
                for (int i = 0; i < names.Count; i++)
                {
                    sql += "@x" + i;
                    AddParameter("@x" + i, "%" + names[i] + "%");
                    // An " or x like " separator goes between names but not after the last, so the
                    // open bracket is closed by the next step.
                    if (i < names.Count - 1)
                    {
                        sql += " or x like ";
                    }
                }
                sql += ")";

                xCommand.CommandText = sql;
                using (var r = xCommand.ExecuteReader())
                {
                    while (r.Read())
                    {
                        // The description id column is read as text and parsed; a value that does
                        // not parse, including an empty one, leaves the id at 0.
                        string _theId = r[3].ToString();
                        int id = 0;
                        int.TryParse(_theId, out id);
                        Engines.Add(new VehicleEngine(r.GetString(0), r.GetString(1), r.GetString(2), id, r.GetString(4), r.GetString(5)));
                    }
                }

                return Engines;
            }
        }
        /// <summary>
        /// Appends one parameter to the shared xCommand; callers clear Parameters beforehand, or
        /// names from a previous query stay attached.
        /// </summary>
        void AddParameter(string name, object value)
        {
            DbParameter parameter = xCommand.CreateParameter();
            parameter.ParameterName = name;
            parameter.Value = value;
            xCommand.Parameters.Add(parameter);
        }
    }
}
