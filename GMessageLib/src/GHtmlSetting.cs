/*
 * A user control that only hosts a toolstrip with its grip hidden, built by designer code; it adds
 * no behavior of its own.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GMessageLib
{
	/// <summary>
	/// HTMLの各種確認設定コントローラクラスです。
	/// </summary>
	public class GHtmlSetting : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ToolStrip m_hToolStrip;

		/// <summary> 
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		public GHtmlSetting()
		{
			// この呼び出しは Windows.Forms フォーム デザイナで必要です。
			InitializeComponent();
		}
		private void DisposeComponents()
		{
			if(components != null)
			{
				components.Dispose();
			}
		}

		/// <summary> 
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// When disposing is true, the designer container is released first, and the finally
			// still runs base disposal if that throws. On the finalizer path only the base is
			// called.
			if( disposing )
			{
				try
				{
					DisposeComponents();
				}
				finally
				{
					base.Dispose( disposing );
				}
			}
			else
			{
				base.Dispose( false );
			}
		}
		#region コンポーネント デザイナで生成されたコード
		/// <summary> 
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			this.m_hToolStrip = new System.Windows.Forms.ToolStrip();
			this.SuspendLayout();
			// 
			// m_hToolStrip
			// 
			this.m_hToolStrip.GripStyle = ToolStripGripStyle.Hidden;
			this.m_hToolStrip.Location = new System.Drawing.Point(0, 0);
			this.m_hToolStrip.Name = "m_hToolStrip";
			this.m_hToolStrip.Size = new System.Drawing.Size(324, 25);
			this.m_hToolStrip.Stretch = true;
			this.m_hToolStrip.TabIndex = 0;
			// 
			// GHtmlSetting
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_hToolStrip);
			this.Name = "GHtmlSetting";
			this.Size = new System.Drawing.Size(324, 25);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

	}
}
