/*
 * Login dialog over an array of configured databases. Choosing a database fills in its last login
 * and loads the user list from that database's users table. OK and Cancel only set DialogResult.
 * After login, save_last_login writes the chosen user back to the shared configuration lines and
 * rewrites the file.
 */
using System;
using System.Data;
using System.Windows.Forms;
using System.IO;


namespace MSSQLDrvDotNet
{
  public partial class LoginF : Form
  {
    private ServerTypes _typeServer;

    public LoginF()
    {
      InitializeComponent();
    }

    public LoginF(DBInfo[] Rec, int index = 0, string login = "", ServerTypes type = ServerTypes.MSSQL)
    {
      InitializeComponent();
      // Order matters. _rec must be set before the list is filled. Setting SelectedIndex fires the
      // selection handler, which connects and loads users. A login argument is assigned last, so
      // it replaces the record's last login; an empty one keeps it.
      _rec = Rec;
      fill_login_form();
      data_bases_box.SelectedIndex = index;
      if (login != "")
        usernameTextBox.Text = login;
    }

    private void fill_login_form()
    {
      for (int i = 0; i < rec.Length; i++)
        data_bases_box.Items.Add(rec[i].Name);

      if (data_bases_box.Items.Count > 0)
      {
        // The first record's last login is filled in even before any selection.
        usernameTextBox.Text = rec[0].lastLogin;
        passwordTextBox.Select();
      }
    }

    private DBInfo[] _rec;
    public DBInfo[] rec
    {
      get { return _rec; }
      set { _rec = value; }
    }

    private void OK_Click(Object sender, EventArgs e)
    {
      DialogResult = DialogResult.OK;
    }
    private void Cancel_Click(object sender, EventArgs e)
    {

      DialogResult = DialogResult.Cancel;
    }
    private void data_bases_box_SelectedIndexChanged(object sender, EventArgs e)
    {
      usernameTextBox.Text = rec[data_bases_box.SelectedIndex].lastLogin;
      passwordTextBox.Select();

      int selIndex = data_bases_box.SelectedIndex;
      // Очистка раскрывающегося списка логинов
      usernameTextBox.Items.Clear();

      // Проверка индекса
      if (selIndex < 0 || selIndex > _rec.Length) return;

      // Заполнение раскрывающегося списка
      _typeServer = StorageNet.DBTypeFromGUID(_rec[selIndex].clsid);
      // The server type comes from the record's CLSID. When no connection string can be built from
      // its settings, the user list stays empty.
      System.Data.Common.DbConnectionStringBuilder builder = StorageNet.SqlStringBySettings(rec[data_bases_box.SelectedIndex].settings, _typeServer, 5);
      if (builder == null) return;

      IDbConnection dbConnection=StorageNet.CreateConnection(_typeServer, builder.ConnectionString);
      IDbCommand dbCommand;
      IDataReader dataReader;

      try
      {
        // If the connection fails, a message is shown and the list stays empty, but a name can
        // still be typed.
        dbConnection.Open();
      }
      catch (Exception exc)
      {
        MessageBox.Show("Невозомжно подключиться к БД: " + exc.Message);
        return;
      }
      
      // Users are read as strings from the first column of "select user_login from users". The
      // finally block closes the reader and the connection even if the query throws, and the
      // exception still propagates.
      dbCommand = StorageNet.NewCommandStat(_typeServer, dbConnection, "select user_login from users", CommandType.Text);
      dataReader = null;
      try
      {
        dataReader = dbCommand.ExecuteReader();
        while (dataReader.Read())
          usernameTextBox.Items.Add(dataReader.GetString(0));
      }
      finally
      {
        if (dataReader != null) dataReader.Close();
        dbConnection.Close();
      }

    }

    private void data_bases_box_KeyPress(object sender, KeyPressEventArgs e)
    {
      // Every key is replaced with char 0 and marked handled (Mono's box would still take char 0
      // and drop its selection), so typing is discarded and a database can be picked only from
      // the list.
      e.KeyChar = (char)( 0);
      e.Handled = true;
    }

    public Int32 GetDBIndex()
    {
      return data_bases_box.SelectedIndex;
    }

    public String GetUser()
    {
      return usernameTextBox.Text.Trim();
    }

    public String GetPass()
    {
      return passwordTextBox.Text.Trim();
    }

    public void save_last_login(String file_path, String login)
    {
      if (DBInfo.ini_source == null) return;                                      // Если файл конфигурации не был прочитан
      if (_rec[ GetDBIndex() ].lastLogin_str_index == -1) return;                 // Если не была задана настройка LAST_USER_LOGIN
      if (file_path == null) return;                                              // Если не был задан путь до файла конфигурации
      if (String.Equals(file_path, "")) return;                                   // Если был задан пустой путь до файла конфигурации
      if (_rec[GetDBIndex()].lastLogin == login) return;                          // Если последний логин такой же какой был

      // Replaces the LAST_USER_LOGIN line at the record's stored index in the shared line list.
      // The whole list is then written back in windows-1251. The index comes from the current
      // selection, so the dialog's selection must still be the one used to log in.
      DBInfo.ini_source[_rec[GetDBIndex()].lastLogin_str_index                    // Запись строки, указывающей имя последнего пользователя
        ] = "LAST_USER_LOGIN=" + login;                                           // Запись строки, указывающей имя последнего пользователя

      // Сохранение файла
      File.WriteAllLines(file_path,                                               // Сохранение
        DBInfo.ini_source.ToArray(), 
        System.Text.Encoding.GetEncoding("windows-1251"));                        // Сохранение
    }

  }
}
