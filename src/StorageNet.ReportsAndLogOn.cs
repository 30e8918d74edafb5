/*
 * Writes replicated measurement rows and reads report data for several database servers, choosing
 * SQL text, parameter names and encodings by the server type held in SType. The two writers take
 * ReplRecordData lists and fill a Success list with one entry per row written; when a write fails
 * they return false. The report readers pack parameter IDs into the form each server's stored
 * procedure expects, run it, and store returned values into the caller's TParameterRec lists by
 * parameter and interval index. The connection helpers parse a Key=Value settings text into a
 * provider-specific connection string builder and create the matching connection. LogON uses them
 * to open Storage, check the user and start a logged session.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OracleClient;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.Reflection;
using System.IO;
using System.Windows.Forms;
using FirebirdSql.Data.FirebirdClient;
using MySql.Data.MySqlClient;
using System.Globalization;
using System.Transactions;

namespace MSSQLDrvDotNet
{
    public partial class StorageNet : IStorageNet
    {
        #region	Data Writing (insert values)

        /// <summary>
        /// Writes each record's value and measure value into DATA keyed by record and parameter;
        /// RewriteData chooses whether existing rows are overwritten or kept. MSSQL and MySQL get
        /// one multi-row statement, while Firebird and Oracle run one parameterized statement per
        /// row inside a transaction. It returns false, with no rows written, for any other server
        /// type.
        /// </summary>
        internal bool _Records_Repl_SetValues(bool RewriteData, List<ReplRecordData> RecVals, out List<int> Success)
        {
            // Success gets one entry per row handled, so on success its count equals
            // RecVals.Count.
            Success = new List<int>();
            string cmdUpdate;
            var sb = new StringBuilder();
            // Each case sets only the statement text; which execution path runs is chosen after
            // the switch.
            switch (SType)
            {
                case ServerTypes.Firebird:
                    cmdUpdate = RewriteData ? "UPDATE OR INSERT INTO DATA (ID_RECORD,ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE) VALUES (@ID_RECORD,@ID_PARAMETER,@PARAM_VALUE,@MEASURE_VALUE)" 
                                            : "MERGE INTO DATA USING RDB$DATABASE ON (ID_RECORD = @ID_RECORD and ID_PARAMETER = @ID_PARAMETER) WHEN NOT MATCHED THEN INSERT (ID_RECORD,ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE) VALUES (@ID_RECORD,@ID_PARAMETER,@PARAM_VALUE,@MEASURE_VALUE)";
                    break;
                case ServerTypes.MSSQL:
                    // MSSQL inserts into UPDATE_DATA or IGNORE_DATA rather than into DATA, so
                    // whether a row is replaced or skipped depends on those objects, not on this
                    // text.
                    cmdUpdate = RewriteData ? "INSERT INTO UPDATE_DATA VALUES " : "INSERT INTO IGNORE_DATA VALUES ";
                    break;
                case ServerTypes.MySQL:
                    cmdUpdate = RewriteData ? "INSERT INTO DATA VALUES " : "INSERT IGNORE INTO DATA VALUES ";
                    break;
                case ServerTypes.Oracle:
                    cmdUpdate = "MERGE INTO DATA USING dual ON (id_record = :ID_RECORD and ID_PARAMETER = :ID_PARAMETER) WHEN NOT MATCHED THEN INSERT (ID_RECORD,ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE) VALUES (:ID_RECORD,:ID_PARAMETER,:PARAM_VALUE,:MEASURE_VALUE)";
                    // Without RewriteData the MERGE has only a NOT MATCHED branch, so existing
                    // rows keep their values.
                    if (RewriteData)
                    {
                        cmdUpdate += " WHEN MATCHED THEN UPDATE SET PARAM_VALUE = :PARAM_VALUE, MEASURE_VALUE = :MEASURE_VALUE";
                    }
                    break;
                default:
                    return false;
            }
            // The literal-values path appends each record as a tuple after the INSERT prefix and
            // sends the whole batch in a single ExecuteNonQuery.
            if (SType == ServerTypes.MSSQL || _SType == ServerTypes.MySQL)
            {
                int i = 0;
                sb.Append(cmdUpdate);
                foreach (ReplRecordData rdata in RecVals)
                {
                    sb.Append("(");
                    // The mask keeps the low 30 bits of the record ID, for example 0x40000005
                    // becomes 5. The same masking is used in the parameterized path and in
                    // _Records_Cur_Repl_SetValues.
                    sb.Append(rdata.RecID & 0x3FFFFFFF);
                    sb.Append(",");
                    sb.Append(rdata.ParamID);
                    sb.Append(",");
                    // The "g" format with the invariant culture always writes '.' as the decimal
                    // separator, so 1.5 becomes "1.5" whatever the current culture is; very large
                    // or small values come out in exponent form such as 1E+20.
                    sb.Append(rdata.Value.ToString("g", CultureInfo.InvariantCulture));
                    sb.Append(",");
                    sb.Append(rdata.MValue.ToString("g", CultureInfo.InvariantCulture));
                    sb.Append(")");
                    // Tuples are separated by commas and the last one is followed by a space, so
                    // three records give "(..),(..),(..) ", ready for the optional ON DUPLICATE
                    // KEY clause.
                    sb.Append(i < RecVals.Count - 1 ? "," : " ");
                    Success.Add(1);
                    i++;
                }
                // Only MySQL with RewriteData gets the upsert clause, which replaces both value
                // columns on a key collision. Every other combination just ends the statement.
                if (SType == ServerTypes.MySQL & RewriteData)
                {
                    sb.Append("ON DUPLICATE KEY UPDATE PARAM_VALUE=VALUES(PARAM_VALUE),MEASURE_VALUE=VALUES(MEASURE_VALUE);");
                }
                else
                {
                    sb.Append(";");
                }
                // The batch is a single statement, so it either succeeds as a whole or fails as a
                // whole.
                IDbCommand Cmd = NewCommand(sb.ToString(), CommandType.Text);
                try
                {
                    Cmd.ExecuteNonQuery();
                    return true;
                }
                catch
                {
                    // Success was filled while the text was built, so it is emptied here to report
                    // that none of the rows were written.
                    Success.Clear();
                    return false;
                }
            }
            else
            {
                // One command is prepared once and reused for every row, with only the parameter
                // values changing between executions.
                IDbCommand Cmd = NewCommand(cmdUpdate, CommandType.Text);
                Cmd.Parameters.Add(NewParameter("ID_RECORD", DbType.Int32, ParameterDirection.Input, 0));
                Cmd.Parameters.Add(NewParameter("ID_PARAMETER", DbType.Int32, ParameterDirection.Input, 0));
                Cmd.Parameters.Add(NewParameter("ID_RECORD", DbType.Int32, ParameterDirection.Input, 0));
                Cmd.Parameters.Add(NewParameter("ID_PARAMETER", DbType.Int32, ParameterDirection.Input, 0));
                Cmd.Parameters.Add(NewParameter("PARAM_VALUE", DbType.Double, ParameterDirection.Input, 0));
                Cmd.Parameters.Add(NewParameter("MEASURE_VALUE", DbType.Double, ParameterDirection.Input, 0));
                // All rows are written inside one ambient transaction, which is committed only
                // when scope.Complete is reached after the last row.
                using (var scope = new TransactionScope())
                {
                    // Values are assigned by position, so index 0 to 5 must stay in the same order
                    // as the Parameters.Add calls above.
                    foreach (ReplRecordData rdata in RecVals)
                    {
                        ((IDbDataParameter)Cmd.Parameters[0]).Value = rdata.RecID & 0x3FFFFFFF;
                        ((IDbDataParameter)Cmd.Parameters[1]).Value = rdata.ParamID;
                        ((IDbDataParameter)Cmd.Parameters[2]).Value = rdata.RecID & 0x3FFFFFFF;
                        ((IDbDataParameter)Cmd.Parameters[3]).Value = rdata.ParamID;
                        ((IDbDataParameter)Cmd.Parameters[4]).Value = rdata.Value;
                        ((IDbDataParameter)Cmd.Parameters[5]).Value = rdata.MValue;
                        try
                        {
                            Cmd.ExecuteNonQuery();
                        }
                        catch (Exception)
                        {
                            // Returning here disposes the scope without Complete, which rolls back
                            // rows already written in this call. Success still holds an entry for
                            // each of those earlier rows.
                            return false;
                        }
                        Success.Add(1);
                    }
                    // Complete is reached only after every row has executed, so the commit covers
                    // the whole list.
                    scope.Complete();
                }
                return true;
            }
        }

        /// <summary>
        /// Writes records into DATA_CUR keyed by adapter and parameter, using the masked RecID as
        /// the adapter ID. All server types share one parameterized command run per row inside a
        /// transaction; RewriteData chooses between update-or-insert and insert-only.
        /// </summary>
        internal bool _Records_Cur_Repl_SetValues(bool RewriteData, List<ReplRecordData> RecVals, out List<int> Success)
        {
            // Entries are added one per row executed; the list is not cleared on failure, so after
            // a false result it counts the rows that ran before the error, all of them rolled
            // back.
            Success = new List<int>();
            string cmd = "";
            switch (SType)
            {
                case ServerTypes.Firebird:
                    cmd = RewriteData ? "UPDATE OR INSERT INTO DATA_CUR(ID_ADAPTER,ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE) VALUES (@AdapterID, @ParamID, @ParamValue, @MesureValue)" 
                                      : "MERGE INTO DATA_CUR USING RDB$DATABASE ON (ID_ADAPTER = @AdapterID and ID_PARAMETER = @ParamID) WHEN NOT MATCHED THEN INSERT (ID_ADAPTER,ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE) VALUES (@AdapterID, @ParamID, @ParamValue, @MesureValue)";
                    break;
                case ServerTypes.Oracle:
                    cmd = "MERGE INTO DATA_CUR USING DUAL ON (ID_ADAPTER = :AdapterID and ID_PARAMETER = :ParamID) WHEN NOT MATCHED THEN INSERT (ID_ADAPTER,ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE) values (:AdapterID, :ParamID, :ParamValue, :MesureValue)";
                    if (RewriteData)
                    {
                        cmd += " WHEN MATCHED THEN UPDATE SET PARAM_VALUE = :ParamValue, MEASURE_VALUE = :MesureValue";
                    }
                    break;
                 case ServerTypes.MySQL:
                     cmd = RewriteData ? "INSERT INTO DATA_CUR (ID_ADAPTER,ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE) VALUES (@AdapterID, @ParamID, @ParamValue, @MesureValue) ON DUPLICATE KEY UPDATE PARAM_VALUE=VALUES(PARAM_VALUE),MEASURE_VALUE=VALUES(MEASURE_VALUE)" 
                                       : "INSERT IGNORE INTO DATA_CUR (ID_ADAPTER,ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE) VALUES (@AdapterID, @ParamID, @ParamValue, @MesureValue)";
                     break;
                // Every type not listed above, including MSSQL, inserts into UPDATE_DATA_CUR or
                // IGNORE_DATA_CUR, which decide whether an existing row is replaced or skipped.
                default:
                    cmd = RewriteData ? "INSERT INTO UPDATE_DATA_CUR (ID_ADAPTER,ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE) VALUES (@AdapterID, @ParamID, @ParamValue, @MesureValue)" 
                                      :	"INSERT INTO IGNORE_DATA_CUR (ID_ADAPTER,ID_PARAMETER,PARAM_VALUE,MEASURE_VALUE) VALUES (@AdapterID, @ParamID, @ParamValue, @MesureValue)";
                    break;
            }
            // The parameters are created with null values and looked up by name in the loop, so
            // their names must match the placeholders in every variant of cmd.
            IDbCommand Cmd = NewCommand(cmd, CommandType.Text);
            Cmd.Parameters.Add(NewParameter("AdapterID", DbType.Int32, ParameterDirection.Input, null));
            Cmd.Parameters.Add(NewParameter("ParamID", DbType.Int32, ParameterDirection.Input, null));
            Cmd.Parameters.Add(NewParameter("ParamValue", DbType.Double, ParameterDirection.Input, null));
            Cmd.Parameters.Add(NewParameter("MesureValue", DbType.Double, ParameterDirection.Input, null));
            try
            {
                // The scope is inside the try, so an exception from any row skips Complete, and
                // disposing the scope rolls back the whole list before false is returned.
                using (var scope = new TransactionScope())
                {
                    foreach (ReplRecordData rdata in RecVals)
                    {
                        ((IDbDataParameter)Cmd.Parameters["AdapterID"]).Value = rdata.RecID & 0x3FFFFFFF;
                        ((IDbDataParameter)Cmd.Parameters["ParamID"]).Value = rdata.ParamID;
                        ((IDbDataParameter)Cmd.Parameters["ParamValue"]).Value = rdata.Value;
                        ((IDbDataParameter)Cmd.Parameters["MesureValue"]).Value = rdata.MValue;
                        // An error here leaves the loop at once, and the catch below turns it into
                        // a false result.
                        Cmd.ExecuteNonQuery();
                        Success.Add(1);
                    }
                    scope.Complete();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
        #endregion

        #region Data Reading

        #region Simple Measuring

        #region Report

        /// <summary>
        /// Fills Params[p].Values[i] with one value per parameter p and interval i for an adapter,
        /// starting at StartTime and advancing TimeInc per interval for IntervalCnt intervals. A
        /// single Report_Var_Values procedure is called, and the parameter list is encoded
        /// differently for each server. It returns true after the whole result has been read; a
        /// database error propagates as an exception after the reader is closed.
        /// </summary>
        internal bool _Get_Report_VarValues(int AdapterID, DateTime StartTime, double TimeInc, int IntervalCnt, bool ValuesAtBegin, ref List<TParameterRec> Params)
        {
            // TimeInc is in days, the unit of OLE Automation dates, so when values are stamped at
            // interval ends the start moves one interval later. For example, TimeInc 1/24 shifts
            // the start by one hour.
            if (!ValuesAtBegin)
            {
                StartTime = DateTime.FromOADate(StartTime.ToOADate() + TimeInc);
            }
            // Each parameter ID becomes four bytes, most significant first. For example, ID 258
            // (0x00000102) gives 00 00 01 02.
            byte[] paramsRec = new byte[Params.Count * 4];
            for (int i = 0; i < Params.Count; i++)
            {
                int j = 3;
                while (j >= 0)
                {
                    // j counts down from 3, so byte 0 of each group holds bits 24 to 31 and byte 3
                    // holds bits 0 to 7.
                    paramsRec[i * 4 + 3 - j] = (byte)(Params[i].ID_Param >> (j * 8));
                    j--;
                }
            }
            IDbCommand cmd = this.NewCommand("Report_Var_Values", CommandType.StoredProcedure);
            string strParamsList = "";
            // No command parameters are added for any other server type, and the procedure is then
            // called without them.
            switch (SType)
            {
                case ServerTypes.Firebird:
                    // Firebird and Oracle receive the IDs as a decimal string with ten digits per
                    // ID, for example 258 becomes "0000000258", so the procedure can split it at
                    // fixed widths.
                    for (int i = 0; i < Params.Count; i++)
                    {
                        TParameterRec paramRec = Params[i];
                        strParamsList += paramRec.ID_Param.ToString("D10");
                    }
                    cmd.Parameters.Add(this.NewParameter("id_ada", DbType.Int32, ParameterDirection.Input, AdapterID));
                    cmd.Parameters.Add(this.NewParameter("params", DbType.Binary, ParameterDirection.Input, strParamsList));
                    cmd.Parameters.Add(this.NewParameter("_start", DbType.DateTime, ParameterDirection.Input, StartTime));
                    cmd.Parameters.Add(this.NewParameter("incr", DbType.Single, ParameterDirection.Input, TimeInc));
                    cmd.Parameters.Add(this.NewParameter("cnt", DbType.Int32, ParameterDirection.Input, IntervalCnt));
                    break;
                case ServerTypes.MSSQL:
                    cmd.Parameters.Add(this.NewParameter("id_ada", DbType.Int32, ParameterDirection.Input, AdapterID));
                    cmd.Parameters.Add(this.NewParameter("params", DbType.Binary, ParameterDirection.Input, paramsRec));
                    cmd.Parameters.Add(this.NewParameter("_start", DbType.DateTime, ParameterDirection.Input, StartTime));
                    cmd.Parameters.Add(this.NewParameter("incr", DbType.Single, ParameterDirection.Input, TimeInc));
                    cmd.Parameters.Add(this.NewParameter("cnt", DbType.Int32, ParameterDirection.Input, IntervalCnt));
                    break;
                case ServerTypes.MySQL:
                    this.CheckMySQL();
                    // MySQL receives the packed bytes as a hex string with two characters per
                    // byte, so ID 258 becomes "00000102".
                    for (int i = 0; i < paramsRec.Length; i++)
                    {
                        strParamsList += paramsRec[i].ToString("X2");
                    }
                    cmd.Parameters.Add(this.NewParameter("id_adap", DbType.Int32, ParameterDirection.Input, AdapterID));
                    cmd.Parameters.Add(this.NewParameter("paramsID", DbType.Binary, ParameterDirection.Input, strParamsList));
                    cmd.Parameters.Add(this.NewParameter("_start", DbType.DateTime, ParameterDirection.Input, StartTime));
                    cmd.Parameters.Add(this.NewParameter("incr", DbType.Single, ParameterDirection.Input, TimeInc));
                    cmd.Parameters.Add(this.NewParameter("cnt", DbType.Int32, ParameterDirection.Input, IntervalCnt));
                    break;
                case ServerTypes.Oracle:
                    cmd.Parameters.Add(this.NewParameter("v_id_ada", DbType.Int32, ParameterDirection.Input, AdapterID));
                    for (int i = 0; i < Params.Count; i++)
                    {
                        TParameterRec paramRec = Params[i];
                        strParamsList += paramRec.ID_Param.ToString("D10");
                    }
                    cmd.Parameters.Add(this.NewParameter("v_params", DbType.AnsiString, ParameterDirection.Input, strParamsList));
                    cmd.Parameters.Add(this.NewParameter("v__start", DbType.DateTime, ParameterDirection.Input, StartTime));
                    cmd.Parameters.Add(this.NewParameter("v_incr", DbType.Single, ParameterDirection.Input, TimeInc));
                    cmd.Parameters.Add(this.NewParameter("v_cnt", DbType.Int32, ParameterDirection.Input, IntervalCnt));
                    // Oracle returns its rows through this output cursor, which ExecuteReader then
                    // reads.
                    cmd.Parameters.Add(new OracleParameter("cv_1", OracleType.Cursor)
                    {
                        Direction = ParameterDirection.Output
                    });
                    break;
            }
            bool result = false;
            IDataReader res = null;
            try
            {
                res = cmd.ExecuteReader();
                while (res.Read())
                {
                    // Column 0 is a zero-based index into Params, not a parameter ID. Rows whose
                    // parameter or interval index is out of range are skipped.
                    int ParamIdx = res.GetInt32(0);
                    if (ParamIdx >= 0 && ParamIdx < Params.Count)
                    {
                        int IntervalIdx = res.GetInt32(1);
                        if (IntervalIdx >= 0 && IntervalIdx < IntervalCnt)
                        {
                            ParamEnhValue val;
                            val.Value = res.GetDouble(2);
                            val.IsNull = 0;
                            // Only the intervals that have returned rows are overwritten; every
                            // other element of Values keeps what the caller put there.
                            Params[ParamIdx].Values[IntervalIdx] = val;
                        }
                    }
                }
                result = true;
            }
            finally
            {
                if (res != null)
                {
                    res.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Firebird form of the flagged report: one result set whose rows carry the interval index,
        /// the interval number and status, the parameter index and the value. It is called from
        /// _Get_Report_VarValues_With_Flags when the server is Firebird, and takes the same
        /// arguments.
        /// </summary>
        internal bool _Get_Report_VarValues_With_Flags_FB(int AdapterID, DateTime StartTime, double TimeInc, int IntervalCnt, bool ValuesAtBegin, ref List<TParameterRec> Params, ref List<int> Statuses, ref List<int> IntervalNums)
        {
            if (!ValuesAtBegin)
            {
                StartTime = DateTime.FromOADate(StartTime.ToOADate() + TimeInc);
            }
            string strParamsList = "";
            for (int i = 0; i < Params.Count; i++)
            {
                TParameterRec paramRec = Params[i];
                // The IDs use the same ten-digit decimal form as in _Get_Report_VarValues.
                strParamsList += paramRec.ID_Param.ToString("D10");
            }
            IDbCommand cmd = this.NewCommand("Report_Var_Values_With_Flags", CommandType.StoredProcedure);
            cmd.Parameters.Add(this.NewParameter("id_adapter", DbType.Int32, ParameterDirection.Input, AdapterID));
            cmd.Parameters.Add(this.NewParameter("start_", DbType.DateTime, ParameterDirection.Input, StartTime));
            cmd.Parameters.Add(this.NewParameter("incr", DbType.Single, ParameterDirection.Input, TimeInc));
            cmd.Parameters.Add(this.NewParameter("cnt", DbType.Int32, ParameterDirection.Input, IntervalCnt));
            cmd.Parameters.Add(this.NewParameter("params", DbType.Binary, ParameterDirection.Input, strParamsList));
            bool result = false;
            IDataReader res = null;
            try
            {
                res = cmd.ExecuteReader();
                // The caller's lists are replaced, not appended to, and this happens only once the
                // procedure has started returning rows.
                IntervalNums = new List<int>();
                Statuses = new List<int>();
                while (res.Read())
                {
                    ParamEnhValue val;
                    // Here column 0 is a zero-based interval index; the other server types return
                    // one-based numbers.
                    int j = res.GetInt32(0);
                    if (j >= 0 && j < IntervalCnt)
                    {
                        // The interval number and status are recorded for every row within range,
                        // so an interval returned for several parameters adds several entries.
                        IntervalNums.Add(res.GetInt32(1));
                        Statuses.Add(res.GetInt32(2));
                        // Column 3 is not read; the parameter index is in column 4 and the value
                        // in column 5.
                        int ParamIdx = res.GetInt32(4);
                        if (ParamIdx >= 0 && ParamIdx < Params.Count)
                        {
                            val.Value = res.GetDouble(5);
                            val.IsNull = 0;
                            Params[ParamIdx].Values[j] = val;
                        }
                    }
                }
                result = true;
            }
            finally
            {
                if (res != null)
                {
                    res.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Reads report values together with per-interval numbers and statuses. Firebird is handed
        /// to _Get_Report_VarValues_With_Flags_FB; the other servers return two result sets, first
        /// the interval rows and then the value rows, both with one-based interval numbers.
        /// </summary>
        internal bool _Get_Report_VarValues_With_Flags(int AdapterID, DateTime StartTime, double TimeInc, int IntervalCnt, bool ValuesAtBegin, ref List<TParameterRec> Params, ref List<int> Statuses, ref List<int> IntervalNums)
        {
            // The Firebird case in the switch below is never reached because this branch returns
            // first.
            if (_SType == ServerTypes.Firebird)
            {
                return this._Get_Report_VarValues_With_Flags_FB(AdapterID, StartTime, TimeInc, IntervalCnt, ValuesAtBegin, ref Params, ref Statuses, ref IntervalNums);
            }
            if (!ValuesAtBegin)
            {
                StartTime = DateTime.FromOADate(StartTime.ToOADate() + TimeInc);
            }
            byte[] paramsRec = new byte[Params.Count * 4];
            for (int i = 0; i < Params.Count; i++)
            {
                int j = 3;
                while (j >= 0)
                {
                    paramsRec[i * 4 + 3 - j] = (byte)(Params[i].ID_Param >> (j * 8));
                    j--;
                }
            }
            IDbCommand cmd = this.NewCommand("Report_Var_Values_With_Flags", CommandType.StoredProcedure);
            // additionalParam is the column where the interval number starts in the first result
            // set; the status is in the next column.
            int additionalParam = 1;
            string strParamsList;
            switch (SType)
            {
                case ServerTypes.Firebird:
                    return false;
                case ServerTypes.MSSQL:
                    cmd.Parameters.Add(this.NewParameter("id_ada", DbType.Int32, ParameterDirection.Input, AdapterID));
                    cmd.Parameters.Add(this.NewParameter("_start", DbType.DateTime, ParameterDirection.Input, StartTime));
                    cmd.Parameters.Add(this.NewParameter("incr", DbType.Single, ParameterDirection.Input, TimeInc));
                    cmd.Parameters.Add(this.NewParameter("cnt", DbType.Int32, ParameterDirection.Input, IntervalCnt));
                    cmd.Parameters.Add(this.NewParameter("params", DbType.Binary, ParameterDirection.Input, paramsRec));
                    break;
                case ServerTypes.MySQL:
                    this.CheckMySQL();
                    strParamsList = "";
                    for (int j = 0; j < paramsRec.Length; j++)
                    {
                        strParamsList += paramsRec[j].ToString("X2");
                    }
                    cmd.Parameters.Add(this.NewParameter("id_adap", DbType.Int32, ParameterDirection.Input, AdapterID));
                    cmd.Parameters.Add(this.NewParameter("_start", DbType.DateTime, ParameterDirection.Input, StartTime));
                    cmd.Parameters.Add(this.NewParameter("incr", DbType.Single, ParameterDirection.Input, TimeInc));
                    cmd.Parameters.Add(this.NewParameter("cnt", DbType.Int32, ParameterDirection.Input, IntervalCnt));
                    cmd.Parameters.Add(this.NewParameter("paramsID", DbType.Binary, ParameterDirection.Input, strParamsList));
                    // MySQL rows carry an extra column, so the number and status are read from
                    // columns 2 and 3 instead of 1 and 2.
                    additionalParam = 2;
                    break;
                case ServerTypes.Oracle:
                    cmd.Parameters.Add(this.NewParameter("v_id_ada", DbType.Int32, ParameterDirection.Input, AdapterID));
                    cmd.Parameters.Add(this.NewParameter("v__start", DbType.DateTime, ParameterDirection.Input, StartTime));
                    cmd.Parameters.Add(this.NewParameter("v_incr", DbType.Single, ParameterDirection.Input, TimeInc));
                    cmd.Parameters.Add(this.NewParameter("v_cnt", DbType.Int32, ParameterDirection.Input, IntervalCnt));
                    strParamsList = "";
                    for (int i = 0; i < Params.Count; i++)
                    {
                        TParameterRec paramRec = Params[i];
                        strParamsList += paramRec.ID_Param.ToString("D10");
                    }
                    cmd.Parameters.Add(this.NewParameter("v_params", DbType.AnsiString, ParameterDirection.Input, strParamsList));
                    // Oracle returns the two result sets through two output cursors, in the same
                    // order the reader reads them below.
                    cmd.Parameters.Add(new OracleParameter("cv_1", OracleType.Cursor)
                    {
                        Direction = ParameterDirection.Output
                    });
                    cmd.Parameters.Add(new OracleParameter("cv_2", OracleType.Cursor)
                    {
                        Direction = ParameterDirection.Output
                    });
                    break;
            }
            bool result = false;
            IDataReader res = null;
            try
            {
                res = cmd.ExecuteReader();
                IntervalNums = new List<int>();
                Statuses = new List<int>();
                while (res.Read())
                {
                    // Interval numbers from these procedures are one-based, so 1 maps to Values
                    // index 0. Rows whose result falls outside 0 to IntervalCnt-1 are dropped.
                    int j = res.GetInt32(0) - 1;
                    if (j >= 0 && j < IntervalCnt)
                    {
                        IntervalNums.Add(res.GetInt32(additionalParam));
                        Statuses.Add(res.GetInt32(additionalParam + 1));
                    }
                }
                // Moves to the second result set, which holds the parameter values; the read order
                // depends on the procedure returning intervals first.
                res.NextResult();
                while (res.Read())
                {
                    // Column 0 is a zero-based index into Params, while column 1 is a one-based
                    // interval number.
                    int ParamIdx = res.GetInt32(0);
                    if (ParamIdx >= 0 && ParamIdx < Params.Count)
                    {
                        int IntervalIdx = res.GetInt32(1) - 1;
                        if (IntervalIdx >= 0 && IntervalIdx < IntervalCnt)
                        {
                            ParamEnhValue val;
                            val.Value = res.GetDouble(2);
                            val.IsNull = 0;
                            Params[ParamIdx].Values[IntervalIdx] = val;
                        }
                    }
                }
                result = true;
            }
            finally
            {
                if (res != null)
                {
                    res.Close();
                }
            }
            return result;
        }
        #endregion
        #endregion
        #endregion

        #region Misc
        
        // Standard service function- constructs string for server connection
        // using ConnStringBuilder's. Depends on the server type.
        public static DbConnectionStringBuilder SqlStringBySettings(string setting, ServerTypes type, int timeout = 15)
        {
            // An empty or null settings text yields null, which LogON reports as
            // UnableOpenStorage.
            if (string.IsNullOrEmpty(setting))
            {
                return null;
            }
            // Settings are Key=Value lines, and key matching ignores case. A key that is missing
            // gives an empty string, because ToString on a failed group is empty.
            Match m = Regex.Match(setting, "(\\bServerName=(?<server>\\S*\\b)){1}", RegexOptions.IgnoreCase);
            string serverName = m.Groups["server"].ToString();
            m = Regex.Match(setting, "(\\bPortNumber=(?<port>\\w*\\b)){1}", RegexOptions.IgnoreCase);
            string portNumber = m.Groups["port"].ToString();
            m = Regex.Match(setting, "(\\bAutorizationType=(?<auth>\\w*\\b)){1}", RegexOptions.IgnoreCase);
            bool integratedSecurity = false;
            string userName = "";
            string password = "";
            // An AutorizationType of exactly "1" selects integrated security, and in that case
            // user name and password stay empty.
            if (m.Groups["auth"].Success && m.Groups["auth"].Value == "1")
            {
                integratedSecurity = true;
            }
            else
            {
                m = Regex.Match(setting, "(\\bUserName=(?<user>[^\\r\\n]*)){1}", RegexOptions.IgnoreCase);
                userName = m.Groups["user"].ToString();
                m = Regex.Match(setting, "\\bPassword=", RegexOptions.IgnoreCase);
                // The encrypted password is the text after "Password=" (9 characters) up to the
                // next CR LF that starts another Key= line. If no such line follows, the match
                // index is 0 and the substring is empty.
                char[] passCrypt = setting.Substring(m.Index + 9, Regex.Match(setting.Substring(m.Index + 9), "\\r\\n\\w+=").Index).ToCharArray();
                byte[] bytesCrypt = Encoding.Default.GetBytes(passCrypt);
                CryptoEngine ce = new CryptoEngine();
                ce.CryptedBytes = bytesCrypt;
                // When decryption fails, the connection is built with an empty password instead of
                // failing here.
                if (ce.Decrypt())
                {
                    password = Encoding.Default.GetString(ce.InClearBytes);
                }
                else
                {
                    password = "";
                }
            }
            // A Firebird DBName runs up to the carriage return, so a file path with spaces or
            // punctuation survives. Other servers take only word characters, and a Firebird DBName
            // on the last line with no CR is not matched.
            if (type == ServerTypes.Firebird)
            {
                m = Regex.Match(setting, "(\\bDBName=(?<db>.*)\\r){1}", RegexOptions.IgnoreCase);
            }
            else
            {
                m = Regex.Match(setting, "(\\bDBName=(?<db>\\w*\\b)){1}", RegexOptions.IgnoreCase);
            }
            string dbName = m.Groups["db"].ToString();
            switch (type)
            {
                case ServerTypes.MSSQL:
                    // The port is added only when the server name contains a dot and a port is
                    // given, so a name such as srv.x with port 1433 becomes "srv.x,1433".
                    if (serverName.IndexOfAny(new char[]
                    {
                        '.'
                    }) != -1 && portNumber.Trim().Length > 0)
                    {
                        serverName = serverName + "," + portNumber;
                    }
                    // MARS and asynchronous processing are enabled on every MSSQL connection, and
                    // the pool is capped at 200, the same cap used for the other providers.
                    return new SqlConnectionStringBuilder
                    {
                        DataSource = serverName,
                        IntegratedSecurity = integratedSecurity,
                        UserID = userName,
                        Password = password,
                        InitialCatalog = dbName,
                        AsynchronousProcessing = true,
                        MultipleActiveResultSets = true,
                        ConnectTimeout = timeout,
                        MaxPoolSize = 200
                    };
                case ServerTypes.MySQL:
                    m = Regex.Match(setting, "(\\bCompression=(?<comp>\\w*\\b)){1}", RegexOptions.IgnoreCase);
                    // Compression is on only when the Compression key is exactly "1".
                    bool compression = m.Groups["comp"].Success && m.Groups["comp"].Value == "1";
                    return StorageNet.MySqlStringBySettings(serverName, portNumber, userName, password, dbName, timeout, compression);
                case ServerTypes.Firebird:
                    return StorageNet.FBSqlStringBySettings(serverName, portNumber, userName, password, dbName, timeout);
                case ServerTypes.Oracle:
                    // Oracle needs no separate port setting: host, port and service name are
                    // placed in an inline connect descriptor.
                    return new OracleConnectionStringBuilder
                    {
                        DataSource = string.Format("(DESCRIPTION=(ADDRESS=(PROTOCOL=tcp)(HOST={0})(PORT={1}))(CONNECT_DATA=(SERVICE_NAME={2})))", serverName, portNumber, dbName),
                        UserID = userName,
                        Password = password,
                        MaxPoolSize = 200
                    };
            }
            // Reached only for a server type with no case above.
            return null;
        }

        public string connStr
        {
            get { return this._connectString; }
        }

        /// <summary>
        /// An empty port falls back to 3050; a port that is not numeric makes int.Parse throw. The
        /// charset is fixed at utf8.
        /// </summary>
        internal static DbConnectionStringBuilder FBSqlStringBySettings(string aDataSource, string port, string UserID, string Password, string fileName, int timeout)
        {
            FbConnectionStringBuilder csb = new FbConnectionStringBuilder();
            csb.DataSource = aDataSource;
            csb.Port = string.IsNullOrEmpty(port) ? 3050 : int.Parse(port);
            csb.UserID = UserID;
            csb.Password = Password;
            csb.Database = fileName;
            csb.ConnectionTimeout = timeout;
            csb.MaxPoolSize = 200;
            csb.Charset = "utf8";
            return csb;
        }

        /// <summary>
        /// Turns off tracing from the Firebird client library by finding its TraceSource among all
        /// live trace sources. Creating the throwaway "foo" source makes sure the static list it
        /// reads through reflection is there.
        /// </summary>
        internal void FBAfterOpen()
        {
            TraceSource traceCheck = new TraceSource("foo");
            FieldInfo traceField = typeof(TraceSource).GetField("tracesources", BindingFlags.Static | BindingFlags.NonPublic);
            List<WeakReference> tls = (List<WeakReference>)traceField.GetValue(traceCheck);
            foreach (WeakReference item in tls)
            {
                TraceSource ts = (TraceSource)item.Target;
                // Targets that have already been collected are null and are skipped.
                if (ts != null && ts.Name == "FirebirdSql.Data.FirebirdClient")
                {
                    ts.Switch.Level = SourceLevels.Off;
                    // The static flag is set only when the Firebird source was found, so LogON
                    // tries again on later logins until it is.
                    StorageNet.FBTraceOff = true;
                }
            }
        }
        
        internal static DbConnectionStringBuilder MySqlStringBySettings(string aDataSource, string port, string UserID, string Password, string dbName, int timeout, bool Compression)
        {
            MySqlConnectionStringBuilder csb = new MySqlConnectionStringBuilder();
            csb.Server = aDataSource;
            // An empty port falls back to 3306; a port that is not numeric makes uint.Parse throw.
            csb.Port = string.IsNullOrEmpty(port) ? 3306u : uint.Parse(port);
            csb.UserID = UserID;
            csb.Password = Password;
            csb.Database = dbName;
            csb.ConnectionTimeout = (uint)timeout;
            // User variables are allowed so that statements or procedures that use @variables are
            // not rejected by the client as missing parameters.
            csb.AllowUserVariables = true;
            csb.CharacterSet = "utf8";
            csb.MaximumPoolSize = 200;
            csb.UseCompression = Compression;
            csb.SslMode = MySqlSslMode.Preferred;
            return csb;
        }
        
        // Standard service function- constructs connection instance depending on the server type.
        internal static IDbConnection FBCreateConnection(string connStr)
        {
            return new FbConnection(connStr);
        }

        internal static IDbConnection MyCreateConnection(string connStr)
        {
            return new MySqlConnection(connStr);
        }

        /// <summary>
        /// Returns an unopened connection for the given server type; each type gets a different
        /// provider class.
        /// </summary>
        public static IDbConnection CreateConnection(ServerTypes sType, string connStr)
        {
            switch (sType)
            {
                case ServerTypes.MSSQL:
                    return new SqlConnection(connStr);
                case ServerTypes.MySQL:
                    return StorageNet.MyCreateConnection(connStr);
                case ServerTypes.Oracle:
                    return new OracleConnection(connStr);
               case ServerTypes.Firebird:
                    return StorageNet.FBCreateConnection(connStr);
            }
            // An unknown type gives null, which LogON checks before opening.
            return null;
        }
        #endregion

        #region Login/out
        /// <summary>
        /// Opens the storage and signs the user in. It checks that the key includes the component
        /// for the current server type, builds the connection string from aSettings, opens Storage,
        /// looks up the user by login and compares passwords, then starts a logged session and
        /// keeps the credentials in fields.
        /// </summary>
        public virtual LogONResult LogON(string aUserName, string aPassword, string aSettings)
        {
            string connectionSetting = aSettings;
            int compID;
            // Each server type maps to its own component ID, and any other type fails at once.
            switch (this._SType)
            {
                case ServerTypes.Firebird:
                    compID = 840;
                    break;
                case ServerTypes.MSSQL:
                    compID = 810;
                    break;
                case ServerTypes.MySQL:
                    compID = 820;
                    break;
                case ServerTypes.Oracle:
                    compID = 830;
                    break;
                default:
                    return LogONResult.UnableOpenStorage;
            }
            // If the key does not include that component, no connection is attempted.
            SoftSupportComponents supComp = this._PDI.Key.IncludedCompsByID(compID);
            if (supComp == null)
            {
                return LogONResult.UnableOpenStorage;
            }
            // A 30-second connect timeout is passed here instead of the default 15.
            DbConnectionStringBuilder csb = StorageNet.SqlStringBySettings(connectionSetting, SType, 30);
            if (csb == null)
                return LogONResult.UnableOpenStorage;
            IDbConnection conn = StorageNet.CreateConnection(SType, csb.ConnectionString);
            if (conn == null)
                return LogONResult.UnableOpenStorage;
            try
            {
                // Storage is assigned only after a successful Open. Any exception from the open,
                // the user lookup or FBAfterOpen disposes the connection and clears Storage.
                conn.Open();
                this.Storage = conn;
                this.FActiveUser = this.Users.ByLogin(aUserName);
                if (this._SType == ServerTypes.Firebird && !StorageNet.FBTraceOff)
                    this.FBAfterOpen();
            }
            catch
            {
                conn.Dispose();
                this.Storage = null;
                return LogONResult.UnableOpenStorage;
            }
            // The connection string is stored once the connection has opened, even if the user
            // checks below then fail.
            this._connectString = csb.ConnectionString;
            if (this.FActiveUser == null)
            {
                this.LogOFF();
                return LogONResult.UserIncorrect;
            }
            // A null password is compared as an empty string, and the comparison is exact and
            // case-sensitive.
            if (this.FActiveUser.Password != ((aPassword == null) ? "" : aPassword))
            {
                this.LogOFF();
                this.FActiveUser = null;
                return LogONResult.UserIncorrect;
            }
            // The session is logged only after both checks pass, with the login, the stored
            // password, the machine name and the executable name without its extension.
            this._Log_StartSession(this.FActiveUser.Login, this.FActiveUser.Password, Environment.MachineName, Path.GetFileNameWithoutExtension(Application.ExecutablePath));
            this.AddThread = new TThread(this);
            // Login, password and settings are kept only after a successful login, so after a
            // failed attempt these fields still hold their earlier values.
            _login = aUserName;
            _pass = aPassword;
            _settings = connectionSetting;
            return LogONResult.OK;
        }
        #endregion
    }
}
