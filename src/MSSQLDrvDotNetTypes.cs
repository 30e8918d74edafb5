/*
 * Plain value-type records for actions, adapters, devices, jobs, measures, parameters, users,
 * groups, logs and query results; they hold data only. Several reuse the enums declared with the
 * driver, and the result records nest lists of TParameterRec, which in turn nest lists of
 * ParamEnhValue.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace MSSQLDrvDotNet
{
    public struct TDB_ActionInfo
    {
        public int DeviceID;
        public string Name;
        public bool Enabled;
        public int TypeID;
        public string Data;
        public int Order;
    }

    public struct TDB_AdapterFullRec
    {
        public int ID;
        public string Name;
        public int LogicalID;
        public int Order;
        public int TypeID;
        public string TypeName;
        public string Desc;
    }

    public struct TDB_AdapterRec
    {
        public string Name;
        public int ID;
        public int LogicalID;
    }

    public struct TDB_AdapterRec2
    {
        public string Name;
        public string Desc;
        public int Order;
        public int LogicalID;
    }

    public struct TDB_DeviceFullRec
    {
        public int ID;
        public int DevType;
        public string Name;
        public string DevTypeName;
        public string DevCLSID;
        public string DevDesc;
        public string DevData;
    }

    public struct TDB_DeviceRec
    {
        public int ID;
        public int DevType;
        public string Name;
        public string DevTypeName;
        public string DevCLSID;
    }

    /// <summary>
    /// A default instance has StartMode Immediate, since that enum member is 0, and all three
    /// DateTime fields at DateTime.MinValue.
    /// </summary>
    public struct TDB_JobInfo
    {
        public string Name;
        public bool Enabled;
        public JobStartMode StartMode;
        public DateTime StartTime;
        public DateTime OffsetTime;
        public DateTime MaxExecTime;
        public string JobOptions;
    }

    public struct TDB_MeasureRec
    {
        public int ID;
        public string Name;
        public double Koeff;
        public bool IsMultiplier;
        public bool IsDefault;
        public int Identifier;
    }

    public struct TDB_MeasureRec2
    {
        public string Name;
        public double Koeff;
        public bool IsMultiplier;
        public bool IsDefault;
        public int MeasureType;
        public int MeasureNum;
    }

    /// <summary>
    /// Measures is a reference field, so copying the struct copies only the reference and both
    /// copies share one list; in a default instance it is null until assigned, and MeasureID is a
    /// separate int beside it.
    /// </summary>
    public struct TDB_ParamFullRec
    {
        public int ID;
        public int Order;
        public int Identifier;
        public string Name;
        public ParamValueType ValueType;
        public ParamType ParamType;
        public double MulKoeff;
        public double OverloadValue;
        public int Status;
        public int MeasureID;
        public List<TDB_MeasureRec> Measures;
    }

    public struct TDB_ParamRec
    {
        public int ID;
        public int Order;
        public int Identifier;
        public string Name;
    }

    /// <summary>
    /// Holds the same scalar fields as TDB_ParamFullRec plus IsLocked, but no Measures list, so it
    /// stays a flat value with no shared reference.
    /// </summary>
    public struct TDB_ParamRecExt
    {
        public string Name;
        public ParamType ParamType;
        public ParamValueType ValueType;
        public int ID;
        public int Status;
        public int Order;
        public int MeasureID;
        public int Identifier;
        public bool IsLocked;
        public double MulKoeff;
        public double OverloadValue;
    }

    /// <summary>
    /// A default instance has Permission set to Administrator, the enum member with value 0, so
    /// code building one must set Permission explicitly to get any other level.
    /// </summary>
    public struct TDB_UserInfo
    {
        public string Login;
        public string Pwd;
        public string Name;
        public string Info;
        public UserPermission Permission;
    }

    public struct TGrInfo
    {
        public string Description;
        public int DeviceID;
        public int GroupID;
        public int GroupType;
        public string Name;
        public string Options;
        public int Order;
        public int OwnerID;
    }

    public struct TMessageLogRec
    {
        public int ID;
        public int ID_Device;
        public int Status;
        public DateTime Time;
        public string Msg;
        public bool IsDeleted;
    }

    /// <summary>
    /// One parameter's values as a list of ParamEnhValue; the list is null in a default instance
    /// and shared by copies of the struct.
    /// </summary>
    public struct TParameterRec
    {
        public int ID_Param;
        public List<ParamEnhValue> Values;
    }

    /// <summary>
    /// The only internal struct here, and it holds the class ID as a Guid, whereas TDB_DeviceRec
    /// and TDB_DeviceFullRec keep DevCLSID as a string.
    /// </summary>
    internal struct TRDDev
    {
        public string Name;
        public Guid CLSID;
    }

    /// <summary>
    /// The struct does not tie the length of Times to the lengths of the Values lists, so any
    /// alignment between them is up to the code that fills them.
    /// </summary>
    public struct TReportQueryResult
    {
        public List<TimeInterval> Times;
        public List<TParameterRec> Values;
    }

    public struct TSessionLogRec
    {
        public int ID;
        public int CompID;
        public int UserID;
        public bool Loaded;
        public bool IsDeleted;
        public bool IsFinished;
        public bool Active;
        public string CompName;
        public string UserLogin;
        public string UserName;
        public string ProgTitle;
        public DateTime StartTime;
        public DateTime FinishTime;
    }

    /// <summary>
    /// Same shape as TReportQueryResult, but with ReplRecord2 headers in place of time intervals.
    /// </summary>
    public struct TViewerQueryResult_2
    {
        public List<ReplRecord2> RecHeaders;
        public List<TParameterRec> Values;
    }

    public struct TimeInterval
    {
        public DateTime Start;
        public DateTime Finish;
    }
}
