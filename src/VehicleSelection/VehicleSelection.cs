/*
 * Models one vehicle choice as a chain of up to eight levels, brand, model, year, system type,
 * engine, system, gearbox and equipment, where each level is optional but deeper levels only make
 * sense when the shallower ones are set. A selection can be rebuilt from one path string through
 * VehicleSelectionProvider, trimmed with ClearAfterType when a level changes, and queried for its
 * deepest level with EndingType or GetLongestID. Several string builders render the chain with " -
 * " between parts, each honouring a different mix of the Include flags, the year range and the
 * uncertainty marker. Two selections count as the same vehicle only through their equipment ID.
 */
using System;
using System.Collections.Generic;
using MelbeBex.Common.External.Text;

namespace MelbeBex.Common.External.VehicleSelection
{
    /// <summary>
    /// Mostly dead class except a few functions. No reason for it to become more.
    /// </summary>
    [Serializable]
    public class VehicleSelection
    {
        /// <summary>
        /// An instance where you don't ask for everything yourself.
        /// You just give a fullpath and you'll get back a completed VehicleSelection object.
        /// </summary>
        /// <param name="fullPath"></param>
        public VehicleSelection(string fullPath)
            : this()
        {
            // A path of length 0 or 1 leaves every level null. Otherwise each level's ID is taken
            // as a prefix of the path, so a level is resolved only when the path is at least that
            // level's MaxIDLength long; for example a 7-character path fills year (6) but not
            // system type (8).
            if (fullPath.Length > 1)
            {
                // The flags were already set by the chained parameterless constructor, so only the
                // levels are filled here.
                VehicleSelectionProvider provider = VehicleSelectionProvider.GetInstance();
                this.VehicleBrand = provider.GetBrandFromID(fullPath.Substring(0, VehicleBrand.MaxIDLength));
                if (fullPath.Length >= VehicleModel.MaxIDLength) { this.VehicleModel = provider.GetModelFromID(fullPath.Substring(0, VehicleModel.MaxIDLength)); }
                if (fullPath.Length >= VehicleYear.MaxIDLength) { this.VehicleYear = provider.GetYearFromID(fullPath.Substring(0, VehicleYear.MaxIDLength)); }
                if (fullPath.Length >= VehicleSystemType.MaxIDLength) { this.VehicleSystemType = provider.GetSystemTypeFromID(fullPath.Substring(0, VehicleSystemType.MaxIDLength)); }
                if (fullPath.Length >= VehicleEngine.MaxIDLength) { this.VehicleEngine = provider.GetEngineFromID(fullPath.Substring(0, VehicleEngine.MaxIDLength)); }
                if (fullPath.Length >= VehicleSystem.MaxIDLength) { this.VehicleSystem = provider.GetSystemFromID(fullPath.Substring(0, VehicleSystem.MaxIDLength)); }
                if (fullPath.Length >= VehicleGearbox.MaxIDLength) { this.VehicleGearbox = provider.GetGearboxFromID(fullPath.Substring(0, VehicleGearbox.MaxIDLength)); }
                // Equipment is looked up with the whole path rather than a prefix.
                this.VehicleEquipment = provider.GetEquipmentFromID(fullPath);
            }
        }

        public VehicleSelection()
        {
            // Every Include flag starts true, so all string builders show every level they support
            // until a caller turns one off.
            this.IncludeEngineInToString = true;
            this.IncludeEngineVolumeInToStrings = true;
            this.IncludeSystemTypeInToStrings = true;
            this.IncludeBrandInToString = true;
            this.IncludeModelInToString = true;
            this.IsYearModelUncertain = false;
        }

