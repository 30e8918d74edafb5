/*
 * Implements the public side of the storage driver as one part of the partial StorageNet class.
 * Each method checks or lazily creates a container, then hands the work to an underscore-prefixed
 * helper of the same class and turns that helper's boolean outcome into a result code. The device,
 * job, log and user containers are built on first access and kept in fields that Refresh and
 * LogOFF reuse. The replication methods share one mapping: success gives OK, and failure gives
 * Failed while the connection is still open or ConnectionLost once it is not. Record methods
 * choose between the plain and the current-record (_Cur_) helpers by method type or by record ID,
 * and queued writes go through a background TThread whose backlog PendingItems reports.
 */
using FirebirdSql.Data.FirebirdClient;
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Transactions;

namespace MSSQLDrvDotNet
{
    // Драйвер в форме класса
    public partial class StorageNet : IStorageNet
    {
        /// <summary>
        /// Class identifiers of the four supported servers; each is kept at the same index as its
        /// server type below.
        /// </summary>
        public static Guid guidMySQL = new Guid("CEE4DE54-7427-4354-BE5C-224B5CEC1AFD");
        public static Guid guidMSSQL = new Guid("332883DE-EFB1-4E04-BBD9-CAE0C3C3484E");
        public static Guid guidOracle = new Guid("3AA7C1CA-370D-4CE6-8E17-3737A2924494");
        public static Guid guidFirebird = new Guid("88CD3EC2-0042-425D-BFD7-0070D9874BD7");
        /// <summary>
        /// Lookup pair with ServerTypesArray: index i in ExtDBClsId and index i in ServerTypesArray
        /// describe the same server, so reordering one array without the other mismatches
        /// identifiers and types.
        /// </summary>
        public static Guid[] ExtDBClsId = { guidMSSQL, guidMySQL, guidOracle, guidFirebird };
        public static ServerTypes[] ServerTypesArray = {ServerTypes.MSSQL,
            ServerTypes.MySQL, ServerTypes.Oracle, ServerTypes.Firebird};//Индексы совпадают с ExtDBClsId
        internal static bool FBTraceOff = false;
        /// <summary>
        /// Clears the active user even when there is no open connection. Only when connected does
        /// it finish the log session, stop the background writer and close the connection. It
        /// always returns true.
        /// </summary>
        public bool LogOFF()
        {
            FActiveUser = null;
            if (Connected)
            {
                // The session is finished before the writer thread and the connection go away, so
                // the log write still has an open store.
                _Log_FinishSession();
                // Terminate blocks until the writer has drained its queue and exited, so queued
                // commands run before the main connection is closed.
                if (AddThread != null)
                    AddThread.Terminate();
                _storage.Close();
            }
            return true;
        }

        /// <summary>
        /// Reloads only the containers that already exist; containers not yet created by their lazy
        /// getters stay null and are not built here. Always returns true.
        /// </summary>
        public bool Refresh()
        {
            if (FUsers != null)
                FUsers.Refresh();
            if (FDevices != null)
                FDevices.Refresh();
            if (FLog != null)
                FLog.Refresh();
            if (FJobs != null)
                FJobs.Refresh();
            if (FActiveUser != null)
                FActiveUser.Refresh();
            return true;
        }

        /// <summary>
        /// True only when a connection object exists and reports Open; a broken or closed
        /// connection counts as not connected, which the result-code mapping below relies on.
        /// </summary>
        public bool Connected
        {
            get
            {
                if (Storage != null && Storage.State == ConnectionState.Open)
                    return true;
                else
                    return false;
            }
        }
        /// <summary>
        /// Unlike Jobs, Log and Users, this getter creates the container only when Storage is set,
        /// so it returns null before a connection exists; CreateDeviceWithID relies on that null.
        /// </summary>
        public Devices Devices
        {
            get
            {
                if (Storage != null && FDevices == null)
                    FDevices = _CreateDevices();
                return FDevices;
            }
        }
        public Jobs Jobs
        {
            get
            {
                if (FJobs == null)
                    FJobs = _CreateJobs();
                return FJobs;
            }
        }
        public Log Log
        {
            get
            {
                // The log container is always built with -1 as its argument.
                if (FLog == null)
                    FLog = _CreateLog(-1);
                return FLog;
            }
        }
        public Users Users
        {
            get
            {
                if (FUsers == null)
                    FUsers = _CreateUsers();
                return FUsers;
            }
        }
        public User ActiveUser => FActiveUser;
        public LogSessions MakeSnapShot(DateTime ATimeFrom) => _CreateLogSessions(ATimeFrom);
        public bool DropLog() => _Log_DropSessions();

