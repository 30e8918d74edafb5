/*
 * Settings panel for one SQL server type. The constructor checks the licence, picks the default
 * port and decides which inputs are shown or enabled. The Settings property turns the controls
 * into CRLF-separated key=value lines, with the password encrypted, and parses such text back into
 * the controls. Every editing control is wired to tbServer_TextChanged, which raises IsChanged.
 * The Settings setter clears IsChanged after loading, so only later user edits count as changes.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace MSSQLDrvDotNet
{
  public partial class ConfigX : UserControl
  {
    /// <summary>
    /// Set in the constructor from the licensed component's "SQL network version" flag: false when
    /// the flag is set, true when it is not. It is left false when the licence check does not reach
    /// the component.
    /// </summary>
    bool LocalVer;
    /// <summary>
    /// Fixed at construction. It drives the default port, the licence component ID, which
    /// checkboxes show, how DBName is parsed and whether Compression is written.
    /// </summary>
    protected ServerTypes _sType;
    /// <summary>
    /// Необходимо для получения порта сервера по умолчанию. Определение происходит в конкретных конфигурационных полях конкретных типов
    /// </summary>
    /// <returns></returns>
    protected int GetPortNumber()
    {
      // Any type not listed falls through to 1433, the same default as MSSQL.
      switch(_sType)
      {
        case ServerTypes.MSSQL: return 1433;
        case ServerTypes.MySQL: return 3306;
        case ServerTypes.Oracle: return 1521;
        case ServerTypes.Firebird: return 3050;
      }
      //дефолтное значение
      return 1433;
    }

    /// <summary>
    /// Set true by any edit through the wired handler and reset to false only by the Settings
    /// setter.
    /// </summary>
    public bool IsChanged { get; private set; } = false;

    public ConfigX() : this(ServerTypes.MSSQL)
    {
    }

    public ConfigX(ServerTypes type)
    {
      // Controls must exist before the code below touches them. Setting nPortNumber.Value from 0
      // to the default port fires ValueChanged, so a new panel reports IsChanged true until
      // Settings is assigned.
      InitializeComponent();

      _sType = type;

      // Проверка регистрации
      PowerDistributeInfo PDInfo = new PowerDistributeInfo();
      // Licence chain: with no notify interface the warning shows. A key with no soft limit hides
      // it. Otherwise the component for this server type must be present in the key.
      if (PDInfo.NotifyIntf == null)
        LReg.Visible = true;
      else
      {
        if (PDInfo.Key.NoSoftLimit)
          LReg.Visible = false;
        else
        {
          // The component ID is chosen per server type, and an unknown type uses the MSSQL one.
          SoftSupportComponents spsC = PDInfo.Key.IncludedCompsByID(
            _sType == ServerTypes.MSSQL ? 810 :
            _sType == ServerTypes.MySQL ? 820 :
            _sType == ServerTypes.Oracle? 830 :
            _sType == ServerTypes.Firebird? 840 : 810);
          if (spsC == null)
            LReg.Visible = true;
          else
          {
            if (spsC["SQL network version"])
              LocalVer = false;
            else
              LocalVer = true;
            LReg.Visible = false;
          }
        }
      }
      // The text and port inputs follow the warning and are disabled while it shows. The
      // checkboxes are handled separately below.
      tbDBName.Enabled = !LReg.Visible;
      tbPassword.Enabled = !LReg.Visible;
      tbServer.Enabled = !LReg.Visible;
      tbUser.Enabled = !LReg.Visible;
      nPortNumber.Enabled = !LReg.Visible;

      // Windows authentication is offered only for MSSQL.
      cbWinAuth.Visible = _sType == ServerTypes.MSSQL;

      nPortNumber.Value = GetPortNumber();

      // For Firebird, the database name box also stretches with the panel's right edge.
      if (_sType == ServerTypes.Firebird)
        tbDBName.Anchor |= AnchorStyles.Right;

      // The compression option appears only for MySQL, and only when the module is registered.
      cbCompression.Visible = !LReg.Visible && _sType == ServerTypes.MySQL;

    }
#region COM Registration

    // This function trims HKEY_CLASSES_ROOT from the 
    // string for use with the Registry.ClassesRoot.OpenSubKey.
    private static String TrimClassesRoot(String key)
    {
      return (key.Replace("HKEY_CLASSES_ROOT\\", ""));
    }

    /// <summary>
    /// Called during COM registration with a key such as HKEY_CLASSES_ROOT\CLSID\{guid}. The added
    /// "Control" subkey marks the class as an ActiveX control for COM hosts.
    /// </summary>
    [ComRegisterFunction]
    public static void RegisterClass(string key)
    {
      // Strip off HKEY_CLASSES_ROOT\ from the passed key as I don't need it
      using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(TrimClassesRoot(key), true))
      {
        // Open the CLSID\{guid} key for write access
        // And create the Control Key
        RegistryKey ctrl = k.CreateSubKey("Control");
        ctrl.Close();
      }
    }

    [ComUnregisterFunction]
    public static void UnregisterClass(string key)
    {
      using (RegistryKey k = Registry.ClassesRoot.OpenSubKey(TrimClassesRoot(key), true))
      {
        // Passing false means no exception is thrown if the subkey is already gone.
        k.DeleteSubKey("Control", false);
      }
    }

#endregion

    /// <summary>
    /// The getter yields, for example,
    /// "ServerName=srv\r\nPortNumber=1433\r\nUserName=sa\r\nPassword=&lt;cipher&gt;\r\nDBName=base\r\nAutorizationType=0\r\n".
    /// MySQL adds a final Compression line with no CRLF.
    /// </summary>
    public String Settings
    {
      get
      {
        string ret = "";
        ret += "ServerName=" + tbServer.Text + "\r\n";
        ret += "PortNumber=" + nPortNumber.Text + "\r\n";
        ret += "UserName=" + tbUser.Text + "\r\n";
        CryptoEngine ce = new CryptoEngine();
        ce.InClearBytes = Encoding.Default.GetBytes(tbPassword.Text);
        string crypted = "";
        // If encryption fails, the Password value is written empty. Cipher bytes become text
        // through the system default code page, and the setter reverses this with the same
        // encoding.
        if (ce.Encrypt())
          crypted = Encoding.Default.GetString(ce.CryptedBytes);
        ret += "Password=" + crypted + "\r\n";
        ret += "DBName=" + tbDBName.Text + "\r\n";
        ret += "AutorizationType=" + (cbWinAuth.Checked ? "1" : "0") + "\r\n";
        if (_sType == ServerTypes.MySQL)
          ret += "Compression=" + (cbCompression.Checked ? "1" : "0");
        return ret;
      }
      set
      {
        string s = value;
        if (s == null) return;
        // \S*\b takes non-whitespace up to the last word boundary, e.g. "ServerName=host\inst\r\n"
        // gives "host\inst". A missing key gives an empty string.
        Match m = Regex.Match(s, @"(\bServerName=(?<server>\S*\b)){1}", RegexOptions.IgnoreCase);
        tbServer.Text = m.Groups["server"].ToString();

        m = Regex.Match(s, @"(\bPortNumber=(?<port>\w*\b)){1}", RegexOptions.IgnoreCase);
        // A missing or zero port is replaced by the type default, e.g. "PortNumber=0" on a MySQL
        // panel ends as 3306.
        nPortNumber.Value = String.IsNullOrEmpty(m.Groups["port"].ToString()) ? 0 : Int32.Parse(m.Groups["port"].ToString());
        if (nPortNumber.Value == 0 || String.IsNullOrEmpty(nPortNumber.Text))
          nPortNumber.Value = GetPortNumber();

        // The user name runs to the end of its line, so "DOMAIN\user.name" stays whole.
        m = Regex.Match(s, @"(\bUserName=(?<user>[^\r\n]*)){1}", RegexOptions.IgnoreCase);
        tbUser.Text = m.Groups["user"].ToString();

        m = Regex.Match(s, @"(\bAutorizationType=(?<auth>\w*\b)){1}", RegexOptions.IgnoreCase);
        // Windows authentication is checked only when the value is exactly "1".
        cbWinAuth.Checked = (m.Groups["auth"].Success && m.Groups["auth"].Value == "1");

        // The password is cut out by position: from after the 9 characters of "Password=" up to
        // the CRLF that starts the next "Key=" line. This keeps any character the cipher text
        // contains, a lone '\r' too. With no Password key, or a failed decryption, the box keeps
        // its previous text.
        m = Regex.Match(s, @"\bPassword=", RegexOptions.IgnoreCase);
        if (m.Length > 0)
        {
          char[] crchars = s.Substring(m.Index + 9, Regex.Match(s.Substring(m.Index + 9), @"\r\n\w+=").Index).ToCharArray();
          byte[] bytes = Encoding.Default.GetBytes(crchars);
          CryptoEngine ce = new CryptoEngine();
          ce.CryptedBytes = bytes;
          if (ce.Decrypt())
            tbPassword.Text = Encoding.Default.GetString(ce.InClearBytes);
        }

        // для файерберда имя БД может содержать '\r'
        if (_sType == ServerTypes.Firebird)
          m = Regex.Match(s, @"(\bDBName=(?<db>.*)\r\n){1}", RegexOptions.IgnoreCase);
        else
          m = Regex.Match(s, @"(\bDBName=(?<db>\w*\b)){1}", RegexOptions.IgnoreCase);
        // The Firebird pattern takes everything up to CRLF. The others take only letters, digits
        // and underscores, so "DBName=my-db" yields "my" unless the type is Firebird.
        tbDBName.Text = m.Groups["db"].ToString();

        if (_sType == ServerTypes.MySQL)
        {
          m = Regex.Match(s, @"(\bCompression=(?<comp>\w*\b)){1}", RegexOptions.IgnoreCase);
          // Compression is read only for MySQL; other types leave the checkbox untouched.
          cbCompression.Checked = (m.Groups["comp"].Success && m.Groups["comp"].Value == "1");
        }

        // This must come last, because each assignment above fires tbServer_TextChanged and sets
        // the flag.
        IsChanged = false;
      }
    }
    #region Обработка событий
    private void cbWinAuth_CheckedChanged(object sender, EventArgs e)
    {
      lUser.Visible = lPass.Visible = tbPassword.Visible = tbUser.Visible = !cbWinAuth.Checked;
    }

    private void tbServer_TextChanged(object sender, EventArgs e)
    {
      IsChanged = true;
    }

    #endregion
   }
}
