/*
 * Reads and writes groups, users, actions, jobs and measures through ADO.NET command and parameter
 * interfaces, adjusting SQL text and parameter names for MSSQL, Oracle, MySQL and Firebird
 * according to SType/_SType. Each method builds one statement or stored-procedure call with
 * NewCommand, binds its arguments by name with NewParameter, runs it, and turns the outcome into a
 * bool or an int id, where -1 means no id. Methods that run their own insert, update, delete or
 * procedure call catch any exception and report false or -1. Several readers instead close their
 * reader in a finally block and let the exception propagate. Dialect differences cover procedure
 * parameter prefixes, upsert syntax, how a new identity is fetched and how binary option and data
 * columns are decoded.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;

namespace MSSQLDrvDotNet
{
    public partial class StorageNet : IStorageNet
    {
        #region Internal Functions
        #region Groups
        /// <summary>
        /// Copies a group under a new parent through the Group_Copy stored procedure and returns
        /// the id of the copy, or -1 if the server type is unknown or the call throws.
        /// </summary>
        internal int _CopyGroup(int srcItemID, int newParentID)
        {
            using (IDbCommand C = NewCommand("Group_Copy", CommandType.StoredProcedure))
            {
                // Each dialect's procedure declares different parameter names, but every branch
                // adds the same three parameters in the same order, input source, input parent,
                // output new id, which the result read below depends on.
                switch (SType)
                {
                    case ServerTypes.MSSQL:
                        C.Parameters.Add(NewParameter("ID_SRC", DbType.Int32, ParameterDirection.Input, srcItemID));
                        C.Parameters.Add(NewParameter("ID_PAR", DbType.Int32, ParameterDirection.Input, newParentID));
                        C.Parameters.Add(NewParameter("NEW_GR", DbType.Int32, ParameterDirection.Output, -1));
                        break;
                    case ServerTypes.Oracle:
                        C.Parameters.Add(NewParameter("v_ID_SRC", DbType.Int32, ParameterDirection.Input, srcItemID));
                        C.Parameters.Add(NewParameter("v_ID_PAR", DbType.Int32, ParameterDirection.Input, newParentID));
                        C.Parameters.Add(NewParameter("v_NEW_GR", DbType.Int32, ParameterDirection.Output, -1));
                        break;
                    case ServerTypes.MySQL:
                    case ServerTypes.Firebird:
                        C.Parameters.Add(NewParameter("ID_SRC_GROUP", DbType.Int32, ParameterDirection.Input, srcItemID));
                        C.Parameters.Add(NewParameter("ID_PARENT_GROUP", DbType.Int32, ParameterDirection.Input, newParentID));
                        C.Parameters.Add(NewParameter("NEW_GROUP_ID", DbType.Int32, ParameterDirection.Output, -1));
                        break;
                    // An unknown server type never reaches the database, and the using block still
                    // disposes the command on this early return.
                    default:
                        return -1;
                }

                try
                {
                    C.ExecuteNonQuery();
                    // The new group id is read by position, so the output parameter must stay the
                    // third one added in every branch.
                    return DBInfo.ObjectToInt(((IDbDataParameter)C.Parameters[2]).Value);
                }
                catch
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Deletes one group row by id and returns false if the statement throws; the id is an int,
        /// so concatenating it into the SQL text adds nothing but digits and an optional minus
        /// sign.
        /// </summary>
        internal bool _DropGroup(int GroupID)
        {
            string sqlCmd;
            // For MySQL the table name is quoted with backticks, because GROUPS can clash with a
            // MySQL keyword.
            if (_SType == ServerTypes.MySQL)
                sqlCmd = "DELETE FROM `GROUPS` WHERE ID_GROUP = ";
            else
                sqlCmd = "DELETE FROM GROUPS WHERE ID_GROUP = ";
            using (IDbCommand C = NewCommand(sqlCmd + GroupID.ToString(), CommandType.Text))
            {
                try
                {
                    C.ExecuteNonQuery();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
        #endregion

        #region Users
        /// <summary>
        /// Returns every user id in USERS in whatever order the server delivers them. No exception
        /// is caught: the reader is closed and the command disposed in the finally block, and the
        /// error then reaches the caller.
        /// </summary>
        internal List<int> _Users_Enum()
        {
            List<int> res = new List<int>();
            IDbCommand cmd = NewCommand("select ID_USER from USERS", CommandType.Text);
            IDataReader rdr = null;
            try
            {
                rdr = cmd.ExecuteReader();
                while (rdr.Read())
                    res.Add(System.Convert.ToInt32(rdr.GetValue(0)));
            }
            finally
            {
                // The reader is closed before the command is disposed; rdr stays null when
                // ExecuteReader itself threw.
                if (rdr != null) rdr.Close();
                cmd.Dispose();
            }
            return res;

        }

        /// <summary>
        /// Looks up a user id by login, case-insensitively through upper() on both sides, and
        /// returns false only when the query throws.
        /// </summary>
        internal bool _User_GetID(string ALogin, out int AID)
        {
            AID = -1;
            // When no row matches, ExecuteScalar returns null and the method still returns true,
            // so AID is whatever DBInfo.ObjectToInt makes of null; callers must check AID, not
            // only the result.
            using (IDbCommand C = NewCommand("SELECT ID_USER FROM USERS WHERE upper(USER_LOGIN) = upper(@P)", CommandType.Text))
            {
                // A null login is bound as an empty string, so the parameter always carries a
                // value.
                C.Parameters.Add(NewParameter("P", DbType.AnsiString, ParameterDirection.Input, ALogin ?? ""));
                try
                {
                    object o = C.ExecuteScalar();
                    AID = DBInfo.ObjectToInt(o);
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Creates a user through the User_Add stored procedure and returns its new id in AUserID;
        /// on any exception AUserID is -1 and the result is false.
        /// </summary>
        internal bool _User_Add(string ALogin, string APwd, string AName, UserPermission ARole, out int AUserID)
        {
            using (IDbCommand C = NewCommand("User_Add", CommandType.StoredProcedure))
            {
                // Oracle procedure arguments carry a v_ prefix, so "login" becomes "v_login"; the
                // other dialects use the bare names.
                string varPrefix = (_SType == ServerTypes.Oracle) ? "v_" : "";
                C.Parameters.Add(NewParameter(varPrefix + "login", DbType.AnsiString, ParameterDirection.Input, ALogin));
                C.Parameters.Add(NewParameter(varPrefix + "name", DbType.AnsiString, ParameterDirection.Input, AName));
                C.Parameters.Add(NewParameter(varPrefix + "pwd", DbType.AnsiString, ParameterDirection.Input, APwd));
                C.Parameters.Add(NewParameter(varPrefix + "role", DbType.Int32, ParameterDirection.Input, (int)ARole));
                // The output parameter is kept in a local so its value can be read after execution
                // without looking it up by index.
                IDbDataParameter Param = NewParameter(varPrefix + "id", DbType.Int32, ParameterDirection.Output, -1);
                C.Parameters.Add(Param);
                try
                {
                    C.ExecuteNonQuery();
                    AUserID = DBInfo.ObjectToInt(Param.Value);
                    return true;
                }
                catch
                {
                    AUserID = -1;
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes a user row by id; as with groups, the id is an int joined straight into the SQL
        /// text.
        /// </summary>
        internal bool _User_Delete(int AUserID)
        {
            using (IDbCommand C = NewCommand("delete from USERS where ID_USER = " + AUserID.ToString(), CommandType.Text))
            {
                try
                {
                    C.ExecuteNonQuery();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Loads one user's login, password, role, name and description into AUserInfo. It returns
        /// false with a default TDB_UserInfo when no row exists, and lets a query exception
        /// propagate after closing the reader.
        /// </summary>
        internal bool _User_GetInfo(int AUserID, out TDB_UserInfo AUserInfo)
        {
            bool res = false;
            AUserInfo = new TDB_UserInfo();
            IDbCommand cmd = NewCommand("SELECT USER_LOGIN,USER_PASSWORD,USER_ROLE,USER_NAME,USER_DESCRIPTION FROM USERS WHERE ID_USER = " + AUserID.ToString(), CommandType.Text);
            IDataReader rdr = null;
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.Read())
                {
                    AUserInfo.Login = !rdr.IsDBNull(0) ? rdr.GetString(0) : "";
                    AUserInfo.Pwd = !rdr.IsDBNull(1) ? rdr.GetString(1) : "";
                    // Column indexes follow the SELECT list, not the field order here: 3 is
                    // USER_NAME and 4 is USER_DESCRIPTION.
                    AUserInfo.Name = !rdr.IsDBNull(3) ? rdr.GetString(3) : "";
                    // Uses "as string", so a non-null description that is not a string becomes
                    // null instead of throwing.
                    AUserInfo.Info = !rdr.IsDBNull(4) ? rdr.GetValue(4) as string : "";
                    // A null USER_ROLE defaults to 2 before the cast to UserPermission; a stored 1
                    // becomes (UserPermission)1.
                    AUserInfo.Permission = (UserPermission)(!rdr.IsDBNull(2) ? System.Convert.ToInt32(rdr.GetValue(2)) : 2);
                    res = true;
                }
            }
            finally
            {
                if (rdr != null) rdr.Close();
                cmd.Dispose();
            }
            return res;
        }

        /// <summary>
        /// Overwrites password, role, name and description of one user while leaving USER_LOGIN
        /// unchanged; returns false only if the update throws, not when no row matches the id.
        /// </summary>
        internal bool _User_SetInfo(int AUserID, string AName, string APwd, string AInfo, UserPermission APermission)
        {
            using (IDbCommand C = NewCommand("UPDATE USERS SET USER_PASSWORD = @Pwd ," +
                                             "USER_ROLE = @Permission ," +
                                             "USER_NAME = @Name ," +
                                             "USER_DESCRIPTION = @Info " +
                                             "WHERE ID_USER = @UserID", CommandType.Text))
            {
                C.Parameters.Add(NewParameter("Pwd", DbType.AnsiString, ParameterDirection.Input, APwd));
                C.Parameters.Add(NewParameter("Permission", DbType.Int32, ParameterDirection.Input, (int)APermission));
                C.Parameters.Add(NewParameter("Name", DbType.AnsiString, ParameterDirection.Input, AName));
                C.Parameters.Add(NewParameter("Info", DbType.AnsiString, ParameterDirection.Input, AInfo));
                C.Parameters.Add(NewParameter("UserID", DbType.Int32, ParameterDirection.Input, AUserID));
                try
                {
                    C.ExecuteNonQuery();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }
        #endregion

        #region Actions
        /// <summary>
        /// Collects the action ids of a job ordered by ACTION_ORDER. On any exception List is set
        /// to null and the result is false, so a false result never comes with a partial list.
        /// </summary>
        internal bool _Actions_Enum(int AJobID, out List<int> List)
        {
            bool res = true;
            List<int> Res = new List<int>();
            using (IDbCommand C = NewCommand("select ID_ACTION from ACTIONS where ID_JOB = @P order by ACTION_ORDER", CommandType.Text))
            {
                C.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, AJobID));
                IDataReader rdr = null;
                try
                {
                    rdr = C.ExecuteReader();
                    while (rdr.Read())
                    {
                        Res.Add(System.Convert.ToInt32(rdr.GetValue(0)));
                    }
                }
                catch
                {
                    // Discards any ids read before the failure, so callers see null rather than an
                    // incomplete list.
                    Res = null;
                    res = false;
                }
                finally
                {
                    if (rdr != null) rdr.Close();
                }
                List = Res;
            }
            return res;
        }

        /// <summary>
        /// Reads one action's device, type, enabled flag, order, name and data into Info. It
        /// returns false with a default record when the id is not found, and lets exceptions
        /// propagate after the reader is closed.
        /// </summary>
        internal bool _Action_GetInfo(int AActionID, out TDB_ActionInfo Info)
        {
            bool res = false;
            TDB_ActionInfo _Info;
            _Info = new TDB_ActionInfo();
            using (IDbCommand C = NewCommand("SELECT ID_DEVICE,ACTION_TYPE_ID,IS_ENABLED,ACTION_ORDER,ACTION_NAME,ACTION_DATA FROM ACTIONS WHERE ID_ACTION = @P", CommandType.Text))
            {
                C.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, AActionID));
                IDataReader rdr = null;
                try
                {
                    rdr = C.ExecuteReader();
                    if (rdr.Read())
                    {
                        // A null DeviceID, TypeID or Order is reported as -1, the same sentinel
                        // _Action_SetInfo turns back into DBNull.
                        _Info.DeviceID = !rdr.IsDBNull(0) ? System.Convert.ToInt32(rdr.GetValue(0)) : -1;
                        _Info.TypeID = !rdr.IsDBNull(1) ? System.Convert.ToInt32(rdr.GetValue(1)) : -1;
                        // IS_ENABLED is compared as text: "T" or "1" means enabled and anything
                        // else disabled. There is no null check, so the column must hold a value.
                        _Info.Enabled = ((rdr.GetString(2) == "T") || (rdr.GetString(2) == "1"));
                        _Info.Order = !rdr.IsDBNull(3) ? System.Convert.ToInt32(rdr.GetValue(3)) : -1;
                        _Info.Name = !rdr.IsDBNull(4) ? rdr.GetString(4) : "";
                        // ACTION_DATA arrives as a string on Oracle and as a byte array on the
                        // other servers, which is decoded with the system default encoding.
                        _Info.Data = !rdr.IsDBNull(5) ?
                            ((SType == ServerTypes.Oracle) ? rdr.GetString(5) : Encoding.Default.GetString((byte[])rdr.GetValue(5))) : "";
                        res = true;
                    }
                }
                finally
                {
                    if (rdr != null) rdr.Close();
                }
                Info = _Info;
            }
            return res;
        }

        /// <summary>
        /// Updates every column of one action and returns false only if the statement throws.
        /// </summary>
        internal bool _Action_SetInfo(int AActionID, int ADeviceID, string AName, bool AEnabled, int ATypeID, string AData, int AOrder)
        {
            bool res = true;
            string cmdText = "UPDATE ACTIONS SET " +
                                             "ID_DEVICE = @F1, " +
                                             "ACTION_NAME = @F2, " +
                                             "ACTION_TYPE_ID = @F3," +
                                             "IS_ENABLED = @F4, " +
                                             "ACTION_DATA = @F5, " +
                "ACTION_ORDER = @F6 WHERE ID_ACTION = @F7";
            using (IDbCommand cmd = NewCommand(cmdText, CommandType.Text))
            {
                // Negative ids and order values are sent as DBNull, mirroring the -1 that
                // _Action_GetInfo reports for nulls; for example ADeviceID -1 stores ID_DEVICE as
                // NULL.
                cmd.Parameters.Add(NewParameter("F1", DbType.Int32, ParameterDirection.Input, ADeviceID < 0 ? DBNull.Value : (object)ADeviceID));
                cmd.Parameters.Add(NewParameter("F2", DbType.AnsiString, ParameterDirection.Input, AName));
                cmd.Parameters.Add(NewParameter("F3", DbType.Int32, ParameterDirection.Input, ATypeID < 0 ? DBNull.Value : (object)ATypeID));
                // The enabled flag is stored as the character 'T' or 'F', one of the spellings the
                // readers accept.
                cmd.Parameters.Add(NewParameter("F4", DbType.Byte, ParameterDirection.Input, AEnabled ? 'T' : 'F'));
                // The action data string is bound as a Binary parameter; _Action_GetInfo decodes
                // it from bytes again on every server type except Oracle.
                cmd.Parameters.Add(NewParameter("F5", DbType.Binary, ParameterDirection.Input, AData));
                cmd.Parameters.Add(NewParameter("F6", DbType.Int32, ParameterDirection.Input, AOrder < 0 ? DBNull.Value : (object)AOrder));
                // A negative AActionID becomes DBNull, and because "= NULL" matches no row in SQL,
                // the update changes nothing while the method still returns true.
                cmd.Parameters.Add(NewParameter("F7", DbType.Int32, ParameterDirection.Input, AActionID < 0 ? DBNull.Value : (object)AActionID));

                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    res = false;
                }
            }
            return res;
        }

        /// <summary>
        /// Creates an empty action for a job through the Action_Add stored procedure and returns
        /// its id in AActionID, or -1 with false on any exception.
        /// </summary>
        internal bool _Action_Add(int AJobID, out int AActionID)
        {
            bool res = true;
            IDbCommand C = NewCommand("Action_Add", CommandType.StoredProcedure);
            string varPrefix = (_SType == ServerTypes.Oracle) ? "v_" : "";
            C.Parameters.Add(NewParameter(varPrefix + "job_id", DbType.Int32, ParameterDirection.Input, AJobID));
            // The id output parameter is named id_acti on MySQL and (v_)id_act elsewhere; it must
            // stay second because its value is read by position.
            C.Parameters.Add(NewParameter(SType == ServerTypes.MySQL ? "id_acti" : (varPrefix + "id_act"), DbType.Int32, ParameterDirection.Output, null));
            // The procedure also returns a value through the neword output parameter, which is
            // bound but not read here.
            C.Parameters.Add(NewParameter(varPrefix + "neword", DbType.Int32, ParameterDirection.Output, null));
            try
            {
                C.ExecuteNonQuery();
                // A direct (Int32) cast is used, so a DBNull or non-int output throws and is
                // turned into false and -1 by the catch below.
                AActionID = (Int32)((IDbDataParameter)C.Parameters[1]).Value;
            }
            catch
            {
                res = false;
                AActionID = -1;
            }
            return res;
        }

        /// <summary>
        /// Deletes an action by id and returns false only if the delete throws; deleting a missing
        /// id still returns true.
        /// </summary>
        internal bool _Action_Delete(int AActionID)
        {
            bool res = true;
            string cmdText = "delete from ACTIONS where ID_ACTION = @P";
            IDbCommand C = NewCommand(cmdText, CommandType.Text);
            C.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, AActionID));
            try
            {
                C.ExecuteNonQuery();
            }
            catch
            {
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Writes an action with a caller-chosen id, inserting it or, on Firebird, Oracle and
        /// MySQL, updating an existing row with the same id, and returns false if the statement
        /// throws.
        /// </summary>
        internal bool _AddActionWithID(int ActionID, int JobID, int DeviceID, string ActionName, int ActionType,
                    bool IsEnabled, string ActionData, int ActionOrder)
        {
            string sqlCommand;
            // Each dialect has its own upsert: Firebird UPDATE OR INSERT, Oracle MERGE against
            // dual, MySQL INSERT with ON DUPLICATE KEY UPDATE.
            switch (SType)
            {
                case ServerTypes.Firebird:
                    sqlCommand = "UPDATE OR INSERT INTO ACTIONS (" +
                        "ID_ACTION,ID_JOB,ID_DEVICE,ACTION_NAME,ACTION_TYPE_ID,ACTION_ORDER,ACTION_DATA,IS_ENABLED" +
                        ") VALUES (" +
                        "@ActionID,@JobID,@DeviceID,@ActionName,@ActionType,@ActionOrder,@ActionData,@IsEnabled)";
                    break;
                case ServerTypes.Oracle:
                    sqlCommand = "MERGE INTO ACTIONS USING dual ON (ID_ACTION = @ActionID) WHEN NOT MATCHED THEN INSERT (" +
                        "ID_ACTION,ID_JOB,ID_DEVICE,ACTION_NAME,ACTION_TYPE_ID,ACTION_ORDER,ACTION_DATA,IS_ENABLED" +
                        ") values (" +
                        "@ActionID,@JobID,@DeviceID,@ActionName,@ActionType,@ActionOrder,@ActionData,@IsEnabled)" +
                        "WHEN MATCHED THEN UPDATE SET " +
                        "ID_JOB = @JobID, ID_DEVICE = @DeviceID, ACTION_NAME = @ActionName," +
                        "ACTION_TYPE_ID = @ActionType, IS_ENABLED = @IsEnabled, ACTION_ORDER = @ActionOrder, ACTION_DATA = @ActionData";
                    break;
                case ServerTypes.MySQL:
                    sqlCommand = "INSERT INTO ACTIONS (" +
                        "ID_ACTION,ID_JOB,ID_DEVICE,ACTION_NAME,ACTION_TYPE_ID,ACTION_ORDER,ACTION_DATA,IS_ENABLED" +
                        ") VALUES (" +
                        "@ActionID,@JobID,@DeviceID,@ActionName,@ActionType,@ActionOrder,@ActionData,@IsEnabled) ON DUPLICATE KEY UPDATE " +
                        "ID_ACTION=VALUES(ID_ACTION),ID_JOB=VALUES(ID_JOB),ID_DEVICE=VALUES(ID_DEVICE)," +
                        "ACTION_NAME=VALUES(ACTION_NAME),ACTION_TYPE_ID=VALUES(ACTION_TYPE_ID),IS_ENABLED=VALUES(IS_ENABLED)," +
                        "ACTION_DATA=VALUES(ACTION_DATA),ACTION_ORDER=VALUES(ACTION_ORDER)";
                    break;
                // Any other server type, MSSQL included, runs a plain insert into UPDATE_ACTIONS
                // instead of ACTIONS.
                default:
                    sqlCommand = "INSERT INTO UPDATE_ACTIONS (" +
                        "ID_ACTION,ID_JOB,ID_DEVICE,ACTION_NAME,ACTION_TYPE_ID,ACTION_ORDER,ACTION_DATA,IS_ENABLED" +
                        ") VALUES (" +
                        "@ActionID,@JobID,@DeviceID,@ActionName,@ActionType,@ActionOrder,@ActionData,@IsEnabled)";
                    break;
            }
            IDbCommand C = NewCommand(sqlCommand, CommandType.Text);
            // Negative ActionID, DeviceID and ActionType become DBNull, while JobID and
            // ActionOrder are always sent as given.
            C.Parameters.Add(NewParameter("ActionID", DbType.Int32, ParameterDirection.Input, ActionID >= 0 ? (object)ActionID : DBNull.Value));
            C.Parameters.Add(NewParameter("JobID", DbType.Int32, ParameterDirection.Input, JobID));
            C.Parameters.Add(NewParameter("DeviceID", DbType.Int32, ParameterDirection.Input, DeviceID >= 0 ? (object)DeviceID : DBNull.Value));
            C.Parameters.Add(NewParameter("ActionName", DbType.AnsiString, ParameterDirection.Input, ActionName));
            C.Parameters.Add(NewParameter("ActionType", DbType.Int32, ParameterDirection.Input, ActionType >= 0 ? (object)ActionType : DBNull.Value));
            C.Parameters.Add(NewParameter("ActionOrder", DbType.Int32, ParameterDirection.Input, ActionOrder));
            C.Parameters.Add(NewParameter("ActionData", DbType.Binary, ParameterDirection.Input, ActionData));
            C.Parameters.Add(NewParameter("IsEnabled", DbType.Byte, ParameterDirection.Input, IsEnabled ? 'T' : 'F'));

            try
            {
                C.ExecuteNonQuery();
                return true;
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region Jobs
        /// <summary>
        /// Lists all job ids. The list is assigned even on failure, so after a false result AList
        /// holds the ids read before the exception.
        /// </summary>
        internal bool _Jobs_Enum(out List<int> AList)
        {
            bool res = false;
            List<int> list = new List<int>();

            IDbCommand cmd = NewCommand("select ID_JOB from JOBS", CommandType.Text);
            IDataReader rdr = null;
            try
            {
                rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    list.Add(System.Convert.ToInt32(rdr.GetValue(0)));
                }
                res = true;
            }
            catch
            {
                res = false;
            }
            finally
            {
                if (rdr != null) rdr.Close();
            }
            AList = list;
            return res;
        }

        /// <summary>
        /// Loads one job's name, enabled flag, start mode, three times and options. It returns
        /// false with a default record when no row exists, and lets exceptions propagate after
        /// closing the reader.
        /// </summary>
        internal bool _Job_GetInfo(int AJobID, out TDB_JobInfo Info)
        {
            bool res = false;
            TDB_JobInfo _Info = new TDB_JobInfo();
            IDbCommand cmd = NewCommand("SELECT JOB_NAME, IS_ENABLED, START_MODE,START_TIME,OFFSET_TIME,MAX_EXEC_TIME, JOB_OPTION FROM JOBS WHERE ID_JOB = @P", CommandType.Text);
            cmd.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, AJobID));
            IDataReader rdr = null;
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.Read())
                {
                    _Info.Name = rdr.IsDBNull(0) ? "" : rdr.GetString(0);
                    string enaVal = rdr.IsDBNull(1) ? "" : rdr.GetString(1);
                    // Enabled is true only for a non-null "T" or "1".
                    _Info.Enabled = !rdr.IsDBNull(1) && ((enaVal == "T") || (enaVal == "1"));
                    // A null START_MODE becomes JobStartMode 0; null times become
                    // default(DateTime).
                    _Info.StartMode = (JobStartMode)(rdr.IsDBNull(2) ? 0 : System.Convert.ToInt32(rdr.GetValue(2)));
                    _Info.StartTime = !rdr.IsDBNull(3) ? rdr.GetDateTime(3) : new System.DateTime();
                    _Info.OffsetTime = !rdr.IsDBNull(4) ? rdr.GetDateTime(4) : new System.DateTime();
                    _Info.MaxExecTime = !rdr.IsDBNull(5) ? rdr.GetDateTime(5) : new System.DateTime();
                    // JOB_OPTION is read as a string on Oracle and as bytes decoded with the
                    // default encoding elsewhere, the reverse of the Binary parameter used when
                    // writing it.
                    if (rdr.IsDBNull(6))
                        _Info.JobOptions = "";
                    else
                        _Info.JobOptions = (SType != ServerTypes.Oracle) ?
                            Encoding.Default.GetString((byte[])rdr.GetValue(6)) :
                            rdr.GetString(6);

                    res = true;
                }
            }
            finally
            {
                if (rdr != null) rdr.Close();
            }
            Info = _Info;
            return res;
        }

        /// <summary>
        /// Overwrites every column of one job and returns false only if the update throws.
        /// </summary>
        internal bool _Job_SetInfo(int AJobID, string AName, bool AEnabled, JobStartMode AStartMode, DateTime AStartTime,
                                    DateTime AOffsetTime, DateTime AMaxExecTime, string AJobOptions)
        {
            bool res = true;
            IDbCommand cmd = NewCommand("UPDATE JOBS SET " +
                                            "JOB_NAME = @JOB_NAME,IS_ENABLED = @IS_ENABLED," +
                                            "START_MODE = @START_MODE,START_TIME = @START_TIME, " +
                                            "OFFSET_TIME = @OFFSET_TIME, MAX_EXEC_TIME = @MAX_EXEC_TIME, " +
                                            "JOB_OPTION = @JOB_OPTION WHERE ID_JOB = @ID_JOB", CommandType.Text);
            cmd.Parameters.Add(NewParameter("JOB_NAME", DbType.AnsiString, ParameterDirection.Input, AName));
            // Stores the flag as 'T' or 'F', matching what _Job_GetInfo accepts.
            cmd.Parameters.Add(NewParameter("IS_ENABLED", DbType.Byte, ParameterDirection.Input, AEnabled ? 'T' : 'F'));
            cmd.Parameters.Add(NewParameter("START_MODE", DbType.Int32, ParameterDirection.Input, (int)AStartMode));
            cmd.Parameters.Add(NewParameter("START_TIME", DbType.DateTime, ParameterDirection.Input, AStartTime));
            cmd.Parameters.Add(NewParameter("OFFSET_TIME", DbType.DateTime, ParameterDirection.Input, AOffsetTime));
            cmd.Parameters.Add(NewParameter("MAX_EXEC_TIME", DbType.DateTime, ParameterDirection.Input, AMaxExecTime));
            cmd.Parameters.Add(NewParameter("JOB_OPTION", DbType.Binary, ParameterDirection.Input, AJobOptions));
            cmd.Parameters.Add(NewParameter("ID_JOB", DbType.Int32, ParameterDirection.Input, AJobID));
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch
            {
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Inserts a job with default values and returns its generated id in AJobID; an unknown
        /// server type or any exception gives false and -1.
        /// </summary>
        internal bool _Job_Add(out int AJobID)
        {
            bool res = true;
            IDbCommand cmd;
            switch (SType)
            {
                case ServerTypes.Firebird:
                    // Firebird and Oracle return the new id through RETURNING into output
                    // parameter P0, which must stay the only parameter because it is read at index
                    // 0.
                    cmd = NewCommand("insert into JOBS (ID_JOB) values (null) returning ID_JOB", CommandType.Text);
                    cmd.Parameters.Add(NewParameter("P0", DbType.Int32, ParameterDirection.Output, -1));
                    break;
                case ServerTypes.MSSQL:
                    // MSSQL and MySQL batch the insert with "select @@identity", so ExecuteScalar
                    // yields the id generated by that insert.
                    cmd = NewCommand("insert into jobs default values; select @@identity", CommandType.Text);
                    break;
                case ServerTypes.MySQL:
                    // MySQL fills the three time columns with 0001.01.01 explicitly and uses
                    // column defaults for the rest.
                    cmd = NewCommand("insert into jobs values(default,default,default,default,'0001.01.01','0001.01.01','0001.01.01',default); select @@identity;", CommandType.Text);
                    break;
                case ServerTypes.Oracle:
                    cmd = NewCommand("insert into JOBS (ID_JOB) values (null) returning ID_JOB into :P0", CommandType.Text);
                    cmd.Parameters.Add(NewParameter("P0", DbType.Int32, ParameterDirection.Output, -1));
                    break;
                default:
                    AJobID = -1;
                    return false;
            }
            try
            {
                // Chooses how to fetch the id: output parameter after ExecuteNonQuery for Oracle
                // and Firebird, scalar result for the rest.
                if ((SType == ServerTypes.Oracle) || (_SType == ServerTypes.Firebird))
                {
                    cmd.ExecuteNonQuery();
                    AJobID = DBInfo.ObjectToInt(((IDbDataParameter)cmd.Parameters[0]).Value);
                }
                else
                    AJobID = DBInfo.ObjectToInt(cmd.ExecuteScalar());
            }
            catch
            {
                res = false;
                AJobID = -1;
            }
            return res;
        }

        /// <summary>
        /// Deletes a job by id and returns false only if the delete throws.
        /// </summary>
        internal bool _Job_Delete(int AJobID)
        {
            bool res = true;
            string cmdText = "delete from JOBS where ID_JOB = @P";
            IDbCommand cmd = NewCommand(cmdText, CommandType.Text);
            cmd.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, AJobID));
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch
            {
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Writes a job with a caller-chosen id, inserting it or, on Firebird, Oracle and MySQL,
        /// updating the existing row, and returns false if the statement throws.
        /// </summary>
        internal bool _AddJobWithID(int JobID, string JobName, bool IsEnabled, int StartMode, DateTime StartTime,
            DateTime OffsetTime, DateTime MaxExecTime, string JobOption)
        {
            string sqlCommand;
            switch (SType)
            {
                case ServerTypes.Firebird:
                    sqlCommand = "UPDATE OR INSERT INTO JOBS (ID_JOB,JOB_NAME,IS_ENABLED,START_MODE,START_TIME," +
                        "OFFSET_TIME,MAX_EXEC_TIME,JOB_OPTION) VALUES (@ID,@Name,@IsEnabled,@StartMode,@StartTime,@OffsetTime," +
                        "@MaxExecTime,@JobOption)";
                    break;
                case ServerTypes.Oracle:
                    // The Oracle MERGE matches on ID_JOB, inserting when the id is absent and
                    // updating the remaining columns when it exists.
                    sqlCommand = "MERGE INTO JOBS USING dual ON (ID_JOB = @ID) WHEN NOT MATCHED THEN INSERT (ID_JOB,JOB_NAME,IS_ENABLED,START_MODE,START_TIME," +
                        "OFFSET_TIME,MAX_EXEC_TIME,JOB_OPTION) values (@ID,@Name,@IsEnabled,@StartMode,@StartTime,@OffsetTime," +
                        "@MaxExecTime,@JobOption)WHEN MATCHED THEN UPDATE SET JOB_NAME = :Name, " +
                        "IS_ENABLED = :IsEnabled, START_MODE = :StartMode,START_TIME = :StartTime, OFFSET_TIME = :OffsetTime, " +
                        "MAX_EXEC_TIME = :MaxExecTime, JOB_OPTION = :JobOption";
                    break;
                case ServerTypes.MySQL:
                    sqlCommand = "INSERT INTO JOBS (ID_JOB,JOB_NAME,IS_ENABLED,START_MODE,START_TIME," +
                        "OFFSET_TIME,MAX_EXEC_TIME,JOB_OPTION) VALUES (@ID,@Name,@IsEnabled,@StartMode,@StartTime,@OffsetTime," +
                        "@MaxExecTime,@JobOption) ON DUPLICATE KEY UPDATE JOB_NAME = VALUES(JOB_NAME)," +
                        "IS_ENABLED = VALUES(IS_ENABLED),START_MODE = VALUES(START_MODE),START_TIME = VALUES(START_TIME),OFFSET_TIME = VALUES(OFFSET_TIME)," +
                        "MAX_EXEC_TIME = VALUES(MAX_EXEC_TIME), JOB_OPTION = VALUES(JOB_OPTION)";
                    break;
                // Any other server type, MSSQL included, runs a plain insert into update_jobs.
                default:
                    sqlCommand = "INSERT INTO update_jobs (ID_JOB,JOB_NAME,IS_ENABLED,START_MODE,START_TIME," +
                        "OFFSET_TIME,MAX_EXEC_TIME,JOB_OPTION) VALUES (@ID,@Name,@IsEnabled,@StartMode,@StartTime,@OffsetTime," +
                        "@MaxExecTime,@JobOption)";
                    break;
            }

            IDbCommand cmd = NewCommand(sqlCommand, CommandType.Text);
            // A negative JobID is sent as DBNull; all other values are bound as given, with the
            // flag as 'T' or 'F'.
            cmd.Parameters.Add(NewParameter("ID", DbType.Int32, ParameterDirection.Input, JobID >= 0 ? (object)JobID : DBNull.Value));
            cmd.Parameters.Add(NewParameter("Name", DbType.AnsiString, ParameterDirection.Input, JobName));
            cmd.Parameters.Add(NewParameter("IsEnabled", DbType.Byte, ParameterDirection.Input, IsEnabled ? 'T' : 'F'));
            cmd.Parameters.Add(NewParameter("StartMode", DbType.Int32, ParameterDirection.Input, StartMode));
            cmd.Parameters.Add(NewParameter("StartTime", DbType.DateTime, ParameterDirection.Input, StartTime));
            cmd.Parameters.Add(NewParameter("OffsetTime", DbType.DateTime, ParameterDirection.Input, OffsetTime));
            cmd.Parameters.Add(NewParameter("MaxExecTime", DbType.DateTime, ParameterDirection.Input, MaxExecTime));
            cmd.Parameters.Add(NewParameter("JobOption", DbType.Binary, ParameterDirection.Input, JobOption));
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
        #endregion 

        #region Measures
        /// <summary>
        /// Lists every measure sharing the measure type of the measure linked to a parameter,
        /// ordered by MEASURE_NUM. Exceptions propagate after the reader is closed.
        /// </summary>
        internal bool _Measures_Enum(int AParamID, out List<T2Int> AList)
        {
            bool res = false;
            List<T2Int> list = new List<T2Int>();

            // The nested query goes parameter, then ADAPTER_PARAMETERS.ID_MEASURE, then that
            // measure's MEASURE_TYPE, then all PARAM_MEASURES rows of that type.
            IDbCommand cmd = NewCommand("select ID_MEASURE, MEASURE_TYPE, MEASURE_NUM" +
                " from PARAM_MEASURES where MEASURE_TYPE = (select MEASURE_TYPE from PARAM_MEASURES" +
                " where ID_MEASURE = (SELECT ID_MEASURE FROM ADAPTER_PARAMETERS WHERE ID_PARAMETER = @P))" +
                "order by MEASURE_NUM", CommandType.Text);
            cmd.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, AParamID));
            IDataReader rdr = null;
            try
            {
                rdr = cmd.ExecuteReader();
                while (rdr.Read())
                {
                    T2Int v = new T2Int();
                    v.ID = System.Convert.ToInt32(rdr.GetValue(0));
                    // Packs type and number into one int with the type in the upper 16 bits: type
                    // 3 and number 5 give 3 × 65536 + 5 = 196613.
                    v.Identifier = (System.Convert.ToInt32(rdr.GetValue(1)) << 16) + System.Convert.ToInt32(rdr.GetValue(2));
                    list.Add(v);
                }
                res = true;
            }
            finally
            {
                if (rdr != null) rdr.Close();
            }
            AList = list;
            return res;
        }

        /// <summary>
        /// Delegates to _Measure_Add2, passing AParamID with fixed values for the other arguments,
        /// and returns the new id through AMeasureID.
        /// </summary>
        internal bool _Measure_Add(int AParamID, int ADefID, out int AMeasureID)
        {
            return _Measure_Add2(AParamID, 0, -1, "", 1.0d, true, false, out AMeasureID);
        }

        /// <summary>
        /// Deletes a measure by ID_MEASURE alone and returns false only if the delete throws.
        /// </summary>
        internal bool _Measure_Delete(int AParamID, int AMeasureID)
        {
            bool res = true;
            string cmdText = "delete from PARAM_MEASURES where ID_MEASURE = @P";
            IDbCommand cmd = NewCommand(cmdText, CommandType.Text);
            cmd.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, AMeasureID));
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch
            {
                res = false;
            }
            return res;
        }

        /// <summary>
        /// Reads one measure's type, number, name, coefficient and multiplier flag. It returns
        /// false with a default record when the id is not found; a null in any column throws,
        /// because none is null-checked.
        /// </summary>
        internal bool _Measure_GetInfo(int AParamID, int AMeasureID, out TDB_MeasureRec2 Info)
        {
            bool res = false;
            TDB_MeasureRec2 _Info;
            _Info = new TDB_MeasureRec2();

            IDbCommand cmd = NewCommand("select MEASURE_TYPE, MEASURE_NUM, MEASURE_NAME,KOEFF,IS_MULTIPLIER" +
                " from PARAM_MEASURES where ID_MEASURE = @P", CommandType.Text);
            cmd.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, AMeasureID));
            IDataReader rdr = null;
            try
            {
                rdr = cmd.ExecuteReader();
                if (rdr.Read())
                {
                    _Info.MeasureType = System.Convert.ToInt32(rdr.GetValue(0));
                    _Info.MeasureNum = System.Convert.ToInt32(rdr.GetValue(1));
                    _Info.Name = rdr.GetString(2);
                    _Info.Koeff = rdr.GetDouble(3);
                    string multiplierVal = rdr.GetString(4);
                    // The multiplier flag is true only for the text "T" or "1".
                    _Info.IsMultiplier = (multiplierVal == "T") || (multiplierVal == "1");
                    res = true;
                }
            }
            finally
            {
                if (rdr != null) rdr.Close();
            }
            Info = _Info;
            return res;
        }
        #endregion 
        #endregion
    }
}
