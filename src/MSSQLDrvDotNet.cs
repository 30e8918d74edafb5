/*
 * Shared contracts: a child-creation delegate, enumerator structs for parameters and measures,
 * database and server type codes, COM storage and notifier interfaces, and enums and records for
 * values, replication records, report variables and permissions. Nothing here runs; the explicit
 * enum values matter whenever an enum is cast to or from int.
 */
using System;
using System.Windows.Forms;
using System.Data;
using System.Runtime.InteropServices;
using System.IO.Compression;

namespace MSSQLDrvDotNet
{
	/// <summary>
	/// Takes an int ID and returns an untyped object, so the caller must cast the result.
	/// </summary>
	public delegate object CreateChildEventHandler( int ID );

    public struct CreateMeasuresEnumerator
	{
        public int    Identifier;
        public bool   IsDefault;
        public bool   IsMultiplier;
        public double Koeff;
        public int    MeasureID;
        public string Name;
        public int    ParamID;
	}

    public struct CreateParamEnumerator
	{
        public int            ID;
        public int            LogicalID;
        public int            MeasureID;
        public double         Mul_Koeff;
        public string         Name;
        public int            Order;
        public ParamType      ParamType;
        public int            Status;
        public ValueType      ValueType;
        public double         OverloadValue;
	}

    public enum DBTypes
    {
        DBKeyMSSQLCode    = 875,
	    DBKeyMySQLCode    = 880,
        DBKeyFirebirdCode = 840,
        DBKeyOracleCode   = 890,
        DBKeyMSSQLNetCode = 810,
        DBKeyMySQLNetCode = 820,
        DBKeyOracleNetCode= 830
    }

    /// <summary>
    /// lastLogin and Name each have a matching int _str_index property; Name_str_index is get-only,
    /// unlike lastLogin_str_index.
    /// </summary>
    public interface IDBInfo
    {
        string clsid { get; set; }
        string id { get; set; }
        string lastLogin { get; set; }
        int lastLogin_str_index { get; set; }
        string lastPass { get; set; }
        string Name { get; set; }
        int Name_str_index { get; }
        string settings { get; set; }
    };

    /// <summary>
    /// IUnknown-based COM interface with a fixed GUID, so its method order and signatures form its
    /// binary layout and must not be reordered.
    /// </summary>
    [TypeLibType((System.Int16) 0x0100)]
    [Guid("031E0D81-E6DD-48E7-A412-39C8BF0824DB")]
    [InterfaceType( (short)(ComInterfaceType.InterfaceIsIUnknown) )]    
    public interface INotifier
    {
        void SetInfo( object aData );

        object GetInfo();
    }

    /// <summary>
    /// COM-visible with a fixed GUID; gives callers the server type, the IDbConnection and the
    /// connection string, all read-only.
    /// </summary>
    [ComVisible(true)]
    [Guid("DC61A523-2E43-420C-B42F-481F8D319BEF")]
    public interface IStorageNet
    {
        ServerTypes SType { get; }
        IDbConnection Storage { get; }
        string connStr { get; }
    }

    public enum JobStartMode
    {
        Immediate = 0, Time = 1, Period = 2, Weekly = 3, Monthly = 4
    }

    public enum LogONResult
    {
        OK = 0, UnableOpenStorage = 1, UserIncorrect = 2, OldVersion = 3, ServerNotFound = 4
    }

    public struct ParamEnhValue
    {
        /// <summary>
        /// IsNull is a short, not a bool, so tests compare it with zero.
        /// </summary>
        public short  IsNull;
        public double Value;
    }

    public enum ParamType
    {
        Abstract = 0, Current = 1, Integral = 2, Differential = 3, Average = 4, None = 5
    }

    public enum ParamValueType
    {
	    None = 0, Integer = 1, Float = 2, BitMask = 3, Date = 4
    }

    public struct ReplRecord2
    {
        public int        ID;
        public int        RecIndex;
        public int        Status;
        public System.DateTime RecTime;
    }

    public struct ReplRecordData
    {
        public double MValue;
        public double Value;
        public int    ParamID;
        public int    RecID;
    }

    public enum ReplSupportResult
    {
        OK = 0, Failed = 1, ConnectionLost = 2, Object_or_Parent_not_Exists = 3
    }

    public enum RptVarType
    {
        Value = 0, Average = 1, Delta = 2, OR = 3, ValueAtBegin = 4, Derivative = 5, ValuesSum = 6
    }

    /// <summary>
    /// Each value equals a DBTypes code: casting ServerTypes.MSSQL (810) to DBTypes yields
    /// DBKeyMSSQLNetCode and Firebird (840) yields DBKeyFirebirdCode, while 875, 880 and 890 have
    /// no ServerTypes counterpart.
    /// </summary>
    public enum ServerTypes
    {
        Firebird = 840, MSSQL = 810, MySQL = 820, Oracle = 830
    }

    public struct T2Int
    {
        public int ID;
        public int Identifier;
    }

    public enum TRecordCompareType
    {
        Equal = 0, EqualOrMore = 1, More = 2, Less = 3
    }

    public enum TRecordOutermostDirection
    {
        Last = 0, First = 1
    }

    public enum UserPermission
    {
        Administrator = 0, Manager = 1, User = 2
    }
}
