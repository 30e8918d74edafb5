/*
 * Lists the parameters of one group within a device. Refresh registers IDs and identifiers with
 * null objects, and CreateParameter adds a record in storage and lists the built object.
 */
using System;
using System.Collections.Generic;

namespace MSSQLDrvDotNet
{
	public class Parameters:RootContainer
	{

		int FDeviceID;
		int FAdapterID;

		public Parameters (StorageNet AStorage, int ADeviceID, int AAdapterID):base(AStorage)
		{
			FDeviceID=ADeviceID;
			FAdapterID=AAdapterID;
			Refresh();
		}

		protected override Object CreateItemObj(int AID)
		{
			return new Parameter(Storage,AID);
		}

		/// <summary>
		/// The list is cleared first, so a failed enumeration leaves it empty and returns false.
		/// </summary>
		public override bool Refresh()
		{
			FList.Clear();
			List<T2Int> IDs;
			bool Res=Storage._Params_Enum(FDeviceID,FAdapterID,out IDs);
			if(Res)
			{
				for(int c=0;c<IDs.Count;c++) FList.Add(null,IDs[c].ID,IDs[c].Identifier);
			}
			return Res;
		}

		public Parameter ByID(int aID)
		{
			return FList.ItemByID(aID) as Parameter;
		}

		public Parameter ByIdentifier(int aIdentifier)
		{
			return FList.ItemByIdentifier(aIdentifier) as Parameter;
		}

		public Parameter ByIndex(int aIndex)
		{
			return FList.ItemByIdx(aIndex) as Parameter;
		}

		public int Count
		{
			get {return FList.Count;}
		}

		/// <summary>
		/// The identifier listed comes from the new Parameter's own Refresh, so it is -1 if that
		/// read fails. Returns null if the add fails.
		/// </summary>
		public Parameter CreateParameter()
		{
			int	newID;
			Parameter newObj=null;
			if(Storage._Param_Add(FDeviceID, FAdapterID, out newID))
			{
				newObj=(Parameter)CreateItemObj(newID);
				FList.Add(newObj,newID,newObj.Identifier);
			}
			return newObj;
		}
	}
}
