/*
 * Holds one vehicle model row (brand number, model number, display text, sort value) and shows its
 * text through ToString.
 */
using MelbeBex.Common.External.VehicleSelection.Interfaces;
using System.Data.SqlServerCe;

namespace MelbeBex.Common.External.VehicleSelection.GLocate
{
    public class GLocateModel : IVehicleModel
    {
        public string MaerkeNr { get; private set; }
        public string ModellNr { get; private set; }
        public string Modell { get; private set; }
        public int Modell_Sort { get; set; }

        public override string ToString()
        {
            return Modell;
        }

        #region IModel
        /// <summary>
        /// ID returns ModellNr, so ID-based lookups match the model number, not the brand number.
        /// </summary>
        public string ID
        {
            get { return ModellNr;  }
        }
        #endregion

        public GLocateModel(string _MaerkeNr, string _ModellNr, string _Modell, int _Modell_Sort)
        {
            MaerkeNr = _MaerkeNr;
            ModellNr = _ModellNr;
            Modell = _Modell;
            Modell_Sort = _Modell_Sort;
        }

        /// <summary>
        /// Leaves the sort value at 0.
        /// </summary>
        public GLocateModel(string _MaerkeNr, string _ModellNr, string _Modell)
            : this( _MaerkeNr, _ModellNr, _Modell, 0) { }
    }
}
