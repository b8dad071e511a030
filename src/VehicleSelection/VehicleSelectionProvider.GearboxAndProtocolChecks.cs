using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Win32;
using System.Data.SqlServerCe;
using System.Data;
using System.Data.Sql;
using System.Security.Cryptography;
namespace MelbeBex.Common.External.VehicleSelection
{
    /// <summary>
    /// Main vehicle selection provider class. Makes a method for every product selection function.
    /// </summary>
    public partial class VehicleSelectionProvider : IDisposable
    {
        #region Custom Mmod/Mmdd quality checks

        /// <summary>
		/// Searches for each xxxNr in the "Custom" section that has more than one distinct xxx_descr_ID value and returns it (with its applicable attributes) in a list.
		/// </summary>
        /// <returns>SubsystemNr as primary key value.</returns>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueXXXDescriptionID()
        {
            // Collapses customMmod to one entry per distinct (xxxNr, xxx_descr_ID) pair. Num holds
            // how many rows carried that pair, so repeated identical rows are not treated as
            // conflicts.
            var subtable =  customMmod.GroupBy(m => new {TriplePointNumber = m.xxxNr, FieldValue = m.xxx_descr_ID}
                                                     )
                                                     .Select(g =>
                                                new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.TriplePointNumber, Field = g.Key.FieldValue.ToString()}
                                                );
            // An xxxNr is reported only when it maps to two or more distinct values. NumRows is
            // the number of distinct values, and LocationInfo lists each value with its own row
            // count. For example, xxxNr G with values 5, 5, 7 gives NumRows 2 and two LocationInfo
            // entries.
            return subtable.GroupBy(s => new {ID = s.ID}).Where(g2 => g2.Count() > 1)
                                .Select(g2 => new ResultOfUniquenessCheck {FieldName = "xxx_descr_ID", NumRows = g2.Count(), ID = g2.Key.ID,
                                                                            LocationInfo= subtable.Where(k => k.ID == g2.Key.ID).ToList()}
                                       ).ToList();
            
        }

