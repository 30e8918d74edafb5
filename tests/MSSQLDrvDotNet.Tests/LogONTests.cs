using System;
using MSSQLDrvDotNet;
using Xunit;

namespace MSSQLDrvDotNet.Tests
{
    /// <summary>
    /// The driver classes the host creates by CLSID, and LogON's licence check: without the licence
    /// provider there is no key, and every server type is refused before any connection.
    /// </summary>
    public class LogONTests
    {
        [Theory]
        [InlineData(typeof(StorageMSSQL), ServerTypes.MSSQL)]
        [InlineData(typeof(StorageMySQL), ServerTypes.MySQL)]
        [InlineData(typeof(StorageOracle), ServerTypes.Oracle)]
        [InlineData(typeof(StorageFirebird), ServerTypes.Firebird)]
        public void WithoutLicenceLogONIsRefused(Type AClass, ServerTypes AType)
        {
            HostInstall.RegisterDeviceTypes();
            Assert.True(StorageNet.IsExtGuid(AClass.GUID));
            Assert.Equal(AType, StorageNet.DBTypeFromGUID(AClass.GUID.ToString("B")));
            StorageNet drv = (StorageNet)Activator.CreateInstance(AClass);
            Assert.Equal(AType, drv.SType);
            Assert.Equal(LogONResult.UnableOpenStorage, drv.LogON("admin", "", TestDb.MySqlSettings()));
            Assert.Null(drv.Storage);
        }

        [Fact]
        public void AnUnknownGuidIsNoDriverAndMapsToMSSQL()
        {
            Assert.False(StorageNet.IsExtGuid(Guid.NewGuid()));
            Assert.Equal(ServerTypes.MSSQL, StorageNet.DBTypeFromGUID(Guid.NewGuid().ToString()));
        }
    }
}
