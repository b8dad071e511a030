using System;
using MelbeBex.Common.External.Text;

namespace MelbeBex.Common.External.VehicleSelection
{
    /// <summary>
    /// Class for storing data regarding the gearbox part of a cars selection. 
    /// </summary>
    [Serializable]
    public class VehicleGearbox : CarSelectionPart
    {
        /// <summary>
        /// Used in order to retrieve a VehicleGearbox object when we know the ID.
        /// </summary>
        /// <param name="ID">ID of the gearbox.</param>
        /// <returns></returns>
        public static VehicleGearbox FromID(string ID)
        {
            return VehicleSelectionProvider.Instance.GetGearboxFromID(ID);
        }

        public static int MaxIDLength { get { return 14; } }

        public string SubsystemNumber { get; private set; }
        public string GearboxNumber { get; private set; }
        public string GearboxName { get; private set; }
        public int xxx_descr_ID { get; private set; }
        public string Text { get; private set; }

        /// <summary>
        /// Copies the values only; Text, IsNew and HasChanged stay unset.
        /// </summary>
        public VehicleGearbox(bool RAW, string _subsystemNumber, string _gearboxNumber, string _gearboxName, int _xxx_descr_id)
        {
            SubsystemNumber = _subsystemNumber;
            GearboxNumber = _gearboxNumber;
            GearboxName = _gearboxName;
            xxx_descr_ID = _xxx_descr_id;
        }

        public VehicleGearbox(string _subsystemNumber, string _gearboxNumber, string _gearboxName, int _xxx_descr_id)
        {
            SubsystemNumber = _subsystemNumber;
            GearboxNumber = _gearboxNumber;
            GearboxName = _gearboxName;
            xxx_descr_ID = _xxx_descr_id;

            if (xxx_descr_ID == 0)
            {
                Text = GearboxName;
            }
            else
            {
                // Unlike engines and equipments, a nonzero id shows only the translated text and
                // never the name.
                Text = TextProvider.Instance.GetText(xxx_descr_ID);
            }

            IsNew = VehicleSelectionProvider.Instance.IsNew(this);
            HasChanged = VehicleSelectionProvider.Instance.HasChanged(this);

            // Trimmed after the IsNew and HasChanged checks, so those see the untrimmed text. A
            // null GearboxName with id 0 throws here.
            Text = Text.Trim();
        }

        public override string ToString()
        {
            return Text;
        }

        public override string GetID()
        {
            return GearboxNumber;
        }

        public override string ID
        {
            get
            {
                return GearboxNumber;
            }
        }

        public override string ToShortString()
        {
            return GearboxName;
        }

        /// <summary>
        /// Returns the SQL INSERT command used for adding this data to the users database.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetSQLInsertCommand(string tableName)
        {
            // Four values: subsystem, gearbox number, name and description id. Single quotes are
            // doubled.
            return "INSERT INTO " + tableName + " VALUES ('" + EscapeSql(SubsystemNumber) + "','" + EscapeSql(GearboxNumber) + "','" + EscapeSql(GearboxName) + "'," + xxx_descr_ID + ")";
        }

        /// <summary>
        /// Returns the SQL INSERT command with the displayed text in place of the gearbox name.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string GetSQLInsertCommandSBP(string tableName)
        {
            return "INSERT INTO " + tableName + " VALUES ('" + EscapeSql(SubsystemNumber) + "','" + EscapeSql(GearboxNumber) + "','" + EscapeSql(this.Text) + "'," + xxx_descr_ID + ")";
        }

        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Function used for sorting. 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override int CompareTo(object obj)
        {
            VehicleGearbox gb = obj as VehicleGearbox;
            // Ordered by the raw name, not by the displayed Text. An obj that isn't a
            // VehicleGearbox throws.
            return GearboxName.CompareTo(gb.GearboxName);
        }

        public override bool Equals(object obj)
        {
            VehicleGearbox comparedWith = obj as VehicleGearbox;
            if (comparedWith == null) return false;
            if (comparedWith == this) return true;

            // Equal by GearboxNumber alone.
            return comparedWith.ID == this.ID;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
