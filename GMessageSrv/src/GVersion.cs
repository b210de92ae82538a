/*
 * Shows a fixed-size about dialog. The constructor builds the controls and then fills the label
 * with the assembly's product name and version. OK closes the dialog with DialogResult.OK.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;

namespace GMessageSrv
{
	/// <summary>
	/// バージョン情報
	/// </summary>
	public class GVersion : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label m_hLabelVersion;
		private System.Windows.Forms.Button m_hBtnOK;

		public GVersion()
		{
			InitializeComponent();
			Assembly hAssembly = Assembly.GetExecutingAssembly();
			m_hLabelVersion.Text = ((AssemblyProductAttribute)Attribute.GetCustomAttribute(hAssembly, typeof(AssemblyProductAttribute))).Product
				+ "\r\nVersion " + hAssembly.GetName().Version.ToString();
		}

		private void InitializeComponent()
		{
			this.m_hLabelVersion = new System.Windows.Forms.Label();
			this.m_hBtnOK = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// m_hLabelVersion
			// 
			this.m_hLabelVersion.Location = new System.Drawing.Point(12, 12);
			this.m_hLabelVersion.Name = "m_hLabelVersion";
			this.m_hLabelVersion.Size = new System.Drawing.Size(220, 36);
			this.m_hLabelVersion.TabIndex = 0;
			// 
			// m_hBtnOK
			// 
			this.m_hBtnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_hBtnOK.Location = new System.Drawing.Point(157, 56);
			this.m_hBtnOK.Name = "m_hBtnOK";
			this.m_hBtnOK.Size = new System.Drawing.Size(75, 23);
			this.m_hBtnOK.TabIndex = 1;
			this.m_hBtnOK.Text = "OK";
			// 
			// GVersion
			// 
			this.AcceptButton = this.m_hBtnOK;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(244, 91);
			this.Controls.Add(this.m_hLabelVersion);
			this.Controls.Add(this.m_hBtnOK);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GVersion";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "バージョン情報";
			this.ResumeLayout(false);
		}
	}
}
