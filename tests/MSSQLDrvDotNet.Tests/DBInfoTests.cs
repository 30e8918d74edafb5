/*
 * Tests DBInfo against a throwaway host installation. TempInstall writes that installation with
 * HostInstall.Write into a fresh temporary folder, using TestDb's port, and deletes the folder on
 * Dispose. The tests read it back through enumAvalDBs, add, update and remove a database entry,
 * and remove Power.ini or the registry key to get the failure path. CloseMessage lets a test run
 * code that shows a message box and still go on.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using MSSQLDrvDotNet;
using Xunit;

namespace MSSQLDrvDotNet.Tests
{
    /// <summary>The host's installation of stubs/HostInstall.cs, written into a temporary folder.</summary>
    public sealed class TempInstall : IDisposable
    {
        /// <summary>
        /// The "N" format gives 32 hex digits without hyphens, so each instance gets a folder of
        /// its own.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "install-" + Guid.NewGuid().ToString("N"));
        public string Ini => Path.Combine(Dir, "Config", "Power.ini");
        public string SettingsFile(string AId) => Path.Combine(Dir, "Config", "Databases", AId);

        public TempInstall()
        {
            // Write also points the InstallDir registry value at Dir, so DBInfo reads this folder.
            HostInstall.Write(Dir, TestDb.Port);
        }

        /// <summary>Runs AAction and closes the message box it shows; gives the box's caption.</summary>
        public static string CloseMessage(Action AAction)
        {
            string caption = null;
            // A Windows Forms timer ticks on the UI thread, so it still fires while AAction's
            // modal box pumps messages. Each tick closes every open form, and caption keeps the
            // text of the last one. If no form opens, the caption stays null.
            Timer t = new Timer { Interval = 100 };
            t.Tick += (s, e) =>
            {
                foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
                {
                    caption = f.Text;
                    f.Close();
                }
            };
            t.Start();
            AAction();
            // Stops the ticks before returning, so later code is not closed too.
            t.Dispose();
            return caption;
        }

        public void Dispose()
        {
            Directory.Delete(Dir, true);
        }
    }

    public class DBInfoTests
    {
        [Fact]
        public void EnumAvalDBsReadsTheInstallation()
        {
            using (TempInstall inst = new TempInstall())
            {
                DBInfo[] dbs = DBInfo.enumAvalDBs();
                // The entries come back in the order HostInstall wrote them.
                Assert.Equal(HostInstall.Names, dbs.Select(d => d.Name));
                Assert.Equal(HostInstall.Ids, dbs.Select(d => d.id));
                Assert.Equal(HostInstall.Logins, dbs.Select(d => d.lastLogin));
                Assert.All(dbs, d => Assert.Equal(ServerTypes.MySQL, StorageNet.DBTypeFromGUID(d.clsid)));
                Assert.Equal(File.ReadAllText(inst.SettingsFile(dbs[1].id)), dbs[1].settings);
                Assert.Equal("drv", StorageNet.SqlStringBySettings(dbs[1].settings, ServerTypes.MySQL)["password"]);
                // lastLogin_str_index indexes the raw lines of Power.ini kept in ini_source.
                Assert.Equal("LAST_USER_LOGIN=operator", DBInfo.ini_source[dbs[1].lastLogin_str_index]);
            }
        }

        [Fact]
        public void SaveInIniAddsAndUpdatesAndRemoveInIniRemoves()
        {
            using (TempInstall inst = new TempInstall())
            {
                // Only its effect is used: the result is dropped, and DBInfo keeps static state
                // such as ini_source.
                DBInfo.enumAvalDBs();
                DBInfo db = new DBInfo { Name = "Новая", clsid = "{" + StorageNet.dbFirebird + "}", settings = "ServerName=fb\r\n", lastLogin = "u1" };
                Assert.True(db.Save_in_ini());
                Assert.Matches(@"^\{[0-9a-f-]{36}\}$", db.id);
                Assert.Equal("ServerName=fb\r\n", File.ReadAllText(inst.SettingsFile(db.id)));
                // The lines before the first blank one are the saved [Databases] list.
                Assert.Contains(db.id + "=", File.ReadAllLines(inst.Ini).TakeWhile(l => l != ""));
                DBInfo added = DBInfo.enumAvalDBs().Single(d => d.id == db.id);
                Assert.Equal(new[] { "Новая", db.clsid, "u1" }, new[] { added.Name, added.clsid, added.lastLogin });

                db.Name = "Переименованная";
                db.lastLogin = "u2";
                Assert.True(db.Save_in_ini());
                DBInfo[] dbs = DBInfo.enumAvalDBs();
                // Saving an existing id updates it in place, so the count stays at three.
                Assert.Equal(3, dbs.Length);
                Assert.Equal(new[] { "Переименованная", "u2" }, new[] { dbs[2].Name, dbs[2].lastLogin });

                Assert.True(db.Remove_in_ini());
                Assert.DoesNotContain(db.id, File.ReadAllText(inst.Ini));
                // Saving, reading and removing meet in the installation's one settings folder.
                Assert.False(File.Exists(inst.SettingsFile(db.id)));
                Assert.Equal(new[] { "Databases" }, Directory.GetDirectories(Path.GetDirectoryName(inst.Ini)).Select(Path.GetFileName));
                Assert.Equal(HostInstall.Ids, DBInfo.enumAvalDBs().Select(d => d.id));
                // A second removal finds nothing and reports false.
                Assert.False(db.Remove_in_ini());
            }
        }

        [Fact]
        public void MissingInstallOrPowerIniGiveNull()
        {
            using (TempInstall inst = new TempInstall())
            {
                File.Delete(inst.Ini);
                Assert.Equal("Ошибка!", TempInstall.CloseMessage(() => Assert.Null(DBInfo.enumAvalDBs())));
                Registry.LocalMachine.DeleteSubKeyTree(@"Software\НТЦ Zendevio\Энергоресурсы");
                // Without the registry key, the install path is an empty string.
                Assert.Equal("", DBInfo.get_install_dir_path());
                Assert.Equal("Ошибка!", TempInstall.CloseMessage(() => Assert.Null(DBInfo.enumAvalDBs())));
            }
        }
    }
}