        /// <summary>
        /// Dispatches on the runtime type of part, and for that level keeps the selections whose
        /// part Equals it, which for years and system types means the same ID. FindAll builds a new
        /// list, so the input list is left unchanged. A null part or a part of any other type gives
        /// an empty list.
        /// </summary>
        public static List<VehicleSelection> GetVehicleSelctionsLimitedBy(CarSelectionPart part, List<VehicleSelection> selections)
        {
            if (part is VehicleBrand)
            {
                return selections.FindAll(vs => vs.VehicleBrand.Equals(part));
            }
            else if (part is VehicleModel)
            {
                return selections.FindAll(vs => vs.VehicleModel.Equals(part));
            }
            else if (part is VehicleYear)
            {
                return selections.FindAll(vs => vs.VehicleYear.Equals(part));
            }
            else if (part is VehicleSystemType)
            {
                return selections.FindAll(vs => vs.VehicleSystemType.Equals(part));
            }
            else if (part is VehicleEngine)
            {
                return selections.FindAll(vs => vs.VehicleEngine.Equals(part));
            }
            else if (part is VehicleSystem)
            {
                return selections.FindAll(vs => vs.VehicleSystem.Equals(part));
            }
            else if (part is VehicleGearbox)
            {
                return selections.FindAll(vs => vs.VehicleGearbox.Equals(part));
            }
            else if (part is VehicleEquipment)
            {
                return selections.FindAll(vs => vs.VehicleEquipment.Equals(part));
            }
            else
            {
                return new List<VehicleSelection>();
            }
        }
                

        /// <summary>
        /// Gets the longest ID there is or string.Empty if none.
        /// </summary>
        /// <returns></returns>
        public string GetLongestID()
        {
            // Checks from the deepest level upward, so the first non-null level wins; EndingType
            // walks the same order.
            if (this.VehicleEquipment != null) return this.VehicleEquipment.ID;
            if (this.VehicleGearbox != null) return this.VehicleGearbox.ID;
            if (this.VehicleSystem != null) return this.VehicleSystem.ID;
            if (this.VehicleEngine != null) return this.VehicleEngine.ID;
            if (this.VehicleSystemType != null) return this.VehicleSystemType.ID;
            if (this.VehicleYear != null) return this.VehicleYear.ID;
            if (this.VehicleModel != null) return this.VehicleModel.ID;
            if (this.VehicleBrand != null) return this.VehicleBrand.ID;
            return string.Empty;
        }

        /// <summary>
        /// These flags only affect the string builders below, and not all of them: ToShortString
        /// ignores the brand and model flags, and ToStringFromSystemType only reads the two engine
        /// flags.
        /// </summary>
        public bool IncludeEngineInToString { get; set; }
        public bool IncludeEngineVolumeInToStrings { get; set; }
        public bool IncludeSystemTypeInToStrings { get; set; }
        public bool IncludeModelInToString { get; set; }
        public bool IncludeBrandInToString { get; set; }

        /// <summary>
        /// The eight level properties below are independent setters; nothing here keeps deeper
        /// levels consistent with shallower ones, which is what ClearAfterType is for.
        /// </summary>
        public VehicleBrand VehicleBrand { get; set; }
        public VehicleModel VehicleModel { get; set; }
        public VehicleYear VehicleYear { get; set; }

        /// <summary>
        /// Not to be confused with "Unclear Year/Model". There the user selects a range.
        /// Well... Almost. Although this member makes it include a range of years it is a generated range.
        /// The range is generated from two choices of years that must obviously not belong to different models.
        /// Supports the "Unclear Year/Model" function in the VehicleSelectinForm.
        /// </summary>
        public List<VehicleYear> VehicleYearRange { get; set; }        
        public VehicleSystemType VehicleSystemType { get; set; }
        public VehicleEngine VehicleEngine { get; set; }
        public VehicleSystem VehicleSystem { get; set; }
        public VehicleGearbox VehicleGearbox { get; set; }
        public VehicleEquipment VehicleEquipment { get; set; }

        /// <summary>
        /// The year range plays no part here; a complete selection needs all eight levels set.
        /// </summary>
        public bool IsCompleteSelection
        {
            get
            {
                return
                    this.VehicleBrand != null &&
                    this.VehicleModel != null &&
                    this.VehicleYear != null &&
                    this.VehicleSystemType != null &&
                    this.VehicleEngine != null &&
                    this.VehicleSystem != null &&
                    this.VehicleGearbox != null &&
                    this.VehicleEquipment != null;
            }
        }

