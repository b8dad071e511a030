using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlServerCe;
using System.Globalization;
using System.Linq;
using SqlCEUtils;

namespace MelbeBex.Common.External.VehicleSelection
{
  public partial class VehicleSelectionProvider : IDisposable  
  {   
    /// <summary>
    /// Each value except Unknown adds a suffix to all eight X table names. Unknown keeps the bare
    /// names.
    /// </summary>
    public enum XTableNames { Unknown, Table186, CdpPro, X_CDPScan, X_Trucks, X_Cars }  

    #region Fields

    private const string SQL_SELECT_ALL_BRANDS_MMMOD =
      "SELECT MaerkeNr, Maerke FROM {0}";

    /// <summary>
    /// Only the instance creation is guarded. Calls on the shared instance take dbLock instead.
    /// </summary>
    private static readonly object instanceLock = new object();
    private static VehicleSelectionProvider instance;

    private readonly object dbLock = new object();
    private DbConnection xConnection;
    private DbCommand xCommand;
    private List<Mmod> customMmod;
    private List<string> overridenNewCarSelectionPart;

    private string BrandTableName;
    private string ModelTableName;
    private string YearTableName;
    private string SystemTypeTableName;
    private string EngineTableName;
    private string SystemTableName;
    private string GearboxTableName;
    private string EquipmentTableName;

    #endregion

    #region Instance

    private VehicleSelectionProvider()
    {
    }

    /// <summary>
    /// The one shared provider, made on first use.
    /// </summary>
    public static VehicleSelectionProvider Instance
    {
      get { return GetInstance(); }
    }

    /// <summary>
    /// Returns the one shared provider, made on first use.
    /// </summary>
    public static VehicleSelectionProvider GetInstance()
    {
      // The lock makes two threads that arrive at once both get the same instance.
      lock (instanceLock)
      {
        if (instance == null)
        {
          instance = new VehicleSelectionProvider();
        }
        return instance;
      }
    }

    /// <summary>
    /// The product's brand, which decides some of the texts.
    /// </summary>
    public static string Brand { get; set; }

    /// <summary>
    /// True while the provider has a database connection of its own.
    /// </summary>
    public bool HasBeenInitializedWithLocalDatabase { get; private set; }

    #endregion

    #region Setup

    /// <summary>
    /// Opens a connection to a local SQL CE database file with the given password.
    /// </summary>
    /// <param name="pathToSdf"></param>
    /// <param name="password"></param>
    public void SetupSQLCEEdition(string pathToSdf, string password)
    {
      // A repeat call closes the current connection before opening the new one.
      if (HasBeenInitializedWithLocalDatabase) CloseDatabaseConnection();

      xConnection = DbConnectionProvider.GetCEConnection<SqlCeConnection>(pathToSdf, password);
      xConnection.Open();
      xCommand = xConnection.CreateCommand();
      // The flag is set only after Open and CreateCommand have both succeeded.
      HasBeenInitializedWithLocalDatabase = true;
    }

    /// <summary>
    /// Sets the names of the eight X tables to the given set.
    /// </summary>
    /// <param name="tableNames"></param>
    public void SetupNamesOfXTables(XTableNames tableNames)
    {
      // Unknown keeps the empty suffix, so the names run from "X" to "Xxxxxxxx".
      string appendix = string.Empty;
      switch (tableNames)
      {
        case XTableNames.Table186: appendix = "_186"; break;
        case XTableNames.CdpPro: appendix = "_CDPPro"; break;
        case XTableNames.X_CDPScan: appendix = "_CDPScan"; break;
        case XTableNames.X_Trucks: appendix = "_Trucks"; break;
        case XTableNames.X_Cars: appendix = "_Cars"; break;
      }

      // Each name has one more "x" than the one before it, from one letter up to eight.
      this.BrandTableName = "X" + appendix;
      this.ModelTableName = "Xx" + appendix;
      this.YearTableName = "Xxx" + appendix;
      this.SystemTypeTableName = "Xxxx" + appendix;
      this.EngineTableName = "Xxxxx" + appendix;
      this.SystemTableName = "Xxxxxx" + appendix;
      this.GearboxTableName = "Xxxxxxx" + appendix;
      this.EquipmentTableName = "Xxxxxxxx" + appendix;
    }

    /// <summary>
    /// Makes the provider answer from the given Mmod rows instead of the X tables; null or empty stops it.
    /// </summary>
    /// <param name="mmod"></param>
    public void SetupCustomMmod(List<Mmod> mmod)
    {
      this.customMmod = mmod;
    }

    #endregion

    #region Brands

    /// <summary>
    /// Retrieves all brands, sorted by name.
    /// </summary>
    public List<VehicleBrand> GetBrands()
    {
      // Both checks run even when custom Mmod rows answer the call.
      CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException();
      CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException();

      // Distinct drops Mmod rows that repeat a brand, as far as VehicleBrand's equality treats
      // them as equal.
      if (customMmod != null && customMmod.Count > 0)
      {
        var list = customMmod
                     .Select(b => new VehicleBrand(b.MaerkeNr, b.Maerke))
                     .Distinct()
                     .ToList();

        list.Sort();

        return list;
      }

      // xCommand is shared, so the lock stops another caller from changing CommandText while this
      // reader is open.
      lock (dbLock)
      {
        List<VehicleBrand> brands = new List<VehicleBrand>();

        xCommand.CommandText = string.Format(CultureInfo.InvariantCulture, SQL_SELECT_ALL_BRANDS_MMMOD, BrandTableName);

        using (DbDataReader reader = xCommand.ExecuteReader())
        {
          while (reader.Read())
          {
            // GetString throws on a NULL column.
            brands.Add(new VehicleBrand(reader.GetString(0), reader.GetString(1)));
          }
        }

        brands.Sort();

        return brands;
      }
    }

    #endregion
  }
}
