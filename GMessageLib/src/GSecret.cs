/*
 * A small borderless topmost window that loops through twelve ImageList frames every 100 ms and
 * paints the current one. Lime is both its background and its transparency key, so only the figure
 * shows. The user can drag it with the left mouse button. Its context menu reports a choice
 * through the SecretContextSelect delegate: 0 for the first item and 1 for the second.
 */
using System;
using System.Threading;
using System.ComponentModel;
using System.Windows.Forms;
using System.Drawing;

namespace GMessageLib
{
	/// <summary>
	/// GSecret の概要の説明です。
	/// </summary>
	public partial class GSecret : System.Windows.Forms.Form
	{
		#region デリゲート宣言
		/// <summary>
		/// メニュー選択通知デリゲート。
		/// </summary>
		public delegate void SecretContextMenuSelectHandler(Int32 nType);
		#endregion
 
		#region フィールド定義
		private System.Windows.Forms.Timer m_hTimer;
		private Int32 m_nSequence;
		private System.Drawing.Image	m_hImage;
		/// <summary>
		/// A boxed Point, so that null can mean no left-button press has happened yet; once set, it
		/// is only replaced and never cleared.
		/// </summary>
		private System.ValueType	m_hPointMouse;
		private System.Windows.Forms.ImageList m_hImageList;
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ContextMenuStrip m_hSecretContextMenu;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuPass;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuBack;
		/// <summary>
		/// Both menu handlers call this without a null check, so it must be assigned before the
		/// menu is used.
		/// </summary>
		public SecretContextMenuSelectHandler SecretContextSelect;
		#endregion

		/// <summary>
		/// GSecret のコンストラクション。
		/// </summary>
		public GSecret()
		{
			try
			{
				InitializeComponent();

				this.m_hImage = null;
				this.m_nSequence = 0;

				// The timer is created after InitializeComponent because it needs the components
				// container; disposing that container in Dispose also disposes the timer.
				m_hTimer = new System.Windows.Forms.Timer(components);
				m_hTimer.Interval = 100;
				m_hTimer.Tick +=new EventHandler(OnTimerTick);

				this.m_hTimer.Start();
			}
			catch
			{
				Dispose();
				throw;
			}
		}
		/// <summary>
		/// リソースのクリーンアップ
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			try
			{
				if( disposing )
				{
					if(components != null)
					{
						components.Dispose();
					}
				}
			}
			finally
			{
				base.Dispose( disposing );
			}
		}

		/// <summary>
		/// メインスレッドタイマーのタイムアウト時にコールバックされる関数。
		/// </summary>
		/// <param name="p_hSender">コールバック元</param>
		/// <param name="p_hEventArgs">パラメータ</param>
		protected void OnTimerTick(object p_hSender, EventArgs p_hEventArgs)
		{
			// 12 is the number of images the ImageList is built with.
			if(this.m_nSequence == 12)
			{
				this.m_nSequence = 0;
			}
			// The frame is read before the index moves on, so the order runs 0, 1, ... 11, then
			// back to 0. Each read is a new bitmap, so the one it replaces is released.
			if (this.m_hImage != null)
			{
				this.m_hImage.Dispose();
			}
			this.m_hImage = this.m_hImageList.Images[this.m_nSequence++];
			// Invalidate only queues a repaint; OnPaint then draws the frame just stored.
			this.Invalidate();
		}

		/// <summary>
		/// ペイント
		/// </summary>
		/// <param name="pe">ペイントイベント情報</param>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
		{
			Image hImage = this.m_hImage;

			if (hImage != null)
			{
				pe.Graphics.DrawImage(hImage, 0, 0);
			}
		}

