/*
 * Finds IDs in the customMmod rows that are linked to more than one distinct value of a given
 * column. Each method runs the same two-step LINQ query. It first counts the rows for each pair of
 * ID and value, then keeps only the IDs that have more than one such pair. Each reported ID
 * carries the column label, the number of distinct values and the row count for each value. The
 * first three methods key on xNr and the last four on xxNr, and an empty list means every ID maps
 * to a single value.
 */
namespace MelbeBex.Common.External.VehicleSelection {
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlServerCe;
    using System.Linq;

    public partial class VehicleSelectionProvider : IDisposable {

        /// <summary>
        ///     Valideringsfunktioner för unikhet.
        /// </summary>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueVolym() {

            // Builds one Locations entry per distinct pair of xNr and Volym, where Num is how many
            // rows share that pair. The value is turned into a string so that every check fills
            // the same Locations shape.
            var subtable = customMmod
                .GroupBy(m => new { ID = m.xNr, Field = m.Volym })
                .Select(g => new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.ID, Field = g.Key.Field.ToString() });

            // Groups those pairs by ID alone, so an ID appears once per distinct value. Count() >
            // 1 therefore means the ID has conflicting values, and NumRows holds the number of
            // distinct values, not of rows. Example: rows for ID 7 with Volym 1600, 1600 and 2000
            // give entries (1600, Num 2) and (2000, Num 1), so ID 7 is reported with NumRows 2.
            var query1 = subtable.GroupBy(s => new { s.ID })
                .Where(g2 => g2.Count() > 1)
                .Select(g2 => new ResultOfUniquenessCheck {
                    FieldName = "Volym", 
                    NumRows = g2.Count(), ID = g2.Key.ID, 
                    LocationInfo = subtable.Where(k => k.ID == g2.Key.ID).ToList() 
                });
            // Both queries are deferred and run only here. LocationInfo filters subtable again to
            // list every value seen for the reported ID along with its row count.
            return query1.ToList();
        }


        /// <summary>
        /// Same two-step check, applied to x_descr_ID and keyed on xNr.
        /// </summary>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueXDescriptionID() {

            var subtable = customMmod
                .GroupBy(m => new { ID = m.xNr, Field = m.x_descr_ID })
                .Select(g => new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.ID, Field = g.Key.Field.ToString() });

            var query1 = subtable.GroupBy(s => new { s.ID })
                .Where(g2 => g2.Count() > 1)
                .Select(g2 => new ResultOfUniquenessCheck {
                    FieldName = "x_descr_ID", 
                    NumRows = g2.Count(), ID = g2.Key.ID, 
                    LocationInfo = subtable.Where(k => k.ID == g2.Key.ID).ToList() 
                });
            return query1.ToList();
        }


        /// <summary>
        /// Same check for column x, keyed on xNr, and reported under the label "x".
        /// </summary>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueXDescription() {

            var subtable = customMmod
                .GroupBy(m => new { ID = m.xNr, Field = m.x })
                .Select(g => new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.ID, Field = g.Key.Field.ToString() });

            var query1 = subtable.GroupBy(s => new { s.ID })
                .Where(g2 => g2.Count() > 1)
                .Select(g2 => new ResultOfUniquenessCheck {
                    FieldName = "x", 
                    NumRows = g2.Count(), ID = g2.Key.ID, 
                    LocationInfo = subtable.Where(k => k.ID == g2.Key.ID).ToList() 
                });
            return query1.ToList();
        }


        /// <summary>
        /// From here on the checks key on xxNr instead of xNr. This one reports xxNr values that
        /// occur with more than one Pkt_xx.
        /// </summary>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniquePKTXX() {

            var subtable = customMmod
                .GroupBy(m => new { ID = m.xxNr, Field = m.Pkt_xx })
                .Select(g => new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.ID, Field = g.Key.Field.ToString() });

            var query1 = subtable.GroupBy(s => new { s.ID })
                .Where(g2 => g2.Count() > 1)
                .Select(g2 => new ResultOfUniquenessCheck {
                    FieldName = "Pkt_xx", 
                    NumRows = g2.Count(), ID = g2.Key.ID, 
                    LocationInfo = subtable.Where(k => k.ID == g2.Key.ID).ToList() 
                });
            return query1.ToList();
        }


        /// <summary>
        /// Same check for Pkt_xxd per xxNr. An ID whose rows all share one Pkt_xxd yields a single
        /// pair and is left out of the result.
        /// </summary>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniquePKTXXD() {

            var subtable = customMmod
                .GroupBy(m => new { ID = m.xxNr, Field = m.Pkt_xxd })
                .Select(g => new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.ID, Field = g.Key.Field.ToString() });

            var query1 = subtable.GroupBy(s => new { s.ID })
                .Where(g2 => g2.Count() > 1)
                .Select(g2 => new ResultOfUniquenessCheck {
                    FieldName = "Pkt_xxd", 
                    NumRows = g2.Count(), ID = g2.Key.ID, 
                    LocationInfo = subtable.Where(k => k.ID == g2.Key.ID).ToList() 
                });
            return query1.ToList();
        }


        /// <summary>
        /// Same check for xx_descr_ID per xxNr.
        /// </summary>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueXXDescriptionID() {

            var subtable = customMmod
                .GroupBy(m => new { ID = m.xxNr, Field = m.xx_descr_ID })
                .Select(g => new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.ID, Field = g.Key.Field.ToString() });

            var query1 = subtable.GroupBy(s => new { s.ID })
                .Where(g2 => g2.Count() > 1)
                .Select(g2 => new ResultOfUniquenessCheck {
                    FieldName = "xx_descr_ID", 
                    NumRows = g2.Count(), ID = g2.Key.ID, 
                    LocationInfo = subtable.Where(k => k.ID == g2.Key.ID).ToList() 
                });
            return query1.ToList();
        }


        /// <summary>
        /// Same check for column xx per xxNr, reported under the label "xx".
        /// </summary>
        public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueXXDescription() {

            var subtable = customMmod
                .GroupBy(m => new { ID = m.xxNr, Field = m.xx })
                .Select(g => new ResultOfUniquenessCheck.Locations { Num = g.Count(), ID = g.Key.ID, Field = g.Key.Field.ToString() });

            var query1 = subtable.GroupBy(s => new { s.ID })
                .Where(g2 => g2.Count() > 1)
                .Select(g2 => new ResultOfUniquenessCheck {
                    FieldName = "xx", 
                    NumRows = g2.Count(), ID = g2.Key.ID, 
                    LocationInfo = subtable.Where(k => k.ID == g2.Key.ID).ToList() 
                });
            return query1.ToList();
        }


    }


}
