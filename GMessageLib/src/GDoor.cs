/*
 * A borderless 32×32 topmost window that paints the image handed to it through FormImage at its
 * top-left corner. Yellow is both the background and the transparency key, so yellow pixels and
 * any unpainted area show whatever is behind the window. Painting is double-buffered and done only
 * in OnPaint.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GMessageLib
{
	/// <summary>
	/// GDoor の概要の説明です。
	/// </summary>
	public class GDoor : System.Windows.Forms.Form
	{
		private System.Drawing.Image	_image;
		private System.ComponentModel.Container components = null;

		public GDoor()
		{
			try
			{
				this._image = null;

				InitializeComponent();

				this.SetStyle(ControlStyles.UserPaint |
							ControlStyles.AllPaintingInWmPaint |
							ControlStyles.DoubleBuffer,
							true);
			}
			catch
			{
				// If construction fails, the partly built form is disposed before the exception
				// goes on to the caller.
				Dispose();
				throw;
			}
		}

		public System.Drawing.Image FormImage
		{
			set
			{ 
				// This only stores the image; nothing here repaints, so the new image appears at
				// the window's next paint.
				this._image = value;
			}
			get
			{
				return this._image;
			}
		}

		protected override void Dispose(bool disposing)
		{
			try
			{
				if(disposing)
				{
					if(components != null)
					{
						components.Dispose();
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

		///////////////////////////////////////////////////////////////////////////////
		protected override System.Windows.Forms.CreateParams CreateParams
		{
			get {
				CreateParams cp = base.CreateParams;
				// WS_EX_TOPMOST | WS_EX_TOOLWINDOW
				cp.ExStyle |= (0x00000008 | 0x00000080);
				return cp;
			}
		}
		
		/// <summary>
		/// ペイント
		/// </summary>
		/// <param name="pe">ペイントイベント情報</param>
		protected override void OnPaint(System.Windows.Forms.PaintEventArgs pe)
		{
			Image hImage = this._image;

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
			this.SuspendLayout();
			// 
			// GDoor
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(32, 32);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MinimumSize = new System.Drawing.Size(32, 32);
			this.Name = "GDoor";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.TransparencyKey = System.Drawing.Color.Yellow;
			this.BackColor = System.Drawing.Color.Yellow;
			this.ResumeLayout(false);
		}

	}
}