        public Measures GetMeasures(int AParamID)
        {
            return _CreateMeasures(AParamID);
        }

        /// <summary>
        /// Builds a report series for a parameter list over a time range. The requested kind
        /// (value, value at begin, delta, average, OR, sum) picks which ReportQueryHelper method
        /// fills the result, and a failed query ends with an empty report.
        /// </summary>
        public ReportValues GetVarValues(int ADeviceID, int AAdapterID, List<int> AParamList,
            RptVarType AVarType, DateTime ATimeStart, DateTime ATimeFinish, double ATimeInc)
        {
            TReportQueryResult res = new TReportQueryResult();
            // With a null parameter list no query runs and the freshly built, empty result is
            // used.
            if (AParamList != null)
            {
                res.Times = null;
                res.Values = null;

                ReportQueryHelper aHelper = new ReportQueryHelper(this, ADeviceID, AAdapterID, 0, ATimeStart, ATimeFinish, ATimeInc, AParamList);
                switch (AVarType)
                {
                    case RptVarType.Value:
                        // The helper overwrites res through its out argument, so the earlier
                        // nulling only matters when no case matches.
                        if (!aHelper.GetVarValues(false, out res)) res.Values = null;
                        break;
                    case RptVarType.ValueAtBegin:
                        if (!aHelper.GetVarValues(true, out res)) res.Values = null;
                        break;
                    case RptVarType.Delta:
                        if (!aHelper.GetVarDelta(out res)) res.Values = null; ;
                        break;
                    case RptVarType.Average:
                        if (!aHelper.GetVarAVG(out res)) res.Values = null;
                        break;
                    case RptVarType.OR:
                        if (!aHelper.GetVarOR(out res)) res.Values = null;
                        break;
                    case RptVarType.ValuesSum:
                        if (!aHelper.GetVarValuesSum(out res)) res.Values = null;
                        break;
                }
            }
            // Times are dropped whenever there are no values. For example, a failed average query
            // leaves Values null, so both lists are emptied and an empty report is built.
            if (res.Values == null || res.Values.Count == 0) { res.Times = new List<TimeInterval>(); res.Values = new List<TParameterRec>(); }
            return _CreateReportValues(res);
        }

        /// <summary>
        /// Reads stored records for the given parameters; ADeviceID and ADBType take no part in the
        /// query.
        /// </summary>
        public TViewerQueryResult_2 RequestRecords(int ADeviceID, int AAdapterID, int ADBType, List<int> AParamIDs, DateTime AStartTime, DateTime AFinishTime)
        {
            // Removes a single trailing 0 from the caller's own list, so [5, 7, 0] becomes [5, 7];
            // only the last entry is checked.
            if (AParamIDs.Count > 0 && AParamIDs[AParamIDs.Count - 1] == 0)
                AParamIDs.RemoveAt(AParamIDs.Count - 1);

            TViewerQueryResult_2 res;
            // When no parameter IDs remain, an empty result with both lists set is returned
            // without touching the database.
            if (AParamIDs.Count == 0)
                res = new TViewerQueryResult_2() { Values = new List<TParameterRec>(), RecHeaders = new List<ReplRecord2>() };
            else
                _Records_EnumValuesEx(AAdapterID, AStartTime, AFinishTime, AParamIDs, out res);
            return res;
        }

