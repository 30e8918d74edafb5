using System;
using System.Windows.Forms;
using Microsoft.Win32;
using MSSQLDrvDotNet;
using Xunit;

namespace MSSQLDrvDotNet.Tests
{
    /// <summary>The settings panel: its settings text per server type, the licence warning and its COM registration.</summary>
    public class ConfigXTests
    {
        /// <summary>Shows the panel in a form, since a control reports Visible only while its parents are shown.</summary>
        static Form Shown(ConfigX ACfg)
        {
            Form f = new Form();
            f.Controls.Add(ACfg);
            f.Show();
            return f;
        }

        [Theory]
        // MySQL ends with the Compression line; the password goes through the cipher, and the user
        // name keeps its domain, dot and hyphen.
        [InlineData(ServerTypes.MySQL, "ServerName=db.local\r\nPortNumber=3307\r\nUserName=CORP\\drv.op-1\r\nPassword={pw}\r\nDBName=power\r\nAutorizationType=0\r\nCompression=1", null)]
        // Firebird's DBName runs up to CRLF, backslashes and spaces included.
        [InlineData(ServerTypes.Firebird, "ServerName=fb\r\nPortNumber=3051\r\nUserName=SYSDBA\r\nPassword={pw}\r\nDBName=C:\\Data\\my base.fdb\r\nAutorizationType=0\r\n", null)]
        // A zero or missing port becomes the type's default.
        [InlineData(ServerTypes.Oracle, "ServerName=ora\r\nPortNumber=0\r\nUserName=u\r\nPassword={pw}\r\nDBName=orcl\r\nAutorizationType=0\r\n",
            "ServerName=ora\r\nPortNumber=1521\r\nUserName=u\r\nPassword={pw}\r\nDBName=orcl\r\nAutorizationType=0\r\n")]
        [InlineData(ServerTypes.MSSQL, "ServerName=srv\r\nUserName=sa\r\nPassword={pw}\r\nDBName=base\r\nAutorizationType=1\r\n",
            "ServerName=srv\r\nPortNumber=1433\r\nUserName=sa\r\nPassword={pw}\r\nDBName=base\r\nAutorizationType=1\r\n")]
        public void SettingsAreWrittenAsRead(ServerTypes AType, string AText, string AWritten)
        {
            // The cipher text holds a '\r', which the password is read past.
            string plain = TestDb.CrPassword;
            string pw = TestDb.Encrypt(plain);
            Assert.Contains("\r", pw);
            string text = AText.Replace("{pw}", pw);
            using (ConfigX cx = new ConfigX(AType))
            {
                cx.Settings = text;
                Assert.False(cx.IsChanged);
                Assert.Equal(plain, cx.Controls["tbPassword"].Text);
                Assert.Equal(AWritten == null ? text : AWritten.Replace("{pw}", pw), cx.Settings);
                cx.Controls["tbDBName"].Text = "other";
                Assert.True(cx.IsChanged);
            }
        }

        [Fact]
        public void WithoutLicenceTheWarningShowsAndInputsAreDisabled()
        {
            using (ConfigX cx = new ConfigX(ServerTypes.MySQL))
            using (Shown(cx))
            {
                Assert.True(cx.Controls["LReg"].Visible);
                foreach (string name in new[] { "tbServer", "nPortNumber", "tbUser", "tbPassword", "tbDBName" })
                    Assert.False(cx.Controls[name].Enabled, name);
                Assert.False(cx.Controls["cbCompression"].Visible);
            }
        }

        [Fact]
        public void WindowsAuthenticationHidesUserAndPassword()
        {
            using (ConfigX cx = new ConfigX(ServerTypes.MSSQL))
            using (Shown(cx))
            {
                CheckBox auth = (CheckBox)cx.Controls["cbWinAuth"];
                auth.Checked = true;
                foreach (string name in new[] { "lUser", "tbUser", "lPass", "tbPassword" })
                    Assert.False(cx.Controls[name].Visible, name);
                auth.Checked = false;
                Assert.True(cx.Controls["tbUser"].Visible);
                Assert.True(cx.Controls["tbPassword"].Visible);
            }
        }

        [Fact]
        public void RegisterAddsAndUnregisterRemovesTheControlSubkey()
        {
            string clsid = @"CLSID\" + typeof(ConfigX).GUID.ToString("B");
            Registry.ClassesRoot.CreateSubKey(clsid).Close();
            try
            {
                ConfigX.RegisterClass(@"HKEY_CLASSES_ROOT\" + clsid);
                using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(clsid + @"\Control"))
                    Assert.NotNull(k);
                ConfigX.UnregisterClass(@"HKEY_CLASSES_ROOT\" + clsid);
                using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(clsid + @"\Control"))
                    Assert.Null(k);
                // Unregistering again finds no subkey and does not throw.
                ConfigX.UnregisterClass(@"HKEY_CLASSES_ROOT\" + clsid);
            }
            finally
            {
                Registry.ClassesRoot.DeleteSubKeyTree(clsid, false);
            }
        }
    }
}
