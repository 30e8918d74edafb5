/*
 * Writes log messages tagged with one device's ID. LogRecords returns a ReplLogMessages list for a
 * start time, and the device ID is not passed to that list.
 */
namespace MSSQLDrvDotNet
{
    using System;

    public class Log : RootContainer
    {
        private int FDeviceID;

        public Log(StorageNet AStorage, int ADeviceID) : base(AStorage)
        {
            this.FDeviceID = ADeviceID;
        }

        public bool CreateLogMessage(string aMessage, string aInfo, DateTime aDateTime)
        {
            return base.Storage._Log_AddRec(this.FDeviceID, 0, aDateTime, aMessage);
        }

        public ReplLogMessages LogRecords(DateTime aDateTime)
        {
            return new ReplLogMessages(base.Storage, aDateTime);
        }
    }
}
