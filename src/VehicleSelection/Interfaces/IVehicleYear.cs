/*
 * Read-only year record tied to a model through ModellNr; AarNr_descr_ID is its only integer
 * member.
 */
namespace MelbeBex.Common.External.VehicleSelection.Interfaces
{
    public interface IVehicleYear
    {
        string Aar { get; }
        string AarNr { get; }
        int AarNr_descr_ID { get; }
        string ID { get; }
        string ModellNr { get; }
        string Text { get; }
    }
}
