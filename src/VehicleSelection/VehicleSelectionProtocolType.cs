/*
 * Protocol kinds with explicit values 0 to 6, so reordering members keeps their numbers.
 */
namespace MelbeBex.Common.External.VehicleSelection
{
    public enum VehicleSelectionProtocolType
    {
        Par_Prot = 0,
        Blink_Prot = 1,
        OBD1_Prot = 2,
        OBD2_Prot = 3,
        ECU_Par = 4,
        ECU_Blink = 5,
        ECU_OBD = 6,
    }
}