        /// <summary>
        /// When true, the string builders add "*" right after the year or year range.
        /// </summary>
        public bool IsYearModelUncertain { get; set; }

        /// <summary>
        /// Equality rests only on the equipment ID: a selection without equipment compares unequal
        /// to any selection, and two selections with the same equipment ID are equal whatever their
        /// other levels hold.
        /// </summary>
        public override bool Equals(object obj)
        {
            VehicleSelection vs = obj as VehicleSelection;
            return (vs != null && vs.VehicleEquipment != null && this.VehicleEquipment != null && vs.VehicleEquipment.ID == this.VehicleEquipment.ID);
        }

        public override int GetHashCode()
        {            
            // Matches Equals by hashing the equipment ID; without equipment it falls back to the
            // reference-based hash, which fits Equals never returning true in that case.
            return this.VehicleEquipment == null ? base.GetHashCode() : this.VehicleEquipment.ID.GetHashCode();
        }

        public string ToStringFromYear()
        {
            // Prepends the system type's short text to the engine-onward string. For example,
            // system type text "S" with engine-onward text "E - G" gives "S - E - G".
            string s = this.ToStringFromSystemType();
            if (this.VehicleSystemType != null && IncludeSystemTypeInToStrings) return this.VehicleSystemType.ToShortString() + " - " + s;
            return s;
        }

        public string ToStringFromSystemType()
        {
            return this.ToStringFromSystemType(false);
        }

        /// <summary>
        /// Starts at the engine level and skips brand, model, year and system type.
        /// </summary>
        public string ToStringFromSystemType(bool shortStrings)
        {
            string retString = string.Empty;

            if (this.VehicleEngine != null && IncludeEngineInToString)
            {
                // In the long form the volume is added only when both the volume flag is on and
                // the engine reports IsEngine; for example Text "E" with Volym "1.6" gives "E
                // 1.6L", while short form uses the engine's own ToShortString.
                if (shortStrings)
                    retString += this.VehicleEngine.ToShortString();
                else
                    retString += this.VehicleEngine.Text + ((IncludeEngineVolumeInToStrings) && this.VehicleEngine.IsEngine ? " " + this.VehicleEngine.Volym + "L" : "");

            }

            // System, gearbox and equipment are shown only when their Text is non-empty, and the
            // separator is added only when something precedes it, so no string starts with " - ".
            if (this.VehicleSystem != null && this.VehicleSystem.Text.Length > 0)
            {
                if (retString.Length > 0) retString += " - ";
                if (shortStrings)
                    retString += this.VehicleSystem.ToShortString();
                else
                    retString += this.VehicleSystem.Text;
            }

            if (this.VehicleGearbox != null && this.VehicleGearbox.Text.Length > 0)
            {
                if (retString.Length > 0) retString += " - ";
                if (shortStrings)
                    retString += this.VehicleGearbox.ToShortString();
                else
                    retString += this.VehicleGearbox.Text;
            }

            if (this.VehicleEquipment != null && this.VehicleEquipment.Text.Length > 0)
            {
                if (retString.Length > 0) retString += " - ";
                if (shortStrings)
                    retString += this.VehicleEquipment.ToShortString();
                else
                    retString += this.VehicleEquipment.Text;
            }

            return retString;
        }

        public string ToShortString()
        {
            string retString = string.Empty;

            // Brand and model are always shown here, unlike ToString, which checks
            // IncludeBrandInToString and IncludeModelInToString.
            if (this.VehicleBrand != null)
            {
                retString += this.VehicleBrand.ToShortString();
            }

            if (this.VehicleModel != null)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleModel.ToShortString();
            }

