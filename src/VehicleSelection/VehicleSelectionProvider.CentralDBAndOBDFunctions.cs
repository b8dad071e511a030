/*
 * Reads vehicle-selection data in two ways and checks a custom mmod table for consistent
 * numbering. The static CentralDB settings build a per-call SqlConnection that fetches description
 * ids and OBD function ids from a central catalog picked by a version string.
 * GetOBDFunctionsFromYear fills one query template three times, once per function table. It runs
 * each through the instance's shared xCommand under dbLock and merges rows that share a text id
 * into one function with several locations. The ValidateCustomMmod methods group the in-memory
 * customMmod rows to find numbers that map to more than one value.
 */
namespace MelbeBex.Common.External.VehicleSelection
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Data.Common;
	using System.Data.SqlClient;
	using System.Data.SqlServerCe;
	using System.Linq;
	using MelbeBex.Common.Protocol;

	public partial class VehicleSelectionProvider : IDisposable
	{
		/// <summary>
		/// The data source (server) of the central VehicleSelection databases.
		/// </summary>
		public static string CentralDBDataSource { get; set; } = "dbserver.example\\sqlinstance";

		/// <summary>
		/// The SQL Server login (user ID) for the central VehicleSelection databases.
		/// </summary>
		public static string CentralDBUserID { get; set; }

		/// <summary>
		/// The password of the central VehicleSelection databases' login.
		/// </summary>
		public static string CentralDBPassword { get; set; }

		/// <summary>
		/// Throws exception if dbconnection is not set. Method to be called before any kind of operation
		/// is being performed.
		/// </summary>
		private void CheckIfDatabaseIsConnectedOtherwiseThrowInvalidOperationException()
		{
			// Throws when xCommand is null, or when there is neither an xConnection nor any custom
			// mmod row. A populated custom mmod can stand in for the connection, but xCommand is
			// needed in every case.
			if ((xCommand == null) || ((xConnection == null) && ((customMmod == null) || (customMmod.Count == 0))))
			{
				throw new InvalidOperationException("Please setup VehicleSelection with a database connection before running this operation");
			}
		}

		/// <summary>
		/// Throw exception if the tablenames for the x-tables are not initilized.
		/// </summary>
		private void CheckIfXTablesAreSetOtherwiseThrowInvalidOperationException()
		{
			// If any of the eight x-table names is null or empty, the call fails only when
			// customMmod is also null or empty. A populated custom mmod lets the names stay unset.
			if (String.IsNullOrEmpty(BrandTableName) || String.IsNullOrEmpty(ModelTableName) ||
				String.IsNullOrEmpty(YearTableName) || String.IsNullOrEmpty(SystemTypeTableName) ||
				String.IsNullOrEmpty(EngineTableName) || String.IsNullOrEmpty(SystemTableName) ||
				String.IsNullOrEmpty(GearboxTableName) || String.IsNullOrEmpty(EquipmentTableName))
			{
				if ((customMmod == null) || (customMmod.Count == 0))
				{
					throw new InvalidOperationException("X-Tables are not set. please set TableNames before calling operation");
				}
			}
		}

		/// <summary>
		/// Returns descrid'ts from central db which x-table. Good to use to check for validaty
		/// between custom mmod-table and descr_id's in central vehicleselection db.
		/// </summary>
		/// <returns>List of int's that are descr_id's in vehicleselection db</returns>
		public List<int> GetAllDescriptionIdsFromCentralDB(string version)
		{
			// UNION removes duplicates across all ten selects, so each id comes back once even if
			// it appears in several columns or in both the car and truck tables. NULL column
			// values come back as rows and are dropped by the reader loop.
			string query = " select distinct AarNr_descr_ID from Mmod_CARS_CDPPro " +
				" union " +
				" select distinct x_descr_ID  from Mmod_CARS_CDPPro " +
				" union " +
				" select distinct xx_descr_ID from Mmod_CARS_CDPPro " +
				" union " +
				" select distinct xxx_descr_ID from Mmod_CARS_CDPPro " +
				" union " +
				" select distinct xxxx_descr_ID from Mmod_CARS_CDPPro " +
				" union " +
				" " +
				" select distinct AarNr_descr_ID from Mmod_TRUCKS_CDPPro " +
				" union " +
				" select distinct x_descr_ID  from Mmod_TRUCKS_CDPPro" +
				" union " +
				" select distinct xx_descr_ID from Mmod_TRUCKS_CDPPro " +
				" union " +
				" select distinct xxx_descr_ID from Mmod_TRUCKS_CDPPro " +
				" union " +
				" select distinct xxxx_descr_ID from Mmod_TRUCKS_CDPPro";
			return GetIntsFromIndex_0_OnCentralDBWithQuery(version, query);
		}

		/// <summary>
		/// Returns all the OBD functions From CentralDB.
		/// </summary>
		public List<int> GetAllOBDFunctionsFromCentralDB(string version)
		{
			// Merges the id columns of the adjustment, coding and test tables into one
			// duplicate-free list. Which kind a value came from is lost.
			string query = " SELECT distinct Adjustment  FROM OBDProtocolToAdjustment " +
				" union " +
				" select distinct Coding from OBDProtocolToCoding " +
				" union" +
				" select distinct Test from OBDProtocolToTest";
			return GetIntsFromIndex_0_OnCentralDBWithQuery(version, query);
		}

		/// <summary>
		/// executes a query in a connection and returns the ints in the first collumn of the result.
		/// </summary>
		private List<int> GetIntsFromIndex_0_OnCentralDBWithQuery(string version, string query)
		{
			//get version
			string[] parts = version.Split('.');
			// Keeps only the second and third dot-separated parts of the version. For example,
			// "5.12.3" becomes "_123" and selects the catalog "VehicleSelection_123". A version
			// with fewer than three parts fails here with an index error.
			version = "_" + parts[1] + parts[2];
			List<int> result = new List<int>();
			// Each call opens its own connection from the static settings, so it does not use or
			// lock the instance's xCommand and xConnection. The using block closes the connection
			// even when parsing throws.
			using (SqlConnection connection = new SqlConnection("Data Source=" + CentralDBDataSource + ";Initial Catalog=VehicleSelection" + version + ";User ID=" + CentralDBUserID + ";Password=" + CentralDBPassword))
			{
				connection.Open();

				SqlCommand command = connection.CreateCommand();
				command.CommandText = query;

				using (SqlDataReader reader = command.ExecuteReader())
				{
					while (reader.Read())
					{
						// Blank values are skipped, including DBNull, whose text form is empty.
						// Any other value must parse as an int, or int.Parse throws and the
						// partial list is discarded.
						if (!String.IsNullOrEmpty(reader[0].ToString().Trim()))
						{
							result.Add(int.Parse(reader[0].ToString()));
						}
					}
				}
			}
			return result;
		}
		
		/// <summary>
		/// Get OBD functions from year specific tables.
		/// </summary>
		/// <param name="year">specific year</param>
		/// <returns>A list of OBDFunctions</returns>
		public List<OBDFunction> GetOBDFunctionsFromYear(VehicleYear year)
		{
			List<OBDFunction> functions = new List<OBDFunction>();
			string query = Resources.GetOBDFunctions;
			// The template is refilled from the resource before each of the three passes, because
			// Replace returns a new string and the previous pass's table and column names would
			// otherwise remain. Only the function table, the column and the created type differ
			// between passes.
			query = query.Replace("#YEARID#", year.ID);
			query = query.Replace("#X3#", YearTableName);
			query = query.Replace("#X4#", SystemTypeTableName);
			query = query.Replace("#X5#", EngineTableName);
			query = query.Replace("#X6#", SystemTableName);
			query = query.Replace("#X7#", GearboxTableName);
			query = query.Replace("#X8#", EquipmentTableName);
			// This pass reads the adjustment table and creates AdjustFunction objects.
			query = query.Replace("#FUNCTABLE#", "OBDProtocolToAdjustment");
			query = query.Replace("#COLUMN#", "Adjustment");
			functions.AddRange(GetOBDFunctions(query, typeof(AdjustFunction)));

			query = Resources.GetOBDFunctions;
			query = query.Replace("#YEARID#", year.ID);
			query = query.Replace("#X3#", YearTableName);
			query = query.Replace("#X4#", SystemTypeTableName);
			query = query.Replace("#X5#", EngineTableName);
			query = query.Replace("#X6#", SystemTableName);
			query = query.Replace("#X7#", GearboxTableName);
			query = query.Replace("#X8#", EquipmentTableName);
			// This pass reads the coding table and creates WRFunction objects.
			query = query.Replace("#FUNCTABLE#", "OBDProtocolToCoding");
			query = query.Replace("#COLUMN#", "Coding");
			functions.AddRange(GetOBDFunctions(query, typeof(WRFunction)));

			query = Resources.GetOBDFunctions;
			query = query.Replace("#YEARID#", year.ID);
			query = query.Replace("#X3#", YearTableName);
			query = query.Replace("#X4#", SystemTypeTableName);
			query = query.Replace("#X5#", EngineTableName);
			query = query.Replace("#X6#", SystemTableName);
			query = query.Replace("#X7#", GearboxTableName);
			query = query.Replace("#X8#", EquipmentTableName);
			// This pass reads the test table and creates AdjustTestFunction objects.
			query = query.Replace("#FUNCTABLE#", "OBDProtocolToTest");
			query = query.Replace("#COLUMN#", "Test");
			functions.AddRange(GetOBDFunctions(query, typeof(AdjustTestFunction)));
			// The three lists are merged first and then ordered with OBDFunction's own default
			// comparison. Functions of different kinds are therefore interleaved rather than
			// grouped by pass.
			functions.Sort();
			
			return functions;
		}

		/// <summary>
		/// Executes a query on the vehicle selection database. Uses command property of instance.
		/// </summary>
		/// <param name="query">Query to execute, must return two int columns followed by two varchar columns</param>
		/// <param name="functionType">Type of OBD function to create</param>
		/// <returns>List of OBDFunctions</returns>
		private List<OBDFunction> GetOBDFunctions(string query, Type functionType)
		{
			// The lock serialises use of the shared xCommand. Its CommandText is overwritten here,
			// and two callers running at once would otherwise execute each other's queries or
			// share a reader.
			lock (dbLock)
			{
				List<OBDFunction> functions = new List<OBDFunction>();
			
				xCommand.CommandText = query;
				using (DbDataReader reader = xCommand.ExecuteReader())
				{
					while (reader.Read())
					{
						// The columns are read by position, so the query must return text id, help
						// id, path and protocol in this order. GetInt32 and GetString throw on
						// NULL or on a different column type.
						int textId = reader.GetInt32(0);
						int helpId = reader.GetInt32(1);
						string vsPath = reader.GetString(2);
						string obdProtocol = reader.GetString(3);
					
						// Rows are merged by text id. The first row with a given id creates the
						// function, and later rows only add a location to it. For example, three
						// rows with text id 42 on different paths give one function with three
						// locations. Find scans the list linearly for every row.
						OBDFunction existing = functions.Find(delegate(OBDFunction function)
						                	{
						                		return function.TextID == textId;
						                	});

						if (existing != null)
						{
							existing.Locations.Add(new OBDFunction.OBDFunctionLocation
							                	{
							                		vsPath = vsPath,
							                		OBD1_Prot = obdProtocol,
							                		HelpID = helpId,
							                		ParentFunction = existing
							                	});
						}
						else
						{
							OBDFunction newFunction = new OBDFunction();

							// The kind is chosen by the type name's suffix. The three suffixes do
							// not overlap, so at most one branch replaces the default OBDFunction.
							// "AdjustTestFunction" ends in "TestFunction", not "AdjustFunction".
							if (functionType.Name.EndsWith("AdjustFunction"))
							{
								newFunction = new AdjustFunction
								                	{
								                		TextID = textId,
								                		Text = GetText(textId),
								                		Locations = new List<OBDFunction.OBDFunctionLocation>()
								                	};
							}
							if (functionType.Name.EndsWith("WRFunction"))
							{
								newFunction = new WRFunction
								{
									TextID = textId,
									Text = GetText(textId),
									Locations = new List<OBDFunction.OBDFunctionLocation>()
								};
							}
							if (functionType.Name.EndsWith("AdjustTestFunction"))
							{
								newFunction = new AdjustTestFunction
								{
									TextID = textId,
									Text = GetText(textId),
									Locations = new List<OBDFunction.OBDFunctionLocation>()
								};
							}
						
							// IsFromISI is decided by the protocol of the first row only, being
							// true when it starts with "8". Locations added later for the same
							// text id do not change it.
							newFunction.IsFromISI = reader.GetString(3).StartsWith("8");
							newFunction.Locations.Add(new OBDFunction.OBDFunctionLocation
							                 	{
							                 		vsPath = vsPath,
							                 		OBD1_Prot = obdProtocol,
							                 		ParentFunction = newFunction,
							                 		HelpID = helpId
							                 	});
							functions.Add(newFunction);
						}					
					}
				}
				return functions;
			}
		}

		/// <summary>
		/// Check if custom mmod has unique modell_nr.
		/// </summary>
		/// <returns>List of results for each descrIdnr in each group</returns>
		public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueModellName()
		{
			// First step: one entry per distinct (ModellNr, Modell) pair, where Num is how many
			// rows carry that pair.
			IEnumerable<ResultOfUniquenessCheck.Locations> subtable = from mmod in customMmod
			                                      group mmod by new { mmod.ModellNr, mmod.Modell }
			                                      into grouped
			                                      select new ResultOfUniquenessCheck.Locations
			                                             	{
			                                             		Num = grouped.Count(),
			                                             		ID = grouped.Key.ModellNr,
			                                             		Field = grouped.Key.Modell
			                                             	};


			// Second step: group the pairs by ModellNr and report each number that has more than
			// one distinct Modell. NumRows counts distinct values, not rows. For example, ModellNr
			// 7 with "A" in three rows and "B" in one gives NumRows 2, with Num 3 and Num 1 in
			// LocationInfo. subtable is a deferred query, so it is evaluated again for each
			// reported number.
			return (from location in subtable
			        group location by new { location.ID }
			        into byId
			        where byId.Count() > 1
			        select new ResultOfUniquenessCheck
			               	{
			               		FieldName = "Modell",
			               		NumRows = byId.Count(),
			               		ID = byId.Key.ID,
			               		LocationInfo = subtable.Where(item => item.ID == byId.Key.ID).ToList()
			               	}).ToList();
		}

		/// <summary>
		/// Check if custom mmod has unique modell_sort - uniqueness between rows with same modell_nr.
		/// </summary>
		/// <returns>List of results for each descrIdnr in each group</returns>
		public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueModellSort()
		{
			// Pairs ModellNr with Modell_Sort, so a model number whose rows disagree on sort order
			// is reported. Rows that share a sort value across different model numbers are not.
			IEnumerable<ResultOfUniquenessCheck.Locations> subtable = from mmod in customMmod
			                                      group mmod by new { mmod.ModellNr, mmod.Modell_Sort }
													 into grouped
			                                      select new ResultOfUniquenessCheck.Locations
			                                             	{
			                                             		Num = grouped.Count(),
			                                             		ID = grouped.Key.ModellNr,
			                                             		Field = grouped.Key.Modell_Sort.ToString()
			                                             	};


			// Grouping works as in ValidateCustomMmod_UniqueModellName. Modell_Sort values are
			// compared before being turned into text for Field.
			return (from location in subtable
			        group location by new { location.ID }
			        into byId
					where byId.Count() > 1
			        select new ResultOfUniquenessCheck
			               	{
			               		FieldName = "Modell_Sort",
			               		NumRows = byId.Count(),
			               		ID = byId.Key.ID,
			               		LocationInfo = subtable.Where(item => item.ID == byId.Key.ID).ToList()
			               	}).ToList();
		}

		/// <summary>
		/// Check if custom mmod has unique aar.
		/// </summary>
		/// <returns>List of results for each descrIdnr in each group</returns>
		public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueAar()
		{
			// Groups by (AarNr, Aar). An AarNr linked to two or more Aar values in the custom mmod
			// is reported with one location per value.
			IEnumerable<ResultOfUniquenessCheck.Locations> subtable = from mmod in customMmod
			                                      group mmod by new { mmod.AarNr, mmod.Aar }
			                                      into grouped
			                                      select new ResultOfUniquenessCheck.Locations
			                                             	{
			                                             		Num = grouped.Count(),
			                                             		ID = grouped.Key.AarNr,
			                                             		Field = grouped.Key.Aar.ToString()
			                                             	};


			// A number is listed only when byId holds at least two distinct Aar values. An AarNr
			// whose rows all agree never appears, however many rows it has.
			return (from location in subtable
			        group location by new { location.ID }
			        into byId
					where byId.Count() > 1
			        select new ResultOfUniquenessCheck
			               	{
			               		FieldName = "Aar",
			               		NumRows = byId.Count(),
			               		ID = byId.Key.ID,
			               		LocationInfo = subtable.Where(item => item.ID == byId.Key.ID).ToList()
			               	}).ToList();
		}

		/// <summary>
		/// Check if custom mmod has unique aar descr_id.
		/// </summary>
		/// <returns>List of results for each descrIdnr in each group</returns>
		public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniqueAarDescriptionId()
		{
			// Groups by (AarNr, AarNr_descr_ID). An AarNr linked to several description ids is
			// reported, and those ids can then be checked against the
			// GetAllDescriptionIdsFromCentralDB list.
			IEnumerable<ResultOfUniquenessCheck.Locations> subtable = from mmod in customMmod
			                                      group mmod by new { mmod.AarNr, mmod.AarNr_descr_ID }
			                                      into grouped
			                                      select new ResultOfUniquenessCheck.Locations
			                                             	{
			                                             		Num = grouped.Count(),
			                                             		ID = grouped.Key.AarNr,
			                                             		Field = grouped.Key.AarNr_descr_ID.ToString()
			                                             	};


			// Each result carries every distinct description id of that AarNr in LocationInfo,
			// with the number of rows for each.
			return (from location in subtable
			        group location by new { location.ID }
			        into byId
					where byId.Count() > 1
			        select new ResultOfUniquenessCheck
			               	{
			               		FieldName = "AarNr_descr_ID",
			               		NumRows = byId.Count(),
			               		ID = byId.Key.ID,
			               		LocationInfo = subtable.Where(item => item.ID == byId.Key.ID).ToList()
			               	}).ToList();
		}

		/// <summary>
		/// Check if custom mmod has unique pkt_X.
		/// </summary>
		/// <returns>List of results for each descrIdnr in each group</returns>
		public List<ResultOfUniquenessCheck> ValidateCustomMmod_UniquePKTX()
		{
			// Groups by (xNr, Pkt_x). An xNr whose rows hold different Pkt_x values is reported.
			IEnumerable<ResultOfUniquenessCheck.Locations> subtable = from mmod in customMmod
			                                      group mmod by new { mmod.xNr, mmod.Pkt_x }
			                                      into grouped
			                                      select new ResultOfUniquenessCheck.Locations
			                                             	{
			                                             		Num = grouped.Count(),
			                                             		ID = grouped.Key.xNr,
			                                             		Field = grouped.Key.Pkt_x.ToString()
			                                             	};


			// The grouping matches the other checks. FieldName is "Pkt_x" and ID is the xNr value.
			return (from location in subtable
			        group location by new { location.ID }
			        into byId
					where byId.Count() > 1
			        select new ResultOfUniquenessCheck
			               	{
			               		FieldName = "Pkt_x",
			               		NumRows = byId.Count(),
			               		ID = byId.Key.ID,
			               		LocationInfo = subtable.Where(item => item.ID == byId.Key.ID).ToList()
			               	}).ToList();
		}
	}
}
