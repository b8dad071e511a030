/*
 * Holds a brand number and name as a plain mutable pair for IVehicleBrand. ID exposes the number
 * and ToString the name, with no provider lookups or flag state.
 */
using MelbeBex.Common.External.VehicleSelection.Interfaces;

namespace MelbeBex.Common.External.VehicleSelection.GLocate
{
    internal class GLocateBrand : IVehicleBrand
    {
        public GLocateBrand(string maerkeNr, string maerke)
        {
            this.MaerkeNr = maerkeNr;
            this.Maerke = maerke;
        }

        public string MaerkeNr { get; set; }
        public string Maerke { get; set; }

        public string ID
        {
            get { return MaerkeNr; }
        }

        public override string ToString()
        {
            return this.Maerke;
        }
    }
}
