/*
 * Stand-in for the host program's installer ("Энергоресурсы"), which is not here. It leaves what the
 * driver reads from the host's installation:
 * - HKLM\Software\НТЦ Zendevio\Энергоресурсы, value InstallDir (DBInfo.get_install_dir_path);
 * - HKLM\Software\BridaVex\Энергоресурсы\Power devices objects: one value per registered device
 *   type, its name and CLSID text (PowerSoftKey.EnumRegDevs; Devices cannot be built without it);
 * - <InstallDir>/Config/Power.ini in windows-1251: a [Databases] section and one section per
 *   database, and <InstallDir>/Config/Databases/{guid} with that database's settings text as ConfigX
 *   writes it, pointing at the loopback MariaDB of scripts/mariadb.sh (login drv/drv, database power).
 * Under Mono, HKLM is the folder tree of MONO_REGISTRY_PATH. example/run.sh builds this file with mcs
 * and runs "HostInstall.exe DIR PORT" (ConfigX needs a display); the tests compile it in and call Write.
 */
using System.IO;
using System.Text;
using Microsoft.Win32;
using MSSQLDrvDotNet;

public static class HostInstall
{
    public static readonly string[] Ids = { "{C4A05F11-6324-4CB7-8BE3-A2181CFC467F}", "{60520C0C-33C7-4E8A-B9CB-6B9B5D7C913A}" };
    public static readonly string[] Names = { "Энергоресурсы", "Энергоресурсы, сжатие" };
    public static readonly string[] Logins = { "admin", "operator" };

    public static void Main(string[] AArgs)
    {
        Write(AArgs[0], AArgs[1]);
    }

    public const string CounterCLSID = "{5B0E0B64-3F4C-4E8B-9D0A-6C1F2B7A9E01}";

    // The registered device types; Devices cannot be built without them.
    public static void RegisterDeviceTypes()
    {
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"Software\BridaVex\Энергоресурсы\Power devices objects"))
            k.SetValue("Counter", CounterCLSID);
    }

    public static void Write(string ADir, string APort)
    {
        using (RegistryKey k = Registry.LocalMachine.CreateSubKey(@"Software\НТЦ Zendevio\Энергоресурсы"))
            k.SetValue("InstallDir", ADir);
        RegisterDeviceTypes();
        string config = Path.Combine(ADir, "Config");
        Directory.CreateDirectory(Path.Combine(config, "Databases"));
        IniFile ini = new IniFile();
        IniFile.IniSection list = ini.AddSection("Databases");
        for (int i = 0; i < Ids.Length; i++)
        {
            list.AddKey(Ids[i]);
            IniFile.IniSection db = ini.AddSection(Ids[i]);
            db.AddKey("Name_Database").Value = Names[i];
            db.AddKey("CLSID").Value = "{" + StorageNet.dbMySQL + "}";
            db.AddKey("LAST_USER_LOGIN").Value = Logins[i];
            ConfigX cx = new ConfigX(ServerTypes.MySQL);
            cx.Settings = "ServerName=127.0.0.1\r\nPortNumber=" + APort + "\r\nUserName=drv\r\nDBName=power\r\nCompression=" + i;
            cx.Controls["tbPassword"].Text = "drv";
            File.WriteAllText(Path.Combine(config, "Databases", Ids[i]), cx.Settings, Encoding.GetEncoding("windows-1251"));
        }
        ini.Save(Path.Combine(config, "Power.ini"));
    }
}
