/*
 * Represents one vehicle brand as a two-character number and a display name. Identity, equality
 * and hashing go by the number alone, while ordering goes by the name. Each instance asks the
 * provider singleton at construction time for its new and changed flags, and FromID also goes
 * through that singleton. A separate static lookup maps brand numbers to fixed names without the
 * provider.
 */
using System;
using MelbeBex.Common.External.VehicleSelection.Interfaces;
using MelbeBex.Common.External.Text;

namespace MelbeBex.Common.External.VehicleSelection
{
    [Serializable]
    public class VehicleBrand : CarSelectionPart, IVehicleBrand
    {
        /// <summary>
        /// Delegates to the provider singleton's lookup, so the result for an unknown ID depends on
        /// the provider.
        /// </summary>
        public static VehicleBrand FromID(string ID)
        {
            return VehicleSelectionProvider.Instance.GetBrandFromID(ID);
        }

        /// <summary>
        /// Brand numbers are two characters wide, the same width that GetBrandName pads
        /// one-character numbers to.
        /// </summary>
        public static int MaxIDLength { get { return 2; } }

        public VehicleBrand(string _MaerkeNr, string _Maerke)
        {
            this.MaerkeNr = _MaerkeNr;
            this.Maerke = _Maerke;

            // For this number the passed-in name is replaced by a fixed spelling, whatever the
            // caller supplied.
            if (this.MaerkeNr == "04") // Citroën
            {
                this.Maerke = "Citroën";
            }

            // The flags are computed only after both properties are assigned, because the provider
            // receives this instance mid-construction and can only see what is already set.
            this.IsNew = VehicleSelectionProvider.Instance.IsNew(this);
            this.HasChanged = VehicleSelectionProvider.Instance.HasChanged(this);
        }

        public string MaerkeNr { get; private set; }
        public string Maerke { get; private set; }
        public bool IsVAG
        {
            get
            {
                // Matching is on the exact string, so an unpadded number such as "2" returns
                // false; unlike GetBrandName, this property does not add a leading zero.
                switch (MaerkeNr)
                {
                    case "02": // Audi
                    case "15": // Seat
                    case "17": // VW
                    case "22": // Skoda
                        return true;
                    default:
                        return false;
                }
            }
        }

        public override string ToString()
        {
            return this.Maerke;
        }

        public override string GetID()
        {
            return MaerkeNr;
        }

        public override string ID
        {
            get { return MaerkeNr; }
        }

        /// <summary>
        /// Returns the same display name as ToString.
        /// </summary>
        public override string ToShortString()
        {
            return this.Maerke;
        }

        /// <summary>
        /// The INSERT has no column list, so the target table needs exactly two columns in the
        /// order number, name; both values are quote-doubled by EscapeSql, while tableName is
        /// inserted as given.
        /// </summary>
        public override string GetSQLInsertCommand(string tableName)
        {
            return "INSERT INTO " + tableName + " VALUES ('" + EscapeSql(this.MaerkeNr) + "','" + EscapeSql(this.Maerke) + "')";
        }

        /// <summary>
        /// Orders by display name using the culture-sensitive string comparison; obj is cast with
        /// as, so it has to be a VehicleBrand, and Maerke has to be non-null.
        /// </summary>
        public override int CompareTo(object obj)
        {
            VehicleBrand vb = obj as VehicleBrand;
            return Maerke.CompareTo(vb.Maerke);
        }

        /// <summary>
        /// The name is ignored, so any two brands with the same number are equal; the == check is a
        /// reference comparison used only as a shortcut.
        /// </summary>
        public override bool Equals(object obj)
        {
            VehicleBrand vb = obj as VehicleBrand;
            if (vb == null) return false;
            if (vb == this) return true;
            return vb.ID == this.ID;
        }

        /// <summary>
        /// Keeps the base hash, which is taken from ID, so it stays consistent with Equals
        /// comparing IDs.
        /// </summary>
        public override int GetHashCode()
        {
            return base.GetHashCode();
        }

        /// <summary>
        /// Returns the name of the brand corresponding to the brand number.
        /// </summary>
        public static string GetBrandName(string MaerkeNr)
        {
            // A one-character number gets a leading zero before matching, so "7" becomes "07";
            // null throws on Length, and empty or three-character input is left unpadded and falls
            // to the default.
            if (MaerkeNr.Length == 1)
            {
                MaerkeNr = "0" + MaerkeNr;
            }

            // Covers the numbers "01" to "77"; any other string returns the fixed text "Unknown
            // brand" rather than null.
            switch (MaerkeNr)
            {
                case "01": return "Alfa Romeo";
                case "02": return "Audi";
                case "03": return "BMW";
                case "04": return "Citroën";
                case "05": return "Fiat";
                case "06": return "Ford";
                case "07": return "Lancia";
                case "08": return "Mazda";
                case "09": return "Mercedes";
                case "10": return "Nissan";
                case "11": return "Opel/Vauxhall";
                case "12": return "Peugeot";
                case "13": return "Renault";
                case "14": return "Saab";
                case "15": return "Seat";
                case "16": return "Toyota";
                case "17": return "Volkswagen";
                case "18": return "Volvo";
                case "19": return "Mitsubishi";
                case "20": return "Isuzu";
                case "21": return "Subaru";
                case "22": return "Škoda";
                case "23": return "Honda";
                case "24": return "Hyundai";
                case "25": return "Suzuki";
                case "26": return "Daewoo";
                case "27": return "FSO";
                case "28": return "KIA";
                case "29": return "Chevrolet";
                case "30": return "Daihatsu";
                case "31": return "Chrysler";
                case "32": return "Rover";
                case "33": return "Mini";
                case "34": return "Land Rover";
                case "35": return "MG";
                case "36": return "Ferrari";
                case "37": return "Jaguar";
                case "38": return "Lamborghini";
                case "39": return "Maserati";
                case "40": return "Lexus";
                case "41": return "Lotus";
                case "42": return "Smart";
                case "43": return "Porsche";
                case "44": return "Jeep";
                case "45": return "Cadillac";
                case "46": return "Dacia";
                case "47": return "SsangYong";
                case "48": return "Rolls-Royce";
                case "49": return "Mercedes Truck";
                case "50": return "Volvo Trucks";
                case "51": return "Renault Trucks";
                case "52": return "MAN";
                case "53": return "Scania";
                case "54": return "DAF";
                case "55": return "Iveco Trucks";
                case "56": return "Trailers";
                case "57": return "Tata";
                case "58": return "Samsung";
                case "59": return "Dodge";
                case "60": return "Iveco";
                case "61": return "Volvo Bus Chassis";
                case "62": return "EvoBus Chassis";
                case "63": return "MAN Bus Chassis";
                case "64": return "GWM";
                case "65": return "Neoplan";
                case "66": return "Mahindra/Renault";
                case "67": return "JMC";
                case "68": return "Allison";
                case "69": return "Scania Bus Chassis";
                case "70": return "Bentley";
                case "71": return "Foton";
                case "72": return "Jinbei";
                case "73": return "Shuanghuan";
                case "74": return "Yuchai";
                case "75": return "Generic Bus Systems";
                case "76": return "Linde Forklifters";
                case "77": return "Abarth";
                default: return "Unknown brand";
            }
        }
    }
}
