/*
 * Device list of the storage, keyed by device ID. Refresh loads the stored IDs with empty slots,
 * while CreateDevice, CreateDeviceWithID and CopyDevice add Device objects. After the list
 * changes, CheckWorkable compares the devices against the licence key's limits and stores the
 * verdict in Storage.FWorkable.
 */
using System;
using System.Collections.Generic;

namespace MSSQLDrvDotNet
{
  public class Devices : RootContainer
  {
    /// <summary>
    /// Per-type tally: the allowed range QMin..QMax and the number of devices of that type counted.
    /// </summary>
    struct EnDev
    {
      public string Name;
      public int QMin;
      public int QMax;
      public int Used;
    }

    public Devices(StorageNet AStorage) : base(AStorage)
    {
      Refresh();
    }
    
    public override bool Refresh()
    {
      List<int> rec = Storage._Devices_Enum();
      FList.Clear();
      for (int i = 0; i < rec.Count; i++)
      {
        // Only IDs are recorded here, with null items in place of Device objects.
        this.FList.Add(null, rec[i]);
      }

      CheckWorkable();

      return true;
    }
    
    protected override object CreateItemObj(int AID)
    {
      return new Device(Storage, this, AID);
    }

    internal ReplSupportResult CreateDeviceWithID(int DeviceID, String Name, int Type_ID, String Type_Name, String CLSID, String Description, String Data)
    {
      ReplSupportResult RetVal = ReplSupportResult.Failed;
      Device NewDev;
      object AItem = FList.ItemByID(DeviceID); // ищем внутри
      // If the ID is already listed as a Device, only name, description and data are rewritten;
      // type and CLSID stay as stored. OK is returned only when the storage call succeeds.
      if (AItem != null)
      {
        NewDev = AItem as Device;
        if (NewDev == null) { return RetVal; }
        if (NewDev != null)
        {
          if (Storage._Device_SetInfo(DeviceID, Name, Description, Data))
            RetVal = ReplSupportResult.OK;
          return RetVal;
        }
      }

      // The object is built after the storage insert, so it reads the stored row, and joins the
      // list only when the insert succeeds. No licence check runs on this path.
      if (Storage._Device_Add_With_ID(DeviceID, Name, Type_ID, Type_Name, CLSID, Description, Data))
      {
        NewDev = (Device)CreateItemObj(DeviceID);
        RetVal = ReplSupportResult.OK;
        FList.Add(NewDev, NewDev.ID);
      } 
      else
        NewDev = null;

      return RetVal;
    }

    internal Device CopyDevice(int aID)
    {
      Device NewDev, cDev;
      object AItem;
      Device RetVal = null;
      int NewDevID;

      AItem = FList.ItemByID(aID);
      if (AItem == null) return RetVal;
      cDev = AItem as Device;
      if (cDev == null) return RetVal;
      // Storage makes the copy. The new object takes the source's FInfo with its own ID, and
      // FCreatingNew is cleared so a later Update writes to the copied row instead of inserting.
      if (Storage._Device_Copy(cDev.ID, out NewDevID))
      {
        NewDev = (Device)CreateItemObj(NewDevID);
        if (NewDev == null) return RetVal;
        FList.Add(NewDev, NewDev.ID);

        NewDev.FInfo = cDev.FInfo;
        NewDev.FInfo.ID = NewDev.ID;
        NewDev.FCreatingNew = false;
      }
      else
        NewDev = null;

      CheckWorkable();
      return NewDev;
    }

    private void CheckWorkable()
    {
      // Starts false, and the finally block stores it on every exit, including the early returns
      // and exceptions.
      bool RetVal = false;

      PowerDistributeInfo PDInfo = new PowerDistributeInfo();
      try
      {
        if (!PDInfo.MinFuncs)
        {
          // With no device limit, or once the key's expiry date has passed, the check passes
          // without counting.
          if (PDInfo.Key.NoDeviceLimit || DateTime.Now.Date > PDInfo.KeyExpireDate.Date)
          {
            RetVal = true;
            return;
          }
          
          if (PDInfo.Key.MaxDevs > 0)
          {
            // Only the total counts here, e.g. MaxDevs 5 passes with 5 devices and fails with 6.
            RetVal = Count <= PDInfo.Key.MaxDevs;
            return;
          }

          int c = PDInfo.Key.IncludedDeviceTypesCnt;
          EnDev[] devs = new EnDev[c];
          for (int i = 0; i < devs.Length; i++)
          {
            var tp = PDInfo.Key.IncludedDeviceTypes[i];
            devs[i].Name = tp.Name;
            devs[i].Used = 0;
            // Types without a limit get 0..int.MaxValue. One invalid range (negative minimum, or
            // maximum below minimum) discards the whole table.
            if (tp.LimitNum)
            {
              devs[i].QMin = tp.Min;
              devs[i].QMax = tp.Max;
              if (tp.Min < 0 || tp.Max < tp.Min)
              {
                devs = null;
                break;
              }
            }
            else
            {
              devs[i].QMin = 0;
              devs[i].QMax = int.MaxValue;
            }
          }

          // An empty type table is treated as an error as well.
          bool fERR = devs == null || devs.Length == 0; // devices definition error (бесконечные пределы не поддерживаются)
          if (!fERR)
          {
            for (int i = 0; i < Count; i++)
            {
              string dType = ByIndex(i).DeviceType;
              int ind = -1;
              for (int j = 0; j < devs.Length; j++)
                if (devs[j].Name == dType)
                {
                  ind = j;
                  break;
                }
              // Any device whose type is not in the key fails the whole check.
              if (ind == -1)
              {
                fERR = true;
                break;
              }
              devs[ind].Used += 1;

            }

            //после перебора проверяем, попадает ли количество в лимиты
            for (int i = 0; i < devs.Length; i++)
              if (devs[i].Used < devs[i].QMin || devs[i].Used > devs[i].QMax)
              {
                // Example with limits 1..2: 1 or 2 devices of that type pass, 0 or 3 fail. A type
                // that has a minimum must reach it even if no device uses it.
                fERR = true;
                break;
              }

            RetVal = !fERR;
          }    
        }
      }
      finally
      {
        Storage.FWorkable = RetVal;
      }

    }

    public Device ByID(int aID)
    {
      Device RetVal;
      RetVal = FList.ItemByID(aID) as Device;
      return RetVal;
    }

    public Device ByIndex(int aIndex)
    {
      Device RetVal;
      RetVal = FList.ItemByIdx(aIndex) as Device;
      return RetVal;
    }

    public int Count
    {
      get { return FList.Count; }
    }

    /// <summary>
    /// The new device stays under ID -1 until its Update succeeds. The licence check already counts
    /// it.
    /// </summary>
    public Device CreateDevice()
    {
      Device NewDevice;
      NewDevice = (Device)CreateItemObj(-1);
      FList.Add(NewDevice, -1);
      CheckWorkable();
      return NewDevice;
    }

  }
}
