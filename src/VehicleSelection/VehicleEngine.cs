using System;
using MelbeBex.Common.External.Text;

namespace MelbeBex.Common.External.VehicleSelection
{
    /// <summary>
    /// Class for storing data regarding the engine part of a cars selection.
    /// </summary>
    [Serializable]
    public class VehicleEngine : CarSelectionPart
    {
        /// <summary>
        /// Used in order to retrieve a VehicleEngine object when we know the ID.
        /// </summary>
        /// <param name="ID">ID of the engine.</param>
        /// <returns></returns>
        public static VehicleEngine FromID(string ID)
        {
            return VehicleSelectionProvider.Instance.GetEngineFromID(ID);
        }

        public static int MaxIDLength { get { return 10; } }

        public string SysTypNr { get; private set; }
        public string EngineNumber { get; private set; }
        public string EngineName { get; private set; }
        public int x_descr_ID { get; private set; }
        public string PointsCode { get; private set; }
        public string Volym { get; private set; }
        public string Text { get; private set; }

        /// <summary>
        /// Bool for checking whether this is the generic OBD engine.
        /// </summary>
        public bool IsGenericOBD { get; set; }

        /// <summary>
        /// Used in order to determine whether the engine's volume can be shown.
        /// </summary>
        public bool IsEngine { get; private set; }

        /// <summary>
        /// Copies the values only. Text, IsEngine, IsNew and HasChanged keep their defaults, and
        /// Volym is kept exactly as given.
        /// </summary>
        public VehicleEngine(bool RAW, string _SysTypNr, string _EngineNumber, string _EngineName, int _x_descr_ID, string _PointsCode, string _Volym)
        {
            SysTypNr = _SysTypNr;
            EngineNumber = _EngineNumber;
            EngineName = _EngineName;
            x_descr_ID = _x_descr_ID;
            PointsCode = _PointsCode;
            Volym = _Volym;
        }

        public VehicleEngine(string _SysTypNr, string _EngineNumber, string _EngineName, int _x_descr_ID, string _PointsCode, string _Volym)
        {
            SysTypNr = _SysTypNr;
            EngineNumber = _EngineNumber;
            EngineName = _EngineName;
            x_descr_ID = _x_descr_ID;
            PointsCode = _PointsCode;
            // A decimal comma becomes a point, e.g. "1,6" gives "1.6". A null volume throws here.
            Volym = _Volym.Replace(",", ".");

            // The values "X" and "X.0", in any case, are shown as no volume.
            if (Volym.Equals("X", StringComparison.OrdinalIgnoreCase) || Volym.Equals("X.0", StringComparison.OrdinalIgnoreCase)) Volym = "";

            if (x_descr_ID == 0)
            {
                Text = EngineName;
            }
            else
            {
                TextProvider tp = TextProvider.Instance;

                // Description id 73862 is treated as the generic OBD engine, and its text does not
                // come from the engine name.
                if (x_descr_ID == 73862)
                {
                    // There is a generic OBD engine, that we need to handle.
                    IsGenericOBD = true;
                    Text = "[Generic OBD]";

                    if (VehicleSelectionProvider.Brand == "Delphi" || VehicleSelectionProvider.Brand == "Thatcham Diagnostics") Text = "[" + tp.GetText(15310) + "]";
                }
                else
                {
                    IsGenericOBD = false;

                    string textENG = tp.GetTextENG(x_descr_ID).Trim();
                    // When the trimmed name equals the English text, ignoring case, only the
                    // translation is shown. Otherwise the name is followed by the translation in
                    // brackets.
                    if (EngineName.Trim().Equals(textENG, StringComparison.OrdinalIgnoreCase))
                    {
                        Text = tp.GetText(x_descr_ID);
                        
                        if (Text.Length > 0)
                        {
                            Text = Text.Substring(0, 1).ToUpper() + Text.Substring(1);
                        }
                    }
                    else
                    {
                        Text = EngineName + " (" + tp.GetText(x_descr_ID) + ")";
                    }
                }
            }

            // The last two characters of SysTypNr decide this: "01" to "04" count as an engine,
            // e.g. "12301" does. A SysTypNr shorter than two characters throws.
            string systyp = _SysTypNr.Substring(_SysTypNr.Length - 2);
            IsEngine = systyp == "01" || systyp == "02" || systyp == "03" || systyp == "04";
            // Uses the raw volume, so "X" still counts as present here. ToShortStringWithVolume
            // also checks the cleaned Volym.
            IsEngine &= _Volym.Length > 0;

            IsNew = VehicleSelectionProvider.Instance.IsNew(this);
            HasChanged = VehicleSelectionProvider.Instance.HasChanged(this);
            IsAllowed = true;

            // Trimmed last, so the generic OBD text and translated texts are trimmed too.
            Text = Text.Trim();
        }
        
