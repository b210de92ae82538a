/*
 * A modal dialog for creating or editing one address entry: a name, primary and secondary
 * host/port pairs, and a mail address. One constructor opens it to edit an existing entry of the
 * collection, with the name locked. The other opens it for a new entry, with both ports preset.
 * OnOkClick checks the input, picks the default route and closes with OK only when every check
 * passes. After that the caller uses GetAddress to copy the trimmed values into a GAddress.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GMessenger
{
	public class GAddressEdit : System.Windows.Forms.Form
	{
		private string m_sName;
		private string m_sPIP;
		private string m_sPPort;
		private string m_sSIP;
		private string m_sSPort;
		private string m_sMailAddress;
		/// <summary>
		/// Index of the route to send by, in the order primary IP (0), secondary IP (1), mail (2),
		/// as ipList in OnOkClick shows. It is worked out on OK and copied out by GetAddress.
		/// </summary>
		private int m_nSendDefault;

		/// <summary>
		/// True for the edit constructor: the name box is read-only, so the duplicate-name check is
		/// skipped.
		/// </summary>
		private bool m_bIsEdit;
		private GMessageLib.GAddressCollection m_hAddresses;
		/// <summary>
		/// Entry being edited, read only for its stored SendDefault; null when creating.
		/// </summary>
		private GMessageLib.GAddress m_hAddressEdit;

		private System.Windows.Forms.Button m_hBtnOK;
		private System.Windows.Forms.Button m_hBtnCancel;
		private System.Windows.Forms.Label m_hLabelName;
		private System.Windows.Forms.TextBox m_hTextName;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox m_hTextPrimaryIP;
		private System.Windows.Forms.TextBox m_hTextPrimaryPort;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.GroupBox groupBox2;
		private System.Windows.Forms.TextBox m_hTextSecondaryIP;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox m_hTextSecondaryPort;
		private System.Windows.Forms.TextBox m_hTextMailAddress;
		private System.Windows.Forms.Label label5;
		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// p_nIndex must be a valid index into p_hAddresses. Controls are filled after
		/// InitializeComponent because they do not exist before it.
		/// </summary>
		public GAddressEdit( string p_sName , string p_sPIP , string p_sPPort , string p_sSIP , string p_sSPort , string p_sMailAddress , GMessageLib.GAddressCollection p_hAddresses , int p_nIndex )
		{
			m_sName	= p_sName;
			m_sPIP	= p_sPIP;
			m_sPPort	= p_sPPort;
			m_sSIP	= p_sSIP;
			m_sSPort	= p_sSPort;
			m_sMailAddress	= p_sMailAddress;
			m_nSendDefault	= 0;

			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			m_bIsEdit = true;
			m_hTextName.ReadOnly	= true;
			m_hTextName.Text		= m_sName;
			m_hTextPrimaryIP.Text	= m_sPIP;
			m_hTextPrimaryPort.Text	= m_sPPort;
			m_hTextSecondaryIP.Text	= m_sSIP;
			m_hTextSecondaryPort.Text	= m_sSPort;
			m_hTextMailAddress.Text		= m_sMailAddress;

			m_hAddresses			= p_hAddresses;
			m_hAddressEdit			= p_hAddresses[ p_nIndex ];
		}
		/// <summary>
		/// Only the two port boxes are preset, both to 34344; every other box starts empty.
		/// </summary>
		public GAddressEdit( GMessageLib.GAddressCollection p_hAddresses )
		{
			//
			// Windows フォーム デザイナ サポートに必要です。
			//
			InitializeComponent();

			m_bIsEdit = false;
			
			m_hTextPrimaryPort.Text	= "34344";
			m_hTextSecondaryPort.Text	= "34344";

			m_hAddresses			= p_hAddresses;
			m_hAddressEdit			= null;
			m_nSendDefault			= 0;
		}
		/// <summary>
		/// Call this only after the dialog returns OK. An empty port box (allowed for an unused
		/// route) gives port 0.
		/// </summary>
		public void GetAddress( GMessageLib.GAddress p_hAddress )
		{
			p_hAddress.Name				= m_hTextName.Text.Trim();
			p_hAddress.IPPrimary		= m_hTextPrimaryIP.Text.Trim();
			// Relies on OnOkClick having checked the text fits UInt16, so ToInt32 yields 0–65535;
			// for example " 8080 " gives 8080.
			p_hAddress.PortPrimary		= ( m_hTextPrimaryPort.Text.Trim() == "" ) ? 0 : Convert.ToInt32( m_hTextPrimaryPort.Text.Trim() );
			p_hAddress.IPSecondary		= m_hTextSecondaryIP.Text.Trim();
			p_hAddress.PortSecondary	= ( m_hTextSecondaryPort.Text.Trim() == "" ) ? 0 : Convert.ToInt32( m_hTextSecondaryPort.Text.Trim() );
			p_hAddress.EmailAddress		= m_hTextMailAddress.Text.Trim();
			p_hAddress.SendDefault		= m_nSendDefault;
		}


		/// <summary>
		/// 使用されているリソースに後処理を実行します。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows フォーム デザイナで生成されたコード 
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GAddressEdit));
            this.m_hBtnOK = new System.Windows.Forms.Button();
            this.m_hBtnCancel = new System.Windows.Forms.Button();
            this.m_hLabelName = new System.Windows.Forms.Label();
            this.m_hTextName = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.m_hTextPrimaryIP = new System.Windows.Forms.TextBox();
            this.m_hTextPrimaryPort = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.m_hTextSecondaryIP = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.m_hTextSecondaryPort = new System.Windows.Forms.TextBox();
            this.m_hTextMailAddress = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_hBtnOK
            // 
            this.m_hBtnOK.Location = new System.Drawing.Point(277, 160);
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
            this.m_hBtnCancel.Location = new System.Drawing.Point(196, 160);
            this.m_hBtnCancel.Name = "m_hBtnCancel";
            this.m_hBtnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_hBtnCancel.TabIndex = 6;
            this.m_hBtnCancel.Text = "キャンセル";
            this.m_hBtnCancel.UseVisualStyleBackColor = true;
            // 
            // m_hLabelName
            // 
            this.m_hLabelName.AutoSize = true;
            this.m_hLabelName.Location = new System.Drawing.Point(6, 9);
            this.m_hLabelName.Name = "m_hLabelName";
            this.m_hLabelName.Size = new System.Drawing.Size(29, 12);
            this.m_hLabelName.TabIndex = 0;
            this.m_hLabelName.Text = "名前";
            // 
            // m_hTextName
            // 
            this.m_hTextName.Location = new System.Drawing.Point(41, 6);
            this.m_hTextName.MaxLength = 16;
            this.m_hTextName.Name = "m_hTextName";
            this.m_hTextName.Size = new System.Drawing.Size(115, 19);
            this.m_hTextName.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(9, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(118, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "ホスト名またはIPアドレス";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(9, 59);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(57, 12);
            this.label2.TabIndex = 2;
            this.label2.Text = "ポート番号";
            // 
            // m_hTextPrimaryIP
            // 
            this.m_hTextPrimaryIP.Location = new System.Drawing.Point(11, 34);
            this.m_hTextPrimaryIP.Name = "m_hTextPrimaryIP";
            this.m_hTextPrimaryIP.Size = new System.Drawing.Size(141, 19);
            this.m_hTextPrimaryIP.TabIndex = 1;
            // 
            // m_hTextPrimaryPort
            // 
            this.m_hTextPrimaryPort.Location = new System.Drawing.Point(70, 56);
            this.m_hTextPrimaryPort.Name = "m_hTextPrimaryPort";
            this.m_hTextPrimaryPort.Size = new System.Drawing.Size(82, 19);
            this.m_hTextPrimaryPort.TabIndex = 3;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.m_hTextPrimaryIP);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.m_hTextPrimaryPort);
            this.groupBox1.Location = new System.Drawing.Point(4, 33);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(171, 90);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "送信先(プライマリ)";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.m_hTextSecondaryIP);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.m_hTextSecondaryPort);
            this.groupBox2.Location = new System.Drawing.Point(181, 33);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(171, 90);
            this.groupBox2.TabIndex = 3;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "送信先(セカンダリ)";
            // 
            // m_hTextSecondaryIP
            // 
            this.m_hTextSecondaryIP.Location = new System.Drawing.Point(11, 34);
            this.m_hTextSecondaryIP.Name = "m_hTextSecondaryIP";
            this.m_hTextSecondaryIP.Size = new System.Drawing.Size(141, 19);
            this.m_hTextSecondaryIP.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(9, 19);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(118, 12);
            this.label3.TabIndex = 0;
            this.label3.Text = "ホスト名またはIPアドレス";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(9, 59);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(57, 12);
            this.label4.TabIndex = 2;
            this.label4.Text = "ポート番号";
            // 
            // m_hTextSecondaryPort
            // 
            this.m_hTextSecondaryPort.Location = new System.Drawing.Point(70, 56);
            this.m_hTextSecondaryPort.Name = "m_hTextSecondaryPort";
            this.m_hTextSecondaryPort.Size = new System.Drawing.Size(82, 19);
            this.m_hTextSecondaryPort.TabIndex = 3;
            // 
            // m_hTextMailAddress
            // 
            this.m_hTextMailAddress.Location = new System.Drawing.Point(81, 129);
            this.m_hTextMailAddress.Name = "m_hTextMailAddress";
            this.m_hTextMailAddress.Size = new System.Drawing.Size(252, 19);
            this.m_hTextMailAddress.TabIndex = 5;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 132);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(69, 12);
            this.label5.TabIndex = 4;
            this.label5.Text = "メールアドレス";
            // 
            // GAddressEdit
            // 
            this.AcceptButton = this.m_hBtnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.m_hBtnCancel;
            this.ClientSize = new System.Drawing.Size(357, 187);
            this.Controls.Add(this.m_hTextMailAddress);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.m_hTextName);
            this.Controls.Add(this.m_hLabelName);
            this.Controls.Add(this.m_hBtnCancel);
            this.Controls.Add(this.m_hBtnOK);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GAddressEdit";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "送信先の設定";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

		private void OnOkClick(object sender, System.EventArgs e)
		{
			// Each failed check shows a warning and returns without setting DialogResult, so the
			// dialog stays open for correction.
			if( m_hTextName.Text.Trim() == "" ){
				MessageBox.Show("名前は必ず入力してくださいね。\r\nさもないと、誰に送ったかわかんなくなっちゃいますよ。", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
			}else if( m_hTextName.Text.IndexOfAny( new char[]{'(', ')', '\\', ':', '/', '*', '?', '"', '<', '>', '|' } ) >= 0 ){
				MessageBox.Show("一身上の都合により、名前に　\\:/*?\"<>|()　は使わないでいただけますでしょうか。 ", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
			}else if( m_hTextPrimaryIP.Text.Trim() == "" && m_hTextSecondaryIP.Text.Trim() == "" && m_hTextMailAddress.Text.Trim() == ""){
				MessageBox.Show("ホスト名またはIPアドレスかメールアドレスのいずれかひとつは必ず入力してください。。", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
			}else if( m_hTextPrimaryIP.Text.Trim() != "" && m_hTextPrimaryPort.Text.Trim() == "" ){
				MessageBox.Show("プライマリポート番号を入力してください。", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
			}else if( m_hTextSecondaryIP.Text.Trim() != "" && m_hTextSecondaryPort.Text.Trim() == "" ){
				MessageBox.Show("セカンダリポート番号を入力してください。", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
			}else {
				// ポート番号チェック
				try{
					// The converted value is discarded; only the exception matters. Non-numeric
					// text or out-of-range text such as "70000" throws and is reported.
					if( m_hTextPrimaryPort.Text.Trim() != "" ) { UInt16 nPrimaryPort = Convert.ToUInt16( m_hTextPrimaryPort.Text ); }
				}catch( Exception ){
					MessageBox.Show("プライマリポート番号が不正です。", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
					return;
				}

				try{
					if( m_hTextSecondaryPort.Text.Trim() != "" ) { UInt16 nSecondaryPort = Convert.ToUInt16( m_hTextSecondaryPort.Text ); }
				}catch( Exception ){
					MessageBox.Show("セカンダリポート番号が不正です。", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
					return;
				}
				//名前の重複チェック
				if( !m_bIsEdit ){
					//新規作成の場合
					string sName = m_hTextName.Text.Trim();
					// Exact, case-sensitive match of the trimmed name against every stored name.
					for( int i = 0; i < m_hAddresses.Length; i ++ ) {
						if( sName == m_hAddresses[i].Name ) {
							MessageBox.Show( sName + "はすでに登録されております。\r\n名前をキーにしているので重複されると困ります。", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
							return;
						}
					}
				}

				//送信方法の設定
				if( m_bIsEdit ){
					// Array order fixes the SendDefault indices 0, 1 and 2.
					string [] ipList	= new string[]{ m_hTextPrimaryIP.Text.Trim(), m_hTextSecondaryIP.Text.Trim(), m_hTextMailAddress.Text.Trim() };
					m_nSendDefault = m_hAddressEdit.SendDefault;
					// Steps forward, wrapping 2 to 0, from the stored choice to the first
					// non-empty route. With stored 0, both IPs empty and mail set, it goes 0→1→2
					// and stops. The stored value must be 0–2.
					while( ipList[ m_nSendDefault ] == "" ) {
						m_nSendDefault = ( m_nSendDefault == 2 ) ? 0 : m_nSendDefault + 1;
					}
				}else{
					// A new entry keeps 0 when a primary IP is given. Otherwise it falls to
					// secondary (1), or mail (2) when both IPs are empty.
					if( m_hTextPrimaryIP.Text.Trim() == "" ){
						if(m_hTextSecondaryIP.Text.Trim() == "" ) { m_nSendDefault = 2; } else { m_nSendDefault = 1; }
					}
				}

				// The OK button has no DialogResult of its own, so this line is the only path that
				// returns OK to the caller.
				DialogResult		= DialogResult.OK;
				Close();
			}
		}
	}
}