        /// <summary>
        /// Replication enumerators share one mapping: OK on success, and on failure Failed if the
        /// connection is still open, otherwise ConnectionLost, so the caller can tell a lost
        /// connection from a failed query.
        /// </summary>
        public ReplSupportResult EnumAdaptersFull_Unbuffered(int ADeviceID, out List<TDB_AdapterFullRec> AList)
        {
            ReplSupportResult res;
            if (_Adapters_EnumFull(ADeviceID, out AList))
                res = ReplSupportResult.OK;
            else if (Connected)
                res = ReplSupportResult.Failed;
            else
                res = ReplSupportResult.ConnectionLost;
            return res;
        }
        public ReplSupportResult EnumAdapters_Unbuffered(int ADeviceID, out List<TDB_AdapterRec> AList)
        {
            ReplSupportResult res;
            if (_Adapters_Enum2(ADeviceID, out AList))
                res = ReplSupportResult.OK;
            else if (Connected)
                res = ReplSupportResult.Failed;
            else
                res = ReplSupportResult.ConnectionLost;
            return res;
        }
        public ReplSupportResult EnumDevicesFull_Unbuffered(out List<TDB_DeviceFullRec> AList)
        {
            ReplSupportResult res;
            if (_Devices_Repl_EnumFull(out AList))
                res = ReplSupportResult.OK;
            else if (Connected) res = ReplSupportResult.Failed;
            else
                res = ReplSupportResult.ConnectionLost;

            return res;
        }
        public ReplSupportResult EnumDevices_Unbuffered(out List<TDB_DeviceRec> AList)
        {
            ReplSupportResult res;
            if (_Devices_Repl_Enum(out AList))
                res = ReplSupportResult.OK;
            else if (Connected)
                res = ReplSupportResult.Failed;
            else
                res = ReplSupportResult.ConnectionLost;
            return res;
        }
        public ReplSupportResult EnumParamsFull_Unbuffered(int ADeviceID, int AAdapterID, out List<TDB_ParamFullRec> AList)
        {
            ReplSupportResult res;
            if (_Params_EnumFull(ADeviceID, AAdapterID, out AList))
                res = ReplSupportResult.OK;
            else if (Connected)
                res = ReplSupportResult.Failed;
            else
                res = ReplSupportResult.ConnectionLost;
            return res;
        }
        public ReplSupportResult EnumParams_Unbuffered(int ADeviceID, int AAdapterID, out List<TDB_ParamRec> AList)
        {
            ReplSupportResult res;
            if (_Params_Enum2(ADeviceID, AAdapterID, out AList))
                res = ReplSupportResult.OK;
            else if (Connected)
                res = ReplSupportResult.Failed;
            else
                res = ReplSupportResult.ConnectionLost;
            return res;
        }
        /// <summary>
        /// MethodType 0 reads plain records capped at MaxRecCnt; any other value reads current
        /// records, where MaxRecCnt is not passed on.
        /// </summary>
        public ReplSupportResult GetDataRecords(int DeviceID, int AdapterID, int MethodType, DateTime FromTime, DateTime ToTime, int MaxRecCnt, out List<ReplRecord2> Recs)
        {
            bool Res;
            if (MethodType == 0)
                Res = _Records_Enum(AdapterID, FromTime, ToTime, MaxRecCnt, out Recs);
            else
                Res = _Cur_Records_Enum(AdapterID, FromTime, ToTime, out Recs);

            // Every failure maps to Object_or_Parent_not_Exists here, with no check of the
            // connection.
            if (Res)
                return ReplSupportResult.OK;
            else
                return ReplSupportResult.Object_or_Parent_not_Exists;
        }
        /// <summary>
        /// Returns the device as a one-element list; on failure AList stays null.
        /// </summary>
        public ReplSupportResult GetDeviceData(int ADeviceID, out List<TDB_DeviceFullRec> AList)
        {
            AList = null;
            ReplSupportResult res;
            TDB_DeviceFullRec FullRec;
            if (_Device_GetInfo(ADeviceID, out FullRec))
                res = ReplSupportResult.OK;
            else if (Connected)
                res = ReplSupportResult.Failed;
            else
                res = ReplSupportResult.ConnectionLost;
            if (res == ReplSupportResult.OK)
            {
                AList = new List<TDB_DeviceFullRec>();
                TDB_DeviceFullRec Rec = new TDB_DeviceFullRec();
                // The copy takes its ID from the argument rather than from the helper's record.
                Rec.ID = ADeviceID;
                Rec.Name = FullRec.Name;
                Rec.DevType = FullRec.DevType;
                Rec.DevTypeName = FullRec.DevTypeName;
                Rec.DevCLSID = FullRec.DevCLSID;
                Rec.DevDesc = FullRec.DevDesc;
                Rec.DevData = FullRec.DevData;
                AList.Add(Rec);
            }
            return res;
        }
        /// <summary>
        /// The record ID found by the helper is discarded, and only the time is returned.
        /// </summary>
        public ReplSupportResult GetFirstRecTime(int ADeviceID, int AAdapterID, int AMethod, out DateTime AFirstTime)
        {
            ReplSupportResult res;
            int aRecordID;
            if (_Record_GetFirst2(AAdapterID, AMethod, out aRecordID, out AFirstTime))
                res = ReplSupportResult.OK;
            else if (Connected)
                res = ReplSupportResult.Failed;
            else
                res = ReplSupportResult.ConnectionLost;
            return res;
        }
        /// <summary>
        /// Unlike GetFirstRecTime, a failure while still connected is reported as
        /// Object_or_Parent_not_Exists, not Failed.
        /// </summary>
        public ReplSupportResult GetLastRecTime(int ADeviceID, int AAdapterID, int AMethod, out DateTime ALastTime)
        {
            ReplSupportResult res;
            int aRecordID;
            if (_Record_GetLast2(AAdapterID, AMethod, out aRecordID, out ALastTime))
                res = ReplSupportResult.OK;
            else if (Connected)
                res = ReplSupportResult.Object_or_Parent_not_Exists;
            else
                res = ReplSupportResult.ConnectionLost;
            return res;
        }
        /// <summary>
        /// The whole batch is routed by its first ID alone: if it is above 0x40000000 the
        /// current-record helper is used, otherwise the plain one. The list must not be empty,
        /// because element 0 is read unguarded.
        /// </summary>
        public ReplSupportResult GetRecordsValues(List<int> ARecIDs, out List<ReplRecordData> AList)
        {
            bool Res;
            if (ARecIDs[0] > 0x40000000) Res = _Cur_Records_EnumValues(ARecIDs, out AList);
            else Res = _Records_EnumValues(ARecIDs, out AList);

            if (Res) return ReplSupportResult.OK;
            else if (Connected) return ReplSupportResult.Failed;
            else return ReplSupportResult.ConnectionLost;
        }

