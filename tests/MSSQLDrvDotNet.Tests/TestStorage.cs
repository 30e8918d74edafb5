using System;
using System.Data;
using System.Data.Common;
using MSSQLDrvDotNet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MSSQLDrvDotNet.Tests
{
    /// <summary>
    /// The MySQL driver as LogON leaves it after its licence check: connected from a settings
    /// text, the user found and the password compared, a log session started and a writer thread
    /// running. The licence check itself stays in force (see LogONTests); tests begin behind it.
    /// </summary>
    public class TestStorage : StorageMySQL, IDisposable
    {
        static TestStorage()
        {
            HostInstall.RegisterDeviceTypes();
        }

        public TestStorage(string ALogin = "admin", string APassword = "")
        {
            string settings = TestDb.MySqlSettings();
            DbConnectionStringBuilder csb = SqlStringBySettings(settings, SType, 30);
            IDbConnection conn = CreateConnection(SType, csb.ConnectionString);
            conn.Open();
            Storage = conn;
            _connectString = csb.ConnectionString;
            User user = Users.ByLogin(ALogin);
            Assert.NotNull(user);
            Assert.Equal(APassword, user.Password);
            Assert.True(_Log_StartSession(user.Login, user.Password, Environment.MachineName, "tests"));
            AddThread = new TThread(this);
            _login = ALogin;
            _pass = APassword;
            _settings = settings;
        }

        public int SessionID => FCurSessionID;

        /// <summary>Runs a scalar query on the test database, for checks the driver has no reader for.</summary>
        public object Scalar(string ASql)
        {
            using (IDbCommand cmd = NewCommand(ASql))
                return cmd.ExecuteScalar();
        }

        public void Dispose()
        {
            LogOFF();
        }
    }
}