		///////////////////////////////////////////////////////////////////////////////
		/// <summary>
		/// デザイナ サポートに必要なメソッドです。
		/// このメソッドの内容をコード エディタで変更しないようにしてください。
		/// </summary>
		private void InitializeComponent()
		{
			components = new System.ComponentModel.Container();
			m_hSecretContextMenu = new System.Windows.Forms.ContextMenuStrip(components);
			m_hToolStripMenuPass = new System.Windows.Forms.ToolStripMenuItem();
			m_hToolStripMenuBack = new System.Windows.Forms.ToolStripMenuItem();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GSecret));
			m_hImageList = new System.Windows.Forms.ImageList(this.components);
			m_hSecretContextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_hSecretContextMenu
			// 
			this.m_hSecretContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_hToolStripMenuPass,
            this.m_hToolStripMenuBack});
			this.m_hSecretContextMenu.Name = "m_hSecretContextMenu";
			this.m_hSecretContextMenu.ShowImageMargin = false;
			this.m_hSecretContextMenu.Size = new System.Drawing.Size(128, 98);
			// 
			// m_hToolStripMenuPass
			// 
			this.m_hToolStripMenuPass.Name = "m_hToolStripMenuPass";
			this.m_hToolStripMenuPass.Size = new System.Drawing.Size(127, 22);
			this.m_hToolStripMenuPass.Text = "パスワード(&P)";
			this.m_hToolStripMenuPass.Click += new System.EventHandler(this.OnContextPassClick);
			// 
			// m_hToolStripMenuBack
			// 
			this.m_hToolStripMenuBack.Name = "m_hToolStripMenuBack";
			this.m_hToolStripMenuBack.Size = new System.Drawing.Size(127, 22);
			this.m_hToolStripMenuBack.Text = "帰れ(&B)";
			this.m_hToolStripMenuBack.Click += new System.EventHandler(this.OnContextBackClick);
			// 
			// m_hImageList
			// 
			this.m_hImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_hImageList.ImageStream")));
			this.m_hImageList.TransparentColor = System.Drawing.Color.Lime;
			this.m_hImageList.Images.SetKeyName(0, "chikanotoko001.bmp");
			this.m_hImageList.Images.SetKeyName(1, "chikanotoko002.bmp");
			this.m_hImageList.Images.SetKeyName(2, "chikanotoko003.bmp");
			this.m_hImageList.Images.SetKeyName(3, "chikanotoko004.bmp");
			this.m_hImageList.Images.SetKeyName(4, "chikanotoko005.bmp");
			this.m_hImageList.Images.SetKeyName(5, "chikanotoko006.bmp");
			this.m_hImageList.Images.SetKeyName(6, "chikanotoko007.bmp");
			this.m_hImageList.Images.SetKeyName(7, "chikanotoko008.bmp");
			this.m_hImageList.Images.SetKeyName(8, "chikanotoko009.bmp");
			this.m_hImageList.Images.SetKeyName(9, "chikanotoko010.bmp");
			this.m_hImageList.Images.SetKeyName(10, "chikanotoko011.bmp");
			this.m_hImageList.Images.SetKeyName(11, "chikanotoko012.bmp");
			// 
			// GSecret
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.Color.Lime;
			this.ClientSize = new System.Drawing.Size(36, 32);
			this.ContextMenuStrip = this.m_hSecretContextMenu;
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MinimumSize = new System.Drawing.Size(36, 32);
			this.Name = "GSecret";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.TransparencyKey = System.Drawing.Color.Lime;
			this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
			this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
			m_hSecretContextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
		}

		private void OnContextPassClick(object sender, EventArgs e)
		{
			SecretContextSelect(0);
		}

		private void OnContextBackClick(object sender, EventArgs e)
		{
			SecretContextSelect(1);
		}

		/// <summary>
		/// 枠なしウィンドウを左ボタンでドラッグして動かす
		/// </summary>
		private void OnMouseDown(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				m_hPointMouse = new Point(e.X, e.Y);
			}
		}

		private void OnMouseMove(object sender, MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left && m_hPointMouse != null)
			{
				Point hPoint = (Point)m_hPointMouse;
				// Moves the window by how far the cursor has moved from the grab point, both in
				// client coordinates. E.g. grabbed at (10, 5) with the cursor now at (14, 5) gives
				// Left + 4, which keeps the grab point under the cursor.
				this.Location = new Point(this.Left + e.X - hPoint.X, this.Top + e.Y - hPoint.Y);
			}
		}
	}
}
