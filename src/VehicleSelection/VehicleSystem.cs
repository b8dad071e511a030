using System;
using System.Linq;
using MelbeBex.Common.External.Text;

namespace MelbeBex.Common.External.VehicleSelection
{
    /// <summary>
    /// Class for storing data regarding the system part of a cars selection.
    /// </summary>
    [Serializable]
    public class VehicleSystem : CarSelectionPart
    {
        /// <summary>
        /// Used in order to retrieve a VehicleSystem object when we know the ID.
        /// </summary>
        /// <param name="ID">ID of the system.</param>
        /// <returns></returns>
        public static VehicleSystem FromID(string ID)
        {
            // The lookup goes through the shared provider instance.
            return VehicleSelectionProvider.Instance.GetSystemFromID(ID);
        }

        public static int MaxIDLength { get { return 12; } }

        public string SystemNumber {get; private set;}
        public string SubsystemNumber {get; private set;}
        public string SubsystemName {get; private set;}
        public int xx_descr_ID { get; private set; }
        public string SubsystemPointsCode {get; private set;}
        public string SubsystemPointsDetail {get; private set;}
        public string Text { get; private set; }

        /// <summary>
        /// This overload only copies the fields. Text, IsNew and HasChanged stay unset, and no text
        /// or provider lookup runs.
        /// </summary>
        public VehicleSystem (bool RAW, string _SystemNumber, string _SubsystemNumber, string _SubsystemName, int _XX_DESCR_ID, string _SubsystemPointsCode, string _SubsystemPointsDetail)
        {
            SystemNumber = _SystemNumber;
            SubsystemNumber = _SubsystemNumber;
            SubsystemName = _SubsystemName;
            xx_descr_ID = _XX_DESCR_ID;
            SubsystemPointsCode = _SubsystemPointsCode;
            SubsystemPointsDetail = _SubsystemPointsDetail;
        }
        
        public VehicleSystem(string _SystemNumber, string _SubsystemNumber, string _SubsystemName, int _XX_DESCR_ID, string _SubsystemPointsCode, string _SubsystemPointsDetail)
        {
            SystemNumber = _SystemNumber;
            SubsystemNumber = _SubsystemNumber;
            SubsystemName = _SubsystemName;
            xx_descr_ID = _XX_DESCR_ID;
            SubsystemPointsCode = _SubsystemPointsCode;
            SubsystemPointsDetail = _SubsystemPointsDetail;

            // A zero xx_descr_ID means there is no translated text, so the subsystem name is shown
            // as it is.
            if (xx_descr_ID == 0)
            {
                Text = SubsystemName;
            }
            else
            {
                // Will retrieve text from the language database by the use of the ID, instead of using the text row in the base table.
                TextProvider tp = TextProvider.Instance;

                // Chech if the text is the same in both ENG and the current language. If they are then we dont have to display both.
                string textENG = tp.GetTextENG(xx_descr_ID).Trim();
                // For example, the name "Pump " and the English text "pump" match after trimming
                // and ignoring case, so only the translated text is shown.
                if (SubsystemName.Trim().Equals(textENG, StringComparison.OrdinalIgnoreCase))
                {
                    Text = tp.GetText(xx_descr_ID);

                    // This guards the Substring calls against an empty text.
                    if (Text.Length > 0)
                    {
                        // Only the first letter is upper-cased. The rest of the translated text is
                        // kept as it is.
                        Text = Text.Substring(0, 1).ToUpper() + Text.Substring(1);
                    }
                    Text = Text.Trim();
                }
                else
                {
                    // When the name differs from the English text, both are shown, e.g. "Pump
                    // (Pumpe)".
                    Text = SubsystemName + " (" + tp.GetText(xx_descr_ID) + ")";
                }
            }

            // The provider is given this object only after all its fields and Text are set.
            IsNew = VehicleSelectionProvider.Instance.IsNew(this);
            HasChanged = VehicleSelectionProvider.Instance.HasChanged(this);

            // The name-plus-text branch is not trimmed on its own, so it is trimmed here.
            Text = Text.Trim();
        }

        public override string ToString()
        {
            return Text;
        }

        public override string GetID()
        {
            return SubsystemNumber;
        }

        public override string ID
        {
            get
            {
                return SubsystemNumber;
            }
        }

        public override string ToShortString()
        {
            return SubsystemName;
        }

        /// <summary>
        /// Returns the SQL INSERT command used for adding this data to the users database.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetSQLInsertCommand(string tableName)
        {
            // Column order is system, subsystem, name, descr ID, points code, points detail. The
            // int ID goes in unquoted.
            return "INSERT INTO " + tableName + " VALUES ('" + EscapeSql(SystemNumber) + "','" + EscapeSql(SubsystemNumber) + "','" + EscapeSql(SubsystemName) + "'," + xx_descr_ID + ",'" + EscapeSql(SubsystemPointsCode) + "','" + EscapeSql(SubsystemPointsDetail) + "')";
        }

        /// <summary>
        /// Returns the SQL INSERT command with the displayed text in place of the subsystem name.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string GetSQLInsertCommandSBP(string tableName)
        {
            // The columns are the same as in GetSQLInsertCommand, but the third one holds the
            // displayed Text.
            return "INSERT INTO " + tableName + " VALUES ('" + EscapeSql(SystemNumber) + "','" + EscapeSql(SubsystemNumber) + "','" + EscapeSql(this.Text) + "'," + xx_descr_ID + ",'" + EscapeSql(SubsystemPointsCode) + "','" + EscapeSql(SubsystemPointsDetail) + "')";
        }

        private static string EscapeSql(string value)
        {
            // Single quotes are doubled. A null stays null, and concatenation then puts nothing
            // between the quotes, giving ''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Function used for sorting. 
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public override int CompareTo(object obj)
        {
            VehicleSystem s = obj as VehicleSystem;
            // Sorting uses the subsystem name, while Equals uses the ID.
            return SubsystemName.CompareTo(s.SubsystemName);
        }

        public override bool Equals(object obj)
        {
            VehicleSystem comparedWith = obj as VehicleSystem;
            if (comparedWith == null) return false;
            if (comparedWith == this) return true;

            return comparedWith.ID == this.ID;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
