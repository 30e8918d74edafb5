/*
 * Wraps one stored parameter record. Its fields are loaded by ID on construction and on Refresh,
 * changed in memory through the properties, and written back only by Update. The unit list is
 * created on first access and is refreshed together with the parameter once it exists.
 */
using System;
namespace MSSQLDrvDotNet
{
	public class Parameter:DataObject
	{
		private int FOrder;
		private int FStatus;
		private int FIdentifier;

		internal int FMeasureID;

		private ParamValueType FValueType;
		private ParamType FParamType;
		private bool FIsLocked;
		private double FMulKoeff;
		private double FOverloadValue;

		private string FName;
		private Measures FMeasures;

		public Parameter(StorageNet AStorage, int AID)
			: base(AStorage, AID)
		{
			Refresh();
		}

		/// <summary>
		/// Fills every field from _Param_GetInfo. If that call fails, the fields are reset to
		/// placeholders (empty name, -1 for IDs and order, factor 1) rather than keeping old data,
		/// and the result tells the caller which case applied.
		/// </summary>
		public override bool Refresh()
		{
			TDB_ParamRecExt ParamInfo;
			bool Res;

			Res=Storage._Param_GetInfo(this.ID,out ParamInfo);
			if(Res)
			{
				this.FName=ParamInfo.Name;
				this.FParamType=ParamInfo.ParamType;
				FValueType=ParamInfo.ValueType;
				FStatus=ParamInfo.Status;
				FOrder=ParamInfo.Order;
				FMeasureID=ParamInfo.MeasureID;
				// IsLocked becomes true in both branches; no lock state is read from the record
				// here.
				FIsLocked=true;
				FMulKoeff=ParamInfo.MulKoeff;
				FIdentifier=ParamInfo.Identifier;
				FOverloadValue=ParamInfo.OverloadValue;
			}
			else
			{
				this.FName="";
				this.FParamType=MSSQLDrvDotNet.ParamType.Abstract;
				FValueType=ParamValueType.None;
				FStatus=-1;
				FOrder=-1;
				FMeasureID=-1;
				FIsLocked=true;
				FMulKoeff=1;
				FIdentifier=-1;
				FOverloadValue=0;
			}
			if(FMeasures!=null)
				FMeasures.Refresh();
			return Res;
		}

		/// <summary>
		/// Deletes the record, then re-reads the same ID so the fields show what storage now
		/// returns. The result reports only the delete.
		/// </summary>
		public override bool Drop()
		{
			bool Res;
			Res=Storage._Param_Delete(this.ID);
			Refresh();
			return Res;
		}

		/// <summary>
		/// Sends every field, including IsLocked, in one call; the setters alone change only this
		/// object.
		/// </summary>
		public override bool Update()
		{
			return Storage._Param_SetInfo(this.ID,FName,FParamType,FValueType,FStatus,FOrder,FMeasureID,FIsLocked,FMulKoeff,FIdentifier, FOverloadValue);
		}

		/// <summary>
		/// The Measures getter casts this result, so an override must return a Measures or a
		/// subclass of it.
		/// </summary>
		protected virtual object CreateMeasures()
		{
			return new Measures(this.Storage,this.FID,this);
		}

		public int Order 
		{
			get {return FOrder;}
			set {FOrder=value;}
		}

		public int Status
		{
			get {return FStatus;}
			set {FStatus=value;}
		}

		public ParamValueType ValueType
		{
			get {return FValueType;}
			set {FValueType=value;}
		}

		public ParamType ParamType
		{
			get {return FParamType;}
			set {FParamType=value;}
		}

		public Measures Measures
		{
			get 
			{
				if(FMeasures==null)
					FMeasures=(Measures)CreateMeasures();
				return FMeasures;
			}
		}

		public bool IsLocked
		{
			get {return FIsLocked;}
			set {FIsLocked=value;}
		}

		public double MulKoeff
		{
			get {return FMulKoeff;}
			set {FMulKoeff=value;}
		}

		public int Identifier
		{
			get {return FIdentifier;}
			set {FIdentifier=value;}
		}

		public override string Name
		{
			get {return FName;}
			set {FName=value;}
		}

		public double OverloadValue
		{
			get { return FOverloadValue; }
			set { FOverloadValue=value; }
		}
	}
}
