/*
 * One device record held in memory, with FInfo mirroring its stored row and ID -1 marking a device
 * not yet stored. Refresh reloads the row. Update inserts a new device before writing its details,
 * and Drop deletes it. The log and parameter groups are built on first access and refreshed
 * together with the device.
 */
using System;

namespace MSSQLDrvDotNet
{
  public class Device : DataObject
  {
    private Devices FDevices;
    private Log FLog;
    public TDB_DeviceFullRec FInfo;
    public bool FCreatingNew;
    private ParameterGroups FParameterGroups;

    public override String Name
    {
      get { return FInfo.Name; }
      set
      {
        FInfo.Name = value;
      }
    }

    public Device(StorageNet AStorage, Devices ADevices, int AID) : base(AStorage, AID)
    {
      FDevices = ADevices;
      FID = AID;
      // With ID -1, Refresh returns false without calling storage, so a new device keeps whatever
      // FInfo was set by hand.
      FCreatingNew = FID == -1;
      Refresh();
    }

    public override bool Refresh()
    {
      bool RetVal = false;
      if (FCreatingNew) return RetVal;

      // On a failed read the text fields are blanked, so the getters return empty strings instead
      // of old values.
      RetVal = Storage._Device_GetInfo(FID, out FInfo);
      if (!RetVal)
      {
        FInfo.Name="";
        FInfo.DevTypeName = "";
        FInfo.DevCLSID = "";
        FInfo.DevDesc = "";
        FInfo.DevData = "";
      }
      // Child objects are refreshed only if they were already created through their getters.
      if (FParameterGroups != null)
      {
        FParameterGroups.Refresh();
      }
      if (FLog != null) FLog.Refresh();
      return RetVal;
    }

    public override bool Drop()
    {
      bool RetVal;
      // A new device reports failure without a storage call, but the owning list is refreshed in
      // both cases.
      RetVal = !FCreatingNew;
      if(RetVal)
        RetVal = Storage._Device_Delete(FID);
      FDevices.Refresh();
      return RetVal;
    }

    public override bool Update()
    {
      Int32 ANewDeviceID;
      bool RetVal = true;

      // The insert call takes only name and type fields, so description and data are written by
      // the following SetInfo. On success, the list entry registered under -1 is rekeyed to the
      // new ID. The flag stays true on failure, so a later Update tries the insert again.
      if (FCreatingNew)
      {
        RetVal = Storage._Device_Add(FInfo.Name, 0, FInfo.DevTypeName, FInfo.DevCLSID, out ANewDeviceID);
        if (RetVal) 
        {
          FID = ANewDeviceID;
          FInfo.ID = FID;
          FDevices.FList.SetItemID(this, FID);
        }
        FCreatingNew = !RetVal;
      }
      if (RetVal)
        RetVal = Storage._Device_SetInfo(FInfo.ID, FInfo.Name, FInfo.DevDesc, FInfo.DevData);
      return RetVal;
    }

    /// <summary>
    /// Virtual factories let a subclass supply its own objects. The getters cast the result, so an
    /// override must return a Log, or a ParameterGroups below.
    /// </summary>
    protected virtual Object CreateLog()
    {

      return new Log(Storage, FID);
    }

    protected virtual Object CreateParameterGroups()
    {
      return new ParameterGroups(Storage, FID);
    }

    public String CLSID
    {
      get { return FInfo.DevCLSID; }
      set { FInfo.DevCLSID = value; }
    }

    public String Data
    {
      get { return FInfo.DevData; }
      set { FInfo.DevData = value; }
    }

    public String DeviceType
    {
      get { return FInfo.DevTypeName; }
      set { FInfo.DevTypeName = value; }
    }

    public String Info
    {
      get { return FInfo.DevDesc; }
      set { FInfo.DevDesc = value; }
    }

    public Log Log
    {
      get
      {
        if (FLog == null)
          FLog = (Log)this.CreateLog();
        return FLog;
      }
    }

    public ParameterGroups ParameterGroups
    {
      get
      {
        if (FParameterGroups == null)
        {
          FParameterGroups = (ParameterGroups)CreateParameterGroups();
        }
        return FParameterGroups;
      }
    }

  }//Device

}
