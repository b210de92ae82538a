/*
 * Shows and edits the saved address list in a modal window: a ListView whose rows follow, position
 * for position, the GAddressCollection read from GConfig when the form is built. Toolbar handlers
 * add, edit, delete and reorder entries, and mark them as on or off the panel. Each change updates
 * the collection and the matching row together, writes the whole collection back through
 * GConfig.SetAddressList at once, and sets a modified flag. The list is owner-drawn: selected rows
 * get a blue fill, and entries not on the panel are drawn in gray. Selection changes decide which
 * toolbar buttons are enabled, and on closing the flag becomes the form's DialogResult.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using GMessageLib;

namespace GMessenger
{
        /// <summary>
        /// GAddressBook の概要の説明です。
        /// </summary>
        public class GAddressBook : System.Windows.Forms.Form
        {
                /// <summary>
                /// Entries shown by the form, kept so that entry i matches row i of m_hAddressList;
                /// the draw, edit, panel, delete and move handlers all index this collection with a
                /// row's Index.
                /// </summary>
                private GMessageLib.GAddressCollection		m_hAddressCollection;
                /// <summary>
                /// Set to true after each change that is written back to the config, and read only
                /// in OnFormClosing to choose the DialogResult.
                /// </summary>
                private bool								m_bModify;
                private System.Windows.Forms.ListView m_hAddressList;
                private System.Windows.Forms.ColumnHeader m_hHeadName;
                private System.Windows.Forms.ColumnHeader m_hHeadPIP;
                private System.Windows.Forms.ColumnHeader m_hHeadPPort;
                private System.Windows.Forms.ToolStrip m_hToolStrip;
                private System.Windows.Forms.ToolStripButton m_hToolStripBtnAdd;
                private System.Windows.Forms.ToolStripContainer m_hToolStripContainer;
                private System.Windows.Forms.ColumnHeader m_hHeadSIP;
                private System.Windows.Forms.ColumnHeader m_hHeadSPort;
                private System.Windows.Forms.ColumnHeader m_hHeadAddress;
                private System.Windows.Forms.ToolStripButton m_hToolStripBtnEdit;
                private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
                private System.Windows.Forms.ToolStripButton m_hToolStripBtnDelete;
                private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
                private System.Windows.Forms.ToolStripButton m_hToolStripBtnPanelAdd;
                private System.Windows.Forms.ToolStripButton m_hToolStripBtnPanelDelete;
                private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
                private System.Windows.Forms.ToolStripButton m_hToolStripBtnUp;
                private System.Windows.Forms.ToolStripButton m_hToolStripBtnDown;
                /// <summary>
                /// 必要なデザイナ変数です。
                /// </summary>
                private System.ComponentModel.Container components = null;

                /// <summary>
                /// Builds the controls, then loads the saved entries and adds one row per entry
                /// with six cells in column order: name, primary host, primary port, secondary
                /// host, secondary port and email address.
                /// </summary>
                public GAddressBook()
                {
                        //
                        // Windows Form デザイナ サポートに必要です。
                        //
                        SetStyle(ControlStyles.UserPaint|ControlStyles.AllPaintingInWmPaint|ControlStyles.DoubleBuffer,true);

                        m_hAddressCollection = null;
                        // InitializeComponent has to run before the fill loop below, because it
                        // creates m_hAddressList and its columns.
                        InitializeComponent();
                        m_bModify = false;

                        // When the settings cannot be read, construction stops here with an
                        // empty collection and list, so additions still have somewhere to go.
                        if( GConfig.GetAddressList( ref m_hAddressCollection ) == false )
                        {
                                m_hAddressCollection = new GAddressCollection();
                                return;
                        }
                        // A read that reports success but leaves the reference null is handled the
                        // same way as a failed read.
                        if( m_hAddressCollection == null )
                        {
                                m_hAddressCollection = new GAddressCollection();
                                return;
                        }

                        // Ports are ints turned into text with ToString; the edit handler later
                        // reads these cells back by sub-item position 1 to 5, so the order of the
                        // Add calls has to match the column order.
                        for( int loop = 0;loop < m_hAddressCollection.Length;loop++ )
                        {
                                ListViewItem		viewItem = m_hAddressList.Items.Add( m_hAddressCollection[loop].Name );
                                viewItem.SubItems.Add( m_hAddressCollection[loop].IPPrimary );
                                viewItem.SubItems.Add( m_hAddressCollection[loop].PortPrimary.ToString() );
                                viewItem.SubItems.Add( m_hAddressCollection[loop].IPSecondary );
                                viewItem.SubItems.Add( m_hAddressCollection[loop].PortSecondary.ToString() );
                                viewItem.SubItems.Add( m_hAddressCollection[loop].EmailAddress );
                        }
                }

                /// <summary>
                /// 使用されているリソースに後処理を実行します。
                /// </summary>
                protected override void Dispose( bool disposing )
                {
                        // The designer components are released only on explicit disposal; the
                        // finalizer path goes straight to the base class.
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
                /// デザイナ サポートに必要なメソッドです。
                /// このメソッドの内容をコード エディタで変更しないでください。
                /// </summary>
                private void InitializeComponent()
                {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GAddressBook));
			this.m_hAddressList = new System.Windows.Forms.ListView();
			this.m_hHeadName = new System.Windows.Forms.ColumnHeader();
			this.m_hHeadPIP = new System.Windows.Forms.ColumnHeader();
			this.m_hHeadPPort = new System.Windows.Forms.ColumnHeader();
			this.m_hHeadSIP = new System.Windows.Forms.ColumnHeader();
			this.m_hHeadSPort = new System.Windows.Forms.ColumnHeader();
			this.m_hHeadAddress = new System.Windows.Forms.ColumnHeader();
			this.m_hToolStrip = new System.Windows.Forms.ToolStrip();
			this.m_hToolStripBtnAdd = new System.Windows.Forms.ToolStripButton();
			this.m_hToolStripBtnEdit = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.m_hToolStripBtnDelete = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.m_hToolStripBtnPanelAdd = new System.Windows.Forms.ToolStripButton();
			this.m_hToolStripBtnPanelDelete = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.m_hToolStripBtnUp = new System.Windows.Forms.ToolStripButton();
			this.m_hToolStripBtnDown = new System.Windows.Forms.ToolStripButton();
			this.m_hToolStripContainer = new System.Windows.Forms.ToolStripContainer();
			this.m_hToolStrip.SuspendLayout();
			this.m_hToolStripContainer.ContentPanel.SuspendLayout();
			this.m_hToolStripContainer.TopToolStripPanel.SuspendLayout();
			this.m_hToolStripContainer.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_hAddressList
			// 
			this.m_hAddressList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_hHeadName,
            this.m_hHeadPIP,
            this.m_hHeadPPort,
            this.m_hHeadSIP,
            this.m_hHeadSPort,
            this.m_hHeadAddress});
			this.m_hAddressList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_hAddressList.FullRowSelect = true;
			this.m_hAddressList.Location = new System.Drawing.Point(0, 0);
			this.m_hAddressList.Name = "m_hAddressList";
			this.m_hAddressList.OwnerDraw = true;
			this.m_hAddressList.Size = new System.Drawing.Size(390, 193);
			this.m_hAddressList.TabIndex = 2;
			this.m_hAddressList.UseCompatibleStateImageBehavior = false;
			this.m_hAddressList.View = System.Windows.Forms.View.Details;
			this.m_hAddressList.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.OnListDrawItem);
			this.m_hAddressList.SelectedIndexChanged += new System.EventHandler(this.OnListSelectedIndexChanged);
			this.m_hAddressList.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.OnListDrawSubItem);
			this.m_hAddressList.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.OnListDrawColumnHeader);
			// 
			// m_hHeadName
			// 
			this.m_hHeadName.Text = "なまえ";
			this.m_hHeadName.Width = 80;
			// 
			// m_hHeadPIP
			// 
			this.m_hHeadPIP.Text = "ホスト名またはIPアドレス(プライマリ)";
			this.m_hHeadPIP.Width = 100;
			// 
			// m_hHeadPPort
			// 
			this.m_hHeadPPort.Text = "ポート番号(プライマリ)";
			// 
			// m_hHeadSIP
			// 
			this.m_hHeadSIP.Text = "ホスト名またはIPアドレス(セカンダリ)";
			this.m_hHeadSIP.Width = 100;
			// 
			// m_hHeadSPort
			// 
			this.m_hHeadSPort.Text = "ポート番号(セカンダリ)";
			// 
			// m_hHeadAddress
			// 
			this.m_hHeadAddress.Text = "メールアドレス";
			this.m_hHeadAddress.Width = 200;
			// 
			// m_hToolStrip
			// 
			this.m_hToolStrip.CanOverflow = false;
			this.m_hToolStrip.Dock = System.Windows.Forms.DockStyle.None;
			this.m_hToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_hToolStripBtnAdd,
            this.m_hToolStripBtnEdit,
            this.toolStripSeparator1,
            this.m_hToolStripBtnDelete,
            this.toolStripSeparator2,
            this.m_hToolStripBtnPanelAdd,
            this.m_hToolStripBtnPanelDelete,
            this.toolStripSeparator3,
            this.m_hToolStripBtnUp,
            this.m_hToolStripBtnDown});
			this.m_hToolStrip.Location = new System.Drawing.Point(0, 0);
			this.m_hToolStrip.Name = "m_hToolStrip";
			this.m_hToolStrip.Size = new System.Drawing.Size(390, 25);
			this.m_hToolStrip.Stretch = true;
			this.m_hToolStrip.TabIndex = 1;
			// 
			// m_hToolStripBtnAdd
			// 
			this.m_hToolStripBtnAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolStripBtnAdd.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripBtnAdd.Image")));
			this.m_hToolStripBtnAdd.ImageTransparentColor = System.Drawing.Color.Red;
			this.m_hToolStripBtnAdd.Name = "m_hToolStripBtnAdd";
			this.m_hToolStripBtnAdd.Size = new System.Drawing.Size(23, 22);
			this.m_hToolStripBtnAdd.Text = "新規追加";
			this.m_hToolStripBtnAdd.Click += new System.EventHandler(this.OnToolStripAddClick);
			// 
			// m_hToolStripBtnEdit
			// 
			this.m_hToolStripBtnEdit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolStripBtnEdit.Enabled = false;
			this.m_hToolStripBtnEdit.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripBtnEdit.Image")));
			this.m_hToolStripBtnEdit.ImageTransparentColor = System.Drawing.Color.Red;
			this.m_hToolStripBtnEdit.Name = "m_hToolStripBtnEdit";
			this.m_hToolStripBtnEdit.Size = new System.Drawing.Size(23, 22);
			this.m_hToolStripBtnEdit.Text = "編集";
			this.m_hToolStripBtnEdit.Click += new System.EventHandler(this.OnToolStripEditClick);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// m_hToolStripBtnDelete
			// 
			this.m_hToolStripBtnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolStripBtnDelete.Enabled = false;
			this.m_hToolStripBtnDelete.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripBtnDelete.Image")));
			this.m_hToolStripBtnDelete.ImageTransparentColor = System.Drawing.Color.Red;
			this.m_hToolStripBtnDelete.Name = "m_hToolStripBtnDelete";
			this.m_hToolStripBtnDelete.Size = new System.Drawing.Size(23, 22);
			this.m_hToolStripBtnDelete.Text = "削除";
			this.m_hToolStripBtnDelete.Click += new System.EventHandler(this.OnToolStripDeleteClick);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// m_hToolStripBtnPanelAdd
			// 
			this.m_hToolStripBtnPanelAdd.Enabled = false;
			this.m_hToolStripBtnPanelAdd.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripBtnPanelAdd.Image")));
			this.m_hToolStripBtnPanelAdd.ImageTransparentColor = System.Drawing.Color.Red;
			this.m_hToolStripBtnPanelAdd.Name = "m_hToolStripBtnPanelAdd";
			this.m_hToolStripBtnPanelAdd.Size = new System.Drawing.Size(90, 22);
			this.m_hToolStripBtnPanelAdd.Text = "パネルに追加";
			this.m_hToolStripBtnPanelAdd.Click += new System.EventHandler(this.OnToolStripPanelAddClick);
			// 
			// m_hToolStripBtnPanelDelete
			// 
			this.m_hToolStripBtnPanelDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolStripBtnPanelDelete.Enabled = false;
			this.m_hToolStripBtnPanelDelete.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripBtnPanelDelete.Image")));
			this.m_hToolStripBtnPanelDelete.ImageTransparentColor = System.Drawing.Color.Red;
			this.m_hToolStripBtnPanelDelete.Name = "m_hToolStripBtnPanelDelete";
			this.m_hToolStripBtnPanelDelete.Size = new System.Drawing.Size(23, 22);
			this.m_hToolStripBtnPanelDelete.Text = "パネルから削除";
			this.m_hToolStripBtnPanelDelete.Click += new System.EventHandler(this.OnToolStripPanelDeleteClick);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
			// 
			// m_hToolStripBtnUp
			// 
			this.m_hToolStripBtnUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolStripBtnUp.Enabled = false;
			this.m_hToolStripBtnUp.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripBtnUp.Image")));
			this.m_hToolStripBtnUp.ImageTransparentColor = System.Drawing.Color.Red;
			this.m_hToolStripBtnUp.Name = "m_hToolStripBtnUp";
			this.m_hToolStripBtnUp.Size = new System.Drawing.Size(23, 22);
			this.m_hToolStripBtnUp.Text = "上へ";
			this.m_hToolStripBtnUp.Click += new System.EventHandler(this.OnUpClick);
			// 
			// m_hToolStripBtnDown
			// 
			this.m_hToolStripBtnDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolStripBtnDown.Enabled = false;
			this.m_hToolStripBtnDown.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripBtnDown.Image")));
			this.m_hToolStripBtnDown.ImageTransparentColor = System.Drawing.Color.Red;
			this.m_hToolStripBtnDown.Name = "m_hToolStripBtnDown";
			this.m_hToolStripBtnDown.Size = new System.Drawing.Size(23, 22);
			this.m_hToolStripBtnDown.Text = "下へ";
			this.m_hToolStripBtnDown.Click += new System.EventHandler(this.OnDownClick);
			// 
			// m_hToolStripContainer
			// 
			this.m_hToolStripContainer.BottomToolStripPanelVisible = false;
			// 
			// m_hToolStripContainer.ContentPanel
			// 
			this.m_hToolStripContainer.ContentPanel.Controls.Add(this.m_hAddressList);
			this.m_hToolStripContainer.ContentPanel.Size = new System.Drawing.Size(390, 193);
			this.m_hToolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_hToolStripContainer.LeftToolStripPanelVisible = false;
			this.m_hToolStripContainer.Location = new System.Drawing.Point(0, 0);
			this.m_hToolStripContainer.Name = "m_hToolStripContainer";
			this.m_hToolStripContainer.RightToolStripPanelVisible = false;
			this.m_hToolStripContainer.Size = new System.Drawing.Size(390, 218);
			this.m_hToolStripContainer.TabIndex = 3;
			this.m_hToolStripContainer.Text = "toolStripContainer1";
			// 
			// m_hToolStripContainer.TopToolStripPanel
			// 
			this.m_hToolStripContainer.TopToolStripPanel.Controls.Add(this.m_hToolStrip);
			// 
			// GAddressBook
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(390, 218);
			this.Controls.Add(this.m_hToolStripContainer);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GAddressBook";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "アドレス帳";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.m_hToolStrip.ResumeLayout(false);
			this.m_hToolStrip.PerformLayout();
			this.m_hToolStripContainer.ContentPanel.ResumeLayout(false);
			this.m_hToolStripContainer.TopToolStripPanel.ResumeLayout(false);
			this.m_hToolStripContainer.TopToolStripPanel.PerformLayout();
			this.m_hToolStripContainer.ResumeLayout(false);
			this.m_hToolStripContainer.PerformLayout();
			this.ResumeLayout(false);

                }
                #endregion

                /// <summary>
                /// Opens GAddressEdit with the current collection. On OK, a fresh GAddress is
                /// filled in by the dialog, appended as the last row and the last collection entry,
                /// and then the whole list is saved. Cancel changes nothing.
                /// </summary>
                private void OnToolStripAddClick(object sender, System.EventArgs e)
                {
                        GAddressEdit gAddressAdd = new GAddressEdit( m_hAddressCollection );
                        DialogResult		dialog = gAddressAdd.ShowDialog();
                        if( dialog == DialogResult.OK )
                        {
                                GAddress		gAddress = new GAddress();
                                gAddressAdd.GetAddress( gAddress );

                                ListViewItem		viewItem = new ListViewItem();
                                viewItem.Text = gAddress.Name;
                                viewItem.SubItems.Add( gAddress.IPPrimary );
                                viewItem.SubItems.Add( gAddress.PortPrimary.ToString() );
                                viewItem.SubItems.Add( gAddress.IPSecondary );
                                viewItem.SubItems.Add( gAddress.PortSecondary.ToString() );
                                viewItem.SubItems.Add( gAddress.EmailAddress );
                                m_hAddressList.Items.Add( viewItem );
                                // Row and entry are both appended at the end, so the new row's
                                // Index equals the new entry's position in the collection.
                                m_hAddressCollection.AddAddress( gAddress );

                                GConfig.SetAddressList( ref m_hAddressCollection );   //Config情報を書き込む
                                m_bModify = true;
                                // The repaint lets the owner-draw handlers draw the new row with
                                // the right color for its panel state.
                                m_hAddressList.Invalidate();
                        }
                }

		/// <summary>
		/// Because the list is OwnerDraw, this draws only the row background. Selected rows get a
		/// light blue fill (175,196,248) and a focus rectangle. Unselected rows get nothing here,
		/// and the text of each cell comes from OnListDrawSubItem.
		/// </summary>
		private void OnListDrawItem(object sender, System.Windows.Forms.DrawListViewItemEventArgs e)
                {
                        SolidBrush				selectBrush =null;
			if( (e.State & ListViewItemStates.Selected) == ListViewItemStates.Selected )
                        {
                                try
                                {
                                                selectBrush = new SolidBrush( Color.FromArgb( 175,196,248 ) );
                                                e.Graphics.FillRectangle( selectBrush, e.Bounds );
                                                e.DrawFocusRectangle();
                                }
                                finally
                                {
                                        selectBrush.Dispose();
                                }
                        }
                }

                /// <summary>
                /// Draws each cell's text instead of using the default rendering, with the color
                /// taken from the entry at the row's index. Entries on the panel use the list's
                /// ForeColor, and the rest use gray (128,128,128). For example, if entry 2 has
                /// IsExistPanel false, all six cells of row 2 are gray. Text is placed at the
                /// top-left corner of the cell bounds in the list's font. With no collection it
                /// falls back to e.DrawText.
                /// </summary>
                private void OnListDrawSubItem(object sender, System.Windows.Forms.DrawListViewSubItemEventArgs e)
                {
                        SolidBrush	foreBrush = null;
                        try
                        {
                                if( m_hAddressCollection == null )
                                {
                                        e.DrawText();
                                        return;
                                }
                                if( m_hAddressCollection[e.Item.Index].IsExistPanel )
                                {
                                        foreBrush = new SolidBrush( m_hAddressList.ForeColor );
                                }
                                else
                                {
                                       foreBrush = new SolidBrush( Color.FromArgb( 128,128,128 ) );
                                }
                                e.Graphics.DrawString( e.SubItem.Text,m_hAddressList.Font,foreBrush,e.Bounds.X,e.Bounds.Y );
                        }
                        finally
                        {
                                // The null check covers the early-return path, where no brush was
                                // created.
                                if( foreBrush != null )
                                {
                                        foreBrush.Dispose();
                                }
                        }
                }

                /// <summary>
                /// With OwnerDraw set, the headers must also be painted by a handler; this one uses
                /// the default background and text.
                /// </summary>
                private void OnListDrawColumnHeader(object sender, System.Windows.Forms.DrawListViewColumnHeaderEventArgs e)
                {
                        e.DrawBackground();
                        e.DrawText();
                }

                /// <summary>
                /// Sets the toolbar state from the selection. Delete and both panel buttons need at
                /// least one selected row, while Edit, Up and Down need exactly one. Up is off for
                /// the first row and Down for the last: with 3 rows and row 2 selected, Up is on
                /// and Down is off. With a single row both are off, since index 0 is also the last
                /// index.
                /// </summary>
                private void OnListSelectedIndexChanged(object sender, System.EventArgs e)
                {
                        if( m_hAddressList.SelectedItems.Count > 0 )
                        {
                                if( m_hAddressList.SelectedItems.Count == 1 )
                                {
                                        m_hToolStripBtnEdit.Enabled = true;
                                        if( m_hAddressList.SelectedIndices[0] == 0 )
                                        {
                                                m_hToolStripBtnUp.Enabled = false;
                                        }
                                        else
                                        {
                                                m_hToolStripBtnUp.Enabled = true;
                                        }
                                        int		iLastIndex = m_hAddressList.Items.Count - 1;
                                        if( m_hAddressList.SelectedIndices[0] ==  iLastIndex)
                                        {
                                                m_hToolStripBtnDown.Enabled = false;
                                        }
                                        else
                                        {
                                                m_hToolStripBtnDown.Enabled = true;
                                        }
                                }
                                else
                                {
                                        m_hToolStripBtnEdit.Enabled = false;
                                        m_hToolStripBtnUp.Enabled = false;
                                        m_hToolStripBtnDown.Enabled = false;
                                }
                                m_hToolStripBtnDelete.Enabled = true;
                                m_hToolStripBtnPanelAdd.Enabled = true;
                                m_hToolStripBtnPanelDelete.Enabled = true;
                        }
                        else
                        {
                                m_hToolStripBtnEdit.Enabled = false;
                                m_hToolStripBtnDelete.Enabled = false;
                                m_hToolStripBtnPanelAdd.Enabled = false;
                                m_hToolStripBtnPanelDelete.Enabled = false;
                                m_hToolStripBtnUp.Enabled = false;
                                m_hToolStripBtnDown.Enabled = false;
                        }
                }

                /// <summary>
                /// Acts only when exactly one row is selected. Seeds the dialog with the row's six
                /// cell texts, the collection and the row index. On OK the dialog writes into the
                /// existing entry at that index. The cells are then refreshed from the entry, so
                /// they show the stored values, with ports passed through ToString. Finally the
                /// whole list is saved.
                /// </summary>
                private void OnToolStripEditClick(object sender, System.EventArgs e)
                {
                        if( m_hAddressList.SelectedItems.Count == 1 )
                        {
                                ListViewItem			viewItem = m_hAddressList.SelectedItems[0];

                                GAddressEdit			gAddressEdit;
                                gAddressEdit = new GAddressEdit( 
                                viewItem.Text,
                                viewItem.SubItems[1].Text,
                                viewItem.SubItems[2].Text,
                                viewItem.SubItems[3].Text,
                                viewItem.SubItems[4].Text,
                                viewItem.SubItems[5].Text,
                                m_hAddressCollection,
                                viewItem.Index );
                                DialogResult		dialog = gAddressEdit.ShowDialog();
                                if( dialog == DialogResult.OK )
                                {
                                        // The entry is updated in place rather than replaced, so
                                        // its position and its row stay matched.
                                        gAddressEdit.GetAddress( m_hAddressCollection[viewItem.Index] );

                                        viewItem.Text = m_hAddressCollection[viewItem.Index].Name;
                                        viewItem.SubItems[1].Text = m_hAddressCollection[viewItem.Index].IPPrimary;
                                        viewItem.SubItems[2].Text = m_hAddressCollection[viewItem.Index].PortPrimary.ToString();
                                        viewItem.SubItems[3].Text = m_hAddressCollection[viewItem.Index].IPSecondary;
                                        viewItem.SubItems[4].Text = m_hAddressCollection[viewItem.Index].PortSecondary.ToString();
                                        viewItem.SubItems[5].Text = m_hAddressCollection[viewItem.Index].EmailAddress;

                                        GConfig.SetAddressList( ref m_hAddressCollection );   //Config情報を書き込む
                                        m_bModify = true;
                                        m_hAddressList.Invalidate();
                                }
                        }
                }

                /// <summary>
                /// Marks every selected entry as on the panel and skips entries that are already
                /// marked. Saving, repainting and setting the flag happen only when at least one
                /// entry changed, so a selection made only of panel entries writes nothing. The
                /// repaint switches changed rows from gray to the normal color.
                /// </summary>
                private void OnToolStripPanelAddClick(object sender, System.EventArgs e)
                {
                        //パネルに追加
                        if( m_hAddressList.SelectedItems.Count >= 1 )
                        {
                                bool				bModify = false;
                                foreach( ListViewItem viewItem in m_hAddressList.SelectedItems )
                                {
                                        if( m_hAddressCollection[viewItem.Index].IsExistPanel == false )
                                        {
                                                m_hAddressCollection[viewItem.Index].IsExistPanel = true;		
                                                bModify = true;
                                        }
                                }
                                if( bModify )
                                {
                                        GConfig.SetAddressList( ref m_hAddressCollection );   //Config情報を書き込む
                                        m_hAddressList.Invalidate();
                                        m_bModify = true;
                                }
                        }
                }

                /// <summary>
                /// Mirror of the panel-add handler: it clears IsExistPanel on the selected entries,
                /// turning their rows gray. Nothing is written when none of them were on the panel.
                /// </summary>
                private void OnToolStripPanelDeleteClick(object sender, System.EventArgs e)
                {
                        //パネルから削除
                        if( m_hAddressList.SelectedItems.Count >= 1 )
                        {
                                bool				bModify = false;
                                foreach( ListViewItem viewItem in m_hAddressList.SelectedItems )
                                {
                                        if( m_hAddressCollection[viewItem.Index].IsExistPanel )
                                        {
                                                m_hAddressCollection[viewItem.Index].IsExistPanel = false;		
                                                bModify = true;
                                        }
                                }
                                if( bModify )
                                {
                                        GConfig.SetAddressList( ref m_hAddressCollection );   //Config情報を書き込む
                                        m_hAddressList.Invalidate();
                                        m_bModify = true;
                                }
                        }
                }

                /// <summary>
                /// Reports OK if any change was saved while the form was open and Cancel otherwise,
                /// overwriting whatever DialogResult was set before closing.
                /// </summary>
                private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
                {
                        if( m_bModify )
                        {
                                DialogResult = DialogResult.OK;
                        }
                        else
                        {
                                DialogResult = DialogResult.Cancel;
                        }
                }

                /// <summary>
                /// Asks for confirmation; any answer other than No removes all selected rows and
                /// their entries, then saves the list once.
                /// </summary>
                private void OnToolStripDeleteClick(object sender, System.EventArgs e)
                {
                        if( m_hAddressList.SelectedItems.Count >= 1 )
                        {
                                DialogResult			dlgResult;
                                dlgResult = MessageBox.Show( "選択されている人を削除しますけど、よろしかったですか？","Genius Messenger",MessageBoxButtons.YesNo,MessageBoxIcon.Question );
                                if( dlgResult != DialogResult.No )
                                {
                                        foreach( ListViewItem viewItem in m_hAddressList.SelectedItems )
                                        {
                                                // The entry is removed by the row's Index before the
                                                // row itself is removed, because a row taken out of
                                                // the list no longer holds that position.
                                                m_hAddressCollection.RemoveAddress( viewItem.Index );
                                                m_hAddressList.Items.Remove( viewItem );
                                        }
                                        GConfig.SetAddressList( ref m_hAddressCollection );   //Config情報を書き込む
                                        m_bModify = true;
                                        m_hAddressList.Invalidate();
                                }
                        }
                }

                /// <summary>
                /// Moves the single selected row up one place in both the list and the collection
                /// by removing it and inserting it at index minus one, then saves. For rows A,B,C,D
                /// with C selected at 2, C is removed and inserted at 1, giving A,C,B,D; the
                /// collection gets the same change. The first row is left where it is.
                /// </summary>
                private void OnUpClick(object sender, System.EventArgs e)
                {
                        if( m_hAddressList.SelectedIndices.Count == 1 )
                        {
                                int		iSelectedIndex = m_hAddressList.SelectedIndices[0];
                                if( iSelectedIndex != 0 )
                                {
                                        //テーブル内容を移動
                                        ListViewItem		viewItemMove = m_hAddressList.Items[iSelectedIndex];
                                        m_hAddressList.Items.Remove( viewItemMove );
                                        int		iInsertPos = iSelectedIndex - 1;
                                        m_hAddressList.Items.Insert( iInsertPos,viewItemMove );

                                        //コンフィグを移動
                                        GAddress		Addr = m_hAddressCollection[iSelectedIndex];
                                        // The entry was read before removal so that the same
                                        // object can be inserted again at the new position.
                                        m_hAddressCollection.RemoveAddress( iSelectedIndex );
                                        m_hAddressCollection.InsertAddress( iInsertPos,Addr );

                                        GConfig.SetAddressList( ref m_hAddressCollection );   //Config情報を書き込む
                                        m_bModify = true;
                                        m_hAddressList.Invalidate();
                                }
                        }
                }

                /// <summary>
                /// Moves the selected row down one place by removing it at i and inserting it at
                /// i+1. After removal the list is one shorter, so i+1 lands after the former next
                /// neighbour. For rows A,B,C,D with B at 1, removal gives A,C,D, and inserting at 2
                /// gives A,C,B,D. The last-row guard keeps i+1 within the shortened count.
                /// </summary>
                private void OnDownClick(object sender, System.EventArgs e)
                {
                        if( m_hAddressList.SelectedIndices.Count == 1 )
                        {
                                int		iSelectedIndex = m_hAddressList.SelectedIndices[0];
                                if( iSelectedIndex != (m_hAddressList.Items.Count - 1) )
                                {
                                        //テーブル内容を移動
                                        ListViewItem		viewItemMove = m_hAddressList.Items[iSelectedIndex];
                                        m_hAddressList.Items.Remove( viewItemMove );
                                        int		iInsertPos = iSelectedIndex + 1;
                                        m_hAddressList.Items.Insert( iInsertPos,viewItemMove );

                                        //コンフィグを移動
                                        GAddress		Addr = m_hAddressCollection[iSelectedIndex];
                                        m_hAddressCollection.RemoveAddress( iSelectedIndex );
                                        m_hAddressCollection.InsertAddress( iInsertPos,Addr );

                                        // The config is written only after both the list and the
                                        // collection have been reordered, so the saved order
                                        // matches what is shown.
                                        GConfig.SetAddressList( ref m_hAddressCollection );   //Config情報を書き込む
                                        m_bModify = true;
                                        m_hAddressList.Invalidate();
                                }
                        }
                }
        }
}
