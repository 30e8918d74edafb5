/*
 * Lists the parameter groups of one device. Refresh registers each group's ID and identifier with
 * a null object. CreateParameterGroupByID adds the group in storage and puts the built object in
 * the list.
 */
using System;
using System.Collections.Generic;

namespace MSSQLDrvDotNet
{
	public class ParameterGroups: RootContainer
	{
		protected int FDeviceID;

		public ParameterGroups(StorageNet AStorage, int ADeviceID):base(AStorage)
		{
			FDeviceID=ADeviceID;
			Refresh();
		}

		protected override Object CreateItemObj(int AID)
		{
			return new ParameterGroup(this.Storage,FDeviceID,AID);
		}

		public override bool Refresh()
		{
			FList.Clear();
			List<T2Int> IDs=Storage._Adapters_Enum(FDeviceID);
			for(int c=0;c<IDs.Count;c++) FList.Add(null,IDs[c].ID,IDs[c].Identifier);
			return true;
		}

		public ParameterGroup ByID(int aID)
		{
			return FList.ItemByID(aID) as ParameterGroup;
		}

		public ParameterGroup ByIdentifier(int aIdentifier)
		{
			return FList.ItemByIdentifier(aIdentifier) as ParameterGroup;
		}

		public ParameterGroup ByIndex(int aIndex)
		{
			return FList.ItemByIdx(aIndex) as ParameterGroup;
		}

		public int Count
		{
			get {return FList.Count;}
		}

		/// <summary>
		/// Requests the current count as the new number; for example, with 3 groups listed it asks
		/// for 3.
		/// </summary>
		public ParameterGroup CreateParameterGroup()
		{
			return CreateParameterGroupByID(FList.Count);
		}

		/// <summary>
		/// aID is sent to storage and kept as the list identifier, while the ID that storage
		/// assigns becomes the key. Returns null if the add fails.
		/// </summary>
		public ParameterGroup CreateParameterGroupByID(int aID)
		{
			int	newID;
			ParameterGroup newObj=null;
			if(Storage._Adapter_Add(FDeviceID, aID, out newID))
			{
				newObj=(ParameterGroup)CreateItemObj(newID);
				FList.Add(newObj,newID,aID);
			}
			return newObj;
		}
	}
}
