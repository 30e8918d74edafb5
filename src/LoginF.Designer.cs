namespace MSSQLDrvDotNet
{
  partial class LoginF
  {
    /// <summary>
    /// Required designer variable.
    /// </summary>
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Clean up any resources being used.
    /// </summary>
    /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
    protected override void Dispose(bool disposing)
    {
      if (disposing && (components != null))
      {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    #region Windows Form Designer generated code

    /// <summary>
    /// Required method for Designer support - do not modify
    /// the contents of this method with the code editor.
    /// </summary>
    private void InitializeComponent()
    {
      System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginF));
      this.data_bases_box = new System.Windows.Forms.ComboBox();
      this.Label1 = new System.Windows.Forms.Label();
      this.Cancel = new System.Windows.Forms.Button();
      this.OK = new System.Windows.Forms.Button();
      this.passwordTextBox = new System.Windows.Forms.TextBox();
      this.PasswordLabel = new System.Windows.Forms.Label();
      this.UsernameLabel = new System.Windows.Forms.Label();
      this.LogoPictureBox = new System.Windows.Forms.PictureBox();
      this.usernameTextBox = new System.Windows.Forms.ComboBox();
      ((System.ComponentModel.ISupportInitialize)(this.LogoPictureBox)).BeginInit();
      this.SuspendLayout();
      // 
      // data_bases_box
      // 
      this.data_bases_box.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
      this.data_bases_box.FormattingEnabled = true;
      this.data_bases_box.Location = new System.Drawing.Point(124, 30);
      this.data_bases_box.Name = "data_bases_box";
      this.data_bases_box.Size = new System.Drawing.Size(242, 21);
      this.data_bases_box.TabIndex = 16;
      this.data_bases_box.SelectedIndexChanged += new System.EventHandler(this.data_bases_box_SelectedIndexChanged);
      this.data_bases_box.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.data_bases_box_KeyPress);
      // 
      // Label1
      // 
      this.Label1.Location = new System.Drawing.Point(121, 10);
      this.Label1.Name = "Label1";
      this.Label1.Size = new System.Drawing.Size(220, 23);
      this.Label1.TabIndex = 15;
      this.Label1.Text = "&База данных";
      this.Label1.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // Cancel
      // 
      this.Cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
      this.Cancel.Location = new System.Drawing.Point(268, 160);
      this.Cancel.Name = "Cancel";
      this.Cancel.Size = new System.Drawing.Size(94, 23);
      this.Cancel.TabIndex = 14;
      this.Cancel.Text = "&Отмена";
      this.Cancel.Click += new System.EventHandler(this.Cancel_Click);
      // 
      // OK
      // 
      this.OK.Location = new System.Drawing.Point(165, 160);
      this.OK.Name = "OK";
      this.OK.Size = new System.Drawing.Size(94, 23);
      this.OK.TabIndex = 13;
      this.OK.Text = "&OK";
      this.OK.Click += new System.EventHandler(this.OK_Click);
      // 
      // passwordTextBox
      // 
      this.passwordTextBox.Location = new System.Drawing.Point(124, 124);
      this.passwordTextBox.Name = "passwordTextBox";
      this.passwordTextBox.PasswordChar = '*';
      this.passwordTextBox.Size = new System.Drawing.Size(242, 20);
      this.passwordTextBox.TabIndex = 12;
      // 
      // PasswordLabel
      // 
      this.PasswordLabel.Location = new System.Drawing.Point(121, 104);
      this.PasswordLabel.Name = "PasswordLabel";
      this.PasswordLabel.Size = new System.Drawing.Size(220, 23);
      this.PasswordLabel.TabIndex = 11;
      this.PasswordLabel.Text = "&Пароль";
      this.PasswordLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // UsernameLabel
      // 
      this.UsernameLabel.Location = new System.Drawing.Point(121, 62);
      this.UsernameLabel.Name = "UsernameLabel";
      this.UsernameLabel.Size = new System.Drawing.Size(220, 23);
      this.UsernameLabel.TabIndex = 8;
      this.UsernameLabel.Text = "&Пользователь";
      this.UsernameLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
      // 
      // LogoPictureBox
      // 
      this.LogoPictureBox.BackColor = System.Drawing.Color.Transparent;
      this.LogoPictureBox.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("LogoPictureBox.BackgroundImage")));
      this.LogoPictureBox.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
      this.LogoPictureBox.Location = new System.Drawing.Point(2, 21);
      this.LogoPictureBox.Name = "LogoPictureBox";
      this.LogoPictureBox.Size = new System.Drawing.Size(115, 106);
      this.LogoPictureBox.TabIndex = 9;
      this.LogoPictureBox.TabStop = false;
      // 
      // usernameTextBox
      // 
      this.usernameTextBox.FormattingEnabled = true;
      this.usernameTextBox.Location = new System.Drawing.Point(124, 83);
      this.usernameTextBox.Name = "usernameTextBox";
      this.usernameTextBox.Size = new System.Drawing.Size(242, 21);
      this.usernameTextBox.TabIndex = 17;
      // 
      // LoginF
      // 
      this.AcceptButton = this.OK;
      this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
      this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
      this.CancelButton = this.Cancel;
      this.ClientSize = new System.Drawing.Size(373, 188);
      this.Controls.Add(this.usernameTextBox);
      this.Controls.Add(this.data_bases_box);
      this.Controls.Add(this.Label1);
      this.Controls.Add(this.Cancel);
      this.Controls.Add(this.OK);
      this.Controls.Add(this.passwordTextBox);
      this.Controls.Add(this.PasswordLabel);
      this.Controls.Add(this.UsernameLabel);
      this.Controls.Add(this.LogoPictureBox);
      this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.Fixed3D;
      this.Name = "LoginF";
      this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
      this.Text = "Подключение к БД";
      ((System.ComponentModel.ISupportInitialize)(this.LogoPictureBox)).EndInit();
      this.ResumeLayout(false);
      this.PerformLayout();

    }

    #endregion

    internal System.Windows.Forms.ComboBox data_bases_box;
    internal System.Windows.Forms.Label Label1;
    internal System.Windows.Forms.Button Cancel;
    internal System.Windows.Forms.Button OK;
    internal System.Windows.Forms.TextBox passwordTextBox;
    internal System.Windows.Forms.Label PasswordLabel;
    internal System.Windows.Forms.Label UsernameLabel;
    internal System.Windows.Forms.PictureBox LogoPictureBox;
    private System.Windows.Forms.ComboBox usernameTextBox;
  }
}