        public ReplSupportResult CreateAdapter(int DeviceID, string Name, string Description, int Order,
            int LogicalID, int TypeID, string TypeName, out int AdapterID)
        {
            // A helper that succeeds but returns a negative adapter ID is reported as
            // Object_or_Parent_not_Exists rather than OK.
            if (_Adapter_Repl_Add(DeviceID, Name, Description, Order, LogicalID, TypeID, TypeName, out AdapterID))
            {
                if (AdapterID >= 0) return ReplSupportResult.OK;
                else return ReplSupportResult.Object_or_Parent_not_Exists;
            }
            else if (Connected) return ReplSupportResult.Failed;
            else return ReplSupportResult.ConnectionLost;
        }
        public ReplSupportResult CreateDevice(string Name, int Type_ID, string Type_Name, string CLSID, string Description, string Data, out int DeviceID)
        {
            if (_Device_Repl_Add(Name, Type_ID, Type_Name, CLSID, Description, Data, out DeviceID))
                return ReplSupportResult.OK;
            else if (Connected)
                return ReplSupportResult.Failed;
            else
                return ReplSupportResult.ConnectionLost;
        }
        public ReplSupportResult CreateMeasures(List<CreateMeasuresEnumerator> MEnum, out List<int> Lst)
        {
            if (_Measures_Repl_Add(MEnum, out Lst))
                return ReplSupportResult.OK;
            else if (Connected)
                return ReplSupportResult.Failed;
            else return ReplSupportResult.ConnectionLost;
        }
        public ReplSupportResult CreateParams(int DeviceID, int AdapterID, List<CreateParamEnumerator> ParamEnum, out List<int> Lst)
        {
            bool aRes = _Params_Repl_Add(DeviceID, AdapterID, ParamEnum, out Lst);
            if (aRes)
            {
                return ReplSupportResult.OK;
            }
            else if (Connected)
            {
                return ReplSupportResult.Failed;
            }
            else return ReplSupportResult.ConnectionLost;
        }
        /// <summary>
        /// Method_type 0 writes plain records and any other value writes current records, matching
        /// the split in GetDataRecords.
        /// </summary>
        public ReplSupportResult CreateRecords(int AdapterID, int Method_type, List<ReplRecord2> RecEnum, out List<int> RecordIDs)
        {
            bool res;
            if (Method_type == 0)
                res = _Records_Repl_Add(AdapterID, RecEnum, out RecordIDs);
            else
                res = _Records_Cur_Repl_Add(AdapterID, RecEnum, out RecordIDs);

            if (res)
                return ReplSupportResult.OK;
            else if (Connected)
                return ReplSupportResult.Failed;
            else return ReplSupportResult.ConnectionLost;
        }
        /// <summary>
        /// As in GetRecordsValues, the first RecID above 0x40000000 decides the target for the
        /// entire batch, and RecData must hold at least one item.
        /// </summary>
        public ReplSupportResult CreateParamData(bool RewriteData, List<ReplRecordData> RecData, out List<int> Lst)
        {
            bool aRes;
            if (RecData[0].RecID > 0x40000000)
                aRes = _Records_Cur_Repl_SetValues(RewriteData, RecData, out Lst);
            else
                aRes = _Records_Repl_SetValues(RewriteData, RecData, out Lst);
            if (aRes)
                return ReplSupportResult.OK;
            else if (Connected)
                return ReplSupportResult.Failed;
            else return ReplSupportResult.ConnectionLost;
        }
        public bool ClearLog(int DeviceID, DateTime TimeFrom, DateTime TimeTo)
        {
            return _Log_Clear(DeviceID, TimeFrom, TimeTo);
        }
        /// <summary>
        /// Goes through the Devices getter, which builds the device container on first use.
        /// </summary>
        public Device CopyDevice(int aID)
        {
            return this.Devices.CopyDevice(aID);
        }

