/*
 * Represents one vehicle model by its brand number, model number, display name and sort key.
 * Identity, equality and hashing use the model number alone, while ordering uses the sort key and
 * then the name. At construction it asks the provider singleton for its new and changed flags.
 */
using System;
using MelbeBex.Common.External.VehicleSelection.Interfaces;

namespace MelbeBex.Common.External.VehicleSelection
{
    [Serializable]
    public class VehicleModel : CarSelectionPart, IVehicleModel
    {
        public static VehicleModel FromID(string ID)
        {
            return VehicleSelectionProvider.Instance.GetModelFromID(ID);
        }
        /// <summary>
        /// Model numbers have a maximum length of four characters.
        /// </summary>
        public static int MaxIDLength { get { return 4; } }

        public VehicleModel(string _MaerkeNr, string _ModellNr, string _Modell, int _Modell_Sort)
        {
            this.MaerkeNr = _MaerkeNr;
            this.ModellNr = _ModellNr;
            this.Modell = _Modell;
            this.Modell_Sort = _Modell_Sort;

            this.IsNew = VehicleSelectionProvider.Instance.IsNew(this);
            this.HasChanged = VehicleSelectionProvider.Instance.HasChanged(this);
        }

        /// <summary>
        /// Leaves the sort key at 0, so such models sort among themselves by name alone.
        /// </summary>
        public VehicleModel(string _MaerkeNr, string _ModellNr, string _Modell)
            : this(_MaerkeNr, _ModellNr, _Modell, 0)
        {
        }

        public string MaerkeNr { get; private set; }
        public string ModellNr { get; private set; }
        public string Modell { get; private set; }
        public int Modell_Sort { get; set; }

        public override string ToString()
        {
            return this.Modell;
        }

        public override string GetID()
        {
            return this.ModellNr;
        }

        public override string ID
        {
            get { return ModellNr; }
        }

        public override string ToShortString()
        {
            return this.Modell;
        }

        public override string GetSQLInsertCommand(string tableName)
        {
            // The sort key goes in unquoted as an integer after three quoted, quote-doubled
            // strings, so the table's columns have to follow that order.
            return "INSERT INTO " + tableName + " VALUES " +
                "('" + EscapeSql(this.MaerkeNr) + "','" + EscapeSql(this.ModellNr) + "','" + EscapeSql(this.Modell) + "'," + this.Modell_Sort + ")";
        }

        /// <summary>
        /// The sort key comes first, so keys 2 and 5 give a negative result whatever the names are;
        /// only equal keys fall back to comparing Modell.
        /// </summary>
        public override int CompareTo(object obj)
        {
            VehicleModel vm = obj as VehicleModel;
            int int_compare = this.Modell_Sort.CompareTo(vm.Modell_Sort);
            if (int_compare == 0) return this.Modell.CompareTo(vm.Modell);
            return int_compare;
        }

        /// <summary>
        /// MaerkeNr is not compared, so models with the same number under different brands count as
        /// equal.
        /// </summary>
        public override bool Equals(object obj)
        {
            VehicleModel vm = obj as VehicleModel;
            if (vm == null) return false;
            if (vm == this) return true;
            return vm.ID == this.ID;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
