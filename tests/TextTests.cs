/*
 * Checks the display text of vehicle parts, built from the system type descriptions, from
 * description IDs and from constructor values, along with brand names and the SQL insert commands
 * the parts write.
 */
using MelbeBex.Common.External.VehicleSelection;
using Xunit;

namespace MelbeBex.Tests
{
    public class TextTests
    {
        [Fact]
        public void SystemTypesAreDescribedFromTheLanguageDatabase()
        {
            VehicleSelectionProvider provider = VehicleSelectionProvider.GetInstance();

            // Codes "1" and "04" are both found, while "02" and the unknown "99" give the empty
            // string rather than null or an exception.
            Assert.Equal("Gasoline", provider.GetSystemTypeDescription("1"));
            Assert.Equal("Diesel", provider.GetSystemTypeDescription("04"));
            Assert.Equal("EV", provider.GetSystemTypeDescription("15"));
            Assert.Equal(string.Empty, provider.GetSystemTypeDescription("02"));
            Assert.Equal(string.Empty, provider.GetSystemTypeDescription("99"));
        }

        [Fact]
        public void APartsTextComesFromItsDescriptionIdWhereItHasOne()
        {
            // Description 0 keeps the given name; a non-zero description replaces a system's or
            // gearbox's name outright but is appended in parentheses on equipment and year.
            Assert.Equal("Engine management", new VehicleSystem("1701120101", "170112010101", "Engine management", 0, "", "").Text);
            Assert.Equal("Gasoline", new VehicleSystem("1701120101", "170112010101", "GASOLINE ", 3918, "", "").Text);
            Assert.Equal("Bosch (Gasoline)", new VehicleEquipment("17011201010101", "1701120101010101", "Bosch", 3918, "", "", "", "", "", "", "").Text);
            Assert.Equal("Diesel", new VehicleGearbox("170112010101", "17011201010101", "Manual", 4285).Text);
            // The year text shows 2012, taken from the ID 170112 rather than from the "42" passed
            // in.
            Assert.Equal("2012 (Diesel)", new VehicleYear("1701", "170112", "42", 4285).Text);
            // A year name of T followed by a description ID shows that description in brackets.
            Assert.Equal("[Gasoline]", new VehicleYear("1701", "170112", "T3918", 0).Text);

            // Description 73862 makes the engine generic OBD: its text is bracketed and its volume
            // reads back empty.
            VehicleEngine generic = new VehicleEngine("17011201", "1701120101", "OBD", 73862, "", "X");
            Assert.True(generic.IsGenericOBD);
            Assert.Equal("[Generic OBD]", generic.Text);
            Assert.Equal("", generic.Volym);
            VehicleEngine engine = new VehicleEngine("17011201", "1701120101", "Engine", 4285, "", "1,6");
            Assert.Equal("Engine (Diesel)", engine.Text);
            // The volume "1,6", written with a decimal comma, prints as 1.6L.
            Assert.Equal("Engine 1.6L", engine.ToShortStringWithVolume());
        }

        [Fact]
        public void BrandsAndInsertCommandsAreWritten()
        {
            // Brand names come from the brand number, with "Unknown brand" for a number that has
            // none; brand 04 reads back with the accented name even when built with the plain one.
            Assert.Equal("Citroën", VehicleBrand.GetBrandName("4"));
            Assert.Equal("Unknown brand", VehicleBrand.GetBrandName("99"));
            Assert.True(new VehicleBrand("17", "Volkswagen").IsVAG);
            Assert.False(new VehicleBrand("11", "Opel").IsVAG);
            Assert.Equal("Citroën", new VehicleBrand("04", "Citroen").Maerke);

            // Single quotes in values are doubled in the SQL text.
            Assert.Equal("INSERT INTO X VALUES ('17','Volks''wagen')", new VehicleBrand("17", "Volks'wagen").GetSQLInsertCommand("X"));
            VehicleEngine engine = new VehicleEngine("17011201", "1701120101", "Engine", 4285, "A", "1,6");
            // The engine volume's decimal comma becomes a point; the SBP variant writes the
            // display text where the plain one writes the raw name.
            Assert.Equal("INSERT INTO Xxxxx VALUES ('17011201','1701120101','Engine',4285,'A','1.6')", engine.GetSQLInsertCommand("Xxxxx"));
            Assert.Equal("INSERT INTO Xxxxx VALUES ('17011201','1701120101','Engine (Diesel)',4285,'A','1.6')", engine.GetSQLInsertCommandSBP("Xxxxx"));
        }
    }
}
