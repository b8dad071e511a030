/*
 * Tests that a custom list of Mmod rows takes the place of the X database as the source of the
 * vehicle selection provider's answers, and that validating such a list reports conflicting values
 * and repeated rows. Each test opens a provider on a database holding the one equipment
 * "1101120101010101". It then sets a custom list built by Row and asserts on what the provider
 * returns. The first test ends by clearing the list and expecting the database's brand again.
 */
using System.Collections.Generic;
using System.Linq;
using MelbeBex.Common.External.VehicleSelection;
using Xunit;

namespace MelbeBex.Tests
{
    public class CustomMmodTests
    {
        /// <summary>
        /// Every level's number is a prefix of the 16-character xxxxNr: "1701120101010102" gives
        /// MaerkeNr "17", ModellNr "1701", AarNr "170112", SystypNr "17011201", Systyp "01" from
        /// characters 6–7, and xxxx "Equipment 02". An xxxxNr shorter than 14 characters makes
        /// Substring throw.
        /// </summary>
        private static VehicleSelectionProvider.Mmod Row(string xxxxNr, string modell, string obd1)
        {
            return new VehicleSelectionProvider.Mmod
            {
                MaerkeNr = xxxxNr.Substring(0, 2), Maerke = VehicleBrand.GetBrandName(xxxxNr.Substring(0, 2)),
                ModellNr = xxxxNr.Substring(0, 4), Modell = modell,
                AarNr = xxxxNr.Substring(0, 6), Aar = "2012",
                SystypNr = xxxxNr.Substring(0, 8), Systyp = xxxxNr.Substring(6, 2),
                xNr = xxxxNr.Substring(0, 10), x = "Engine", Pkt_x = "", Volym = "1.2",
                xxNr = xxxxNr.Substring(0, 12), xx = "System", Pkt_xx = "", Pkt_xxd = "",
                xxxNr = xxxxNr.Substring(0, 14), xxx = "Gearbox",
                xxxxNr = xxxxNr, xxxx = "Equipment " + xxxxNr.Substring(14),
                Par_Prot = "", Blink_Prot = "", OBD1_Prot = obd1, OBD2_Prot = "", ECU_Par = "", ECU_Blink = "", ECU_OBD = "", NON_EU = ""
            };
        }

        [Fact]
        public void TheProviderAnswersFromTheCustomMmod()
        {
            VehicleSelectionProvider provider = XDatabase.CreateAndOpen(XDatabase.Equipment("1101120101010101"));
            // Both rows share every prefix up to xxxNr, so each level above the equipment has
            // exactly one entry, which the Assert.Single calls below rely on.
            provider.SetupCustomMmod(new List<VehicleSelectionProvider.Mmod>
            {
                Row("1701120101010102", "Golf", "12_1"),
                Row("1701120101010101", "Golf", "80_2_97_33"),
            });

            VehicleBrand brand = Assert.Single(provider.GetBrands());
            VehicleYear year = provider.GetYearFromName("2012", provider.GetModelFromName("Golf", brand));
            VehicleEngine engine = Assert.Single(provider.GetEngines(Assert.Single(provider.GetSystemTypes(year, false))));
            VehicleGearbox gearbox = Assert.Single(provider.GetGearboxes(Assert.Single(provider.GetSystems(engine))));
            Assert.Equal(new[] { "Equipment 01", "Equipment 02" }, provider.GetEquipments(gearbox).Select(e => e.Text));
            Assert.Equal("12_1", provider.GetEquipmentFromID("1701120101010102").OBD1_Prot);
            Assert.Equal(new[] { "12_1", "80_2_97_33" }, provider.GetOBDProtocolNamesFromCarSelectionPart(year));
            Assert.Equal(new[] { "Equipment 02", "Equipment 01" }, provider.GetDistinctValuesFromFieldInEquipmentBasedOnCarSelectionPart("xxxx", year));
            Assert.Equal(new[] { "1701120101010102;12_1", "1701120101010101;80_2_97_33", "1701120101010101;80_2_97_33;ID007D", "1701120101010101;80_2_97_33;ID007E" },
                provider.ExecuteFor_GetAllProtocolsReferedToInVS_NEW(VehicleSelectionProtocolType.OBD1_Prot));

            // Passing null clears the custom list, so the brand comes from the database's "11"
            // equipment again.
            provider.SetupCustomMmod(null);
            Assert.Equal("Opel/Vauxhall", Assert.Single(provider.GetBrands()).Maerke);
        }

        [Fact]
        public void ValidationFindsConflictsAndDuplicateRows()
        {
            VehicleSelectionProvider provider = XDatabase.CreateAndOpen(XDatabase.Equipment("1101120101010101"));
            // Number 1701 carries "Golf" on two rows and "Golf Plus" on one, hence the counts [2]
            // and [1]. The first and third rows are identical, so the duplicate check reports that
            // xxxxNr once.
            provider.SetupCustomMmod(new List<VehicleSelectionProvider.Mmod>
            {
                Row("1701120101010101", "Golf", "12_1"),
                Row("1701120101010102", "Golf Plus", "12_1"),
                Row("1701120101010101", "Golf", "12_1"),
            });

            List<VehicleSelectionProvider.ResultOfUniquenessCheck> results = provider.ValidateCustomMmod_All();
            VehicleSelectionProvider.ResultOfUniquenessCheck result = Assert.Single(results);
            Assert.Equal("Modell", result.FieldName);
            Assert.Equal("1701", result.ID);
            Assert.Equal(new[] { "1701 | Golf [2]", "1701 | Golf Plus [1]" }, result.LocationInfo.Select(l => l.ToString()));
            Assert.Contains("1701 har flera värden (2 st) på Modell", VehicleSelectionProvider.ResultsOfUniquenessTestsToString(results));
            Assert.Equal(new[] { "1701120101010101" }, provider.ValidateCustomMmod_CheckForDublicateRows());
        }
    }
}
