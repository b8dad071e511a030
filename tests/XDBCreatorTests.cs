/*
 * Checks XDBCreator's table building and inserts, reading the results back through
 * VehicleSelectionProvider or a direct connection. Each test creates tables, inserts, then calls
 * CloseConnectionToDB(true) before anything reads the file, and rows the creator refuses show up
 * in GetLog. The tests cover every table set and version, the default .sdf extension, the separate
 * PocketPC password, .mdb files written through SQL commands, and the extra OBD, news and function
 * tables.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlServerCe;
using System.Linq;
using MelbeBex.Common.External.VehicleSelection;
using Xunit;

namespace MelbeBex.Tests
{
    public class XDBCreatorTests
    {
        [Fact]
        public void CarsTablesHoldEachLevelAndTheLogListsTheRefusedRow()
        {
            string path = XDatabase.NewPath();
            // The same equipment ID is inserted twice; the second row is refused and logged under
            // its ID, so only the 12_1 row is stored.
            XDBCreator creator = XDatabase.Create(path, XDatabase.Equipment("1701120101010101", "12_1"), XDatabase.Equipment("1701120101010101", "99"));
            creator.CloseConnectionToDB(true);

            Assert.StartsWith("1701120101010101: ", Assert.Single(creator.GetLog()));
            VehicleSelectionProvider provider = XDatabase.Open(path, VehicleSelectionProvider.XTableNames.X_Cars);
            Assert.Equal("Volkswagen", Assert.Single(provider.GetAllBrands()).Maerke);
            Assert.Equal("Model 1701", Assert.Single(provider.GetAllModels()).Modell);
            Assert.Equal("2012", Assert.Single(provider.GetAllYears()).Aar);
            Assert.Equal("01", Assert.Single(provider.GetAllSystemTypes()).Systyp);
            // The engine's volume, 1.2, comes from the equipment XDatabase.Equipment builds.
            Assert.Equal("1.2", Assert.Single(provider.GetAllEngines()).Volym);
            Assert.Equal("System 170112010101", Assert.Single(provider.GetAllSystems()).SubsystemName);
            Assert.Equal("Gearbox 17011201010101", Assert.Single(provider.GetAllGearboxes()).GearboxName);
            Assert.Equal("12_1", Assert.Single(provider.GetAllEquipments()).OBD1_Prot);
        }

        [Fact]
        public void EachCreateVariantMakesItsTables()
        {
            string path = XDatabase.NewPath();
            XDBCreator creator = new XDBCreator(XDatabase.Password);
            // All these table sets go into one file; CreateVCITables takes no path and uses the
            // file opened by the calls before it.
            creator.CreateTrucksTables(path, "1.12.13");
            creator.CreateCDPTables(path, "1.12.13", true);
            creator.CreateCDPTables(path, "1.12.13", false);
            creator.CreateVCITables("1.12.13", "");
            creator.CreateCDPTablesWoW(path, "1.12.13", "");
            // The cars tables, made last at version 1.13.0, are the ones that receive the inserted
            // equipment.
            creator.CreateCarsTables(path, "1.13.0");
            XDatabase.Insert(creator, XDatabase.Equipment("1701120101010101", "12_1"));
            creator.CloseConnectionToDB(true);

            // The 186 tables go into a file of their own.
            string path186 = XDatabase.NewPath();
            XDBCreator creator186 = new XDBCreator(XDatabase.Password);
            creator186.CreateADP186Tables(path186, "1.12.13");
            creator186.CloseConnectionToDB(true);

            // Each of these table sets opens on the shared file and reads back empty.
            foreach (var tableNames in new[] { VehicleSelectionProvider.XTableNames.X_Trucks, VehicleSelectionProvider.XTableNames.CdpPro, VehicleSelectionProvider.XTableNames.X_CDPScan })
            {
                Assert.Empty(XDatabase.Open(path, tableNames).GetAllBrands());
            }
            VehicleSelectionProvider provider = XDatabase.Open(path, VehicleSelectionProvider.XTableNames.X_Cars);
            Assert.Equal("12_1", provider.GetEquipmentFromID("1701120101010101").OBD1_Prot);
            foreach (string table in new[] { "Xxxxxxxx_VCI", "Xxxxxxxx_CDP" })
            {
                using (DbDataReader reader = provider.ExecuteFor_ExecuteThisQueryPlease("SELECT * FROM " + table))
                {
                    // The VCI and CDP equipment tables, made at 1.12.13, have 12 columns against
                    // the 14 of the cars equipment table below.
                    Assert.Equal(12, reader.FieldCount);
                }
            }
            // From version x.13 on, the equipments have the System_Id columns.
            using (DbDataReader reader = provider.ExecuteFor_ExecuteThisQueryPlease("SELECT * FROM Xxxxxxxx_Cars"))
            {
                Assert.Equal(14, reader.FieldCount);
            }
            Assert.Empty(XDatabase.Open(path186, VehicleSelectionProvider.XTableNames.Table186).GetAllBrands());
        }

        [Fact]
        public void CreatingTablesAgainDropsTheOldOnes()
        {
            string path = XDatabase.NewPath();
            XDBCreator creator = XDatabase.Create(path, XDatabase.Equipment("1701120101010101"));
            // Creating the cars tables again on the same file drops the old ones with their rows,
            // so no brand remains and nothing is logged.
            creator.CreateCarsTables(path, "1.12.13");
            creator.CloseConnectionToDB(true);

            Assert.Empty(creator.GetLog());
            Assert.Empty(XDatabase.Open(path, VehicleSelectionProvider.XTableNames.X_Cars).GetAllBrands());
        }

        [Fact]
        public void APathWithoutTheExtensionIsCreatedAsAnSdfFile()
        {
            // The path has no extension; each of the four create calls makes its file at the path
            // plus .sdf, and the cars tables are made last.
            string path = XDatabase.NewPath(string.Empty);
            foreach (Action<XDBCreator> create in new Action<XDBCreator>[] { c => c.CreatePocketPCTables(path, "ppc"), c => c.CreateTrucksTables(path, "1.12.13"), c => c.CreateADP186Tables(path, "1.12.13"), c => c.CreateCarsTables(path, "1.12.13") })
            {
                XDBCreator creator = new XDBCreator(XDatabase.Password);
                create(creator);
                creator.CloseConnectionToDB(true);
            }

            Assert.False(System.IO.File.Exists(path));
            Assert.Empty(XDatabase.Open(path + ".sdf", VehicleSelectionProvider.XTableNames.X_Cars).GetAllBrands());
        }

        [Fact]
        public void PocketPCTablesAreMadeUnderTheirOwnPassword()
        {
            string path = XDatabase.NewPath();
            XDBCreator creator = new XDBCreator(XDatabase.Password);
            // These tables take the password passed to the call, "ppc", not the one given to the
            // creator.
            creator.CreatePocketPCTables(path, "ppc");
            XDatabase.Insert(creator, XDatabase.Equipment("1701120101010101"));
            creator.CloseConnectionToDB(true);

            // Opened with XTableNames.Unknown and the "ppc" password it reads the equipment back;
            // the default password fails with a DbException.
            VehicleSelectionProvider provider = XDatabase.Open(path, VehicleSelectionProvider.XTableNames.Unknown, "ppc");
            Assert.Equal("1701120101010101", Assert.Single(provider.GetAllEquipments()).ID);
            Assert.ThrowsAny<DbException>(() => XDatabase.Open(path, VehicleSelectionProvider.XTableNames.Unknown));
        }

        [Fact]
        public void AccessModeInsertsThroughSqlCommands()
        {
            string path = XDatabase.NewPath(".mdb");
            XDBCreator creator = new XDBCreator(XDatabase.Password);
            // Access mode is switched on, with the .mdb path, before any table is made.
            creator.SetAccessMode(path);
            creator.CreateCarsTables(path, "1.13.0");
            // The second brand 17 is refused and logged under its number; the names are stored as
            // passed, so brand 04 keeps the plain spelling and the quote survives the insert.
            creator.InsertVehicleBrands(new List<VehicleBrand> { new VehicleBrand("04", "Citroen"), new VehicleBrand("17", "Volks'wagen"), new VehicleBrand("17", "VW") });
            // The nonEu value "1" ends up in the NON_EU column checked below.
            creator.InsertVehicleEquipments(new List<VehicleEquipment> { XDatabase.Equipment("1701120101010101", "12_1", nonEu: "1") });
            creator.CloseConnectionToDB(true);

            Assert.True(creator.AccessMode);
            Assert.StartsWith("17: ", Assert.Single(creator.GetLog()));
            using (OleDbConnection connection = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + path))
            {
                connection.Open();
                DbCommand command = connection.CreateCommand();
                command.CommandText = "SELECT Maerke FROM X_Cars ORDER BY MaerkeNr";
                using (DbDataReader reader = command.ExecuteReader())
                {
                    Assert.True(reader.Read());
                    Assert.Equal("Citroen", reader.GetString(0));
                    Assert.True(reader.Read());
                    Assert.Equal("Volks'wagen", reader.GetString(0));
                }
                command.CommandText = "SELECT OBD1_Prot FROM Xxxxxxxx_Cars";
                Assert.Equal("12_1", command.ExecuteScalar());
                command.CommandText = "SELECT NON_EU FROM Xxxxxxxx_Cars";
                Assert.Equal("1", command.ExecuteScalar());
            }
        }

        [Fact]
        public void ExtraTablesAreMadeAndFilled()
        {
            string path = XDatabase.NewPath();
            XDBCreator creator = XDatabase.Create(path, XDatabase.Equipment("1701120101010101", "12_1"));
            // A Functions table is made over a separate connection while the creator's is still
            // open; InsertFunctions fills it later.
            using (SqlCeConnection connection = new SqlCeConnection("Data Source=" + path + ";Password=" + XDatabase.Password))
            {
                connection.Open();
                SqlCeCommand command = connection.CreateCommand();
                command.CommandText = "CREATE TABLE Functions (func int)";
                command.ExecuteNonQuery();
            }

            // The first call makes the OBD tables and returns true; the second finds them already
            // there and returns false.
            Assert.True(creator.CreateOBDProtocolInfoTables());
            Assert.False(creator.CreateOBDProtocolInfoTables());
            creator.InsertOBDProtocolToFunction("OBDProtocolToAdjustment", new List<XDBCreator.OBDProtocolToOBDFunction>
            {
                new XDBCreator.OBDProtocolToOBDFunction { OBD1_Prot = "12_1", Function = 3918, pFunction = "A1", HelpID = 7 }
            });
            creator.InsertOBDProtocolToFunction("OBDProtocolToCoding", new List<XDBCreator.OBDProtocolToOBDFunction>
            {
                new XDBCreator.OBDProtocolToOBDFunction { OBD1_Prot = "12_1", Function = 4285, HelpID = 8 }
            });
            // The values 5 and 6 sum to the 11 checked below.
            creator.InsertFunctions("Functions", new List<int> { 5, 6 });
            creator.CreateNewsTable(new List<string> { "1701120101010101;1" });
            creator.CreateFunctionNewsTable(new List<string> { "12_1;3918" });
            creator.CreateExclusiveCdpPlusTable(new[] { "1701120101" });
            creator.CompactDatabase(false);
            creator.CloseConnectionToDB(true);

            Assert.Empty(creator.GetLog());
            VehicleSelectionProvider provider = XDatabase.Open(path, VehicleSelectionProvider.XTableNames.X_Cars);
            var functions = provider.GetOBDFunctionsFromYear(provider.GetYearFromID("170112"));
            // Functions sort by text, so coding 4285 comes before adjustment 3918, each with its
            // own HelpID.
            Assert.Equal(new[] { 4285, 3918 }, functions.Select(f => f.TextID));
            Assert.Equal(new[] { 8, 7 }, functions.Select(f => f.Locations.Single().HelpID));
            Assert.True(provider.IsOBDFunctionNew("12_1", 3918));
            // Brand 17 counts as new through its equipment listed in the news table.
            Assert.True(provider.IsNew(provider.GetBrandFromID("17")));
            using (DbDataReader reader = provider.ExecuteFor_ExecuteThisQueryPlease("SELECT SUM(func) FROM Functions"))
            {
                Assert.True(reader.Read());
                Assert.Equal(11, reader.GetInt32(0));
            }
            using (DbDataReader reader = provider.ExecuteFor_ExecuteThisQueryPlease("SELECT xNr FROM ExclusiveCdpPlusXNr"))
            {
                Assert.True(reader.Read());
                Assert.Equal("1701120101", reader.GetString(0));
            }
        }
    }
}
