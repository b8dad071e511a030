/*
 * Tests XPrepare on a temporary file that holds both Trucks and Cars tables. Each test builds the
 * file with CreateCarsAndTrucks, opens XPrepare on it through Connect, runs preparation steps,
 * then reads the result through the VehicleSelectionProvider singleton from XDatabase.Open. In
 * FiltersAndCleanUpsRemoveTheirRows the provider is opened before XPrepare connects and is read
 * between steps, so each assertion sees what the steps so far have left.
 */
using System.Data.Common;
using System.Linq;
using MelbeBex.Common.External.VehicleSelection;
using Xunit;

namespace MelbeBex.Tests
{
    public class XPrepareTests
    {
        /// <summary>
        /// A file with Trucks and Cars tables: in Cars, Opel and GWM, and under VW an OBD equipment, a parallel-only one
        /// alone on its system, a NON_EU one, and an engine listed as exclusive to CDP+.
        /// </summary>
        private static string CreateCarsAndTrucks()
        {
            string path = XDatabase.NewPath();
            XDBCreator creator = new XDBCreator(XDatabase.Password);
            // The Trucks tables are filled with brand 49 before the Cars tables are added to the
            // same file, so RemoveOtherProducts has a second product to drop.
            creator.CreateTrucksTables(path, "1.12.13");
            XDatabase.Insert(creator, XDatabase.Equipment("4901120101010101", "12_1"));
            creator.CreateCarsTables(path, "1.12.13");
            XDatabase.Insert(creator,
                XDatabase.Equipment("1101120101010101", "12_1"),
                XDatabase.Equipment("6401120101010101", "12_1"),
                XDatabase.Equipment("1701120101010101", "12_1", "P1"),
                XDatabase.Equipment("1701120101020101", "", "P2"),
                XDatabase.Equipment("1701120101010102", "12_1", "", "", "1"),
                XDatabase.Equipment("1701120102010101", "12_1"));
            // Engine 1701120102 is the parent of equipment 1701120102010101, and the tests expect
            // NOT_CDPPLUS to remove it.
            creator.CreateExclusiveCdpPlusTable(new[] { "1701120102" });
            creator.CloseConnectionToDB(true);
            return path;
        }

        private static XPrepare Connect(string path)
        {
            XPrepare prepare = new XPrepare();
            // Uses the password the file was created with; the Cars table names are set next so
            // the filters work on the Cars tables.
            prepare.ConnectToDatabaseWithDefaultPassword(path, "1.12.13", XDatabase.Password);
            prepare.SetupNamesOfXTables(VehicleSelectionProvider.XTableNames.X_Cars);
            return prepare;
        }

        private static string[] Ids<T>(System.Collections.Generic.IEnumerable<T> parts) where T : CarSelectionPart
        {
            // Sorting lets assertions compare id sets whatever order the rows come back in.
            return parts.Select(p => p.ID).OrderBy(id => id).ToArray();
        }

        [Fact]
        public void PrepareKeepsOneProductAndRenamesItsTables()
        {
            string path = CreateCarsAndTrucks();
            using (XPrepare prepare = Connect(path))
            {
                prepare.RemoveOtherProducts("CARS");
                prepare.ApplyFilters(XPrepare.XTableFilters.NON_EU);
                prepare.DropUnwantedColumns();
                prepare.RenameTables(VehicleSelectionProvider.XTableNames.CdpPro);
            }

            // Once RemoveOtherProducts has run, the Trucks tables are gone, so reading brands
            // through them fails.
            Assert.Throws<Microsoft.Data.Sqlite.SqliteException>(() => XDatabase.Open(path, VehicleSelectionProvider.XTableNames.X_Trucks).GetAllBrands());
            VehicleSelectionProvider provider = XDatabase.Open(path, VehicleSelectionProvider.XTableNames.CdpPro);
            // Brands 11, 17 and 64 remain, because NON_EU removes only equipment 1701120101010102,
            // which is checked below.
            Assert.Equal(3, provider.GetAllBrands().Count);
            Assert.NotNull(provider.GetEquipmentFromID("1701120101010101"));
            Assert.Null(provider.GetEquipmentFromID("1701120101010102"));
            using (DbDataReader reader = provider.ExecuteFor_ExecuteThisQueryPlease("SELECT * FROM Xxxxxxxx_CDPPro"))
            {
                // After DropUnwantedColumns, the renamed table queried here has eleven columns.
                Assert.Equal(11, reader.FieldCount);
            }
        }

        [Fact]
        public void FiltersAndCleanUpsRemoveTheirRows()
        {
            string path = CreateCarsAndTrucks();
            VehicleSelectionProvider provider = XDatabase.Open(path, VehicleSelectionProvider.XTableNames.X_Cars);
            using (XPrepare prepare = Connect(path))
            {
                prepare.ApplyFilters(XPrepare.XTableFilters.CDPPlus);
                // CDPPlus removes none of the six Cars equipments.
                Assert.Equal(6, provider.GetAllEquipments().Count);

                prepare.ApplyFilters(XPrepare.XTableFilters.CDPPro);
                // CDPPro drops 1701120101020101, which has a parallel protocol but no OBD entry,
                // and clears Par_Prot on the equipments it keeps.
                Assert.Equal(new[] { "1101120101010101", "1701120101010101", "1701120101010102", "1701120102010101", "6401120101010101" }, Ids(provider.GetAllEquipments()));
                Assert.Equal(string.Empty, provider.GetEquipmentFromID("1701120101010101").Par_Prot);

                prepare.CleanUpEmptyPaths(true);
                // With true, the system that this drop left empty is removed, but engine
                // 1701120101 stays because it still has another system.
                Assert.Null(provider.GetSystemFromID("170112010102"));
                Assert.NotNull(provider.GetEngineFromID("1701120101"));

                prepare.ApplyFilters(XPrepare.XTableFilters.NOT_CDPPLUS);
                prepare.ApplyFilters(XPrepare.XTableFilters.NA);
                // NA removes brand 11, and NOT_CDPPLUS removes the exclusive engine while its
                // equipment is still present.
                Assert.Equal(new[] { "17", "64" }, Ids(provider.GetAllBrands()));
                Assert.Null(provider.GetEngineFromID("1701120102"));
                Assert.NotNull(provider.GetEquipmentFromID("1701120102010101"));

                prepare.CleanUpEmptyPaths(false);
                // With false, the rows whose parents are gone are removed: the orphaned equipment
                // and model 1101 of the removed brand.
                Assert.Null(provider.GetEquipmentFromID("1701120102010101"));
                Assert.Null(provider.GetModelFromID("1101"));
                Assert.Equal(new[] { "1701120101010101", "1701120101010102", "6401120101010101" }, Ids(provider.GetAllEquipments()));

                prepare.ApplyFilters(XPrepare.XTableFilters.ONLY_GWM_BRAND);
                Assert.Equal(new[] { "64" }, Ids(provider.GetAllBrands()));
            }
        }

        [Fact]
        public void NewPasswordReplacesTheDefaultOne()
        {
            string path = CreateCarsAndTrucks();
            using (XPrepare prepare = Connect(path))
            {
                prepare.SetNewPasswordOnDatabase(path, "product");
            }

            // After SetNewPasswordOnDatabase, the default password no longer opens the file, while
            // the new one opens all three brands.
            Assert.ThrowsAny<DbException>(() => XDatabase.Open(path, VehicleSelectionProvider.XTableNames.X_Cars));
            Assert.Equal(3, XDatabase.Open(path, VehicleSelectionProvider.XTableNames.X_Cars, "product").GetAllBrands().Count);
        }
    }
}
