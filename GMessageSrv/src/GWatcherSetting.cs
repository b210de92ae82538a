/*
 * A fixed dialog for editing POP watching settings. The constructor copies a GPopSetting into the
 * controls, or uses defaults when given null. The master checkbox turns the other POP inputs on
 * and off through EnableItems. OnOkClick checks the inputs and closes the form with
 * DialogResult.OK only when every check passes. After that the caller can call GetPopSetting to
 * copy the edited values back into a GPopSetting.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using GMessageLib;

namespace GMessageSrv {

	public class GWatcherSetting : System.Windows.Forms.Form
	{
		//	constructor
		public GWatcherSetting( GPopSetting p_hPopSet )
		{
			// If setup fails, the half-built form is disposed and the exception is rethrown, so no
			// partly built form is left alive.
			try
			{
				//
				// Windows Form デザイナ サポートに必要です。
				//
				InitializeComponent();

				if( p_hPopSet != null )
				{
					// InitializeComponent has already wired CheckedChanged, so setting true here
					// runs EnableItems and enables the fields; false leaves them in their
					// designer-disabled state.
					m_hChkPopCheck.Checked = p_hPopSet.IsPopCheck;
					m_hTextPOP.Text		= p_hPopSet.PopServer;
					m_hTextPort.Text		= p_hPopSet.PortNumber.ToString();
					m_hTextAccount.Text	= p_hPopSet.User;
					m_hTextPassword.Text	= p_hPopSet.Password;
					m_hTextPolling.Text	= p_hPopSet.PollingTime.ToString();
					m_hChkAlert.Checked	= p_hPopSet.IsAlert;
					m_hChkDeleteGMail.Checked = p_hPopSet.IsDeleteGMessage;
					m_hChkFromCheck.Checked	= p_hPopSet.IsFromCheck;
				}
				else
				{
					// These defaults repeat the designer's initial text.
					m_hTextPort.Text = "110";
					m_hTextPolling.Text = "30";
				}
			}
			catch
			{
				base.Dispose( true );
				throw;
			}
		}

		/// <summary>
		/// Meant to run after OnOkClick has accepted the input; otherwise non-numeric text makes
		/// Convert.ToInt32 throw. A blank port or polling box is stored as 0.
		/// </summary>
		public void GetPopSetting( GPopSetting p_hPopSet )
		{
			p_hPopSet.IsPopCheck	= m_hChkPopCheck.Checked;
			p_hPopSet.PopServer		= m_hTextPOP.Text.Trim();
			if( m_hTextPort.Text.Trim() == "" )
				p_hPopSet.PortNumber	= 0;
			else
				p_hPopSet.PortNumber	= Convert.ToInt32( m_hTextPort.Text );
			p_hPopSet.User			= m_hTextAccount.Text.Trim();
			p_hPopSet.Password		= m_hTextPassword.Text.Trim();
			if( m_hTextPolling.Text.Trim() == "" )
				p_hPopSet.PollingTime	= 0;
			else
				p_hPopSet.PollingTime	= Convert.ToInt32( m_hTextPolling.Text );
			p_hPopSet.IsAlert		= m_hChkAlert.Checked;
			p_hPopSet.IsDeleteGMessage = m_hChkDeleteGMail.Checked;
			p_hPopSet.IsFromCheck	= m_hChkFromCheck.Checked;
		}


		/// 使用中のリソースをすべてクリーンアップします。
		protected override void Dispose( bool disposing )
		{
			// When disposing is true, the designer components are released before the base form;
			// the finally block still disposes the base if that release throws.
			if( disposing )
			{
				try
				{
					if(components != null)
					{
						components.Dispose();
					}
				}
				finally
				{
					base.Dispose( disposing );
				}
			}
			else
			{
				base.Dispose( disposing );
			}
		}

		/// <summary>
		/// The master checkbox is not in this list, so the user can always turn the fields back on.
		/// </summary>
		protected void EnableItems( bool p_b )
		{
			m_hTextPOP.Enabled = p_b;
			m_hTextPort.Enabled = p_b;
			m_hTextAccount.Enabled = p_b;
			m_hTextPassword.Enabled = p_b;
			m_hTextPolling.Enabled = p_b;
			m_hChkAlert.Enabled = p_b;
			m_hChkDeleteGMail.Enabled = p_b;
			m_hChkFromCheck.Enabled = p_b;
		}


		#region Windows フォーム デザイナで生成されたコード 


		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで修正しないでください。
		/// 
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GWatcherSetting));
			this.m_hTabControl = new System.Windows.Forms.TabControl();
			this.m_hPopTabPage = new System.Windows.Forms.TabPage();
			this.m_hChkFromCheck = new System.Windows.Forms.CheckBox();
			this.m_hChkDeleteGMail = new System.Windows.Forms.CheckBox();
			this.m_hChkAlert = new System.Windows.Forms.CheckBox();
			this.m_hTextPolling = new System.Windows.Forms.TextBox();
			this.label1 = new System.Windows.Forms.Label();
			this.m_hTextPassword = new System.Windows.Forms.TextBox();
			this.m_hChkPopCheck = new System.Windows.Forms.CheckBox();
			this.label6 = new System.Windows.Forms.Label();
			this.m_hTextAccount = new System.Windows.Forms.TextBox();
			this.label5 = new System.Windows.Forms.Label();
			this.m_hTextPort = new System.Windows.Forms.TextBox();
			this.m_hChkAPop = new System.Windows.Forms.CheckBox();
			this.m_hTextPOP = new System.Windows.Forms.TextBox();
			this.label4 = new System.Windows.Forms.Label();
			this.label3 = new System.Windows.Forms.Label();
			this.m_hBtnCancel = new System.Windows.Forms.Button();
			this.m_hBtnOK = new System.Windows.Forms.Button();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.m_hTabControl.SuspendLayout();
			this.m_hPopTabPage.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_hTabControl
			// 
			this.m_hTabControl.Controls.Add(this.m_hPopTabPage);
			this.m_hTabControl.Dock = System.Windows.Forms.DockStyle.Top;
			this.m_hTabControl.Location = new System.Drawing.Point(0, 0);
			this.m_hTabControl.Name = "m_hTabControl";
			this.m_hTabControl.SelectedIndex = 0;
			this.m_hTabControl.Size = new System.Drawing.Size(292, 272);
			this.m_hTabControl.TabIndex = 0;
			// 
			// m_hPopTabPage
			// 
			this.m_hPopTabPage.Controls.Add(this.groupBox1);
			this.m_hPopTabPage.Controls.Add(this.m_hChkAlert);
			this.m_hPopTabPage.Controls.Add(this.m_hTextPolling);
			this.m_hPopTabPage.Controls.Add(this.label1);
			this.m_hPopTabPage.Controls.Add(this.m_hTextPassword);
			this.m_hPopTabPage.Controls.Add(this.m_hChkPopCheck);
			this.m_hPopTabPage.Controls.Add(this.label6);
			this.m_hPopTabPage.Controls.Add(this.m_hTextAccount);
			this.m_hPopTabPage.Controls.Add(this.label5);
			this.m_hPopTabPage.Controls.Add(this.m_hTextPort);
			this.m_hPopTabPage.Controls.Add(this.m_hChkAPop);
			this.m_hPopTabPage.Controls.Add(this.m_hTextPOP);
			this.m_hPopTabPage.Controls.Add(this.label4);
			this.m_hPopTabPage.Controls.Add(this.label3);
			this.m_hPopTabPage.Location = new System.Drawing.Point(4, 21);
			this.m_hPopTabPage.Name = "m_hPopTabPage";
			this.m_hPopTabPage.Padding = new System.Windows.Forms.Padding(3);
			this.m_hPopTabPage.Size = new System.Drawing.Size(284, 247);
			this.m_hPopTabPage.TabIndex = 1;
			this.m_hPopTabPage.Text = "POPの設定";
			this.m_hPopTabPage.UseVisualStyleBackColor = true;
			// 
			// m_hChkFromCheck
			// 
			this.m_hChkFromCheck.AutoSize = true;
			this.m_hChkFromCheck.Enabled = false;
			this.m_hChkFromCheck.Location = new System.Drawing.Point(21, 40);
			this.m_hChkFromCheck.Name = "m_hChkFromCheck";
			this.m_hChkFromCheck.Size = new System.Drawing.Size(232, 16);
			this.m_hChkFromCheck.TabIndex = 1;
			this.m_hChkFromCheck.Text = "アドレス帳に登録されているものだけ取り込む";
			this.m_hChkFromCheck.UseVisualStyleBackColor = true;
			// 
			// m_hChkDeleteGMail
			// 
			this.m_hChkDeleteGMail.AutoSize = true;
			this.m_hChkDeleteGMail.Enabled = false;
			this.m_hChkDeleteGMail.Location = new System.Drawing.Point(21, 18);
			this.m_hChkDeleteGMail.Name = "m_hChkDeleteGMail";
			this.m_hChkDeleteGMail.Size = new System.Drawing.Size(211, 16);
			this.m_hChkDeleteGMail.TabIndex = 0;
			this.m_hChkDeleteGMail.Text = "メッセンジャからのメールをサーバから消す";
			this.m_hChkDeleteGMail.UseVisualStyleBackColor = true;
			// 
			// m_hChkAlert
			// 
			this.m_hChkAlert.AutoSize = true;
			this.m_hChkAlert.Enabled = false;
			this.m_hChkAlert.Location = new System.Drawing.Point(122, 154);
			this.m_hChkAlert.Name = "m_hChkAlert";
			this.m_hChkAlert.Size = new System.Drawing.Size(154, 16);
			this.m_hChkAlert.TabIndex = 12;
			this.m_hChkAlert.Text = "メールの着信通知をおこなう";
			this.m_hChkAlert.UseVisualStyleBackColor = true;
			// 
			// m_hTextPolling
			// 
			this.m_hTextPolling.Enabled = false;
			this.m_hTextPolling.Location = new System.Drawing.Point(80, 129);
			this.m_hTextPolling.Name = "m_hTextPolling";
			this.m_hTextPolling.Size = new System.Drawing.Size(59, 19);
			this.m_hTextPolling.TabIndex = 10;
			this.m_hTextPolling.Text = "30";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(21, 132);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(53, 12);
			this.label1.TabIndex = 9;
			this.label1.Text = "監視間隔";
			// 
			// m_hTextPassword
			// 
			this.m_hTextPassword.Enabled = false;
			this.m_hTextPassword.Location = new System.Drawing.Point(80, 104);
			this.m_hTextPassword.Name = "m_hTextPassword";
			this.m_hTextPassword.PasswordChar = '*';
			this.m_hTextPassword.Size = new System.Drawing.Size(126, 19);
			this.m_hTextPassword.TabIndex = 8;
			// 
			// m_hChkPopCheck
			// 
			this.m_hChkPopCheck.AutoSize = true;
			this.m_hChkPopCheck.Location = new System.Drawing.Point(15, 7);
			this.m_hChkPopCheck.Name = "m_hChkPopCheck";
			this.m_hChkPopCheck.Size = new System.Drawing.Size(154, 16);
			this.m_hChkPopCheck.TabIndex = 0;
			this.m_hChkPopCheck.Text = "POPサーバの監視をおこなう";
			this.m_hChkPopCheck.UseVisualStyleBackColor = true;
			this.m_hChkPopCheck.CheckedChanged += new System.EventHandler(this.OnPopUseCheckedChanged);
			// 
			// label6
			// 
			this.label6.AutoSize = true;
			this.label6.Location = new System.Drawing.Point(19, 107);
			this.label6.Name = "label6";
			this.label6.Size = new System.Drawing.Size(52, 12);
			this.label6.TabIndex = 7;
			this.label6.Text = "パスワード";
			// 
			// m_hTextAccount
			// 
			this.m_hTextAccount.Enabled = false;
			this.m_hTextAccount.Location = new System.Drawing.Point(80, 79);
			this.m_hTextAccount.Name = "m_hTextAccount";
			this.m_hTextAccount.Size = new System.Drawing.Size(126, 19);
			this.m_hTextAccount.TabIndex = 6;
			// 
			// label5
			// 
			this.label5.AutoSize = true;
			this.label5.Location = new System.Drawing.Point(22, 82);
			this.label5.Name = "label5";
			this.label5.Size = new System.Drawing.Size(49, 12);
			this.label5.TabIndex = 5;
			this.label5.Text = "アカウント";
			// 
			// m_hTextPort
			// 
			this.m_hTextPort.Enabled = false;
			this.m_hTextPort.Location = new System.Drawing.Point(80, 54);
			this.m_hTextPort.Name = "m_hTextPort";
			this.m_hTextPort.Size = new System.Drawing.Size(59, 19);
			this.m_hTextPort.TabIndex = 4;
			this.m_hTextPort.Text = "110";
			// 
			// m_hChkAPop
			// 
			this.m_hChkAPop.AutoSize = true;
			this.m_hChkAPop.Enabled = false;
			this.m_hChkAPop.Location = new System.Drawing.Point(19, 154);
			this.m_hChkAPop.Name = "m_hChkAPop";
			this.m_hChkAPop.Size = new System.Drawing.Size(78, 16);
			this.m_hChkAPop.TabIndex = 11;
			this.m_hChkAPop.Text = "APOP認証";
			this.m_hChkAPop.UseVisualStyleBackColor = true;
			// 
			// m_hTextPOP
			// 
			this.m_hTextPOP.Enabled = false;
			this.m_hTextPOP.Location = new System.Drawing.Point(80, 29);
			this.m_hTextPOP.Name = "m_hTextPOP";
			this.m_hTextPOP.Size = new System.Drawing.Size(174, 19);
			this.m_hTextPOP.TabIndex = 2;
			// 
			// label4
			// 
			this.label4.AutoSize = true;
			this.label4.Location = new System.Drawing.Point(17, 57);
			this.label4.Name = "label4";
			this.label4.Size = new System.Drawing.Size(57, 12);
			this.label4.TabIndex = 3;
			this.label4.Text = "ポート番号";
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(14, 32);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(57, 12);
			this.label3.TabIndex = 1;
			this.label3.Text = "POPサーバ";
			// 
			// m_hBtnCancel
			// 
			this.m_hBtnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_hBtnCancel.Location = new System.Drawing.Point(132, 273);
			this.m_hBtnCancel.Name = "m_hBtnCancel";
			this.m_hBtnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_hBtnCancel.TabIndex = 0;
			this.m_hBtnCancel.Text = "キャンセル";
			this.m_hBtnCancel.UseVisualStyleBackColor = true;
			// 
			// m_hBtnOK
			// 
			this.m_hBtnOK.Location = new System.Drawing.Point(213, 273);
			this.m_hBtnOK.Name = "m_hBtnOK";
			this.m_hBtnOK.Size = new System.Drawing.Size(75, 23);
			this.m_hBtnOK.TabIndex = 1;
			this.m_hBtnOK.Text = "OK";
			this.m_hBtnOK.UseVisualStyleBackColor = true;
			this.m_hBtnOK.Click += new System.EventHandler(this.OnOkClick);
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.m_hChkFromCheck);
			this.groupBox1.Controls.Add(this.m_hChkDeleteGMail);
			this.groupBox1.Location = new System.Drawing.Point(6, 177);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Size = new System.Drawing.Size(270, 62);
			this.groupBox1.TabIndex = 13;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "メッセンジャからのメール";
			// 
			// GWatcherSetting
			// 
			this.AcceptButton = this.m_hBtnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_hBtnCancel;
			this.ClientSize = new System.Drawing.Size(292, 300);
			this.Controls.Add(this.m_hTabControl);
			this.Controls.Add(this.m_hBtnCancel);
			this.Controls.Add(this.m_hBtnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GWatcherSetting";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "監視サービスの設定";
			this.m_hTabControl.ResumeLayout(false);
			this.m_hPopTabPage.ResumeLayout(false);
			this.m_hPopTabPage.PerformLayout();
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.ResumeLayout(false);

		}

		private void OnPopUseCheckedChanged(object sender, System.EventArgs e)
		{
			EnableItems( m_hChkPopCheck.Checked );
		}

		private void OnOkClick(object sender, System.EventArgs e)
		{
			// The required-field checks run only when watching is on. The first empty field shows
			// a message and returns, leaving the dialog open.
			if( m_hChkPopCheck.Checked )
			{
				if( m_hTextPOP.Text.Trim() == "" )
				{
					MessageBox.Show( "POPサーバは必ず入力してください。",
									 "Genius Messenger",
									 MessageBoxButtons.OK,
									 MessageBoxIcon.Exclamation );
					return;
				}
				if( m_hTextPort.Text.Trim() == "" )
				{
					MessageBox.Show( "ポート番号は必ず入力してください。",
									 "Genius Messenger",
									 MessageBoxButtons.OK,
									 MessageBoxIcon.Exclamation );
					return;
				}
				if( m_hTextAccount.Text.Trim() == "" )
				{
					MessageBox.Show( "アカウントは必ず入力してください。",
									 "Genius Messenger",
									 MessageBoxButtons.OK,
									 MessageBoxIcon.Exclamation );
					return;
				}
				if( m_hTextPassword.Text.Trim() == "" )
				{
					MessageBox.Show( "パスワードは必ず入力してください。",
									 "Genius Messenger",
									 MessageBoxButtons.OK,
									 MessageBoxIcon.Exclamation );
					return;
				}
				if( m_hTextPolling.Text.Trim() == "" )
				{
					MessageBox.Show( "監視間隔は必ず入力してください。",
									 "Genius Messenger",
									 MessageBoxButtons.OK,
									 MessageBoxIcon.Exclamation );
					return;
				}
			}
			// The port must parse as UInt16 even when watching is off, so "70000" or "abc" is
			// rejected. The parsed value is discarded; only the check matters.
			try
			{
				if( m_hTextPort.Text.Trim() != "" )
				{
					UInt16	n = System.Convert.ToUInt16( m_hTextPort.Text );
				}
			}
			catch( System.Exception )
			{
				MessageBox.Show( "ポート番号が不正です。",
								 "Genius Messenger",
								 MessageBoxButtons.OK,
								 MessageBoxIcon.Exclamation );
				return;
			}
			// The polling interval uses the same UInt16 check, so 0–65535 is accepted.
			try
			{
				UInt16	n;
				if( m_hTextPolling.Text.Trim() != "" )
					n = System.Convert.ToUInt16( m_hTextPolling.Text );
			}
			catch( System.Exception )
			{
				MessageBox.Show( "監視間隔が不正です。",
								 "Genius Messenger",
								 MessageBoxButtons.OK,
								 MessageBoxIcon.Exclamation );
				return;
			}
			// The OK button has no DialogResult of its own, so this line is the only way the form
			// reports OK to its caller.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}


		#endregion

		private System.Windows.Forms.TabControl		m_hTabControl;
		private System.Windows.Forms.TabPage			m_hPopTabPage;

		/// <summary>
		/// Master switch whose CheckedChanged handler enables or disables the POP inputs.
		/// </summary>
		private System.Windows.Forms.CheckBox			m_hChkPopCheck;

		private System.Windows.Forms.Button			m_hBtnCancel;
		private System.Windows.Forms.Button			m_hBtnOK;
		private System.Windows.Forms.TextBox			m_hTextPassword;
		private System.Windows.Forms.Label				label6;
		private System.Windows.Forms.TextBox			m_hTextAccount;
		private System.Windows.Forms.Label				label5;
		private System.Windows.Forms.TextBox			m_hTextPort;
		private System.Windows.Forms.CheckBox			m_hChkAPop;
		private System.Windows.Forms.TextBox			m_hTextPOP;
		private System.Windows.Forms.Label				label4;
		private System.Windows.Forms.Label				label3;
		private System.Windows.Forms.CheckBox			m_hChkAlert;
		private System.Windows.Forms.TextBox			m_hTextPolling;
		private System.Windows.Forms.Label				label1;
		private System.Windows.Forms.CheckBox			m_hChkDeleteGMail;
		private System.Windows.Forms.CheckBox			m_hChkFromCheck;
		private System.Windows.Forms.GroupBox			groupBox1;
		/// 必要なデザイナ変数です。
		private System.ComponentModel.Container components = null;
	}
}