        /// <summary>
        /// Reading Jobs forces the job container into FJobs before the lookup. A missing job, or a
        /// job whose Actions getter gives null, ends with Object_or_Parent_not_Exists; otherwise
        /// the call goes on through the FActions field.
        /// </summary>
        public ReplSupportResult CreateActionWithID(int ActionID, int JobID, int DeviceID, string ActionName,
            int ActionType, bool IsEnabled, string ActionData, int ActionOrder)
        {
            if (Jobs == null)
                return ReplSupportResult.Object_or_Parent_not_Exists;

            Job aJob = FJobs.FList.ItemByID(JobID) as Job;
            if (aJob == null || aJob.Actions == null)
                return ReplSupportResult.Object_or_Parent_not_Exists;
            else
                return aJob.FActions.CreateActionWithID(ActionID, JobID, DeviceID, ActionName,
                    ActionType, IsEnabled, ActionData, ActionOrder);
        }

        public ReplSupportResult CreateAdapterWithID(int DeviceID, string Name, string Description, int Order,
            int LogicalID, int TypeID, string TypeName, int AdapterID)
        {
            // Any failure is reported as Failed, with no check for a lost connection.
            if (_AddAdapterWithID(AdapterID, DeviceID, Name, Description, Order, LogicalID, TypeID, TypeName))
                return ReplSupportResult.OK;
            else
                return ReplSupportResult.Failed;
        }
        public ReplSupportResult CreateDeviceWithID(int DeviceID, string Name, int TypeID, string TypeName, string CLSID, string Description, string Data)
        {
            // Reading Devices here builds FDevices when Storage is set, which the next line needs.
            if (this.Devices == null)
                return ReplSupportResult.Object_or_Parent_not_Exists;
            else
                return this.FDevices.CreateDeviceWithID(DeviceID, Name, TypeID, TypeName, CLSID, Description, Data);
        }

