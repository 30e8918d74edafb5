/*
 * Wraps one IDbConnection and runs device and group queries against MS SQL, MySQL, Oracle or
 * Firebird, choosing the dialect from SType. Every query goes through NewCommand and NewParameter,
 * which pick the provider's command and parameter classes and adjust the SQL text or parameter
 * types for each server, so most callers write one SQL string with @-parameters. SType and Storage
 * are read on each call, and NewCommand binds every command to Storage. The device methods read,
 * list, insert, copy, update and upsert DEVICES rows; the group methods read and write GROUPS
 * rows, serialize a group's children into a binary stream and collect the devices below a group.
 * Some methods return false or -1 on a database error, while others let the exception reach the
 * caller.
 */
using FirebirdSql.Data.FirebirdClient;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.OracleClient;
using System.Data.SqlClient;
using System.IO;
using System.Text;
using System.Windows.Forms;

namespace MSSQLDrvDotNet
{
    public partial class StorageNet : IStorageNet
    {
        
        /// <summary>
        /// Server type identifiers kept as GUID strings; IsExtGuid and DBTypeFromGUID parse strings
        /// like these and look them up in ExtDBClsId.
        /// </summary>
        public const string dbMySQL = "CEE4DE54-7427-4354-BE5C-224B5CEC1AFD";
        public const string dbMSSQL = "332883DE-EFB1-4E04-BBD9-CAE0C3C3484E";
        public const string dbOracle = "3AA7C1CA-370D-4CE6-8E17-3737A2924494";
        public const string dbFirebird = "88CD3EC2-0042-425D-BFD7-0070D9874BD7";

        /// <summary>
        /// Session number held for the current storage session; none of the methods shown here read
        /// it.
        /// </summary>
        protected int FCurSessionID;
        internal bool FWorkable;
        internal Devices FDevices;
        Jobs FJobs;
        Log FLog;

        Users FUsers;

        User FActiveUser;
        /// <summary>
        /// Selects the SQL dialect and provider classes in NewCommand, NewParameter and every
        /// per-server switch below. A value outside the four handled types makes those switches
        /// return null, false or an empty result.
        /// </summary>
        ServerTypes _SType;
        
        TThread FAddThread;

        private PowerDistributeInfo _PDI;

        /// <summary>
        /// The open connection that every command from NewCommand is attached to.
        /// </summary>
        IDbConnection _storage;

        protected string _login;
        protected string _pass;
        protected string _settings;
        protected string _connectString;

        /// <summary>
        /// Makes CheckMySQL do its work at most once per instance.
        /// </summary>
        private bool mysqlExceptionMade = false;


        public StorageNet()
        {
            _PDI = new PowerDistributeInfo();
        }

        /// <summary>
        /// True when the GUID appears anywhere in ExtDBClsId. The match is by Guid value, so the
        /// letter case of the source string does not matter.
        /// </summary>
        public static bool IsExtGuid(Guid aGUID)
        {
            return Array.IndexOf(ExtDBClsId, aGUID) > -1;
        }

        /// <summary>
        /// Throws FormatException if the string is not a valid GUID.
        /// </summary>
        public static bool IsExtGuid(string aGUIDstr)
        {
            return IsExtGuid(new Guid(aGUIDstr));
        }

        /// <summary>
        /// ExtDBClsId and ServerTypesArray are read as parallel arrays: the GUID at index i maps to
        /// the server type at index i. A GUID that is not found, or whose index falls past the end
        /// of ServerTypesArray, gives MSSQL. For example, a match at index 2 returns
        /// ServerTypesArray[2] if that array has at least three entries. A malformed string throws
        /// before the lookup.
        /// </summary>
        public static ServerTypes DBTypeFromGUID(string aGUIDstr)
        {
            int ind = Array.IndexOf(ExtDBClsId, new Guid(aGUIDstr));
            if (ind > -1 && ind < ServerTypesArray.Length)
                return ServerTypesArray[ind];
            return ServerTypes.MSSQL;
        }

        public ServerTypes SType { get => _SType; protected internal set => _SType = value; }


        internal TThread AddThread
        {
            get => FAddThread;
            set => FAddThread = value;
        }


        public IDbConnection Storage { get => _storage; protected set => _storage = value; }

        /// <summary>
        /// The _Create* methods are virtual factories, so a derived storage class can return its
        /// own collection types. Each one passes this storage to the new object, except
        /// ReportValues, which is built only from the query result.
        /// </summary>
        protected virtual Devices _CreateDevices()
        {
            return new Devices(this);
        }

        protected virtual Jobs _CreateJobs()
        {
            return new Jobs(this);
        }

        protected virtual Log _CreateLog(int DeviceID)
        {
            return new Log(this, DeviceID);
        }

        protected virtual Users _CreateUsers()
        {
            return new Users(this);
        }

        protected virtual Measures _CreateMeasures(int AParamID)
        {
            // The third Measures constructor argument is always null from this base factory.
            return new Measures(this, AParamID, null);
        }

        protected virtual ReportValues _CreateReportValues(TReportQueryResult AList)
        {
            return new ReportValues(AList);
        }

        protected virtual LogSessions _CreateLogSessions(DateTime ATimeFrom)
        {
            return new LogSessions(this, ATimeFrom);
        }

