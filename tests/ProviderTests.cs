/*
 * Checks VehicleSelectionProvider's browsing, lookups and listings over a six-equipment cars
 * database, the sort orders of system types and engines, and the news flags. Browsing passes each
 * level's object to the call for the next level, from brand down to equipment. The last test shows
 * the provider's two guard checks: a disposed provider refuses with one message, and one set up
 * with a database but no table names refuses with another.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Runtime.Loader;
using System.Threading.Tasks;
using MelbeBex.Common.External.VehicleSelection;
using Xunit;

namespace MelbeBex.Tests
{
    public class ProviderTests
    {
        /// <summary>
        /// Counts in EverythingIsListed follow from these IDs' distinct prefixes: models 1101, 1701
        /// and 1702; system types 11011201, 17011201, 17011214 and 17021201; and, since
        /// 1701120101010101 and 1701120101010102 share their first 14 digits, five engines, systems
        /// and gearboxes but six equipments.
        /// </summary>
        private static VehicleSelectionProvider CreateAndOpen()
        {
            return XDatabase.CreateAndOpen(
                XDatabase.Equipment("1101120101010101"),
                XDatabase.Equipment("1701120101010102"),
                XDatabase.Equipment("1701120101010101"),
                XDatabase.Equipment("1701121401010101"),
                XDatabase.Equipment("1701120102010101"),
                XDatabase.Equipment("1702120101010101"));
        }

        [Fact]
        public void BrowseGoesFromABrandToAnEquipment()
        {
            VehicleSelectionProvider provider = CreateAndOpen();

            Assert.Equal(new[] { "Opel/Vauxhall", "Volkswagen" }, provider.GetBrands().Select(b => b.Maerke));
            // Index 1 is brand 17, going by the brand order asserted above.
            VehicleBrand brand = provider.GetAllBrands()[1];
            VehicleModel model = provider.GetModelFromName("Model 1701", brand);
            VehicleYear year = provider.GetYearFromName("2012", model);
            List<VehicleSystemType> systemTypes = provider.GetSystemTypes(year, false);
            // The scan type, code 14, is listed before the code-01 type despite its larger code;
            // the sort test below shows the same rule.
            Assert.Equal(new[] { "Scan", "Gasoline" }, systemTypes.Select(s => s.Text));
            List<VehicleEngine> engines = provider.GetEngines(systemTypes[1]);
            Assert.Equal(new[] { "Engine 1701120101", "Engine 1701120102" }, engines.Select(e => e.Text));
            VehicleSystem system = Assert.Single(provider.GetSystems(engines[0]));
            VehicleGearbox gearbox = Assert.Single(provider.GetGearboxes(system));
            // Both equipments share this gearbox and differ only in their last two digits; the
            // sort makes the check independent of return order.
            Assert.Equal(new[] { "Equipment 1701120101010101", "Equipment 1701120101010102" }, provider.GetEquipments(gearbox).Select(e => e.Text).OrderBy(t => t));
        }

        [Fact]
        public void ScanSystemTypesAndAllowedEnginesSortFirstAndGenericOBDEnginesLast()
        {
            CreateAndOpen();

            List<VehicleSystemType> systemTypes = new List<VehicleSystemType> { new VehicleSystemType("170113", "17011314", "14"), new VehicleSystemType("170112", "17011201", "01"), new VehicleSystemType("170112", "17011214", "14") };
            systemTypes.Sort();
            // Both code-14 types come before the code-01 type, with 17011214 ahead of 17011314.
            Assert.Equal(new[] { "17011214", "17011314", "17011201" }, systemTypes.Select(s => s.ID));
            Assert.Equal(0, systemTypes[0].CompareTo(systemTypes[0]));

            // Every engine gets system type 17011201 and uses id as both ID and name; a generic
            // engine takes description 73862, the value that makes IsGenericOBD true in the text
            // tests.
            Func<string, bool, bool, VehicleEngine> engine = (id, generic, allowed) => new VehicleEngine("17011201", id, id, generic ? 73862 : 0, "", "") { IsAllowed = allowed };
            List<VehicleEngine> engines = new List<VehicleEngine> { engine("A", true, false), engine("B", false, false), engine("C", true, true), engine("D", false, true), engine("E", true, true) };
            engines.Sort();
            // Allowed engines come before disallowed ones, and within each group non-generic
            // before generic; C and E, equal on both flags, come out in ID order.
            Assert.Equal(new[] { "D", "C", "E", "B", "A" }, engines.Select(e => e.ID));
            Assert.Equal(0, engines[1].CompareTo(engines[1]));
            // The comparison gives exactly -1 for a disallowed non-generic engine against a
            // disallowed generic one.
            Assert.Equal(-1, engines[3].CompareTo(engines[4]));
        }

        [Fact]
        public void PartsAreFoundByIdAndByName()
        {
            VehicleSelectionProvider provider = CreateAndOpen();

            Assert.Equal("Volkswagen", provider.GetBrandFromID("17").Maerke);
            Assert.Equal("Model 1701", provider.GetModelFromID("1701").Modell);
            Assert.Equal("2012", provider.GetYearFromID("170112").Aar);
            Assert.Equal("14", provider.GetSystemTypeFromID("17011214").Systyp);
            Assert.Equal("Engine 1701120101", provider.GetEngineFromID("1701120101").EngineName);
            Assert.Equal("System 170112010101", provider.GetSystemFromID("170112010101").SubsystemName);
            Assert.Equal("Gearbox 17011201010101", provider.GetGearboxFromID("17011201010101").GearboxName);
            Assert.Equal("Equipment 1701120101010101", provider.GetEquipmentFromID("1701120101010101").EquipmentName);
            // FromID builds a part from an ID alone; VehicleBrand.FromID keeps only the first two
            // digits of a full equipment ID.
            Assert.Equal("1701120101010101", VehicleEquipment.FromID("1701120101010101").ID);
            Assert.Equal("17011201010101", VehicleGearbox.FromID("17011201010101").ID);
            Assert.Equal("17", VehicleBrand.FromID("1701120101010101").ID);
            // A 16-digit equipment ID given to GetGearboxFromID still finds the gearbox of its
            // first 14 digits.
            Assert.Equal("Gearbox 17011201010101", provider.GetGearboxFromID("1701120101010101").GearboxName);
            // An unknown ID and a null ID both give null rather than an exception.
            Assert.Null(provider.GetBrandFromID("99"));
            Assert.Null(provider.GetEquipmentFromID(null));

            Assert.Equal("11", provider.GetBrandFromName("Opel/Vauxhall").ID);
            VehicleSystemType systemType = provider.GetSystemTypeFromID("17011201");
            Assert.Equal("1701120102", provider.GetEngineFromName("Engine 1701120102", systemType).ID);
            // "0102" finds engine 1701120102 of model 1701, while "nothing" matches no engine and
            // adds no entry.
            Assert.Equal(new[] { "1701120102" }, provider.GetEnginesOnModelWithNames("1701", new List<string> { "0102", "nothing" }).Select(e => e.ID));
            Assert.Empty(provider.GetEnginesOnModelWithNames("1701", new List<string>()));
        }

        [Fact]
        public void EverythingIsListed()
        {
            VehicleSelectionProvider provider = CreateAndOpen();

            Assert.Equal(3, provider.GetAllModels().Count);
            Assert.Equal(3, provider.GetAllYears().Count);
            Assert.Equal(4, provider.GetAllSystemTypes().Count);
            Assert.Equal(5, provider.GetAllEngines().Count);
            Assert.Equal(5, provider.GetAllSystems().Count);
            Assert.Equal(5, provider.GetAllGearboxes().Count);
            Assert.Equal(6, provider.GetAllEquipments().Count);
            // Eight tables, one per level from brand to equipment, each name with one more x than
            // the last.
            Assert.Equal(new[] { "X_Cars", "Xx_Cars", "Xxx_Cars", "Xxxx_Cars", "Xxxxx_Cars", "Xxxxxx_Cars", "Xxxxxxx_Cars", "Xxxxxxxx_Cars" }, provider.GetCurrentXTableNames());
            // Raw SQL runs against the same database; Xx_Cars holds the models, and brand 17 has
            // two, 1701 and 1702.
            using (DbDataReader reader = provider.ExecuteFor_ExecuteThisQueryPlease("SELECT COUNT(*) FROM Xx_Cars WHERE MaerkeNr = '17'"))
            {
                Assert.True(reader.Read());
                Assert.Equal(2, reader.GetInt32(0));
            }

            // Lists and locked look-ups share the provider's one command: from two threads at once, each still gets its own answer.
            Parallel.For(0, 4000, i =>
            {
                if (i % 2 == 0) Assert.Equal(3, provider.GetAllModels().Count);
                else Assert.Equal("System 170112010101", provider.GetSystemFromID("170112010101").SubsystemName);
            });
        }

        [Fact]
        public void NewsComeFromXNewsUnlessOverridden()
        {
            string path = XDatabase.NewPath();
            XDBCreator creator = XDatabase.Create(path, XDatabase.Equipment("1701120101010101"), XDatabase.Equipment("1101120101010101"));
            // Marks equipment 1701120101010101 as new; its brand, 17, is then new while brand 11
            // is not.
            creator.CreateNewsTable(new List<string> { "1701120101010101;1" });
            creator.CloseConnectionToDB(true);
            VehicleSelectionProvider provider = XDatabase.Open(path, VehicleSelectionProvider.XTableNames.X_Cars);

            // Brands come back as 11 then 17, so only brand 17 is new.
            Assert.Equal(new[] { false, true }, provider.GetBrands().Select(b => b.IsNew));
            Assert.True(provider.GetEquipmentFromID("1701120101010101").IsNew);
            // A brand that is only new does not count as changed.
            Assert.False(provider.HasChanged(provider.GetBrandFromID("17")));

            // The override replaces the news table's list instead of adding to it, so brand 17
            // stops being new once only brand 11's equipment is listed.
            provider.OverrideIsNew(new List<string> { "1101120101010101" });
            Assert.Equal(new[] { true, false }, provider.GetBrands().Select(b => b.IsNew));
        }

        [Fact]
        public void ChecksRefuseAProviderWithoutDatabaseOrTables()
        {
            VehicleSelectionProvider provider = CreateAndOpen();
            // After Dispose the provider has no database connection, so the next call fails its
            // connection check.
            provider.Dispose();
            Assert.Equal("Please setup VehicleSelection with a database connection before running this operation",
                Assert.Throws<InvalidOperationException>(() => provider.GetAllBrands()).Message);

            // The tables' check, on a provider of its own that has a connection and no table names.
            string path = XDatabase.NewPath();
            XDatabase.Create(path, XDatabase.Equipment("1701120101010101")).CloseConnectionToDB(true);
            // A collectible load context gives a second copy of the assembly, so the provider from
            // its GetInstance shares no static state with the one the other tests set up.
            AssemblyLoadContext context = new AssemblyLoadContext("fresh provider", true);
            Type type = context.LoadFromAssemblyPath(typeof(VehicleSelectionProvider).Assembly.Location).GetType(typeof(VehicleSelectionProvider).FullName);
            object fresh = type.GetMethod("GetInstance").Invoke(null, null);
            type.GetMethod("SetupSQLCEEdition").Invoke(fresh, new object[] { path, XDatabase.Password });
            // Invoke wraps what the method throws in TargetInvocationException, so the check's
            // InvalidOperationException is found as the inner exception.
            Exception error = Assert.Throws<TargetInvocationException>(() => type.GetMethod("GetAllBrands").Invoke(fresh, null)).InnerException;
            Assert.Equal("X-Tables are not set. please set TableNames before calling operation", Assert.IsType<InvalidOperationException>(error).Message);
            ((IDisposable)fresh).Dispose();
            // Unloading lets the context and its copy of the assembly be collected once nothing
            // refers to them.
            context.Unload();
        }
    }
}
