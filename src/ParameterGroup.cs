/*
 * Represents one parameter group of a device, loading its descriptive fields by device and group
 * ID and saving them with Update. The container list holds GroupDatabase objects keyed by database
 * type, created on demand by GetDatabase. AddRecord routes an incoming record to the matching
 * database and queues it on the storage's add thread. The parameter collection is built on first
 * access and refreshed with the group.
 */
using System;

namespace MSSQLDrvDotNet
{
	public class ParameterGroup:RootContainer
	{
		protected int FDeviceID;
		protected int FID;
		protected int FOrder;
		protected int FIdentifier;

		string FInfo;
		string FName;
		bool FIsLocked;
		Parameters FParameters;

		public ParameterGroup (StorageNet AStorage, int ADeviceID, int AGroupID):base(AStorage)
		{
			FDeviceID=ADeviceID;
			this.FID=AGroupID;
			Refresh();
		}

		/// <summary>
		/// A failed _Adapter_GetInfo resets the fields to placeholders. IsLocked ends up false in
		/// either case.
		/// </summary>
		public override bool Refresh()
		{
			TDB_AdapterRec2 _AdapterInfo;
			bool Res;

			Res=Storage._Adapter_GetInfo(FDeviceID, FID, out _AdapterInfo);
			if(Res)
			{
				FInfo=_AdapterInfo.Desc;
				this.FName=_AdapterInfo.Name;
				this.FOrder=_AdapterInfo.Order;
				this.FIsLocked=false;
				this.FIdentifier=_AdapterInfo.LogicalID;
			}
			else
			{
				this.FInfo="";
				this.FName="";
				this.FOrder=-1;
				this.FIsLocked=false;
				FIdentifier=-1;
			}
			if(FParameters!=null) FParameters.Refresh();
			return Res;
		}

		protected override object CreateItemObj(int aDatabaseType)
		{
			return new GroupDatabase(this.Storage,this.FDeviceID,FID,aDatabaseType);
		}

		protected virtual object CreateParameters()
		{
			return new Parameters(this.Storage,this.FDeviceID,this.FID);
		}

		/// <summary>
		/// The record must be an array of at least 7 elements whose element 2 is a boxed int giving
		/// the database type; another boxed type makes the cast throw. The count is increased
		/// before queueing, so with no AddThread the record is counted but not queued.
		/// </summary>
		public void AddRecord(object ARecordBlock)
		{
			Array RecordData=(Array)ARecordBlock;
			if(RecordData.Length < 7) return;
			GroupDatabase Db=this.GetDatabase((int)(RecordData.GetValue(2)));
			if(Db==null || !Db.CheckRecordCount()) return;
			Db.FCnt++;
			if(this.Storage.AddThread != null)
				Storage.AddThread.AddItem(this, RecordData);
		}

		/// <summary>
		/// ClearToDate is an OLE Automation date; a value of 0 or less sends a default DateTime
		/// instead. Only the group ID is passed.
		/// </summary>
		public void DropRecords(double ClearToDate, int AStopEvent)
		{ 
			Storage._Records_Delete(FID,ClearToDate>0 ? DateTime.FromOADate(ClearToDate) : new DateTime());
		}

		/// <summary>
		/// Registers a new database under its type on the first request, so later calls for that
		/// type return the same object.
		/// </summary>
		public GroupDatabase GetDatabase(int aDatabaseType)
		{
			GroupDatabase groupDatabase=FList.ItemByID(aDatabaseType) as GroupDatabase;
			if(groupDatabase==null)
			{
				groupDatabase=(GroupDatabase)CreateItemObj(aDatabaseType);
				FList.Add(groupDatabase,aDatabaseType);
			}
			return groupDatabase;
		}

		public int Identifier
		{
			get {return FIdentifier;}
			set {FIdentifier=value;}
		}

		public string Info
		{
			get {return FInfo;}
			set {FInfo=value;}
		}

		public bool IsLocked
		{
			get {return FIsLocked;}
			set {FIsLocked=value;}
		}

		public int Order
		{
			get {return FOrder;}
			set {FOrder=value;}
		}

		public Parameters Parameters
		{
			get 
			{
				if(FParameters==null)
					FParameters=(Parameters)CreateParameters();
				return FParameters;
			}
		}

		public bool Drop()
		{
			bool Res;
			Res=Storage._Adapter_Delete(this.FID);
			Refresh();
			return Res;
		}

		public int ID
		{
			get {return FID;}
		}

		public string Name
		{
			get {return FName;}
			set {FName=value;}
		}

		/// <summary>
		/// IsLocked is not among the saved fields.
		/// </summary>
		public bool Update()
		{
			return Storage._Adapter_SetInfo(FDeviceID, FID, FName, FInfo, FOrder, FIdentifier);
		}
	}
}
