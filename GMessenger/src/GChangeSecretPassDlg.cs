/*
 * Dialog for changing the maintenance password. OK closes it with DialogResult.OK only when the
 * typed current password equals the one given to the constructor and both new entries match. The
 * caller then reads NewPassword.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GMessenger
{
	/// <summary>
	/// 保守パスワードの変更（今のパスワードを確かめ、新しいパスワードを二度入れてもらう）
	/// </summary>
	public class GChangeSecretPassDlg : System.Windows.Forms.Form
	{
		// 今のパスワード。まだ無いときは空文字
		private string m_sOldPassword;

		public GChangeSecretPassDlg( string p_sOldPassword )
		{
			try
			{
				InitializeComponent();
				m_sOldPassword = p_sOldPassword;
			}
			catch
			{
				// Frees the partly built form before the exception reaches the caller.
				base.Dispose( true );
				throw;
			}
		}

		public string NewPassword
		{
			get { return m_hTextNewPass.Text; }
		}

		#region Windows フォーム デザイナで生成されたコード

		private void InitializeComponent()
		{
			this.m_hLabelOldPass = new System.Windows.Forms.Label();
			this.m_hTextOldPass = new System.Windows.Forms.TextBox();
			this.m_hLabelNewPass = new System.Windows.Forms.Label();
			this.m_hTextNewPass = new System.Windows.Forms.TextBox();
			this.m_hLabelConfirmPass = new System.Windows.Forms.Label();
			this.m_hTextConfirmPass = new System.Windows.Forms.TextBox();
			this.m_hBtnOK = new System.Windows.Forms.Button();
			this.m_hBtnCancel = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_hLabelOldPass
			// 
			this.m_hLabelOldPass.AutoSize = true;
			this.m_hLabelOldPass.Location = new System.Drawing.Point(12, 15);
			this.m_hLabelOldPass.Name = "m_hLabelOldPass";
			this.m_hLabelOldPass.TabIndex = 0;
			this.m_hLabelOldPass.Text = "今のパスワード";
			// 
			// m_hTextOldPass
			// 
			this.m_hTextOldPass.Location = new System.Drawing.Point(140, 12);
			this.m_hTextOldPass.Name = "m_hTextOldPass";
			this.m_hTextOldPass.PasswordChar = '*';
			this.m_hTextOldPass.Size = new System.Drawing.Size(140, 19);
			this.m_hTextOldPass.TabIndex = 1;
			// 
			// m_hLabelNewPass
			// 
			this.m_hLabelNewPass.AutoSize = true;
			this.m_hLabelNewPass.Location = new System.Drawing.Point(12, 40);
			this.m_hLabelNewPass.Name = "m_hLabelNewPass";
			this.m_hLabelNewPass.TabIndex = 2;
			this.m_hLabelNewPass.Text = "新しいパスワード";
			// 
			// m_hTextNewPass
			// 
			this.m_hTextNewPass.Location = new System.Drawing.Point(140, 37);
			this.m_hTextNewPass.Name = "m_hTextNewPass";
			this.m_hTextNewPass.PasswordChar = '*';
			this.m_hTextNewPass.Size = new System.Drawing.Size(140, 19);
			this.m_hTextNewPass.TabIndex = 3;
			// 
			// m_hLabelConfirmPass
			// 
			this.m_hLabelConfirmPass.AutoSize = true;
			this.m_hLabelConfirmPass.Location = new System.Drawing.Point(12, 65);
			this.m_hLabelConfirmPass.Name = "m_hLabelConfirmPass";
			this.m_hLabelConfirmPass.TabIndex = 4;
			this.m_hLabelConfirmPass.Text = "新しいパスワード(確認)";
			// 
			// m_hTextConfirmPass
			// 
			this.m_hTextConfirmPass.Location = new System.Drawing.Point(140, 62);
			this.m_hTextConfirmPass.Name = "m_hTextConfirmPass";
			this.m_hTextConfirmPass.PasswordChar = '*';
			this.m_hTextConfirmPass.Size = new System.Drawing.Size(140, 19);
			this.m_hTextConfirmPass.TabIndex = 5;
			// 
			// m_hBtnOK
			// 
			this.m_hBtnOK.Location = new System.Drawing.Point(205, 92);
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
			this.m_hBtnCancel.Location = new System.Drawing.Point(124, 92);
			this.m_hBtnCancel.Name = "m_hBtnCancel";
			this.m_hBtnCancel.Size = new System.Drawing.Size(75, 23);
			this.m_hBtnCancel.TabIndex = 6;
			this.m_hBtnCancel.Text = "キャンセル";
			this.m_hBtnCancel.UseVisualStyleBackColor = true;
			// 
			// GChangeSecretPassDlg
			// 
			this.AcceptButton = this.m_hBtnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.CancelButton = this.m_hBtnCancel;
			this.ClientSize = new System.Drawing.Size(292, 124);
			this.Controls.Add(this.m_hLabelOldPass);
			this.Controls.Add(this.m_hTextOldPass);
			this.Controls.Add(this.m_hLabelNewPass);
			this.Controls.Add(this.m_hTextNewPass);
			this.Controls.Add(this.m_hLabelConfirmPass);
			this.Controls.Add(this.m_hTextConfirmPass);
			this.Controls.Add(this.m_hBtnCancel);
			this.Controls.Add(this.m_hBtnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GChangeSecretPassDlg";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.Text = "保守パスワード設定";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		private void OnOkClick(object sender, System.EventArgs e)
		{
			// When no password exists yet, the stored value is an empty string, so an empty box
			// passes.
			if( m_hTextOldPass.Text != m_sOldPassword )
			{
				MessageBox.Show( "今のパスワードが違います。", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
				return;
			}
			if( m_hTextNewPass.Text != m_hTextConfirmPass.Text )
			{
				MessageBox.Show( "新しいパスワードが確認用と一致しません。", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
				return;
			}
			// The OK button has no DialogResult of its own, so a failed check above leaves the
			// dialog open. Two empty new-password boxes match and pass.
			this.DialogResult = DialogResult.OK;
			this.Close();
		}

		private System.Windows.Forms.Label		m_hLabelOldPass;
		private System.Windows.Forms.TextBox	m_hTextOldPass;
		private System.Windows.Forms.Label		m_hLabelNewPass;
		private System.Windows.Forms.TextBox	m_hTextNewPass;
		private System.Windows.Forms.Label		m_hLabelConfirmPass;
		private System.Windows.Forms.TextBox	m_hTextConfirmPass;
		private System.Windows.Forms.Button		m_hBtnOK;
		private System.Windows.Forms.Button		m_hBtnCancel;
	}
}
