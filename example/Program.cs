// Builds a small Cars X database, opens the vehicle selection provider on it, goes down the tree
// from a brand to an equipment and prints the selection.
using System;
using System.Collections.Generic;
using System.IO;
using MelbeBex.Common.External.VehicleSelection;

const string password = "<database-password>";
string path = Path.Combine(Path.GetTempPath(), "example-x.sdf");
File.Delete(path);

XDBCreator creator = new XDBCreator(password);
creator.CreateCarsTables(path, "1.12.13");
// Each record names its parent's ID first and its own ID second, and each level adds two digits:
// brand 17, model 1701, year 170101, down to equipment 1701010101010101, which is the chain the
// provider walks below.
creator.InsertVehicleBrands(new List<VehicleBrand> { new VehicleBrand("17", "Volkswagen") });
creator.InsertVehicleModels(new List<VehicleModel> { new VehicleModel("17", "1701", "Golf", 1) });
creator.InsertVehicleYears(new List<VehicleYear> { new VehicleYear("1701", "170101", "2012", 0) });
creator.InsertVehicleSystemTypes(new List<VehicleSystemType> { new VehicleSystemType("170101", "17010101", "01") });
creator.InsertVehicleEngines(new List<VehicleEngine> { new VehicleEngine("17010101", "1701010101", "CBZA", 0, "", "1.2") });
creator.InsertVehicleSystems(new List<VehicleSystem> { new VehicleSystem("1701010101", "170101010101", "Engine management", 0, "", "") });
creator.InsertVehicleGearboxes(new List<VehicleGearbox> { new VehicleGearbox("170101010101", "17010101010101", "Manual", 0) });
creator.InsertVehicleEquipments(new List<VehicleEquipment> { new VehicleEquipment("17010101010101", "1701010101010101", "Bosch ME7", 0, "", "", "80_2_97_33", "", "", "", "") });
// The creator is done with the file before the provider is set up on the same path and password
// below.
creator.CloseConnectionToDB(true);

VehicleSelectionProvider provider = VehicleSelectionProvider.GetInstance();
provider.SetupSQLCEEdition(path, password);
provider.SetupNamesOfXTables(VehicleSelectionProvider.XTableNames.X_Cars);

// Each step passes on the record found at the level above; only one record was inserted at each
// level, so taking the first of each list follows that single chain.
VehicleBrand brand = provider.GetBrands()[0];
VehicleModel model = provider.GetModelFromName("Golf", brand);
VehicleYear year = provider.GetYearFromName("2012", model);
VehicleSystemType systemType = provider.GetSystemTypes(year, false)[0];
VehicleEngine engine = provider.GetEngines(systemType)[0];
VehicleSystem system = provider.GetSystems(engine)[0];
VehicleGearbox gearbox = provider.GetGearboxes(system)[0];
VehicleEquipment equipment = provider.GetEquipments(gearbox)[0];

// The selection is built from the equipment's ID alone.
Console.WriteLine(new VehicleSelection(equipment.ID));
provider.Dispose();
