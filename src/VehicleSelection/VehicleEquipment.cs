/*
 * Holds one equipment row of a vehicle selection, built either raw from stored columns or with a
 * display text resolved through TextProvider and change flags looked up through
 * VehicleSelectionProvider. The 11-argument constructor hands off to the 12-argument one, which
 * fills the columns, derives Text, and only then asks the provider about IsNew and HasChanged, so
 * those calls see a fully populated object. Identity is the EquipmentNumber, used by ID, GetID and
 * Equals, while sorting goes by EquipmentName. The two SQL methods turn the object back into
 * INSERT text with single quotes escaped.
 */
using System;
using System.Linq;
using MelbeBex.Common.External.Text;

namespace MelbeBex.Common.External.VehicleSelection
{
    /// <summary>
    /// Class for storing data regarding the equipment part of a cars selection.
    /// </summary>
    [Serializable]
    public class VehicleEquipment : CarSelectionPart
    {
        /// <summary>
        /// Used in order to retrieve a VehicleEquipment object when we know the ID.
        /// </summary>
        /// <param name="ID">ID of the equipment.</param>
        /// <returns></returns>
        public static VehicleEquipment FromID(string ID)
        {
            return VehicleSelectionProvider.Instance.GetEquipmentFromID(ID);
        }

        public static int MaxIDLength { get { return 16; } }

        [System.ComponentModel.Category("From DB")]
        public string GroupNumber { get; protected set; }

        [System.ComponentModel.Category("From DB")]
        public string EquipmentNumber { get; protected set; }

        [System.ComponentModel.Category("From DB")]
        public string EquipmentName { get; protected set; }

        [System.ComponentModel.Category("From DB")]
        public int xxxx_descr_ID { get; protected set; }

        [System.ComponentModel.Category("From DB")]
        public string Par_Prot { get; protected set; }


        [System.ComponentModel.Category("From DB")]
        public string Blink_Prot { get; protected set; }


        [System.ComponentModel.Category("From DB")]
        public string OBD1_Prot { get; protected set; }

        [System.ComponentModel.Category("From DB")]
        public string System_Id { get; protected set; }

        [System.ComponentModel.Category("From DB")]
        public string System_Id_2 { get; protected set; }

        [System.ComponentModel.Category("From DB")]
        public string OBD2_Prot { get; protected set; }

        [System.ComponentModel.Category("From DB")]
        public string ECU_Par { get; protected set; }

        [System.ComponentModel.Category("From DB")]
        public string ECU_Blink { get; protected set; }

        [System.ComponentModel.Category("From DB")]
        public string ECU_OBD { get; protected set; }

        [System.ComponentModel.Category("From DB")]
        public string NON_EU { get; protected set; }

        public string Text { get; protected set; }
        
        /// <summary>
        /// Copies every column as given and does nothing else, so Text stays null and IsNew and
        /// HasChanged keep their defaults; the other two public constructors never assign System_Id
        /// or System_Id_2, and here both stay null when omitted.
        /// </summary>
        public VehicleEquipment(bool RAW, string GroupNumber, string EquipmentNumber, string EquipmentName, int xxxx_descr_ID, string Par_Prot, string Blink_Prot, string OBD1_Prot, string OBD2_Prot, string ECU_Par, string ECU_Blink, string ECU_OBD, string NON_EU, string system_Id = null, string system_Id_2 = null)
        {
            this.GroupNumber = GroupNumber;
            this.EquipmentNumber = EquipmentNumber;
            this.EquipmentName = EquipmentName;
            this.xxxx_descr_ID = xxxx_descr_ID;
            this.Par_Prot = Par_Prot;
            this.Blink_Prot = Blink_Prot;
            this.OBD1_Prot = OBD1_Prot;
            this.OBD2_Prot = OBD2_Prot;
            this.ECU_Par = ECU_Par;
            this.ECU_Blink = ECU_Blink;
            this.ECU_OBD = ECU_OBD;
            this.NON_EU = NON_EU;
            this.System_Id = system_Id;
            this.System_Id_2 = system_Id_2;
        }

        /// <summary>
        /// Passes string.Empty as NON_EU, so equipment built this way holds an empty NON_EU value
        /// rather than null.
        /// </summary>
        public VehicleEquipment(string GroupNumber, string EquipmentNumber, string EquipmentName, int xxxx_descr_ID, string Par_Prot, string Blink_Prot, string OBD1_Prot, string OBD2_Prot, string ECU_Par, string ECU_Blink, string ECU_OBD)
            : this(GroupNumber, EquipmentNumber, EquipmentName, xxxx_descr_ID, Par_Prot, Blink_Prot, OBD1_Prot, OBD2_Prot, ECU_Par, ECU_Blink, ECU_OBD, string.Empty)
        {
        }

