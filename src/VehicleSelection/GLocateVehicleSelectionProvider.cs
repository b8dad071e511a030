/*
 * Reads vehicle brands, models and years from a SQL Server Compact database. Each public lookup
 * builds a fixed SELECT with at most one parameter and passes it to a helper for that item type.
 * Each helper opens its own connection from ConnectionString, maps every row into a GLocate
 * object, and disposes everything before returning, so nothing is kept between calls. Single-item
 * lookups take the first mapped row, or null when the list is empty, and each Exists method tests
 * that result against null. Brands, models and years come from X_Cars, Xx_Cars and Xxx_Cars,
 * linked through MaerkeNr and ModellNr.
 */
using System.Collections.Generic;
using System.Data.SqlServerCe;
using MelbeBex.Common.External.VehicleSelection.GLocate;
using MelbeBex.Common.External.VehicleSelection.Interfaces;

namespace MelbeBex.Common.External.VehicleSelection
{
    public class GLocateVehicleSelectionProvider : IGLocateDataProvider, IBrandsProvider, IModelsProvider, IYearsProvider
    {
        /// <summary>
        /// Set once by a constructor; every query opens a new connection with it.
        /// </summary>
        public string ConnectionString { get; private set; }

        /// <summary>
        /// The path and password are inserted into the connection string as given, with no quoting.
        /// For example, path a.sdf and password p give "Data source=a.sdf;Password=p".
        /// </summary>
        public GLocateVehicleSelectionProvider(string pathToSdf, string password)
            : this( string.Format("Data source={0};Password={1}", pathToSdf, password))
        { }

        public GLocateVehicleSelectionProvider(string connectionString)            
        {
            ConnectionString = connectionString;
        }

        #region IBrandsProvider
        /// <summary>
        /// Returns every X_Cars row in the order the database yields them, since there is no ORDER
        /// BY. An empty table gives an empty list.
        /// </summary>
        public IList<IVehicleBrand> GetBrands()
        {
            return GetBrandsByQuery("SELECT MaerkeNr, Maerke FROM X_Cars");
        }
        #endregion

        #region IBrandProvider
        /// <summary>
        /// Runs the full single-brand query and is true when at least one row has this MaerkeNr.
        /// </summary>
        public bool BrandExists( string brandId )
        {
            return ( GetBrandByBrandId( brandId ) != null );
        }

        public IVehicleBrand GetBrandByBrandId( string brandId )
        {            
            const string query = @"SELECT MaerkeNr, Maerke FROM X_Cars WHERE MaerkeNr = @maerkeNr";
            // A new parameter object is built on each call because an ADO.NET parameter can belong
            // to only one command's collection at a time.
            var parameter = new SqlCeParameter("@maerkeNr", brandId);

            var list = GetBrandsByQuery(query, parameter);
            // When several rows share the MaerkeNr, only the first one read is returned.
            return (list.Count == 0) ? null : list[0];
        }
        #endregion

        #region IModelsProvider
        /// <summary>
        /// Returns all models with this MaerkeNr. Modell_Sort is read into each model, but the list
        /// is not ordered by it here.
        /// </summary>
        public IList<IVehicleModel> GetModelsByBrandNr(string brandNr)
        {
            const string query = @"SELECT MaerkeNr, ModellNr, Modell, Modell_Sort FROM Xx_Cars WHERE MaerkeNr = @maerkeNr";
            var parameter = new SqlCeParameter("@maerkeNr", brandNr);

            return GetModelsByQuery(query, parameter);
        }
        #endregion

        #region IModelProvider
        public bool ModelExists( string modelNr )
        {
            return ( GetModelByModelNr( modelNr ) != null );
        }

        public IVehicleModel GetModelByModelNr( string modelNr )
        {
            const string query = @"SELECT MaerkeNr, ModellNr, Modell, Modell_Sort FROM Xx_Cars WHERE ModellNr = @modelNr";
            var parameter = new SqlCeParameter("@modelNr", modelNr);

            var list = GetModelsByQuery(query, parameter);
            // When no row matches, null is returned, which is what ModelExists tests.
            return (list.Count == 0) ? null : list[0];
        }
        #endregion

        #region IYearsProvider
        /// <summary>
        /// Years are keyed by ModellNr. The fourth column, AarNr_descr_ID, becomes each year's sort
        /// number.
        /// </summary>
        public IList<IVehicleYear> GetYearsByModelNr(string modelNr)
        {
            const string query = @"SELECT ModellNr, AarNr, Aar, AarNr_descr_ID FROM Xxx_Cars WHERE ModellNr = @modelNr";
            var parameter = new SqlCeParameter("@modelNr", modelNr);

            return GetYearsByQuery(query, parameter);
        }
        #endregion

        #region IYearProvider
        public bool YearExists(string yearId)
        {
            return (GetYearByYearId(yearId) != null);
        }

