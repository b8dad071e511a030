using System;
using MelbeBex.Common.External.VehicleSelection.Interfaces;

namespace MelbeBex.Common.External.VehicleSelection
{
    [Serializable]
    public class VehicleYear : CarSelectionPart, IVehicleYear
    {
        public static VehicleYear FromID(string ID)
        {
            return VehicleSelectionProvider.Instance.GetYearFromID(ID);
        }
        public static int MaxIDLength { get { return 6; } }

        /// <summary>
        /// For now only used when importing VAG data, which means that year is "alwys" null.
        /// When importing it actually means that year is "uncertain" and so all we need
        /// is a ModellNr and a AarNr, which is worth both of. If the file changed
        /// and the fields were moved for example it could break but as far as this goes the
        /// subsequent fields are set to the actual year and the year descriptor ID.
        /// </summary>
        public VehicleYear(bool RAW, string _ModellNr, string _AarNr, string _Aar, int _AarNr_descr_ID)
        {
            this.ModellNr = _ModellNr;
            this.AarNr = _AarNr;
            this.Aar = _Aar;
            int year = 0;
            // "00" is given a value that starts with "T", which the parse below rejects, so it
            // does not turn into 1970.
            if (Aar == "00") Aar = "T80856";
            // Every number that parses is added to 1970, e.g. "05" becomes "1975".
            if (int.TryParse(Aar, out year)) Aar = (1970 + year).ToString();
            this.AarNr_descr_ID = _AarNr_descr_ID;
        }

        public VehicleYear(string _ModellNr, string _AarNr, string _Aar, int _AarNr_descr_ID)
        {
            this.ModellNr = _ModellNr;
            this.AarNr = _AarNr;
            this.Aar = _Aar;
            int year = 0;
            // Here only values below 1970 are shifted: "05" becomes "1975", while "1998" stays as
            // it is.
            if (int.TryParse(Aar, out year) && year < 1970) Aar = (1970 + year).ToString();

            this.AarNr_descr_ID = _AarNr_descr_ID;

            // A value starting with "T" names a text by the rest of the value. Aar itself becomes
            // the bracketed text, so ToShortString and the insert use it too.
            if (Aar.StartsWith("T")) Aar = "[" + MelbeBex.Common.External.Text.TextProvider.GetInstance().GetText(Aar.TrimStart('T')) + "]";
            this.Text = Aar;
            // A zero descriptor ID adds nothing to the text.
            if (AarNr_descr_ID != 0)
                this.Text += " (" + MelbeBex.Common.External.Text.TextProvider.GetInstance().GetText(AarNr_descr_ID) + ")";

            this.IsNew = VehicleSelectionProvider.Instance.IsNew(this);
            this.HasChanged = VehicleSelectionProvider.Instance.HasChanged(this);
        }

        public string ModellNr { get; private set; }
        public string AarNr { get; private set; }
        public string Aar { get; private set; }
        public int AarNr_descr_ID { get; private set; }
        public string Text { get; private set; }

        public override string ToString()
        {
            return this.Text;
        }

        public override string GetID()
        {
            return AarNr;
        }

        public override string ID
        {
            get { return AarNr; }
        }

        public override string ToShortString()
        {
            return this.Aar;
        }

        public override string GetSQLInsertCommand(string tableName)
        {
            return "INSERT INTO " + tableName + " VALUES " +
                "('" + EscapeSql(this.ModellNr) + "','" + EscapeSql(this.AarNr) + "','" + EscapeSql(this.Aar) + "'," + this.AarNr_descr_ID + ")";
        }

        public override int CompareTo(object obj)
        {
            VehicleYear vy = obj as VehicleYear;
            // The arguments are reversed, so years sort newest first. The comparison is on
            // strings.
            return vy.Aar.CompareTo(this.Aar);
        }

        public override bool Equals(object obj)
        {
            VehicleYear vy = obj as VehicleYear;
            if (vy == null) return false;
            if (vy == this) return true;
            return vy.ID == this.ID;
        }

        public override int GetHashCode()
        {
            return base.GetHashCode();
        }
    }
}