        /// <summary>
        /// Compares the runtime class name, not the declared type, so it is true only when this
        /// instance is that particular derived class. CheckMySQL uses it to skip its probe query.
        /// </summary>
        protected bool IsExtApp()
        {
            return TypeDescriptor.GetClassName(this) == "PowerExt.StorageNetExt";
        }

        internal static IDbCommand NewFBCommand(string text)
        {
            return new FbCommand(text);
        }

        internal static IDbCommand NewMyCommand(string text)
        {
            return new MySqlCommand(text);
        }

        /// <summary>
        /// Builds a provider command for the given server type. MySQL text is lowercased as a
        /// whole, which also affects string literals and parameter names inside it. Oracle text has
        /// every '@' turned into ':' so the @-style placeholders become Oracle bind variables; an
        /// '@' inside a literal changes too. Every command gets a 60-second timeout. An unhandled
        /// server type returns null, which callers must check before use.
        /// </summary>
        public static IDbCommand NewCommandStat(ServerTypes sType, IDbConnection conn, string text, CommandType type = CommandType.Text)
        {
            IDbCommand cmd;

            switch (sType)
            {
                case ServerTypes.MSSQL:
                    cmd = new SqlCommand(text);
                    break;
                case ServerTypes.MySQL:
                    cmd = NewMyCommand(text?.ToLower());
                    break;
                case ServerTypes.Oracle:
                    cmd = new OracleCommand(text?.Replace('@', ':'));
                    break;
                case ServerTypes.Firebird:
                    cmd = NewFBCommand(text);
                    break;
                default:
                    return null;
            }
            cmd.Connection = conn;
            cmd.CommandType = type;
            cmd.CommandTimeout = 60;
            return cmd;
        }

        /// <summary>
        /// Instance shortcut that uses this storage's SType and connection.
        /// </summary>
        public IDbCommand NewCommand(string text, CommandType type = CommandType.Text)
        {
            return NewCommandStat(SType, Storage, text, type);
        }

        /// <summary>
        /// Firebird parameter mapping. DbType.Byte is used as a marker type and becomes
        /// FbDbType.SmallInt here. A string passed as Input Binary is sent as bytes from
        /// Encoding.Default, so text written this way depends on the machine's ANSI code page.
        /// </summary>
        internal IDbDataParameter NewFBParameter(string name, DbType type, ParameterDirection direct, object value)
        {
            IDbDataParameter par = new FbParameter
            {
                ParameterName = name,
                Direction = direct,
                Value = value
            };

            if (type == DbType.Byte)
                ((FbParameter)par).FbDbType = FbDbType.SmallInt;
            else
                par.DbType = type;

            if (type == DbType.Binary && direct == ParameterDirection.Input && value is string)
                par.Value = System.Text.Encoding.Default.GetBytes((string)value);

            return par;
        }

        /// <summary>
        /// MySQL parameter mapping. For Input Binary, a non-empty string becomes Encoding.Default
        /// bytes, but an empty string stays a string. DbType.Byte becomes VarChar.
        /// </summary>
        internal IDbDataParameter NewMyParameter(string name, DbType type, ParameterDirection direct, object value)
        {
            IDbDataParameter par = new MySqlParameter
            { 
            ParameterName = name,
            Direction = direct,
            Value = value };

            if (type == DbType.Binary)
            {
                par.DbType = type;

                if (direct == ParameterDirection.Input)
                {
                    if (value != null && value is String && (string)value != "")
                        par.Value = Encoding.Default.GetBytes((string)value);
                }


            }
            else if (type == DbType.Byte)
                ((MySqlParameter)par).MySqlDbType = MySqlDbType.VarChar;
            else
                par.DbType = type;

            return par;
        }

        /// <summary>
        /// Builds a parameter for the current server type. Input nulls become DBNull.Value first,
        /// so every provider receives an explicit SQL NULL. DbType.Binary and DbType.Byte act as
        /// markers and are mapped to provider-specific types instead of being set directly. An
        /// unknown server type returns null, and adding that to a command fails later.
        /// </summary>
        internal IDbDataParameter NewParameter(string name, DbType type, ParameterDirection direct, object value)
        {
            if (direct == ParameterDirection.Input && value == null)
                value = DBNull.Value;

            IDbDataParameter par;

            switch (SType)
            {
                case ServerTypes.MSSQL:
                    par = new SqlParameter
                    {
                        ParameterName = name,
                        Direction = direct,
                        Value = value
                    };
                    // On MS SQL, Binary maps to Image, and a string value is converted to
                    // Encoding.Default bytes. Byte maps to Char.
                    if (type == DbType.Binary)
                    {
                        ((SqlParameter)par).SqlDbType = SqlDbType.Image;
                        if (direct == ParameterDirection.Input && value is string)
                            par.Value = Encoding.Default.GetBytes((string)value);
                    }
                    else
                    if (type == DbType.Byte)
                        ((SqlParameter)par).SqlDbType = SqlDbType.Char;
                    else
                        par.DbType = type;
                    break;
                case ServerTypes.MySQL:
                    par = NewMyParameter(name, type, direct, value);
                    break;
                case ServerTypes.Oracle:
                    par = new OracleParameter
                    {
                        ParameterName = name,
                        Direction = direct,
                        Value = value
                    };
                    // On Oracle, Binary maps to Clob, so byte arrays are decoded back to text with
                    // Encoding.Default and an empty string is sent as NULL. _Device_GetInfo reads
                    // DEVICE_DATA on Oracle as a string for the same reason. Byte maps to Char.
                    if (type == DbType.Binary)
                    {
                        ((OracleParameter)par).OracleType = OracleType.Clob;
                        if (direct == ParameterDirection.Input)
                        {
                            if (value is byte[])
                                par.Value = Encoding.Default.GetString((byte[])value);
                            else if (value is string
                                    && (string)value == "")
                                par.Value = DBNull.Value;
                        }
                    }
                    else
                    if (type == DbType.Byte)
                        ((OracleParameter)par).OracleType = OracleType.Char;
                    else
                        par.DbType = type;
                    break;
                case ServerTypes.Firebird:
                    par = NewFBParameter(name, type, direct, value);
                    break;
                default:
                    par = null;
                    break;
            }
            return par;
        }