        public IVehicleYear GetYearByYearId(string yearId)
        {
            // Matches on AarNr, so the yearId passed in must be an AarNr value.
            const string query = @"SELECT ModellNr, AarNr, Aar, AarNr_descr_ID FROM Xxx_Cars WHERE AarNr = @yearId";
            var parameter = new SqlCeParameter("@yearId", yearId);

            var list = GetYearsByQuery(query, parameter);
            return (list.Count == 0) ? null : list[0];
        }
        #endregion

        #region private helper methods
        private IList<IVehicleBrand> GetBrandsByQuery(string query)
        {
            // An empty array is passed, and the overload below skips adding parameters for it.
            return GetBrandsByQuery(query, new SqlCeParameter[] { });
        }

        /// <summary>
        /// The nested using blocks dispose the reader, then the command, then the connection, even
        /// if reading throws partway, in which case no partial list is returned.
        /// </summary>
        private IList<IVehicleBrand> GetBrandsByQuery(string query, params SqlCeParameter[] sqlCeParams)
        {
            var list = new List<IVehicleBrand>();

            using (var gLocateDb = new SqlCeConnection(ConnectionString))
            {
                gLocateDb.Open();
                using (var selectBrandsCommand = gLocateDb.CreateCommand())
                {
                    selectBrandsCommand.CommandText = query;
                    // The null check also covers a caller passing null directly as the params
                    // array.
                    if (sqlCeParams != null && sqlCeParams.Length > 0)
                    {
                        selectBrandsCommand.Parameters.AddRange(sqlCeParams);
                    }
                    using (var dataReader = selectBrandsCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // MaerkeNr is read without a null check, so it must not be NULL;
                            // GetString throws on a NULL column.
                            string brandNr = dataReader.GetString(0);
                            // A NULL brand name becomes an empty string instead of failing the
                            // row.
                            string brandText = dataReader.IsDBNull(1) ? string.Empty : dataReader.GetString(1);
                            list.Add(new GLocateBrand(brandNr, brandText));
                        }
                    }
                }
            }

            return list;
        }

        private IList<IVehicleModel> GetModelsByQuery(string query)
        {
            return GetModelsByQuery(query, new SqlCeParameter[] { });
        }

        private IList<IVehicleModel> GetModelsByQuery(string query, params SqlCeParameter[] sqlCeParams)
        {
            IList<IVehicleModel> list = new List<IVehicleModel>();

            using (var gLocateDb = new SqlCeConnection(ConnectionString))
            {
                gLocateDb.Open();
                using (var selectModelsCommand = gLocateDb.CreateCommand())
                {
                    selectModelsCommand.CommandText = query;
                    if (sqlCeParams != null && sqlCeParams.Length > 0)
                    {
                        selectModelsCommand.Parameters.AddRange(sqlCeParams);
                    }
                    using (var dataReader = selectModelsCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            // Only ModellNr in column 1 is required to be non-NULL. A NULL brand
                            // number or text becomes an empty string, and a NULL Modell_Sort
                            // becomes 0.
                            var maerkeNr = dataReader.IsDBNull(0) ? string.Empty : dataReader.GetString(0);
                            var modelNr = dataReader.GetString(1);
                            var modelText = dataReader.IsDBNull(2) ? string.Empty : dataReader.GetString(2);
                            var sortNr = dataReader.IsDBNull(3) ? 0 : dataReader.GetInt32(3);

                            list.Add(new GLocateModel(maerkeNr, modelNr, modelText, sortNr));
                        }
                    }
                }
            }

            return list;
        }


        private IList<IVehicleYear> GetYearsByQuery(string query)
        {
            return GetYearsByQuery(query, new SqlCeParameter[] { });
        }

        private IList<IVehicleYear> GetYearsByQuery(string query, params SqlCeParameter[] sqlCeParams)
        {
            IList<IVehicleYear> list = new List<IVehicleYear>();

            using (var gLocateDb = new SqlCeConnection(ConnectionString))
            {
                gLocateDb.Open();
                using (var selectYearsCommand = gLocateDb.CreateCommand())
                {
                    selectYearsCommand.CommandText = query;
                    if (sqlCeParams != null && sqlCeParams.Length > 0)
                    {
                        selectYearsCommand.Parameters.AddRange(sqlCeParams);
                    }
                    using (var dataReader = selectYearsCommand.ExecuteReader())
                    {
                        while (dataReader.Read())
                        {
                            var modelNr = dataReader.IsDBNull(0) ? string.Empty : dataReader.GetString(0);
                            // AarNr must be non-NULL because GetString throws on NULL.
                            var yearNr = dataReader.GetString(1);
                            var yearText = dataReader.IsDBNull(2) ? string.Empty : dataReader.GetString(2);
                            // AarNr_descr_ID is read as text and parsed. For example, "12" gives
                            // sort 12 and NULL gives 0, but non-numeric text throws
                            // FormatException and stops the whole read.
                            var sortNr = dataReader.IsDBNull(3) ? 0 : int.Parse( dataReader.GetString(3) );

                            list.Add(new GLocateYear(modelNr, yearNr, yearText, sortNr));
                        }
                    }
                }
            }

            return list;
        }
        #endregion
    }
}
