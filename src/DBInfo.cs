/*
 * Reads the database list of an installed desktop program from its Power.ini and writes entries
 * back to it. enumAvalDBs finds the install directory in the registry and caches the INI path, its
 * lines and the Config directory in static fields. It then splits the lines into records that
 * begin with a [{...}] header and turns each record into a DBInfo, loading the settings text from
 * the Databases file named by its id. Save_Settings, Save_in_ini and Remove_in_ini depend on that
 * cached state, so enumAvalDBs must run first. The two INI methods rebuild the file through
 * IniFile and then reload the cache.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Win32;
using System.Text.RegularExpressions;
using System.IO;
using System.Data;

namespace MSSQLDrvDotNet
{
    /// <summary>
    /// Объект для работы с информацией о подключаемых БД
    /// </summary>
    public class DBInfo : IDBInfo
    {
        #region [ constructor ]
        /// <summary>
        /// конструктор для базового класса с установкой параметров по умолчанию
        /// </summary>
        public DBInfo()
        {
            // These defaults remain when a record lacks a value. In the index fields, -1 means the
            // matching line was not found.
            this.id = "";
            this.lastLogin = "Administrator";
            this.Name = "БД без имени";
            this.lastPass = "";
            this.settings = "";
            this.clsid = "";

            this.lastLogin_str_index = -1;
            this._Name_str_index = -1;
            this.Pass_str_index = -1;
        }
        #region static functions
        /// <summary>
        /// Преобразует значение объекта в int
        /// </summary>
        /// <param name="o">Входящий объект</param>
        /// <returns>Целочисленное значение</returns>
        public static int ObjectToInt(object o)
        {
            // Null, DBNull and any value that fails conversion all give -1, so a stored -1 cannot
            // be told apart from a failure.
            try
            {
                if (o == null || o == DBNull.Value) 
                    return -1;

                if (o is System.Data.OracleClient.OracleNumber)
                    return (int)((System.Data.OracleClient.OracleNumber)o).Value;

                return Convert.ToInt32(o);
            }
            catch (Exception)
            {
                return -1;
            }
        }
        public static string get_com_object_name_by_CLSID(string CLSID)
        {
            // An unregistered class, or one without a ProgId key, gives "".
            using (RegistryKey CRoot = Registry.ClassesRoot.OpenSubKey("CLSID"))
            using (RegistryKey icr = CRoot?.OpenSubKey(CLSID))
            using (RegistryKey rk_progID = icr?.OpenSubKey("ProgId"))
            {
                // The name is the default value of HKEY_CLASSES_ROOT\CLSID\<clsid>\ProgId. Any key
                // along that chain may be missing, which is why each open is null-conditional.
                string progID = Convert.ToString(rk_progID?.GetValue(""));
                return progID;
            }
        }
        public static object get_com_object_by_CLSID(string CLSID)
        {
            // The string must parse as a GUID, or the Guid constructor throws before any type
            // lookup.
            Type t = Type.GetTypeFromCLSID(new Guid(CLSID));
            return Activator.CreateInstance(t);
        }
        #endregion
        #endregion

        #region [ public fields ]
        int _lastLogin_str_index;
        /// <summary>
        /// Index of the LAST_USER_LOGIN line within ini_source, taken by proceed_base_record from
        /// the record keys, or -1 when absent.
        /// </summary>
        public int lastLogin_str_index
        {
            get
            {
                return _lastLogin_str_index;
            }
            set
            {
                _lastLogin_str_index = value;
            }
        }
        /// <summary>
        /// Index of the Name_Database line within ini_source, or -1. It is read-only to callers and
        /// is filled through the protected field.
        /// </summary>
        public int Name_str_index
        {
            get
            {
                return _Name_str_index;
            }
        }
        /// <summary>
        /// Set by enumAvalDBs once Power.ini is found; Save_in_ini and Remove_in_ini write back to
        /// this path.
        /// </summary>
        public static string ini_file_path { get; set; }
        /// <summary>
        /// Cached lines of Power.ini, from which both INI methods rebuild the file before saving.
        /// </summary>
        private static List<string> _ini_source;
        public static List<string> ini_source
        {
            get
            {
                return _ini_source;
            }
        }
        #endregion

        #region [ private fields ]
        private string _id;
        private string _name;
        private string _clsid;
        private string _lastLogin;
        private string _lastPass;
        private string _settings;
        #endregion

        #region [ property ]
        public string id
        {
            get
            {
                return _id;
            }
            set
            {
                _id = value;
            }
        }

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                _name = value;
            }
        }
        public string lastLogin
        {
            get
            {
                return _lastLogin;
            }
            set
            {
                _lastLogin = value;
            }
        }
        public string lastPass
        {
            get
            {
                return _lastPass;
            }
            set
            {
                _lastPass = value;
            }
        }
        public string settings
        {
            get
            {
                return _settings;
            }
            set
            {
                _settings = value;
            }
        }
        public string clsid
        {
            get
            {
                return _clsid;
            }
            set
            {
                _clsid = value;
            }
        }

        protected int _Name_str_index;
        private int Pass_str_index;
        #endregion

        /// <summary>
        /// Config directory with a trailing backslash, set by enumAvalDBs and shared by the
        /// settings-file paths of every instance.
        /// </summary>
        private static string configDir;

        /// <summary>
        /// Возвращает информацию о доступных БД в массиве
        /// </summary>
        /// <returns>Массив объектов с информацией о БД</returns>
        public static DBInfo[] enumAvalDBs()
        {
            List<DBInfo> list_DBInfo = new List<DBInfo>();

            // The install path comes back with a trailing separator, so appending Config\\ forms a
            // subdirectory path.
            string program_Path = get_install_dir_path();

            // Each failed step shows a warning box and returns null, and an empty result list also
            // gives null, so callers must handle null.
            if (String.Equals(program_Path, "") == true || Directory.Exists(program_Path) == false)
            {
                System.Windows.Forms.MessageBox.Show("Путь директории инсталяции программы \"Энергоресурсы\" не получен \n или директории не существует.", "Ошибка!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return null;
            }

            configDir = program_Path + "Config\\";

            if (Directory.Exists(configDir) == false)
            {
                System.Windows.Forms.MessageBox.Show("Не найдена директория Config программы \"Энергоресурсы\"!", "Ошибка!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return null;
            }

            string conf_file = configDir + "Power.ini";

            if (File.Exists(conf_file) == false)
            {
                System.Windows.Forms.MessageBox.Show("Не найден файл Power.ini!", "Ошибка!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return null;
            }

            ini_file_path = conf_file;

            List<string> fileSource = open_file_as_text(conf_file);
            _ini_source = fileSource;

            if (fileSource == null)
            {
                System.Windows.Forms.MessageBox.Show("Ошибка при чтении файла Power.ini!", "Ошибка!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return null;
            }

            List<SortedList<int, string>> records = get_bases_records(fileSource);

            if (records == null)
            {
                System.Windows.Forms.MessageBox.Show("Ошибка при обработке записей о базах данных!", "Ошибка!", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                return null;
            }

            foreach (SortedList<int, string> record in records)
            {
                DBInfo dBInfo = new DBInfo();

                proceed_base_record(record, ref dBInfo, configDir);

                // A header without the closing }] leaves id empty, and such records are skipped
                // along with records that have no CLSID line.
                if (String.IsNullOrEmpty(dBInfo.clsid) == true ||
                    String.IsNullOrEmpty(dBInfo.id) == true)
                    continue;

                list_DBInfo.Add(dBInfo);
            }

            if (list_DBInfo.Count == 0)
                return null;

            DBInfo[] rslt_array = new DBInfo[list_DBInfo.Count];
            for(int i = 0; i < list_DBInfo.Count; i++)
                rslt_array[i] = list_DBInfo[i];

            return rslt_array;
        }

        /// <summary>
        /// Читает строки файла в список строк
        /// </summary>
        /// <param name="file_path">Путь файла</param>
        /// <returns>Список строк</returns>
        private static List<string> open_file_as_text(string file_path)
        {
            // A missing file gives an empty list. Lines are decoded as Windows-1251, and read
            // errors are not caught here.
            if (File.Exists(file_path) == false)
                return new List<string>();

            string[] lines = File.ReadAllLines(file_path, Encoding.GetEncoding("windows-1251"));
            List<string> rslt_list = new List<string>();
            rslt_list.InsertRange(0, lines);
            return rslt_list;
        }

        /// <summary>
        /// Возвращает массив аоследовательностей с записями о базах данных
        /// </summary>
        /// <param name="source">Исходный массив с содержимым файла *.ini</param>
        /// <returns>Массив последовательностей записей</returns>
        private static List<SortedList<int, string>> get_bases_records(List<string> source)
        {
            if (source == null)
                return new List<SortedList<int, string>>();

            List<SortedList<int, string>> records = new List<SortedList<int, string>>();

            for (int i = 0; i < source.Count;i++)
            {
                string line_i = source[i];
                // Only a line beginning with [{ opens a record. Lines before the first header are
                // ignored.
                if (Regex.Match(line_i, @"^\[\{").Success)
                {
                    SortedList<int,string> base_record = new SortedList<int, string>();
                    // Keys are line indexes in source, later stored as Name_str_index and
                    // lastLogin_str_index.
                    base_record.Add(i,line_i);
                    i++;
                    // A header on the last line ends its record with no lines.
                    line_i = i < source.Count ? source[i] : "";
                    // Collection stops at a line starting with { or [{. Empty lines are dropped,
                    // but other section headers and their keys inside the run are kept.
                    while (!Regex.Match(line_i, @"^(\[)?\{").Success)
                    {
                        if (String.Equals(line_i, "") == false)
                            base_record.Add(i, line_i);

                        i++;
                        if (i > (source.Count - 1)) 
                        {
                            break;
                        }
                        line_i = source[i];
                    }
                    records.Add(base_record);
                    i--;
                }
            }

            return records;
        }

        /// <summary>
        /// Обрабатывает записи о базах данных, читая конфигурационные файлы
        /// и получая информацию об объектах СОМ
        /// </summary>
        private static void proceed_base_record(SortedList<int, string> br, ref DBInfo rec, string confDir)
        {
            for (int j = 0; j < br.Count; j++)
            {
                string SourceString = br.Values[j];

                // A full-line [{...}] header becomes the id with its braces restored, so [{12}]
                // gives {12}. That id also names the settings file read from the Databases
                // directory.
                Match m_base = Regex.Match(SourceString, @"(^\[\{)(?<base>(.+))(\}\]$)",RegexOptions.IgnoreCase);
                if (m_base.Success)
                {
                    rec.id = "{" + m_base.Groups["base"].ToString() + "}";
                    rec.settings = open_file_as_string(confDir + "\\Databases\\" + rec.id);

                    continue;
                }

                // The key patterns match case-insensitively at a word boundary anywhere in the
                // line. The first matching pattern wins for a line, and a repeated key overwrites
                // the earlier value.
                Match m_name = Regex.Match(SourceString, @"(\bName_Database=)(?<name>(.*$))", RegexOptions.IgnoreCase);
                if (m_name.Success)
                {
                    rec.Name = m_name.Groups["name"].ToString();
                    rec._Name_str_index = br.Keys[j];
                    continue;
                }

                Match m_CLSID = Regex.Match(SourceString, @"(\bCLSID=)(?<CLSID>(.*$))", RegexOptions.IgnoreCase);
                if (m_CLSID.Success)
                {
                    string CLSID = m_CLSID.Groups["CLSID"].ToString();
                    // Only the CLSID is trimmed of surrounding whitespace; the other values keep
                    // everything after the equals sign.
                    CLSID = Regex.Replace(CLSID, @"(^\s+)|(\s+$)", "");
                    rec.clsid = CLSID;
                    continue;
                }

                Match m_lastUL = Regex.Match(SourceString, @"(\bLAST_USER_LOGIN=)(?<lul>(.*$))", RegexOptions.IgnoreCase);
                if (m_lastUL.Success)
                {
                    rec.lastLogin = m_lastUL.Groups["lul"].ToString();
                    rec.lastLogin_str_index = br.Keys[j];
                    continue;
                }

                Match m_lastPass = Regex.Match(SourceString, @"(\bLAST_USER_PASS=)(?<lPass>(.*$))", RegexOptions.IgnoreCase);
                if (m_lastPass.Success)
                {
                    rec.lastPass = m_lastPass.Groups["lPass"].ToString();
                    continue;
                }
            }
        }

        /// <summary>
        /// Читает содержимое файла и возвращает его как строку
        /// </summary>
        /// <param name="file_path">Путь файла</param>
        /// <returns>Строка</returns>
        private static string open_file_as_string(string file_path)
        {
            // A missing settings file gives an empty settings string rather than an error.
            if (File.Exists(file_path) == false)
                return "";

            return File.ReadAllText(file_path, Encoding.GetEncoding("windows-1251"));
        }

        /// <summary>
        /// Получает  путь установки программы "Энергоресурсов" из реестра
        /// </summary>
        /// <returns>Путь</returns>
        public static string get_install_dir_path()
        {
            RegistryKey rk;
            string program_Path = "";

            // Returns an empty string when the key or its InstallDir value is missing, since
            // Convert.ToString turns a null value into an empty string.
            rk = Registry.LocalMachine.OpenSubKey("Software\\НТЦ Zendevio\\Энергоресурсы");

            // Если ключ не существует, то клиент не
            // инсталлирован:
            if (rk != null)
            {
                program_Path = Convert.ToString(rk.GetValue("InstallDir"));
                // A separator is appended only to a nonempty path that lacks one, so D:\Prog
                // becomes D:\Prog\ while D:\Prog\ stays as it is.
                if(program_Path != "" && Regex.Match(program_Path,@"[\\/]$").Success == false)
                    program_Path += "\\";
                rk.Close();
            }

            return program_Path;
        }

        /// <summary>
        /// Сохраняет настройки подключения для класса
        /// </summary>
        public bool Save_Settings()
        {
            try
            {
                // The path builds on configDir, so enumAvalDBs must have set it. The directory is
                // created on demand, and any IO error returns false.
                if (Directory.Exists(configDir + "\\Databases\\") == false)
                    Directory.CreateDirectory(configDir + "\\Databases\\");
                // The file is named by the id, braces included, and is overwritten with the
                // settings text in Windows-1251.
                File.WriteAllText(configDir + "\\Databases\\" + this.id,settings , Encoding.GetEncoding("windows-1251"));
            }
            catch
            {
                return false;
            }
            return true;
        }
        public bool Save_in_ini()
        {
            // Needs the path and lines cached by enumAvalDBs, plus a CLSID for a new section to
            // store.
            if (ini_source == null || String.IsNullOrEmpty(ini_file_path) == true ||
                String.IsNullOrEmpty(clsid) == true)
                return false;

            IniFile file = new IniFile();
            // The file is rebuilt from the cached lines rather than reread, so each save starts
            // from the content loaded by enumAvalDBs or by the reload after the last save.
            file.Load(string.Join("\r\n", ini_source.ToArray()));

            if (String.IsNullOrEmpty(this.id) == true)
            {
                // A new id uses GUID format B, which is enclosed in braces, so it reads back
                // through the [{...}] header pattern. It stays on the object even if a later step
                // fails.
                id = System.Guid.NewGuid().ToString("B");
            }

            IniFile.IniSection section_base = file.GetSection(this.id);
            if (section_base == null)
            {
                // The settings file is written first, so if that write fails the INI file is left
                // unchanged.
                if (!this.Save_Settings())
                    return false;
                IniFile.IniSection section_Databases = file.GetSection("Databases");
                // Registers the id in the Databases section, reusing an existing key of that name.
                IniFile.IniSection.IniKey ikey = section_Databases.GetKey(this.id) ??
                                                 section_Databases.AddKey(this.id);
                // Создаем новую секцию для базы данных
                section_base = file.AddSection(id);
                // Заполняем данные
                ikey = section_base.AddKey("Name_Database");
                ikey.Value = this.Name;
                ikey = section_base.AddKey("CLSID");
                ikey.Value = this.clsid;
                ikey = section_base.AddKey("LAST_USER_LOGIN");
                ikey.Value = this.lastLogin; 
            }
            else
            {
                // For an existing section only the name and last login are updated; the CLSID and
                // settings file keep their stored values.
                IniFile.IniSection.IniKey ikey = section_base.GetKey("Name_Database") ??
                   section_base.AddKey("Name_Database");
                ikey.Value = this.Name;
                ikey = section_base.GetKey("LAST_USER_LOGIN") ??
                   section_base.AddKey("LAST_USER_LOGIN");
                ikey.Value = this.lastLogin;

            }
            file.Save(ini_file_path);

            // Обновляем закешированные данные
            _ini_source = open_file_as_text(ini_file_path);   
            return true;
        }
        /// <summary>
        /// Удаляем запись о бд в файле Power.ini
        /// </summary>
        public bool Remove_in_ini()
        {
            // A CLSID is required here too, although removal does not read it.
            if (ini_source == null || String.IsNullOrEmpty(ini_file_path) == true ||
                                      String.IsNullOrEmpty(clsid) == true)
                                 return false;

            IniFile file = new IniFile();
            file.Load(string.Join("\r\n", ini_source.ToArray()));
        
            // Without an id there is no section to find, so the call returns false.
            if (String.IsNullOrEmpty(this.id) == true)
            {               
                return false;
            }

            IniFile.IniSection section_base = file.GetSection(this.id);
            if (section_base == null)
            {                
                return false;
            }
            else
            {
                // удаляем секцию с записью о базе данных
                file.RemoveSection(section_base);
                // Удаляем ключ о регистрации
                IniFile.IniSection section_Databases = file.GetSection("Databases");
                // The Databases registration is removed only if present. The settings file is
                // deleted before the INI file is saved.
                IniFile.IniSection.IniKey ikey = section_Databases.GetKey(this.id);
                if (ikey != null)
                    section_Databases.RemoveKey(ikey);
                // Удаляем файл настроек
                File.Delete(configDir + "\\Databases\\" + this.id);
            }
            file.Save(ini_file_path);

            // Обновляем закешированные данные
            _ini_source = open_file_as_text(ini_file_path);
        
            return true;
        }

        public override string ToString()
        {
            // String conversion yields Name, which is either the database name from the INI or the
            // constructor default.
            return this.Name;
        }
    }
}
