/*
 * Reads and writes the driver's data records, which come in two kinds: plain records (RECORDS and
 * DATA, keyed by record ID) and current records (RECORDS_CUR and DATA_CUR, one row per adapter,
 * keyed by adapter ID). Each helper builds an IDbCommand through NewCommand and NewParameter,
 * picks its SQL by server type where dialects differ, and reports success as a boolean.
 * Current-record IDs leave this code with bit 0x40000000 set, and that bit is masked off when they
 * come back; the public methods use it to route calls. Some helpers catch database errors and
 * return false, while the readers that use only try/finally pass exceptions on to the caller.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using System.Data.OracleClient;
using FirebirdSql.Data.FirebirdClient;
using MySql.Data.MySqlClient;

namespace MSSQLDrvDotNet
{
	public partial class StorageNet : IStorageNet
	{
		/// <summary>
		/// Lists the current record of an adapter when its time falls in the range, so the result
		/// holds at most as many rows as RECORDS_CUR has for that adapter. Database errors are not
		/// caught here.
		/// </summary>
		internal bool _Cur_Records_Enum(int AdapterID, DateTime FromTime, DateTime ToTime, out List<ReplRecord2> Recs)
		{
			Recs = new List<ReplRecord2>();
			IDbCommand cmd = NewCommand("select ID_ADAPTER, RECORD_TIME from RECORDS_CUR where ID_ADAPTER = @AdapterID and RECORD_TIME between @FromTime and @ToTime",CommandType.Text);
			cmd.Parameters.Add(NewParameter("AdapterID",DbType.Int32,ParameterDirection.Input,AdapterID));
			cmd.Parameters.Add(NewParameter("FromTime",DbType.DateTime,ParameterDirection.Input,FromTime));
			cmd.Parameters.Add(NewParameter("ToTime",DbType.DateTime,ParameterDirection.Input,ToTime));
			bool ret = false;
			IDataReader reader = null;
			try
			{
				reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					ReplRecord2 rec = new ReplRecord2();
					// The adapter ID is tagged with 0x40000000 so callers can tell it from a plain
					// record ID; for example, adapter 5 becomes 1073741829.
					rec.ID = Convert.ToInt32(reader.GetValue(0)) | 1073741824;
					rec.RecTime = reader.GetDateTime(1);
					// Current records have no stored status or index, so fixed values 1 and 0 are
					// returned.
					rec.Status = 1;
					rec.RecIndex = 0;
					Recs.Add(rec);
				}
				ret = true;
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			return ret;
		}
		/// <summary>
		/// Reads DATA rows for plain record IDs in batches whose size depends on the server,
		/// ordered by record time within each batch. An empty ID list returns true with an empty
		/// list. Any failing batch stops the loop and returns false with AList null.
		/// </summary>
		internal bool _Records_EnumValues(List<int> ARecIDs, out List<ReplRecordData> AList)
		{
			string sqlRecords = @"SELECT d.* FROM DATA d, records r WHERE d.ID_RECORD = r.ID_RECORD and r.ID_RECORD IN (";
			#region количество единовременных запросов
			int MaxRecords;
			bool ok = true;
			// Batch size per server: 256 for MSSQL, Firebird and any other server, and 1000 for
			// MySQL and Oracle.
			switch (_SType)
			{
				case ServerTypes.MSSQL:
					MaxRecords = 256;
					break;
				case ServerTypes.MySQL:
					MaxRecords = 1000;
					CheckMySQL();
					break;
				case ServerTypes.Firebird:
					MaxRecords = 256;
					break;
				case ServerTypes.Oracle:
					MaxRecords = 1000;
					break;
				default:
					MaxRecords = 256;
					break;
			}
			#endregion
			AList = new List<ReplRecordData>();
			int i = 0;
			IDbCommand cmd = NewCommand(sqlRecords,CommandType.Text);
			while(i < ARecIDs.Count)
			{
				int RecsLeft = ARecIDs.Count - i;
				// For example, 600 IDs on MSSQL run as batches of 256, 256 and 88.
				int RecCnt = Math.Min(MaxRecords,RecsLeft);
				string paramsID = "";
				for(int j = 0; j < RecCnt; j++)
				{
					// Each ID is followed by a comma, except the last one in the batch, which
					// closes the IN list.
					paramsID += ARecIDs[j+i].ToString() + ((j < RecCnt - 1) ? "," : ")");
				}
				paramsID += " order by r.RECORD_TIME";
				cmd.CommandText = sqlRecords + paramsID;
				IDataReader reader = null;
				try
				{
					reader = cmd.ExecuteReader();
					while (reader.Read())
					{
						ReplRecordData rd = new ReplRecordData();
						// Columns are read by position from d.*, so the DATA columns are taken to
						// be record ID, parameter ID, value and measure value, in that order.
						rd.RecID = Convert.ToInt32(reader.GetValue(0));
						rd.ParamID = Convert.ToInt32(reader.GetValue(1));
						rd.Value = reader.GetDouble(2);
						rd.MValue = reader.GetDouble(3);
						AList.Add(rd);
					}
					reader.Close();
					// The index moves on only after a batch has been read in full, so a failing
					// batch is never counted.
					i += RecCnt;
				}
				catch
				{
					ok = false;
					break;
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
			}
			if(!ok)
				AList = null;
			return ok;
		}

		/// <summary>
		/// Reads DATA_CUR rows for tagged current-record IDs in batches of 2048. Each ID has its
		/// tag removed before the query and regains it in the result. The rows carry no ORDER BY,
		/// so they arrive in whatever order the server returns them.
		/// </summary>
		internal bool _Cur_Records_EnumValues(List<int> ARecIDs, out List<ReplRecordData> AList)
		{
			int MaxRecords = 2048;
			bool ok = true;
			int i = 0;
			string sqlRecords = "SELECT * FROM data_cur WHERE ID_ADAPTER IN (";
			IDbCommand cmd = NewCommand(sqlRecords, CommandType.Text);
			AList = new List<ReplRecordData>();
			while (i < ARecIDs.Count)
			{
				int RecsLeft = ARecIDs.Count - i;
				int RecCnt = Math.Min(MaxRecords, RecsLeft);
				// The SQL is rebuilt from the prefix for every batch, so no earlier batch's IDs
				// carry over.
				string paramsID = sqlRecords;
				for (int j = 0; j < RecCnt; j++)
				{
					// The mask 0x3FFFFFFF removes the tag bit; for example, 1073741829 becomes
					// adapter 5.
					paramsID += (ARecIDs[j + i] & 1073741823).ToString() + ((j < RecCnt - 1) ? "," : ")");
				}
				cmd.CommandText = paramsID;
				IDataReader reader = null;
				try
				{
					reader = cmd.ExecuteReader();
					while (reader.Read())
					{
						ReplRecordData rd = new ReplRecordData();
						rd.RecID = Convert.ToInt32(reader.GetValue(0)) | 1073741824;
						rd.ParamID = Convert.ToInt32(reader.GetValue(1));
						rd.Value = reader.GetDouble(2);
						rd.MValue = reader.GetDouble(3);
						AList.Add(rd);
					}
					i += RecCnt;
				}
				catch
				{
					ok = false;
					break;
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
			}
			if (!ok)
				AList = null;
			return ok;
		}
		/// <summary>
		/// Writes each byte as two uppercase hex digits, so {0x00, 0x00, 0x01, 0x2C} gives
		/// "0000012C" and an empty array gives an empty string.
		/// </summary>
		private string BinToHex(byte[] buf)
		{
			StringBuilder b = new StringBuilder();
			for (int i = 0; i < buf.Length; i++)
			{
				b.Append(buf[i].ToString("X2"));
			}
			return b.ToString();
		}
		/// <summary>
		/// Firebird form of the value grid. It calls the same stored procedure as the other
		/// servers, but reads a single result set in which each row carries the record header and
		/// one parameter value together.
		/// </summary>
		internal bool _Records_EnumValuesExFB(int AdapterID, DateTime FromTime, DateTime ToTime, List<int> ParamIDs, out TViewerQueryResult_2 List)
		{
			List = new TViewerQueryResult_2() { Values = new List<TParameterRec>(), RecHeaders = new List<ReplRecord2>() };
			IDbCommand cmd = NewCommand("Records_Enum_ValuesEx", CommandType.StoredProcedure);
			cmd.Parameters.Add(NewParameter("id_adapter", DbType.Int32, ParameterDirection.Input, AdapterID));
			cmd.Parameters.Add(NewParameter("fromtime", DbType.DateTime, ParameterDirection.Input, FromTime));
			cmd.Parameters.Add(NewParameter("totime", DbType.DateTime, ParameterDirection.Input, ToTime));
			var sb = new StringBuilder();
			// Parameter IDs are sent as 10-digit zero-padded decimals joined end to end, so [5,
			// 300] becomes "00000000050000000300".
			for (int pi = 0; pi < ParamIDs.Count; pi++)
				sb.Append(ParamIDs[pi].ToString("D10"));
			cmd.Parameters.Add(NewParameter("params", DbType.Binary, ParameterDirection.Input, sb.ToString()));

				bool ret = false;
				IDataReader reader = null;
				try
				{
					reader = cmd.ExecuteReader();

					foreach (int pid in ParamIDs)
						List.Values.Add(new TParameterRec() { ID_Param = pid, Values = new List<ParamEnhValue>() });
					while (reader.Read())
					{
						int recidx = Convert.ToInt32(reader.GetValue(4));
						// A header is added only when the row's 0-based record index is past the
						// end of the list, so rows must arrive with record indexes that rise one
						// at a time. Each new header also adds a null placeholder to every
						// parameter's list, which keeps all lists as long as the header list.
						if (recidx >= List.RecHeaders.Count)
						{
							ReplRecord2 rec = new ReplRecord2();
							rec.ID = Convert.ToInt32(reader.GetValue(0));
							rec.RecTime = reader.GetDateTime(1);
							rec.Status = Convert.ToInt32(reader.GetValue(2));
							rec.RecIndex = Convert.ToInt32(reader.GetValue(3));
							List.RecHeaders.Add(rec);
							for (int pri = 0; pri < ParamIDs.Count; pri++)
								List.Values[pri].Values.Add(new ParamEnhValue() { IsNull = 1 } );
						}

						// Column 5 is the position of the parameter in ParamIDs, not its ID; a
						// null value in column 6 leaves the placeholder marked as null.
						int paridx = Convert.ToInt32(reader.GetValue(5));
						ParamEnhValue param = new ParamEnhValue();
						if (!reader.IsDBNull(6))
						{
							param.Value = reader.GetDouble(6);
							param.IsNull = 0;
							List.Values[paridx].Values[recidx]=param;
						}
					}
					ret = true;
				}
				finally
				{
					if (reader != null)
						reader.Close();
				}
				return ret;
		}

		/// <summary>
		/// Builds a grid of values, one list per requested parameter and one slot per record
		/// header, for one adapter and time range. Firebird goes to its own form; the other servers
		/// read two result sets, the first holding the headers and the second holding the values
		/// that are present.
		/// </summary>
		internal bool _Records_EnumValuesEx(int AdapterID, DateTime FromTime, DateTime ToTime, List<int> ParamIDs, out TViewerQueryResult_2 List)
		{
			if (_SType == ServerTypes.Firebird)
				return _Records_EnumValuesExFB(AdapterID, FromTime, ToTime, ParamIDs, out List);
			List = new TViewerQueryResult_2() { Values = new List<TParameterRec>(), RecHeaders = new List<ReplRecord2>() };
			IDbCommand cmd = NewCommand("Records_Enum_ValuesEx", CommandType.StoredProcedure);

			//<Параметры>Идентификаторы параметров настроек
			byte[] pidbin = new byte[ParamIDs.Count * 4];
			// Packs each parameter ID into 4 bytes, most significant byte first; for example, 300
			// becomes 00 00 01 2C.
			for (int pi = 0; pi < ParamIDs.Count; pi++)
			{
				for (int bi = 3; bi >= 0; bi--)
					pidbin[pi * 4 + 3 - bi] = (byte)(ParamIDs[pi] >> (bi * 8));
			}

			// The parameter names and encodings differ per server to match each server's stored
			// procedure: raw bytes for MSSQL, a hex string for MySQL, and 10-digit decimals plus
			// two output cursors for Oracle.
			switch (SType)
			{
				case ServerTypes.Firebird:
					return false;
				case ServerTypes.MSSQL:
					cmd.Parameters.Add(NewParameter("id_ada", DbType.Int32, ParameterDirection.Input, AdapterID));
					cmd.Parameters.Add(NewParameter("fromti", DbType.DateTime, ParameterDirection.Input, FromTime));
					cmd.Parameters.Add(NewParameter("totime", DbType.DateTime, ParameterDirection.Input, ToTime));
					cmd.Parameters.Add(NewParameter("params", DbType.Binary, ParameterDirection.Input, pidbin));
					break;
				case ServerTypes.MySQL:
					cmd.Parameters.Add(NewParameter("id_adap", DbType.Int32, ParameterDirection.Input, AdapterID));
					cmd.Parameters.Add(NewParameter("fromtim", DbType.DateTime, ParameterDirection.Input, FromTime));
					cmd.Parameters.Add(NewParameter("totime", DbType.DateTime, ParameterDirection.Input, ToTime));
					cmd.Parameters.Add(NewParameter("paramsID", DbType.Binary, ParameterDirection.Input, BinToHex(pidbin)));
					break;

				case ServerTypes.Oracle:
					cmd.Parameters.Add(NewParameter("v_id_ada", DbType.Int32, ParameterDirection.Input, AdapterID));
					cmd.Parameters.Add(NewParameter("v_fromti", DbType.DateTime, ParameterDirection.Input, FromTime));
					cmd.Parameters.Add(NewParameter("v_totime", DbType.DateTime, ParameterDirection.Input, ToTime));
					var sbd = new StringBuilder();
					for (int pi = 0; pi < ParamIDs.Count; pi++)
						sbd.Append(ParamIDs[pi].ToString("D10"));
					cmd.Parameters.Add(NewParameter("v_params", DbType.AnsiString, ParameterDirection.Input, sbd.ToString()));
					//<Аутпут>
					cmd.Parameters.Add(new OracleParameter("cv_1", OracleType.Cursor) { Direction = ParameterDirection.Output });
					cmd.Parameters.Add(new OracleParameter("cv_2", OracleType.Cursor) { Direction = ParameterDirection.Output });
					break;
				default:
					return false;
			}
			

			bool ret = false;
			IDataReader reader = null;
			try
			{
				reader = cmd.ExecuteReader();
				//1
				int recCount = 0;
				while (reader.Read())
				{
					ReplRecord2 rec = new ReplRecord2();
					rec.ID = Convert.ToInt32(reader.GetValue(0));
					rec.RecTime = reader.GetDateTime(1);
					rec.Status = Convert.ToInt32(reader.GetValue(2));
					rec.RecIndex = Convert.ToInt32(reader.GetValue(3));
					List.RecHeaders.Add(rec);
					recCount++;
				}

				// Every slot starts as null, so a record with no value for a parameter stays
				// marked IsNull = 1.
				foreach (int pid in ParamIDs)
				{
					TParameterRec tpr = new TParameterRec();
					tpr.ID_Param = pid;
					tpr.Values = new List<ParamEnhValue>();
					for (int i = 0; i < recCount; i++)
					{
						ParamEnhValue pv = new ParamEnhValue();
						pv.IsNull = 1;
						tpr.Values.Add(pv);
					}
					List.Values.Add(tpr);
				}
				//2
				reader.NextResult();
				while (reader.Read())
				{
					int paridx = Convert.ToInt32(reader.GetValue(0));
					int recidx = Convert.ToInt32(reader.GetValue(1));
					double param = reader.GetDouble(2);
					// The element is copied out, changed and stored back; if ParamEnhValue is a
					// struct, changing the copy alone would not reach the list.
					ParamEnhValue val = List.Values[paridx].Values[recidx-1];
						val.Value = param;
						val.IsNull = 0;
					List.Values[paridx].Values[recidx - 1] = val;
				}
				ret = true;
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			return ret;
		}
		/// <summary>
		/// A nonzero DBType writes the adapter's single current record, and RecID is then the
		/// adapter ID without the tag bit. DBType 0 adds a plain record and returns its new ID.
		/// RecID stays -1 whenever the command fails.
		/// </summary>
		internal bool _Record_Add(int AdapterID, int DBType, DateTime RecTime, int Status, int RecIndex, out int RecID)
		{
			RecID = -1;
			IDbCommand cmd = NewCommand("", CommandType.Text);
			if(DBType != 0)
			{
				// Firebird, Oracle and MySQL upsert on the adapter so the current record's time is
				// replaced; any other server, MSSQL included, issues a plain insert.
				switch (SType)
				{
					case ServerTypes.Firebird:
						cmd.CommandText = "UPDATE OR INSERT INTO RECORDS_CUR(id_adapter,record_time) values (@AdapterID,@RecTime)";
						break;
					case ServerTypes.Oracle:
						cmd.CommandText = "MERGE INTO RECORDS_CUR USING dual ON (id_adapter = :AdapterID) WHEN NOT MATCHED THEN INSERT (id_adapter,record_time) values (:AdapterID,:RecTime)" +
							"WHEN MATCHED THEN UPDATE SET record_time = :RecTime";
						break;
					case ServerTypes.MySQL:
						cmd.CommandText = "insert into records_cur(id_adapter,record_time) VALUES (@AdapterID,@RecTime) on duplicate key update record_time=values(record_time)";
						break;
					default:
						cmd.CommandText = "INSERT INTO RECORDS_CUR(id_adapter,record_time) values (@AdapterID,@RecTime)";
						break;
				}
				cmd.Parameters.Add(NewParameter("AdapterID", DbType.Int32, ParameterDirection.Input, AdapterID));
				cmd.Parameters.Add(NewParameter("RecTime",DbType.DateTime,ParameterDirection.Input,RecTime)); //RECORD_TIME DATETIME NOT NULL
				try
				{
					cmd.ExecuteNonQuery();
					RecID = AdapterID;
					return true;
				}
				catch
				{
					return false;
				}
			}else
			{
				if (SType == ServerTypes.Firebird)
				{
					// Firebird matches on adapter, time and index, so writing the same triple
					// again returns the existing record's ID.
					cmd.CommandText = "UPDATE OR INSERT INTO RECORDS(id_adapter,record_time,status,record_index) values (@AdapterID,@RecTime,@Status,@RecIndex) MATCHING (id_adapter,record_time,record_index) RETURNING ID_RECORD";
					cmd.Parameters.Add(NewParameter("AdapterID", DbType.Int32, ParameterDirection.Input, AdapterID));
					cmd.Parameters.Add(NewParameter("RecTime", DbType.DateTime, ParameterDirection.Input, RecTime)); //RECORD_TIME DATETIME NOT NULL
					cmd.Parameters.Add(NewParameter("Status", DbType.Int32, ParameterDirection.Input, Status)); //STATUS INTEGER NOT NULL
					cmd.Parameters.Add(NewParameter("RecIndex", DbType.Int32, ParameterDirection.Input, RecIndex)); //RECORD_INDEX INTEGER NOT NULL
					try
					{
						var r = cmd.ExecuteScalar();
						RecID = DBInfo.ObjectToInt(r);
						return true;
					}
					catch
					{
						return false;
					}
				}else
				{

					// The other servers use the Record_Add procedure and read the new ID from its
					// REC_ID output parameter.
					cmd.CommandText = "Record_Add";
					cmd.CommandType = CommandType.StoredProcedure;
					cmd.Parameters.Add(NewParameter("ADAPTER_ID", DbType.Int32, ParameterDirection.Input, AdapterID));
					cmd.Parameters.Add(NewParameter("REC_TIME", DbType.DateTime, ParameterDirection.Input, RecTime));
					cmd.Parameters.Add(NewParameter("STAT", DbType.Int32, ParameterDirection.Input, Status));
					cmd.Parameters.Add(NewParameter("REC_INDEX", DbType.Int32, ParameterDirection.Input, RecIndex));
					cmd.Parameters.Add(NewParameter("REC_ID", DbType.Int32, ParameterDirection.Output, 0));
					try
					{
						cmd.ExecuteNonQuery();
						RecID = DBInfo.ObjectToInt(((IDbDataParameter)cmd.Parameters["REC_ID"]).Value);
						return true;
					}
					catch
					{
						return false;
					}

				}
			}
		}
		/// <summary>
		/// Deletes the adapter's plain records. With the default DateTime it deletes all of them;
		/// otherwise it deletes only those strictly before ClearToDate.
		/// </summary>
		internal bool _Records_Delete(int AdapterID, DateTime ClearToDate)
		{
			string sql = "delete from RECORDS where ID_ADAPTER = " + AdapterID.ToString();
			bool HasDate = ClearToDate != default(DateTime);
			if (HasDate)
				sql += " and RECORD_TIME < @ClearToDate";
			IDbCommand cmd = NewCommand(sql,CommandType.Text);
			if(HasDate)
				cmd.Parameters.Add(NewParameter("ClearToDate", DbType.DateTime, ParameterDirection.Input, ClearToDate));
			try
			{
				cmd.ExecuteNonQuery();
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Finds the first or last plain record of an adapter by time, with ties broken by ID in
		/// the same direction. For current records there is one row per adapter, so Direction is
		/// ignored and OuterID is the adapter ID. It returns false with OuterID -1 when no row
		/// exists, and database errors are not caught.
		/// </summary>
		internal bool _Record_GetOuterMostID(int AdapterID, int DBType, TRecordOutermostDirection Direction, out int OuterID, out DateTime Time, out bool RecExists)
		{
			OuterID = -1;
			RecExists = false;
			Time = default(DateTime);
			IDbCommand cmd = NewCommand("",CommandType.Text);
			if(DBType == 0)
			{
				switch(SType)
				{
					case ServerTypes.Firebird:
						cmd.CommandText = "select ID_RECORD,RECORD_TIME from RECORDS where ID_ADAPTER = @AdapterID order by RECORD_TIME {0},ID_RECORD {0} ROWS 1";
						break;
					case ServerTypes.Oracle:
						cmd.CommandText = "SELECT * FROM (select ID_RECORD,RECORD_TIME from RECORDS where ID_ADAPTER = :AdapterID order by RECORD_TIME {0},ID_RECORD {0}) WHERE ROWNUM < 2";
						break;
					case ServerTypes.MySQL:
						cmd.CommandText = "select id_record,record_time from records where id_adapter = @AdapterID order by record_time {0},id_record {0} limit 1";
						break;
					default:
						cmd.CommandText = "select TOP 1 ID_RECORD,RECORD_TIME from RECORDS where ID_ADAPTER = @AdapterID order by RECORD_TIME {0},ID_RECORD {0}";
						break;
				}
				// An empty string keeps the ascending default for First, and "desc" is used for
				// Last; both {0} slots take the same text.
				string dir = Direction == TRecordOutermostDirection.First ? "" : "desc";
				cmd.CommandText = string.Format(cmd.CommandText, dir);
				
			}else
				cmd = NewCommand("select id_adapter,record_time from records_cur where id_adapter = @AdapterID", CommandType.Text);

			cmd.Parameters.Add(NewParameter("AdapterID",DbType.Int32,ParameterDirection.Input,AdapterID));
			bool ret = false;
			IDataReader reader = null;
			try
			{
				reader = cmd.ExecuteReader();
				if(reader.Read())
				{
					OuterID = Convert.ToInt32(reader.GetValue(0));
					Time = reader.GetDateTime(1);
					RecExists = ret = true;
				}
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}
			return ret;
		}
		/// <summary>
		/// True only when a record was found; otherwise LastID keeps the -1 set by the lookup.
		/// </summary>
		internal bool _Record_GetLastID(int AdapterID, int DBType, out int LastID)
		{
			DateTime LastTime;
			bool RecordExists;
			bool ret = _Record_GetOuterMostID(AdapterID, DBType, TRecordOutermostDirection.Last, out LastID, out LastTime, out RecordExists);

			return ret && RecordExists;
		}
		/// <summary>
		/// Returns false when the adapter has no record, which GetLastRecTime reports as
		/// Object_or_Parent_not_Exists while the connection is open. In that case LastID is -1 and
		/// Time is the default value.
		/// </summary>
		internal bool _Record_GetLast2(int AdapterID, int DBType, out int LastID, out DateTime Time)
		{
			bool RecordExists;
			bool ret = _Record_GetOuterMostID(AdapterID, DBType, TRecordOutermostDirection.Last, out LastID, out Time, out RecordExists);
			if(!RecordExists)
				LastID = -1;

			return ret;
		}
		internal bool _Record_GetFirstID(int AdapterID, int DBType, out int FirstID)
		{
			DateTime FirstTime;
			bool RecordExists;
			bool ret = _Record_GetOuterMostID(AdapterID, DBType, TRecordOutermostDirection.First, out FirstID, out FirstTime, out RecordExists);

			return ret && RecordExists;
		}
		/// <summary>
		/// Same as the last-record variant but in ascending order; GetFirstRecTime reports a
		/// missing record as Failed while connected.
		/// </summary>
		internal bool _Record_GetFirst2(int AdapterID, int DBType, out int FirstID, out DateTime Time)
		{
			bool RecordExists;
			bool ret = _Record_GetOuterMostID(AdapterID, DBType, TRecordOutermostDirection.First, out FirstID, out Time, out RecordExists);
			if(!RecordExists)
				FirstID = -1;

			return ret;
		}
		/// <summary>
		/// Reads a plain record's header. When no row exists it returns false, with Status and
		/// RecordIndex -1 and RecTime at its default; database errors are not caught.
		/// </summary>
		internal bool _Record_Get(int RecordID, out DateTime RecTime, out int Status, out int RecordIndex)
		{
			bool RecordExists = false;
			RecTime = default(DateTime);
			Status = RecordIndex = -1;

			IDbCommand cmd = NewCommand("select RECORD_TIME,RECORDS.STATUS,RECORD_INDEX from RECORDS where ID_RECORD = "+RecordID.ToString(), CommandType.Text);

		    IDataReader reader = null;
			try
			{
				reader = cmd.ExecuteReader();
				if(reader.Read())
				{
					RecTime = reader.GetDateTime(0);
					Status = Convert.ToInt32(reader.GetValue(1));
					RecordIndex = Convert.ToInt32(reader.GetValue(2));
					RecordExists = true;
				}
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}
			return RecordExists;
		}
		/// <summary>
		/// RecordID is an adapter ID without the tag bit. A found row gives Status 1 and
		/// RecordIndex equal to that ID. No row, a failed query, or a value that does not cast to
		/// DateTime all end in false.
		/// </summary>
		internal bool _Record_Cur_Get(int RecordID, out DateTime RecTime, out int Status, out int RecordIndex)
		{
			RecTime = default(DateTime);
			Status = RecordIndex = -1;
			IDbCommand cmd = NewCommand("select RECORD_TIME from RECORDS_CUR where ID_ADAPTER = " + RecordID.ToString(), CommandType.Text);
			try
			{
				object r = cmd.ExecuteScalar();
				if (r != null)
				{
					Status = 1;
					RecTime = (DateTime)r;
					RecordIndex = RecordID;
					return true;
				}
				return false;
				
			}
			catch
			{
				return false;
			}
		}
		internal bool _Record_Delete(int RecordID)
		{
			IDbCommand cmd = NewCommand("delete from RECORDS where ID_RECORD = "+RecordID.ToString(),CommandType.Text);
			try
			{
				cmd.ExecuteNonQuery();
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Writes one value of a plain record. Firebird, Oracle and MySQL upsert on the pair of
		/// record and parameter; any other server inserts into update_data rather than DATA.
		/// </summary>
		internal bool _Record_SetParamValue(int RecordID, int ParamID, double Value, double MeasureValue)
		{
			#region cmdDataset
			string sql;
			switch (SType)
			{
				case ServerTypes.Firebird:
					sql = "update or insert into DATA (id_record,id_parameter,param_value,measure_value) values (@RecordID,@ParamID,@Value,@MeasureValue)";
					break;
				case ServerTypes.Oracle:
					sql = "MERGE INTO data USING dual ON (id_record = :RecordID and id_parameter = :ParamID) WHEN NOT MATCHED THEN INSERT (id_record,id_parameter,param_value,measure_value) values (:RecordID,:ParamID,:Value,:MeasureValue)" +
						"WHEN MATCHED THEN UPDATE SET param_value = :Value, measure_value = :MeasureValue";
					break;
				case ServerTypes.MySQL:
					sql = "insert into DATA (id_record,id_parameter,param_value,measure_value) values (@RecordID,@ParamID,@Value,@MeasureValue) on duplicate key update param_value=values(param_value), measure_value=VALUES(measure_value)";
					break;
				default:
					sql = "insert into update_data (id_record,id_parameter,param_value,measure_value) values (@RecordID,@ParamID,@Value,@MeasureValue)";
					break;
			}
			IDbCommand cmd = NewCommand(sql,
			CommandType.Text);
			#endregion
			cmd.Parameters.Add(NewParameter("RecordID",DbType.Int32,ParameterDirection.Input,RecordID));
			cmd.Parameters.Add(NewParameter("ParamID", DbType.Int32, ParameterDirection.Input, ParamID));
			cmd.Parameters.Add(NewParameter("Value", DbType.Double, ParameterDirection.Input, Value));
			cmd.Parameters.Add(NewParameter("MeasureValue", DbType.Double, ParameterDirection.Input, MeasureValue));
			try
			{
				cmd.ExecuteNonQuery();
				return true;
			}catch
			{
				return false;
			}
		}
		/// <summary>
		/// Same as the plain value writer, but keyed on the pair of adapter and parameter in
		/// DATA_CUR; the default branch inserts into DATA_CUR directly.
		/// </summary>
		internal bool _Cur_Record_SetParamValue(int AdapterID, int ParamID, double Value, double MeasureValue)
		{
			string sql;
			switch (SType)
			{
				case ServerTypes.Firebird:
					sql = "UPDATE OR INSERT INTO DATA_CUR (ID_ADAPTER,ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE) values (@AdapterID,@ParamID,@Value,@MeasureValue)";
					break;
				case ServerTypes.Oracle:
					sql = "MERGE INTO DATA_CUR USING DUAL ON (ID_ADAPTER = :AdapterID AND ID_PARAMETER = :ParamID) WHEN NOT MATCHED THEN INSERT (ID_ADAPTER,ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE) values (:AdapterID,:ParamID,:Value,:MeasureValue)" +
						"WHEN MATCHED THEN UPDATE SET PARAM_VALUE = :Value, MEASURE_VALUE = :MeasureValue";
					break;
				case ServerTypes.MySQL:
					sql = "insert into data_cur (id_adapter,id_parameter,param_value,measure_value) values (@AdapterID,@ParamID,@Value,@MeasureValue) on duplicate key update param_value=values(param_value), measure_value=values(measure_value)";
					break;
				default:
					sql = "INSERT INTO DATA_CUR (ID_ADAPTER,ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE) values (@AdapterID,@ParamID,@Value,@MeasureValue)";
					break;
			}
			IDbCommand cmd = NewCommand(sql,CommandType.Text);
			cmd.Parameters.Add(NewParameter("AdapterID", DbType.Int32, ParameterDirection.Input, AdapterID));
			cmd.Parameters.Add(NewParameter("ParamID", DbType.Int32, ParameterDirection.Input, ParamID));
			cmd.Parameters.Add(NewParameter("Value", DbType.Double, ParameterDirection.Input, Value));
			cmd.Parameters.Add(NewParameter("MeasureValue", DbType.Double, ParameterDirection.Input, MeasureValue));
			try
			{
				cmd.ExecuteNonQuery();
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// Lists a plain record's values. A record with no DATA rows returns true with an empty
		/// list.
		/// </summary>
		internal bool _Record_GetValues(int RecordID, out List<TDatabaseValueExt> Values)
		{
			Values = new List<TDatabaseValueExt>();
			IDbCommand cmd = NewCommand("SELECT ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE FROM DATA WHERE ID_RECORD = "+RecordID.ToString(),CommandType.Text);
			bool ret = false;
			IDataReader reader = null;
			try
			{
				reader = cmd.ExecuteReader();
				while(reader.Read())
				{
					TDatabaseValueExt v = new TDatabaseValueExt();
					v.ID = Convert.ToInt32(reader.GetValue(0));
					v.Value = reader.GetDouble(1);
					v.MeasureValue = reader.GetDouble(2);
					Values.Add(v);
				}
				ret = true;
			}
			finally
			{
				if(reader != null)
					reader.Close();
			}
			return ret;
		}
		/// <summary>
		/// RecordID here is the untagged adapter ID, matched against DATA_CUR.ID_ADAPTER.
		/// </summary>
		internal bool _Cur_Record_GetValues(int RecordID, out List<TDatabaseValueExt> Values)
		{
			Values = new List<TDatabaseValueExt>();
			IDbCommand cmd = NewCommand("SELECT ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE FROM DATA_CUR WHERE ID_ADAPTER = " + RecordID.ToString(), CommandType.Text);
			bool ret = false;
			IDataReader reader = null;
			try
			{
				reader = cmd.ExecuteReader();
				while (reader.Read())
				{
					TDatabaseValueExt v = new TDatabaseValueExt();
					v.ID = Convert.ToInt32(reader.GetValue(0));
					v.Value = reader.GetDouble(1);
					v.MeasureValue = reader.GetDouble(2);
					Values.Add(v);
				}
				ret = true;
			}
			finally
			{
				if (reader != null)
					reader.Close();
			}
			return ret;
		}

		/// <summary>
		/// Success means only that the statement ran; an ID that matches no row still returns true.
		/// </summary>
		internal bool _Record_SetStatus(int RecordID, int Status)
		{
			IDbCommand cmd = NewCommand("update RECORDS set STATUS = @Status where ID_RECORD = @RecordID", CommandType.Text);
			cmd.Parameters.Add(NewParameter("Status", DbType.Int32, ParameterDirection.Input, Status));
			cmd.Parameters.Add(NewParameter("RecordID", DbType.Int32, ParameterDirection.Input, RecordID));
			try
			{
				cmd.ExecuteNonQuery();
				return true;
			}catch
			{
				return false;
			}
		}
		/// <summary>
		/// DBType 0 updates a plain record by its ID; any other value updates the current record,
		/// treating RecordID as the adapter ID. Both forms share the same parameter names.
		/// </summary>
		internal bool _Record_SetTime(int RecordID, DateTime RecTime, int DBType)
		{
			IDbCommand cmd;
			if (DBType == 0)
			{
				cmd = NewCommand("UPDATE RECORDS SET RECORD_TIME = @RecTime WHERE ID_RECORD = @RecordID", CommandType.Text);
			}
			else
			{
				cmd = NewCommand("UPDATE RECORDS_CUR SET RECORD_TIME = @RecTime WHERE ID_ADAPTER = @RecordID", CommandType.Text);
			}
			cmd.Parameters.Add(NewParameter("RecTime", DbType.DateTime, ParameterDirection.Input, RecTime));
			cmd.Parameters.Add(NewParameter("RecordID", DbType.Int32, ParameterDirection.Input, RecordID));
			try
			{
				cmd.ExecuteNonQuery();
				return true;
			}
			catch
			{
				return false;
			}
		}
		/// <summary>
		/// As with the status update, the count of affected rows is not checked, so an unknown ID
		/// still returns true.
		/// </summary>
		internal bool _Record_SetIndex(int RecordID, int Index)
		{
			IDbCommand cmd = NewCommand("update RECORDS set RECORD_INDEX = @Index where ID_RECORD = @RecordID", CommandType.Text);
			cmd.Parameters.Add(NewParameter("Index", DbType.Int32, ParameterDirection.Input, Index));
			cmd.Parameters.Add(NewParameter("RecordID", DbType.Int32, ParameterDirection.Input, RecordID));
			try
			{
				cmd.ExecuteNonQuery();
				return true;
			}
			catch
			{
				return false;
			}
		}
	}
}