        public VehicleEquipment(string GroupNumber, string EquipmentNumber, string EquipmentName, int xxxx_descr_ID, string Par_Prot, string Blink_Prot, string OBD1_Prot, string OBD2_Prot, string ECU_Par, string ECU_Blink, string ECU_OBD, string NON_EU)
        {
            this.GroupNumber = GroupNumber;
            this.EquipmentNumber = EquipmentNumber;
            this.EquipmentName = EquipmentName;
            this.xxxx_descr_ID = xxxx_descr_ID;
            this.Par_Prot = Par_Prot;
            this.Blink_Prot = Blink_Prot;
            this.OBD1_Prot = OBD1_Prot;
            this.OBD2_Prot = OBD2_Prot;
            this.ECU_Par = ECU_Par;
            this.ECU_Blink = ECU_Blink;
            this.ECU_OBD = ECU_OBD;
            this.NON_EU = NON_EU;

            // A zero description ID means no translation is looked up and the stored name is shown
            // unchanged.
            if (xxxx_descr_ID == 0)
            {
                Text = EquipmentName;
            }
            else
            {
                // Will retrieve text from the language database by the use of the ID, instead of using the text row in the base table.
                TextProvider tp = TextProvider.Instance;

                // Chech if the text is the same in both ENG and the current language. If they are then we dont have to display both.
                string textENG = tp.GetTextENG(xxxx_descr_ID).Trim();
                // Both sides are trimmed and compared case-insensitively; for example a name "ABS
                // " against the English text "abs" matches, so only the current-language text is
                // shown instead of name plus translation.
                if (EquipmentName.Trim().Equals(textENG, StringComparison.OrdinalIgnoreCase))
                {
                    Text = tp.GetText(xxxx_descr_ID);
                    // Guards the Substring calls below, which would throw on an empty translation;
                    // an empty result simply stays empty.
                    if (Text.Length > 0)
                    {
                        // Only the first character is uppercased and the rest is kept as is, so a
                        // translation "abs sensor" becomes "Abs sensor".
                        Text = Text.Substring(0, 1).ToUpper() + Text.Substring(1);
                    }
                }
                else
                {
                    // When the stored name differs from the English text, both are shown: a name
                    // "ABS" with translation "Antiblockier" gives "ABS (Antiblockier)".
                    Text = EquipmentName + " (" + tp.GetText(xxxx_descr_ID) + ")";
                }
            }

            // These lookups pass this object to the provider, so they must stay after all fields
            // and Text are assigned.
            IsNew = VehicleSelectionProvider.Instance.IsNew(this);
            HasChanged = VehicleSelectionProvider.Instance.HasChanged(this);
        }

        /// <summary>
        /// Leaves every property at its default null or zero; subclasses can fill them through the
        /// protected setters.
        /// </summary>
        protected VehicleEquipment() 
        {
        }

        public override string ToString()
        {
            return Text;
        }

        public override string GetID()
        {
            return EquipmentNumber;
        }

        public override string ID
        {
            get
            {
                return EquipmentNumber;
            }
        }

        public override string ToShortString()
        {
            return EquipmentName;
        }

        /// <summary>
        /// Returns the SQL INSERT command used for adding this data to the users database.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetSQLInsertCommand(string tableName)
        {
            // Writes fourteen values in a fixed order that places System_Id and System_Id_2
            // between OBD1_Prot and OBD2_Prot, unlike the constructor parameter order; a null
            // field comes back from EscapeSql as null and string concatenation renders it as
            // nothing, giving ''. xxxx_descr_ID is inserted unquoted as a number.
            return "INSERT INTO " + tableName + " VALUES ('" + EscapeSql(GroupNumber) + "','" + EscapeSql(EquipmentNumber) + "','" + EscapeSql(EquipmentName) + "'," + xxxx_descr_ID + ",'" + EscapeSql(Par_Prot) + "','" + EscapeSql(Blink_Prot) + "','" + EscapeSql(OBD1_Prot) + "','" + EscapeSql(System_Id) + "','" + EscapeSql(System_Id_2) + "','" + EscapeSql(OBD2_Prot) + "','" + EscapeSql(ECU_Par) + "','" + EscapeSql(ECU_Blink) + "','" + EscapeSql(ECU_OBD) + "','" + EscapeSql(NON_EU) + "')";
        }

        /// <summary>
        /// Returns the SQL INSERT command with the displayed text in place of the equipment name.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string GetSQLInsertCommandSBP(string tableName)
        {
            // Writes eleven values: Text in place of EquipmentName, and no System_Id, System_Id_2
            // or NON_EU, so the target table needs that shorter column list for an INSERT without
            // named columns to match.
            return "INSERT INTO " + tableName + " VALUES ('" + EscapeSql(GroupNumber) + "','" + EscapeSql(EquipmentNumber) + "','" + EscapeSql(this.Text) + "'," + xxxx_descr_ID + ",'" + EscapeSql(Par_Prot) + "','" + EscapeSql(Blink_Prot) + "','" + EscapeSql(OBD1_Prot) + "','" + EscapeSql(OBD2_Prot) + "','" + EscapeSql(ECU_Par) + "','" + EscapeSql(ECU_Blink) + "','" + EscapeSql(ECU_OBD) + "')";
        }

        /// <summary>
        /// Doubles each single quote so a value such as O'Brien becomes O''Brien inside the quoted
        /// literal; no other character is changed.
        /// </summary>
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
            VehicleEquipment e = obj as VehicleEquipment;
            // Uses string.CompareTo, which compares by the current culture rather than by ordinal
            // character codes.
            return EquipmentName.CompareTo(e.EquipmentName);
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        public override bool Equals(object obj)
        {
            VehicleEquipment comparedWith = obj as VehicleEquipment;
            if (comparedWith == null) return false;
            if (comparedWith == this) return true;

            // Two instances are equal when their EquipmentNumber strings match ordinally, whatever
            // their other columns hold.
            return comparedWith.ID == this.ID;
        }
    }
}