        /// <summary>
        /// Searches for each xxxNr in the "Custom" section that has more than one distinct xxx value and returns it (with its applicable attributes) in a list.
        /// </summary>
        /// <returns>SubsystemNr as primary key value.</returns>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueXXXDescription()
        {
            // Same two-step grouping, for the xxx text of each xxxNr. The values are compared as
            // they stand, so texts that differ only in case or spacing count as distinct.
            var subtable =  customMmod.GroupBy(m => new { TriplePointNumber = m.xxxNr, TripleValue = m.xxx }
                                                     )
                                                     .Select(g =>
                                                new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.TriplePointNumber, Field = g.Key.TripleValue.ToString() }
                                                );
            // FieldName is the text the caller gets back to identify the checked column. It has to
            // name the same field as the grouping above.
            return subtable.GroupBy(s => new {ID = s.ID}).Where(g2 => g2.Count() > 1)
                                .Select(g2 => new ResultOfUniquenessCheck {FieldName = "xxx", NumRows = g2.Count(), ID = g2.Key.ID,
                                                                            LocationInfo= subtable.Where(k => k.ID == g2.Key.ID).ToList()}
                                       ).ToList();
        }

        /// <summary>
        /// Searches for each xxxxNr in the "Custom" section that has more than one distinct Blink_Prot value and returns it (with its applicable attributes) in a list.
        /// </summary>
        /// <returns>xxxxNr as primary key value.</returns>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueBlinkProt()
        {
            // From here on the key is xxxxNr. Each check reports an equipment whose rows disagree
            // on one protocol or ECU field.
            var subtable =  customMmod.GroupBy(m => new { QuadPointNumber = m.xxxxNr, FieldValue = m.Blink_Prot }
                                                     )
                                                     .Select(g =>
                                                new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.QuadPointNumber, Field = g.Key.FieldValue.ToString() }
                                                );
            // An xxxxNr with a single Blink_Prot value across all its rows, including a single
            // empty value, is not reported.
            return subtable.GroupBy(s => new {ID = s.ID}).Where(g2 => g2.Count() > 1)
                                .Select(g2 => new ResultOfUniquenessCheck {FieldName = "Blink_Prot", NumRows = g2.Count(), ID = g2.Key.ID,
                                                                            LocationInfo= subtable.Where(k => k.ID == g2.Key.ID).ToList()}
                                       ).ToList();
            
        }

        /// <summary>
        /// Searches for each xxxxNr in the "Custom" section that has more than one distinct ECU_Blink value and returns it (with its applicable attributes) in a list.
        /// </summary>
        /// <returns>xxxxNr as primary key value.</returns>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueECUBlink()
        {
            // Same check keyed by xxxxNr, for ECU_Blink.
            var subtable =  customMmod.GroupBy(m => new { QuadPointNumber = m.xxxxNr, FieldValue = m.ECU_Blink }
                                                     )
                                                     .Select(g =>
                                                new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.QuadPointNumber, Field = g.Key.FieldValue.ToString() }
                                                );
            // LocationInfo filters subtable again for each reported ID, so it holds every distinct
            // ECU_Blink value of that xxxxNr.
            return subtable.GroupBy(s => new {ID = s.ID}).Where(g2 => g2.Count() > 1)
                                .Select(g2 => new ResultOfUniquenessCheck {FieldName = "ECU_Blink", NumRows = g2.Count(), ID = g2.Key.ID,
                                                                            LocationInfo= subtable.Where(k => k.ID == g2.Key.ID).ToList()}
                                       ).ToList();
            
        }

        /// <summary>
        /// Searches for each xxxxNr in the "Custom" section that has more than one distinct ECU_OBD value and returns it (with its applicable attributes) in a list.
        /// </summary>
        /// <returns>xxxxNr as primary key value.</returns>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueECUOBD()
        {
            // Same check keyed by xxxxNr, for ECU_OBD.
            var subtable =  customMmod.GroupBy(m => new { QuadPointNumber = m.xxxxNr, EcuObd = m.ECU_OBD }
                                                     )
                                                     .Select(g =>
                                                new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.QuadPointNumber, Field = g.Key.EcuObd.ToString() }
                                                );
            return subtable.GroupBy(s => new {ID = s.ID}).Where(g2 => g2.Count() > 1)
                                .Select(g2 => new ResultOfUniquenessCheck {FieldName = "ECU_OBD", NumRows = g2.Count(), ID = g2.Key.ID,
                                                                            LocationInfo= subtable.Where(k => k.ID == g2.Key.ID).ToList()}
                                       ).ToList();
            
        }
        
        /// <summary>
        /// Searches for each xxxxNr in the "Custom" section that has more than one distinct ECU_Par value and returns it (with its applicable attributes) in a list.
        /// </summary>
        /// <returns>xxxxNr as primary key value.</returns>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueECUPar()
        {
            // Same check keyed by xxxxNr, for ECU_Par.
            var subtable =  customMmod.GroupBy(m => new { QuadPointNumber = m.xxxxNr, EcuParam = m.ECU_Par }
                                                     )
                                                     .Select(g =>
                                                new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.QuadPointNumber, Field = g.Key.EcuParam.ToString() }
                                                );
            return subtable.GroupBy(s => new {ID = s.ID}).Where(g2 => g2.Count() > 1)
                                .Select(g2 => new ResultOfUniquenessCheck {FieldName = "ECU_Par", NumRows = g2.Count(), ID = g2.Key.ID,
                                                                            LocationInfo= subtable.Where(k => k.ID == g2.Key.ID).ToList()}
                                       ).ToList();
            
        }

        /// <summary>
        /// Searches for each xxxxNr in the "Custom" section that has more than one distinct OBD1_Prot value and returns it (with its applicable attributes) in a list.
        /// </summary>
        /// <returns>xxxxNr as primary key value.</returns>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueOBD1Prot()
        {
            // Same check keyed by xxxxNr, for OBD1_Prot. Empty and non-empty values count as two
            // distinct values here.
            var subtable =  customMmod.GroupBy(m => new { QuadPointNumber = m.xxxxNr, FieldValue = m.OBD1_Prot }
                                                     )
                                                     .Select(g =>
                                                new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.QuadPointNumber, Field = g.Key.FieldValue.ToString() }
                                                );
            return subtable.GroupBy(s => new {ID = s.ID}).Where(g2 => g2.Count() > 1)
                                .Select(g2 => new ResultOfUniquenessCheck {FieldName = "OBD1_Prot", NumRows = g2.Count(), ID = g2.Key.ID,
                                                                            LocationInfo= subtable.Where(k => k.ID == g2.Key.ID).ToList()}
                                       ).ToList();
            
        }
        #endregion

   }
}
