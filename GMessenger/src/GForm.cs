/*
 * Main messenger window. It loads the saved profile and mail settings, then builds a tab control
 * of message editors and four side panels docked around it. Events from the address and character
 * panels end up in handlers that rebuild the selected editor's header through MakeHeaderString and
 * store the address selection on that tab, so OnTabChanged can restore it later. A registered
 * window message with WParam 1 makes the form read a temporary file and open its lines as a quoted
 * text tab. Sending builds a recipient summary, asks for confirmation, checks SMTP use for mail
 * recipients, then hands everything to a modal result dialog.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using System.IO;

using GMessageLib;

namespace GMessenger
{
    public partial class GForm : System.Windows.Forms.Form
    {
        /// <summary>
        /// Delegate type for hHisPanelDelegate, which the constructor points at HistoryPanelReload.
        /// </summary>
        public delegate void HistoryPanelDelegate();
        private GTabCtrl m_hTabCtrl;
        private GAddressPanel m_hAddressPanel;
        private GHistoryPanel m_hHistoryPanel;
        private GCharaPanel m_hCharaPanel;
        private GAsciiArtPanel m_hAAPanel;
        private System.Windows.Forms.ImageList m_hImgListTabButtons;

        private System.ComponentModel.IContainer components;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ImageList m_hImageListPage;
        private System.Windows.Forms.ToolStripSplitButton m_hToolStripSplitButtonNew;
        private System.Windows.Forms.ToolStripMenuItem m_hNewTextToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_hNewRichToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem m_hNewHtmlToolStripMenuItem;
        private System.Windows.Forms.ToolStripButton m_hToolStripButtonClear;
        private System.Windows.Forms.ToolStripButton m_hToolStripButtonAttach;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton m_hToolStripButtonProperty;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton m_hToolBtnHelp;
        private System.Windows.Forms.StatusStrip statusStrip1;
        private System.Windows.Forms.ToolStripButton m_hBMToolStripButton;
        private System.Windows.Forms.ToolStripSplitButton m_hToolStripSplitBtnProp;
        private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemProfile;
        private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemPass;

        /// <summary>
        /// Set by ForceClose and by WM_QUERYENDSESSION in WndProc; while true, OnGFormClosing lets
        /// the form close without asking.
        /// </summary>
        private bool m_bForceClose;

        /// <summary>
        /// Holds HistoryPanelReload once the constructor reaches that step; it stays null if
        /// construction failed earlier.
        /// </summary>
        public HistoryPanelDelegate hHisPanelDelegate;

        /// <summary>
        /// Id returned by the window message registration in the constructor; it stays 0 if that
        /// registration threw.
        /// </summary>
        protected uint m_nMsg;
        /// <summary>
        /// Recipient text last reported by the address panel; MakeHeaderString puts it on the
        /// second header line.
        /// </summary>
        private string m_sAddress;
        private string m_sFrom;
        /// <summary>
        /// The two endings come from the character panel and are null until it first raises its
        /// event; string concatenation treats null as empty, so the header still builds.
        /// </summary>
        private string m_sFromEnding;
        private string m_sAddressEnding;

        private GPrivateProfile m_hPrivateProfile;
        private GPopSetting m_hPopSetting;
        private GGMailSetting m_hGMailSetting;

        /// <summary>
        /// Becomes true only when every step of the constructor completed; IsInitializeSuccess
        /// exposes it so the caller can tell a failed start.
        /// </summary>
        private bool m_bInitializeSuccess;

        private System.Windows.Forms.ToolStripContainer m_hToolStripContainer;
        private System.Windows.Forms.ToolStrip m_hToolStrip;
        private System.Windows.Forms.ToolStripButton m_hToolStripButtonSend;
        private System.Windows.Forms.ImageList m_hImageListPanel;
        private GDocMan m_hDocMan;

        /// <summary>
        /// components owns the three ImageLists created with it in InitializeComponent, so
        /// disposing it frees them.
        /// </summary>
        void DisposeComponents()
        {
            if (components != null)
                components.Dispose();
        }

        /// <summary>
        /// The whole setup runs inside one try; any exception is traced and leaves
        /// m_bInitializeSuccess false rather than reaching the caller.
        /// </summary>
        public GForm()
        {
            try
            {
                InitializeComponent();

                GConfig.GetPrivateProfile(ref m_hPrivateProfile);
                // 個人情報がまだ無いときは、ユーザ名だけの既定で始める
                if (m_hPrivateProfile == null)
                {
                    m_hPrivateProfile = new GPrivateProfile();
                    m_hPrivateProfile.Name = Environment.UserName;
                    m_hPrivateProfile.SmtpPortNumber = 25;
                }
                // The sender name is cached so OnPropertyMenuClick can tell whether the name
                // changed and the header must be rebuilt.
                m_sFrom = m_hPrivateProfile.Name;
                GConfig.GetPopSetting(ref m_hPopSetting);
                GConfig.GetGMailSetting(ref m_hGMailSetting);

                // The buttons must exist before their image list is set, see ImageListTabButtons.
                m_hTabCtrl = new GTabCtrl();
                m_hTabCtrl.SetButton();
                m_hTabCtrl.ImageListTabButtons = m_hImgListTabButtons;
                m_hTabCtrl.ImageListTab = m_hImageListPage;
                m_hTabCtrl.Dock = DockStyle.Fill;
                // Every tab switch goes through OnTabChanged, which restores that tab's address
                // selection and updates the AA panel.
                m_hTabCtrl.TabPageChange += new GTabCtrl.CtrlPageHandler(OnTabChanged);
                m_hToolStripContainer.ContentPanel.Controls.Add(m_hTabCtrl);

                // The address and character panels get this form, and their change events feed the
                // header of the selected tab.
                m_hAddressPanel = new GAddressPanel(this);
                m_hAddressPanel.ListSelectChanged += new GAddressPanel.AddressPanelListHandler(OnAddressListSelectedChanged);
                m_hHistoryPanel = new GHistoryPanel();
                m_hCharaPanel = new GCharaPanel(this);
                m_hCharaPanel.CharaPanelSelectedChanged += new GCharaPanel.CharPanelSelectedChangedHandler(OnCharaPanelSelectedChanged);
                m_hAAPanel = new GAsciiArtPanel();
                m_hAAPanel.AsciiDoubleClick += new GAsciiArtPanel.AsciiDoubleClickHandler(OnAsciiDoubleClick);

                // GDocMan docks its side panels after the tab control, so the tab control fills
                // what they leave.
                m_hDocMan = new GDocMan(m_hToolStripContainer.ContentPanel);
                m_hDocMan.AddContent(m_hDocMan.Contents.Add(m_hAddressPanel, "アドレス", m_hImageListPanel, 0, 180), GState.DockLeft);
                m_hDocMan.AddContent(m_hDocMan.Contents.Add(m_hCharaPanel, "キャラクタ", m_hImageListPanel, 2, 180), GState.DockLeft);
                m_hDocMan.AddContent(m_hDocMan.Contents.Add(m_hHistoryPanel, "履歴", m_hImageListPanel, 1, 220), GState.DockRight);
                m_hDocMan.AddContent(m_hDocMan.Contents.Add(m_hAAPanel, "AA", m_hImageListPanel, 3, 220), GState.DockRight);

                // The first tab comes before the panels are filled: its empty selection would
                // otherwise clear the saved recipients that ReadAddressList(true) restores.
                m_hTabCtrl.AddTabPage(GMsgEditHome.GMsgEditBodyType.Text);
                m_hAddressPanel.ReadAddressList(true);
                m_hHistoryPanel.ReadHistory();
                m_hCharaPanel.SetChara();

                // This comes after the panels are filled, so hHisPanelDelegate is set only when
                // the setup above succeeded.
                hHisPanelDelegate = new HistoryPanelDelegate(HistoryPanelReload);

                // キャラクタの引用（GCharaManager）と同じ名前の登録メッセージ。Windows のみ。
                try
                {
                    unsafe
                    {
                        fixed (char* pName = GCharaManager.m_sQuoteMessageName)
                        {
                            // fixed pins the managed string so its characters can be passed as a
                            // pointer to the Win32 call.
                            m_nMsg = Module1.RegisterWindowMessageW(pName);
                        }
                    }
                }
                catch (Exception e)
                {
                    GTrace.TraceError(0, "引用メッセージの登録に失敗しました。{0}", new object[] { e.Message });
                }

                // Reached only when nothing above threw; a failed message registration is caught
                // on its own and does not block this.
                m_bInitializeSuccess = true;
            }
            catch (Exception e)
            {
                GTrace.TraceError(0, "メイン画面の初期化でエラーが発生しました。{0}", new object[] { e.Message });
            }
        }

        public GHistoryPanel HistoryPanel
        {
            get
            {
                return m_hHistoryPanel;
            }
        }
        public GPopSetting PopSetting
        {
            get
            {
                return m_hPopSetting;
            }
        }
        public GGMailSetting GMailSetting
        {
            get
            {
                return m_hGMailSetting;
            }
        }

        public void Access()
        {
        }

        public bool IsInitializeSuccess
        {
            get
            {
                return m_bInitializeSuccess;
            }
        }

        public GPrivateProfile PrivateProfile
        {
            get
            {
                return m_hPrivateProfile;
            }
        }

        public GTabCtrl TabCtrl
        {
            get
            {
                return m_hTabCtrl;
            }
        }


        /// <summary>
        /// Sets the flag before Close so OnGFormClosing skips the Yes/No/Cancel prompt.
        /// </summary>
        public void ForceClose()
        {
            m_bForceClose = true;
            this.Close();
        }

        /// <summary>
        /// Rereads the history from its store into the history panel; hHisPanelDelegate points
        /// here.
        /// </summary>
        public void HistoryPanelReload()
        {
            m_hHistoryPanel.ReadHistory();
        }
        /// <summary>
        /// 使用しているリソースに後処理を実行します。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // Frees components. The finally block makes sure base.Dispose runs even if
                    // that throws.
                    DisposeComponents();
                }
                finally
                {
                    base.Dispose(true);
                }
            }
            else
                base.Dispose(false);
        }

        /// <summary>
        /// Windows のフック
        /// </summary>
        protected override void WndProc(ref System.Windows.Forms.Message m)
        {
            
            FileStream fs = null;
            StringReader sr = null;
            // Flagging a forced close makes OnGFormClosing skip its prompt, so the closing form
            // does not stop to ask the user.
            if (m.Msg == 0x0011)   // WM_QUERYENDSESSION
            {
                // Windows終了の命令を受けたとき
                m_bForceClose = true;
            }
            else if (m.Msg == m_nMsg)	// 自アプリケーションからの問い合わせに応答
            {
                // Only WParam 1 is handled; for any other value of the registered message the code
                // goes straight to base.WndProc.
                if (m.WParam.ToInt32() == 1)
                { 
                    string pszText;
                    string s;
                    byte[] buffer;
                    int iSize;

                    // The file __quote__ sits in Data\<Windows user name>\Temporary under the
                    // executable's folder, so each user has a separate file.
                    string fname = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Data\\" + Environment.UserName + "\\Temporary\\__quote__";
                    try
                    {
                        using (fs = new FileStream(fname, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                        {
                            // The whole file is read into one buffer; its length is cast to int.
                            iSize = (int)fs.Length;
                            buffer = new byte[iSize];

                            fs.Read(buffer, 0, iSize);
                            // The stream was opened without FileShare.Delete, so it is closed
                            // first; otherwise this handle would block File.Delete.
                            fs.Close();
                            File.Delete(fname);
                            // The bytes are decoded as UTF-16 little-endian (Encoding.Unicode).
                            using (sr = new StringReader(Encoding.Unicode.GetString(buffer)))
                            {
                                s = sr.ReadLine();

                                // The quote starts with a blank line, and every source line gets
                                // "> " and CRLF. For example, the lines "abc" and "def" become
                                // "\r\n> abc\r\n> def\r\n".
                                pszText = "\r\n";

                                while (s != null)
                                {
                                    pszText += ("> " + s + "\r\n");
                                    s = sr.ReadLine();
                                }
                                // A new plain text tab is added, and the quote becomes the body of
                                // whichever tab is selected after that call.
                                this.m_hTabCtrl.AddTabPage(GMessageLib.GMsgEditHome.GMsgEditBodyType.Text);
                                ((GMsgEditHome)this.m_hTabCtrl.TabPages[m_hTabCtrl.SelectedIndex].Ctrl).SetBody(pszText);
                            }
                        }
                    }

                    catch (System.Exception ex)
                    {
                        // A missing or unreadable file is only traced; the message still reaches
                        // base.WndProc below.
                        System.Diagnostics.Trace.TraceError(ex.Message);
                    }
                }
            }
            // Every message, including the two handled above, still goes through default
            // processing.
            base.WndProc(ref m);
        }

        void OnTabChanged(GTabPage tab, int nindex)
        {
            ArrayList aryIndex;

            // Every tab's Ctrl is cast to GMsgEditHome; the handlers below use the same cast.
            GMsgEditHome msgEditHome = (GMsgEditHome)tab.Ctrl;

            aryIndex = msgEditHome.SelectedIndexArray;

            // A tab whose selection was never stored has a null array, and then the address panel
            // keeps its current selection.
            if (aryIndex != null)
                m_hAddressPanel.SetSelectedIndexCollection(aryIndex);

            m_hAAPanel.ChangedTab(msgEditHome.BodyType);
        }

        /// <summary>
        /// Stores the recipient text and the selected indices on the current tab, which lets
        /// OnTabChanged restore them when the user returns to it.
        /// </summary>
        void OnAddressListSelectedChanged(
            GAddressPanel sender,
            string sAddress,
            ArrayList p_hArrayIndex
            )
        {
            m_sAddress = sAddress;
            GMsgEditHome msgEditHome;
            int nCurrentIndex = m_hTabCtrl.SelectedIndex;
            // SelectedIndex -1 means no tab is open; the address is still kept for the next header
            // build.
            if (nCurrentIndex !=  -1)
            {
                msgEditHome = (GMsgEditHome)m_hTabCtrl.TabPages[nCurrentIndex].Ctrl;

                msgEditHome.SetHeader(MakeHeaderString());

                msgEditHome.SelectedIndexArray = p_hArrayIndex;
            }
        }

        /// <summary>
        /// Builds the header in two lines: sender plus its ending, then recipient plus its ending.
        /// For example, with the sender "A", ending "X", recipient "B" and ending "Y", the result
        /// is "AX\r\nBY".
        /// </summary>
        string MakeHeaderString()
        {
            return m_sFrom + m_sFromEnding + "\r\n" +
                m_sAddress + m_sAddressEnding;
        }

        void OnAsciiDoubleClick(string sName)
        {
            m_hTabCtrl.InsertText(sName);
        }

        void OnCharaPanelSelectedChanged(
            Icon p_hIcon,
            string p_sFromSuffix,
            string p_sEndSuffix
            )
        {
            // A null icon leaves the current window icon as it is; the endings are always
            // replaced.
            if (p_hIcon != null)
                this.Icon = p_hIcon;

            m_sFromEnding = p_sFromSuffix;
            m_sAddressEnding = p_sEndSuffix;

            int nCurrentIndex = m_hTabCtrl.SelectedIndex;
            if (nCurrentIndex != -1)
            {
                GMsgEditHome msgEditHome = (GMsgEditHome)m_hTabCtrl.TabPages[nCurrentIndex].Ctrl;
                msgEditHome.SetHeader(MakeHeaderString());
            }
        }

        /// <summary>
        /// Builds the toolbar, status strip and image lists. The constructor uses the indices 0 to
        /// 3 of m_hImageListPanel for the side panels and passes m_hImageListPage and
        /// m_hImgListTabButtons to the tab control. The Clear button and the plain Property button
        /// stay hidden. The property split button, its click and its Profile item all run
        /// OnPropertyMenuClick.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GForm));
            this.m_hToolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.statusStrip1 = new System.Windows.Forms.StatusStrip();
            this.m_hToolStrip = new System.Windows.Forms.ToolStrip();
            this.m_hToolStripButtonSend = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_hToolStripSplitButtonNew = new System.Windows.Forms.ToolStripSplitButton();
            this.m_hNewTextToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_hNewRichToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_hNewHtmlToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.m_hToolStripButtonAttach = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.m_hToolStripButtonClear = new System.Windows.Forms.ToolStripButton();
            this.m_hToolStripButtonProperty = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.m_hToolBtnHelp = new System.Windows.Forms.ToolStripButton();
            this.m_hBMToolStripButton = new System.Windows.Forms.ToolStripButton();
            this.m_hToolStripSplitBtnProp = new System.Windows.Forms.ToolStripSplitButton();
            this.m_hToolStripMenuItemProfile = new System.Windows.Forms.ToolStripMenuItem();
            this.m_hToolStripMenuItemPass = new System.Windows.Forms.ToolStripMenuItem();
            this.m_hImageListPanel = new System.Windows.Forms.ImageList(this.components);
            this.m_hImgListTabButtons = new System.Windows.Forms.ImageList(this.components);
            this.m_hImageListPage = new System.Windows.Forms.ImageList(this.components);
            this.m_hToolStripContainer.BottomToolStripPanel.SuspendLayout();
            this.m_hToolStripContainer.TopToolStripPanel.SuspendLayout();
            this.m_hToolStripContainer.SuspendLayout();
            this.m_hToolStrip.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_hToolStripContainer
            // 
            // 
            // m_hToolStripContainer.BottomToolStripPanel
            // 
            this.m_hToolStripContainer.BottomToolStripPanel.Controls.Add(this.statusStrip1);
            // 
            // m_hToolStripContainer.ContentPanel
            // 
            this.m_hToolStripContainer.ContentPanel.Size = new System.Drawing.Size(331, 212);
            this.m_hToolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_hToolStripContainer.Location = new System.Drawing.Point(0, 0);
            this.m_hToolStripContainer.Name = "m_hToolStripContainer";
            this.m_hToolStripContainer.Size = new System.Drawing.Size(331, 259);
            this.m_hToolStripContainer.TabIndex = 0;
            this.m_hToolStripContainer.Text = "toolStripContainer1";
            // 
            // m_hToolStripContainer.TopToolStripPanel
            // 
            this.m_hToolStripContainer.TopToolStripPanel.Controls.Add(this.m_hToolStrip);
            // 
            // statusStrip1
            // 
            this.statusStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.statusStrip1.Location = new System.Drawing.Point(0, 0);
            this.statusStrip1.Name = "statusStrip1";
            this.statusStrip1.Size = new System.Drawing.Size(331, 22);
            this.statusStrip1.TabIndex = 0;
            // 
            // m_hToolStrip
            // 
            this.m_hToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.m_hToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_hToolStripButtonSend,
            this.toolStripSeparator1,
            this.m_hToolStripSplitButtonNew,
            this.m_hToolStripButtonAttach,
            this.toolStripSeparator2,
            this.m_hToolStripButtonClear,
            this.m_hToolStripButtonProperty,
            this.m_hToolStripSplitBtnProp,
            this.toolStripSeparator3,
            this.m_hToolBtnHelp,
            this.m_hBMToolStripButton});
            this.m_hToolStrip.Location = new System.Drawing.Point(0, 0);
            this.m_hToolStrip.Name = "m_hToolStrip";
            this.m_hToolStrip.Size = new System.Drawing.Size(331, 25);
            this.m_hToolStrip.Stretch = true;
            this.m_hToolStrip.TabIndex = 1;
            // 
            // m_hToolStripButtonSend
            // 
            this.m_hToolStripButtonSend.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripButtonSend.Image")));
            this.m_hToolStripButtonSend.ImageTransparentColor = System.Drawing.Color.Yellow;
            this.m_hToolStripButtonSend.Name = "m_hToolStripButtonSend";
            this.m_hToolStripButtonSend.Size = new System.Drawing.Size(51, 22);
            this.m_hToolStripButtonSend.Text = "送信";
            this.m_hToolStripButtonSend.ToolTipText = "送信";
            this.m_hToolStripButtonSend.Click += new System.EventHandler(this.OnSendClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // m_hToolStripSplitButtonNew
            // 
            this.m_hToolStripSplitButtonNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_hToolStripSplitButtonNew.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_hNewTextToolStripMenuItem,
            this.m_hNewRichToolStripMenuItem,
            this.m_hNewHtmlToolStripMenuItem});
            this.m_hToolStripSplitButtonNew.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripSplitButtonNew.Image")));
            this.m_hToolStripSplitButtonNew.ImageTransparentColor = System.Drawing.Color.Red;
            this.m_hToolStripSplitButtonNew.Name = "m_hToolStripSplitButtonNew";
            this.m_hToolStripSplitButtonNew.Size = new System.Drawing.Size(32, 22);
            this.m_hToolStripSplitButtonNew.Text = "新規";
            this.m_hToolStripSplitButtonNew.ButtonClick += new System.EventHandler(this.OnNewTextMenuClick);
            // 
            // m_hNewTextToolStripMenuItem
            // 
            this.m_hNewTextToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("m_hNewTextToolStripMenuItem.Image")));
            this.m_hNewTextToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Red;
            this.m_hNewTextToolStripMenuItem.Name = "m_hNewTextToolStripMenuItem";
            this.m_hNewTextToolStripMenuItem.Size = new System.Drawing.Size(272, 22);
            this.m_hNewTextToolStripMenuItem.Text = "新規テキスト";
            this.m_hNewTextToolStripMenuItem.Click += new System.EventHandler(this.OnNewTextMenuClick);
            // 
            // m_hNewRichToolStripMenuItem
            // 
            this.m_hNewRichToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("m_hNewRichToolStripMenuItem.Image")));
            this.m_hNewRichToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Red;
            this.m_hNewRichToolStripMenuItem.Name = "m_hNewRichToolStripMenuItem";
            this.m_hNewRichToolStripMenuItem.Size = new System.Drawing.Size(272, 22);
            this.m_hNewRichToolStripMenuItem.Text = "新規リッチテキスト";
            this.m_hNewRichToolStripMenuItem.Click += new System.EventHandler(this.OnNewRichMenuClick);
            // 
            // m_hNewHtmlToolStripMenuItem
            // 
            this.m_hNewHtmlToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject("m_hNewHtmlToolStripMenuItem.Image")));
            this.m_hNewHtmlToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Red;
            this.m_hNewHtmlToolStripMenuItem.Name = "m_hNewHtmlToolStripMenuItem";
            this.m_hNewHtmlToolStripMenuItem.Size = new System.Drawing.Size(272, 22);
            this.m_hNewHtmlToolStripMenuItem.Text = "新規ハイパーテキストマークアップランゲージ";
            this.m_hNewHtmlToolStripMenuItem.Click += new System.EventHandler(this.OnNewHtmlMenuClick);
            // 
            // m_hToolStripButtonAttach
            // 
            this.m_hToolStripButtonAttach.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_hToolStripButtonAttach.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripButtonAttach.Image")));
            this.m_hToolStripButtonAttach.ImageTransparentColor = System.Drawing.Color.Red;
            this.m_hToolStripButtonAttach.Name = "m_hToolStripButtonAttach";
            this.m_hToolStripButtonAttach.Size = new System.Drawing.Size(23, 22);
            this.m_hToolStripButtonAttach.Text = "添付ファイル";
            this.m_hToolStripButtonAttach.Click += new System.EventHandler(this.OnAttachMenuClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // m_hToolStripButtonClear
            // 
            this.m_hToolStripButtonClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_hToolStripButtonClear.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripButtonClear.Image")));
            this.m_hToolStripButtonClear.ImageTransparentColor = System.Drawing.Color.Red;
            this.m_hToolStripButtonClear.Name = "m_hToolStripButtonClear";
            this.m_hToolStripButtonClear.Size = new System.Drawing.Size(23, 22);
            this.m_hToolStripButtonClear.Text = "toolStripButton1";
            this.m_hToolStripButtonClear.ToolTipText = "クリア";
            this.m_hToolStripButtonClear.Visible = false;
            this.m_hToolStripButtonClear.Click += new System.EventHandler(this.OnClearTextMenuClick);
            // 
            // m_hToolStripButtonProperty
            // 
            this.m_hToolStripButtonProperty.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_hToolStripButtonProperty.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripButtonProperty.Image")));
            this.m_hToolStripButtonProperty.ImageTransparentColor = System.Drawing.Color.Red;
            this.m_hToolStripButtonProperty.Name = "m_hToolStripButtonProperty";
            this.m_hToolStripButtonProperty.Size = new System.Drawing.Size(23, 22);
            this.m_hToolStripButtonProperty.Text = "個人情報設定";
            this.m_hToolStripButtonProperty.Visible = false;
            this.m_hToolStripButtonProperty.Click += new System.EventHandler(this.OnPropertyMenuClick);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
            // 
            // m_hToolBtnHelp
            // 
            this.m_hToolBtnHelp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_hToolBtnHelp.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolBtnHelp.Image")));
            this.m_hToolBtnHelp.ImageTransparentColor = System.Drawing.Color.Red;
            this.m_hToolBtnHelp.Name = "m_hToolBtnHelp";
            this.m_hToolBtnHelp.Size = new System.Drawing.Size(23, 22);
            this.m_hToolBtnHelp.Text = "ヘルプ";
            this.m_hToolBtnHelp.Click += new System.EventHandler(this.OnBtnHelpClick);
            // 
            // m_hBMToolStripButton
            // 
            this.m_hBMToolStripButton.Alignment = System.Windows.Forms.ToolStripItemAlignment.Right;
            this.m_hBMToolStripButton.Image = ((System.Drawing.Image)(resources.GetObject("m_hBMToolStripButton.Image")));
            this.m_hBMToolStripButton.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
            this.m_hBMToolStripButton.ImageTransparentColor = System.Drawing.Color.Lime;
            this.m_hBMToolStripButton.Name = "m_hBMToolStripButton";
            this.m_hBMToolStripButton.Size = new System.Drawing.Size(53, 22);
            this.m_hBMToolStripButton.Text = "保守";
            this.m_hBMToolStripButton.ToolTipText = "保守";
            this.m_hBMToolStripButton.Click += new System.EventHandler(this.OnBMToolStripClick);
            // 
            // m_hToolStripSplitBtnProp
            // 
            this.m_hToolStripSplitBtnProp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_hToolStripSplitBtnProp.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_hToolStripMenuItemProfile,
            this.m_hToolStripMenuItemPass});
            this.m_hToolStripSplitBtnProp.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripSplitBtnProp.Image")));
            this.m_hToolStripSplitBtnProp.ImageTransparentColor = System.Drawing.Color.Red;
            this.m_hToolStripSplitBtnProp.Name = "m_hToolStripSplitBtnProp";
            this.m_hToolStripSplitBtnProp.Size = new System.Drawing.Size(32, 22);
            this.m_hToolStripSplitBtnProp.Text = "個人情報設定";
            this.m_hToolStripSplitBtnProp.ButtonClick += new System.EventHandler(this.OnPropertyMenuClick);
            // 
            // m_hToolStripMenuItemProfile
            // 
            this.m_hToolStripMenuItemProfile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.m_hToolStripMenuItemProfile.Name = "m_hToolStripMenuItemProfile";
            this.m_hToolStripMenuItemProfile.Size = new System.Drawing.Size(169, 22);
            this.m_hToolStripMenuItemProfile.Text = "個人情報設定";
            this.m_hToolStripMenuItemProfile.Click += new System.EventHandler(this.OnPropertyMenuClick);
            // 
            // m_hToolStripMenuItemPass
            // 
            this.m_hToolStripMenuItemPass.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.m_hToolStripMenuItemPass.Name = "m_hToolStripMenuItemPass";
            this.m_hToolStripMenuItemPass.Size = new System.Drawing.Size(169, 22);
            this.m_hToolStripMenuItemPass.Text = "保守パスワード設定";
            this.m_hToolStripMenuItemPass.Click += new System.EventHandler(this.OnSecretPassSetClick);
            // 
            // m_hImageListPanel
            // 
            this.m_hImageListPanel.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_hImageListPanel.ImageStream")));
            this.m_hImageListPanel.TransparentColor = System.Drawing.Color.Red;
            this.m_hImageListPanel.Images.SetKeyName(0, "");
            this.m_hImageListPanel.Images.SetKeyName(1, "");
            this.m_hImageListPanel.Images.SetKeyName(2, "");
            this.m_hImageListPanel.Images.SetKeyName(3, "");
            this.m_hImageListPanel.Images.SetKeyName(4, "");
            // 
            // m_hImgListTabButtons
            // 
            this.m_hImgListTabButtons.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_hImgListTabButtons.ImageStream")));
            this.m_hImgListTabButtons.TransparentColor = System.Drawing.Color.Fuchsia;
            this.m_hImgListTabButtons.Images.SetKeyName(0, "");
            this.m_hImgListTabButtons.Images.SetKeyName(1, "");
            this.m_hImgListTabButtons.Images.SetKeyName(2, "");
            this.m_hImgListTabButtons.Images.SetKeyName(3, "btnClearMini.bmp");
            // 
            // m_hImageListPage
            // 
            this.m_hImageListPage.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_hImageListPage.ImageStream")));
            this.m_hImageListPage.TransparentColor = System.Drawing.Color.Red;
            this.m_hImageListPage.Images.SetKeyName(0, "tabText.bmp");
            this.m_hImageListPage.Images.SetKeyName(1, "tabRich.bmp");
            this.m_hImageListPage.Images.SetKeyName(2, "tabHtml.bmp");
            // 
            // GForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(331, 259);
            this.Controls.Add(this.m_hToolStripContainer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "GeniusMessenger";
            this.Shown += new System.EventHandler(this.OnFormShown);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnGFormClosing);
            this.m_hToolStripContainer.BottomToolStripPanel.ResumeLayout(false);
            this.m_hToolStripContainer.BottomToolStripPanel.PerformLayout();
            this.m_hToolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.m_hToolStripContainer.TopToolStripPanel.PerformLayout();
            this.m_hToolStripContainer.ResumeLayout(false);
            this.m_hToolStripContainer.PerformLayout();
            this.m_hToolStrip.ResumeLayout(false);
            this.m_hToolStrip.PerformLayout();
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Yes lets the form close, No cancels and minimizes, and Cancel (also the Esc key) just
        /// cancels; the default button is No.
        /// </summary>
        void OnGFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e)
        {
            if (!m_bForceClose)
            {
                DialogResult result = MessageBox.Show(
                    "Genius Messengerを終了します。よろしかったですか？\r\nいいえをえらぶと最小化します。",
                    "Genius Messenger",
                    MessageBoxButtons.YesNoCancel,
                    MessageBoxIcon.Question,
                    MessageBoxDefaultButton.Button2);
                if (result == DialogResult.No)
                {
                    e.Cancel = true;
                    this.WindowState = FormWindowState.Minimized;
                }
                else if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        void OnSendClick(object sender, System.EventArgs e)
        {
            // Nothing happens when no tab is open.
            int nCurrentIndex = m_hTabCtrl.SelectedIndex;
            GAddressCollection addressColl;
            string sAddress;
            int i;
            GMsgEditHome msgEditHome;
            GSendResult resultDlg;
            string[] attachFiles;

            if (nCurrentIndex != -1)
            {
                msgEditHome = (GMsgEditHome)m_hTabCtrl.TabPages[nCurrentIndex].Ctrl;

                addressColl = m_hAddressPanel.GetCurrentSendAddress();

                sAddress = "";
                // Builds a summary such as "A(addr1)、B(addr2)". SendDefault 0 picks IPPrimary, 1
                // picks IPSecondary and 2 picks EmailAddress; any other value leaves the
                // parentheses empty.
                for (i = 0; i < addressColl.Length; ++i )
                {
                    if (sAddress != "")
                        sAddress += "、";
                    sAddress += addressColl[i].Name + "(";
                    switch (addressColl[i].SendDefault)
                    {
                        case 0:
                            sAddress += addressColl[i].IPPrimary;
                            break;
                        case 1:
                            sAddress += addressColl[i].IPSecondary;
                            break;
                        case 2:
                            sAddress += addressColl[i].EmailAddress;
                            break;
                    }
                    sAddress += ")";
                }

                string pszModeText;
                // The maintenance toggle only adds a note to the confirmation here; its state is
                // also passed to GSendResult.
                if (m_hBMToolStripButton.Checked)
                    pszModeText = "\r\n※保守モードで送信します。";
                else
                    pszModeText = "";

                if (MessageBox.Show(sAddress + "さんにメッセージを送ります。よろしかったですか？" + pszModeText,
                    "Genius Messenger",
                    MessageBoxButtons.YesNo,
                    MessageBoxIcon.Question) == DialogResult.No)
                    return;

                // The selection is saved before the SMTP check, so it is stored even when that
                // check stops the send.
                GMessageLib.GConfig.SetSelectedAddress(msgEditHome.SelectedIndexArray);

                if (m_hPrivateProfile.UseSmtp == false)
                {
                    // A single recipient set to mail (SendDefault 2) stops the whole send while
                    // SMTP is turned off in the profile.
                    for (i = 0; i < addressColl.Length; ++i)
                    {
                        if (addressColl[i].SendDefault == 2)
                        {
                            MessageBox.Show("メールを送信しようとしていますが、SMTPを使用しない設定になっております。\r\n個人情報設定画面で、メールを送信するときに使用するSMTPサーバの設定をおこなってください。",
                                "Genius Messenger",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Warning);
                            return;
                        }
                    }
                }
                string pszBody;
                pszBody = msgEditHome.GetBody();

                string pszPluginName = m_hCharaPanel.GetSelectedPluginName();
                // The selected character plugin is saved as the default before the dialog opens,
                // whatever the send result.
                GConfig.SetPluginDefault(pszPluginName);
                int type = (int)msgEditHome.BodyType;
                attachFiles = msgEditHome.GetAttachFiles();

                // The result dialog gets the tab control's size, the body type as an int and this
                // form; it is shown modally and disposed right after it closes.
                resultDlg = new GSendResult(addressColl,
                    m_hTabCtrl.Width,
                    m_hTabCtrl.Height,
                    pszBody,
                    pszPluginName,
                    type,
                    attachFiles,
                    m_hBMToolStripButton.Checked ? true : false,
                    this);
                resultDlg.ShowDialog();
                resultDlg.Dispose();
            }
        }

        /// <summary>
        /// The split button's own click also goes here, so it opens a plain text tab.
        /// </summary>
        void OnNewTextMenuClick(object sender, System.EventArgs e)
        {
            m_hTabCtrl.AddTabPage(GMsgEditHome.GMsgEditBodyType.Text);
        }
        void OnNewRichMenuClick(object sender, System.EventArgs e)
        {
            m_hTabCtrl.AddTabPage(GMsgEditHome.GMsgEditBodyType.Rich);
        }
        void OnNewHtmlMenuClick(object sender, System.EventArgs e)
        {
            m_hTabCtrl.AddTabPage(GMsgEditHome.GMsgEditBodyType.Html);
        }

        void OnClearTextMenuClick(object sender, System.EventArgs e)
        {
            m_hTabCtrl.ClearText();
        }

        /// <summary>
        /// Multiple files may be chosen; Cancel adds nothing, and the dialog is disposed on both
        /// paths.
        /// </summary>
        void OnAttachMenuClick(object sender, System.EventArgs e)
        {
            OpenFileDialog openDlg = new OpenFileDialog();
            openDlg.Filter = "All Files (*.*)|*.*";
            openDlg.Multiselect = true;
            if (openDlg.ShowDialog() == DialogResult.OK)
            {
                string[] pszPathArray = openDlg.FileNames;

                m_hTabCtrl.AddAttach(pszPathArray);
            }
            openDlg.Dispose();
        }

        /// <summary>
        /// On OK the dialog writes into the same profile object this form holds, and the profile is
        /// saved; the header is rebuilt only when the name changed.
        /// </summary>
        void OnPropertyMenuClick(object sender, System.EventArgs e)
        {
            int nCurrentIndex;
            GProfile profile= new GProfile(m_hPrivateProfile);
            if (profile.ShowDialog() == DialogResult.OK)
            {
                profile.GetPrivateProfile(m_hPrivateProfile);
                GMessageLib.GConfig.SetPrivateProfile(m_hPrivateProfile);
                if (m_hPrivateProfile.Name != m_sFrom)
                {
                    m_sFrom = m_hPrivateProfile.Name;

                    nCurrentIndex = m_hTabCtrl.SelectedIndex;

                    if (nCurrentIndex != -1)
                    {
                        GMsgEditHome msgEditHome = (GMsgEditHome)m_hTabCtrl.TabPages[nCurrentIndex].Ctrl;

                        msgEditHome.SetHeader(MakeHeaderString());
                    }
                }
            }
            // Reached on both OK and Cancel, so the dialog is always disposed.
            profile.Dispose();
        }

        private void OnBtnHelpClick(object sender, System.EventArgs e)
        {
            // The version shown is the version of the executing assembly.
            MessageBox.Show(Application.ProductName + "\r\nVersion " + Assembly.GetExecutingAssembly().GetName().Version.ToString(),
                "Genius Messenger",
                MessageBoxButtons.OK,
                MessageBoxIcon.Information);
        }

        private void OnFormShown(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// The checked state is toggled here by hand, and the tooltip changes with it; OnSendClick
        /// reads the state.
        /// </summary>
        private void OnBMToolStripClick(System.Object sender, System.EventArgs e)
        {
            if (m_hBMToolStripButton.Checked)
            {
                m_hBMToolStripButton.Checked = false;
                m_hBMToolStripButton.ToolTipText = "保守：なし";
            }
            else
            {
                m_hBMToolStripButton.Checked = true;
                m_hBMToolStripButton.ToolTipText = "保守：保守";
            }
        }

        private void OnSecretPassSetClick(System.Object sender, System.EventArgs e)
        {
            // When no password is stored yet, SecretPass stays null and the dialog gets an empty
            // old password.
            GSecretPassword SecretPass = null;
            GMessageLib.GConfig.GetSecretPassword(ref SecretPass);

            string pszOldPass = "";
            if (SecretPass != null)
            {
                pszOldPass = SecretPass.SecretPassword;
            }
            using (GChangeSecretPassDlg dlg = new GChangeSecretPassDlg(pszOldPass))
            {
                // Cancel returns before anything is saved; the using block still disposes the
                // dialog.
                if (dlg.ShowDialog() != DialogResult.OK)
                {
                    return;
                }
                // A stored object is reused; one is created only on the first save.
                if (SecretPass == null)
                {
                    SecretPass = new GSecretPassword();
                }
                SecretPass.SecretPassword = dlg.NewPassword;
                GMessageLib.GConfig.SetSecretPassword(SecretPass);
            }
        }

    }
}
