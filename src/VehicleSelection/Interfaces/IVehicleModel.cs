/*
 * Model record sharing MaerkeNr with its brand; only Modell_Sort is settable.
 */
namespace MelbeBex.Common.External.VehicleSelection.Interfaces
{
    public interface IVehicleModel
    {
        string ID { get; }
        string MaerkeNr { get; }
        string Modell { get; }
        int Modell_Sort { get; set; }
        string ModellNr { get; }
    }
}