        public ReplSupportResult CreateJobWithID(int JobID, string JobName, bool IsEnabled, int StartMode,
            DateTime StartTime, DateTime OffsetTime, DateTime MaxExecTime, string JobOptions)
        {
            if (Jobs == null)
                return ReplSupportResult.Object_or_Parent_not_Exists;
            else
                return FJobs.CreateJobWithID(JobID, JobName, IsEnabled, StartMode, StartTime, OffsetTime,
                    MaxExecTime, JobOptions);
        }

        public ReplSupportResult CreateParameterWithID(int ParameterID, int AdapterID, string Name, int ValueType,
            int ParamType, int LogicalID, int ParamOrder, double Koeff, int ParamStatus, int MeasureID)
        {
            // Parameter creation with an explicit ID always passes 0 as the last argument, and it
            // reports only OK or Failed.
            if (this._AddParameterWithID(ParameterID, AdapterID, Name, ValueType, ParamType, LogicalID,
                ParamOrder, Koeff, ParamStatus, MeasureID, 0))
                return ReplSupportResult.OK;
            else
                return ReplSupportResult.Failed;
        }

        public ReplSupportResult CreateParametersWithID(int AdapterID, List<TDB_ParamRecExt> Params, out int[] ParamIDs)
        {
            List<int> aParamIDs = new List<int>();
            bool Res;
            // The out list replaces the empty one created above, and its contents are copied to
            // ParamIDs even when the call fails.
            Res = this._AddParametersWithID(AdapterID, Params, out aParamIDs);
            ParamIDs = aParamIDs.ToArray();
            if (Res)
                return ReplSupportResult.OK;
            else if (this.Connected)
                return ReplSupportResult.Failed;
            else
                return ReplSupportResult.ConnectionLost;
        }

        /// <summary>
        /// Number of commands still waiting in the background writer's queue; 0 when no writer
        /// exists.
        /// </summary>
        public int PendingItems
        {
            get
            {
                if (FAddThread != null)
                    return FAddThread.QueueCount;
                else
                    return 0;
            }
        }

        public int CopyGroup(int srcItemID, int newParentID)
        {
            return _CopyGroup(srcItemID, newParentID);
        }
        public int DropGroup(int GroupID)
        {
            // The helper's boolean outcome becomes 1 for success and 0 for failure.
            return _DropGroup(GroupID) ? 1 : 0;
        }
        public int GetGroupDevices(int GroupID, out int[] DeviceIDs)
        {
            return _GetGroupDevices(GroupID, out DeviceIDs);
        }
        public Int16 GetGroupInfo(int GroupID, out TGrInfo groupInfo)
        {
            // Only GroupID is set before the lookup; the helper fills the rest through ref, and
            // the result is 1 or 0 as Int16.
            groupInfo = new TGrInfo();
            groupInfo.GroupID = GroupID;
            return (Int16)(_GetGroupInfo(ref groupInfo) ? 1 : 0);
        }
        public Int16 SetGroupInfo(ref TGrInfo groupInfo)
        {
            return (Int16)(_SetGroupInfo(ref groupInfo) ? 1 : 0);
        }
        public Int32 GetGroupItems(Int32 GroupID, out Byte[] items)
        {
            // The helper writes into the stream and may replace it through ref; the final stream's
            // full contents become the returned bytes, and the helper's integer result is passed
            // through unchanged.
            MemoryStream stream = new MemoryStream();
            var res = _GetGroupItems(GroupID, ref stream);
            items = stream.ToArray();
            return res;
        }
        public int GetGroupItemsCount(int GroupID)
        {
            return _GetGroupItemsCount(GroupID);
        }
    }
}
