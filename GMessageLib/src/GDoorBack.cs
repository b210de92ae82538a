/*
 * A borderless 32×32 topmost window that paints the image set through FormImage at its top-left
 * corner, double-buffered. It matches GDoor except that it sets no yellow background or
 * transparency key, so no colour in it is made see-through.
 */
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace GMessageLib
{
	/// <summary>
	/// GDoorBack の概要の説明です。
	/// </summary>
	public class GDoorBack : System.Windows.Forms.Form
	{
		private System.Drawing.Image	_image;
		private System.ComponentModel.Container components = null;

		public GDoorBack()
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
				// Disposes the partly built form if InitializeComponent or SetStyle throws, then
				// rethrows the same exception.
				Dispose();
				throw;
			}
		}

		public System.Drawing.Image FormImage
		{
			set
			{ 
				// Setting the image does not repaint; the image is drawn the next time OnPaint
				// runs.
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
			// With no image set, nothing is drawn. base.OnPaint is not called, so handlers
			// attached to the Paint event are not raised.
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
			// GDoorBack
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(32, 32);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
			this.MinimumSize = new System.Drawing.Size(32, 32);
			this.Name = "GDoorBack";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
			this.TopMost = true;
			this.ResumeLayout(false);
		}

	}
}
