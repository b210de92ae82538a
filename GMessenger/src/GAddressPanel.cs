/*
 * A Windows Forms user control that lists the addresses from GConfig whose IsExistPanel is set, in
 * an owner-drawn multi-select list with a toolbar and a context menu. ReadAddressList loads the
 * collection and builds m_hArrayPanelCollectionMap, which maps each list row to its index in that
 * collection. Drawing, the context menu, GetCurrentSendAddress and the connect test all go through
 * the map and recheck that the row text equals the address name. A mouse press stores the row
 * under the pointer in m_hDownIndex; the context menu reads it to show, and change, that address's
 * SendDefault, then saves the whole collection back through GConfig. The classes after the control
 * only carry fields.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GMessageLib;

namespace GMessenger
{
	/// <summary>
	/// アドレスパネルです。
	/// </summary>
	public class GAddressPanel : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// The three SendDefault values this panel knows. Each is also the index of its icon in
		/// m_hImageList (keys 0 Primary, 1 Secondary, 2 Mail), because OnListDrawItem indexes
		/// Images by SendDefault directly.
		/// </summary>
		private const int ADDRESS_PRIMARY	= 0;
		private const int ADDRESS_SECONDARY	= 1;
		private const int ADDRESS_MAIL		= 2;

		#region GAddressPanel()

		/// <summary>
		/// If anything before the last step of the try throws, bSuccess stays false and the finally
		/// disposes the half-built control before the exception propagates.
		/// </summary>
		public GAddressPanel(GForm p_hForm)
		{
			bool bSuccess = false;
			try
			{
				this.m_hListAddress			= null;
				this.m_hAddressCollection	= null;
				// AllPaintingInWmPaint works with the empty OnPaintBackground override so the
				// control is painted in one double-buffered pass.
				this.SetStyle( ControlStyles.DoubleBuffer | ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint, true );
				InitializeComponent();
				// -1 means the last mouse press hit no row; OnContextMenuOpening then disables all
				// three menu items.
				this.m_nDownIndex			= -1;

				this.m_hForm					= p_hForm;
				this.m_hArrayPanelCollectionMap	= new System.Collections.ArrayList();

				bSuccess = true;
			}
			finally
			{
				if (bSuccess == false) base.Dispose(true);
			}
		}

		#endregion
		#region SetSelectedIndexCollection

		/// <summary>
		/// The list holds item names, not indices, matched with FindStringExact. All rows are
		/// deselected first, then each name that is found is selected and names not found are
		/// ignored. For example, {"A","C"} on rows A, B, C selects rows 0 and 2.
		/// </summary>
		public void SetSelectedIndexCollection(ArrayList aryIndex)
		{
			if (m_hListAddress != null && aryIndex != null)
			{
				int i,j;
				
				i = 0;
				while(i < m_hListAddress.Items.Count)
				{
					m_hListAddress.SetSelected(i ,false);
					i++;
				}
				
				i = 0;
				while(i < aryIndex.Count)
				{
					j = m_hListAddress.FindStringExact((string)aryIndex[i]);
					if (j != -1)
					{
						this.m_hListAddress.SetSelected(j ,true);
					}
					i++;
				}
			}
		}

		#endregion
		#region delegate AddressPanelListHandler

		public delegate void AddressPanelListHandler(
			GAddressPanel sender,
			string sAddress,
			ArrayList aryIndex);
		/// <summary>
		/// Raised by OnSelectIndexChanged. sAddress is null when no row is selected, because the
		/// joined string starts as null.
		/// </summary>
		public virtual event AddressPanelListHandler ListSelectChanged;
		#endregion
		#region ReadAddressList

		// データ定義
		#region データ定義
		private GAddressCollection				m_hAddressCollection;
		/// <summary>
		/// Row of the list under the latest mouse press, or -1. The context menu and its click
		/// handlers act on this row, not on the selection.
		/// </summary>
		private int								m_nDownIndex;
		/// <summary>
		/// Entry i is the boxed index into m_hAddressCollection for list row i. Only addresses with
		/// IsExistPanel get rows, so a collection whose entry 1 has no panel gives the map {0, 2,
		/// ...}.
		/// </summary>
		private ArrayList						m_hArrayPanelCollectionMap;
		private GForm							m_hForm;
		#endregion

		/// <summary>
		/// Reads into a local collection first and stores it in the field only after the rows and
		/// map are rebuilt. When p_bInit is true, the saved selection from
		/// GConfig.GetSelectedAddress is reapplied. Exceptions are traced through GTrace and not
		/// rethrown.
		/// </summary>
		public void ReadAddressList(bool p_bInit)
		{
			GAddressCollection hAddressCollection		= null;
			try
			{
				int					i;

				GConfig.GetAddressList		( ref hAddressCollection );

				// Items and the row map are cleared together. Every later lookup assumes row i of
				// the list and entry i of the map describe the same address.
				// The list draws nothing until both and the collection are in place (Mono draws it
				// during Items.Add).
				this.m_hListAddress.BeginUpdate();
				this.m_hListAddress.Items.Clear();
				this.m_hArrayPanelCollectionMap.Clear();
				if ( hAddressCollection != null && this.m_hListAddress != null )
				{
					for( i = 0; i < hAddressCollection.Length; i++)
					{
						if ( hAddressCollection[i].IsExistPanel )
						{
							int nReturn;
							// Add returns the row where the item landed. That row must be the
							// map's last position, or row and map would drift apart. For example,
							// the third row added returns 2 while the map Count is 3.
							nReturn = this.m_hListAddress.Items.Add(hAddressCollection[i].Name);
							this.m_hArrayPanelCollectionMap.Add(i);
							if ( nReturn != this.m_hArrayPanelCollectionMap.Count - 1 )
							{
								MessageBox.Show("不整合がおきたので再起動キボンヌ。");
								return;
							}
						}
					}
				}
				this.m_hAddressCollection = hAddressCollection;
				this.m_hListAddress.EndUpdate();
				// Callers passing false, such as OnToolAddClick, restore the selection themselves.
				if ( p_bInit == true )
				{
					ArrayList aryIndex = null;
					GConfig.GetSelectedAddress	( ref aryIndex );
					if ( aryIndex != null )
					{
						//初期表示選択設定
						SetSelectedIndexCollection(aryIndex);
					}
				}
				return;
			}
			catch(Exception e)
			{
				object[] args = new object[]{e.Message};
				GTrace.TraceError(0, "アドレスパネルの初期化でエラーが発生しました。{0}", args);
			}
		}

		#endregion
		#region GetCurrentSendAddress

		/// <summary>
		/// 現在送信先に設定されているアドレスを取得します。
		/// </summary>
		public GAddressCollection GetCurrentSendAddress()
		{
			// Collects the selected rows in SelectedIndices order through the map. Returns an
			// empty collection when nothing is selected, and null after a name mismatch.
			GAddressCollection hAddressCollection = new GAddressCollection();
			//選択しているアドレスパネルのインデックスのループを開始
			//indexをenumしてそのアドレスを取る
			foreach( int index in this.m_hListAddress.SelectedIndices)
			{
				int nRealIndex = (int)m_hArrayPanelCollectionMap[index];
				hAddressCollection.AddAddress(this.m_hAddressCollection[nRealIndex]);

				if ( this.m_hAddressCollection[nRealIndex].Name != (string)this.m_hListAddress.Items[index] )
				{
					MessageBox.Show("不整合がおきたので再起動キボンヌ。");
					return null;
				}
			}

			return hAddressCollection;
		}

		#endregion
		#region Dispose

		private void DisposeComponents()
		{
			if(components != null)
			{
				components.Dispose();
			}
		}

		#endregion
		#region OnPaint

		/// <summary>
		/// Draws a separator line at y 25, just under the 25-pixel toolbar. OnResize starts the
		/// list at y 26.
		/// </summary>
		protected override void OnPaint(PaintEventArgs e)
		{
			Pen shadowPen = new Pen(SystemColors.ControlDark);
			e.Graphics.DrawLine(shadowPen, 0, 25, this.ClientRectangle.Width, 25);
			shadowPen.Dispose();
			base.OnPaint(e);
		}

		#endregion
		#region OnPaintBackground

		/// <summary>
		/// Left empty so no background is erased before painting, which matches the style flags set
		/// in the constructor.
		/// </summary>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}

		#endregion
		#region OnResize

		/// <summary>
		/// Fills the panel below the separator and overrides the designer location (15, 28). For
		/// example, a 200×300 panel gets a 200×274 list at (0, 26).
		/// </summary>
		protected override void OnResize(EventArgs e)
		{
			int	x		= 0;
			int y		= 0;
			int	nWidth	= 0;
			int nHeight	= 0;

			x			= 0;
			y			= 26;
			nWidth	= this.Width;
			nHeight	= this.Height - 26;

			m_hListAddress.Left		= x;
			m_hListAddress.Top		= y;
			m_hListAddress.Width	= nWidth;
			m_hListAddress.Height	= nHeight;

			base.OnResize(e);
		}

		#endregion
		#region InitializeComponent

		private System.Windows.Forms.ToolStrip _toolStrip;
		private System.Windows.Forms.ToolStripButton m_hToolStripEdit;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ImageList m_hImageList;
		private System.Windows.Forms.ContextMenuStrip m_hContextMenuStrip;
		private System.Windows.Forms.ToolStripMenuItem m_hPrimaryToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_hSecondaryToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_hMailAddressToolStripMenuItem;
		private System.Windows.Forms.ToolStripButton m_hToolStripBtnConnectTest;
		private ListBox m_hListAddress;
		private IContainer components;
		/// <summary>
		/// The image list key order set here must stay 0 Primary, 1 Secondary, 2 Mail to match the
		/// ADDRESS_ constants used as image indices.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GAddressPanel));
			this._toolStrip = new System.Windows.Forms.ToolStrip();
			this.m_hToolStripEdit = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.m_hToolStripBtnConnectTest = new System.Windows.Forms.ToolStripButton();
			this.m_hListAddress = new System.Windows.Forms.ListBox();
			this.m_hContextMenuStrip = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.m_hPrimaryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hSecondaryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hMailAddressToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hImageList = new System.Windows.Forms.ImageList(this.components);
			this._toolStrip.SuspendLayout();
			this.m_hContextMenuStrip.SuspendLayout();
			this.SuspendLayout();

			// 
			// _toolStrip
			// 
			this._toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this._toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																						this.m_hToolStripEdit,
                        this.toolStripSeparator1, this.m_hToolStripBtnConnectTest});
			this._toolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
			this._toolStrip.Location = new System.Drawing.Point(0, 0);
			this._toolStrip.Margin = new System.Windows.Forms.Padding(3, 0, 3, 0);
			this._toolStrip.Name = "_toolStrip";
			this._toolStrip.Size = new System.Drawing.Size(150, 25);
			this._toolStrip.Stretch = true;
			this._toolStrip.TabIndex = 1;
			// 
			// m_hToolStripEdit
			// 
			this.m_hToolStripEdit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolStripEdit.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripEdit.Image")));
			this.m_hToolStripEdit.ImageTransparentColor = System.Drawing.Color.Yellow;
			this.m_hToolStripEdit.Name = "m_hToolStripEdit";
			this.m_hToolStripEdit.Size = new System.Drawing.Size(23, 22);
			this.m_hToolStripEdit.Text = "アドレス設定";
			this.m_hToolStripEdit.Click += new System.EventHandler(this.OnToolAddClick);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// m_hToolStripBtnConnectTest
			// 
			this.m_hToolStripBtnConnectTest.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolStripBtnConnectTest.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripBtnConnectTest.Image")));
			this.m_hToolStripBtnConnectTest.ImageTransparentColor = System.Drawing.Color.Yellow;
			this.m_hToolStripBtnConnectTest.Name = "m_hToolStripBtnConnectTest";
			this.m_hToolStripBtnConnectTest.Size = new System.Drawing.Size(23, 22);
			this.m_hToolStripBtnConnectTest.Text = "接続テスト";
			this.m_hToolStripBtnConnectTest.Click += new System.EventHandler(this.OnToolConnectTestClick);
			// 
			// m_hListAddress
			// 
			this.m_hListAddress.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.m_hListAddress.ContextMenuStrip = this.m_hContextMenuStrip;
			this.m_hListAddress.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.m_hListAddress.FormattingEnabled = true;
			this.m_hListAddress.IntegralHeight = false;
			this.m_hListAddress.ItemHeight = 16;
			this.m_hListAddress.Location = new System.Drawing.Point(15, 28);
			this.m_hListAddress.Name = "m_hListAddress";
			this.m_hListAddress.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.m_hListAddress.Size = new System.Drawing.Size(122, 120);
			this.m_hListAddress.TabIndex = 2;
			this.m_hListAddress.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnListDrawItem);
			this.m_hListAddress.SelectedIndexChanged += new System.EventHandler(this.OnSelectIndexChanged);
			this.m_hListAddress.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnListMouseDown);
			// 
			// m_hContextMenuStrip
			// 
			this.m_hContextMenuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
																								 this.m_hPrimaryToolStripMenuItem,
																								 this.m_hSecondaryToolStripMenuItem,
																								 this.m_hMailAddressToolStripMenuItem});
			this.m_hContextMenuStrip.Name = "m_hContextMenuStrip";
			this.m_hContextMenuStrip.ShowCheckMargin = true;
			this.m_hContextMenuStrip.Size = new System.Drawing.Size(175, 92);
			this.m_hContextMenuStrip.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
			// 
			// m_hPrimaryToolStripMenuItem
			// 
			this.m_hPrimaryToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("m_hPrimaryToolStripMenuItem.Image")));
			this.m_hPrimaryToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Yellow;
			this.m_hPrimaryToolStripMenuItem.Name = "m_hPrimaryToolStripMenuItem";
			this.m_hPrimaryToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
			this.m_hPrimaryToolStripMenuItem.Text = "プライマリアドレス";
			this.m_hPrimaryToolStripMenuItem.Click += new System.EventHandler(this.OnContextPrimaryClick);
			// 
			// m_hSecondaryToolStripMenuItem
			// 
			this.m_hSecondaryToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("m_hSecondaryToolStripMenuItem.Image")));
			this.m_hSecondaryToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Yellow;
			this.m_hSecondaryToolStripMenuItem.Name = "m_hSecondaryToolStripMenuItem";
			this.m_hSecondaryToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
			this.m_hSecondaryToolStripMenuItem.Text = "セカンダリアドレス";
			this.m_hSecondaryToolStripMenuItem.Click += new System.EventHandler(this.OnContextSecondaryClick);
			// 
			// m_hMailAddressToolStripMenuItem
			// 
			this.m_hMailAddressToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("m_hMailAddressToolStripMenuItem.Image")));
			this.m_hMailAddressToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Yellow;
			this.m_hMailAddressToolStripMenuItem.Name = "m_hMailAddressToolStripMenuItem";
			this.m_hMailAddressToolStripMenuItem.Size = new System.Drawing.Size(174, 22);
			this.m_hMailAddressToolStripMenuItem.Text = "メールアドレス";
			this.m_hMailAddressToolStripMenuItem.Click += new System.EventHandler(this.OnContextMailClick);
			// 
			// m_hImageList
			// 
			this.m_hImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_hImageList.ImageStream")));
			this.m_hImageList.TransparentColor = System.Drawing.Color.Yellow;
			this.m_hImageList.Images.SetKeyName(0, "Primary.bmp");
			this.m_hImageList.Images.SetKeyName(1, "Secondary.bmp");
			this.m_hImageList.Images.SetKeyName(2, "Mail.bmp");
			// 
			// GAddressPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_hListAddress);
			this.Controls.Add(this._toolStrip);
			this.Name = "GAddressPanel";
			this._toolStrip.ResumeLayout(false);
			this._toolStrip.PerformLayout();
			this.m_hContextMenuStrip.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
		#region OnSelectIndexChanged

		/// <summary>
		/// Builds the selected names joined by "、" plus a list of those names. For example, with
		/// rows A and C selected it passes "A、C" and {"A","C"}. Exceptions are traced instead of
		/// reaching the list box.
		/// </summary>
		private void OnSelectIndexChanged(object sender, System.EventArgs e)
		{
			string sListAdd = null;
			string sSeparate = "、";
			int i;
			try
			{
				ListBox hList					= (System.Windows.Forms.ListBox)sender;
				ListBox.SelectedIndexCollection hSelectedIndices	= hList.SelectedIndices;
				ArrayList aryIndex				= new ArrayList();

				for ( i = 0; i < hSelectedIndices.Count; i++)
				{
					sListAdd = sListAdd + hList.Items[hSelectedIndices[i]];
					if ( i < hSelectedIndices.Count - 1 )
					{
						sListAdd = sListAdd + sSeparate;
					}
					aryIndex.Add(hList.Items[hSelectedIndices[i]]);
				}

				if ( ListSelectChanged != null )
				{
					ListSelectChanged(this, sListAdd, aryIndex);
				}
			}
			catch(Exception ex)
			{
				GTrace.TraceError(0, "アドレスの選択変更の処理に失敗しました。{0}", ex.Message);
			}
		}

		#endregion
		#region OnListDrawItem

		/// <summary>
		/// Fills the row with a fixed highlight color when selected, otherwise with the list back
		/// color. It then draws the icon chosen by SendDefault at the row origin and the text 16 px
		/// right and 2 px down. For example, a row at (0, 32) gets its icon at (0, 32) and its text
		/// at (16, 34).
		/// </summary>
		private void OnListDrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
		{
			Brush drawBrush ;
			// Draw the background of the ListBox control for each item.
			if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) 
			{
				drawBrush= new SolidBrush(Color.FromArgb(175, 196, 248));
			}
			else
			{
				drawBrush= new SolidBrush(this.m_hListAddress.BackColor);
			}

			// Draw the current item text based on the current Font and the custom brush settings.
			Rectangle r = e.Bounds;
			e.Graphics.FillRectangle(drawBrush, r);
			drawBrush.Dispose();
			// When the list has no rows, only the background and focus rectangle are drawn.
			if ( this.m_hListAddress.Items.Count > 0)
			{
				int nRealIndex = (int)m_hArrayPanelCollectionMap[e.Index];
				GAddress hAddress	= this.m_hAddressCollection[nRealIndex];
				string sElement = (string)this.m_hListAddress.Items[e.Index];
				if ( this.m_hAddressCollection[nRealIndex].Name != sElement )
				{
					MessageBox.Show("不整合がおきたので再起動キボンヌ。");
					return;
				}
				Rectangle rImage	= e.Bounds;
				e.Graphics.DrawImage(this.m_hImageList.Images[hAddress.SendDefault], rImage.X, rImage.Y);

				Color		TextColor = this.m_hListAddress.ForeColor;
				drawBrush = new SolidBrush( TextColor );
				e.Graphics.DrawString(this.m_hListAddress.Items[e.Index].ToString(), e.Font, drawBrush, e.Bounds.X + 16, e.Bounds.Y + 2);
				drawBrush.Dispose();
			}
			// If the ListBox has focus, draw a focus rectangle around the selected item.
			e.DrawFocusRectangle();
		}

		#endregion
		#region OnListMouseDown

		/// <summary>
		/// Records the row under the pointer for any button. A right press also gives the list
		/// focus first. IndexFromPoint yields -1 outside all rows, and that value is what the
		/// context menu later treats as no address.
		/// </summary>
		private void OnListMouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Right)
			{
				this.m_hListAddress.Focus();
				if ( this.m_hListAddress.IndexFromPoint(e.X, e.Y) == -1 )
				{
					this.m_nDownIndex = -1;
					return;
				}
			}

			this.m_nDownIndex = this.m_hListAddress.IndexFromPoint(e.X, e.Y);
		}

		#endregion
		#region OnToolAddClick

		/// <summary>
		/// Opens the address book modally. On OK, it captures the selected names before
		/// ReadAddressList clears the rows, then reselects by name, so the selection survives rows
		/// moving. The dialog is disposed after it closes, whatever the result.
		/// </summary>
		private void OnToolAddClick(object sender, System.EventArgs e)
		{
			GAddressBook hAddressBook = new GAddressBook();
			DialogResult hDialogResult = hAddressBook.ShowDialog();
			if ( hDialogResult == DialogResult.OK)
			{
				int i;

				ListBox.SelectedIndexCollection hSelectedIndices	= this.m_hListAddress.SelectedIndices;
				ArrayList aryIndex				= new ArrayList();
				for ( i = 0; i < hSelectedIndices.Count; i++)
				{
					aryIndex.Add(this.m_hListAddress.Items[hSelectedIndices[i]]);
				}

				ReadAddressList(false);
				SetSelectedIndexCollection(aryIndex);
			}
			hAddressBook.Dispose();
		}

		#endregion
		#region OnContextMenuOpening

		/// <summary>
		/// Uses the row from the mouse press that opened the menu. With -1, all items are disabled,
		/// unchecked and given plain labels. Otherwise each item is enabled only when its address
		/// string is not empty, and shows that value in parentheses. The check mark follows
		/// SendDefault, and any value outside 0 to 2 leaves all items unchecked.
		/// </summary>
		private void OnContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			int nListBoxIndex = this.m_nDownIndex;
			if ( nListBoxIndex < 0 )
			{
				//アドレスが選択されていない
				this.m_hPrimaryToolStripMenuItem.Text					= "プライマリ";
				this.m_hSecondaryToolStripMenuItem.Text					= "セカンダリ";
				this.m_hMailAddressToolStripMenuItem.Text				= "メールアドレス";
				this.m_hPrimaryToolStripMenuItem.Enabled				= false;
				this.m_hSecondaryToolStripMenuItem.Enabled				= false;
				this.m_hMailAddressToolStripMenuItem.Enabled			= false;
				this.m_hPrimaryToolStripMenuItem.Checked				= false;
				this.m_hSecondaryToolStripMenuItem.Checked				= false;
				this.m_hMailAddressToolStripMenuItem.Checked			= false;
			}
			else
			{
				int nRealIndex = (int)m_hArrayPanelCollectionMap[nListBoxIndex];
				GAddress hAddress = this.m_hAddressCollection[nRealIndex];
				string sElement = (string)this.m_hListAddress.Items[this.m_nDownIndex];
				if ( this.m_hAddressCollection[nRealIndex].Name != sElement )
				{
					MessageBox.Show("不整合がおきたので再起動キボンヌ。");
					return;
				}

				if ( hAddress.IPPrimary != "" )
				{
					this.m_hPrimaryToolStripMenuItem.Enabled										= true;
					this.m_hPrimaryToolStripMenuItem.Text											= "プライマリ(" + hAddress.IPPrimary +")";
				}
				else
				{
					this.m_hPrimaryToolStripMenuItem.Enabled										= false;
					this.m_hPrimaryToolStripMenuItem.Text											= "プライマリ";
				}

				if ( hAddress.IPSecondary != "" )
				{
					this.m_hSecondaryToolStripMenuItem.Enabled										= true;
					this.m_hSecondaryToolStripMenuItem.Text											= "セカンダリ(" + hAddress.IPSecondary +")";
				}
				else
				{
					this.m_hSecondaryToolStripMenuItem.Enabled										= false;
					this.m_hSecondaryToolStripMenuItem.Text											= "セカンダリ";
				}

				if ( hAddress.EmailAddress != "" )
				{
					this.m_hMailAddressToolStripMenuItem.Enabled									= true;
					this.m_hMailAddressToolStripMenuItem.Text										= "メールアドレス(" + hAddress.EmailAddress + ")";
				}
				else
				{
					this.m_hMailAddressToolStripMenuItem.Enabled									= false;
					this.m_hMailAddressToolStripMenuItem.Text										= "メールアドレス";
				}

				switch(hAddress.SendDefault)
				{
					case ADDRESS_PRIMARY:
						m_hPrimaryToolStripMenuItem.Checked				= true;
						m_hSecondaryToolStripMenuItem.Checked			= false;
						m_hMailAddressToolStripMenuItem.Checked			= false;
					break;
					case ADDRESS_SECONDARY:
						m_hPrimaryToolStripMenuItem.Checked				= false;
						m_hSecondaryToolStripMenuItem.Checked			= true;
						m_hMailAddressToolStripMenuItem.Checked			= false;
					break;
					case ADDRESS_MAIL:
						m_hPrimaryToolStripMenuItem.Checked				= false;
						m_hSecondaryToolStripMenuItem.Checked			= false;
						m_hMailAddressToolStripMenuItem.Checked			= true;
					break;
					default:
						m_hPrimaryToolStripMenuItem.Checked				= false;
						m_hSecondaryToolStripMenuItem.Checked			= false;
						m_hMailAddressToolStripMenuItem.Checked			= false;
					break;
				}
			}
		}

		#endregion
		#region OnContextPrimaryClick

		/// <summary>
		/// Resolves m_nDownIndex through the map and verifies the name. Only when SendDefault
		/// actually changes does it save the whole collection through GConfig.SetAddressList and
		/// invalidate the list so the icon is redrawn. These handlers rely on the menu item being
		/// disabled when m_nDownIndex is -1.
		/// </summary>
		private void OnContextPrimaryClick(object sender, System.EventArgs e)
		{
			int nRealIndex = (int)m_hArrayPanelCollectionMap[this.m_nDownIndex];
			string sElement = (string)this.m_hListAddress.Items[this.m_nDownIndex];
			if ( this.m_hAddressCollection[nRealIndex].Name != sElement )
			{
				MessageBox.Show("不整合がおきたので再起動キボンヌ。");
				return;
			}

			if ( this.m_hAddressCollection[nRealIndex].SendDefault != ADDRESS_PRIMARY )
			{
				this.m_hAddressCollection[nRealIndex].SendDefault	= ADDRESS_PRIMARY;
				GConfig.SetAddressList		( ref m_hAddressCollection );
				this.m_hListAddress.Invalidate();
			}
		}

		#endregion
		#region OnContextSecondaryClick

		/// <summary>
		/// Same steps as OnContextPrimaryClick, setting ADDRESS_SECONDARY.
		/// </summary>
		private void OnContextSecondaryClick(object sender, System.EventArgs e)
		{
			int nRealIndex = (int)m_hArrayPanelCollectionMap[this.m_nDownIndex];
			string sElement = (string)this.m_hListAddress.Items[this.m_nDownIndex];
			if ( this.m_hAddressCollection[nRealIndex].Name != sElement )
			{
				MessageBox.Show("不整合がおきたので再起動キボンヌ。");
				return;
			}

			if ( this.m_hAddressCollection[nRealIndex].SendDefault != ADDRESS_SECONDARY )
			{
				this.m_hAddressCollection[nRealIndex].SendDefault		= ADDRESS_SECONDARY;
				GConfig.SetAddressList		( ref m_hAddressCollection );
				this.m_hListAddress.Invalidate();
			}
		}

		#endregion
		#region OnContextMailClick

		/// <summary>
		/// Same steps as OnContextPrimaryClick, setting ADDRESS_MAIL.
		/// </summary>
		private void OnContextMailClick(object sender, System.EventArgs e)
		{
			int nRealIndex = (int)m_hArrayPanelCollectionMap[this.m_nDownIndex];
			string sElement = (string)this.m_hListAddress.Items[this.m_nDownIndex];
			if ( this.m_hAddressCollection[nRealIndex].Name != sElement )
			{
				MessageBox.Show("不整合がおきたので再起動キボンヌ。");
				return;
			}

			if ( this.m_hAddressCollection[nRealIndex].SendDefault != ADDRESS_MAIL )
			{
				this.m_hAddressCollection[nRealIndex].SendDefault		= ADDRESS_MAIL;
				GConfig.SetAddressList		( ref m_hAddressCollection );
				this.m_hListAddress.Invalidate();
			}
		}

		#endregion
		#region OnToolConnectTestClick

		/// <summary>
		/// Gathers every listed row, not only the selected ones, in row order. It hands them with
		/// m_hForm to the GSendResult dialog. A name mismatch returns before any dialog is created,
		/// and the finally disposes the dialog even if ShowDialog throws.
		/// </summary>
		private void OnToolConnectTestClick(object sender, System.EventArgs e)
		{
			GSendResult hSendResult = null;
			int i;

			GAddressCollection	hConnectTestAddressCollection = new GAddressCollection();

			for ( i = 0; i < this.m_hArrayPanelCollectionMap.Count; i++)
			{
				int nRealIndex = (int)m_hArrayPanelCollectionMap[i];
				hConnectTestAddressCollection.AddAddress(this.m_hAddressCollection[nRealIndex]);

				if ( this.m_hAddressCollection[nRealIndex].Name != (string)this.m_hListAddress.Items[i] )
				{
					MessageBox.Show("不整合がおきたので再起動キボンヌ。");
					return;
				}
			}
			try
			{
				hSendResult = new GSendResult( hConnectTestAddressCollection, this.m_hForm);
				hSendResult.ShowDialog();
			}
			finally
			{
				if ( hSendResult != null ) hSendResult.Dispose();
			}
		}

		#endregion
		#region Dispose

		/// <summary>
		///アクティブになっているリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose(bool b)
		{
			// With disposing true, the components container is released first; it owns the context
			// menu and image list built with it. The finally guarantees base.Dispose still runs if
			// that throws.
			if(b)
			{
				try
				{
					this.DisposeComponents();
				}
				finally
				{
					base.Dispose(true);
 				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		#endregion
	}

	#region GMessageThreadParam
	/// <summary>
	/// 送信スレッドのパラメータ構造体
	/// </summary>
	public class GMessageThreadParam
	{
		/// <summary>
		/// A bag of public fields with no logic; nothing here checks or fills them.
		/// </summary>
		public GAddressCollection m_hAddresses;
		public int m_nWidth;
		public int m_nHeight;
		public string m_sBody;
		public string m_sPluginName;
		public int m_nBodyType;
		public string[] m_hArrayAttach;
		public bool m_bSecret;
		public GForm m_hForm;
		public GSendResult m_hSendResult;
		public int[] m_hReSendSelects;
	}
	#endregion
	#region GConnectThreadParam
	/// <summary>
	/// 接続試験スレッドのパラメータ構造体
	/// </summary>
	public class GConnectThreadParam
	{
		/// <summary>
		/// Like GMessageThreadParam but without the body, size and attachment fields.
		/// </summary>
		public GAddressCollection m_hAddresses;
		public GForm m_hForm;
		public GSendResult m_hSendResult;
		public int[] m_hReSendSelects;
	}
	#endregion
	#region GSendMessageThreadParam
	/// <summary>
	/// 送信スレッドのパラメータ構造体
	/// </summary>
	public class GSendMessageThreadParam
	{
		/// <summary>
		/// Single-address counterpart: one GAddress plus the message head, body and attachments,
		/// with m_hArrayReturn to collect results.
		/// </summary>
		public GAddress m_hAddress;
		public string m_sMsgHead;
		public string m_sMsgBody;
		public byte[][] m_hArrayAttachByte;
		public string[] m_hArrayFileName;
		public ArrayList m_hArrayReturn;
	}
	#endregion
	#region GSmtpMessageThreadParam
	/// <summary>
	/// SMTP送信スレッドのパラメータ構造体
	/// </summary>
	public class GSmtpMessageThreadParam
	{
		/// <summary>
		/// Holds everything one SMTP transfer needs, including server, port, auth and SSL flags,
		/// credentials and the MIME boundary, as plain public fields.
		/// </summary>
		public string m_sFrom;
		public ArrayList m_hArrayListTo;
		public string m_sMailHeader;
		public string m_sMailBody;
		public string m_sServer;
		public int m_nPortNumber;
		public bool m_bSmtpAuth;
		public bool m_bSmtpSSL;
		public string m_sUser;
		public string m_sPassword;
		public byte[][] m_hArrayAttachByte;
		public string[] m_hArrayFileName;
		public string m_sBoundary;
		public ArrayList m_hArrayReturn;
	}
	#endregion
	#region GConnectTestThreadParam
	/// <summary>
	/// 接続テストスレッドのパラメータ構造体
	/// </summary>
	public class GConnectTestThreadParam
	{
		/// <summary>
		/// Only the address to test and the list that receives its results.
		/// </summary>
		public GAddress m_hAddress;
		public ArrayList m_hArrayReturn;
	}
	#endregion

	#region GSendMessageState
	/// <summary>
	/// 送信ステート構造体
	/// </summary>
	public class GSendMessageState
	{
		/// <summary>
		/// Pairs a delegate with the form, address, result dialog and a list index, so one object
		/// can carry all of them together.
		/// </summary>
		public SendMessageThreadDelegate m_hSndMsgDelegate;
		public GForm m_hForm;
		public GAddress m_hAddress;
		public GSendResult m_hSendResult;
		public int m_nListIndex;
	}
	#endregion
	#region GSmtpMessageState
	/// <summary>
	/// SMTP送信ステート構造体
	/// </summary>
	public class GSmtpMessageState
	{
		/// <summary>
		/// Same layout as GSendMessageState, holding an SmtpMessageThreadDelegate instead.
		/// </summary>
		public SmtpMessageThreadDelegate m_hSmtpMsgDelegate;
		public GForm m_hForm;
		public GAddress m_hAddress;
		public GSendResult m_hSendResult;
		public int m_nListIndex;
	}
	#endregion
}
