using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using MelbeBex.Common.External.VehicleSelection;
using Xunit;

// The provider is one per process.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MelbeBex.Tests
{
    /// <summary>
    /// Builds X databases with XDBCreator: each equipment with all its parents, named after their ids
    /// (brand by VehicleBrand.GetBrandName, year "20" + its last two digits, system type its last two digits).
    /// </summary>
    internal static class XDatabase
    {
        /// <summary>
        /// Every file made here uses this password unless a test passes its own.
        /// </summary>
        internal const string Password = "<database-password>";

        internal static string NewPath(string extension = ".sdf")
        {
            // A fresh GUID file name on each call keeps tests from sharing a file.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + extension);
        }

        internal static VehicleEquipment Equipment(string id, string obd1 = "", string par = "", string ecuObd = "", string nonEu = "")
        {
            // The gearbox id is the first 14 of the 16 digits, so a shorter id throws.
            return new VehicleEquipment(id.Substring(0, 14), id, "Equipment " + id, 0, par, "", obd1, "", "", "", ecuObd, nonEu);
        }

        /// <summary>
        /// Creates the Cars tables in a new file and inserts the equipments with their parents; the creator stays connected.
        /// </summary>
        internal static XDBCreator Create(string path, params VehicleEquipment[] equipments)
        {
            XDBCreator creator = new XDBCreator(Password);
            creator.CreateCarsTables(path, "1.12.13");
            Insert(creator, equipments);
            return creator;
        }

        internal static void Insert(XDBCreator creator, params VehicleEquipment[] equipments)
        {
            // Each parent id is a prefix of the equipment number: 2 digits for brand, 4 for model,
            // 6 for year, 8 for system type, 10 for engine, 12 for system and 14 for gearbox.
            // Distinct inserts a shared parent once; 1701120101010101 and 1701120101010102 share
            // all parents up to gearbox 17011201010101.
            Func<int, List<string>> level = length => equipments.Select(e => e.EquipmentNumber.Substring(0, length)).Distinct().ToList();
            // Parents are inserted top-down, before the equipments that hang on them.
            creator.InsertVehicleBrands(level(2).Select(id => new VehicleBrand(id, VehicleBrand.GetBrandName(id))).ToList());
            creator.InsertVehicleModels(level(4).Select(id => new VehicleModel(id.Substring(0, 2), id, "Model " + id, 0)).ToList());
            // The year is "20" plus digits 5–6, so year id 170112 gives "2012".
            creator.InsertVehicleYears(level(6).Select(id => new VehicleYear(id.Substring(0, 4), id, "20" + id.Substring(4), 0)).ToList());
            // The system type code is digits 7–8, so 17011201 gives "01".
            creator.InsertVehicleSystemTypes(level(8).Select(id => new VehicleSystemType(id.Substring(0, 6), id, id.Substring(6))).ToList());
            creator.InsertVehicleEngines(level(10).Select(id => new VehicleEngine(id.Substring(0, 8), id, "Engine " + id, 0, "", "1.2")).ToList());
            creator.InsertVehicleSystems(level(12).Select(id => new VehicleSystem(id.Substring(0, 10), id, "System " + id, 0, "", "")).ToList());
            creator.InsertVehicleGearboxes(level(14).Select(id => new VehicleGearbox(id.Substring(0, 12), id, "Gearbox " + id, 0)).ToList());
            creator.InsertVehicleEquipments(equipments.ToList());
        }

        /// <summary>
        /// Creates a Cars X database holding the equipments and opens the provider on it.
        /// </summary>
        internal static VehicleSelectionProvider CreateAndOpen(params VehicleEquipment[] equipments)
        {
            string path = NewPath();
            Create(path, equipments).CloseConnectionToDB(true);
            return Open(path, VehicleSelectionProvider.XTableNames.X_Cars);
        }

        internal static VehicleSelectionProvider Open(string path, VehicleSelectionProvider.XTableNames tableNames, string password = Password)
        {
            // The instance is shared, so each setting is passed again on every open, with the
            // custom Mmod and the IsNew override both null.
            VehicleSelectionProvider provider = VehicleSelectionProvider.GetInstance();
            provider.SetupSQLCEEdition(path, password);
            provider.SetupNamesOfXTables(tableNames);
            provider.SetupCustomMmod(null);
            provider.OverrideIsNew(null);
            return provider;
        }
    }
}