            // A non-empty range takes precedence over the single year and is shown by its first
            // and last entries only, so it relies on the list already being in order; years 2001
            // to 2004 print as "[2001-2004]", plus "*" when uncertain.
            if ((VehicleYearRange != null) && (VehicleYearRange.Count > 0))
            {
                if (retString.Length > 0) retString += " - ";
                retString += "[" + VehicleYearRange[0].ToShortString() + "-" +
                    VehicleYearRange[VehicleYearRange.Count - 1].ToShortString() + "]";

                if (IsYearModelUncertain) retString += "*";
            }
            else if (this.VehicleYear != null)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleYear.ToShortString();
                if (IsYearModelUncertain) retString += "*";
            }

            if (this.VehicleSystemType != null && IncludeSystemTypeInToStrings)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleSystemType.ToShortString();
            }

            if (this.VehicleEngine != null && IncludeEngineInToString)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleEngine.ToShortString();
            }

            if (this.VehicleSystem != null && this.VehicleSystem.Text.Length > 0)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleSystem.ToShortString();
            }

            if (this.VehicleGearbox != null && this.VehicleGearbox.Text.Length > 0)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleGearbox.ToShortString();
            }

            if (this.VehicleEquipment != null && this.VehicleEquipment.Text.Length > 0)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleEquipment.ToShortString();
            }

            return retString;
        }

        public override string ToString()
        {
            string retString = string.Empty;

            // Uses short strings for brand, model, year and system type but full Text for engine,
            // system, gearbox and equipment, with the engine volume added as in
            // ToStringFromSystemType.
            if (this.VehicleBrand != null && IncludeBrandInToString)
            {
                retString += this.VehicleBrand.ToShortString();
            }

            if (this.VehicleModel != null && IncludeModelInToString)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleModel.ToShortString();
            }

            if ((VehicleYearRange != null) && (VehicleYearRange.Count > 0))
            {
                if (retString.Length > 0) retString += " - ";
                retString += "[" + VehicleYearRange[0].ToShortString() + "-" +
                    VehicleYearRange[VehicleYearRange.Count - 1].ToShortString() + "]";

                if (IsYearModelUncertain) retString += "*";
            }
            else if (this.VehicleYear != null)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleYear.ToShortString();
                if (IsYearModelUncertain) retString += "*";
            }

            if (this.VehicleSystemType != null && IncludeSystemTypeInToStrings)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleSystemType.ToShortString();
            }

            if (this.VehicleEngine != null && IncludeEngineInToString)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleEngine.Text + ((IncludeEngineVolumeInToStrings) && this.VehicleEngine.IsEngine ? " " + this.VehicleEngine.Volym + "L" : "");
            }

            if (this.VehicleSystem != null && this.VehicleSystem.Text.Length > 0)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleSystem.Text;
            }

            if (this.VehicleGearbox != null && this.VehicleGearbox.Text.Length > 0)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleGearbox.Text;
            }

            if (this.VehicleEquipment != null && this.VehicleEquipment.Text.Length > 0)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleEquipment.Text;
            }

            return retString;
        }

        /// <summary>
        /// Tells what the deepest selection type is. if nothing has been selected it returns null.
        /// </summary>
        public Type EndingType
        {
            // Returns the type of the deepest non-null level, or null for an empty selection; the
            // result suits ClearAfterType.
            get
            {
                if (this.VehicleEquipment != null) return typeof(VehicleEquipment);
                if (this.VehicleGearbox != null) return typeof(VehicleGearbox);
                if (this.VehicleSystem != null) return typeof(VehicleSystem);
                if (this.VehicleEngine != null) return typeof(VehicleEngine);
                if (this.VehicleSystemType != null) return typeof(VehicleSystemType);
                if (this.VehicleYear != null) return typeof(VehicleYear);
                if (this.VehicleModel != null) return typeof(VehicleModel);
                if (this.VehicleBrand != null) return typeof(VehicleBrand);

                return null;
            }
        }

        /// <summary>
        /// Still for now. This way of doing is now completely implemented everywhere you use ToString.
        /// </summary>
        /// <returns></returns>
        public string ToStringForStatusList()
        {
            string retString = string.Empty;

            if (this.VehicleBrand != null)
            {
                // Brand and model use their ToString here rather than ToShortString as the other
                // builders do.
                retString += this.VehicleBrand.ToString();
            }

            if (this.VehicleModel != null)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleModel.ToString();
            }

            if ((VehicleYearRange != null) && (VehicleYearRange.Count > 0))
            {
                if (retString.Length > 0) retString += " - ";
                retString += "[" + VehicleYearRange[0].ToShortString() + "-" +
                    VehicleYearRange[VehicleYearRange.Count - 1].ToShortString() + "]";

                if (IsYearModelUncertain) retString += "*";
            }
            else if (this.VehicleYear != null)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleYear.ToShortString();
                if (IsYearModelUncertain) retString += "*";
            }

            // The system type is listed only when IsScanSystemType holds, and then with its Text.
            if (this.VehicleSystemType != null && this.VehicleSystemType.IsScanSystemType && IncludeSystemTypeInToStrings)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleSystemType.Text;
            }

            if (this.VehicleEngine != null && IncludeEngineInToString)
            {
                if (retString.Length > 0) retString += " - ";
                // Engines reporting IsEngine go through ToShortStringWithVolume; others fall back
                // to their plain Text.
                if (this.VehicleEngine.IsEngine)
                    retString += this.VehicleEngine.ToShortStringWithVolume();
                else
                    retString += this.VehicleEngine.Text;
            }

            if (this.VehicleSystem != null && this.VehicleSystem.Text.Length > 0)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleSystem.Text;
            }

            if (this.VehicleGearbox != null && this.VehicleGearbox.Text.Length > 0)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleGearbox.Text;
            }

            if (this.VehicleEquipment != null && this.VehicleEquipment.Text.Length > 0)
            {
                if (retString.Length > 0) retString += " - ";
                retString += this.VehicleEquipment.Text;
            }

            return retString;
        }

        /// <summary>
        /// Sets all sub-values to null starting with the value AFTER the type specified.
        /// Does nothing if no value is set after the one specified nor if the type passed
        /// is not a VehicleSelecton type [VehicleEquipment, VehicleGearbox, VehicleSystem,
        /// VehicleEngine, VehicleSystemType, VehicleYear, VehicleModel, VehicleBrand].
        /// </summary>
        /// <param name="type"></param>
        public void ClearAfterType(Type type)
        {
            // Each branch clears every level below the given one and returns, so the branches
            // never fall through into each other. The year range is cleared only for brand and
            // model, not when the year itself is the given type. VehicleEquipment, or any other
            // type, falls through every branch and clears nothing.
            if (type == typeof(VehicleBrand))
            {
                this.VehicleModel = null;
                this.VehicleYearRange = null;
                this.VehicleYear = null;
                this.VehicleSystemType = null;
                this.VehicleEngine = null;
                this.VehicleSystem = null;
                this.VehicleGearbox = null;
                this.VehicleEquipment = null;
                return;
            }
            if (type == typeof(VehicleModel))
            {
                this.VehicleYearRange = null;
                this.VehicleYear = null;
                this.VehicleSystemType = null;
                this.VehicleEngine = null;
                this.VehicleSystem = null;
                this.VehicleGearbox = null;
                this.VehicleEquipment = null;
                return;
            }
            if (type == typeof(VehicleYear))
            {
                this.VehicleSystemType = null;
                this.VehicleEngine = null;
                this.VehicleSystem = null;
                this.VehicleGearbox = null;
                this.VehicleEquipment = null;
                return;
            }
            if (type == typeof(VehicleSystemType))
            {
                this.VehicleEngine = null;
                this.VehicleSystem = null;
                this.VehicleGearbox = null;
                this.VehicleEquipment = null;
                return;
            }
            if (type == typeof(VehicleEngine))
            {
                this.VehicleSystem = null;
                this.VehicleGearbox = null;
                this.VehicleEquipment = null;
                return;
            }
            if (type == typeof(VehicleSystem))
            {
                this.VehicleGearbox = null;
                this.VehicleEquipment = null;
                return;
            }
            if (type == typeof(VehicleGearbox))
            {
                this.VehicleEquipment = null;
                return;
            }
        }
    }
}
