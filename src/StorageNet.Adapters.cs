/*
 * Reads and writes adapter data for the driver: it lists, reads, updates, adds and deletes
 * ADAPTERS rows, writes adapter parameter rows, and counts and lists an adapter's records. Each
 * method builds SQL text, picking a dialect by SType for Firebird, Oracle and MySQL, with a
 * default branch for the other types. It then binds values through NewCommand and NewParameter,
 * runs the statement, returns success as a bool and puts data in out parameters. SType must be set
 * before any call, and the driver subclasses set it in their constructors. Most methods catch
 * exceptions thrown while running and return false, but _Adapters_Enum and _Records_Enum let them
 * reach the caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.OracleClient;
using MSSQLDrvDotNet;
using System.Data.SqlTypes;
using System.Data.SqlClient;
using System.Transactions;

namespace MSSQLDrvDotNet 
{
    /// <summary>
    /// 'Реализация сетевого клиента
    /// </summary>
	public partial class StorageNet : IStorageNet 
	{
        /// <summary>
        /// Writes one parameter row under a given ID. Firebird uses UPDATE OR INSERT, Oracle uses
        /// MERGE and MySQL uses ON DUPLICATE KEY UPDATE, while the default branch runs a plain
        /// INSERT into UPDATE_PARAMETERS. When the row already exists, the Oracle and MySQL
        /// branches leave ID_MEASURE as it was. Returns true when the statement ran and false on
        /// any exception.
        /// </summary>
        internal bool _AddParameterWithID(int ParameterID, int AdapterID, string Name, int ValueType,
           int ParamType, int LogicalID, int ParamOrder, double Koeff, int ParamStatus, int MeasureID, double OverloadValue)
        {
            string aText;
            switch (SType)
            {
                case ServerTypes.Firebird:
                    // Firebird's UPDATE OR INSERT without a MATCHING clause matches on the table's
                    // primary key and writes every listed column, ID_MEASURE included.
                    aText = "UPDATE OR INSERT INTO ADAPTER_PARAMETERS (ID_PARAMETER,ID_ADAPTER,PARAMETER_NAME,VALUE_TYPE,PARAM_TYPE,LOGICAL_ID,PARAMETER_ORDER,MUL_KOEFF,STATUS_PARAM,OVERLOAD_VALUE,ID_MEASURE) VALUES (@ParameterID,@AdapterID,@Name,@ValueType,@ParamType,@LogicalID,@ParamOrder,@Koeff,@ParamStatus,@OverloadValue,@MeasureID)";
                    break;
                case ServerTypes.Oracle:
                    // The MERGE tests ID_PARAMETER on dual. An unmatched ID inserts the whole row,
                    // and a matched one updates the other columns.
                    aText = "MERGE INTO ADAPTER_PARAMETERS USING dual ON (ID_PARAMETER = @ParameterID) WHEN NOT MATCHED THEN INSERT (ID_PARAMETER,ID_ADAPTER,PARAMETER_NAME,VALUE_TYPE,PARAM_TYPE,LOGICAL_ID,PARAMETER_ORDER,MUL_KOEFF,STATUS_PARAM,OVERLOAD_VALUE,ID_MEASURE) values (@ParameterID,@AdapterID,@Name,@ValueType,@ParamType,@LogicalID,@ParamOrder,@Koeff,@ParamStatus,@OverloadValue,@MeasureID)" + "WHEN MATCHED THEN UPDATE SET ID_ADAPTER = @AdapterID, PARAMETER_NAME = @Name, VALUE_TYPE = @ValueType," + "PARAM_TYPE = @ParamType, LOGICAL_ID = @LogicalID, PARAMETER_ORDER = @ParamOrder, MUL_KOEFF = @Koeff," + "STATUS_PARAM = @ParamStatus, OVERLOAD_VALUE = @OverloadValue";
                    break;
                case ServerTypes.MySQL:
                    aText = "INSERT INTO ADAPTER_PARAMETERS (ID_PARAMETER,ID_ADAPTER,PARAMETER_NAME,VALUE_TYPE,PARAM_TYPE,LOGICAL_ID,PARAMETER_ORDER,MUL_KOEFF,STATUS_PARAM,OVERLOAD_VALUE,ID_MEASURE) VALUES (@ParameterID,@AdapterID,@Name,@ValueType,@ParamType,@LogicalID,@ParamOrder,@Koeff,@ParamStatus,@OverloadValue,@MeasureID) ON DUPLICATE KEY UPDATE ID_ADAPTER=VALUES(ID_ADAPTER),PARAMETER_NAME=VALUES(PARAMETER_NAME),VALUE_TYPE=VALUES(VALUE_TYPE),PARAM_TYPE=VALUES(PARAM_TYPE),LOGICAL_ID=VALUES(LOGICAL_ID),PARAMETER_ORDER=VALUES(PARAMETER_ORDER), MUL_KOEFF=VALUES(MUL_KOEFF), STATUS_PARAM=VALUES(STATUS_PARAM),OVERLOAD_VALUE=VALUES(OVERLOAD_VALUE)";
                    break;
                default:
                    aText = "INSERT INTO UPDATE_PARAMETERS (ID_PARAMETER,ID_ADAPTER,PARAMETER_NAME,VALUE_TYPE,PARAM_TYPE,LOGICAL_ID,PARAMETER_ORDER,MUL_KOEFF,STATUS_PARAM,OVERLOAD_VALUE,ID_MEASURE) VALUES (@ParameterID,@AdapterID,@Name,@ValueType,@ParamType,@LogicalID,@ParamOrder,@Koeff,@ParamStatus,@OverloadValue,@MeasureID)";
                    break;
            }
            using (IDbCommand aCommand = NewCommand(aText, CommandType.Text))
            {
                // A negative ID, AdapterID, ValueType, ParamType, LogicalID or ParamOrder is bound
                // as NULL, so ParameterID -1 sends a NULL ID_PARAMETER. Koeff, ParamStatus,
                // OverloadValue and MeasureID are sent as given, negatives included.
                aCommand.Parameters.Add(NewParameter("ParameterID", DbType.Int32, ParameterDirection.Input, ParameterID < 0 ? DBNull.Value : (Object)ParameterID));
                aCommand.Parameters.Add(NewParameter("AdapterID", DbType.Int32, ParameterDirection.Input, AdapterID < 0 ? DBNull.Value : (Object)AdapterID));
                aCommand.Parameters.Add(NewParameter("Name", DbType.AnsiString, ParameterDirection.Input, Name));
                aCommand.Parameters.Add(NewParameter("ValueType", DbType.Int32, ParameterDirection.Input, ValueType < 0 ? DBNull.Value : (Object)ValueType));
                aCommand.Parameters.Add(NewParameter("ParamType", DbType.Int32, ParameterDirection.Input, ParamType < 0 ? DBNull.Value : (Object)ParamType));
                aCommand.Parameters.Add(NewParameter("LogicalID", DbType.Int32, ParameterDirection.Input, LogicalID < 0 ? DBNull.Value : (Object)LogicalID));
                aCommand.Parameters.Add(NewParameter("ParamOrder", DbType.Int32, ParameterDirection.Input, ParamOrder < 0 ? DBNull.Value : (Object)ParamOrder));
                aCommand.Parameters.Add(NewParameter("Koeff", DbType.Double, ParameterDirection.Input, Koeff));
                aCommand.Parameters.Add(NewParameter("ParamStatus", DbType.Int32, ParameterDirection.Input, ParamStatus));
                aCommand.Parameters.Add(NewParameter("OverloadValue", DbType.Double, ParameterDirection.Input, OverloadValue));
                aCommand.Parameters.Add(NewParameter("MeasureID", DbType.Int32, ParameterDirection.Input, MeasureID)); 
                try
                {
                    // Any exception becomes false, and the exception itself is not kept.
                    aCommand.ExecuteNonQuery();
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Writes a list of parameters for one adapter inside one TransactionScope, using a single
        /// command whose ten parameters are rebound for each item. A server type outside the four
        /// cases returns false before anything runs, leaving ParamIDs empty. Unlike
        /// _AddParameterWithID, no ID_MEASURE column is written.
        /// </summary>
        internal bool _AddParametersWithID(int AdapterID, List<TDB_ParamRecExt> Params, out List<int> ParamIDs)
        {
            ParamIDs = new List<int>();
            string aText = "";
            switch (SType)
            {
                case ServerTypes.Firebird:
                    aText = "UPDATE OR INSERT INTO adapter_parameters (ID_PARAMETER,ID_ADAPTER,PARAMETER_NAME,VALUE_TYPE,PARAM_TYPE,LOGICAL_ID,PARAMETER_ORDER,MUL_KOEFF,STATUS_PARAM,OVERLOAD_VALUE) VALUES (@ID_PARAMETER,@ID_ADAPTER,@PARAMETER_NAME,@VALUE_TYPE,@PARAM_TYPE,@LOGICAL_ID,@PARAMETER_ORDER,@MUL_KOEFF,@STATUS_PARAM,@OVERLOAD_VALUE)";
                    break;
                case ServerTypes.MSSQL:
                    aText = "INSERT INTO UPDATE_PARAMETERS (ID_PARAMETER,ID_ADAPTER,PARAMETER_NAME,VALUE_TYPE,PARAM_TYPE,LOGICAL_ID,PARAMETER_ORDER,MUL_KOEFF,STATUS_PARAM,OVERLOAD_VALUE) VALUES (@ID_PARAMETER,@ID_ADAPTER,@PARAMETER_NAME,@VALUE_TYPE,@PARAM_TYPE,@LOGICAL_ID,@PARAMETER_ORDER,@MUL_KOEFF,@STATUS_PARAM,@OVERLOAD_VALUE)";
                    break;
                case ServerTypes.MySQL:
                    aText = "INSERT INTO adapter_parameters (ID_PARAMETER,ID_ADAPTER,PARAMETER_NAME,VALUE_TYPE,PARAM_TYPE,LOGICAL_ID,PARAMETER_ORDER,MUL_KOEFF,STATUS_PARAM,OVERLOAD_VALUE) VALUES (@ID_PARAMETER,@ID_ADAPTER,@PARAMETER_NAME,@VALUE_TYPE,@PARAM_TYPE,@LOGICAL_ID,@PARAMETER_ORDER,@MUL_KOEFF,@STATUS_PARAM,@OVERLOAD_VALUE) ON DUPLICATE KEY UPDATE ID_ADAPTER=VALUES(ID_ADAPTER),PARAMETER_NAME=VALUES(PARAMETER_NAME),VALUE_TYPE=VALUES(VALUE_TYPE),PARAM_TYPE=VALUES(PARAM_TYPE),LOGICAL_ID=VALUES(LOGICAL_ID),PARAMETER_ORDER=VALUES(PARAMETER_ORDER), MUL_KOEFF=VALUES(MUL_KOEFF), STATUS_PARAM=VALUES(STATUS_PARAM),OVERLOAD_VALUE=VALUES(OVERLOAD_VALUE);";
                    break;
                case ServerTypes.Oracle:
                    aText = "MERGE INTO ADAPTER_PARAMETERS USING dual ON (ID_PARAMETER = :ID_PARAMETER) WHEN NOT MATCHED THEN INSERT (ID_PARAMETER,ID_ADAPTER,PARAMETER_NAME,VALUE_TYPE,PARAM_TYPE,LOGICAL_ID,PARAMETER_ORDER,MUL_KOEFF,STATUS_PARAM,OVERLOAD_VALUE) values (@ID_PARAMETER,@ID_ADAPTER,@PARAMETER_NAME,@VALUE_TYPE,@PARAM_TYPE,@LOGICAL_ID,@PARAMETER_ORDER,@MUL_KOEFF,@STATUS_PARAM,@OVERLOAD_VALUE) WHEN MATCHED THEN UPDATE SET ID_ADAPTER = :ID_ADAPTER, PARAMETER_NAME = :PARAMETER_NAME, VALUE_TYPE = :VALUE_TYPE, PARAM_TYPE = :PARAM_TYPE, LOGICAL_ID = :LOGICAL_ID, PARAMETER_ORDER = :PARAMETER_ORDER, MUL_KOEFF = :MUL_KOEFF, STATUS_PARAM = :STATUS_PARAM,OVERLOAD_VALUE = :OVERLOAD_VALUE";
                    break;
                default:
                    return false;
            }
            IDbCommand aCommand = NewCommand(aText, CommandType.Text);
            // The values bound here are only placeholders. The loop overwrites them by position,
            // so indexes 0 to 9 depend on this order of Add calls.
            aCommand.Parameters.Add(NewParameter("ID_PARAMETER", DbType.Int32, ParameterDirection.Input, 0));
            aCommand.Parameters.Add(NewParameter("ID_ADAPTER", DbType.Int32, ParameterDirection.Input, 0));
            aCommand.Parameters.Add(NewParameter("PARAMETER_NAME", DbType.AnsiString, ParameterDirection.Input, ""));
            aCommand.Parameters.Add(NewParameter("VALUE_TYPE", DbType.Int32, ParameterDirection.Input, 0));
            aCommand.Parameters.Add(NewParameter("PARAM_TYPE", DbType.Int32, ParameterDirection.Input, 0));
            aCommand.Parameters.Add(NewParameter("LOGICAL_ID", DbType.Int32, ParameterDirection.Input, 0));
            aCommand.Parameters.Add(NewParameter("PARAMETER_ORDER", DbType.Int32, ParameterDirection.Input, 0));
            aCommand.Parameters.Add(NewParameter("MUL_KOEFF", DbType.Double, ParameterDirection.Input, 0));
            aCommand.Parameters.Add(NewParameter("STATUS_PARAM", DbType.Int32, ParameterDirection.Input, 0));
            aCommand.Parameters.Add(NewParameter("OVERLOAD_VALUE", DbType.Double, ParameterDirection.Input, 0));
            
            // Complete is reached only after every item ran, which includes an empty list. A
            // return from inside the loop disposes the scope without completing it, which rolls
            // back whatever enlisted in its transaction.
            using (TransactionScope aTransaction = new TransactionScope())
            {    
                // Items are written in list order, and every row gets the same AdapterID.
                // ValueType and ParamType are cast to int. The other fields are sent as they are,
                // without the negative-to-NULL rule of _AddParameterWithID.
                for (int i = 0; i < Params.Count; i++)
                {
                    ((IDbDataParameter)(aCommand.Parameters[0])).Value = Params[i].ID;
                    ((IDbDataParameter)(aCommand.Parameters[1])).Value = AdapterID;
                    ((IDbDataParameter)(aCommand.Parameters[2])).Value = Params[i].Name;
                    ((IDbDataParameter)(aCommand.Parameters[3])).Value = (int)Params[i].ValueType;
                    ((IDbDataParameter)(aCommand.Parameters[4])).Value = (int)Params[i].ParamType;
                    ((IDbDataParameter)(aCommand.Parameters[5])).Value = Params[i].Identifier;
                    ((IDbDataParameter)(aCommand.Parameters[6])).Value = Params[i].Order;
                    ((IDbDataParameter)(aCommand.Parameters[7])).Value = Params[i].MulKoeff;
                    ((IDbDataParameter)(aCommand.Parameters[8])).Value = Params[i].Status;
                    ((IDbDataParameter)(aCommand.Parameters[9])).Value = Params[i].OverloadValue;
                    // The ID is added before the row runs. On failure the list therefore ends with
                    // the failing item's ID, and on success it follows Params in order.
                    ParamIDs.Add(Params[i].ID);
                    try
                    {
                        aCommand.ExecuteNonQuery();
                    }
                    catch
                    {
                        return false;
                    }
                } aTransaction.Complete();
            }
            return true;
        }

        /// <summary>
        /// Lists the ID and logical ID of each adapter of one device, ordered by logical ID, with
        /// NULL columns read as 0. There is no catch, so a query failure reaches the caller once
        /// the reader is closed and the command disposed.
        /// </summary>
        internal List<T2Int> _Adapters_Enum(int ADeviceId)
        {
            List<T2Int> result = new List<T2Int>();
            IDbCommand aCommand = NewCommand("SELECT ID_ADAPTER,ADAPTER_LOGICAL_ID FROM ADAPTERS WHERE ID_DEVICE = @P ORDER BY ADAPTER_LOGICAL_ID", CommandType.Text);
            aCommand.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, ADeviceId));
            IDataReader aReader = null;
            try
            {
                aReader = aCommand.ExecuteReader();
                while (aReader.Read())
                {
                    T2Int aVal = new T2Int();
                    // Convert.ToInt32 accepts any numeric type the provider returns for the
                    // column, such as a decimal, as long as the value fits in an Int32.
                    aVal.ID = aReader.IsDBNull(0) ? 0 : Convert.ToInt32(aReader.GetValue(0));
                    aVal.Identifier = aReader.IsDBNull(1) ? 0 : Convert.ToInt32(aReader.GetValue(1));
                    result.Add(aVal);
                }
            }
            finally
            {
                if (aReader != null) aReader.Close();
                aCommand.Dispose();
            }
            return result;
        }

        /// <summary>
        /// Works like _Adapters_Enum with the adapter name added, where NULL gives an empty string.
        /// Here errors are caught, which leaves AList null and returns false. A device with no
        /// adapters gives an empty list and true.
        /// </summary>
        internal bool _Adapters_Enum2(int ADeviceId, out List<TDB_AdapterRec> AList)
        {
            List<TDB_AdapterRec> result = new List<TDB_AdapterRec>();
            bool RetCode = true;
            IDbCommand aCommand = NewCommand("SELECT ID_ADAPTER, ADAPTER_LOGICAL_ID, ADAPTER_NAME FROM ADAPTERS WHERE ID_DEVICE = @P ORDER BY ADAPTER_LOGICAL_ID", CommandType.Text);
            aCommand.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, ADeviceId));
            IDataReader aReader = null;
            try
            {
                aReader = aCommand.ExecuteReader();
                while (aReader.Read())
                {
                    TDB_AdapterRec aVal = new TDB_AdapterRec();
                    aVal.ID = aReader.IsDBNull(0) ? 0 : Convert.ToInt32(aReader.GetValue(0));
                    aVal.LogicalID = aReader.IsDBNull(1) ? 0 : Convert.ToInt32(aReader.GetValue(1));
                    aVal.Name = aReader.IsDBNull(2) ? "" : aReader.GetString(2);
                    result.Add(aVal);
                }
            }
            catch
            {
                // The partly filled list is dropped, so callers get either a complete list or
                // null.
                result = null;
                RetCode = false;
            }
            finally
            {
                if (aReader != null) aReader.Close();
                aCommand.Dispose();
            }
            AList = result;
            return RetCode;
        }

        /// <summary>
        /// Returns full adapter rows for one device, handling failure as _Adapters_Enum2 does, with
        /// a null list and false.
        /// </summary>
        internal bool _Adapters_EnumFull(int ADeviceId, out List<TDB_AdapterFullRec> AList)
        {
            bool RetCode = true;
            List<TDB_AdapterFullRec> result = new List<TDB_AdapterFullRec>();
            IDbCommand aCommand = NewCommand("SELECT ID_ADAPTER, ADAPTER_ORDER, ADAPTER_LOGICAL_ID, ADAPTER_TYPE_ID, ADAPTER_NAME, ADAPTER_TYPE_NAME, ADAPTER_DESCRIPTION FROM ADAPTERS WHERE ID_DEVICE = @P  ORDER BY ADAPTER_LOGICAL_ID", CommandType.Text);
            aCommand.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, ADeviceId));
            IDataReader aReader = null;
            try
            {
                aReader = aCommand.ExecuteReader();
                while (aReader.Read())
                {
                    TDB_AdapterFullRec aVal = new TDB_AdapterFullRec();
                    // Columns are read by their position in the SELECT: 0 ID, 1 order, 2 logical
                    // ID, 3 type ID, 4 name, 5 type name, 6 description. Reordering the SELECT
                    // list means changing every index here.
                    aVal.ID = aReader.IsDBNull(0) ? 0 : Convert.ToInt32(aReader.GetValue(0));
                    aVal.LogicalID = aReader.IsDBNull(2) ? 0 : Convert.ToInt32(aReader.GetValue(2));
                    aVal.Name = aReader.IsDBNull(4) ? "" : aReader.GetString(4);
                    aVal.Order = aReader.IsDBNull(1) ? 0 : Convert.ToInt32(aReader.GetValue(1));
                    aVal.TypeID = aReader.IsDBNull(3) ? 0 : Convert.ToInt32(aReader.GetValue(3));
                    aVal.TypeName = aReader.IsDBNull(5) ? "" : aReader.GetString(5);
                    aVal.Desc = aReader.IsDBNull(6) ? "" : aReader.GetString(6);
                    result.Add(aVal);
                }
            }
            catch
            {
                result = null;
                RetCode = false;
            }
            finally
            {
                if (aReader != null) aReader.Close();
                aCommand.Dispose();
            }
            AList = result;
            return RetCode;
        }

        /// <summary>
        /// Reads the one adapter that matches both the device ID and the adapter ID. When no row
        /// matches, Info keeps the values it was built with and the result is still true, so true
        /// alone does not show that the adapter exists. False means an exception.
        /// </summary>
        internal bool _Adapter_GetInfo(int ADeviceID, int AAdapterID, out TDB_AdapterRec2 Info)
        {
            bool RetCode = true;
            Info = new TDB_AdapterRec2();
            IDbCommand aCommand = NewCommand("SELECT ADAPTER_ORDER,ADAPTER_LOGICAL_ID,ADAPTER_NAME,ADAPTER_DESCRIPTION FROM ADAPTERS WHERE ID_DEVICE = @P AND ID_ADAPTER = @P1", CommandType.Text);
            aCommand.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, ADeviceID));
            aCommand.Parameters.Add(NewParameter("P1", DbType.Int32, ParameterDirection.Input, AAdapterID));
            IDataReader aReader = null;
            try
            {
                aReader = aCommand.ExecuteReader();
                if (aReader.Read())
                {
                    Info.Order = aReader.IsDBNull(0) ? 0 : Convert.ToInt32(aReader.GetValue(0));
                    Info.LogicalID = aReader.IsDBNull(1) ? 0 : Convert.ToInt32(aReader.GetValue(1));
                    Info.Name = aReader.IsDBNull(2) ? "" : aReader.GetString(2);
                    Info.Desc = aReader.IsDBNull(3) ? "" : aReader.GetString(3);
                }
            }
            catch
            {
                RetCode = false;
            }
            finally
            {
                if (aReader != null) aReader.Close();
                aCommand.Dispose();
            }
            return RetCode;
        }

        /// <summary>
        /// Rewrites name, description, order and logical ID of the adapter that matches both IDs. A
        /// statement that matches no row still returns true, because only an exception gives false.
        /// </summary>
        internal bool _Adapter_SetInfo(int ADeviceID, int AAdapterID, string AName, string ADesc, int AOrder, int ALogicalID)
        {
            bool RetCode = true;
            using (IDbCommand aCommand = NewCommand("UPDATE ADAPTERS SET ADAPTER_NAME = @P0, ADAPTER_DESCRIPTION = @P1, ADAPTER_ORDER = @P2,ADAPTER_LOGICAL_ID = @P3 WHERE ID_ADAPTER = @P4 AND ID_DEVICE = @P5", CommandType.Text))
            {
                aCommand.Parameters.Add(NewParameter("P0", DbType.AnsiString, ParameterDirection.Input, AName));
                aCommand.Parameters.Add(NewParameter("P1", DbType.AnsiString, ParameterDirection.Input, ADesc));
                // Order and logical ID are cast to short and bound as Int16. In C#'s default
                // unchecked context, 40000 would arrive as -25536.
                aCommand.Parameters.Add(NewParameter("P2", DbType.Int16, ParameterDirection.Input, (short)AOrder));
                aCommand.Parameters.Add(NewParameter("P3", DbType.Int16, ParameterDirection.Input, (short)ALogicalID));
                aCommand.Parameters.Add(NewParameter("P4", DbType.Int32, ParameterDirection.Input, AAdapterID));
                aCommand.Parameters.Add(NewParameter("P5", DbType.Int32, ParameterDirection.Input, ADeviceID));
                try
                {
                    aCommand.ExecuteNonQuery();
                }
                catch
                {
                    RetCode = false;
                }
            }
            return RetCode;
        }

        /// <summary>
        /// Counts one adapter's rows in RECORDS when ADBType is 0 and in RECORDS_CUR for any other
        /// value, such as 1 or -1. ACount stays 0 whenever the result is false.
        /// </summary>
        internal bool _Adapter_GetRecCnt(int ADeviceID, int AAdapterID, int ADBType, out int ACount)
        {
            bool RetCode = true; ACount = 0;
            string records_query = "SELECT COUNT(*) FROM RECORDS WHERE ID_ADAPTER = @P";
            string cur_records_query = "SELECT COUNT(*) FROM RECORDS_CUR WHERE ID_ADAPTER = @P";
            using (IDbCommand aCommand = NewCommand((ADBType == 0) ? records_query : cur_records_query, CommandType.Text))
            {
                aCommand.Parameters.Add(NewParameter("P", DbType.Int32, ParameterDirection.Input, AAdapterID));
                try
                {
                    // The scalar is an object whose numeric type depends on the provider, so it
                    // goes through DBInfo.ObjectToInt rather than a cast.
                    ACount = DBInfo.ObjectToInt(aCommand.ExecuteScalar());
                }
                catch
                {
                    RetCode = false;
                }
            }
            return RetCode;
        }

        /// <summary>
        /// Inserts an adapter with only its device and logical ID and reports the new ID_ADAPTER.
        /// AAdapterID stays -1 if anything throws.
        /// </summary>
        internal bool _Adapter_Add(int ADeviceID, int AIdentifier, out int AAdapterID)
        {
            AAdapterID = -1;
            string query;
            switch (SType)
            {
                case ServerTypes.Oracle:
                    query = "insert into ADAPTERS(ID_DEVICE,ADAPTER_LOGICAL_ID) values (@DeviceID,@AdapterLogID) returning ID_ADAPTER into :P1";
                    break;
                case ServerTypes.Firebird:
                    query = "insert into ADAPTERS(ID_DEVICE,ADAPTER_LOGICAL_ID) values (@DeviceID,@AdapterLogID) returning ID_ADAPTER";
                    break;
                default:
                    // The default branch sends two statements in one command text: the insert,
                    // then select @@IDENTITY, whose scalar is the new ID.
                    query = "insert into ADAPTERS(ID_DEVICE,ADAPTER_LOGICAL_ID) values (@DeviceID,@AdapterLogID); select @@IDENTITY";
                    break;
            }
            using (IDbCommand aCommand = NewCommand(query, CommandType.Text))
            {
                aCommand.Parameters.Add(NewParameter("DeviceID", DbType.Int32, ParameterDirection.Input, ADeviceID));
                aCommand.Parameters.Add(NewParameter("AdapterLogID", DbType.Int32, ParameterDirection.Input, AIdentifier));
                try
                {
                    // For Oracle and Firebird the new ID comes back through the output parameter
                    // P1. It is added third, so it is read at index 2.
                    if (SType == ServerTypes.Oracle || SType == ServerTypes.Firebird)
                    {
                        aCommand.Parameters.Add(NewParameter("P1", DbType.Int32, ParameterDirection.Output, -1));
                        aCommand.ExecuteNonQuery();
                        AAdapterID = DBInfo.ObjectToInt(((IDbDataParameter)(aCommand.Parameters[2])).Value);
                    }
                    else
                        AAdapterID = DBInfo.ObjectToInt(aCommand.ExecuteScalar());
                    return true;
                }
                catch
                {
                    return false;
                }
            }
        }

        /// <summary>
        /// Deletes by ID_ADAPTER alone, with no device check. True means the statement ran, even if
        /// no row matched.
        /// </summary>
        internal bool _Adapter_Delete(int AdapterID)
        {
            IDbCommand aCommand = NewCommand("delete from ADAPTERS where ID_ADAPTER = @AdapterID", CommandType.Text);
            aCommand.Parameters.Add(NewParameter("AdapterID", DbType.Int32, ParameterDirection.Input, AdapterID));
            try
            {
                aCommand.ExecuteNonQuery();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Writes an adapter row under a given ID in the same way as _AddParameterWithID: upserts
        /// for Firebird, Oracle and MySQL, and a plain INSERT into UPDATE_ADAPTERS in the default
        /// branch. A negative AdapterID, DeviceID, Order, LogicalID or TypeID is bound as NULL, and
        /// the strings go as given.
        /// </summary>
        internal bool _AddAdapterWithID(int AdapterID, int DeviceID, string Name, string Description,
            int Order, int LogicalID, int TypeID, string TypeName)
        {
            string aText;
            switch (SType)
            {
                case ServerTypes.Firebird:
                    aText = "UPDATE OR INSERT INTO ADAPTERS (ID_ADAPTER,ID_DEVICE,ADAPTER_NAME,ADAPTER_DESCRIPTION,ADAPTER_ORDER,ADAPTER_LOGICAL_ID,ADAPTER_TYPE_ID,ADAPTER_TYPE_NAME) VALUES (@AdapterID,@DeviceID,@Name,@Description,@Ordr,@LogicalID,@TypeID,@TypeName)";
                    break;
                case ServerTypes.Oracle:
                    aText = "MERGE INTO ADAPTERS USING dual ON " +
                        "(ID_ADAPTER = @AdapterID) WHEN NOT MATCHED THEN INSERT (ID_ADAPTER,ID_DEVICE,ADAPTER_NAME,ADAPTER_DESCRIPTION,ADAPTER_ORDER,ADAPTER_LOGICAL_ID,ADAPTER_TYPE_ID,ADAPTER_TYPE_NAME) values " +
                        "(@AdapterID,@DeviceID,@Name,@Description,@Ordr,@LogicalID,@TypeID,@TypeName) WHEN MATCHED THEN UPDATE SET ID_DEVICE = @DeviceID, ADAPTER_NAME = @Name," +
                        " ADAPTER_DESCRIPTION = @Description, ADAPTER_ORDER = @Ordr, ADAPTER_LOGICAL_ID = @LogicalID," +
                        " ADAPTER_TYPE_ID = @TypeID, ADAPTER_TYPE_NAME = @TypeName";
                    break;
                case ServerTypes.MySQL:
                    aText = "INSERT INTO ADAPTERS (ID_ADAPTER,ID_DEVICE,ADAPTER_NAME,ADAPTER_DESCRIPTION,ADAPTER_ORDER,ADAPTER_LOGICAL_ID,ADAPTER_TYPE_ID,ADAPTER_TYPE_NAME) VALUES (@AdapterID,@DeviceID,@Name,@Description,@Ordr,@LogicalID,@TypeID,@TypeName) ON DUPLICATE KEY UPDATE ID_DEVICE = VALUES(ID_DEVICE),ADAPTER_NAME = VALUES(ADAPTER_NAME),ADAPTER_DESCRIPTION = VALUES(ADAPTER_DESCRIPTION),ADAPTER_ORDER = VALUES(ADAPTER_ORDER),ADAPTER_LOGICAL_ID = VALUES(ADAPTER_LOGICAL_ID),ADAPTER_TYPE_ID = VALUES(ADAPTER_TYPE_ID),ADAPTER_TYPE_NAME = VALUES(ADAPTER_TYPE_NAME)";
                    break;
                default:
                    aText = "INSERT INTO UPDATE_ADAPTERS (ID_ADAPTER,ID_DEVICE,ADAPTER_NAME,ADAPTER_DESCRIPTION,ADAPTER_ORDER,ADAPTER_LOGICAL_ID,ADAPTER_TYPE_ID,ADAPTER_TYPE_NAME) VALUES (@AdapterID,@DeviceID,@Name,@Description,@Ordr,@LogicalID,@TypeID,@TypeName)";
                    break;
            }
            IDbCommand aCommand = NewCommand(aText, CommandType.Text);
            aCommand.Parameters.Add(NewParameter("AdapterID", DbType.Int32, ParameterDirection.Input, AdapterID < 0 ? DBNull.Value : (Object)AdapterID));
            aCommand.Parameters.Add(NewParameter("DeviceID", DbType.Int32, ParameterDirection.Input, DeviceID < 0 ? DBNull.Value : (Object)DeviceID));
            aCommand.Parameters.Add(NewParameter("Name", DbType.AnsiString, ParameterDirection.Input, Name));
            aCommand.Parameters.Add(NewParameter("Description", DbType.AnsiString, ParameterDirection.Input, Description));
            aCommand.Parameters.Add(NewParameter("Ordr", DbType.Int32, ParameterDirection.Input, Order < 0 ? DBNull.Value : (Object)Order));
            aCommand.Parameters.Add(NewParameter("LogicalID", DbType.Int32, ParameterDirection.Input, LogicalID < 0 ? DBNull.Value : (Object)LogicalID));
            aCommand.Parameters.Add(NewParameter("TypeID", DbType.Int32, ParameterDirection.Input, TypeID < 0 ? DBNull.Value : (Object)TypeID));
            aCommand.Parameters.Add(NewParameter("TypeName", DbType.AnsiString, ParameterDirection.Input, TypeName));
            try
            {
                aCommand.ExecuteNonQuery();
                return true;
            }
            catch
            {
                return false;
            }

        }

        /// <summary>
        /// Lists up to MaxRecCnt records of one adapter whose RECORD_TIME lies between FromTime and
        /// ToTime, both ends included, oldest first. The cap is written into the SQL text as a
        /// number: ROWS for Firebird, LIMIT for MySQL and TOP otherwise. Oracle applies ROWNUM to
        /// the ordered subquery, so the cap takes effect after sorting. With MaxRecCnt 100 the
        /// default text begins "select TOP 100".
        /// </summary>
        internal bool _Records_Enum(int AdapterID, DateTime FromTime, DateTime ToTime, int MaxRecCnt, out List<ReplRecord2> Recs)
        {
            Recs = new List<ReplRecord2>();
            string aText;
            switch (SType)
            {
                case ServerTypes.Firebird:
                    aText = "select ID_RECORD,RECORD_TIME,STATUS,RECORD_INDEX from RECORDS where ID_ADAPTER = @AdapterID and RECORD_TIME between @FromTime and @ToTime order by RECORD_TIME ROWS " + MaxRecCnt.ToString();
                    break;
                case ServerTypes.Oracle:
                    aText = "SELECT * FROM (select ID_RECORD,RECORD_TIME,STATUS,RECORD_INDEX from RECORDS where ID_ADAPTER = @AdapterID and RECORD_TIME between @FromTime and @ToTime order by RECORD_TIME) " +
                        "WHERE ROWNUM <= " + MaxRecCnt.ToString();
                    break;
                case ServerTypes.MySQL:
                    aText = "select ID_RECORD,RECORD_TIME,STATUS,RECORD_INDEX from RECORDS where ID_ADAPTER = @AdapterID and RECORD_TIME between @FromTime and @ToTime order by RECORD_TIME LIMIT " + MaxRecCnt.ToString();
                    break;
                default:
                    aText = "select TOP " + MaxRecCnt.ToString() + " ID_RECORD,RECORD_TIME,STATUS,RECORD_INDEX from RECORDS where ID_ADAPTER = @AdapterID and RECORD_TIME between @FromTime and @ToTime order by RECORD_TIME";
                    break;
            }
            IDbCommand aCommand = NewCommand(aText, CommandType.Text);
            aCommand.Parameters.Add(NewParameter("AdapterID", DbType.Int32, ParameterDirection.Input, AdapterID));
            aCommand.Parameters.Add(NewParameter("FromTime", DbType.DateTime, ParameterDirection.Input, FromTime));
            aCommand.Parameters.Add(NewParameter("ToTime", DbType.DateTime, ParameterDirection.Input, ToTime));
            bool Result = false;
            IDataReader aReader = null;
            try
            {
                // There is no catch here. An exception passes to the caller after the reader is
                // closed, including one caused by a NULL column, since these reads do not check
                // for DBNull. Any value that is returned is therefore true.
                aReader = aCommand.ExecuteReader();
                while (aReader.Read())
                {
                    ReplRecord2 aRec = new ReplRecord2();
                    aRec.ID = Convert.ToInt32(aReader.GetValue(0));
                    aRec.RecTime = aReader.GetDateTime(1);
                    aRec.Status = Convert.ToInt32(aReader.GetValue(2));
                    aRec.RecIndex = Convert.ToInt32(aReader.GetValue(3));
                    Recs.Add(aRec);
                }
                Result = true;
            }
            finally
            {
                if (aReader != null) aReader.Close();
            }
            return Result;
        }
    }

}
