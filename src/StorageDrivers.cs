/*
 * The driver classes that the host creates by a database's CLSID from Power.ini: one per server,
 * each carrying its server's GUID and setting the server type that every job of the driver reads.
 */
using System.Runtime.InteropServices;

namespace MSSQLDrvDotNet
{
    [ComVisible(true)]
    [Guid(StorageNet.dbMSSQL)]
    public class StorageMSSQL : StorageNet
    {
        public StorageMSSQL()
        {
            SType = ServerTypes.MSSQL;
        }
    }

    [ComVisible(true)]
    [Guid(StorageNet.dbMySQL)]
    public class StorageMySQL : StorageNet
    {
        public StorageMySQL()
        {
            SType = ServerTypes.MySQL;
        }
    }

    [ComVisible(true)]
    [Guid(StorageNet.dbOracle)]
    public class StorageOracle : StorageNet
    {
        public StorageOracle()
        {
            SType = ServerTypes.Oracle;
        }
    }

    [ComVisible(true)]
    [Guid(StorageNet.dbFirebird)]
    public class StorageFirebird : StorageNet
    {
        public StorageFirebird()
        {
            SType = ServerTypes.Firebird;
        }
    }
}
