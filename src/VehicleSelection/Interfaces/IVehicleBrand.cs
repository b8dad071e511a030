/*
 * Read-only brand record exposing MaerkeNr, Maerke and ID as strings.
 */
namespace MelbeBex.Common.External.VehicleSelection.Interfaces
{
    public interface IVehicleBrand
    {
        string MaerkeNr { get; }
        string Maerke { get; }
        string ID { get; }
    }
}
