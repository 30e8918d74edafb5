/*
 * Drives LoginF over the databases that DBInfo.enumAvalDBs reads while a TempInstall is alive,
 * checking what the dialog shows and what it returns. The database box lists HostInstall.Names.
 * Choosing a database refills the user box and switches the proposed user to that database's last
 * login. Unreachable settings leave the user list empty, and save_last_login rewrites the ini file
 * only when the user differs from the stored one.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using MSSQLDrvDotNet;
using Xunit;

namespace MSSQLDrvDotNet.Tests
{
    /// <summary>The login dialog over the databases of the stand-in installation.</summary>
    public class LoginFTests
    {
        /// <summary>
        /// The control named usernameTextBox is cast to ComboBox so its items can be read as
        /// strings; the cast throws if the control is of another kind.
        /// </summary>
        static string[] Users(LoginF AForm) => ((ComboBox)AForm.Controls["usernameTextBox"]).Items.Cast<string>().ToArray();

        /// <summary>Hands a typed character to the control as the window system does (WM_CHAR).</summary>
        static void Type(Control AControl, char AKey)
        {
            // Reading Handle creates the window if it has none yet; the character code travels in
            // wParam and lParam is zero.
            object[] args = { Message.Create(AControl.Handle, 0x0102, (IntPtr)AKey, IntPtr.Zero) };
            // WndProc is protected, so reflection calls it directly; the key reaches the control's
            // own handling without a message loop or keyboard focus.
            typeof(Control).GetMethod("WndProc", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(AControl, args);
        }

        [Fact]
        public void TheDialogListsTheDatabasesAndTheChosenDatabasesUsers()
        {
            using (new TempInstall())
            {
                DBInfo[] dbs = DBInfo.enumAvalDBs();
                using (LoginF f = new LoginF(dbs, 0, dbs[0].lastLogin))
                {
                    Assert.Equal(HostInstall.Names, f.data_bases_box.Items.Cast<string>());
                    Assert.Equal("admin", f.GetUser());
                    Assert.Contains("admin", Users(f));
                    f.data_bases_box.SelectedIndex = 1;
                    Assert.Equal(1, f.GetDBIndex());
                    Assert.Equal("operator", f.GetUser());
                    // A key typed into the database box is discarded and the chosen database stays.
                    Type(f.data_bases_box, 'x');
                    // The index and the text are compared as one tuple, so both must still show
                    // database 1.
                    Assert.Equal((1, HostInstall.Names[1]), (f.GetDBIndex(), f.data_bases_box.Text));
                    Assert.Contains("admin", Users(f));
                    f.Controls["usernameTextBox"].Text = " admin ";
                    f.passwordTextBox.Text = " pw ";
                    // GetUser and GetPass trim the boxes: " admin " gives admin and " pw " gives
                    // pw.
                    Assert.Equal("admin", f.GetUser());
                    Assert.Equal("pw", f.GetPass());
                }
            }
        }

        [Fact]
        public void AnUnreachableDatabaseLeavesTheUserListEmpty()
        {
            using (new TempInstall())
            {
                DBInfo[] dbs = DBInfo.enumAvalDBs();
                dbs[0].settings = "";
                // Database 0 gets no settings and database 1 points at port 1, so neither can be
                // reached.
                dbs[1].settings = dbs[1].settings.Replace("PortNumber=" + TestDb.Port, "PortNumber=1");
                using (LoginF f = new LoginF(dbs, 0, ""))
                {
                    Assert.Empty(Users(f));
                    // Switching to database 1 must make CloseMessage return a non-null result, and
                    // the user list stays empty afterwards.
                    Assert.NotNull(TempInstall.CloseMessage(() => f.data_bases_box.SelectedIndex = 1));
                    Assert.Empty(Users(f));
                    Assert.Equal("operator", f.GetUser());
                }
            }
        }

        [Fact]
        public void SaveLastLoginRewritesTheLineOnlyWhenChanged()
        {
            using (TempInstall inst = new TempInstall())
            {
                DBInfo[] dbs = DBInfo.enumAvalDBs();
                // Without settings the dialog connects to nothing; only the file matters here.
                foreach (DBInfo db in dbs)
                    db.settings = "";
                using (LoginF f = new LoginF(dbs, 1, "operator"))
                {
                    DateTime old = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    File.SetLastWriteTimeUtc(inst.Ini, old);
                    f.save_last_login(DBInfo.ini_file_path, "operator");
                    // Saving the user already on the line leaves the write time at the value set
                    // just before, so the file was not rewritten.
                    Assert.Equal(old, File.GetLastWriteTimeUtc(inst.Ini));
                    f.save_last_login(DBInfo.ini_file_path, "admin");
                    Assert.Equal("LAST_USER_LOGIN=admin", DBInfo.ini_source[dbs[1].lastLogin_str_index]);
                    DBInfo[] read = DBInfo.enumAvalDBs();
                    Assert.Equal(HostInstall.Names, read.Select(d => d.Name));
                    // Database 0 already had admin, and the dialog, opened on database 1, saved
                    // admin to that database's line.
                    Assert.Equal(new[] { "admin", "admin" }, read.Select(d => d.lastLogin));
                }
            }
        }
    }
}