        public override string ToString()
        {
            return Text;
        }

        public override string GetID()
        {
            return EngineNumber;
        }

        public override string ID
        {
            get
            {
                return EngineNumber;
            }
        }

        public override string ToShortString()
        {
            return EngineName;
        }

        /// <summary>
        /// Returns the engine name, followed by the engine's volume when it is known.
        /// </summary>
        /// <returns></returns>
        public string ToShortStringWithVolume()
        {
            if (IsEngine && Volym.Length > 0) return EngineName + " " + Volym + "L";
            return EngineName;
        }

        public override bool IsAllowed
        {
            get
            {
                return base.IsAllowed;
            }
            set
            {
                base.IsAllowed = value;
            }
        }

        /// <summary>
        /// Returns the SQL INSERT command used for adding this data to the users database.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public override string GetSQLInsertCommand(string tableName)
        {
            // Single quotes in text values are doubled. A null value ends up as '' because
            // concatenating null yields empty text. The column order must match the target table.
            return "INSERT INTO " + tableName + " VALUES ('" + EscapeSql(SysTypNr) + "','" + EscapeSql(EngineNumber) + "','" + EscapeSql(EngineName) + "'," + x_descr_ID + ",'" + EscapeSql(PointsCode) + "','" + EscapeSql(Volym) + "')";
        }
        
        /// <summary>
        /// Returns the SQL INSERT command with the displayed text in place of the engine name.
        /// </summary>
        /// <param name="tableName"></param>
        /// <returns></returns>
        public string GetSQLInsertCommandSBP(string tableName)
        {
            // Same column layout, with the displayed Text in the name column.
            return "INSERT INTO " + tableName + " VALUES ('" + EscapeSql(SysTypNr) + "','" + EscapeSql(EngineNumber) + "','" + EscapeSql(this.Text) + "'," + x_descr_ID + ",'" + EscapeSql(PointsCode) + "','" + EscapeSql(Volym) + "')";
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
            // Allowed engines come first, ordered by name. The generic OBD engine sorts after
            // non-generic engines, but an allowed generic engine still goes before disallowed
            // ones. An obj that isn't a VehicleEngine throws.
            VehicleEngine e = obj as VehicleEngine;

            // Move generic OBD engine into the end of the list.
            if (IsGenericOBD && !e.IsGenericOBD && e.IsAllowed) return 1;

            if (IsGenericOBD && !e.IsAllowed && IsAllowed) return -1;
            if (IsGenericOBD && !e.IsGenericOBD && !IsAllowed && !e.IsAllowed) return 1;

            if (e.IsGenericOBD && !IsGenericOBD && IsAllowed) return -1;
            if (e.IsGenericOBD && !IsGenericOBD && !IsAllowed) return e.IsAllowed ? 1 : -1;

            // Move allowed engines to the beginning of the list.
            if (IsAllowed && !e.IsAllowed) return -1;
            if (!IsAllowed && e.IsAllowed) return 1;

            // Names are compared using the current culture's rules.
            return EngineName.CompareTo(e.EngineName);

        }

        public override bool Equals(object obj)
        {
            VehicleEngine comparedWith = obj as VehicleEngine;
            if (comparedWith == null) return false;
            if (comparedWith == this) return true;

            // Equality is by EngineNumber alone. Two engines with the same number but different
            // other data are equal.
            return comparedWith.ID == this.ID;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
