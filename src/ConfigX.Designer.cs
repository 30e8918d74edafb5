using Microsoft.Win32;
using System;

namespace MSSQLDrvDotNet
{
    partial class ConfigX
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.label1 = new System.Windows.Forms.Label();
            this.lUser = new System.Windows.Forms.Label();
            this.lPass = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.tbServer = new System.Windows.Forms.TextBox();
            this.tbUser = new System.Windows.Forms.TextBox();
            this.tbPassword = new System.Windows.Forms.TextBox();
            this.tbDBName = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.nPortNumber = new System.Windows.Forms.NumericUpDown();
            this.LReg = new System.Windows.Forms.Label();
            this.cbWinAuth = new System.Windows.Forms.CheckBox();
            this.cbCompression = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.nPortNumber)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 10);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 13);
            this.label1.TabIndex = 0;
            this.label1.Text = "Сервер";
            // 
            // lUser
            // 
            this.lUser.AutoSize = true;
            this.lUser.Location = new System.Drawing.Point(19, 89);
            this.lUser.Name = "lUser";
            this.lUser.Size = new System.Drawing.Size(80, 13);
            this.lUser.TabIndex = 1;
            this.lUser.Text = "Пользователь";
            // 
            // lPass
            // 
            this.lPass.AutoSize = true;
            this.lPass.Location = new System.Drawing.Point(19, 115);
            this.lPass.Name = "lPass";
            this.lPass.Size = new System.Drawing.Size(45, 13);
            this.lPass.TabIndex = 2;
            this.lPass.Text = "Пароль";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(19, 141);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(58, 13);
            this.label4.TabIndex = 3;
            this.label4.Text = "Имя базы";
            // 
            // tbServer
            // 
            this.tbServer.Location = new System.Drawing.Point(104, 7);
            this.tbServer.Name = "tbServer";
            this.tbServer.Size = new System.Drawing.Size(139, 20);
            this.tbServer.TabIndex = 1;
            this.tbServer.TextChanged += new System.EventHandler(this.tbServer_TextChanged);
            // 
            // tbUser
            // 
            this.tbUser.Location = new System.Drawing.Point(104, 86);
            this.tbUser.Name = "tbUser";
            this.tbUser.Size = new System.Drawing.Size(139, 20);
            this.tbUser.TabIndex = 4;
            this.tbUser.TextChanged += new System.EventHandler(this.tbServer_TextChanged);
            // 
            // tbPassword
            // 
            this.tbPassword.Location = new System.Drawing.Point(104, 112);
            this.tbPassword.Name = "tbPassword";
            this.tbPassword.PasswordChar = '*';
            this.tbPassword.Size = new System.Drawing.Size(139, 20);
            this.tbPassword.TabIndex = 5;
            this.tbPassword.TextChanged += new System.EventHandler(this.tbServer_TextChanged);
            // 
            // tbDBName
            // 
            this.tbDBName.Location = new System.Drawing.Point(104, 138);
            this.tbDBName.Name = "tbDBName";
            this.tbDBName.Size = new System.Drawing.Size(139, 20);
            this.tbDBName.TabIndex = 6;
            this.tbDBName.TextChanged += new System.EventHandler(this.tbServer_TextChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(19, 35);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(32, 13);
            this.label5.TabIndex = 8;
            this.label5.Text = "Порт";
            // 
            // nPortNumber
            // 
            this.nPortNumber.Location = new System.Drawing.Point(104, 33);
            this.nPortNumber.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.nPortNumber.Name = "nPortNumber";
            this.nPortNumber.Size = new System.Drawing.Size(75, 20);
            this.nPortNumber.TabIndex = 2;
            this.nPortNumber.ValueChanged += new System.EventHandler(this.tbServer_TextChanged);
            // 
            // LReg
            // 
            this.LReg.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.LReg.ForeColor = System.Drawing.Color.Red;
            this.LReg.Location = new System.Drawing.Point(0, 191);
            this.LReg.Name = "LReg";
            this.LReg.Size = new System.Drawing.Size(270, 13);
            this.LReg.TabIndex = 11;
            this.LReg.Text = "Модуль не зарегистрирован.";
            this.LReg.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.LReg.UseMnemonic = false;
            this.LReg.Visible = false;
            // 
            // cbWinAuth
            // 
            this.cbWinAuth.AutoSize = true;
            this.cbWinAuth.CheckAlign = System.Drawing.ContentAlignment.BottomRight;
            this.cbWinAuth.Location = new System.Drawing.Point(17, 59);
            this.cbWinAuth.Name = "cbWinAuth";
            this.cbWinAuth.Size = new System.Drawing.Size(162, 17);
            this.cbWinAuth.TabIndex = 3;
            this.cbWinAuth.Text = "Windows - аутентификация";
            this.cbWinAuth.UseVisualStyleBackColor = true;
            this.cbWinAuth.CheckedChanged += new System.EventHandler(this.tbServer_TextChanged);
            this.cbWinAuth.CheckedChanged += new System.EventHandler(this.cbWinAuth_CheckedChanged);
            // 
            // cbCompression
            // 
            this.cbCompression.AutoSize = true;
            this.cbCompression.CheckAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.cbCompression.Location = new System.Drawing.Point(17, 164);
            this.cbCompression.Name = "cbCompression";
            this.cbCompression.Size = new System.Drawing.Size(139, 17);
            this.cbCompression.TabIndex = 7;
            this.cbCompression.Text = "Использовать сжатие";
            this.cbCompression.UseVisualStyleBackColor = true;
            this.cbCompression.CheckedChanged += new System.EventHandler(this.tbServer_TextChanged);
            // 
            // ConfigX
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.Controls.Add(this.cbCompression);
            this.Controls.Add(this.cbWinAuth);
            this.Controls.Add(this.LReg);
            this.Controls.Add(this.nPortNumber);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.tbDBName);
            this.Controls.Add(this.tbPassword);
            this.Controls.Add(this.tbUser);
            this.Controls.Add(this.tbServer);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lPass);
            this.Controls.Add(this.lUser);
            this.Controls.Add(this.label1);
            this.Name = "ConfigX";
            this.Size = new System.Drawing.Size(270, 204);
            ((System.ComponentModel.ISupportInitialize)(this.nPortNumber)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lUser;
        private System.Windows.Forms.Label lPass;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox tbServer;
        private System.Windows.Forms.TextBox tbUser;
        private System.Windows.Forms.TextBox tbPassword;
        private System.Windows.Forms.TextBox tbDBName;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.NumericUpDown nPortNumber;
        private System.Windows.Forms.Label LReg;
        private System.Windows.Forms.CheckBox cbWinAuth;
        private System.Windows.Forms.CheckBox cbCompression;
    }
}
