/*
 * Builds a cars database holding two equipments of brand 17 and checks that
 * GLocateVehicleSelectionProvider, opened on its path and password, lists brands, models and years
 * from it, finds each by ID, and answers the exists checks false for IDs not in the tables.
 */
using System.Linq;
using MelbeBex.Common.External.VehicleSelection;
using Xunit;

namespace MelbeBex.Tests
{
    public class GLocateTests
    {
        [Fact]
        public void BrandsModelsAndYearsComeFromTheCarsTables()
        {
            string path = XDatabase.NewPath();
            XDatabase.Create(path, XDatabase.Equipment("1701120101010101"), XDatabase.Equipment("1702080101010101")).CloseConnectionToDB(true);

            GLocateVehicleSelectionProvider gLocate = new GLocateVehicleSelectionProvider(path, XDatabase.Password);

            Assert.Equal("Volkswagen", Assert.Single(gLocate.GetBrands()).Maerke);
            Assert.Equal("Volkswagen", gLocate.GetBrandByBrandId("17").ToString());
            Assert.False(gLocate.BrandExists("99"));
            // The two equipment IDs start 1701 and 1702, so brand 17 holds two models; the sort
            // makes the check independent of return order.
            Assert.Equal(new[] { "1701", "1702" }, gLocate.GetModelsByBrandNr("17").Select(m => m.ID).OrderBy(id => id));
            Assert.Equal("Model 1702", gLocate.GetModelByModelNr("1702").Modell);
            Assert.False(gLocate.ModelExists("9999"));
            Assert.Equal("2008", Assert.Single(gLocate.GetYearsByModelNr("1702")).Text);
            Assert.Equal("1701", gLocate.GetYearByYearId("170112").ModellNr);
            Assert.True(gLocate.YearExists("170208"));
            Assert.False(gLocate.YearExists("999999"));
        }
    }
}
