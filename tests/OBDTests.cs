/*
 * Checks VehicleSelectionProvider's OBD queries over the database built by CreateAndOpen, where
 * protocol-to-function tables tie protocols to adjustment, coding and test functions. Every test
 * builds and opens a new database, so nothing carries over between tests. Read turns each returned
 * data reader into sorted, semicolon-joined rows, so reader results compare as string arrays. The
 * tests cover merging a year's functions, protocol and equipment lookups for one selection, and
 * listing every protocol of one type.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using MelbeBex.Common.External.VehicleSelection;
using MelbeBex.Common.Protocol;
using Xunit;

namespace MelbeBex.Tests
{
    public class OBDTests
    {
        /// <summary>
        /// E1, E2, E3 and Scan share the first six digits 170112, so they are in one year; Scan has
        /// 14 in digits seven and eight, and OtherYear differs only in the year digits.
        /// </summary>
        private const string E1 = "1701120101010101", E2 = "1701120101010102", E3 = "1701120101010103", Scan = "1701121401010101", OtherYear = "1701130101010101";

        /// <summary>
        /// Year 170112: two equipments on 12_1 (one with ECU_OBD "ECM", one also parallel), one on the ISI protocol 80_2_97_33
        /// and a scan equipment with no protocol; year 170113 on 12_1; year 170115 with no protocol.
        /// 12_1 has adjustment 3918 and coding 4285, 80_2_97_33 has test 14062.
        /// </summary>
        private static VehicleSelectionProvider CreateAndOpen()
        {
            string path = XDatabase.NewPath();
            // The last equipment, alone in year 170115, has no protocol, which is why
            // MightHaveOBDFunctions answers false for that year.
            XDBCreator creator = XDatabase.Create(path,
                XDatabase.Equipment(E1, "12_1", "", "ECM"),
                XDatabase.Equipment(E2, "80_2_97_33"),
                XDatabase.Equipment(E3, "12_1", "P1"),
                XDatabase.Equipment(Scan),
                XDatabase.Equipment(OtherYear, "12_1"),
                XDatabase.Equipment("1701150101010101"));
            creator.CreateOBDProtocolInfoTables();
            creator.InsertOBDProtocolToFunction("OBDProtocolToAdjustment", new List<XDBCreator.OBDProtocolToOBDFunction> { new XDBCreator.OBDProtocolToOBDFunction { OBD1_Prot = "12_1", Function = 3918, pFunction = "A", HelpID = 7 } });
            creator.InsertOBDProtocolToFunction("OBDProtocolToCoding", new List<XDBCreator.OBDProtocolToOBDFunction> { new XDBCreator.OBDProtocolToOBDFunction { OBD1_Prot = "12_1", Function = 4285 } });
            creator.InsertOBDProtocolToFunction("OBDProtocolToTest", new List<XDBCreator.OBDProtocolToOBDFunction> { new XDBCreator.OBDProtocolToOBDFunction { OBD1_Prot = "80_2_97_33", Function = 14062, pFunction = "T" } });
            // Entries take the form protocol;function; only 3918 on 12_1 is listed, so 4285 on the
            // same protocol is not new.
            creator.CreateFunctionNewsTable(new List<string> { "12_1;3918" });
            creator.CloseConnectionToDB(true);
            return XDatabase.Open(path, VehicleSelectionProvider.XTableNames.X_Cars);
        }

        /// <summary>
        /// Reads every column with GetString, joins each row's columns with ';' and sorts the rows,
        /// so callers can compare results without relying on row order; the reader passed in is
        /// disposed here.
        /// </summary>
        private static List<string> Read(DbDataReader reader)
        {
            List<string> values = new List<string>();
            using (reader)
            {
                while (reader.Read())
                {
                    values.Add(string.Join(";", Enumerable.Range(0, reader.FieldCount).Select(reader.GetString)));
                }
            }
            values.Sort();
            return values;
        }

        [Fact]
        public void FunctionsOfAYearAreMergedByTextAndSorted()
        {
            VehicleSelectionProvider provider = CreateAndOpen();

            List<OBDFunction> functions = provider.GetOBDFunctionsFromYear(provider.GetYearFromID("170112"));

            // E1 and E3 both carry 12_1, so the adjustment and coding rows each arrive twice and
            // are merged by text into one function with two locations; with the test on 80_2_97_33
            // that makes three functions, ordered by text.
            Assert.Equal(new[] { "Diesel", "Gasoline", "Suspension" }, functions.Select(f => f.Text));
            Assert.Equal(new[] { typeof(WRFunction), typeof(AdjustFunction), typeof(AdjustTestFunction) }, functions.Select(f => f.GetType()));
            Assert.Equal(new[] { false, false, true }, functions.Select(f => f.IsFromISI));
            Assert.Equal(new[] { E1, E3 }, functions[1].Locations.Select(l => l.vsPath).OrderBy(p => p));
            // Each merged location points back to the function it was merged into.
            Assert.All(functions[1].Locations, l => Assert.Same(functions[1], l.ParentFunction));
            // The HelpID set on the 12_1 adjustment row reaches both of its locations.
            Assert.Equal(new[] { 7, 7 }, functions[1].Locations.Select(l => l.HelpID));
            Assert.Equal("80_2_97_33", Assert.Single(functions[2].Locations).OBD1_Prot);

            Assert.True(provider.IsOBDFunctionNew("12_1", 3918));
            Assert.False(provider.IsOBDFunctionNew("12_1", 4285));
        }

        [Fact]
        public void ProtocolQueriesAnswerForOneSelection()
        {
            VehicleSelectionProvider provider = CreateAndOpen();
            VehicleYear year = provider.GetYearFromID("170112");

            // The list form and the reader form give the same distinct protocols; Scan, with no
            // protocol, adds none.
            Assert.Equal(new[] { "12_1", "80_2_97_33" }, provider.GetOBDProtocolNamesFromCarSelectionPart(year).OrderBy(p => p));
            Assert.Equal(new[] { "12_1", "80_2_97_33" }, Read(provider.ExecuteFor_GetOBDProtocolNamesFromCarSelectionPart(year)));
            // This lookup is not limited to one year: OtherYear, in year 170113, is listed too.
            Assert.Equal(new[] { E1, E3, OtherYear }, provider.GetEquipmentIDsFromProtocolName("12_1").OrderBy(p => p));
            // A null ECU_OBD value leaves the three equipments that have a protocol, while "ECM"
            // keeps only E1.
            Assert.Equal(3, provider.GetVehicleEquipmentsWithOBDFromCarSelectionPart(year, null).Count);
            Assert.Equal(E1, Assert.Single(provider.GetVehicleEquipmentsWithOBDFromCarSelectionPart(year, "ECM")).ID);
            Assert.Equal(3, provider.GetVehicleEquipmentsWithOBDFromCarSelectionPartCount(year, null));
            Assert.Equal(1, provider.GetVehicleEquipmentsWithOBDFromCarSelectionPartCount(year, "ECM"));
            Assert.Equal(new[] { "ECM" }, provider.GetDistinctValuesFromFieldInEquipmentBasedOnCarSelectionPart("ECU_OBD", year));
            Assert.True(provider.MightHaveOBDFunctions(year));
            Assert.False(provider.MightHaveOBDFunctions(provider.GetYearFromID("170115")));
            // One row per equipment with its protocol; Scan is absent because it has no protocol.
            Assert.Equal(new[] { E1 + ";12_1", E2 + ";80_2_97_33", E3 + ";12_1" }, Read(provider.ExecuteFor_GetOBDFunctionsFromYear(year)));
            Assert.Equal(new[] { E2 + ";80_2_97_33" }, Read(provider.ExecuteFor_GetOBDFunctionsFromSelection(provider.GetEquipmentFromID(E2))));

            // Scan equipments come with or without a protocol.
            Dictionary<string, string> protocols = provider.GetEquipmentsAndProtocols();
            // Keys span all years, and Scan is listed with an empty string; the year-170115
            // equipment has no protocol and is not scan, so it is left out.
            Assert.Equal(new[] { E1, E2, E3, Scan, OtherYear }, protocols.Keys.OrderBy(k => k));
            Assert.Equal(string.Empty, protocols[Scan]);
            Assert.Equal(new Dictionary<string, string> { { E3, "P1" } }, provider.GetEquipmentsAndProtocolsParallel());
        }

        [Fact]
        public void AllProtocolsOfATypeAreListedWithTheISIAddresses()
        {
            VehicleSelectionProvider provider = CreateAndOpen();

            Assert.Equal(new[] { "12_1", "80_2_97_33" }, Read(provider.ExecuteFor_GetAllProtocolsReferedToInVS(VehicleSelectionProtocolType.OBD1_Prot)));
            Assert.Equal(new[] { "ECM" }, Read(provider.ExecuteFor_GetAllProtocolsReferedToInVS(VehicleSelectionProtocolType.ECU_OBD)));
            Assert.Equal(new[] { E1 + ";ECM" }, provider.ExecuteFor_GetAllProtocolsReferedToInVS_NEW(VehicleSelectionProtocolType.ECU_OBD));
            // E2 gives three rows: its protocol alone and twice more with an address appended;
            // every other equipment gives one row.
            Assert.Equal(
                new[] { E1 + ";12_1", E2 + ";80_2_97_33", E2 + ";80_2_97_33;ID007D", E2 + ";80_2_97_33;ID007E", E3 + ";12_1", OtherYear + ";12_1" },
                provider.ExecuteFor_GetAllProtocolsReferedToInVS_NEW(VehicleSelectionProtocolType.OBD1_Prot).OrderBy(p => p));
        }
    }
}
