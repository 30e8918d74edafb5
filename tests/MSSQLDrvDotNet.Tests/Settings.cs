using System;
using System.Data;
using System.Text;
using MSSQLDrvDotNet;
using Xunit;

namespace MSSQLDrvDotNet.Tests
{
    /// <summary>
    /// The test MariaDB that scripts/test.sh starts, and settings texts in the form ConfigX writes.
    /// </summary>
    public static class TestDb
    {
        public static string Port => Environment.GetEnvironmentVariable("MSSQLDRV_TEST_PORT") ?? "3306";

        public static string Encrypt(string APassword)
        {
            CryptoEngine ce = new CryptoEngine();
            ce.InClearBytes = Encoding.Default.GetBytes(APassword);
            Assert.True(ce.Encrypt());
            return Encoding.Default.GetString(ce.CryptedBytes);
        }

        /// <summary>A password whose cipher text holds a '\r' (its third byte).</summary>
        public const string CrPassword = "s3nret";

        public static string MySqlSettings(string APassword = "drv", string ACompression = "0")
        {
            return "ServerName=127.0.0.1\r\nPortNumber=" + Port + "\r\nUserName=drv\r\nPassword=" + Encrypt(APassword) +
                "\r\nDBName=power\r\nAutorizationType=0\r\nCompression=" + ACompression;
        }
    }

    public class SettingsTests
    {
        [Fact]
        public void MySqlSettingsGiveAnOpeningConnection()
        {
            var csb = StorageNet.SqlStringBySettings(TestDb.MySqlSettings(), ServerTypes.MySQL);
            Assert.Equal("drv", csb["password"]);
            Assert.Equal("127.0.0.1", csb["server"]);
            Assert.Equal("power", csb["database"]);
            using (IDbConnection conn = StorageNet.CreateConnection(ServerTypes.MySQL, csb.ConnectionString))
            {
                conn.Open();
                Assert.Equal(ConnectionState.Open, conn.State);
            }
            // A user name with a domain, a dot and a hyphen, and a cipher text with a '\r', are read whole.
            string pw = TestDb.CrPassword;
            csb = StorageNet.SqlStringBySettings(TestDb.MySqlSettings(pw).Replace("UserName=drv", "UserName=CORP\\drv.op-1"), ServerTypes.MySQL);
            Assert.Equal(("CORP\\drv.op-1", pw), (csb["user id"], csb["password"]));
        }
    }
}
