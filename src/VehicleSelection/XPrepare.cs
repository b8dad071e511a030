/*
 * Reshapes a SQL Server Compact vehicle database in place through one open connection and one
 * reusable command, both held as fields. A caller first runs ConnectToDatabaseWithDefaultPassword,
 * then the edit steps: dropping product tables or columns, renaming the table set, applying a
 * filter, and cleaning up. RemoveOtherProducts, DropUnwantedColumns and RenameTables throw unless
 * the connection is open, while the filter and cleanup steps use xCommand directly. The eight name
 * fields X through Xxxxxxxx hold the current table names and feed every filter, lookup and cleanup
 * query, so they must match the database first. SetNewPasswordOnDatabase closes the connection,
 * and Dispose releases both objects.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlServerCe;
using SqlCEUtils;

namespace MelbeBex.Common.External.VehicleSelection
{
	public class XPrepare : IDisposable
	{
		public static class XRegions
		{
			public const int EU = 154;
			public const int NonEU = 232;
			public const int NorthAmerica = 143;
		};

		/// <summary>
		/// Values start at 1 so that an id's length divided by 2 names its column. For example, a
		/// 6-character id gives 3, which is AarNr. GetTableName uses the same level numbers.
		/// </summary>
		private enum ColumnNames
		{
			MaerkeNr = 1,
			ModellNr,
			AarNr,
			SystypNr,
			xNr,
			xxNr,
			xxxNr,
			xxxxNr
		};

		/// <summary>
		/// Selects which ApplyFilters step runs; SDP and CDPPro both run FilterCDPPro.
		/// </summary>
		public enum XTableFilters
		{
			SDP = 0,
			CDPPro,
			CDPPlus,
			NON_EU,
			NA,
			ONLY_GWM_BRAND,
			NOT_CDPPLUS
		};

		/// <summary>
		/// The eight name fields start as bare names until SetupNamesOfXTables or RenameTables
		/// overwrites them. Each level's table is reached only through its field.
		/// </summary>
		private string X = "X";

		private string Xx = "Xx";

		private string Xxx = "Xxx";

		private string Xxxx = "Xxxx";

		private string Xxxxx = "Xxxxx";

		private string Xxxxxx = "Xxxxxx";

		private string Xxxxxxx = "Xxxxxxx";

		private string Xxxxxxxx = "Xxxxxxxx";

		/// <summary>
		/// xCommand is shared by every statement, and its CommandText and Parameters are
		/// overwritten on each use, so two calls running at once would overwrite each other's
		/// command.
		/// </summary>
		private DbConnection xConnection;

		private DbCommand xCommand;

		/// <summary>
		/// Only sets the name fields; no SQL runs. Each case picks one suffix for all eight names,
		/// for example CdpPro gives X_CDPPro through Xxxxxxxx_CDPPro. A value without a case leaves
		/// the names unchanged.
		/// </summary>
		public void SetupNamesOfXTables(VehicleSelectionProvider.XTableNames tableNames)
		{
			switch (tableNames)
			{
				case VehicleSelectionProvider.XTableNames.Table186:
					SetupNamesOfXTables("X_186", "Xx_186", "Xxx_186", "Xxxx_186", "Xxxxx_186", "Xxxxxx_186", "Xxxxxxx_186", "Xxxxxxxx_186");
					break;
				case VehicleSelectionProvider.XTableNames.CdpPro:
					SetupNamesOfXTables("X_CDPPro", "Xx_CDPPro", "Xxx_CDPPro", "Xxxx_CDPPro", "Xxxxx_CDPPro", "Xxxxxx_CDPPro", "Xxxxxxx_CDPPro", "Xxxxxxxx_CDPPro");
					break;
				case VehicleSelectionProvider.XTableNames.X_CDPScan:
					SetupNamesOfXTables("X_CDPScan", "Xx_CDPScan", "Xxx_CDPScan", "Xxxx_CDPScan", "Xxxxx_CDPScan", "Xxxxxx_CDPScan", "Xxxxxxx_CDPScan", "Xxxxxxxx_CDPScan");
					break;
				case VehicleSelectionProvider.XTableNames.X_Trucks:
					SetupNamesOfXTables("X_Trucks", "Xx_Trucks", "Xxx_Trucks", "Xxxx_Trucks", "Xxxxx_Trucks", "Xxxxxx_Trucks", "Xxxxxxx_Trucks", "Xxxxxxxx_Trucks");
					break;
				case VehicleSelectionProvider.XTableNames.Unknown:
					SetupNamesOfXTables("X", "Xx", "Xxx", "Xxxx", "Xxxxx", "Xxxxxx", "Xxxxxxx", "Xxxxxxxx");
					break;
				case VehicleSelectionProvider.XTableNames.X_Cars:
					SetupNamesOfXTables("X_Cars", "Xx_Cars", "Xxx_Cars", "Xxxx_Cars", "Xxxxx_Cars", "Xxxxxx_Cars", "Xxxxxxx_Cars", "Xxxxxxxx_Cars");
					break;
			}
		}

		private void SetupNamesOfXTables(string x, string xx, string xxx, string xxxx, string xxxxx, string xxxxxx, string xxxxxxx, string xxxxxxxx)
		{
			X = x;
			Xx = xx;
			Xxx = xxx;
			Xxxx = xxxx;
			Xxxxx = xxxxx;
			Xxxxxx = xxxxxx;
			Xxxxxxx = xxxxxxx;
			Xxxxxxxx = xxxxxxxx;
		}

		public void ConnectToDatabaseWithDefaultPassword(string fullPathToSDF, string version, string defaultPassword)
		{
			// This opens the connection and creates the single command that every later step
			// reuses.
			xConnection = DbConnectionProvider.GetCEConnection<SqlCeConnection>(fullPathToSDF, defaultPassword);
			xConnection.Open();
			xCommand = xConnection.CreateCommand();
		}

		public void RemoveOtherProducts(string productToKeep)
		{
			if (xConnection == null || xConnection.State != System.Data.ConnectionState.Open || xCommand == null)
			{
				throw new InvalidOperationException("Connection to database must be operational");
			}
			List<string> list = new List<string>() ;
			// Any value other than TRUCKS (any case), such as "CARS", drops the truck tables
			// instead. A null productToKeep throws NullReferenceException here.
			if (productToKeep.Equals("TRUCKS", StringComparison.OrdinalIgnoreCase))
			{
				list.Add("DROP TABLE X_Cars");
				list.Add("DROP TABLE Xx_Cars");
				list.Add("DROP TABLE Xxx_Cars");
				list.Add("DROP TABLE Xxxx_Cars");
				list.Add("DROP TABLE Xxxxx_Cars");
				list.Add("DROP TABLE Xxxxxx_Cars");
				list.Add("DROP TABLE Xxxxxxx_Cars");
				list.Add("DROP TABLE Xxxxxxxx_Cars");
			}
			else
			{
				list.Add("DROP TABLE X_Trucks");
				list.Add("DROP TABLE Xx_Trucks");
				list.Add("DROP TABLE Xxx_Trucks");
				list.Add("DROP TABLE Xxxx_Trucks");
				list.Add("DROP TABLE Xxxxx_Trucks");
				list.Add("DROP TABLE Xxxxxx_Trucks");
				list.Add("DROP TABLE Xxxxxxx_Trucks");
				list.Add("DROP TABLE Xxxxxxxx_Trucks");
			}
			foreach (string dropCommand in list)
			{
				try
				{
					// Each DROP runs on its own and errors are ignored, so a missing table does
					// not stop the remaining drops.
					xCommand.CommandText = dropCommand;
					xCommand.ExecuteNonQuery();
				}
				catch
				{
				}
			}
		}

		public void DropUnwantedColumns()
		{
			if (xConnection == null || xConnection.State != System.Data.ConnectionState.Open || xCommand == null)
			{
				throw new InvalidOperationException("Connection to database must be operational");
			}
			List<string> list = new List<string>() ;
			// Drops NON_EU from both eighth-level tables. After this, FilterNonEU's query, which
			// reads NON_EU, would fail, so that filter has to run first.
			list.Add("ALTER TABLE Xxxxxxxx_Trucks DROP COLUMN NON_EU");
			list.Add("ALTER TABLE Xxxxxxxx_Cars DROP COLUMN NON_EU");
			foreach (string dropCommand in list)
			{
				try
				{
					xCommand.CommandText = dropCommand;
					xCommand.ExecuteNonQuery();
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Renames the tables the name fields currently hold to the names for futureTableNames,
		/// then resets the fields from the enum. The fields must match the database's current names
		/// beforehand, for example through SetupNamesOfXTables.
		/// </summary>
		public void RenameTables(VehicleSelectionProvider.XTableNames futureTableNames)
		{
			if (xConnection == null || xConnection.State != System.Data.ConnectionState.Open || xCommand == null)
			{
				throw new InvalidOperationException("Connection to database must be operational");
			}
			List<string> list = new List<string>() ;
			string newX = string.Empty;
			string newXx = string.Empty;
			string newXxx = string.Empty;
			string newXxxx = string.Empty;
			string newXxxxx = string.Empty;
			string newXxxxxx = string.Empty;
			string newXxxxxxx = string.Empty;
			string newXxxxxxxx = string.Empty;
			switch (futureTableNames)
			{
				case VehicleSelectionProvider.XTableNames.Table186:
					newX = "X_186";
					newXx = "Xx_186";
					newXxx = "Xxx_186";
					newXxxx = "Xxxx_186";
					newXxxxx = "Xxxxx_186";
					newXxxxxx = "Xxxxxx_186";
					newXxxxxxx = "Xxxxxxx_186";
					newXxxxxxxx = "Xxxxxxxx_186";
					break;
				case VehicleSelectionProvider.XTableNames.CdpPro:
					newX = "X_CDPPro";
					newXx = "Xx_CDPPro";
					newXxx = "Xxx_CDPPro";
					newXxxx = "Xxxx_CDPPro";
					newXxxxx = "Xxxxx_CDPPro";
					newXxxxxx = "Xxxxxx_CDPPro";
					newXxxxxxx = "Xxxxxxx_CDPPro";
					newXxxxxxxx = "Xxxxxxxx_CDPPro";
					break;
				case VehicleSelectionProvider.XTableNames.X_Trucks:
					newX = "X_Trucks";
					newXx = "Xx_Trucks";
					newXxx = "Xxx_Trucks";
					newXxxx = "Xxxx_Trucks";
					newXxxxx = "Xxxxx_Trucks";
					newXxxxxx = "Xxxxxx_Trucks";
					newXxxxxxx = "Xxxxxxx_Trucks";
					newXxxxxxxx = "Xxxxxxxx_Trucks";
					break;
			}
			// For example, with X holding X_Cars and a target of X_Trucks, this runs sp_rename
			// 'X_Cars', 'X_Trucks'.
			list.Add("sp_rename '" + X + "', '" + newX + "'");
			list.Add("sp_rename '" + Xx + "', '" + newXx + "'");
			list.Add("sp_rename '" + Xxx + "', '" + newXxx + "'");
			list.Add("sp_rename '" + Xxxx + "', '" + newXxxx + "'");
			list.Add("sp_rename '" + Xxxxx + "', '" + newXxxxx + "'");
			list.Add("sp_rename '" + Xxxxxx + "', '" + newXxxxxx + "'");
			list.Add("sp_rename '" + Xxxxxxx + "', '" + newXxxxxxx + "'");
			list.Add("sp_rename '" + Xxxxxxxx + "', '" + newXxxxxxxx + "'");
			foreach (string renameCommand in list)
			{
				try
				{
					// A failed rename is ignored, so the name fields are still reset at the end.
					xCommand.CommandText = renameCommand;
					xCommand.ExecuteNonQuery();
				}
				catch
				{
				}
			}
			SetupNamesOfXTables(futureTableNames);
		}

		public void ApplyFilters(XTableFilters xTableFilters)
		{
			switch (xTableFilters)
			{
				case XTableFilters.CDPPro:
					FilterCDPPro();
					break;
				case XTableFilters.SDP:
					FilterCDPPro();
					break;
				case XTableFilters.CDPPlus:
					FilterCDPPlus();
					break;
				case XTableFilters.NON_EU:
					FilterNonEU();
					break;
				case XTableFilters.NA:
					FilterNorthAmerica();
					break;
				case XTableFilters.ONLY_GWM_BRAND:
					FilterOnlyGWM_Brand();
					break;
				case XTableFilters.NOT_CDPPLUS:
					RemoveExclusiveCDPPlusXNr();
					break;
			}
		}

		/// <summary>
		/// Deletes each id listed in ExclusiveCDPPlusXNr from the level table chosen by its length.
		/// Returns at once when that list table does not exist.
		/// </summary>
		private void RemoveExclusiveCDPPlusXNr()
		{
			if (!ExclusiveTableExists())
			{
				return;
			}
			xCommand.CommandText = "SELECT xNr FROM ExclusiveCDPPlusXNr";
			// All ids are read and the reader disposed before the same xCommand is reused for the
			// DELETEs.
			List<string> list = new List<string>() ;
			using (DbDataReader dbDataReader = xCommand.ExecuteReader())
			{
				while (dbDataReader.Read())
				{
					list.Add(dbDataReader.GetString(0));
				}
			}
			foreach (string id in list)
			{
				string tableName = GetTableName(id);
				// Integer division rounds down, so a 5-character id also maps to level 2, ModellNr
				// in table Xx.
				string columnName = Enum.GetName(typeof(ColumnNames), id.Length / 2);
				xCommand.CommandText = string.Format("DELETE FROM {0} WHERE {1}=@nr", tableName, columnName);
				DbParameter parameter = xCommand.CreateParameter();
				parameter.ParameterName = "@nr";
				parameter.Value = id;
				xCommand.Parameters.Add(parameter);
				xCommand.ExecuteNonQuery();
				// Clearing here lets the next iteration add @nr again on the shared command.
				xCommand.Parameters.Clear();
			}
		}

		private bool ExclusiveTableExists()
		{
			xCommand.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = 'ExclusiveCDPPlusXNr'";
			// The cast relies on COUNT(*) coming back as an int.
			return (int)xCommand.ExecuteScalar() > 0;
		}

		private string GetTableName(string id)
		{
			// Ids of length 0 or 1, or longer than 17, give a level outside 1 to 8 and map to
			// string.Empty.
			switch (id.Length / 2)
			{
				case 1:
					return X;
				case 2:
					return Xx;
				case 3:
					return Xxx;
				case 4:
					return Xxxx;
				case 5:
					return Xxxxx;
				case 6:
					return Xxxxxx;
				case 7:
					return Xxxxxxx;
				case 8:
					return Xxxxxxxx;
				default:
					return string.Empty;
			}
		}

		private void FilterCDPPro()
		{
			// Deletes the Xxxxxxxx rows where Par_Prot is the only non-empty one of the three
			// protocol fields, then blanks Par_Prot in every remaining row. A row with NULL in any
			// of the three is not deleted, because LEN(NULL) is NULL.
			xCommand.CommandText = "DELETE FROM " + Xxxxxxxx + " WHERE ( LEN(Par_Prot)>0 AND LEN(Blink_Prot)=0 AND LEN(OBD1_Prot)=0)";
			xCommand.ExecuteNonQuery();
			xCommand.CommandText = "UPDATE " + Xxxxxxxx + " SET Par_Prot = ''";
			xCommand.ExecuteNonQuery();
		}

		private void FilterCDPPlus()
		{    
		}

		private void FilterNonEU()
		{
			// Rows whose NON_EU is NULL or empty are kept.
			xCommand.CommandText = "DELETE FROM " + Xxxxxxxx + " WHERE (LEN(NON_EU) > 0)";
			xCommand.ExecuteNonQuery();
		}

		private void FilterNorthAmerica()
		{
			// Only table X is touched; rows in the lower-level tables stay in place.
			xCommand.CommandText = "DELETE FROM " + X + " WHERE MaerkeNr='11'";
			xCommand.ExecuteNonQuery();
		}
		
		private void FilterOnlyGWM_Brand()
		{
			// Any error from this DELETE is ignored.
			xCommand.CommandText = "DELETE FROM " + X + " WHERE MaerkeNr NOT IN (64)";

			try
			{
				xCommand.ExecuteNonQuery();
			}
			catch (Exception)
			{
			}
		}

		public void CleanUpEmptyPaths(bool bottomUp)
		{
			///the cleanup is build to "fail on any problem". We dont want errors introduced by deleting the wrong/not-existing items.
			///therefore we want to ignore all SQLExceptions
			try
			{
				// The script's #X1# to #X8# placeholders are replaced with the current table
				// names. The statements are then split on ';' and run in order, and the first
				// failure abandons all later statements because the try covers the whole loop.
				string resource = Resources.CleanUpTablesAfterDeletion_BottomUp;
				if (!bottomUp)
				{
					resource = Resources.CleanUpTablesAfterDeletion_TopDown;
				}
				resource = resource.Replace("#X8#", Xxxxxxxx);
				resource = resource.Replace("#X7#", Xxxxxxx);
				resource = resource.Replace("#X6#", Xxxxxx);
				resource = resource.Replace("#X5#", Xxxxx);
				resource = resource.Replace("#X4#", Xxxx);
				resource = resource.Replace("#X3#", Xxx);
				resource = resource.Replace("#X2#", Xx);
				resource = resource.Replace("#X1#", X);
				foreach (string sqlCommand in resource.Split(new[] {';'}, StringSplitOptions.RemoveEmptyEntries))
				{
					xCommand.CommandText = sqlCommand.Trim();
					// Blank pieces, for example after a trailing ';', are skipped.
					if (xCommand.CommandText.Length > 0)
						xCommand.ExecuteNonQuery();
				}
			}
			catch (Exception)
			{
			}
		}

		public void SetNewPasswordOnDatabase(string fullPathToSDF, string xDbPassword)
		{
			// After this the fields still hold the closed connection, so the checked edit steps
			// throw until ConnectToDatabaseWithDefaultPassword runs again.
			if (xConnection != null && xConnection.State == System.Data.ConnectionState.Open)
				xConnection.Close();
			DbConnectionProvider.SetNewPasswordOnXDatabase<SqlCeEngine>(fullPathToSDF, xDbPassword);
		}		

		public void Dispose()
		{
			// Each release has its own try, so a failure disposing the command still lets the
			// connection close.
			try
			{
				if (xCommand != null)
				{
					xCommand.Dispose();
				}
			}
			catch
			{
			}
			try
			{
				if (xConnection != null)
				{
					xConnection.Close();
					xConnection.Dispose();
				}
			}
			catch
			{
			}
		}
	}
}