        /// <summary>
        /// Runs only for MySQL and only once per instance. A plain StorageNet sends a query and
        /// ignores any exception it raises; an instance that is the derived class checked by
        /// IsExtApp just sets the flag.
        /// </summary>
        protected void CheckMySQL()
        {
            if (_SType != ServerTypes.MySQL) return;
            if (mysqlExceptionMade) return;
            if (IsExtApp())
                mysqlExceptionMade = true;
            else
            {
                // The empty catch discards any error from this query, so nothing from this call
                // reaches the caller.
                IDbCommand cmd = null; try { cmd = NewCommand("select notNOW();"); cmd.ExecuteReader(); } catch { }
                finally { cmd.Dispose(); }
                mysqlExceptionMade = true;
            }
       }
        
        /// <summary>
        /// Loads one DEVICES row into AInfo and returns true if the row exists. The ID is an int,
        /// so it is concatenated into the SQL text. Returns false when NewCommand gives null or no
        /// row matches. There is no catch, so database errors propagate. NULL text columns become
        /// "".
        /// </summary>
        internal bool _Device_GetInfo(int ADeviceID, out TDB_DeviceFullRec AInfo)
        {
            string req = "select DEVICE_TYPE,DEVICE_NAME,DEVICE_TYPE_NAME,DEVICE_CLSID,DEVICE_DESCRIPTION,DEVICE_DATA from DEVICES where DEVICE_ID = " +
                ADeviceID.ToString();
           
            bool retRes = false;
            AInfo = new TDB_DeviceFullRec();
            using (IDbCommand cmd = NewCommand(req))
            {
                if (cmd == null)
                return false;
            IDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    AInfo.ID = ADeviceID;
                    AInfo.Name = reader.IsDBNull(1) ? "" : reader.GetString(1);
                    AInfo.DevType = DBInfo.ObjectToInt(reader.GetValue(0));
                    AInfo.DevTypeName = reader.IsDBNull(2) ? "" : reader.GetString(2);
                    AInfo.DevCLSID = reader.IsDBNull(3) ? "" : reader.GetString(3);
                    AInfo.DevDesc = reader.IsDBNull(4) ? "" : reader.GetString(4);
                    if (!reader.IsDBNull(5))
                    {
                        // DEVICE_DATA is written through a Binary parameter: a BLOB on the other
                        // servers, read back as bytes and decoded with Encoding.Default, but a
                        // Clob on Oracle, read directly as a string.
                        if (SType != ServerTypes.Oracle)
                            AInfo.DevData = Encoding.Default.GetString(reader.GetValue(5) as byte[]);
                        else
                            AInfo.DevData = reader.GetString(5);
                    }
                    else
                        AInfo.DevData = "";
                    retRes = true;
                }                
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                cmd.Dispose();
            }
            }
            return retRes;
        }

         /// <summary>
         /// Returns every DEVICE_ID in ascending order. The list is empty when NewCommand gives
         /// null or the table has no rows. Reader errors propagate to the caller.
         /// </summary>
         internal List<int> _Devices_Enum()
        {
            List<int> IDs = new List<int>();
            using (IDbCommand cmd = NewCommand("Select Device_ID from DEVICES order by DEVICE_ID"))
            {
                if (cmd == null)
                return IDs;

                cmd.Connection = Storage;
                IDataReader reader = null;
                try
                {
                    reader = cmd.ExecuteReader();
                    while (reader.Read())
                        IDs.Add(Convert.ToInt32(reader.GetValue(0)));
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                    cmd.Dispose();
                }
            }
            return IDs;
        }

        /// <summary>
        /// Calls the Device_Copy stored procedure. Each server's procedure uses different parameter
        /// names, chosen below. The output parameter is added second, so the new ID is read from
        /// Parameters[1]. On any exception, or an unknown server type, the method returns false and
        /// aNewDeviceID stays -1.
        /// </summary>
        internal bool _Device_Copy(int ADeviceID, out int aNewDeviceID)
        {
            aNewDeviceID = -1;
            using (IDbCommand cmd = NewCommand("Device_Copy", CommandType.StoredProcedure))
            {
                String pDeviceId, pNewDeviceId;
                switch (SType)
                {
                    case ServerTypes.Firebird:
                        pDeviceId = "DEVICE_ID";
                        pNewDeviceId = "NEW_DEVICE_ID";
                        break;
                    case ServerTypes.MSSQL:
                        pDeviceId = "DEV_ID";
                        pNewDeviceId = "NEW_DE";
                        break;
                    case ServerTypes.MySQL:
                        pDeviceId = "DEV_ID";
                        pNewDeviceId = "NEW_DEV";
                        break;
                    case ServerTypes.Oracle:
                        pDeviceId = "v_DEV_ID";
                        pNewDeviceId = "v_NEW_DE";
                        break;
                    default:
                        return false;
                }
                cmd.Parameters.Add(NewParameter(pDeviceId, DbType.Int32, ParameterDirection.Input, ADeviceID));
                cmd.Parameters.Add(NewParameter(pNewDeviceId, DbType.Int32, ParameterDirection.Output, -1));
                try
                {
                    cmd.ExecuteNonQuery();
                    aNewDeviceID = DBInfo.ObjectToInt(((IDbDataParameter)cmd.Parameters[1]).Value);
                    return true;
                }
                catch
                {
                    return false;
                }
                finally
                {
                    cmd.Dispose();
                }
            }
        }

        /// <summary>
        /// Inserts a device and returns its new ID through ADeviceID, which stays -1 on failure. On
        /// Firebird a null name is sent as "" instead of NULL.
        /// </summary>
        internal bool _Device_Add(String AName, int AType, string ATypeName, string ACLSID, out int ADeviceID)
        {
            ADeviceID = -1;
            String cmdStr = "insert into DEVICES(DEVICE_NAME,DEVICE_TYPE,DEVICE_TYPE_NAME,DEVICE_CLSID) " +
                                "values (@name, @devType, @TypeName, @CLSID)";
            if (SType == ServerTypes.Firebird)
                if (AName == null)
                    AName = "";
            using (IDbCommand cmd = NewCommand(cmdStr))
            {
                cmd.Parameters.Add(NewParameter("name", DbType.AnsiString, ParameterDirection.Input, AName));
                cmd.Parameters.Add(NewParameter("devType", DbType.Int32, ParameterDirection.Input, AType));
                cmd.Parameters.Add(NewParameter("TypeName", DbType.AnsiString, ParameterDirection.Input, ATypeName));
                cmd.Parameters.Add(NewParameter("CLSID", DbType.AnsiString, ParameterDirection.Input, ACLSID));
                try
                {
                    switch (SType)
                    {
                        case ServerTypes.MSSQL:
                        case ServerTypes.MySQL:
                            // MS SQL and MySQL run the insert and a follow-up @@IDENTITY select as
                            // one batch, and ExecuteScalar returns the generated key.
                            cmd.CommandText += "; select @@IDENTITY;";
                            ADeviceID = DBInfo.ObjectToInt(cmd.ExecuteScalar());
                            break;
                        case ServerTypes.Oracle:
                        case ServerTypes.Firebird:
                            // Oracle and Firebird use a RETURNING clause. Oracle needs "into :ret"
                            // to bind the value; Firebird returns the column into the output
                            // parameter without it. The output parameter is the fifth one added,
                            // hence Parameters[4].
                            cmd.CommandText += " returning DEVICE_ID " + (SType == ServerTypes.Oracle ? "into :ret" : "");
                            cmd.Parameters.Add(NewParameter("ret", DbType.Int32, ParameterDirection.Output, 0));
                            cmd.ExecuteNonQuery();
                            ADeviceID = DBInfo.ObjectToInt(((IDbDataParameter)cmd.Parameters[4]).Value);
                            break;
                        default:
                            return false;
                    }
                    cmd.Dispose();
                        return true;
                    }
                    catch
                    {
                    cmd.Dispose();
                    return false;
                    }
             }
        }

        /// <summary>
        /// Returns true whenever the delete executes, even if no row had that ID. It returns false
        /// only when the command throws.
        /// </summary>
        internal bool _Device_Delete(int ADevice_ID)
        {
            IDbCommand cmd = NewCommand("delete from DEVICES where DEVICE_ID = " + ADevice_ID.ToString());
            try
            {
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                return true;
            }
            catch
            {
                cmd.Dispose();
                return false;
            }
        }

        /// <summary>
        /// Updates the name, description and data of one device. AData goes through the Binary
        /// mapping in NewParameter, which turns a string into bytes or, on Oracle, into a Clob.
        /// Returns true even if no row matched.
        /// </summary>
        internal bool _Device_SetInfo(int ADeviceID, string AName, string ADescription, string AData)
        {
            if (SType == ServerTypes.Firebird)
                if (AName == null)
                    AName = "";
            using (IDbCommand cmd = NewCommand("UPDATE DEVICES SET DEVICE_NAME = @Name " +
                ",DEVICE_DESCRIPTION = @Description ,DEVICE_DATA = @Data WHERE DEVICE_ID = @DeviceID"))
            {
                cmd.Parameters.Add(NewParameter("Name", DbType.AnsiString, ParameterDirection.Input, AName));
                cmd.Parameters.Add(NewParameter("Description", DbType.AnsiString, ParameterDirection.Input, ADescription));
                cmd.Parameters.Add(NewParameter("Data", DbType.Binary, ParameterDirection.Input, AData));
                cmd.Parameters.Add(NewParameter("DeviceID", DbType.Int32, ParameterDirection.Input, ADeviceID));
                try
                {
                    cmd.ExecuteNonQuery();
                        cmd.Dispose();
                        return true;
                    }
                    catch
                    {
                    cmd.Dispose();
                    return false;
                    }
                    
            }
        }

        /// <summary>
        /// Writes a device with a caller-chosen ID, inserting it or overwriting the existing row,
        /// using each server's own upsert syntax. Negative ID or type values are sent as NULL.
        /// </summary>
        internal bool _Device_Add_With_ID(int ADeviceID, String AName, int ATypeID, string ATypeName, 
                    string ACLSID, string ADescription, string AData)
        {
            IDbCommand cmd;
            string q;
            switch (SType)
            {
                case ServerTypes.Firebird:
                    // Firebird's UPDATE OR INSERT matches on the table's primary key.
                    q = "UPDATE OR INSERT INTO DEVICES (DEVICE_ID,DEVICE_NAME,DEVICE_TYPE,DEVICE_TYPE_NAME,DEVICE_CLSID,DEVICE_DESCRIPTION,DEVICE_DATA) " +
                            "VALUES (@ID,@Name,@Type,@TypeName,@CLSID,@Description,@Data)";
                    break;
                case ServerTypes.MySQL:
                    // MySQL's ON DUPLICATE KEY UPDATE copies every inserted column over the
                    // existing row when the key already exists.
                    q = "INSERT INTO DEVICES (DEVICE_ID,DEVICE_NAME,DEVICE_TYPE,DEVICE_TYPE_NAME,DEVICE_CLSID,DEVICE_DESCRIPTION,DEVICE_DATA) " +
                            "VALUES (@ID,@Name,@Type,@TypeName,@CLSID,@Description,@Data) " +
                            "ON DUPLICATE KEY UPDATE DEVICE_NAME = VALUES(DEVICE_NAME),DEVICE_TYPE = VALUES(DEVICE_TYPE),DEVICE_TYPE_NAME = VALUES(DEVICE_TYPE_NAME)," +
                            "DEVICE_CLSID = VALUES(DEVICE_CLSID),DEVICE_DESCRIPTION = VALUES(DEVICE_DESCRIPTION),DEVICE_DATA = VALUES(DEVICE_DATA)";
                    break;
                case ServerTypes.MSSQL:
                    // On MS SQL the row goes into UPDATE_DEVICES instead of DEVICES, with no
                    // upsert clause in this statement.
                    q = "INSERT INTO UPDATE_DEVICES (DEVICE_ID,DEVICE_NAME,DEVICE_TYPE,DEVICE_TYPE_NAME,DEVICE_CLSID,DEVICE_DESCRIPTION,DEVICE_DATA) " +
                            "VALUES (@ID,@Name,@Type,@TypeName,@CLSID,@Description,@Data)";
                        break;
                case ServerTypes.Oracle:
                    // Oracle MERGE uses dual as a one-row source. :ID decides whether the row is
                    // inserted or updated, and the named binds are reused in both branches.
                    q = "MERGE INTO DEVICES USING dual ON (DEVICE_ID = :ID) WHEN NOT MATCHED THEN INSERT (DEVICE_ID,DEVICE_NAME,DEVICE_TYPE,DEVICE_TYPE_NAME,DEVICE_CLSID,DEVICE_DESCRIPTION,DEVICE_DATA) " +
                             "values (:ID,:Name,:Type,:TypeName,:CLSID,:Description,:Data)" + 
                             "WHEN MATCHED THEN UPDATE SET DEVICE_NAME = :Name, DEVICE_TYPE = :Type, DEVICE_TYPE_NAME = :TypeName,DEVICE_CLSID = :CLSID, " +
                             "DEVICE_DESCRIPTION = :Description, DEVICE_DATA = :Data";
                    break;
                default:
                    return false;
            }
            cmd = NewCommand(q);
            // Name, TypeName and CLSID are sent as DbType.String here, while _Device_Add and
            // _Device_SetInfo send them as AnsiString.
            cmd.Parameters.Add(NewParameter("ID", DbType.Int32, ParameterDirection.Input, ADeviceID >= 0 ? (object)ADeviceID : DBNull.Value));
            cmd.Parameters.Add(NewParameter("Name", DbType.String, ParameterDirection.Input, AName));
            cmd.Parameters.Add(NewParameter("Type", DbType.Int32, ParameterDirection.Input, ATypeID >= 0 ? (object)ATypeID : DBNull.Value));
            cmd.Parameters.Add(NewParameter("TypeName", DbType.String, ParameterDirection.Input, ATypeName));
            cmd.Parameters.Add(NewParameter("CLSID", DbType.String, ParameterDirection.Input, ACLSID));
            cmd.Parameters.Add(NewParameter("Description", DbType.AnsiString, ParameterDirection.Input, ADescription));
            cmd.Parameters.Add(NewParameter("Data", DbType.Binary, ParameterDirection.Input, AData));

            try
            {
                cmd.ExecuteNonQuery();
                cmd.Dispose();
                return true;
            }
            catch
            {
                cmd.Dispose();
                return false;
            }
        }
        /// <summary>
        /// Fills groupInfo for the ID already stored in groupInfo.GroupID and returns true if the
        /// group exists. A missing row returns false and leaves the other fields unchanged. There
        /// is no catch, so database errors propagate.
        /// </summary>
        internal bool _GetGroupInfo(ref TGrInfo groupInfo)
        {
            bool retRes = false;
            string cmdStr;
            // On MySQL the GROUPS table name is backtick-quoted because GROUPS is a reserved word
            // there. The same quoting appears in every GROUPS query below.
            if (_SType == ServerTypes.MySQL)
                cmdStr = "SELECT ID_OWNER, GROUP_NAME, GROUP_TYPE, GROUP_ORDER, DEVICE_ID, GROUP_OPTIONS, GROUP_DESCRIPTION FROM `GROUPS` WHERE ID_GROUP = "; 
            else
                cmdStr = "SELECT ID_OWNER, GROUP_NAME, GROUP_TYPE, GROUP_ORDER, DEVICE_ID, GROUP_OPTIONS, GROUP_DESCRIPTION FROM GROUPS WHERE ID_GROUP = ";
            IDbCommand cmd = NewCommand(cmdStr + groupInfo.GroupID.ToString());
            IDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();
                if (reader.Read())
                {
                    groupInfo.OwnerID = DBInfo.ObjectToInt(reader[0]);
                    groupInfo.Name = reader.IsDBNull(1) ? "" : reader.GetString(1);
                    groupInfo.GroupType = DBInfo.ObjectToInt(reader[2]);
                    groupInfo.Order = DBInfo.ObjectToInt(reader[3]);
                    groupInfo.DeviceID = DBInfo.ObjectToInt(reader[4]);
                    groupInfo.Options = reader.IsDBNull(5) ? "" : reader.GetString(5);
                    groupInfo.Description = reader.IsDBNull(6) ? "" : reader.GetString(6);
                    retRes = true;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
                cmd.Dispose();
            }
            return retRes;
        }

        /// <summary>
        /// Inserts the group when GroupID is negative and stores the generated ID back in
        /// groupInfo; otherwise it updates the row with that ID. OwnerID or DeviceID of -1 or lower
        /// is stored as NULL, which marks a top-level group or a group without a device. Returns
        /// false on a database error or an unknown server type.
        /// </summary>
        internal bool _SetGroupInfo(ref TGrInfo groupInfo)
        {
            bool retRes = true;
            IDbCommand cmd = NewCommand(null);
            // On Oracle and Firebird, Options and Description are passed as DbType.Byte, so
            // NewParameter applies its Byte mapping: Char on Oracle and the NewFBParameter mapping
            // on Firebird.
            DbType emptyStrType = (_SType == ServerTypes.Firebird || _SType == ServerTypes.Oracle) ? DbType.Byte : DbType.String;
            cmd.Parameters.Add(NewParameter("P0", DbType.Int32, ParameterDirection.Input, (groupInfo.OwnerID > -1) ? (object)groupInfo.OwnerID : DBNull.Value));
            cmd.Parameters.Add(NewParameter("P1", DbType.String, ParameterDirection.Input, groupInfo.Name == null ? "" : groupInfo.Name));
            cmd.Parameters.Add(NewParameter("P2", DbType.Int32, ParameterDirection.Input, groupInfo.GroupType));
            cmd.Parameters.Add(NewParameter("P3", DbType.Int32, ParameterDirection.Input, groupInfo.Order));
            cmd.Parameters.Add(NewParameter("P4", DbType.Int32, ParameterDirection.Input, (groupInfo.DeviceID > -1) ? (object)groupInfo.DeviceID : DBNull.Value));
            cmd.Parameters.Add(NewParameter("P5", emptyStrType, ParameterDirection.Input, groupInfo.Options));
            cmd.Parameters.Add(NewParameter("P6", emptyStrType, ParameterDirection.Input, groupInfo.Description));
            // P7 is the eighth parameter, so Parameters[7]. It carries the ID into the UPDATE's
            // WHERE clause and receives the generated key from Oracle's RETURNING INTO.
            cmd.Parameters.Add(NewParameter("P7", DbType.Int32, ParameterDirection.InputOutput, groupInfo.GroupID));
            if (groupInfo.GroupID < 0)
            {
                string cmdStr = "insert into groups (ID_OWNER, GROUP_NAME, GROUP_TYPE, GROUP_ORDER, DEVICE_ID, GROUP_OPTIONS, GROUP_DESCRIPTION) values (@P0, @P1, @P2, @P3, @P4, @P5, @P6)";
                switch (_SType)
                {
                    case ServerTypes.Firebird:
                        cmd.CommandText = cmdStr + " returning ID_GROUP";
                        break;
                    case ServerTypes.MSSQL:
                        cmd.CommandText = cmdStr + "; select @@IDENTITY";
                        break;
                    case ServerTypes.MySQL:
                        // The Replace depends on the exact text " groups " in cmdStr, with a space
                        // on each side.
                        cmd.CommandText = cmdStr.Replace(" groups ", " `groups` ") + "; select @@IDENTITY";
                        break;
                    case ServerTypes.Oracle:
                        // The Oracle text is converted to ':' placeholders here, although
                        // NewCommandStat already converts '@' for Oracle commands it creates. This
                        // command was created with null text, so no conversion happened then.
                        cmd.CommandText = cmdStr.Replace('@', ':') + " returning ID_GROUP into :P7";
                        break;
                    default:
                        return false;
                }
                try
                {
                    // Oracle and Firebird deliver the new ID through the RETURNING output; MS SQL
                    // and MySQL deliver it as the scalar result of the @@IDENTITY select.
                    if (_SType == ServerTypes.Oracle || _SType == ServerTypes.Firebird)
                    {
                        cmd.ExecuteNonQuery();
                        groupInfo.GroupID = DBInfo.ObjectToInt(((IDbDataParameter)cmd.Parameters[7]).Value);
                    }
                    else
                        groupInfo.GroupID = DBInfo.ObjectToInt(cmd.ExecuteScalar());
                }
                catch
                {
                    retRes = false;
                }
            }
            else
            {
                string cmdStrMsSql = "UPDATE groups SET ID_OWNER = @P0, GROUP_NAME = @P1, GROUP_TYPE = @P2, GROUP_ORDER = @P3, DEVICE_ID = @P4, GROUP_OPTIONS = @P5, GROUP_DESCRIPTION = @P6 WHERE ID_GROUP = @P7";
                string cmdStrMySql = "UPDATE `groups` SET ID_OWNER = @P0, GROUP_NAME = @P1, GROUP_TYPE = @P2, GROUP_ORDER = @P3, DEVICE_ID = @P4, GROUP_OPTIONS = @P5, GROUP_DESCRIPTION = @P6 WHERE ID_GROUP = @P7";
                string cmdStrOracl = "UPDATE groups SET ID_OWNER = :P0, GROUP_NAME = :P1, GROUP_TYPE = :P2, GROUP_ORDER = :P3, DEVICE_ID = :P4, GROUP_OPTIONS = :P5, GROUP_DESCRIPTION = :P6 WHERE ID_GROUP = :P7";
                switch (SType)
                {
                    case ServerTypes.MSSQL:
                    // Firebird accepts the same @-named statement as MS SQL, so both share one
                    // text.
                    case ServerTypes.Firebird:
                        cmd.CommandText = cmdStrMsSql;
                        break;
                    case ServerTypes.MySQL:
                        cmd.CommandText = cmdStrMySql;
                        break;
                    case ServerTypes.Oracle:
                        cmd.CommandText = cmdStrOracl;
                        break;
                    default:
                        return false;
                }
                try
                {
                    cmd.ExecuteNonQuery();
                }
                catch
                {
                    retRes = false;
                }
            }
            cmd.Dispose();
            return retRes;
        }

        /// <summary>
        /// Appends one binary record per child of aGroupID to the stream, ordered by GROUP_ORDER,
        /// and returns how many were written. A negative aGroupID selects the top-level groups,
        /// whose ID_OWNER is NULL. Returns -1 on any error, and records already written stay in the
        /// stream.
        /// </summary>
        internal int _GetGroupItems(int aGroupID, ref MemoryStream stream)
        {
            string sCmd;
            if (_SType == ServerTypes.MySQL)
                sCmd = "SELECT ID_GROUP,GROUP_TYPE,GROUP_ORDER,DEVICE_ID,GROUP_NAME,GROUP_OPTIONS,GROUP_DESCRIPTION FROM `GROUPS` WHERE ID_OWNER {0} ORDER BY GROUP_ORDER";
            else
                sCmd = "SELECT ID_GROUP,GROUP_TYPE,GROUP_ORDER,DEVICE_ID,GROUP_NAME,GROUP_OPTIONS,GROUP_DESCRIPTION FROM GROUPS WHERE ID_OWNER {0} ORDER BY GROUP_ORDER";

            int count = 0;
            TGrInfo grInfo = new TGrInfo();
            // Example: aGroupID 5 gives "WHERE ID_OWNER = 5"; aGroupID -1 gives "WHERE ID_OWNER IS
            // NULL".
            sCmd = String.Format(sCmd, aGroupID > -1 ? "= " + aGroupID.ToString() : "IS NULL");
            IDbCommand cmd = NewCommand(sCmd);
            IDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();
                while (reader.Read())
                {
                        // Each record's OwnerID is the requested aGroupID, not the column value,
                        // so top-level children carry the negative ID that was passed in.
                        grInfo.OwnerID = aGroupID;
                        grInfo.GroupID = Convert.ToInt32(reader.GetValue(0));
                        grInfo.GroupType = Convert.ToInt32(reader.GetValue(1));
                        grInfo.Order = Convert.ToInt32(reader.GetValue(2));
                        grInfo.DeviceID = DBInfo.ObjectToInt(reader.GetValue(3));
                        // GROUP_NAME is read without a NULL check. A NULL name throws, which makes
                        // the method return -1.
                        grInfo.Name = reader.GetString(4);
                        grInfo.Options = !reader.IsDBNull(5) ? reader.GetString(5) : "";
                        grInfo.Description = !reader.IsDBNull(6) ? reader.GetString(6) : "";

                        // Record layout, with each integer as 4 bytes in machine byte order:
                        // GroupID, OwnerID, name length in characters, then the name as UTF-16
                        // (two bytes per character), followed by GroupType, Order and DeviceID.
                        // Options and Description follow the same length-then-text pattern.
                        // Example: a name "Ab" writes the length 2 and then 4 bytes of text. Empty
                        // strings write only their zero length.
                        stream.Write(BitConverter.GetBytes(grInfo.GroupID), 0, 4);
                        stream.Write(BitConverter.GetBytes(grInfo.OwnerID), 0, 4);
                        stream.Write(BitConverter.GetBytes(grInfo.Name.Length), 0, 4);
                        if (grInfo.Name.Length > 0)
                        {
                            byte[] aName = Encoding.Unicode.GetBytes(grInfo.Name);
                            stream.Write(aName, 0, aName.Length);
                        }
                        stream.Write(BitConverter.GetBytes(grInfo.GroupType), 0, 4);
                        stream.Write(BitConverter.GetBytes(grInfo.Order), 0, 4);
                        stream.Write(BitConverter.GetBytes(grInfo.DeviceID), 0, 4);

                        stream.Write(BitConverter.GetBytes(grInfo.Options.Length), 0, 4);
                        if (grInfo.Options.Length > 0)
                        {
                            byte[] aOptions = Encoding.Unicode.GetBytes(grInfo.Options);
                            stream.Write(aOptions, 0, aOptions.Length);
                        }
                        stream.Write(BitConverter.GetBytes(grInfo.Description.Length), 0, 4);
                        if (grInfo.Description.Length > 0)
                        {
                            byte[] aDesc = Encoding.Unicode.GetBytes(grInfo.Description);
                            stream.Write(aDesc, 0, aDesc.Length);
                        }
                        count++;
                }
            }
            catch
            {
                count = -1;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                    reader.Dispose();
                }
            }
            cmd.Dispose();
            return count;
        }

        /// <summary>
        /// Counts the direct children of a group, or of the top level when GroupID is negative.
        /// Returns -1 on any error.
        /// </summary>
        internal int _GetGroupItemsCount(int GroupID)
        {
            string sCmd;
            if (_SType == ServerTypes.MySQL)
                sCmd = "SELECT count(*) FROM `GROUPS` WHERE ID_OWNER ";
            else
                sCmd = "SELECT count(*) FROM GROUPS WHERE ID_OWNER ";
            using (IDbCommand cmd = NewCommand(sCmd + ((GroupID > -1) ? "= " + GroupID.ToString() : "IS NULL")))
            {
                try
                {
                    object result = cmd.ExecuteScalar();
                    return DBInfo.ObjectToInt(result);
                }
                catch
                {
                    return -1;
                }
            }
        }

        /// <summary>
        /// Collects the IDs of devices under a group into Devices and returns how many there are.
        /// MS SQL, MySQL and Firebird call the Group_Get_All_Devices stored procedure; MS SQL and
        /// MySQL pass 0 as the recursion-level argument.
        /// </summary>
        internal int _GetGroupDevices(int GroupID, out int[] Devices)
        {
            List<int> IDs = new List<int>();
            IDbCommand cmd = NewCommand("Group_Get_All_Devices", CommandType.StoredProcedure);

            switch (SType)
            {
                case ServerTypes.MSSQL:
                    cmd.Parameters.Add(NewParameter("GROUP_", DbType.Int32, ParameterDirection.Input, GroupID));
                    cmd.Parameters.Add(NewParameter("RECUR_", DbType.Int32, ParameterDirection.Input, 0));
                    break;
                case ServerTypes.MySQL:
                    cmd.Parameters.Add(NewParameter("GROUP_ID", DbType.Int32, ParameterDirection.Input, GroupID));
                    cmd.Parameters.Add(NewParameter("RECUR_LEVEL", DbType.Int32, ParameterDirection.Input, 0));
                    break;
                case ServerTypes.Oracle:
                    // Oracle uses a CONNECT BY query instead of the stored procedure. It starts at
                    // the group's direct children, walks down through all their descendants and
                    // keeps only rows that have a device.
                    cmd.CommandText = "SELECT DEVICE_ID FROM GROUPS WHERE DEVICE_ID IS NOT NULL CONNECT BY PRIOR ID_GROUP = ID_OWNER START WITH ID_OWNER = :G_ID";
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add(NewParameter("G_ID", DbType.Int32, ParameterDirection.Input, GroupID));
                    break;
                case ServerTypes.Firebird:
                    cmd.Parameters.Add(NewParameter("ID_GROUP", DbType.Int32, ParameterDirection.Input, GroupID));
                    break;
                default:
                    // With an unknown server type, the method returns an empty array and 0 without
                    // querying.
                    Devices = new int[0];
                    return 0;
            }
            // There is no catch, so a query error propagates to the caller. In that case Devices
            // is never assigned because the exception leaves the method.
            IDataReader reader = null;
            try
            {
                reader = cmd.ExecuteReader();
                while (reader.Read())
                    IDs.Add(Convert.ToInt32(reader.GetValue(0)));
            }
            finally
            {
                if (reader != null)
                    reader.Close();
                cmd.Dispose();
            }
            Devices = IDs.ToArray();
            return IDs.Count;
        }
    }
}
