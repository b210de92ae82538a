/*
 * Dialog for editing the personal profile. The constructor copies a GPrivateProfile into the
 * controls, and OnOkClick validates the entries and closes with DialogResult.OK. The caller then
 * calls GetPrivateProfile to write the controls back into a profile object. The SMTP checkbox
 * turns the SMTP inputs on and off through EnableSmtpItems, both at load and on every change.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GMessageLib;

namespace GMessenger
{
	/// <summary>
	/// 個人情報設定（名前、メールアドレス、メール送信に使う SMTP）
	/// </summary>
	public class GProfile : System.Windows.Forms.Form
	{
		public GProfile( GPrivateProfile p_hProfile )
		{
			try
			{
				InitializeComponent();

				m_hTextName.Text			= p_hProfile.Name;
				m_hTextMailAddress.Text		= p_hProfile.EmailAddress;
				// Setting this raises CheckedChanged only if it differs from the designer default
				// of unchecked, so the SMTP fields are enabled here as well.
				m_hChkUseSmtp.Checked		= p_hProfile.UseSmtp;
				EnableSmtpItems( p_hProfile.UseSmtp );
				m_hTextSmtpServer.Text		= p_hProfile.SmtpServer;
				m_hTextSmtpPort.Text		= p_hProfile.SmtpPortNumber.ToString();
				m_hChkSmtpSSL.Checked		= p_hProfile.IsSmtpOverSSL;
				m_hChkSmtpAuth.Checked		= p_hProfile.IsSmtpAuth;
				m_hTextSmtpUser.Text		= p_hProfile.SmtpUser;
				m_hTextSmtpPassword.Text	= p_hProfile.SmtpPassword;
			}
			catch
			{
				// Frees the partly built form before the exception reaches the caller.
				base.Dispose( true );
				throw;
			}
		}

		/// <summary>
		/// 画面の内容を呼び出し元の個人情報に写します。ポートが空なら 0 です。
		/// </summary>
		public void GetPrivateProfile( GPrivateProfile p_hProfile )
		{
			// Text fields are trimmed on the way back.
			p_hProfile.Name				= m_hTextName.Text.Trim();
			p_hProfile.EmailAddress		= m_hTextMailAddress.Text.Trim();
			p_hProfile.UseSmtp			= m_hChkUseSmtp.Checked;
			p_hProfile.SmtpServer		= m_hTextSmtpServer.Text.Trim();
			// A blank port box is stored as 0. Other text goes to Convert.ToInt32, which throws on
			// non-numeric input, so call this only after OnOkClick has accepted the form.
			if( m_hTextSmtpPort.Text.Trim() == "" )
				p_hProfile.SmtpPortNumber	= 0;
			else
				p_hProfile.SmtpPortNumber	= Convert.ToInt32( m_hTextSmtpPort.Text );
			p_hProfile.IsSmtpOverSSL	= m_hChkSmtpSSL.Checked;
			p_hProfile.IsSmtpAuth		= m_hChkSmtpAuth.Checked;
			p_hProfile.SmtpUser			= m_hTextSmtpUser.Text.Trim();
			// The password is copied as typed, without trimming, so surrounding spaces stay part
			// of it.
			p_hProfile.SmtpPassword		= m_hTextSmtpPassword.Text;
		}

		/// <summary>
		/// Switches only the SMTP input boxes and checkboxes; the group box and its labels keep
		/// their state.
		/// </summary>
		protected void EnableSmtpItems( bool p_b )
		{
			m_hTextSmtpServer.Enabled	= p_b;
			m_hTextSmtpPort.Enabled		= p_b;
			m_hChkSmtpSSL.Enabled		= p_b;
			m_hChkSmtpAuth.Enabled		= p_b;
			m_hTextSmtpUser.Enabled		= p_b;
			m_hTextSmtpPassword.Enabled	= p_b;
		}

		#region Windows フォーム デザイナで生成されたコード

		private void InitializeComponent()
		{
			this.m_hLabelName = new System.Windows.Forms.Label();
			this.m_hTextName = new System.Windows.Forms.TextBox();
			this.m_hLabelMailAddress = new System.Windows.Forms.Label();
			this.m_hTextMailAddress = new System.Windows.Forms.TextBox();
			this.m_hChkUseSmtp = new System.Windows.Forms.CheckBox();
			this.m_hGroupSmtp = new System.Windows.Forms.GroupBox();
			this.m_hLabelSmtpServer = new System.Windows.Forms.Label();
			this.m_hTextSmtpServer = new System.Windows.Forms.TextBox();
			this.m_hLabelSmtpPort = new System.Windows.Forms.Label();
			this.m_hTextSmtpPort = new System.Windows.Forms.TextBox();
			this.m_hChkSmtpSSL = new System.Windows.Forms.CheckBox();
			this.m_hChkSmtpAuth = new System.Windows.Forms.CheckBox();
			this.m_hLabelSmtpUser = new System.Windows.Forms.Label();
			this.m_hTextSmtpUser = new System.Windows.Forms.TextBox();
			this.m_hLabelSmtpPassword = new System.Windows.Forms.Label();
			this.m_hTextSmtpPassword = new System.Windows.Forms.TextBox();
			this.m_hBtnOK = new System.Windows.Forms.Button();
			this.m_hBtnCancel = new System.Windows.Forms.Button();
			this.m_hGroupSmtp.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_hLabelName
			// 
			this.m_hLabelName.AutoSize = true;
			this.m_hLabelName.Location = new System.Drawing.Point(12, 15);
			this.m_hLabelName.Name = "m_hLabelName";
			this.m_hLabelName.TabIndex = 0;
			this.m_hLabelName.Text = "名前";
			// 
			// m_hTextName
			// 
			this.m_hTextName.Location = new System.Drawing.Point(100, 12);
			this.m_hTextName.MaxLength = 16;
			this.m_hTextName.Name = "m_hTextName";
			this.m_hTextName.Size = new System.Drawing.Size(180, 19);
			this.m_hTextName.TabIndex = 1;
			// 
			// m_hLabelMailAddress
			// 
			this.m_hLabelMailAddress.AutoSize = true;
			this.m_hLabelMailAddress.Location = new System.Drawing.Point(12, 40);
			this.m_hLabelMailAddress.Name = "m_hLabelMailAddress";
			this.m_hLabelMailAddress.TabIndex = 2;
			this.m_hLabelMailAddress.Text = "メールアドレス";
			// 
			// m_hTextMailAddress
			// 
			this.m_hTextMailAddress.Location = new System.Drawing.Point(100, 37);
			this.m_hTextMailAddress.Name = "m_hTextMailAddress";
			this.m_hTextMailAddress.Size = new System.Drawing.Size(180, 19);
			this.m_hTextMailAddress.TabIndex = 3;
			// 
			// m_hChkUseSmtp
			// 
			this.m_hChkUseSmtp.AutoSize = true;
			this.m_hChkUseSmtp.Location = new System.Drawing.Point(14, 66);
			this.m_hChkUseSmtp.Name = "m_hChkUseSmtp";
			this.m_hChkUseSmtp.TabIndex = 4;
			this.m_hChkUseSmtp.Text = "メールの送信にSMTPを使用する";
			this.m_hChkUseSmtp.UseVisualStyleBackColor = true;
			this.m_hChkUseSmtp.CheckedChanged += new System.EventHandler(this.OnUseSmtpCheckedChanged);
			// 
			// m_hGroupSmtp
			// 
			this.m_hGroupSmtp.Controls.Add(this.m_hLabelSmtpServer);
			this.m_hGroupSmtp.Controls.Add(this.m_hTextSmtpServer);
			this.m_hGroupSmtp.Controls.Add(this.m_hLabelSmtpPort);
			this.m_hGroupSmtp.Controls.Add(this.m_hTextSmtpPort);
			this.m_hGroupSmtp.Controls.Add(this.m_hChkSmtpSSL);
			this.m_hGroupSmtp.Controls.Add(this.m_hChkSmtpAuth);
			this.m_hGroupSmtp.Controls.Add(this.m_hLabelSmtpUser);
			this.m_hGroupSmtp.Controls.Add(this.m_hTextSmtpUser);
			this.m_hGroupSmtp.Controls.Add(this.m_hLabelSmtpPassword);
			this.m_hGroupSmtp.Controls.Add(this.m_hTextSmtpPassword);
			this.m_hGroupSmtp.Location = new System.Drawing.Point(6, 88);
			this.m_hGroupSmtp.Name = "m_hGroupSmtp";
			this.m_hGroupSmtp.Size = new System.Drawing.Size(280, 148);
			this.m_hGroupSmtp.TabIndex = 5;
			this.m_hGroupSmtp.TabStop = false;
			this.m_hGroupSmtp.Text = "SMTPサーバ";
			// 
			// m_hLabelSmtpServer
			// 
			this.m_hLabelSmtpServer.AutoSize = true;
			this.m_hLabelSmtpServer.Location = new System.Drawing.Point(8, 21);
			this.m_hLabelSmtpServer.Name = "m_hLabelSmtpServer";
			this.m_hLabelSmtpServer.TabIndex = 0;
			this.m_hLabelSmtpServer.Text = "SMTPサーバ";
			// 
			// m_hTextSmtpServer
			// 
			this.m_hTextSmtpServer.Location = new System.Drawing.Point(94, 18);
			this.m_hTextSmtpServer.Name = "m_hTextSmtpServer";
			this.m_hTextSmtpServer.Size = new System.Drawing.Size(174, 19);
			this.m_hTextSmtpServer.TabIndex = 1;
			// 
			// m_hLabelSmtpPort
			// 
			this.m_hLabelSmtpPort.AutoSize = true;
			this.m_hLabelSmtpPort.Location = new System.Drawing.Point(8, 46);
			this.m_hLabelSmtpPort.Name = "m_hLabelSmtpPort";
			this.m_hLabelSmtpPort.TabIndex = 2;
			this.m_hLabelSmtpPort.Text = "ポート番号";
			// 
			// m_hTextSmtpPort
			// 
			this.m_hTextSmtpPort.Location = new System.Drawing.Point(94, 43);
			this.m_hTextSmtpPort.Name = "m_hTextSmtpPort";
			this.m_hTextSmtpPort.Size = new System.Drawing.Size(59, 19);
			this.m_hTextSmtpPort.TabIndex = 3;
			// 
			// m_hChkSmtpSSL
			// 
			this.m_hChkSmtpSSL.AutoSize = true;
			this.m_hChkSmtpSSL.Location = new System.Drawing.Point(166, 45);
			this.m_hChkSmtpSSL.Name = "m_hChkSmtpSSL";
			this.m_hChkSmtpSSL.TabIndex = 4;
			this.m_hChkSmtpSSL.Text = "SSLを使用する";
			this.m_hChkSmtpSSL.UseVisualStyleBackColor = true;
			// 
			// m_hChkSmtpAuth
			// 
			this.m_hChkSmtpAuth.AutoSize = true;
			this.m_hChkSmtpAuth.Location = new System.Drawing.Point(10, 70);
			this.m_hChkSmtpAuth.Name = "m_hChkSmtpAuth";
			this.m_hChkSmtpAuth.TabIndex = 5;
			this.m_hChkSmtpAuth.Text = "SMTP認証をおこなう";
			this.m_hChkSmtpAuth.UseVisualStyleBackColor = true;
			// 
			// m_hLabelSmtpUser
			// 
			this.m_hLabelSmtpUser.AutoSize = true;
			this.m_hLabelSmtpUser.Location = new System.Drawing.Point(8, 97);
			this.m_hLabelSmtpUser.Name = "m_hLabelSmtpUser";
			this.m_hLabelSmtpUser.TabIndex = 6;
			this.m_hLabelSmtpUser.Text = "アカウント";
			// 
			// m_hTextSmtpUser
			// 
			this.m_hTextSmtpUser.Location = new System.Drawing.Point(94, 94);
			this.m_hTextSmtpUser.Name = "m_hTextSmtpUser";
			this.m_hTextSmtpUser.Size = new System.Drawing.Size(126, 19);
			this.m_hTextSmtpUser.TabIndex = 7;
			// 
			// m_hLabelSmtpPassword
			// 
			this.m_hLabelSmtpPassword.AutoSize = true;
			this.m_hLabelSmtpPassword.Location = new System.Drawing.Point(8, 122);
			this.m_hLabelSmtpPassword.Name = "m_hLabelSmtpPassword";
			this.m_hLabelSmtpPassword.TabIndex = 8;
			this.m_hLabelSmtpPassword.Text = "パスワード";
			// 
			// m_hTextSmtpPassword
			// 
			this.m_hTextSmtpPassword.Location = new System.Drawing.Point(94, 119);
			this.m_hTextSmtpPassword.Name = "m_hTextSmtpPassword";
			this.m_hTextSmtpPassword.PasswordChar = '*';
			this.m_hTextSmtpPassword.Size = new System.Drawing.Size(126, 19);
			this.m_hTextSmtpPassword.TabIndex = 9;
			// 
			// m_hBtnOK
			// 
			this.m_hBtnOK.Location = new System.Drawing.Point(211, 244);
			this.m_hBtnOK.Name = "m_hBtnOK";
			this.m_hBtnOK.Size = new System.Drawing.Size(75, 23);
			this.m_hBtnOK.TabIndex = 7;
			this.m_hBtnOK.Text = "OK";
			this.m_hBtnOK.UseVisualStyleBackColor = true;
			this.m_hBtnOK.Click += new System.EventHandler(this.OnOkClick);
			// 
			// m_hBtnCancel
			// 
			this.m_hBtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_hBtnCancel.Location = new System.Drawing.Point(130, 244);
			this.m_hBtnCancel.Name = "m_hBtnCancel";
			this.m_hBtnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_hBtnCancel.TabIndex = 6;
			this.m_hBtnCancel.Text = "キャンセル";
			this.m_hBtnCancel.UseVisualStyleBackColor = true;
			// 
			// GProfile
			// 
			this.AcceptButton = this.m_hBtnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_hBtnCancel;
			this.ClientSize = new System.Drawing.Size(292, 275);
			this.Controls.Add(this.m_hLabelName);
			this.Controls.Add(this.m_hTextName);
			this.Controls.Add(this.m_hLabelMailAddress);
			this.Controls.Add(this.m_hTextMailAddress);
			this.Controls.Add(this.m_hChkUseSmtp);
			this.Controls.Add(this.m_hGroupSmtp);
			this.Controls.Add(this.m_hBtnCancel);
			this.Controls.Add(this.m_hBtnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GProfile";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "個人情報設定";
			this.m_hGroupSmtp.ResumeLayout(false);
			this.m_hGroupSmtp.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private void OnUseSmtpCheckedChanged(object sender, System.EventArgs e)
		{
			EnableSmtpItems( m_hChkUseSmtp.Checked );
		}

		private void OnOkClick(object sender, System.EventArgs e)
		{
			// A name of only spaces counts as empty.
			if( m_hTextName.Text.Trim() == "" )
			{
				MessageBox.Show( "名前は必ず入力してください。", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
				return;
			}
			// The server is required only while SMTP is in use. The user and password are never
			// checked, even with authentication ticked.
			if( m_hChkUseSmtp.Checked && m_hTextSmtpServer.Text.Trim() == "" )
			{
				MessageBox.Show( "SMTPサーバを入力してください。", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
				return;
			}
			// The port is checked even when SMTP is off, because GetPrivateProfile converts it
			// either way. For example, "25" passes while "70000" or "-1" fails.
			try
			{
				// Parsing as UInt16 limits the port to 0 through 65535 before GetPrivateProfile
				// reads it.
				if( m_hTextSmtpPort.Text.Trim() != "" ) { UInt16 nPort = Convert.ToUInt16( m_hTextSmtpPort.Text ); }
			}
			catch( Exception )
			{
				MessageBox.Show( "ポート番号が不正です。", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
				return;
			}
			// The OK button has no DialogResult, so any failed check above keeps the dialog open.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private System.Windows.Forms.Label		m_hLabelName;
		private System.Windows.Forms.TextBox	m_hTextName;
		private System.Windows.Forms.Label		m_hLabelMailAddress;
		private System.Windows.Forms.TextBox	m_hTextMailAddress;
		private System.Windows.Forms.CheckBox	m_hChkUseSmtp;
		private System.Windows.Forms.GroupBox	m_hGroupSmtp;
		private System.Windows.Forms.Label		m_hLabelSmtpServer;
		private System.Windows.Forms.TextBox	m_hTextSmtpServer;
		private System.Windows.Forms.Label		m_hLabelSmtpPort;
		private System.Windows.Forms.TextBox	m_hTextSmtpPort;
		private System.Windows.Forms.CheckBox	m_hChkSmtpSSL;
		private System.Windows.Forms.CheckBox	m_hChkSmtpAuth;
		private System.Windows.Forms.Label		m_hLabelSmtpUser;
		private System.Windows.Forms.TextBox	m_hTextSmtpUser;
		private System.Windows.Forms.Label		m_hLabelSmtpPassword;
		private System.Windows.Forms.TextBox	m_hTextSmtpPassword;
		private System.Windows.Forms.Button		m_hBtnOK;
		private System.Windows.Forms.Button		m_hBtnCancel;
	}
}
