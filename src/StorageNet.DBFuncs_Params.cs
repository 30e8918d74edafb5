/*
 * Reads and writes adapter parameters, their units of measure, the event log and session records
 * through commands built by NewCommand and NewParameter, and returns success as a bool with
 * results in out or ref arguments. Stored-procedure calls pick parameter names by SType, because
 * each server type expects different names for the same procedure. The only state shared between
 * methods is FCurSessionID: _Log_StartSession sets it, and _Log_AddRec and _Log_FinishSession use
 * it, so a session should be started before logging. Methods with a catch block turn exceptions
 * into false, while the reader-based methods that only have finally let exceptions reach the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using System.Text;

namespace MSSQLDrvDotNet
{
    public partial class StorageNet : IStorageNet
    {
        #region Фунции с параметрами единиц измерения

        /// <summary>
        /// Updates the name, coefficient and multiplier flag of the measure row with ID_MEASURE
        /// equal to AMeasureID; the remaining arguments take no part in the statement.
        /// </summary>
        internal bool _Measure_SetInfo(int AParamID, int AMeasType, int AMeasNum, String AName, double AKoeff, bool AIsMultiplier, bool AIsDefault, int AMeasureID)
        {
            bool Result = true;
            // Positional names @P0 to @P3 are bound in the same order as the Cmd.Parameters.Add
            // calls below.
            IDbCommand Cmd = NewCommand("UPDATE PARAM_MEASURES SET MEASURE_NAME = @P0,KOEFF = @P1,IS_MULTIPLIER = @P2 WHERE ID_MEASURE = @P3", CommandType.Text);
            Cmd.Parameters.Add(NewParameter("P0", DbType.AnsiString, ParameterDirection.Input, AName));
            Cmd.Parameters.Add(NewParameter("P1", DbType.Double, ParameterDirection.Input, AKoeff));
            // The flag is written as the character 'T' or 'F'; the enumeration methods read it
            // back as true on "T" or "1".
            Cmd.Parameters.Add(NewParameter("P2", DbType.Byte, ParameterDirection.Input, AIsMultiplier ? 'T' : 'F'));
            Cmd.Parameters.Add(NewParameter("P3", DbType.Int32, ParameterDirection.Input, AMeasureID));
            try
            {
                // An update that matches no row raises no exception here, so the method still
                // returns true.
                Cmd.ExecuteNonQuery();
            }
            catch
            {
                // Ошибка выполнения
                Result = false;
            }
            return Result;
        }

        /// <summary>
        /// Calls the Measure_Add stored procedure and returns the new measure's key in AMeasureID,
        /// or -1 when the call fails.
        /// </summary>
        internal bool _Measure_Add2(int AParamID, int AMeasType, int AMeasNum, String AMeasName, double AMeasKoef, bool AMultiplier, bool AIsDefault, out int AMeasureID)
        {
            bool Result = true;
            IDbCommand Cmd = NewCommand("Measure_Add", CommandType.StoredProcedure);
            // MSSQL and Firebird take the short parameter names, and every other server type takes
            // the long ones; only the names differ, and the order of the eight parameters stays
            // the same.
            bool NormalCall = (SType == ServerTypes.MSSQL) || (SType == ServerTypes.Firebird);
            Cmd.Parameters.Add(NewParameter(NormalCall ? "parame" : "parameter_id", DbType.Int32, ParameterDirection.Input, AParamID));
            Cmd.Parameters.Add(NewParameter(NormalCall ? "meas_t" : "meas_type", DbType.Int16, ParameterDirection.Input, AMeasType));
            // A measure number of -1 is passed as null, so the procedure gets no number at all.
            Cmd.Parameters.Add(NewParameter(NormalCall ? "meas_n" : "meas_num", DbType.Int16, ParameterDirection.Input, AMeasNum == -1 ? null : (object)AMeasNum));
            Cmd.Parameters.Add(NewParameter(NormalCall ? "meas_n2" : "meas_name", DbType.AnsiString, ParameterDirection.Input, AMeasName));
            // The coefficient is declared as DbType.Single, so the server receives it at single
            // precision.
            Cmd.Parameters.Add(NewParameter(NormalCall ? "meas_k" : "meas_koef", DbType.Single, ParameterDirection.Input, AMeasKoef));
            Cmd.Parameters.Add(NewParameter(NormalCall ? "multip" : "multiplier", DbType.Byte, ParameterDirection.Input, AMultiplier ? 'T' : 'F'));
            Cmd.Parameters.Add(NewParameter(NormalCall ? "is_def" : "is_default", DbType.Byte, ParameterDirection.Input, AIsDefault ? 'T' : 'F'));
            // The output parameter must stay eighth in the collection, because the key is read
            // back by index 7.
            Cmd.Parameters.Add(NewParameter(NormalCall ? "id_mea" : "id_meas", DbType.Int32, ParameterDirection.Output, null));
            try
            {
                Cmd.ExecuteNonQuery();
                // The value is read only after ExecuteNonQuery has filled in the output parameter.
                AMeasureID = DBInfo.ObjectToInt(((IDbDataParameter)Cmd.Parameters[7]).Value);
            }
            catch 
            {
                // Ошибка установки
                Result = false;
                // The out parameter has to be assigned on the failure path too, so the caller gets
                // -1 as the sign that no key exists.
                AMeasureID = -1;
            }
            return Result;   
        }

        #endregion

        /// <summary>
        /// Inserts one LOG row tied to the current session, so FCurSessionID should come from a
        /// successful _Log_StartSession before this is called.
        /// </summary>
        internal bool _Log_AddRec(int ADeviceID, int AStatus, DateTime ATime, String AMsg)
        {
            IDbCommand Cmd = NewCommand(
                "insert into LOG (ID_SESSION,DATE_TIME,ID_DEVICE,STATUS,MESSAGE) values "+
                " (@SesID, @Time, @DeviceID, @Status, @Msg)", CommandType.Text);
            // A negative session id is stored as DBNull, so the record is written without a
            // session rather than with an invalid one.
            Cmd.Parameters.Add(NewParameter("SesID", DbType.Int32, ParameterDirection.Input, FCurSessionID < 0 ? DBNull.Value : (Object)FCurSessionID));
            Cmd.Parameters.Add(NewParameter("Time", DbType.DateTime, ParameterDirection.Input, ATime));
            // A negative device id also becomes DBNull, for example -1 for a message that is not
            // tied to a device.
            Cmd.Parameters.Add(NewParameter("DeviceID", DbType.Int32, ParameterDirection.Input, ADeviceID < 0 ? DBNull.Value : (Object)ADeviceID));
            Cmd.Parameters.Add(NewParameter("Status", DbType.Int32, ParameterDirection.Input, AStatus));
            Cmd.Parameters.Add(NewParameter("Msg", DbType.AnsiString, ParameterDirection.Input, AMsg));
            try
            {
                Cmd.ExecuteNonQuery();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Starts a session through the LogStartSession procedure and stores the id it returns in
        /// FCurSessionID, which later log inserts and _Log_FinishSession depend on.
        /// </summary>
        internal bool _Log_StartSession(String ALogin, String APwd, String ACompName, String AAppName)
        {
            bool Result = true;
            IDbCommand Cmd = NewCommand("LogStartSession", CommandType.StoredProcedure);
            // Every branch adds the same eight parameters in the same order and differs only in
            // names: Oracle and MSSQL use shortened names, and Firebird, MySQL and any other type
            // use the full ones.
            switch (SType)
            {
                case ServerTypes.Firebird:
                    {
                        Cmd.Parameters.Add(NewParameter("login", DbType.AnsiString, ParameterDirection.Input, ALogin));
                        Cmd.Parameters.Add(NewParameter("pwd", DbType.AnsiString, ParameterDirection.Input, APwd));
                        Cmd.Parameters.Add(NewParameter("compname", DbType.AnsiString, ParameterDirection.Input, ACompName));
                        Cmd.Parameters.Add(NewParameter("progtitle", DbType.AnsiString, ParameterDirection.Input, AAppName));
                        Cmd.Parameters.Add(NewParameter("id_session", DbType.Int32, ParameterDirection.Output, null));
                        Cmd.Parameters.Add(NewParameter("user_id", DbType.Int32, ParameterDirection.Output, null));
                        Cmd.Parameters.Add(NewParameter("computer_id", DbType.Int32, ParameterDirection.Output, null));
                        Cmd.Parameters.Add(NewParameter("start_time", DbType.DateTime, ParameterDirection.Output, null));
                        break;
                    }
                // Oracle uses its own set of shortened names for the computer name, program title,
                // session and computer parameters.
                case ServerTypes.Oracle:
                    {
                        Cmd.Parameters.Add(NewParameter("login", DbType.AnsiString, ParameterDirection.Input, ALogin));
                        Cmd.Parameters.Add(NewParameter("pwd", DbType.AnsiString, ParameterDirection.Input, APwd));
                        Cmd.Parameters.Add(NewParameter("comp", DbType.AnsiString, ParameterDirection.Input, ACompName));
                        Cmd.Parameters.Add(NewParameter("prog", DbType.AnsiString, ParameterDirection.Input, AAppName));
                        Cmd.Parameters.Add(NewParameter("id_sess", DbType.Int32, ParameterDirection.Output, null));
                        Cmd.Parameters.Add(NewParameter("user_id", DbType.Int32, ParameterDirection.Output, null));
                        Cmd.Parameters.Add(NewParameter("id_comp", DbType.Int32, ParameterDirection.Output, null));
                        Cmd.Parameters.Add(NewParameter("start_", DbType.DateTime, ParameterDirection.Output, null));
                        break;
                    }
                // The MSSQL names are cut to six characters, matching the procedure's declared
                // parameter names on that server.
                case ServerTypes.MSSQL:
                    {
                        Cmd.Parameters.Add(NewParameter("login", DbType.AnsiString, ParameterDirection.Input, ALogin));
                        Cmd.Parameters.Add(NewParameter("pwd", DbType.AnsiString, ParameterDirection.Input, APwd));
                        Cmd.Parameters.Add(NewParameter("compna", DbType.AnsiString, ParameterDirection.Input, ACompName));
                        Cmd.Parameters.Add(NewParameter("progti", DbType.AnsiString, ParameterDirection.Input, AAppName));
                        Cmd.Parameters.Add(NewParameter("id_ses", DbType.Int32, ParameterDirection.Output, null));
                        Cmd.Parameters.Add(NewParameter("user_i", DbType.Int32, ParameterDirection.Output, null));
                        Cmd.Parameters.Add(NewParameter("comput", DbType.Int32, ParameterDirection.Output, null));
                        Cmd.Parameters.Add(NewParameter("start_", DbType.DateTime, ParameterDirection.Output, null));
                        break;
                    }
                // MySQL shares its case with default, so an unrecognised server type also gets the
                // full parameter names.
                case ServerTypes.MySQL:
                default:
                    {
                        Cmd.Parameters.Add(NewParameter("login", DbType.AnsiString, ParameterDirection.Input, ALogin));
                        Cmd.Parameters.Add(NewParameter("pwd", DbType.AnsiString, ParameterDirection.Input, APwd));
                        Cmd.Parameters.Add(NewParameter("compname", DbType.AnsiString, ParameterDirection.Input, ACompName));
                        Cmd.Parameters.Add(NewParameter("progtitle", DbType.AnsiString, ParameterDirection.Input, AAppName));
                        Cmd.Parameters.Add(NewParameter("id_session", DbType.Int32, ParameterDirection.Output, null));
                        Cmd.Parameters.Add(NewParameter("user_id", DbType.Int32, ParameterDirection.Output, null));
                        Cmd.Parameters.Add(NewParameter("computer_id", DbType.Int32, ParameterDirection.Output, null));
                        Cmd.Parameters.Add(NewParameter("start_time", DbType.DateTime, ParameterDirection.Output, null));
                        break;
                    }
            }
            try
            {
                Cmd.ExecuteNonQuery();
                // Index 4 is the session-id output in every branch, so keep that position if
                // parameters are added or reordered.
                FCurSessionID = Convert.ToInt32(((IDbDataParameter)Cmd.Parameters[4]).Value);
                Result = true;
            }
            catch
            {
                // Ошибка обращения к базе
                Result = false;
            }
            return Result;
        }

        /// <summary>
        /// Closes the current session by stamping the finish time with the server's
        /// CURRENT_TIMESTAMP and setting ACTIVE to 'F'.
        /// </summary>
        internal bool _Log_FinishSession()
        {
            // The id is put into the SQL text directly; if no session was started, FCurSessionID
            // holds whatever value it already had.
            IDbCommand Cmd = NewCommand("update SESSIONS set FINISH_SESSION = CURRENT_TIMESTAMP, ACTIVE = 'F' where ID_SESSION = " + FCurSessionID.ToString(), CommandType.Text);
            try
            {
                Cmd.ExecuteNonQuery();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns the ids of sessions that overlap the one-day window starting at ATimeFrom, in
        /// order of start time.
        /// </summary>
        internal bool _Log_EnumSessions(DateTime ATimeFrom, out List<int> ARecs)
        {
            ARecs = new List<int>();
            // A session counts if it started inside the window or finished after its start, and it
            // must have started before the end of the window. For example, with ATimeFrom at
            // midnight on day 10, a session from 22:00 on day 9 to 01:00 on day 10 matches through
            // the finish clause, while one starting on day 11 does not.
            IDbCommand Cmd = NewCommand("select ID_SESSION from SESSIONS where ((START_SESSION > @from_time) or (FINISH_SESSION >  @from_time2)) and (START_SESSION < @to_time) order by START_SESSION", CommandType.Text);
            Cmd.Parameters.Add(NewParameter("from_time", DbType.DateTime, ParameterDirection.Input, ATimeFrom));
            Cmd.Parameters.Add(NewParameter("from_time2", DbType.DateTime, ParameterDirection.Input, ATimeFrom));
            // The upper bound is exactly 24 hours after ATimeFrom.
            Cmd.Parameters.Add(NewParameter("to_time", DbType.DateTime, ParameterDirection.Input, ATimeFrom.AddDays(1)));
            bool Result = false;
            IDataReader Reader = null;
            try
            {
                Reader = Cmd.ExecuteReader();
                while (Reader.Read())
                    ARecs.Add(Convert.ToInt32(Reader.GetValue(0)));
                // A query with no rows still returns true with an empty list; exceptions are not
                // caught and reach the caller after the reader is closed.
                Result = true;
            }
            finally
            {
                if (Reader != null)
                    Reader.Close();
            }
            return Result;
        }

        /// <summary>
        /// Fills Rec from the session, computer and user tables for the session id already set in
        /// Rec.ID, and returns false when no row matches.
        /// </summary>
        internal bool _Log_GetSession(ref TSessionLogRec Rec)
        {
            bool Result = false;
            // The inner joins mean a session whose computer or user row is missing is not found at
            // all.
            IDbCommand Cmd = NewCommand("select s.ID_COMPUTER,s.ID_USER,START_SESSION,FINISH_SESSION,ACTIVE,PROG_TITLE,NAME_COMPUTER,USER_NAME,USER_LOGIN from SESSIONS s, COMPUTERS c, USERS u where u.ID_USER = s.ID_USER and c.ID_COMPUTER =s.ID_COMPUTER and ID_SESSION = " + Rec.ID.ToString(), CommandType.Text);
            IDataReader Reader = null;
            try
            {
                Reader = Cmd.ExecuteReader();
                if (Reader.Read())
                {
                    // A missing computer id or user id is reported as -1.
                    Rec.CompID = !Reader.IsDBNull(0) ? Convert.ToInt32(Reader.GetValue(0)) : -1;
                    Rec.UserID = !Reader.IsDBNull(1) ? Convert.ToInt32(Reader.GetValue(1)) : -1;
                    Rec.StartTime = Reader.GetDateTime(2);
                    // A null finish time becomes the default DateTime, which falls before any real
                    // start time.
                    Rec.FinishTime = Reader.IsDBNull(3) ? new DateTime() : Reader.GetDateTime(3);
                    // The session counts as active only when the column holds the exact string
                    // "T"; null or any other value gives false.
                    Rec.Active = !Reader.IsDBNull(4) && (Reader.GetString(4) == "T");
                    Rec.ProgTitle = Reader.GetString(5);
                    Rec.CompName = Reader.GetString(6);
                    Rec.UserName = Reader.GetString(7);
                    Rec.UserLogin = Reader.GetString(8);
                    // A session is finished only when its finish time is later than its start; a
                    // null finish, read as the default DateTime, therefore gives false.
                    Rec.IsFinished = (Rec.FinishTime > Rec.StartTime);
                    Result = true;
                }
            }
            finally
            {
                if (Reader != null)
                    Reader.Close();
            }
            return Result;
        }

        /// <summary>
        /// Lists the LOG record ids of one session in time order, so the caller can fetch each
        /// record with _Log_GetMessage.
        /// </summary>
        internal bool _Log_EnumMessages(int ASessionID, out List<int> ARecs)
        {
            ARecs = new List<int>();
            IDbCommand Cmd = NewCommand("select ID_LOG from LOG where ID_SESSION = @SessionID order by DATE_TIME", CommandType.Text);
            Cmd.Parameters.Add(NewParameter("SessionID", DbType.Int32, ParameterDirection.Input, ASessionID));
            bool Result = false;
            IDataReader Reader = null;
            try
            {
                Reader = Cmd.ExecuteReader();
                while (Reader.Read())
                    ARecs.Add(Convert.ToInt32(Reader.GetValue(0)));
                Result = true;
            }
            finally
            {
                if (Reader != null)
                    Reader.Close();
            }
            return Result;
        }

        /// <summary>
        /// Loads the device, time, status and text of the log record whose id is in Rec.ID.
        /// </summary>
        internal bool _Log_GetMessage(ref TMessageLogRec Rec)
        {
            bool Result = false;
            IDbCommand Cmd = NewCommand("select ID_DEVICE,DATE_TIME,STATUS,MESSAGE from LOG where ID_LOG = " + Rec.ID.ToString(), CommandType.Text);
            IDataReader Reader = null;
            try
            {
                Reader = Cmd.ExecuteReader();
                if (Reader.Read())
                {
                    // A null device is reported as -1, which mirrors how _Log_AddRec stores a
                    // negative device id as null.
                    Rec.ID_Device = !Reader.IsDBNull(0) ? Convert.ToInt32(Reader.GetValue(0)) : -1;
                    Rec.Time = Reader.GetDateTime(1);
                    Rec.Status = Convert.ToInt32(Reader.GetValue(2));
                    Rec.Msg = Reader.GetString(3);
                    Result = true;
                }
                else
                {
                    // When no row is found only ID_Device is reset, and the other fields of Rec
                    // keep their earlier values.
                    Rec.ID_Device = -1;
                    Result = false;
                }
            }
            finally
            {
                if (Reader != null)
                    Reader.Close();
            }
            return Result;
        }

        #region Обслуживание базы данных ЖР

        /// <summary>
        /// Deletes every session row marked inactive ('F'), as set by _Log_FinishSession, and
        /// leaves active sessions alone.
        /// </summary>
        internal bool _Log_DropSessions()
        {
            IDbCommand Cmd = NewCommand("delete from SESSIONS where ACTIVE = 'F'", CommandType.Text);
            try
            {
                Cmd.ExecuteNonQuery();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Deletes one session by id, whether or not it is active.
        /// </summary>
        internal bool _Log_DropSession(int SesID)
        {
            IDbCommand Cmd = NewCommand("delete from SESSIONS where ID_SESSION = " + SesID.ToString(), CommandType.Text);
            try
            {
                Cmd.ExecuteNonQuery();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the session's ACTIVE flag back to 'T' and moves its finish time to the server's
        /// current time.
        /// </summary>
        internal bool _Log_ApplyActivity(int SessionID)
        {
            IDbCommand Cmd = NewCommand("update SESSIONS set ACTIVE = 'T', FINISH_SESSION = CURRENT_TIMESTAMP where ID_SESSION = " + SessionID.ToString(),
                CommandType.Text);
            try
            {
                Cmd.ExecuteNonQuery();
            }
            catch
            {
                return false;
            }
            return true;
        }

        #endregion

        /// <summary>
        /// Returns the ids of log records strictly newer than ADateTimeAfter, oldest first. A
        /// record stamped exactly at ADateTimeAfter is left out, so passing the time of the last
        /// record already handled does not return it again.
        /// </summary>
        internal bool _Repl_EnumLogMessages(DateTime ADateTimeAfter, out List<int> ARecs)
        {
            ARecs = new List<int>();
            IDbCommand Cmd = NewCommand("SELECT ID_LOG FROM LOG where DATE_TIME > @Date ORDER BY DATE_TIME", CommandType.Text);
            Cmd.Parameters.Add(NewParameter("Date", DbType.DateTime, ParameterDirection.Input, ADateTimeAfter));
            bool Result = false;
            IDataReader Reader = null;
            try
            {
                Reader = Cmd.ExecuteReader();
                while (Reader.Read())
                    ARecs.Add(Convert.ToInt32(Reader.GetValue(0)));
                Result = true;
            }
            finally
            {
                if (Reader != null)
                    Reader.Close();
            }
            return Result;
        }

        /// <summary>
        /// Calls the Clear_Log stored procedure for one device and time range; the range rules are
        /// applied by the procedure itself.
        /// </summary>
        internal bool _Log_Clear(int ADeviceID, DateTime ATimeFrom, DateTime ATimeTo)
        {
            IDbCommand Cmd = NewCommand("Clear_Log", CommandType.StoredProcedure);
            // Oracle takes names with a v_ prefix, MySQL takes seven-character names for the first
            // two parameters, and the other servers take six-character names.
            if (SType == ServerTypes.Oracle)
            {
                Cmd.Parameters.Add(NewParameter("v_ID_DEV", DbType.Int32, ParameterDirection.Input, ADeviceID));
                Cmd.Parameters.Add(NewParameter("v_TIMEFR", DbType.DateTime, ParameterDirection.Input, ATimeFrom));
                Cmd.Parameters.Add(NewParameter("v_TIMETO", DbType.DateTime, ParameterDirection.Input, ATimeTo));
            }
            else
            {
                Cmd.Parameters.Add(NewParameter(SType == ServerTypes.MySQL ? "ID_DEVI" : "ID_DEV", DbType.Int32, ParameterDirection.Input, ADeviceID));
                Cmd.Parameters.Add(NewParameter(SType == ServerTypes.MySQL ? "TIMEFRO" : "TIMEFR", DbType.DateTime, ParameterDirection.Input, ATimeFrom));
                Cmd.Parameters.Add(NewParameter("TIMETO", DbType.DateTime, ParameterDirection.Input, ATimeTo));
            }
            try
            {
                Cmd.ExecuteNonQuery();
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Lists the parameters of one adapter as id and logical-id pairs in PARAMETER_ORDER;
        /// ADeviceID is not used by the query.
        /// </summary>
        internal bool _Params_Enum(int ADeviceID, int AAdapterID, out List<T2Int> AList)
        {
            bool Result = true;
            List<T2Int> Res = new List<T2Int>();
            IDbCommand Cmd = NewCommand("SELECT ID_PARAMETER,LOGICAL_ID FROM ADAPTER_PARAMETERS WHERE ID_ADAPTER = @P ORDER BY PARAMETER_ORDER", 
                CommandType.Text);
            Cmd.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, AAdapterID));
            IDataReader Reader = null;
            try
            {
                Reader = Cmd.ExecuteReader();
                while (Reader.Read()) 
                    {
                        T2Int R = new T2Int();
                        R.ID = Convert.ToInt32(Reader.GetValue(0));
                        // A null logical id is stored as 0.
                        R.Identifier = Reader.IsDBNull(1) ? 0 : Convert.ToInt32(Reader.GetValue(1));
                        Res.Add(R);
                    }
            }
            catch
            {
                // Unlike _Params_Enum2, this method catches the error, returns false and hands
                // back a null list instead of a partial one.
                Result = false;
                Res = null;
            }
            finally
            {
                if (Reader != null)
                    Reader.Close();
                Cmd.Dispose();
            }
            AList = Res;
            return Result;
        }

        /// <summary>
        /// Works like _Params_Enum but also returns each parameter's order and name; a null order
        /// becomes 0 and a null name becomes an empty string.
        /// </summary>
        internal bool _Params_Enum2(int ADeviceID, int AAdapterID, out List<TDB_ParamRec> AList)
        {
            bool Result = false;
            List<TDB_ParamRec> Res = new List<TDB_ParamRec>();
            IDbCommand Cmd = NewCommand("SELECT ID_PARAMETER,LOGICAL_ID,PARAMETER_ORDER,PARAMETER_NAME FROM ADAPTER_PARAMETERS WHERE ID_ADAPTER = @P ORDER BY PARAMETER_ORDER",
                CommandType.Text);
            Cmd.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, AAdapterID));
            IDataReader Reader = null;
            try
            {
                Reader = Cmd.ExecuteReader();
                    while (Reader.Read())
                    {
                        TDB_ParamRec R = new TDB_ParamRec();
                        R.ID = Convert.ToInt32(Reader.GetValue(0));
                        R.Identifier = Reader.IsDBNull(1) ? 0 : Convert.ToInt32(Reader.GetValue(1));
                        R.Order = Reader.IsDBNull(2) ? 0 : Convert.ToInt32(Reader.GetValue(2));
                        R.Name = Reader.IsDBNull(3) ? "" : Reader.GetString(3);
                        Res.Add(R);
                    }
                // Exceptions are not caught here, so a failed query reaches the caller instead of
                // returning false.
                Result = true;
            }
            finally
            {
                if (Reader != null)
                    Reader.Close();
                Cmd.Dispose();
            }
            AList = Res;
            return Result;
        }

        /// <summary>
        /// Firebird form of the combined parameter-and-measure listing, which _Params_EnumFull
        /// calls: the procedure returns one flat row set in which each parameter's columns repeat
        /// once for each of its measures.
        /// </summary>
        internal bool _Params_EnumFullFB(int ADeviceID, int AAdapterID, out List<TDB_ParamFullRec> AList)
        {
            bool Result = false;
            List<TDB_ParamFullRec> Res = new List<TDB_ParamFullRec>();
            IDbCommand Cmd = NewCommand("Params_EnumWithMeasures", CommandType.StoredProcedure);
            Cmd.Parameters.Add(NewParameter("adapter_id", DbType.Int32, ParameterDirection.Input, AAdapterID));
            IDataReader Reader = null;
            try
            {
                Reader = Cmd.ExecuteReader();
                // LastID tracks the parameter of the previous row. A new parameter record is
                // started only when the id changes, so the rows for one parameter must arrive next
                // to each other.
                int LastID = -1;
                int RID;
                TDB_ParamFullRec R = new TDB_ParamFullRec();
                // Before any row is read, a MeasureID of -1 and null Measures stop measure columns
                // from being added to a parameter that does not exist yet.
                R.MeasureID = -1;
                R.Measures = null;
                TDB_MeasureRec M = new TDB_MeasureRec();
                while (Reader.Read())
                {
                    RID = Convert.ToInt32(Reader.GetValue(0));
                    if (RID != LastID)
                    {
                        #region Чтение основной части

                        R.ID = RID;
                        R.ValueType = (ParamValueType)(Convert.ToInt32(Reader.GetValue(1)));
                        R.ParamType = (ParamType)(Convert.ToInt32(Reader.GetValue(2)));
                        R.Identifier = Convert.ToInt32(Reader.GetValue(3));
                        R.Order = Convert.ToInt32(Reader.GetValue(4));
                        R.MulKoeff = Reader.GetDouble(5);
                        R.Status = Convert.ToInt32(Reader.GetValue(6));
                        R.MeasureID = DBInfo.ObjectToInt(Reader.GetValue(7));
                        R.OverloadValue = Reader.GetDouble(8);
                        R.Name = Reader.GetString(9);
                        // A new measure list is created for each new parameter, and the measure
                        // rows that follow are appended to it.
                        R.Measures = new List<TDB_MeasureRec>();

                        #endregion

                        Res.Add(R);
                        LastID = RID;
                    }
                    // Measure columns are read only when the parameter has a default measure id
                    // greater than -1; for any other value they are skipped.
                    if (R.MeasureID > -1)
                    {
                        #region Чтение подчиненных данных

                        M.ID = Convert.ToInt32(Reader.GetValue(10));
                        // The measure identifier packs column 11 into the upper 16 bits and adds
                        // column 12. For example, 3 and 5 give 3 * 65536 + 5 = 196613.
                        M.Identifier = (Convert.ToInt32(Reader.GetValue(11)) << 16)
                                     + Convert.ToInt32(Reader.GetValue(12));
                        // The default measure is the one whose id equals the MeasureID stored on
                        // the parameter.
                        M.IsDefault = M.ID == R.MeasureID;
                        M.Koeff = Reader.GetDouble(13);
                        String S = Reader.GetString(14);
                        // The multiplier flag is true for "T" or "1", which covers the 'T' written
                        // by _Measure_SetInfo and _Measure_Add2 as well as a numeric 1.
                        M.IsMultiplier = S == "T" || S == "1";
                        M.Name = Reader.GetString(15);
                        if (R.Measures != null)
                            R.Measures.Add(M);

                        #endregion
                    }
                }
                Result = true;
            }
            finally
            {
                if (Reader != null)
                    Reader.Close();
                Cmd.Dispose();
            }
            AList = Res;
            return Result;            
        }

        /// <summary>
        /// Returns every parameter of an adapter with its list of measures. Firebird is handed to
        /// _Params_EnumFullFB, and the other servers read two result sets: the parameters first,
        /// then the measures.
        /// </summary>
        internal bool _Params_EnumFull(int ADeviceID, int AAdapterID, out List<TDB_ParamFullRec> AList)
        {
            if (_SType == ServerTypes.Firebird)
                return _Params_EnumFullFB(ADeviceID, AAdapterID, out AList);

            bool Result = false;
            List<TDB_ParamFullRec> Res = new List<TDB_ParamFullRec>();
            IDbCommand Cmd = NewCommand("Params_EnumWithMeasures", CommandType.StoredProcedure);
            // Each server type gets its own name for the adapter parameter. Oracle also needs two
            // output cursors, which the reader returns as its first and second result sets.
            switch (_SType)
            {
                case ServerTypes.MSSQL:
                    {
                        Cmd.Parameters.Add(NewParameter("adapte", DbType.Int32, ParameterDirection.Input, AAdapterID));
                        break;
                    }
                case ServerTypes.MySQL:
                    {
                        Cmd.Parameters.Add(NewParameter("adapter_id", DbType.Int32, ParameterDirection.Input, AAdapterID));
                        // For MySQL, CheckMySQL is called after the parameter is added and before
                        // the command runs.
                        CheckMySQL();
                        break;
                    }
                case ServerTypes.Oracle:
                    {
                        Cmd.Parameters.Add(NewParameter("v_adapte", DbType.Int32, ParameterDirection.Input, AAdapterID));
                        Cmd.Parameters.Add(new OracleParameter("cv_1", OracleType.Cursor) { Direction = ParameterDirection.Output });
                        Cmd.Parameters.Add(new OracleParameter("cv_2", OracleType.Cursor) { Direction = ParameterDirection.Output });
                        break;
                    }
                // An unknown server type returns an empty list and false without running anything.
                default:
                    {
                        AList = Res;
                        return Result;                        
                    }
            }
            IDataReader Reader = null;
            try
            {
                Reader = Cmd.ExecuteReader();
                while (Reader.Read())
                {
                    TDB_ParamFullRec R = new TDB_ParamFullRec();
                    R.ID = Convert.ToInt32(Reader.GetValue(0));
                    R.ValueType = (ParamValueType)(Convert.ToInt32(Reader.GetValue(1)));
                    R.ParamType = (ParamType)(Convert.ToInt32(Reader.GetValue(2)));
                    R.Identifier = Convert.ToInt32(Reader.GetValue(3));
                    R.Order = Convert.ToInt32(Reader.GetValue(4));
                    R.MulKoeff = Reader.GetDouble(5);
                    R.Status = Convert.ToInt32(Reader.GetValue(6));
                    R.MeasureID = DBInfo.ObjectToInt(Reader.GetValue(7));
                    R.OverloadValue = Reader.GetDouble(8);
                    R.Name = Reader.GetString(9);
                    R.Measures = new List<TDB_MeasureRec>();
                    Res.Add(R);
                } // while - обработка первого курсора
                // Moves to the second result set, the measures, after every parameter has been
                // read.
                Reader.NextResult();
                while (Reader.Read())
                {
                    TDB_MeasureRec M = new TDB_MeasureRec();
                    // Column 0 of the measure rows is a 1-based position in the parameter list,
                    // not a parameter id. For example, a value of 1 maps to Res[0], and values
                    // below 1 or above Res.Count are skipped.
                    int Indx = Convert.ToInt32(Reader.GetValue(0)) - 1;
                    if ((Indx < 0) || (Indx > Res.Count - 1))
                        continue;
                    // Measures are appended to the list created for that parameter in the first
                    // pass.
                    List<TDB_MeasureRec> Ms = Res[Indx].Measures;
                    M.ID = Convert.ToInt32(Reader.GetValue(1));
                    // The identifier uses the same packing as the Firebird path: the first column
                    // shifted left by 16 bits plus the second.
                    M.Identifier = (Convert.ToInt32(Reader.GetValue(2)) << 16) 
                                 + Convert.ToInt32(Reader.GetValue(3));
                    M.IsDefault = M.ID == Res[Indx].MeasureID;                 
                    M.Koeff = Reader.GetDouble(4);
                    String S = Reader.GetString(5);
                    M.IsMultiplier = S == "T" || S == "1";
                    M.Name = Reader.GetString(6);
                    Ms.Add(M);
                }
                Result = true;
            }
            finally
            {
                if (Reader != null)
                    Reader.Close();
                Cmd.Dispose();
            }
            AList = Res;
            return Result;
        }

        /// <summary>
        /// Reads the full settings of one parameter and returns true only when the row exists; on a
        /// missing row or any error, Info is a default record and the result is false.
        /// </summary>
        internal bool _Param_GetInfo(int AParamID, out TDB_ParamRecExt Info)
        {
            bool Result = false;
            // CheckMySQL is called for every server type here, before the command is created.
            CheckMySQL();
            IDbCommand Cmd = NewCommand("SELECT PARAMETER_NAME,VALUE_TYPE,PARAM_TYPE,LOGICAL_ID,PARAMETER_ORDER,STATUS_PARAM, ID_MEASURE, OVERLOAD_VALUE, MUL_KOEFF FROM ADAPTER_PARAMETERS WHERE ID_PARAMETER = @P", 
                CommandType.Text);
            Cmd.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, AParamID));
            IDataReader Reader = null;
            TDB_ParamRecExt R = new TDB_ParamRecExt();
            try
            {
                Reader = Cmd.ExecuteReader();
                if (Reader.Read())
                {
                    R.Name = Reader.GetString(0);
                    R.ValueType = (ParamValueType)(Convert.ToInt32(Reader.GetValue(1)));
                    R.ParamType = (ParamType)(Convert.ToInt32(Reader.GetValue(2)));
                    R.Identifier = Convert.ToInt32(Reader.GetValue(3));
                    R.Order = Convert.ToInt32(Reader.GetValue(4));
                    R.Status = Convert.ToInt32(Reader.GetValue(5));
                    // The measure id goes through DBInfo.ObjectToInt, the same conversion the
                    // enumeration methods use for column 7.
                    R.MeasureID = DBInfo.ObjectToInt(Reader.GetValue(6));
                    R.OverloadValue = Reader.GetDouble(7);
                    R.MulKoeff = Reader.GetDouble(8);
                    Result = true;
                }
            }
            catch
            {
                Result = false;
            }
            finally
            {
                if (Reader != null)
                    Reader.Close();
                Cmd.Dispose();
            }
            Info = R;
            return Result;
        }

        /// <summary>
        /// Overwrites every editable column of one parameter row; AIsLocked takes no part in the
        /// statement.
        /// </summary>
        internal bool _Param_SetInfo(int AParamID, String AName, ParamType AParamType, ParamValueType AValueType, int AStatus, int AOrder, int AMeasureID,
            bool AIsLocked, double AMulKoeff, int AIdentifier, double AOverload)
        {
            bool Result = true;
            using (IDbCommand Cmd = NewCommand("UPDATE ADAPTER_PARAMETERS SET PARAMETER_NAME = @P0,VALUE_TYPE = @P1,PARAM_TYPE = @P2,LOGICAL_ID = @P3, PARAMETER_ORDER = @P4,MUL_KOEFF = @P5,STATUS_PARAM = @P6,ID_MEASURE = @P7,OVERLOAD_VALUE = @P8 WHERE ID_PARAMETER = @P9",
                CommandType.Text))
            {
                Cmd.Parameters.Add(NewParameter("P0", DbType.AnsiString, ParameterDirection.Input, AName));
                Cmd.Parameters.Add(NewParameter("P1", DbType.Int32, ParameterDirection.Input, (int)AValueType));
                Cmd.Parameters.Add(NewParameter("P2", DbType.Int32, ParameterDirection.Input, (int)AParamType));
                Cmd.Parameters.Add(NewParameter("P3", DbType.Int32, ParameterDirection.Input, AIdentifier));
                Cmd.Parameters.Add(NewParameter("P4", DbType.Int32, ParameterDirection.Input, AOrder));
                Cmd.Parameters.Add(NewParameter("P5", DbType.Double, ParameterDirection.Input, AMulKoeff));
                Cmd.Parameters.Add(NewParameter("P6", DbType.Int32, ParameterDirection.Input, AStatus));
                // A negative measure id is written as null, so the parameter ends up with no
                // default measure; the enumeration methods then read that back through
                // DBInfo.ObjectToInt.
                Cmd.Parameters.Add(NewParameter("P7", DbType.Int32, ParameterDirection.Input, AMeasureID < 0 ? null : (object)AMeasureID));
                Cmd.Parameters.Add(NewParameter("P8", DbType.Double, ParameterDirection.Input, AOverload));             
                Cmd.Parameters.Add(NewParameter("P9", DbType.Int32, ParameterDirection.Input, AParamID));
                try
                {
                    Cmd.ExecuteNonQuery();
                }
                catch
                {
                    Result = false;
                }
            }
            return Result;
        }

        /// <summary>
        /// Inserts a parameter row that holds only its adapter id and returns the generated
        /// ID_PARAMETER, or -1 on failure; the other columns are filled in afterwards with
        /// _Param_SetInfo.
        /// </summary>
        internal bool _Param_Add(int ADeviceID, int AAdapterID, out int AParamID)
        {
            String Q = "INSERT INTO ADAPTER_PARAMETERS(ID_ADAPTER) VALUES(@P)";
            bool Result = true;
            using (IDbCommand Cmd = NewCommand(Q, CommandType.Text))
            {
                Cmd.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, AAdapterID));
                // How the generated key is fetched depends on the server: MSSQL and MySQL append a
                // SELECT @@IDENTITY and read it as a scalar, Firebird uses RETURNING, and Oracle
                // uses RETURNING INTO the bind variable :P1.
                switch (_SType)
                {
                    case ServerTypes.MSSQL:
                    case ServerTypes.MySQL:
                        Cmd.CommandText += "; select @@IDENTITY";
                        break;
                    case ServerTypes.Firebird:
                        Cmd.CommandText += " returning ID_PARAMETER";
                        break;
                    case ServerTypes.Oracle:
                        Cmd.CommandText += " returning ID_PARAMETER into :P1";
                        break;
                }
                try
                {
                    // For Oracle and Firebird, output parameter P1 is added second, after P, which
                    // is why the key is read back from index 1.
                    if ((SType == ServerTypes.Oracle) || (SType == ServerTypes.Firebird))
                    {
                        Cmd.Parameters.Add(NewParameter("P1", DbType.Int32, ParameterDirection.Output, -1));
                        Cmd.ExecuteNonQuery();
                        AParamID = DBInfo.ObjectToInt(((IDbDataParameter)Cmd.Parameters[1]).Value);
                    }
                    else
                        AParamID = DBInfo.ObjectToInt(Cmd.ExecuteScalar());
                }
                catch
                {
                    AParamID = -1;
                    Result = false;
                }
            }
            return Result;            
        }

        /// <summary>
        /// Deletes one parameter row by id. A missing id raises no error and still returns true.
        /// </summary>
        internal bool _Param_Delete(int AParamID)
        {
            bool Result = true;
            using (IDbCommand Cmd = NewCommand("delete from ADAPTER_PARAMETERS where ID_PARAMETER = @P",
                 CommandType.Text))
            {
                Cmd.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, AParamID));
                try
                {
                    Cmd.ExecuteNonQuery();
                }
                catch
                {
                    Result = false;
                }
            }
            return Result;
        }
    }
}
