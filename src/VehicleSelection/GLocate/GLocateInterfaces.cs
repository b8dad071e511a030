/*
 * Declares lookups for vehicle brands, models and years that return the shared vehicle interfaces.
 * Models are listed by a brand number and years by a model number, and each level also offers
 * single lookup and existence checks by string identifier.
 */
using System.Collections.Generic;
using MelbeBex.Common.External.VehicleSelection.Interfaces;

namespace MelbeBex.Common.External.VehicleSelection.GLocate
{
    public interface IGLocateDataProvider
    {
    }

    public interface IBrandsProvider
    {
        IList<IVehicleBrand> GetBrands();
        IVehicleBrand GetBrandByBrandId(string brandId);
        bool BrandExists(string brandId);
    }

    public interface IModelsProvider
    {
        IList<IVehicleModel> GetModelsByBrandNr(string brandNr);
        IVehicleModel GetModelByModelNr(string modelNr);
        bool ModelExists (string modelNr);
    }

    public interface IYearsProvider
    {
        IList<IVehicleYear> GetYearsByModelNr(string modelNr);
        IVehicleYear GetYearByYearId(string yearId);
        bool YearExists (string yearId);
    }

}
