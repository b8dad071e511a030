/*
 * Represents the system-type level of a vehicle selection, identified by SystypNr and classified
 * by its Systyp code. The main constructor looks up its Text through VehicleSelectionProvider by
 * Systyp and asks the provider for the IsNew and HasChanged flags; the RAW constructor skips all
 * of these lookups. Sorting puts the scan system type ahead of all others, and equality and
 * hashing both go through the ID.
 */
using System;

namespace MelbeBex.Common.External.VehicleSelection
{
    [Serializable]
    public class VehicleSystemType : CarSelectionPart
    {
        public static VehicleSystemType FromID(string ID)
        {
            return VehicleSelectionProvider.Instance.GetSystemTypeFromID(ID);
        }

        /// <summary>
        /// VehicleSelection takes this many leading characters of a full path as the system type's
        /// ID.
        /// </summary>
        public static int MaxIDLength { get { return 8; } }

        /// <summary>
        /// For now only used when importing VAG data, which means that text is "alwys" null.
        /// VAG doesn't know what the text is, so it has to be retrieved elsewhere.
        /// </summary>
        public VehicleSystemType(bool RAW, string _AarNr, string _SystypNr, string _Systyp)
        {
            // Text, IsNew and HasChanged keep their defaults here until set elsewhere, for example
            // through OverrrideText.
            this.AarNr = _AarNr;
            this.SystypNr = _SystypNr;
            this.Systyp = _Systyp;
        }

        public VehicleSystemType(string _AarNr, string _SystypNr, string _Systyp)
        {
            this.AarNr = _AarNr;
            this.SystypNr = _SystypNr;
            this.Systyp = _Systyp;
            this.Text = VehicleSelectionProvider.GetInstance().GetSystemTypeDescription(this.Systyp);
            this.IsNew = VehicleSelectionProvider.Instance.IsNew(this);
            this.HasChanged = VehicleSelectionProvider.Instance.HasChanged(this);
        }

        public string AarNr { get; private set; }
        public string SystypNr { get; private set; }
        public string Systyp { get; private set; }
        public string Text { get; private set; }
        /// <summary>
        /// Systyp "14" marks the scan type, which CompareTo sorts first and ToStringForStatusList
        /// alone displays.
        /// </summary>
        public bool IsScanSystemType { get { return this.Systyp == "14"; } }

        public override string ToString()
        {
            return this.Text;
        }

        public bool IsEngineType
        {
            get
            {
                return
                    this.Systyp == "01" ||
                    this.Systyp == "02" ||
                    this.Systyp == "03" ||
                    this.Systyp == "04"
                    ;
            }
        }

        public bool IsGasoline
        {
            get { return this.Systyp == "01"; }
        }

        public bool IsDiesel
        {
            get { return this.Systyp == "04"; }
        }

        public override string GetID()
        {
            return this.ID;
        }

        public override string ID
        {
            get { return SystypNr; }
        }

        public override string ToShortString()
        {
            return this.Text;
        }

        /// <summary>
        /// Values are quoted with single quotes doubled by EscapeSql; the table name goes in
        /// unchanged. Text is not written.
        /// </summary>
        public override string GetSQLInsertCommand(string tableName)
        {
            return "INSERT INTO " + tableName + " VALUES " +
                "('" + EscapeSql(this.AarNr) + "','" + EscapeSql(this.SystypNr) + "','" + EscapeSql(this.Systyp) + "')";
        }

        public override int CompareTo(object obj)
        {
            VehicleSystemType vst = obj as VehicleSystemType;
            // A scan system type sorts before a non-scan one (-1 for this, 1 for the other);
            // otherwise SystypNr strings decide.
            if (this.IsScanSystemType && !vst.IsScanSystemType) return -1;
            else if (vst.IsScanSystemType && !this.IsScanSystemType) return 1;
            return this.SystypNr.CompareTo(vst.SystypNr);
        }

        /// <summary>
        /// Sometimes the information provided by the database can be improved with further information.
        /// For example, how about if the VAG database has its own datatables that supplement our database.
        /// </summary>
        /// <param name="newText"></param>
        public void OverrrideText(string newText)
        {
            this.Text = newText;
        }

        public override bool Equals(object obj)
        {
            VehicleSystemType vst = obj as VehicleSystemType;
            if (vst == null) return false;
            if (vst == this) return true;
            // Matching is by SystypNr alone, so AarNr and Text may differ between equal instances.
            return vst.ID == this.ID;
        }

        public override int GetHashCode()
        {
            // The base hash is computed from ID, so it stays consistent with Equals.
            return base.GetHashCode();
        }
    }
}
