/*
 * Starts SqlServer.dll as a separate process over a new data folder for each test, reads the
 * address it prints, and runs the provider against that server. One test puts a cars database
 * there as a file and reads it through the provider's SQL Server setup; the other writes
 * central-database tables directly and reads them through the static central-database settings.
 * xUnit builds a new instance per test, so each test gets its own server, stopped in Dispose.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Diagnostics;
using System.IO;
using System.Linq;
using MelbeBex.Common.External.VehicleSelection;
using SqlCEUtils;
using Xunit;

namespace MelbeBex.Tests
{
    /// <summary>
    /// Runs against the SQL Server stand-in, started on a free port over a new data folder for each test.
    /// </summary>
    public class SqlServerTests : IDisposable
    {
        private readonly string dataFolder = XDatabase.NewPath(string.Empty);
        private readonly Process server;
        private readonly string dataSource;

        public SqlServerTests()
        {
            Directory.CreateDirectory(this.dataFolder);
            ProcessStartInfo start = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            start.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "SqlServer.dll"));
            start.ArgumentList.Add("0");
            start.ArgumentList.Add(this.dataFolder);
            this.server = Process.Start(start);
            // ReadLine blocks until the server prints its first line, so the test starts only once
            // that line is out; the text after "Listening on " becomes the data source.
            this.dataSource = this.server.StandardOutput.ReadLine().Substring("Listening on ".Length);
        }

        /// <summary>
        /// Waiting for the exit makes sure the process has ended before the next test starts
        /// another one.
        /// </summary>
        public void Dispose()
        {
            this.server.Kill();
            this.server.WaitForExit();
        }

        [Fact]
        public void ProviderAnswersFromAnXDatabaseOnSqlServer()
        {
            string path = Path.Combine(this.dataFolder, "XCars.sdf");
            XDatabase.Create(path,
                XDatabase.Equipment("1701120101010101", "80_2_97_33"),
                XDatabase.Equipment("1701120101010102"),
                XDatabase.Equipment("1701121401010101")).CloseConnectionToDB(true);
            // The file's password is cleared before it is moved into the server's data folder.
            DbConnectionProvider.SetNewPasswordOnXDatabase<SqlCeEngine>(path, string.Empty);
            // The file is moved under the name XCars, without extension, which is the Initial
            // Catalog used below.
            File.Move(path, Path.Combine(this.dataFolder, "XCars"));

            VehicleSelectionProvider provider = VehicleSelectionProvider.GetInstance();
            provider.SetupSQLServerEdition("Data Source=" + this.dataSource + ";Initial Catalog=XCars;User ID=sa;Password=any");
            provider.SetupNamesOfXTables(VehicleSelectionProvider.XTableNames.X_Cars);
            provider.SetupCustomMmod(null);

            Assert.Equal("Volkswagen", Assert.Single(provider.GetBrands()).Maerke);
            Assert.Equal("System 170112010101", provider.GetSystemFromID("170112010101").SubsystemName);
            Dictionary<string, string> protocols = provider.GetEquipmentsAndProtocols();
            // Only equipments with a protocol or of system type 14 are keyed, so 1701120101010102
            // is absent.
            Assert.Equal(new[] { "1701120101010101", "1701121401010101" }, protocols.Keys.OrderBy(k => k));
            Assert.Equal("80_2_97_33", protocols["1701120101010101"]);

            // The database holds only the cars tables, so after switching to the trucks names the
            // next query fails with SqlException.
            provider.SetupNamesOfXTables(VehicleSelectionProvider.XTableNames.X_Trucks);
            Assert.Throws<SqlException>(() => provider.GetBrands());
        }

        [Fact]
        public void CentralDBListsDescriptionIdsAndOBDFunctions()
        {
            using (SqlConnection connection = new SqlConnection("Data Source=" + this.dataSource + ";Initial Catalog=VehicleSelection_1213;User ID=sa;Password=any"))
            {
                connection.Open();
                SqlCommand command = connection.CreateCommand();
                // IDs spread over five columns of two tables; the NULL is skipped and 1 and 2,
                // each seen twice, come back once, giving exactly 1 to 7.
                command.CommandText =
                    "CREATE TABLE Mmod_CARS_CDPPro (AarNr_descr_ID int, x_descr_ID int, xx_descr_ID int, xxx_descr_ID int, xxxx_descr_ID int);" +
                    "CREATE TABLE Mmod_TRUCKS_CDPPro (AarNr_descr_ID int, x_descr_ID int, xx_descr_ID int, xxx_descr_ID int, xxxx_descr_ID int);" +
                    "INSERT INTO Mmod_CARS_CDPPro VALUES (1, 2, NULL, 3, 1);" +
                    "INSERT INTO Mmod_TRUCKS_CDPPro VALUES (4, 2, 5, 6, 7);" +
                    "CREATE TABLE OBDProtocolToAdjustment (Adjustment int); INSERT INTO OBDProtocolToAdjustment VALUES (10), (11);" +
                    "CREATE TABLE OBDProtocolToCoding (Coding int); INSERT INTO OBDProtocolToCoding VALUES (11), (12);" +
                    "CREATE TABLE OBDProtocolToTest (Test int); INSERT INTO OBDProtocolToTest VALUES (13);";
                command.ExecuteNonQuery();
            }

            // These settings are static and are set before GetInstance; the version "x.12.13"
            // passed below is expected to lead to the catalog VehicleSelection_1213 created above.
            VehicleSelectionProvider.CentralDBDataSource = this.dataSource;
            VehicleSelectionProvider.CentralDBUserID = "reader";
            VehicleSelectionProvider.CentralDBPassword = "any";
            VehicleSelectionProvider provider = VehicleSelectionProvider.GetInstance();

            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7 }, provider.GetAllDescriptionIdsFromCentralDB("x.12.13").OrderBy(i => i));
            // Functions from the three tables are merged without repeats, so 11, in both
            // adjustment and coding, appears once.
            Assert.Equal(new[] { 10, 11, 12, 13 }, provider.GetAllOBDFunctionsFromCentralDB("x.12.13").OrderBy(i => i));
        }
    }
}
