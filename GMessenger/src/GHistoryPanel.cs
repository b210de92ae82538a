/*
 * Shows the message history as a list, newest first, built from the index array that
 * GSendRecvManager.LoadHistoryIndex returns. List row k maps to array entry Length-1-k, and the
 * load, draw, preview and replay code all depend on that reversal. Selecting a row previews its
 * body in either a plain text box or a rich text box, depending on the body type. A double click,
 * the context menu or the toolbar button replays the entry through GCharaManager on a background
 * STA thread. The clear button deletes the stored index and empties the view.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using GMessageLib;

namespace GMessenger
{
    public class GHistoryPanel : System.Windows.Forms.UserControl
    { 
        #region メンバー変数

        /// <summary>
        /// The array the list rows are built from, in stored order. It is null until ReadHistory
        /// runs or after a load that returns null.
        /// </summary>
        private GSendRecvIndex[] m_hArrayIndex;     //メモリリーク対策

	    #endregion
	    private ToolStrip m_hToolStrip;
        private ToolStripButton m_hToolBtnRefresh;
        private ContextMenuStrip m_hContextMenu;
        private ListBox m_hListHistory;
        private ImageList m_hImageList;
        private SplitContainer m_hSplitContainer;
        private TextBox m_hPreviewText;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton m_hToolBtnPreview;
        private RichTextBox m_hPreviewRichText;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton m_hToolBtnClear;
        private ToolStripMenuItem m_hToolStripMenuItemRef;
        private IContainer components;
        public GHistoryPanel()
        {
            // If SetStyle or InitializeComponent throws, the finally block disposes the base
            // control before the exception propagates.
            bool bInitialized = false;

            try
            {
                this.SetStyle(ControlStyles.UserPaint, true);
                this.SetStyle(ControlStyles.AllPaintingInWmPaint, true);
                this.SetStyle(ControlStyles.DoubleBuffer, true);

                InitializeComponent();

                m_hArrayIndex = null;
                // Starts the list and the preview at equal heights.
                m_hSplitContainer.SplitterDistance = (m_hSplitContainer.Height / 2);
                bInitialized = true;
            }
            finally
            {
                if (!bInitialized)
                {
                    base.Dispose(true);
                }
            }

        }
        //-------------------------------------------------------------------
        //  履歴ファイル読み出し。
        //-------------------------------------------------------------------
        public bool ReadHistory()
        {
            GTrace.TraceDebug("GHistoryPanel::ReadHistory start", new object[0]);
            try
            {
                // The list is cleared before loading, so a failed load leaves it empty while
                // m_hArrayIndex keeps its previous value.
                m_hListHistory.Items.Clear();

                // メモリリーク対策
                GSendRecvIndex[] hCurIndex = GSendRecvManager.LoadHistoryIndex();
                // The array is stored before the null check, so an empty history also drops the
                // old array.
                m_hArrayIndex = hCurIndex;
                if (null == hCurIndex)
                {
                    return (true);
                }

                int nCnt = hCurIndex.Length;
                string[] hHistory = new string[nCnt];
                // The loop walks the array backwards into slot Length-1-i. With 3 entries, entry 2
                // lands in row 0 and entry 0 in row 2, so the last stored entry is shown first.
                for (int i = (nCnt - 1); (i >= 0); --i)
                {
                    string sLine = "";
                    // The first two characters of the date are dropped. A date shorter than two
                    // characters throws, and the catch below turns that into false.
                    sLine = m_hArrayIndex[i].m_sDate.Substring(2) + "│";
                    GSendRecvIndex hIndex = m_hArrayIndex[i];
                    // A value of 0 shows the To field and any other value shows the From field.
                    // The same value later picks the row's icon.
                    if (0 == hIndex.m_nSendRecv)
                    {
                        sLine += hIndex.m_sTo;
                    }
                    else
                    {
                        sLine += hIndex.m_sFrom;
                    }


                    hHistory[(m_hArrayIndex.Length - i) - 1] = sLine;
                }

                m_hListHistory.Items.AddRange(hHistory);
            }
            catch (Exception e)
            {
                GTrace.TraceError(0, "GHistoryPanel::ReadHistoryでエラーが発生しました。{0}", new object[] { e.Message });
                return (false);
            }
            finally
            {
                GTrace.TraceDebug("GHistoryPanel::ReadHistory end", new object[0]);
            }

            return (true);
        }

        private void DisposeComponents()
        {
            if (components != null)
            {
                components.Dispose();
            }
        }

        // キャラ吹き出し起動
        // 返値　true  = 成功
        // 返値　false = 失敗
		protected bool CharaStart()
		{
			string sText = null;
			string sUserName = null;

			// With no selection, nothing is started and the call still reports success.
			if (m_hListHistory.SelectedIndex < 0)
				return true;

			// This reverses the row mapping: with 5 entries, row 0 maps to entry 4.
			int nTarget = -1 - (m_hListHistory.SelectedIndex) + m_hArrayIndex.Length;	//メモリリーク対策


			try
			{
				if (!GSendRecvManager.GetData(ref sUserName, ref sText, m_hArrayIndex[nTarget]))
					return false;

                //でぇたを渡して吹出し起動
                GCharaManager cm = new GCharaManager(m_hArrayIndex[nTarget], sUserName, sText);

                System.Threading.Thread thThread = new System.Threading.Thread(GCharaManager.CharaStartThread);
                // The balloon runs on its own STA thread as a background thread, so it never keeps
                // the process alive. It is not joined or tracked.
                thThread.SetApartmentState(System.Threading.ApartmentState.STA);
                thThread.IsBackground = true;
                thThread.Start(cm);

				//最初に起動するだけのため、スレッド管理などしない
			}
			catch (Exception)
			{
				// Any failure, including starting the thread, is reported as false with no trace.
				return false;
			}
			finally
			{
			}

			return true;
		}

        protected override void OnResize(EventArgs e)
        {
            base.OnResize(e);
        }
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GHistoryPanel));
            this.m_hToolStrip = new System.Windows.Forms.ToolStrip();
            this.m_hToolBtnRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_hToolBtnPreview = new System.Windows.Forms.ToolStripButton();
            this.m_hContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_hToolStripMenuItemRef = new System.Windows.Forms.ToolStripMenuItem();
            this.m_hListHistory = new System.Windows.Forms.ListBox();
            this.m_hImageList = new System.Windows.Forms.ImageList(this.components);
            this.m_hSplitContainer = new System.Windows.Forms.SplitContainer();
            this.m_hPreviewRichText = new System.Windows.Forms.RichTextBox();
            this.m_hPreviewText = new System.Windows.Forms.TextBox();
            this.m_hToolBtnClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.m_hToolStrip.SuspendLayout();
            this.m_hContextMenu.SuspendLayout();
            this.m_hSplitContainer.Panel1.SuspendLayout();
            this.m_hSplitContainer.Panel2.SuspendLayout();
            this.m_hSplitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_hToolStrip
            // 
            this.m_hToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_hToolBtnRefresh,
            this.toolStripSeparator1,
            this.m_hToolBtnPreview,
            this.toolStripSeparator2,
            this.m_hToolBtnClear});
            this.m_hToolStrip.Location = new System.Drawing.Point(0, 0);
            this.m_hToolStrip.Name = "m_hToolStrip";
            this.m_hToolStrip.Size = new System.Drawing.Size(150, 25);
            this.m_hToolStrip.TabIndex = 0;
            this.m_hToolStrip.Text = "toolStrip1";
            // 
            // m_hToolBtnRefresh
            // 
            this.m_hToolBtnRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_hToolBtnRefresh.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolBtnRefresh.Image")));
            this.m_hToolBtnRefresh.ImageTransparentColor = System.Drawing.Color.Yellow;
            this.m_hToolBtnRefresh.Name = "m_hToolBtnRefresh";
            this.m_hToolBtnRefresh.Size = new System.Drawing.Size(23, 22);
            this.m_hToolBtnRefresh.Text = "更新";
            this.m_hToolBtnRefresh.Click += new System.EventHandler(this.OnRefreshBtnClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // m_hToolBtnPreview
            // 
            this.m_hToolBtnPreview.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_hToolBtnPreview.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolBtnPreview.Image")));
            this.m_hToolBtnPreview.ImageTransparentColor = System.Drawing.Color.Yellow;
            this.m_hToolBtnPreview.Name = "m_hToolBtnPreview";
            this.m_hToolBtnPreview.Size = new System.Drawing.Size(23, 22);
            this.m_hToolBtnPreview.Text = "もう一回みる";
            this.m_hToolBtnPreview.Click += new System.EventHandler(this.OnPreviewBtnClick);
            // 
            // m_hContextMenu
            // 
            this.m_hContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_hToolStripMenuItemRef});
            this.m_hContextMenu.Name = "m_hContextMenu";
            this.m_hContextMenu.Size = new System.Drawing.Size(147, 26);
            this.m_hContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
            // 
            // m_hToolStripMenuItemRef
            // 
            this.m_hToolStripMenuItemRef.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemRef.Image")));
            this.m_hToolStripMenuItemRef.ImageTransparentColor = System.Drawing.Color.Yellow;
            this.m_hToolStripMenuItemRef.Name = "m_hToolStripMenuItemRef";
            this.m_hToolStripMenuItemRef.Size = new System.Drawing.Size(146, 22);
            this.m_hToolStripMenuItemRef.Text = "もう一回みる(&R)";
            this.m_hToolStripMenuItemRef.Click += new System.EventHandler(this.OnContextRefClick);
            // 
            // m_hListHistory
            // 
            this.m_hListHistory.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_hListHistory.ContextMenuStrip = this.m_hContextMenu;
            this.m_hListHistory.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_hListHistory.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
            this.m_hListHistory.FormattingEnabled = true;
            this.m_hListHistory.IntegralHeight = false;
            this.m_hListHistory.ItemHeight = 16;
            this.m_hListHistory.Location = new System.Drawing.Point(0, 0);
            this.m_hListHistory.Name = "m_hListHistory";
            this.m_hListHistory.Size = new System.Drawing.Size(150, 65);
            this.m_hListHistory.TabIndex = 1;
            this.m_hListHistory.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnListMouseDoubleClick);
            this.m_hListHistory.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnListDrawItem);
            this.m_hListHistory.SelectedIndexChanged += new System.EventHandler(this.OnListSelectedIndexChanged);
            this.m_hListHistory.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnListMouseDown);
            // 
            // m_hImageList
            // 
            this.m_hImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_hImageList.ImageStream")));
            this.m_hImageList.TransparentColor = System.Drawing.Color.Yellow;
            this.m_hImageList.Images.SetKeyName(0, "btnSend.bmp");
            this.m_hImageList.Images.SetKeyName(1, "btnReceive.bmp");
            // 
            // m_hSplitContainer
            // 
            this.m_hSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_hSplitContainer.Location = new System.Drawing.Point(0, 25);
            this.m_hSplitContainer.Name = "m_hSplitContainer";
            this.m_hSplitContainer.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // m_hSplitContainer.Panel1
            // 
            this.m_hSplitContainer.Panel1.Controls.Add(this.m_hListHistory);
            this.m_hSplitContainer.Panel1MinSize = 32;
            // 
            // m_hSplitContainer.Panel2
            // 
            this.m_hSplitContainer.Panel2.Controls.Add(this.m_hPreviewRichText);
            this.m_hSplitContainer.Panel2.Controls.Add(this.m_hPreviewText);
            this.m_hSplitContainer.Panel2MinSize = 0;
            this.m_hSplitContainer.Size = new System.Drawing.Size(150, 125);
            this.m_hSplitContainer.SplitterDistance = 65;
            this.m_hSplitContainer.TabIndex = 2;
            // 
            // m_hPreviewRichText
            // 
            this.m_hPreviewRichText.BackColor = System.Drawing.SystemColors.Window;
            this.m_hPreviewRichText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_hPreviewRichText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_hPreviewRichText.Location = new System.Drawing.Point(0, 0);
            this.m_hPreviewRichText.Name = "m_hPreviewRichText";
            this.m_hPreviewRichText.ReadOnly = true;
            this.m_hPreviewRichText.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.Vertical;
            this.m_hPreviewRichText.Size = new System.Drawing.Size(150, 56);
            this.m_hPreviewRichText.TabIndex = 1;
            this.m_hPreviewRichText.Text = "";
            this.m_hPreviewRichText.Visible = false;
            // 
            // m_hPreviewText
            // 
            this.m_hPreviewText.BackColor = System.Drawing.SystemColors.Window;
            this.m_hPreviewText.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_hPreviewText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_hPreviewText.Location = new System.Drawing.Point(0, 0);
            this.m_hPreviewText.Multiline = true;
            this.m_hPreviewText.Name = "m_hPreviewText";
            this.m_hPreviewText.ReadOnly = true;
            this.m_hPreviewText.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.m_hPreviewText.Size = new System.Drawing.Size(150, 56);
            this.m_hPreviewText.TabIndex = 0;
            // 
            // m_hToolBtnClear
            // 
            this.m_hToolBtnClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_hToolBtnClear.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolBtnClear.Image")));
            this.m_hToolBtnClear.ImageTransparentColor = System.Drawing.Color.Yellow;
            this.m_hToolBtnClear.Name = "m_hToolBtnClear";
            this.m_hToolBtnClear.Size = new System.Drawing.Size(23, 22);
            this.m_hToolBtnClear.Text = "履歴全削除";
            this.m_hToolBtnClear.Click += new System.EventHandler(this.OnAllClearBtnClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // GHistoryPanel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.m_hSplitContainer);
            this.Controls.Add(this.m_hToolStrip);
            this.Name = "GHistoryPanel";
            this.m_hToolStrip.ResumeLayout(false);
            this.m_hToolStrip.PerformLayout();
            this.m_hContextMenu.ResumeLayout(false);
            this.m_hSplitContainer.Panel1.ResumeLayout(false);
            this.m_hSplitContainer.Panel2.ResumeLayout(false);
            this.m_hSplitContainer.Panel2.PerformLayout();
            this.m_hSplitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private void OnListDrawItem(object sender, System.Windows.Forms.DrawItemEventArgs e)
        {
            Brush hTextBrush;
            Brush hBackBrush;
            int nIndex;

            // Selected rows get a fixed light-blue background and all other rows get the list's
            // back color.
            if (((DrawItemState.Selected & e.State) == DrawItemState.Selected))
            {
                hBackBrush = new SolidBrush(Color.FromArgb(175, 196, 248));
            }
            else
            {
                hBackBrush = new SolidBrush(m_hListHistory.BackColor);
            }
            e.Graphics.FillRectangle(hBackBrush, e.Bounds);
            hBackBrush.Dispose();
            // Index is -1 when the list is empty, so only the background and the focus rectangle
            // are drawn.
            if (e.Index >= 0)
            {
                // This is the same reversed mapping used in ReadHistory.
                nIndex = ((m_hArrayIndex.Length - e.Index) - 1);
                // Rows whose send/receive value is 0 are drawn in gray text.
                if (m_hArrayIndex[nIndex].m_nSendRecv == 0)
                {
                    hTextBrush = new SolidBrush(Color.FromArgb(128, 128, 128));
                }
                else
                {
                    hTextBrush = new SolidBrush(this.m_hListHistory.ForeColor);
                }

                // The text starts 18 px in, leaving room for the 16 px icon drawn at x+2.
                e.Graphics.DrawString(this.m_hListHistory.Items[e.Index].ToString(),
                    e.Font,
                    hTextBrush,
                    e.Bounds.X + 18,
                    e.Bounds.Y + 2);

                // The send/receive value is used directly as the image index, so it must be 0 or 1
                // to match the two images in the list.
                e.Graphics.DrawImage(m_hImageList.Images[m_hArrayIndex[nIndex].m_nSendRecv], e.Bounds.X + 2, e.Bounds.Y);
                if (hTextBrush != null)
                {
                    hTextBrush.Dispose();
                }
            }
            e.DrawFocusRectangle();
        }

        private void OnRefreshBtnClick(object sender, System.EventArgs e)
        {
            ReadHistory();
        }

        private void OnContextRefClick(object sender, System.EventArgs e)
        {
            CharaStart();
        }

        private void OnListMouseDoubleClick(object sender, MouseEventArgs e)
        {
            CharaStart();
        }

        private void OnListMouseDown(object sender, MouseEventArgs e)
        {
            // A right click selects the row under the pointer so the context menu acts on it. On
            // empty space it clears the selection instead.
            if (e.Button == MouseButtons.Right)
            {
                this.m_hListHistory.Focus();
                int nIndex = this.m_hListHistory.IndexFromPoint(e.X, e.Y);
                if (nIndex == -1)
                {
                    if (m_hListHistory.SelectedIndex >= 0)
                    {
                        m_hListHistory.SetSelected(m_hListHistory.SelectedIndex, false);
                    }
                }
                else
                {
                    m_hListHistory.SetSelected(nIndex, true);
                }
            }
            else if (((e.Button == MouseButtons.Left) && (m_hListHistory.IndexFromPoint(e.X, e.Y) == -1))
                && (m_hListHistory.SelectedIndex >= 0))
            {
                m_hListHistory.SetSelected(m_hListHistory.SelectedIndex, false);
            }
        }


        private void OnContextMenuOpening(object sender, CancelEventArgs e)
        {
            // The only menu item is enabled only while a row is selected.
            if (m_hListHistory.SelectedIndex < 0)
                m_hContextMenu.Items[0].Enabled = false;
            else
                m_hContextMenu.Items[0].Enabled = true;
        }

        private void OnListSelectedIndexChanged(object sender, EventArgs e)
        {
            int nTarget = 0;
            string sText = null;
            string sUserName = null;

            if (m_hListHistory.SelectedIndex >= 0)
            {
                nTarget = -1 - m_hListHistory.SelectedIndex + m_hArrayIndex.Length;	//メモリリーク対策
                try
                {
                    // If the data can't be read, the previous preview stays on screen.
                    if (!GSendRecvManager.GetData(ref sUserName, ref sText, m_hArrayIndex[nTarget]))
                        return;

                    switch (m_hArrayIndex[nTarget].m_nBodyType)
                    {
                        case (int)GMessageLib.GMessage.MessageID.SENDTEXT:
                        case (int)GMessageLib.GMessage.MessageID.SENDHTML:
                        case (int)GMessageLib.GMessage.MessageID.SENDVECTOR:
                        // A file body is shown as plain text, like the other three text-like
                        // types.
                        case (int)GMessageLib.GMessage.MessageID.SENDFILE:	//未対応
                            m_hPreviewText.Visible = true;
                            m_hPreviewRichText.Visible = false;
                            m_hPreviewText.Text = sText;
                            break;
                        case (int)GMessageLib.GMessage.MessageID.SENDRICHTEXT:
                        case (int)GMessageLib.GMessage.MessageID.SENDIMAGE:
                            m_hPreviewText.Visible = false;
                            m_hPreviewRichText.Visible = true;
                            // Rich text and image bodies are loaded as RTF. Body types not listed
                            // here leave the preview unchanged.
                            m_hPreviewRichText.Rtf = sText;
                            break;

                    }
                }
                catch (Exception ex)
                {
                    // Errors such as invalid RTF are only traced, and the preview keeps its old
                    // content.
                    GTrace.TraceError(0, "履歴のプレビューの表示に失敗しました。{0}", ex.Message);
                }
                finally
                {
                }
            }

        }

        private void OnPreviewBtnClick(object sender, System.EventArgs e)
        {
            CharaStart();
        }

        private void OnAllClearBtnClick(object sender, System.EventArgs e)
        {
            // The view is cleared only if the delete succeeds. m_hArrayIndex is left as it was,
            // but no rows remain to reach it.
            if (GSendRecvManager.DeleteHistoryIndex())
            {
                m_hListHistory.Items.Clear();
                m_hPreviewRichText.Rtf = "";
                m_hPreviewText.Text = "";
            }

        }

        protected override void Dispose(bool b)
        {
            if (b)
            {
                try
                {
                    DisposeComponents();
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



    }
}
