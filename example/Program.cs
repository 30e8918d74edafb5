/*
 * The host's part, no more. It reads the databases of the host's installation, shows the login
 * dialog over them, creates the driver class of the chosen database's CLSID, logs on with the typed
 * user and password and the database's settings, prints the answer and keeps the last login.
 * With --config it shows the settings panel of the chosen database's server type instead, and on OK
 * stores the edited settings back. Started by example/run.sh.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MSSQLDrvDotNet;

static class Program
{
    [STAThread]
    static int Main(string[] AArgs)
    {
        DBInfo[] dbs = DBInfo.enumAvalDBs();
        if (dbs == null)
            return 1;
        using (LoginF login = new LoginF(dbs, 0, dbs[0].lastLogin))
        {
            if (login.ShowDialog() != DialogResult.OK)
                return 0;
            DBInfo db = dbs[login.GetDBIndex()];
            ServerTypes type = StorageNet.DBTypeFromGUID(db.clsid);
            if (AArgs.Contains("--config"))
                return Configure(db, type);
            StorageNet drv;
            switch (type)
            {
                case ServerTypes.MySQL: drv = new StorageMySQL(); break;
                case ServerTypes.Oracle: drv = new StorageOracle(); break;
                case ServerTypes.Firebird: drv = new StorageFirebird(); break;
                default: drv = new StorageMSSQL(); break;
            }
            Console.WriteLine(db.Name + ": LogON(" + login.GetUser() + ") = " + drv.LogON(login.GetUser(), login.GetPass(), db.settings));
            drv.LogOFF();
            login.save_last_login(DBInfo.ini_file_path, login.GetUser());
        }
        return 0;
    }

    static int Configure(DBInfo ADb, ServerTypes AType)
    {
        ConfigX cx = new ConfigX(AType) { Dock = DockStyle.Fill };
        Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
        using (Form f = new Form { Text = ADb.Name + " (" + AType + ")", ClientSize = new System.Drawing.Size(330, 240), AcceptButton = ok })
        {
            f.Controls.Add(cx);
            f.Controls.Add(ok);
            cx.Settings = ADb.settings;
            if (f.ShowDialog() != DialogResult.OK)
                return 0;
            ADb.settings = cx.Settings;
            bool saved = ADb.Save_in_ini() && ADb.Save_Settings();
            Console.WriteLine(ADb.Name + ": settings " + (saved ? "stored" : "not stored") + (cx.IsChanged ? " (edited)" : " (unchanged)"));
            return saved ? 0 : 1;
        }
    }
}
