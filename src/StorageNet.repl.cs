/*
 * Builds and runs the replication SQL for the back end chosen by SType: Firebird, Oracle, MySQL,
 * or MSSQL as the default. It covers record lookups by time, index or parameter value, device
 * listing, and inserts of devices, adapters, parameters, measures, records and current-record
 * rows. Every method creates its commands through NewCommand and NewParameter and splices a
 * server-specific dialect fragment into the SQL text. Results come back through out values with a
 * bool result. Generated keys come from a RETURNING clause on Firebird, an output parameter on
 * Oracle, and an appended @@IDENTITY select elsewhere. Lookup and insert methods turn exceptions
 * into false, while the two device listings let them propagate after closing their reader.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data.OleDb;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Transactions;
using System.Security.Cryptography;

using FirebirdSql.Data.FirebirdClient;
using MySql.Data.MySqlClient;

namespace MSSQLDrvDotNet
{
	/// <summary>
	/// Implementation of interface IStorageNet
	/// </summary>
	public partial class StorageNet : IStorageNet
	{
		#region INTERNAL METHODS

		/// <summary>
		/// Finds one record of the adapter whose time compares to RecTime as CompareType says. With
		/// DBType 0 it searches RECORDS and returns ID_RECORD; any other DBType searches
		/// RECORDS_CUR and returns ID_ADAPTER instead. RecID stays -1 and the result is false when
		/// no row matches or the query throws.
		/// </summary>
		internal bool _Record_GetByDate(int AdapterID, int DBType, DateTime RecTime, TRecordCompareType CompareType, out int RecID)
		{
			RecID = -1;
			IDbCommand lC;
			string lCmp = "";
						// The fragment is spliced into {0} right after RECORD_TIME. For RECORDS
						// the ordering makes the row limit pick the nearest neighbour: ascending
						// for the later-time cases, descending for Less, and none for Equal.
						switch (CompareType)
			{
				case TRecordCompareType.Equal:
					lCmp = "= @RecTime";
					break;
				case TRecordCompareType.EqualOrMore:
					lCmp = ">= @RecTime";
					if (DBType == 0) lCmp += " order by RECORD_TIME";
					break;
				case TRecordCompareType.More:
					lCmp = "> @RecTime";
					if (DBType == 0) lCmp += " order by RECORD_TIME";
					break;
				case TRecordCompareType.Less:
					lCmp = "< @RecTime";
					if (DBType == 0) lCmp += " order by RECORD_TIME desc";
					break;
			}
			
			string lQry = "";
			// Example: MySQL with More yields 'select ID_RECORD from RECORDS where ID_ADAPTER =
			// @AdapterID and RECORD_TIME > @RecTime order by RECORD_TIME LIMIT 1'. Oracle wraps
			// the ordered query in a subquery so ROWNUM limits after sorting, not before.
			if (DBType == 0)
				switch (SType)
				{
					case ServerTypes.Firebird:
						lQry = "select ID_RECORD from RECORDS where ID_ADAPTER = @AdapterID and RECORD_TIME {0} ROWS 1";
						break;
					case ServerTypes.Oracle:
						lQry = "SELECT * FROM (select ID_RECORD from RECORDS where ID_ADAPTER = @AdapterID and RECORD_TIME {0}) WHERE ROWNUM < 2";
						break;
					case ServerTypes.MySQL:
						lQry = "select ID_RECORD from RECORDS where ID_ADAPTER = @AdapterID and RECORD_TIME {0} LIMIT 1";
						break;
					default:
						lQry = "select TOP 1 ID_RECORD from RECORDS where ID_ADAPTER = @AdapterID and RECORD_TIME {0}";
						break;
				}
			else
				lQry = "select ID_ADAPTER from RECORDS_CUR where ID_ADAPTER = @AdapterID and RECORD_TIME {0}";

			lC = NewCommand(string.Format(lQry, lCmp), CommandType.Text);
			lC.Parameters.Add(NewParameter("AdapterID", DbType.Int32, ParameterDirection.Input, AdapterID));
			lC.Parameters.Add(NewParameter("RecTime", DbType.DateTime, ParameterDirection.Input, RecTime));
			try
			{
				object lRes = lC.ExecuteScalar();
				// ExecuteScalar gives null for an empty result set, which is the not-found case.
				if (lRes != null)
				{
					RecID = DBInfo.ObjectToInt(lRes);
					return true;
				}
				return false;
			}
			catch 
			{
				return false;
			}
		}

		/// <summary>
		/// Like _Record_GetByDate, but it also uses RecIndex to choose among records with the same
		/// timestamp. Only RECORDS (DBType 0) takes this path; other DBType values delegate to
		/// _Record_GetByDate and RecIndex is ignored.
		/// </summary>
		internal bool _Record_GetByDateAndID(int AdapterID, int DBType, DateTime RecTime, TRecordCompareType CompareType, int RecIndex, out int RecID)
		{
			if (DBType != 0)
				return _Record_GetByDate(AdapterID, DBType, RecTime, CompareType, out RecID);
			RecID = -1;
			IDbCommand lC;
			string lCmp = "";
			
			// Here each fragment carries the whole time condition and its ordering, and is spliced
			// after 'ID_ADAPTER = @AdapterID and'. Equal matches RECORD_INDEX exactly; EqualOrMore
			// accepts a later time, or the same time with ID_RECORD above RecIndex; More and Less
			// compare time only.
			switch (CompareType)
			{
				case TRecordCompareType.Equal:
					lCmp = "RECORD_TIME = @RecTime and RECORD_INDEX = @RecIndex";
					break;
				case TRecordCompareType.EqualOrMore:
					// The parentheses keep the OR inside the adapter filter; without them, rows of
					// other adapters with a later time would also match.
					lCmp = "(RECORD_TIME > @RecTime or (RECORD_TIME = @RecTime and ID_RECORD > @RecIndex)) order by RECORD_TIME asc";
					break;
				case TRecordCompareType.More:
					lCmp = "RECORD_TIME > @RecTime order by RECORD_TIME asc";
					break;
				case TRecordCompareType.Less:
					lCmp = "RECORD_TIME < @RecTime order by RECORD_TIME desc";
					break;
			}


			string lQry = "";

			
			switch (SType)
			{
				case ServerTypes.Firebird:
					lQry = "select ID_RECORD from RECORDS where ID_ADAPTER = @AdapterID and {0} ROWS 1";
					break;
				case ServerTypes.Oracle:
					lQry = "SELECT * FROM (select ID_RECORD from RECORDS where ID_ADAPTER = @AdapterID and {0}) WHERE ROWNUM < 2";
					break;
				case ServerTypes.MySQL:
					lQry = "select ID_RECORD from RECORDS where ID_ADAPTER = @AdapterID and {0} LIMIT 1";
					break;
				default:
					lQry = "select TOP 1 ID_RECORD from RECORDS where ID_ADAPTER = @AdapterID and {0}";
					break;
			}

			lC = NewCommand(string.Format(lQry, lCmp), CommandType.Text);
			lC.Parameters.Add(NewParameter("AdapterID", DbType.Int32, ParameterDirection.Input, AdapterID));
			lC.Parameters.Add(NewParameter("RecTime", DbType.DateTime, ParameterDirection.Input, RecTime));
			// RecIndex is bound for every CompareType, even when the chosen fragment does not
			// reference it.
			lC.Parameters.Add(NewParameter("RecIndex", DbType.Int32, ParameterDirection.Input, RecIndex));
			try
			{
				object lRes = lC.ExecuteScalar();
				if (lRes != null)
				{
					RecID = DBInfo.ObjectToInt(lRes);
					return true;
				}
				return false;
			}
			catch 
			{
				return false;
			}
		}

		/// <summary>
		/// Finds the newest record of the adapter that has a DATA row for ParamID with
		/// measure_value exactly equal to Value. Ties on record_time are broken by the higher
		/// record_index. Returns false with RecID -1 when nothing matches or the query fails.
		/// </summary>
		internal bool _GetLastRecordByParamValue(int AdapterID, int ParamID, double Value, out int RecID)
		{
			RecID = -1;
			IDbCommand lC = NewCommand("", CommandType.Text);
			switch (SType)
			{
				case ServerTypes.Firebird:
					lC.CommandText = "select r.id_record " +
						"FROM records r, data d " +
						"WHERE id_adapter = @AdapterID and r.id_record = d.id_record " +
						"and id_parameter = @ParamID and measure_value = @Value " +
						"ORDER BY record_time DESC, record_index DESC ROWS 1";
					break;
				case ServerTypes.Oracle:
					// The ordered query sits in a subquery so ROWNUM keeps the newest row after
					// sorting.
					lC.CommandText = "SELECT * FROM (" +
						"select r.id_record " +
						"FROM records r, data d " +
						"WHERE id_adapter = :AdapterID and r.id_record = d.id_record " +
						"and id_parameter = :ParamID and measure_value = :Value " +
						"ORDER BY record_time DESC, record_index DESC" +
						")" +
						"WHERE ROWNUM < 2";
					break;
				case ServerTypes.MySQL:
					lC.CommandText = "select r.id_record " +
						"FROM records r, data d " +
						"WHERE id_adapter = @AdapterID and r.id_record = d.id_record " +
						"and id_parameter = @ParamID and measure_value = @Value " +
						"ORDER BY record_time DESC, record_index DESC LIMIT 1";
					break;
				default:
					lC.CommandText = "select TOP 1 r.id_record " +
						"FROM records r, data d " +
						"WHERE id_adapter = @AdapterID and r.id_record = d.id_record " +
						"and id_parameter = @ParamID and measure_value = @Value " +
						"ORDER BY record_time DESC, record_index DESC";
					break;
			}
			lC.Parameters.Add(NewParameter("AdapterID", DbType.Int32, ParameterDirection.Input, AdapterID));
			lC.Parameters.Add(NewParameter("ParamID", DbType.Int32, ParameterDirection.Input, ParamID));
			lC.Parameters.Add(NewParameter("Value", DbType.Double, ParameterDirection.Input, Value));
			try
			{
				object lRes = lC.ExecuteScalar();
				if (lRes != null)
				{
					RecID = DBInfo.ObjectToInt(lRes);
					return true;
				}
				return false;
			}
			catch
			{
				return false;
			}
		}
		#region Devices

		/// <summary>
		/// Reads every device, ordered by DEVICE_ID, into AList. Null text columns become an empty
		/// string and a null DEVICE_TYPE becomes 0. Numeric columns go through Convert.ToInt32, so
		/// any numeric type the provider returns is accepted. There is no catch: an exception
		/// propagates after the finally block closes the reader and disposes the command, and true
		/// is returned only once the last row is read.
		/// </summary>
		internal bool _Devices_Repl_Enum(out List<TDB_DeviceRec> AList)
		{
			AList = new List<TDB_DeviceRec>();
			IDbCommand lC = NewCommand("select DEVICE_ID,DEVICE_NAME,DEVICE_TYPE,DEVICE_TYPE_NAME,DEVICE_CLSID from DEVICES order by DEVICE_ID", CommandType.Text);
			bool lRes = false;
			IDataReader lRdr = null;
			try
			{
				lRdr = lC.ExecuteReader();
				while (lRdr.Read())
				{
					TDB_DeviceRec lrec = new TDB_DeviceRec();
					lrec.ID = Convert.ToInt32(lRdr.GetValue(0));
					lrec.Name = (lRdr.IsDBNull(1)) ? "" : lRdr.GetString(1);
					lrec.DevType = (lRdr.IsDBNull(2)) ? 0 : Convert.ToInt32(lRdr.GetValue(2));
					lrec.DevTypeName = (lRdr.IsDBNull(3)) ? "" : lRdr.GetString(3);
					lrec.DevCLSID = (lRdr.IsDBNull(4)) ? "" : lRdr.GetString(4);
					AList.Add(lrec);
				}
				lRes = true;
			}
			finally
			{
				if (lRdr != null) lRdr.Close();
				lC.Dispose();
			}
			return lRes;
		}
	
		internal bool _Devices_Repl_EnumFull(out List<TDB_DeviceFullRec> AList)
		{
			AList = new List<TDB_DeviceFullRec>();
			IDbCommand lC = NewCommand("select DEVICE_ID,DEVICE_NAME,DEVICE_TYPE,DEVICE_TYPE_NAME,DEVICE_CLSID,DEVICE_DESCRIPTION,DEVICE_DATA " +
				"from DEVICES order by DEVICE_ID", CommandType.Text);
			bool lRes = false;
			IDataReader lRdr = null;
			try
			{
				lRdr = lC.ExecuteReader();
				while (lRdr.Read())
				{
					TDB_DeviceFullRec lrec = new TDB_DeviceFullRec();
					lrec.ID = Convert.ToInt32(lRdr.GetValue(0));
					lrec.Name = (lRdr.IsDBNull(1)) ? "" : lRdr.GetString(1);
					lrec.DevType = (lRdr.IsDBNull(2)) ? 0 : Convert.ToInt32(lRdr.GetValue(2));
					lrec.DevTypeName = (lRdr.IsDBNull(3)) ? "" : lRdr.GetString(3);
					lrec.DevCLSID = (lRdr.IsDBNull(4)) ? "" : lRdr.GetString(4);
					lrec.DevDesc = (lRdr.IsDBNull(5)) ? "" : lRdr.GetString(5);
					// DEVICE_DATA is read as a string on Oracle; on the other servers it arrives
					// as a byte array and is decoded with Encoding.Default, the system's default
					// code page.
					lrec.DevData = lRdr.IsDBNull(6) ? "" :
						SType == ServerTypes.Oracle ? lRdr.GetString(6) :
						Encoding.Default.GetString(lRdr.GetValue(6) as byte[]);
					AList.Add(lrec);
				}
				lRes = true;
			}
			finally
			{
				if (lRdr != null) lRdr.Close();
				lC.Dispose();
			}
			return lRes;
		}

		internal bool _Device_Repl_Add(string AName, int ATypeID, string ATypeName, string ACLSID, string ADescription, string AData, out int ADeviceID)
		{
			ADeviceID = -1;
			using (IDbCommand lC = NewCommand("insert into DEVICES (DEVICE_NAME,DEVICE_TYPE,DEVICE_TYPE_NAME,DEVICE_CLSID,DEVICE_DESCRIPTION,DEVICE_DATA) " +
				"values (@Name, @Type, @TypeName, @CLSID, @Description, @Data)", CommandType.Text))
			{
				lC.Parameters.Add(NewParameter("Name", DbType.AnsiString, ParameterDirection.Input, AName));
				lC.Parameters.Add(NewParameter("Type", DbType.Int32, ParameterDirection.Input, ATypeID));
				lC.Parameters.Add(NewParameter("TypeName", DbType.AnsiString, ParameterDirection.Input, ATypeName));
				lC.Parameters.Add(NewParameter("CLSID", DbType.AnsiString, ParameterDirection.Input, ACLSID));
				lC.Parameters.Add(NewParameter("Description", DbType.AnsiString, ParameterDirection.Input, ADescription));
				lC.Parameters.Add(NewParameter("Data", DbType.Binary, ParameterDirection.Input, AData));
				// The suffix is appended after the base INSERT and its parameters are built, so
				// those parameters apply unchanged to every dialect.
				switch (SType)
				{
					case ServerTypes.Firebird:
						lC.CommandText += " returning DEVICE_ID";
						break;
					case ServerTypes.Oracle:
						lC.Parameters.Add(NewParameter("P4", DbType.Int32, ParameterDirection.Output, 0));
						lC.CommandText += " returning DEVICE_ID INTO :P4";
						break;
					default:
						lC.CommandText += "; select @@IDENTITY";
						break;
				}
				try
				{
					// On Oracle the key arrives in the output parameter, so ExecuteNonQuery is
					// enough; the other dialects return it as the first column of the result.
					if (SType == ServerTypes.Oracle)
					{
						lC.ExecuteNonQuery();
						ADeviceID = DBInfo.ObjectToInt(((IDbDataParameter)lC.Parameters["P4"]).Value);
					}
					else
					{
						object lRes = lC.ExecuteScalar();
						ADeviceID = DBInfo.ObjectToInt(lRes);
					}
					lC.Dispose();
					return true;
				}
				catch
				{
					return false;
				}
			}
		}
		#endregion Devices
		#region Adapters

		/// <summary>
		/// Inserts one adapter under ADeviceID and returns its generated ID_ADAPTER in the same
		/// three ways as _Device_Repl_Add. A null name, description or type name is stored as an
		/// empty string; AAdapterID stays -1 on failure.
		/// </summary>
		internal bool _Adapter_Repl_Add(int ADeviceID, string AName, string ADescription, int AOrder, int ALogicalID, int ATypeID, string ATypeName, out int AAdapterID)
		{
			AAdapterID = -1;
			using (IDbCommand lC = NewCommand("insert into ADAPTERS (ID_DEVICE,ADAPTER_NAME,ADAPTER_DESCRIPTION,ADAPTER_ORDER,ADAPTER_LOGICAL_ID,ADAPTER_TYPE_ID,ADAPTER_TYPE_NAME) " +
				"values (@DeviceID, @Name, @Description, @Ordr, @LogicalID, @TypeID, @TypeName)", CommandType.Text))
			{
				lC.Parameters.Add(NewParameter("DeviceID", DbType.Int32, ParameterDirection.Input, ADeviceID));
				lC.Parameters.Add(NewParameter("Name", DbType.AnsiString, ParameterDirection.Input, AName??""));
				lC.Parameters.Add(NewParameter("Description", DbType.AnsiString, ParameterDirection.Input, ADescription == null ? "" : ADescription));
				lC.Parameters.Add(NewParameter("Ordr", DbType.Int32, ParameterDirection.Input, AOrder));
				lC.Parameters.Add(NewParameter("LogicalID", DbType.Int32, ParameterDirection.Input, ALogicalID));
				lC.Parameters.Add(NewParameter("TypeID", DbType.Int32, ParameterDirection.Input, ATypeID));
				lC.Parameters.Add(NewParameter("TypeName", DbType.AnsiString, ParameterDirection.Input, ATypeName??""));
				switch (SType)
				{
					case ServerTypes.Firebird:
						lC.CommandText += " returning ID_ADAPTER";
						break;
					case ServerTypes.Oracle:
						lC.Parameters.Add(NewParameter("P4", DbType.Int32, ParameterDirection.Output, 0));
						lC.CommandText += " returning ID_ADAPTER INTO :P4";
						break;
					default:
						lC.CommandText += "; select @@IDENTITY";
						break;
				}
				try
				{
					if (SType == ServerTypes.Oracle)
					{
						lC.ExecuteNonQuery();
						AAdapterID = DBInfo.ObjectToInt(((IDbDataParameter)lC.Parameters["P4"]).Value);
					}
					else
					{
						object lRes = lC.ExecuteScalar();
						AAdapterID = DBInfo.ObjectToInt(lRes);
					}
					return true;
				}
				catch
				{
					return false;
				}
			}
		}


		#endregion Adapters
		#region Params

		/// <summary>
		/// Inserts each entry of ParamEnum as an ADAPTER_PARAMETERS row for AAdapterID with one
		/// reused command, collecting the generated ID_PARAMETER values in ParamEnum order. A
		/// failure stops the loop and returns false; rows inserted before it are not undone here,
		/// and their IDs remain in ParamIDs. An empty ParamEnum returns true with an empty list.
		/// </summary>
		internal bool _Params_Repl_Add(int ADeviceID, int AAdapterID, List<CreateParamEnumerator> ParamEnum, out List<int> ParamIDs)
		{
			IDbCommand lC = NewCommand("insert into ADAPTER_PARAMETERS " +
			"(ID_ADAPTER, PARAMETER_NAME, VALUE_TYPE, PARAM_TYPE, LOGICAL_ID,PARAMETER_ORDER, MUL_KOEFF, STATUS_PARAM, OVERLOAD_VALUE) " +
			"values (@AdapterID, @ParamName, @ValueType, @ParamType, @LogicalID, @ParamOrder, @MullKoeff, @Status, @OverloadValue)", CommandType.Text);
			ParamIDs = new List<int>();
			try
			{
				// The parameters are created once with null values, so the loop only has to
				// overwrite their values by name.
				lC.Parameters.Add(NewParameter("AdapterID", DbType.Int32, ParameterDirection.Input, AAdapterID));
				lC.Parameters.Add(NewParameter("ParamName", DbType.AnsiString, ParameterDirection.Input, null));
				lC.Parameters.Add(NewParameter("ValueType", DbType.Int32, ParameterDirection.Input, null));
				lC.Parameters.Add(NewParameter("ParamType", DbType.Int32, ParameterDirection.Input, null));
				lC.Parameters.Add(NewParameter("LogicalID", DbType.Int32, ParameterDirection.Input, null));
				lC.Parameters.Add(NewParameter("ParamOrder", DbType.Int32, ParameterDirection.Input, null));
				lC.Parameters.Add(NewParameter("MullKoeff", DbType.Double, ParameterDirection.Input, null));
				lC.Parameters.Add(NewParameter("Status", DbType.Int32, ParameterDirection.Input, null));
				lC.Parameters.Add(NewParameter("OverloadValue", DbType.Double, ParameterDirection.Input, null));
				switch (SType)
				{
					// Firebird here reads the key through output parameter P4 after
					// ExecuteNonQuery, the same path as Oracle, which is why the loop below treats
					// the two alike.
					case ServerTypes.Firebird:
						lC.Parameters.Add(NewParameter("P4", DbType.Int32, ParameterDirection.Output, 0));
						lC.CommandText += " returning ID_PARAMETER";
						break;

					case ServerTypes.Oracle:
						lC.Parameters.Add(NewParameter("P4", DbType.Int32, ParameterDirection.Output, 0));
						lC.CommandText += " returning ID_PARAMETER INTO :P4";
						break;
					default:
						lC.CommandText += "; select @@IDENTITY";
						break;
				}
				// A null name is stored as an empty string; the other fields are copied as they
				// stand.
				foreach (CreateParamEnumerator pe in ParamEnum)
				{
					((IDbDataParameter)lC.Parameters["ParamName"]).Value = pe.Name ?? "";
					((IDbDataParameter)lC.Parameters["ValueType"]).Value = pe.ValueType;
					((IDbDataParameter)lC.Parameters["ParamType"]).Value = pe.ParamType;
					((IDbDataParameter)lC.Parameters["LogicalID"]).Value = pe.LogicalID;
					((IDbDataParameter)lC.Parameters["ParamOrder"]).Value = pe.Order;
					((IDbDataParameter)lC.Parameters["MullKoeff"]).Value = pe.Mul_Koeff;
					((IDbDataParameter)lC.Parameters["Status"]).Value = pe.Status;
					((IDbDataParameter)lC.Parameters["OverloadValue"]).Value = pe.OverloadValue;
					if (SType == ServerTypes.Oracle ||
						SType == ServerTypes.Firebird)
					{
						lC.ExecuteNonQuery();
						ParamIDs.Add(DBInfo.ObjectToInt(((IDbDataParameter)lC.Parameters["P4"]).Value));
					}
					else
					{
						object lRet = lC.ExecuteScalar();
						ParamIDs.Add(DBInfo.ObjectToInt(lRet));
					}
				}
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Creates measure definitions for the entries of MeasureEnum and links parameters to them.
		/// Known measures that are not marked default are inserted into PARAM_MEASURES. Unknown
		/// measures (type 0) and default ones go through _Measure_Add2, and the returned ID is kept
		/// per identifier. Later default entries that share an identifier with an already created
		/// measure are queued and linked after the loop. Success gets one 1 per input entry, but
		/// only when everything completes.
		/// </summary>
		internal bool _Measures_Repl_Add(List<CreateMeasuresEnumerator> MeasureEnum, out List<int> Success)
		{
			Success = new List<int>();
			IDbCommand lC = NewCommand("", CommandType.Text);
			string lStrTmp = "";
			// Each dialect supplies an insert prefix. On Firebird and Oracle a MERGE uses C0/C1 to
			// skip an existing MEASURE_TYPE and MEASURE_NUM pair; MySQL uses insert ignore; MSSQL
			// uses a plain INSERT. Any other server type returns false at once, with Success
			// empty.
			switch (SType)
			{
				case ServerTypes.Firebird:
					lStrTmp = "MERGE INTO param_measures USING RDB$DATABASE ON (MEASURE_TYPE = @C0 and MEASURE_NUM = @C1) WHEN NOT MATCHED THEN INSERT (MEASURE_TYPE, MEASURE_NUM, MEASURE_NAME, KOEFF, IS_MULTIPLIER) values ";
					lC.Parameters.Add(NewParameter("C0", DbType.Int32, ParameterDirection.Input, 0));
					lC.Parameters.Add(NewParameter("C1", DbType.Int32, ParameterDirection.Input, 0));
					break;
				case ServerTypes.MSSQL:
					lStrTmp = "INSERT INTO PARAM_MEASURES (MEASURE_TYPE, MEASURE_NUM, MEASURE_NAME, KOEFF, IS_MULTIPLIER) VALUES ";
					break;
				case ServerTypes.MySQL:
					lStrTmp = "insert ignore into param_measures (measure_type, measure_num, measure_name, koeff, is_multiplier) values ";
					break;
				case ServerTypes.Oracle:
					lStrTmp = "MERGE INTO PARAM_MEASURES USING DUAL ON (MEASURE_TYPE = :C0 and MEASURE_NUM = :C1) WHEN NOT MATCHED THEN INSERT (MEASURE_TYPE, MEASURE_NUM, MEASURE_NAME, KOEFF, IS_MULTIPLIER) VALUES ";
					lC.Parameters.Add(NewParameter("C0", DbType.Int32, ParameterDirection.Input, 0));
					lC.Parameters.Add(NewParameter("C1", DbType.Int32, ParameterDirection.Input, 0));
					break;
				default:
					return false;
			}
			string lNamePrm = (SType == ServerTypes.Oracle) ? ":MName" : "@MName";
			lC.Parameters.Add(NewParameter("MName", DbType.AnsiString, ParameterDirection.Input, ""));
			IDbCommand lC2 = NewCommand("update adapter_parameters set id_measure = @MeasID WHERE id_parameter = @ParamID", CommandType.Text);
			lC2.Parameters.Add(NewParameter("MeasID", DbType.Int32, ParameterDirection.Input, null));
			lC2.Parameters.Add(NewParameter("ParamID", DbType.Int32, ParameterDirection.Input, null));
			int lMI;
			// lMIs and lMeasID are parallel: position k holds a packed identifier already seen and
			// the ID _Measure_Add2 returned for it, or -1 if none has been created yet. lIsDef and
			// lParamIDs are also parallel and hold the deferred links.
			int lMeasType = 0;
			int lMeasNum = 0;
			int lID;
			List<int> lMIs = new List<int>();
			List<int> lMeasID = new List<int>();
			List<int> lIsDef = new List<int>();
			List<int> lParamIDs = new List<int>();
			try
			{
				foreach (CreateMeasuresEnumerator me in MeasureEnum)
				{
					// The prefix is restored on each pass because the VALUES tuple is appended to
					// CommandText further down.
					lC.CommandText = lStrTmp;
					lMI = me.Identifier;
					if (lMI != -1)
					{
						// Identifier packs the type in the upper 16 bits and the number in the
						// lower 16: 196613 (0x00030005) gives type 3, number 5.
						lMeasType = lMI >> 16;
						lMeasNum = lMI % 65536;
					}
					else
						if (!MeasuresNames.FindMeasure(me.Name, me.Koeff, ref lMeasType, ref lMeasNum))
						{
							// When the lookup by name and coefficient fails, the type is 0 and the
							// number -1, and lMI stays -1; a hit rebuilds lMI from the pair that
							// was found.
							lMeasType = 0;
							lMeasNum = -1;
						}
						else
							lMI = lMeasNum | (lMeasType << 16);
					// -1 is never looked up, so every unknown measure gets a slot of its own.
					if (lMI == -1)
						lID = -1;
					else
						lID = lMIs.IndexOf(lMI);
					// For an identifier seen before, a non-default entry adds nothing. A default
					// entry whose measure already has an ID is queued to be linked to its ParamID.
					// A default entry whose slot still holds -1 falls through and creates the
					// measure.
					if (lID >= 0)
					{
						if (!me.IsDefault)
							continue;
						else if (lMeasID[lID] != -1)
						{
							lIsDef.Add(lID);
							lParamIDs.Add(me.ParamID);
							continue;
						}
					}
					else
					{
						lMIs.Add(lMI);
						lID = lMIs.Count - 1;
						lMeasID.Add(-1);
					}
					// Type 0 (unknown) and default entries are created through _Measure_Add2, with
					// a number of -1 passed as 0; its bool result is not checked, and its out ID
					// fills the slot.
					if ((lMeasType == 0) || me.IsDefault)
					{
						int lOutID;
						_Measure_Add2(me.ParamID, lMeasType, (lMeasNum == -1) ? 0 : lMeasNum, me.Name, me.Koeff, me.IsMultiplier, me.IsDefault, out lOutID);
						lMeasID[lID] = lOutID;
						continue;
					}
					// C0 and C1 are the first two parameters on these dialects, so positions 0 and
					// 1 feed the MERGE ON condition.
					if ((SType == ServerTypes.Oracle) || (SType == ServerTypes.Firebird))
					{
						((IDbDataParameter)lC.Parameters[0]).Value = lMeasType;
						((IDbDataParameter)lC.Parameters[1]).Value = lMeasNum;
					}
					((IDbDataParameter)lC.Parameters["MName"]).Value = me.Name ?? "";
					// Type and number are written as integer literals, and the coefficient uses
					// the invariant culture so its decimal separator is always a dot; only the
					// name is a parameter. Example: type 3, number 5, coefficient 0.001 and
					// multiplier true append (3,5,@MName,0.001,'T').
					lC.CommandText += ("(" + lMeasType.ToString() + "," + lMeasNum.ToString() + "," + lNamePrm + ",");
					lC.CommandText += me.Koeff.ToString("g", System.Globalization.CultureInfo.InvariantCulture);
					lC.CommandText += (",'" + (me.IsMultiplier ? "T" : "F") + "')");
					lC.ExecuteNonQuery();
				}
				// Each queued default entry points at a slot whose measure ID was already known
				// when it was queued; that entry's parameter row gets this ID as id_measure.
				for (int Ind = 0; Ind < lIsDef.Count; Ind++)
				{
					((IDbDataParameter)lC2.Parameters[0]).Value = lMeasID[lIsDef[Ind]];
					((IDbDataParameter)lC2.Parameters[1]).Value = lParamIDs[Ind];
					lC2.ExecuteScalar();
				}
				for (int Ind = 0; Ind < MeasureEnum.Count; Ind++)
					Success.Add(1);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Firebird path of _Records_Repl_Add. UPDATE OR INSERT matches on adapter, time and
		/// RECORD_INDEX, so a repeated record updates its status and returns its existing ID_RECORD
		/// instead of adding a duplicate. A failure returns false, leaving RecordIDs with the IDs
		/// obtained before it; an empty list returns true.
		/// </summary>
		internal bool _Records_Repl_Add_FB(int AdapterID, List<ReplRecord2> RecList2, out List<int> RecordIDs)
		{
			IDbCommand lC = NewCommand("UPDATE OR INSERT INTO RECORDS(ID_ADAPTER,RECORD_TIME,STATUS,RECORD_INDEX) VALUES (@AdapterID,@RecTime,@Status,@RecID) MATCHING (ID_ADAPTER,RECORD_TIME,RECORD_INDEX) RETURNING ID_RECORD", CommandType.Text);
			RecordIDs = new List<int>();
			// Values are later set by positions 1 to 3, so the order of these Add calls must stay
			// as it is.
			lC.Parameters.Add(new FbParameter("AdapterID", AdapterID));
			lC.Parameters.Add(new FbParameter("RecTime", FbDbType.TimeStamp));
			lC.Parameters.Add(new FbParameter("Status", FbDbType.Integer));
			lC.Parameters.Add(new FbParameter("RecID", FbDbType.Integer));
			try
			{
				foreach (ReplRecord2 r2 in RecList2)
				{
					((IDbDataParameter)lC.Parameters[1]).Value = r2.RecTime;
					((IDbDataParameter)lC.Parameters[2]).Value = r2.Status;
					((IDbDataParameter)lC.Parameters[3]).Value = r2.ID;
					object lResVal = lC.ExecuteScalar();
					// The direct cast expects the returned ID_RECORD to arrive boxed as an Int32.
					RecordIDs.Add((int)lResVal);
				}
				return true;
			}
			catch 
			{
				return false;
			}
		}

		/// <summary>
		/// Adds the records of RecEnum for AdapterID through the server's Record_Add routine and
		/// returns the new record IDs in input order. Firebird is handled separately. Success
		/// starts false, so on the other servers an empty RecEnum returns false.
		/// </summary>
		internal bool _Records_Repl_Add(int AdapterID, List<ReplRecord2> RecEnum, out List<int> RecordIDs)
		{
			if (SType == ServerTypes.Firebird)
				return _Records_Repl_Add_FB(AdapterID, RecEnum, out RecordIDs); 

			bool Success = false;
			RecordIDs = new List<int>();
			if (SType != ServerTypes.Oracle)
			{
				string lCmd;
				// AdapterID is formatted into the text as an integer literal. The MSSQL batch
				// reads the procedure's output variable with a trailing SELECT; the other branch
				// passes session variable @id to Record_Add and selects it cast to an unsigned
				// integer.
				if (SType == ServerTypes.MSSQL)
					lCmd = string.Format("declare @id INT; EXEC Record_Add {0},@RecTime,@Status,@RecIndex,@id OUTPUT; SELECT @id;", AdapterID);
				else
					lCmd = string.Format("CALL Record_Add({0},@RecTime,@Status,@RecIndex,@id); SELECT CAST(@id AS UNSIGNED);", AdapterID);
				int i = 0;
				IDbCommand lC = NewCommand(lCmd, CommandType.Text);
				lC.Parameters.Add(NewParameter("RecTime", DbType.DateTime, ParameterDirection.Input, null));
				lC.Parameters.Add(NewParameter("Status", DbType.Int32, ParameterDirection.Input, null));
				lC.Parameters.Add(NewParameter("RecIndex", DbType.Int32, ParameterDirection.Input, null));
				foreach (ReplRecord2 RE in RecEnum)
				{
					((IDbDataParameter)lC.Parameters["RecTime"]).Value = RE.RecTime;
					((IDbDataParameter)lC.Parameters["Status"]).Value = RE.Status;
					((IDbDataParameter)lC.Parameters["RecIndex"]).Value = RE.ID;
					try
					{
						int lid = DBInfo.ObjectToInt(lC.ExecuteScalar());
						RecordIDs.Add(lid);
						Success = true;
					}
					catch
					{
						// The batch stops at the first failure, so RecordIDs match the records before it.
						Success = false;
						break;
					}
					i++;
				}
			}
			else
			{
				//ORACLE Specific
				IDbCommand lC = NewCommand("Record_Add", CommandType.StoredProcedure);
				// Oracle calls Record_Add as a stored procedure, binding by these parameter names
				// and reading each new ID from output REC_ID; on any failure the loop stops with
				// Success false.
				lC.Parameters.Add(NewParameter("ADAPTER_ID", DbType.Int32, ParameterDirection.Input, AdapterID));
				lC.Parameters.Add(NewParameter("REC_TIME", DbType.DateTime, ParameterDirection.Input, null));
				lC.Parameters.Add(NewParameter("STAT", DbType.Int32, ParameterDirection.Input, null));
				lC.Parameters.Add(NewParameter("REC_INDEX", DbType.Int32, ParameterDirection.Input, null));
				lC.Parameters.Add(NewParameter("REC_ID", DbType.Int32, ParameterDirection.Output, null));
				foreach (ReplRecord2 RE in RecEnum)
				{
					((IDbDataParameter)lC.Parameters["REC_TIME"]).Value = RE.RecTime;
					((IDbDataParameter)lC.Parameters["STAT"]).Value = RE.Status;
					((IDbDataParameter)lC.Parameters["REC_INDEX"]).Value = RE.ID;
					try
					{
						lC.ExecuteNonQuery();
						RecordIDs.Add(DBInfo.ObjectToInt((((IDbDataParameter)lC.Parameters["REC_ID"]).Value)));
						Success = true;
					}
					catch
					{
						Success = false;
						break;
					}
				}
			}
			return Success;
		}

		/// <summary>
		/// Writes the adapter's current-record time into RECORDS_CUR once for each entry of
		/// RecEnum, in order. Firebird uses UPDATE OR INSERT, Oracle merges on id_adapter so the
		/// last entry's time remains there, MySQL updates on a duplicate key, and MSSQL uses a
		/// plain INSERT. Server types outside these four return false.
		/// </summary>
		internal bool _Records_Cur_Repl_Add(int AdapterID, List<ReplRecord2> RecEnum, out List<int> RecordIDs)
		{
			RecordIDs = new List<int>();
			string reccomm;
			switch (SType)
			{
				case ServerTypes.Firebird:
					reccomm = "UPDATE OR INSERT INTO RECORDS_CUR(ID_ADAPTER,RECORD_TIME) VALUES (@AdapterID,@RecordTime)";
					break;
				case ServerTypes.Oracle:
					reccomm = "MERGE INTO RECORDS_CUR USING dual ON (id_adapter = :AdapterID) WHEN NOT MATCHED THEN INSERT (" +
						"id_adapter,record_time) VALUES (:AdapterID,:RecordTime)WHEN MATCHED THEN UPDATE SET record_time = :RecordTime";
					break;
				case ServerTypes.MySQL:
					reccomm = "insert into records_cur(id_adapter,record_time) values (@AdapterID,@RecordTime) " +
						"on duplicate key update record_time=values(record_time);";
					break;
				case ServerTypes.MSSQL:
					reccomm = "INSERT INTO RECORDS_CUR(ID_ADAPTER,RECORD_TIME) VALUES (@AdapterID,@RecordTime)";
					break;
				default:
					return false;
			}

			IDbCommand lC = NewCommand(reccomm, CommandType.Text);
			lC.Parameters.Add(NewParameter("AdapterID", DbType.Int32, ParameterDirection.Input, AdapterID));
			lC.Parameters.Add(NewParameter("RecordTime", DbType.DateTime, ParameterDirection.Input, null));
			try
			{
				for (int i = 0; i < RecEnum.Count; i++)
				{
					((IDbDataParameter)lC.Parameters["RecordTime"]).Value = RecEnum[i].RecTime;
					lC.ExecuteNonQuery();
					// Every entry gets the same ID, AdapterID with bit 30 set: adapter 7 yields
					// 0x40000007 (1073741831).
					RecordIDs.Add(AdapterID | 0x40000000);
				}
				return true;
			}
			catch 
			{
				// A failure returns false; RecordIDs holds one entry per row written before it.
				return false;
			}

		}

		#endregion Params
		#endregion INTERNAL METHODS
	}
}
