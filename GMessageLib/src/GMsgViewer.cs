/*
 * A WinForms window that browses logged sent and received messages stored under
 * Data\<user>\Root\Receive and \Send, next to the executing assembly. The constructor builds three
 * read-only viewers (text, rich and HTML) and fills the folder tree. Selecting a folder node loads
 * its index through GSendRecvManager.LoadIndex into the list and into m_hArrayListedIndex, kept
 * row-aligned with the list. Selecting a row puts the viewer that matches the entry's body type
 * into the lower panel and shows the message. Search walks the entries cyclically and leaves a
 * match position in m_nSelectStart/m_nSelectLength, which the row-selection handler applies and
 * then clears.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Data;
using System.Runtime.InteropServices;
using System.IO;
using System.Reflection;
using System.Net;

namespace GMessageLib
{
    public class GMsgViewer : Form
    {
        /// <summary>
        /// Single shared window handed out by Instance; it is replaced once the user closes
        /// (disposes) it.
        /// </summary>
        private static GMsgViewer m_hInstance = null;

        private GMsgEditHome m_hMsgEditText;
        private GMsgEditHome m_hMsgEditRich;
        private GMsgEditHome m_hMsgEditHtml;
        /// <summary>
        /// Hidden rich text box that Search loads RTF bodies into, so it can search their plain
        /// text.
        /// </summary>
        private RichTextBox m_hRichTemp;
        /// <summary>
        /// Entries shown in m_hMsgList, with entry k belonging to list row k; null when no folder
        /// index is loaded.
        /// </summary>
        private GSendRecvIndex[] m_hArrayListedIndex;
        /// <summary>
        /// Body type of the viewer currently in the lower panel, or -1 when none has been chosen
        /// yet.
        /// </summary>
        private int m_nPrevBodyType;
        /// <summary>
        /// Viewer currently in the lower panel; reused while the body type stays the same.
        /// </summary>
        private GMsgEditHome m_hPrevEdit;
        private string m_sHeader;
        /// <summary>
        /// Match position left by Search for the selection handler to highlight; -1 means no
        /// pending match.
        /// </summary>
        private int m_nSelectStart;
        private int m_nSelectLength;
        /// <summary>
        /// Name (full directory path) of the tree node selected before a reload, so MakeTree can
        /// select the rebuilt node.
        /// </summary>
        private string m_sSelectedTreeName;
        private System.Windows.Forms.ColumnHeader m_hColumnIP;
        private System.Windows.Forms.SplitContainer m_hSplitTree;
        private System.Windows.Forms.TreeView m_hMsgTree;
        private System.Windows.Forms.SplitContainer m_hSplitList;
        private System.Windows.Forms.ListView m_hMsgList;
        private System.Windows.Forms.ColumnHeader m_hColumnDate;
        private System.Windows.Forms.ToolStripContainer m_hToolStripContainer;
        private System.Windows.Forms.ToolStrip m_hToolStrip;
        private System.Windows.Forms.ColumnHeader m_hColumnFrom;
        private System.Windows.Forms.ColumnHeader m_hColumnTo;
        private System.Windows.Forms.ImageList m_hImgList;
        private System.Windows.Forms.ToolStripButton m_hToolStripBtnRefresh;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStrip m_hToolStripSearch;
        private System.Windows.Forms.ToolStripLabel m_hToolSearchStripLabel;
        private System.Windows.Forms.ToolStripComboBox m_hToolStripComboSearch;
        private System.Windows.Forms.ToolStripButton m_hToolBtnSearchNext;
        private System.Windows.Forms.ToolStripButton m_hToolStripBtnSearchPrev;
        private System.ComponentModel.IContainer components;



        //========================================================================
        //! 唯一のインスタンス取得
        //========================================================================
        public static GMsgViewer Instance
        {
            get
            {
                // Checking IsDisposed means that once the form has been closed, the next access
                // builds a fresh window instead of returning a dead one.
                if (m_hInstance == null || m_hInstance.IsDisposed)
                {
                    m_hInstance = new GMsgViewer();
                }
                return m_hInstance;
            }
        }



        //========================================================================
        //! コンストラクタ
        //========================================================================
        public GMsgViewer()
        {
            // If any step below throws, the finally block disposes the partly built form before
            // the exception propagates to the caller.
            bool bSuccess = false;
            try
            {

                InitializeComponent();

                // -1 and null mark "nothing yet" for the body type, the pending search match and
                // the saved tree selection.
                m_hArrayListedIndex = null;
                m_nPrevBodyType = -1;
                m_nSelectStart = -1;
                m_nSelectLength = -1;
                m_sSelectedTreeName = null;

                // One viewer per body type; only the rich and HTML viewers get a rich body part.
                m_hMsgEditText = new GMsgEditHome(GMsgEditHome.GMsgEditBodyType.TextNoEdit);
                m_hMsgEditRich = new GMsgEditHome(GMsgEditHome.GMsgEditBodyType.RichNoEdit);
                m_hMsgEditHtml = new GMsgEditHome(GMsgEditHome.GMsgEditBodyType.HtmlNoEdit);
                m_hMsgEditRich.AddRichBody();
                m_hMsgEditHtml.AddRichBody();
                m_hRichTemp = new RichTextBox();

                // Only the text viewer is placed in the lower panel at start, sized to fill it.
                // The rich and HTML viewers stay zero-sized and detached until a row of their type
                // is selected.
                m_hMsgEditText.Dock = DockStyle.None;
                m_hMsgEditText.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                m_hMsgEditText.Left = 0;
                m_hMsgEditText.Top = 0;
                m_hMsgEditText.Width = m_hSplitList.Panel2.Width;
                m_hMsgEditText.Height = m_hSplitList.Panel2.Height;
                m_hSplitList.Panel2.Controls.Add(m_hMsgEditText);

                m_hMsgEditRich.Dock = DockStyle.None;
                m_hMsgEditRich.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                m_hMsgEditRich.Left = 0;
                m_hMsgEditRich.Top = 0;
                m_hMsgEditRich.Width = 0;
                m_hMsgEditRich.Height = 0;

                m_hMsgEditHtml.Dock = DockStyle.None;
                m_hMsgEditHtml.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
                m_hMsgEditHtml.Left = 0;
                m_hMsgEditHtml.Top = 0;
                m_hMsgEditHtml.Width = 0;
                m_hMsgEditHtml.Height = 0;

                // Needs InitializeComponent to have run first, because ReloadTree expects the
                // fixed root node with the Receive and Send children.
                ReloadTree();

                bSuccess = true;
            }
            finally
            {
                if (bSuccess == false)
                {
                    base.Dispose(true);
                }
            }
        }



        //========================================================================
        //! リソース後始末
        //========================================================================
        protected override void Dispose(bool b)
        {
            // The rich and HTML viewers may not be in any Controls collection, so they are
            // disposed here explicitly along with the temporary rich box and the component
            // container.
            if (b == true)
            {
                try
                {
                    if (components != null)
                    {
                        components.Dispose();
                    }
                    if (m_hMsgEditText != null)
                    {
                        m_hMsgEditText.Dispose();
                    }
                    if (m_hMsgEditRich != null)
                    {
                        m_hMsgEditRich.Dispose();
                    }
                    if (m_hMsgEditHtml != null)
                    {
                        m_hMsgEditHtml.Dispose();
                    }
                    if (m_hRichTemp != null)
                    {
                        m_hRichTemp.Dispose();
                    }
                }
                finally
                {
                    // The finally block makes the base form dispose even if disposing one of the
                    // viewers throws.
                    base.Dispose(true);
                }
            }
            else
            {
                base.Dispose(false);
            }
        }


        //============================================================================
        //! 
        //! ログツリーのリロード
        //! 
        //! @param  なし
        //! @return 成功/失敗
        //============================================================================
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool ReloadTree()
        {
            string sPath =
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Data\" +
                Environment.UserName + @"\Root";
            string sPathRecv = sPath + @"\Receive";
            string sPathSend = sPath + @"\Send";

            try
            {
                // Relies on the designer layout: Receive is child 0 and Send is child 1 of the
                // first root node. Any other shape throws and is reported by the catch.
                TreeNode hNodeRecv = m_hMsgTree.Nodes[0].Nodes[0];
                TreeNode hNodeSend = m_hMsgTree.Nodes[0].Nodes[1];

                m_hMsgTree.BeginUpdate();

                // The selected node is about to be removed by Clear, so its Name is saved.
                // MakeTree then selects the rebuilt node whose Name (full path) matches.
                TreeNode hSelected = m_hMsgTree.SelectedNode;
                if (hSelected != null)
                {
                    m_sSelectedTreeName = hSelected.Name;
                }

                hNodeRecv.Nodes.Clear();
                hNodeSend.Nodes.Clear();
                // A missing Receive or Send directory leaves that branch empty without an error.
                if (Directory.Exists(sPathRecv))
                {
                    MakeTree(hNodeRecv, sPathRecv);
                }
                if (Directory.Exists(sPathSend))
                {
                    MakeTree(hNodeSend, sPathSend);
                }

                //ツリーを全て展開する
                m_hMsgTree.ExpandAll();
                m_hMsgTree.EndUpdate();
            }
            catch (Exception e)
            {
                GTrace.TraceError(0, "送受信ログツリーの再読み込みに失敗しました。{0}", e.Message);
                return false;
            }
            return true;
        }



        //============================================================================
        //! 
        //! ログリストのリロード
        //! 
        //! @param  sTreeName   選択ノードの名前
        //! @return 成功/失敗
        //============================================================================
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool ReloadList(string sTreeName)
        {
            // BeginUpdate is called outside the try, and the matching EndUpdate is in the finally,
            // so every return path ends the update.
            m_hMsgList.BeginUpdate();
            try
            {
                //リストビューのアイテムを削除する
                m_hMsgList.Items.Clear();
                if (m_hArrayListedIndex != null)
                {
                    m_hArrayListedIndex = null;
                }

                //選択ノードがルートなら抜ける
                if (sTreeName.IndexOf('\\') < 0)
                {
                    return true;
                }

                //選択ノードのログファイルを読み込む
                GSendRecvIndex[] pArray = GSendRecvManager.LoadIndex(sTreeName, null);
                if (pArray == null)
                {
                    return true;
                }

                int nItemCount = 0;
                m_hArrayListedIndex = new GSendRecvIndex[pArray.Length];
                // The entries are walked from last to first, so the list shows them in reverse
                // order. For three entries, rows 0, 1 and 2 hold pArray[2], pArray[1] and
                // pArray[0], and m_hArrayListedIndex is filled in the same order so that a row
                // index picks out its entry.
                for (int i = pArray.Length - 1; i >= 0; i--)
                {
                    ListViewItem hItem = m_hMsgList.Items.Add(pArray[i].m_sDate);
                    hItem.SubItems.Add(pArray[i].m_sFrom);
                    hItem.SubItems.Add(pArray[i].m_sTo);
                    long nIp = pArray[i].m_nAddress;
                    // An address of 0 gets no IP sub-item, so that column stays blank. Otherwise
                    // IPAddress(long) reads the value as an IPv4 address in network byte order.
                    if (nIp != 0)
                    {
                        IPAddress sAddr = new IPAddress(nIp);
                        hItem.SubItems.Add(sAddr.ToString());
                    }

                    m_hArrayListedIndex[nItemCount] = pArray[i];
                    nItemCount++;
                }

                Array.Resize(ref m_hArrayListedIndex, nItemCount);
            }
            catch (Exception e)
            {
                GTrace.TraceError(0, "送受信ログリストの再読み込みに失敗しました。{0}", e.Message);
                return false;
            }
            finally
            {
                m_hMsgList.EndUpdate();
            }

            return true;
        }



        //============================================================================
        //! 
        //! ログツリーの作成
        //! 
        //! @param  p_hTreeNode 親ノードのハンドル
        //! @param  p_sPath     ログディレクトリのパス
        //! @return 成功/失敗
        //============================================================================
        [return: MarshalAs(UnmanagedType.U1)]
        protected bool MakeTree(TreeNode p_hTreeNode, string p_sPath)
        {
            // Builds the tree depth-first: each subdirectory becomes a child node and is then
            // expanded recursively.
            string[] aSubDirArray;
            string sItem;
            int i;
            
            try
            {
                //ログディレクトリを列挙する
                aSubDirArray = Directory.GetDirectories(p_sPath);

                //ディレクトリ分のツリーを作って再帰的に作成する
                for (i = 0; i < aSubDirArray.Length; i++)
                {
                    string sFullPath;
                    string sPath;
                    int nPos;

                    sFullPath = aSubDirArray[i];
                    // Both separators are accepted. For "...\Receive\groupA", nPos points at the
                    // last backslash, so the node text is "groupA" and its key (Name) is the full
                    // path.
                    nPos = sFullPath.LastIndexOfAny(new char[] { '\\', '/' });
                    sPath = sFullPath.Substring(nPos + 1);

                    TreeNode hTreeNode = p_hTreeNode.Nodes.Add(sFullPath, sPath);
                    string sSelected = m_sSelectedTreeName;
                    // Only the first node whose path matches is selected, because the saved name
                    // is cleared right after. Setting SelectedNode raises AfterSelect, which
                    // reloads the list for that folder.
                    if (sSelected != null && sSelected == sFullPath)
                    {
                        m_hMsgTree.SelectedNode = hTreeNode;
                        m_sSelectedTreeName = null;
                    }
                    // The result of the recursive call is ignored, and each call catches its own
                    // errors. A subdirectory that fails to enumerate is logged, and its siblings
                    // are still added.
                    MakeTree(hTreeNode, sFullPath);
                }
            }
            catch (Exception e)
            {
                GTrace.TraceError(0, "送受信ログツリーの構築に失敗しました。{0}", e.Message);
                return false;
            }
            return true;
        }



        //============================================================================
        //! 
        //! 文字列検索
        //! 
        //! @param  p_nMode     検索モード
        //! @return なし
        //============================================================================
        protected void Search(int p_nMode)
        {
            // p_nMode 0 searches forward and any other value searches backward; both directions
            // wrap around the list.
            try
            {
                if (m_hToolStripComboSearch.Text == "")
                {
                    return;
                }

                string sSearch = m_hToolStripComboSearch.Text;
                // FindString matches item prefixes without regard to case, so a term is not added
                // to the history when an existing item already starts with it.
                if (m_hToolStripComboSearch.FindString(sSearch) < 0)
                {
                    m_hToolStripComboSearch.Items.Add(sSearch);
                }

                if (m_hArrayListedIndex == null)
                {
                    return;
                }

                int nStart = 0, nCurrent = 0;
                var hSelectedItem = m_hMsgList.SelectedIndices;
                // With a row selected, the viewer showing that row is searched first for the next
                // occurrence. Only if it finds none does the search move on to the neighbouring
                // row, wrapping at the ends. With five rows and row 4 selected, forward starts at
                // row 0; with row 0 selected, backward starts at row 4.
                if (hSelectedItem.Count > 0)
                {
                    nStart = hSelectedItem[0];
                    switch (m_hArrayListedIndex[nStart].m_nBodyType)
                    {
                        case (int)GMessage.MessageID.SENDTEXT:
                            if (m_hMsgEditText.Search(sSearch, p_nMode))
                            {
                                return;
                            }
                            break;
                        case (int)GMessage.MessageID.SENDRICHTEXT:
                            if (m_hMsgEditRich.Search(sSearch, p_nMode))
                            {
                                return;
                            }
                            break;
                        default:
                            break;
                    }

                    if (p_nMode == 0)
                    {
                        nCurrent = nStart + 1;
                        if (nCurrent >= m_hArrayListedIndex.Length)
                        {
                            nCurrent = 0;
                        }
                    }
                    else
                    {
                        nCurrent = nStart - 1;
                        if (nCurrent == -1)
                        {
                            nCurrent = m_hArrayListedIndex.Length - 1;
                        }
                    }
                }


                // With no row selected, nStart and nCurrent are both 0, so the loop starts at row
                // 0 and visits each row once before coming back to 0.
                string sHeader = null, sBody = null;
                while (true)
                {
                    GSendRecvIndex hIndex = m_hArrayListedIndex[nCurrent];

                    GSendRecvManager.GetData(ref sHeader, ref sBody, hIndex);
                    // Only plain text and rich text bodies are searched; HTML and any other body
                    // type are skipped.
                    switch (hIndex.m_nBodyType)
                    {
                        default:
                            break;
                        case (int)GMessage.MessageID.SENDTEXT:
                            if (sBody.Length > 0)
                            {
                                int nPos = -1;
                                if (p_nMode == 0)
                                {
                                    // Forward mode takes the first occurrence in the body and
                                    // backward mode the last. This uses string.IndexOf/LastIndexOf
                                    // with their culture-sensitive default comparison.
                                    nPos = sBody.IndexOf(sSearch);
                                }
                                else
                                {
                                    nPos = sBody.LastIndexOf(sSearch, sBody.Length - 1);
                                }
                                if (nPos >= 0)
                                {
                                    // Every row is deselected before m_nSelectStart is set. Then
                                    // selecting the matching row raises SelectedIndexChanged,
                                    // which shows that message and highlights the stored range.
                                    for (int i = 0; i < m_hMsgList.Items.Count; i++)
                                    {
                                        m_hMsgList.Items[i].Selected = false;
                                    }

                                    m_nSelectStart = nPos;
                                    m_nSelectLength = sSearch.Length;
                                    m_hMsgList.Items[nCurrent].Selected = true;
                                    m_hMsgList.EnsureVisible(nCurrent);
                                    return;
                                }
                            }
                            break;
                        case (int)GMessage.MessageID.SENDRICHTEXT:
                            {
                                // The RTF body is loaded into the hidden box, so the found
                                // position is an offset in its plain Text. The viewer's SelectText
                                // is later called with that same offset.
                                m_hRichTemp.Rtf = sBody;
                                int nPos = -1;
                                if (m_hRichTemp.Text.Length > 0)
                                {
                                    if (p_nMode == 0)
                                    {
                                        nPos = m_hRichTemp.Find(sSearch);
                                    }
                                    else
                                    {
                                        nPos = m_hRichTemp.Find(sSearch, RichTextBoxFinds.Reverse);
                                    }
                                    if (nPos >= 0)
                                    {

                                        for (int i = 0; i < m_hMsgList.Items.Count; i++)
                                        {
                                            m_hMsgList.Items[i].Selected = false;
                                        }

                                        m_nSelectStart = nPos;
                                        m_nSelectLength = sSearch.Length;
                                        m_hMsgList.Items[nCurrent].Selected = true;
                                        m_hMsgList.EnsureVisible(nCurrent);
                                        return;
                                    }
                                }
                            }
                            break;
                    }

                    if (p_nMode == 0)
                    {
                        nCurrent = nCurrent + 1;
                        if (nCurrent >= m_hArrayListedIndex.Length)
                        {
                            nCurrent = 0;
                        }
                    }
                    else
                    {
                        nCurrent = nCurrent - 1;
                        if (nCurrent == -1)
                        {
                            nCurrent = m_hArrayListedIndex.Length - 1;
                        }
                    }
                    // Coming back to the starting row ends a full lap with no match, and the user
                    // is told that nothing was found.
                    if (nCurrent == nStart)
                    {
                        MessageBox.Show("ヒットしませんです。", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        return;
                    }
                }
            }
            catch (Exception e)
            {
                // Any failure, including one from GetData or the RTF load, is only logged;
                // selection and the pending match are left as they were.
                GTrace.TraceError(0, "送受信ログリストの検索に失敗しました。{0}", e.Message);
            }
        }



        //============================================================================
        //! 
        //! KeyDownイベントの処理
        //! 
        //! @param  	e		イベント引数
        //! @return 	なし
        //============================================================================
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // KeyPreview is set on the form, so F3 reaches this handler even while a child control
            // has focus. Shift+F3 searches backward.
            if (e.KeyCode == Keys.F3)
            {
                if (e.Shift)
                {
                    Search(1);
                }
                else
                {
                    Search(0);
                }
            }
            base.OnKeyDown(e);
        }



        //============================================================================
        //! 
        //! InitializeComponent
        //! 
        //! @param  なし
        //! @return なし
        //============================================================================
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("受信");
            System.Windows.Forms.TreeNode treeNode2 = new System.Windows.Forms.TreeNode("送信");
            System.Windows.Forms.TreeNode treeNode3 = new System.Windows.Forms.TreeNode("送受信ログ", new System.Windows.Forms.TreeNode[] {
            treeNode1,
            treeNode2});
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GMsgViewer));
            this.m_hSplitTree = new System.Windows.Forms.SplitContainer();
            this.m_hMsgTree = new System.Windows.Forms.TreeView();
            this.m_hImgList = new System.Windows.Forms.ImageList(this.components);
            this.m_hSplitList = new System.Windows.Forms.SplitContainer();
            this.m_hMsgList = new System.Windows.Forms.ListView();
            this.m_hColumnDate = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_hColumnFrom = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_hColumnTo = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_hToolStripContainer = new System.Windows.Forms.ToolStripContainer();
            this.m_hToolStrip = new System.Windows.Forms.ToolStrip();
            this.m_hToolStripBtnRefresh = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_hToolStripSearch = new System.Windows.Forms.ToolStrip();
            this.m_hToolSearchStripLabel = new System.Windows.Forms.ToolStripLabel();
            this.m_hToolStripComboSearch = new System.Windows.Forms.ToolStripComboBox();
            this.m_hToolBtnSearchNext = new System.Windows.Forms.ToolStripButton();
            this.m_hToolStripBtnSearchPrev = new System.Windows.Forms.ToolStripButton();
            this.m_hColumnIP = ((System.Windows.Forms.ColumnHeader)(new System.Windows.Forms.ColumnHeader()));
            this.m_hSplitTree.Panel1.SuspendLayout();
            this.m_hSplitTree.Panel2.SuspendLayout();
            this.m_hSplitTree.SuspendLayout();
            this.m_hSplitList.Panel1.SuspendLayout();
            this.m_hSplitList.SuspendLayout();
            this.m_hToolStripContainer.ContentPanel.SuspendLayout();
            this.m_hToolStripContainer.TopToolStripPanel.SuspendLayout();
            this.m_hToolStripContainer.SuspendLayout();
            this.m_hToolStrip.SuspendLayout();
            this.m_hToolStripSearch.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_hSplitTree
            // 
            this.m_hSplitTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_hSplitTree.Location = new System.Drawing.Point(0, 0);
            this.m_hSplitTree.Name = "m_hSplitTree";
            // 
            // m_hSplitTree.Panel1
            // 
            this.m_hSplitTree.Panel1.Controls.Add(this.m_hMsgTree);
            // 
            // m_hSplitTree.Panel2
            // 
            this.m_hSplitTree.Panel2.Controls.Add(this.m_hSplitList);
            this.m_hSplitTree.Size = new System.Drawing.Size(632, 428);
            this.m_hSplitTree.SplitterDistance = 160;
            this.m_hSplitTree.TabIndex = 0;
            // 
            // m_hMsgTree
            // 
            this.m_hMsgTree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_hMsgTree.HideSelection = false;
            this.m_hMsgTree.ImageIndex = 0;
            this.m_hMsgTree.ImageList = this.m_hImgList;
            this.m_hMsgTree.Location = new System.Drawing.Point(0, 0);
            this.m_hMsgTree.Name = "m_hMsgTree";
            treeNode1.Name = "m_hNodeReceive";
            treeNode1.Text = "受信";
            treeNode2.Name = "m_hNodeSend";
            treeNode2.Text = "送信";
            treeNode3.Name = "m_hTreeNodeRoot";
            treeNode3.Text = "送受信ログ";
            this.m_hMsgTree.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode3});
            this.m_hMsgTree.SelectedImageIndex = 1;
            this.m_hMsgTree.Size = new System.Drawing.Size(160, 428);
            this.m_hMsgTree.TabIndex = 0;
            this.m_hMsgTree.DrawNode += new System.Windows.Forms.DrawTreeNodeEventHandler(this.OnTreeDrawNode);
            this.m_hMsgTree.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.OnTreeAfterSelect);
            // 
            // m_hImgList
            // 
            this.m_hImgList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("m_hImgList.ImageStream")));
            this.m_hImgList.TransparentColor = System.Drawing.Color.Red;
            this.m_hImgList.Images.SetKeyName(0, "folder.bmp");
            this.m_hImgList.Images.SetKeyName(1, "fopen.bmp");
            // 
            // m_hSplitList
            // 
            this.m_hSplitList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_hSplitList.Location = new System.Drawing.Point(0, 0);
            this.m_hSplitList.Name = "m_hSplitList";
            this.m_hSplitList.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // m_hSplitList.Panel1
            // 
            this.m_hSplitList.Panel1.Controls.Add(this.m_hMsgList);
            // 
            // m_hSplitList.Panel2
            // 
            this.m_hSplitList.Panel2.AutoScroll = true;
            this.m_hSplitList.Panel2.BackColor = System.Drawing.SystemColors.Control;
            this.m_hSplitList.Size = new System.Drawing.Size(468, 428);
            this.m_hSplitList.SplitterDistance = 132;
            this.m_hSplitList.TabIndex = 0;
            // 
            // m_hMsgList
            // 
            this.m_hMsgList.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.m_hColumnDate,
            this.m_hColumnFrom,
            this.m_hColumnTo,
            this.m_hColumnIP});
            this.m_hMsgList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_hMsgList.FullRowSelect = true;
            this.m_hMsgList.HideSelection = false;
            this.m_hMsgList.Location = new System.Drawing.Point(0, 0);
            this.m_hMsgList.Name = "m_hMsgList";
            this.m_hMsgList.Size = new System.Drawing.Size(468, 132);
            this.m_hMsgList.TabIndex = 0;
            this.m_hMsgList.UseCompatibleStateImageBehavior = false;
            this.m_hMsgList.View = System.Windows.Forms.View.Details;
            this.m_hMsgList.SelectedIndexChanged += new System.EventHandler(this.OnListSelectedIndexChanged);
            // 
            // m_hColumnDate
            // 
            this.m_hColumnDate.Text = "日付";
            this.m_hColumnDate.Width = 140;
            // 
            // m_hColumnFrom
            // 
            this.m_hColumnFrom.Text = "From";
            this.m_hColumnFrom.Width = 80;
            // 
            // m_hColumnTo
            // 
            this.m_hColumnTo.Text = "To";
            this.m_hColumnTo.Width = 120;
            // 
            // m_hToolStripContainer
            // 
            // 
            // m_hToolStripContainer.BottomToolStripPanel
            // 
            this.m_hToolStripContainer.BottomToolStripPanelVisible = false;
            // 
            // m_hToolStripContainer.ContentPanel
            // 
            this.m_hToolStripContainer.ContentPanel.Controls.Add(this.m_hSplitTree);
            this.m_hToolStripContainer.ContentPanel.Size = new System.Drawing.Size(632, 428);
            this.m_hToolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // m_hToolStripContainer.LeftToolStripPanel
            // 
            this.m_hToolStripContainer.LeftToolStripPanelVisible = false;
            this.m_hToolStripContainer.Location = new System.Drawing.Point(0, 0);
            this.m_hToolStripContainer.Name = "m_hToolStripContainer";
            // 
            // m_hToolStripContainer.RightToolStripPanel
            // 
            this.m_hToolStripContainer.RightToolStripPanelVisible = false;
            this.m_hToolStripContainer.Size = new System.Drawing.Size(632, 453);
            this.m_hToolStripContainer.TabIndex = 2;
            this.m_hToolStripContainer.Text = "toolStripContainer1";
            // 
            // m_hToolStripContainer.TopToolStripPanel
            // 
            this.m_hToolStripContainer.TopToolStripPanel.Controls.Add(this.m_hToolStrip);
            this.m_hToolStripContainer.TopToolStripPanel.Controls.Add(this.m_hToolStripSearch);
            // 
            // m_hToolStrip
            // 
            this.m_hToolStrip.Dock = System.Windows.Forms.DockStyle.None;
            this.m_hToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_hToolStripBtnRefresh,
            this.toolStripSeparator1});
            this.m_hToolStrip.Location = new System.Drawing.Point(3, 0);
            this.m_hToolStrip.Name = "m_hToolStrip";
            this.m_hToolStrip.Size = new System.Drawing.Size(39, 25);
            this.m_hToolStrip.TabIndex = 0;
            // 
            // m_hToolStripBtnRefresh
            // 
            this.m_hToolStripBtnRefresh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_hToolStripBtnRefresh.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripBtnRefresh.Image")));
            this.m_hToolStripBtnRefresh.ImageTransparentColor = System.Drawing.Color.Yellow;
            this.m_hToolStripBtnRefresh.Name = "m_hToolStripBtnRefresh";
            this.m_hToolStripBtnRefresh.Size = new System.Drawing.Size(23, 22);
            this.m_hToolStripBtnRefresh.Text = "更新";
            this.m_hToolStripBtnRefresh.Click += new System.EventHandler(this.OnToolRefreshClick);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // m_hToolStripSearch
            // 
            this.m_hToolStripSearch.Dock = System.Windows.Forms.DockStyle.None;
            this.m_hToolStripSearch.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_hToolSearchStripLabel,
            this.m_hToolStripComboSearch,
            this.m_hToolBtnSearchNext,
            this.m_hToolStripBtnSearchPrev});
            this.m_hToolStripSearch.Location = new System.Drawing.Point(42, 0);
            this.m_hToolStripSearch.Name = "m_hToolStripSearch";
            this.m_hToolStripSearch.Size = new System.Drawing.Size(237, 25);
            this.m_hToolStripSearch.TabIndex = 1;
            // 
            // m_hToolSearchStripLabel
            // 
            this.m_hToolSearchStripLabel.Name = "m_hToolSearchStripLabel";
            this.m_hToolSearchStripLabel.Size = new System.Drawing.Size(29, 22);
            this.m_hToolSearchStripLabel.Text = "検索";
            // 
            // m_hToolStripComboSearch
            // 
            this.m_hToolStripComboSearch.AutoCompleteMode = System.Windows.Forms.AutoCompleteMode.Suggest;
            this.m_hToolStripComboSearch.AutoCompleteSource = System.Windows.Forms.AutoCompleteSource.ListItems;
            this.m_hToolStripComboSearch.Name = "m_hToolStripComboSearch";
            this.m_hToolStripComboSearch.Size = new System.Drawing.Size(150, 25);
            this.m_hToolStripComboSearch.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnToolSearchKeyDown);
            // 
            // m_hToolBtnSearchNext
            // 
            this.m_hToolBtnSearchNext.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_hToolBtnSearchNext.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolBtnSearchNext.Image")));
            this.m_hToolBtnSearchNext.ImageTransparentColor = System.Drawing.Color.Red;
            this.m_hToolBtnSearchNext.Name = "m_hToolBtnSearchNext";
            this.m_hToolBtnSearchNext.Size = new System.Drawing.Size(23, 22);
            this.m_hToolBtnSearchNext.Text = "検索(次へ) F3";
            this.m_hToolBtnSearchNext.Click += new System.EventHandler(this.OnToolSearchNextClick);
            // 
            // m_hToolStripBtnSearchPrev
            // 
            this.m_hToolStripBtnSearchPrev.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_hToolStripBtnSearchPrev.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripBtnSearchPrev.Image")));
            this.m_hToolStripBtnSearchPrev.ImageTransparentColor = System.Drawing.Color.Red;
            this.m_hToolStripBtnSearchPrev.Name = "m_hToolStripBtnSearchPrev";
            this.m_hToolStripBtnSearchPrev.Size = new System.Drawing.Size(23, 22);
            this.m_hToolStripBtnSearchPrev.Text = "検索(前へ) Shift+F3";
            this.m_hToolStripBtnSearchPrev.Click += new System.EventHandler(this.OnToolSearchPrevClick);
            // 
            // m_hColumnIP
            // 
            this.m_hColumnIP.Text = "IP";
            this.m_hColumnIP.Width = 100;
            // 
            // GMsgViewer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(632, 453);
            this.Controls.Add(this.m_hToolStripContainer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GMsgViewer";
            this.KeyPreview = true;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "メッセージびゅーあー";
            this.m_hSplitTree.Panel1.ResumeLayout(false);
            this.m_hSplitTree.Panel2.ResumeLayout(false);
            this.m_hSplitTree.ResumeLayout(false);
            this.m_hSplitList.Panel1.ResumeLayout(false);
            this.m_hSplitList.ResumeLayout(false);
            this.m_hToolStripContainer.ContentPanel.ResumeLayout(false);
            this.m_hToolStripContainer.TopToolStripPanel.ResumeLayout(false);
            this.m_hToolStripContainer.TopToolStripPanel.PerformLayout();
            this.m_hToolStripContainer.ResumeLayout(false);
            this.m_hToolStripContainer.PerformLayout();
            this.m_hToolStrip.ResumeLayout(false);
            this.m_hToolStrip.PerformLayout();
            this.m_hToolStripSearch.ResumeLayout(false);
            this.m_hToolStripSearch.PerformLayout();
            this.ResumeLayout(false);

        }



        //===================================================================
        // ！ツリー描画イベントの処理メソッド
        //===================================================================
        private void OnTreeDrawNode(object sender, DrawTreeNodeEventArgs e)
        {
            // ノードが選択されている場合
            if ((e.State & TreeNodeStates.Selected) != 0)
            {
                // The selected node is filled in light blue 4 pixels wider than its bounds, then
                // its text is drawn in the tree's fore colour. Unselected nodes use default
                // drawing.
                Brush brush = new SolidBrush(Color.FromArgb(175, 196, 248));

                e.Graphics.FillRectangle(brush, e.Bounds.X, e.Bounds.Y, e.Bounds.Width + 4, e.Bounds.Height);
                brush.Dispose();

                RectangleF rect = e.Bounds;
                Color color = m_hMsgTree.ForeColor;
                using (Brush hTextBrush = new SolidBrush(color))
                {
                    e.Graphics.DrawString(e.Node.Text, m_hMsgTree.Font, hTextBrush, rect);
                }
            }
            else
            {
                // ノードが選択されていない場合
                e.DrawDefault = true;
            }
        }



        //===================================================================
        //! リスト選択変更イベントの処理メソッド
        //===================================================================
        private void OnListSelectedIndexChanged(object sender, EventArgs e)
        {
            // Deselecting rows also raises this event; with no selection the handler returns early
            // and does nothing.
            try
            {
                if (m_hArrayListedIndex == null)
                {
                    return;
                }

                ListView.SelectedIndexCollection hCollection = m_hMsgList.SelectedIndices;
                if (hCollection.Count < 1)
                {
                    return;
                }

                int nItemIndex = hCollection[0];
                // The row index can be used directly because m_hArrayListedIndex is row-aligned
                // with the list.
                GSendRecvIndex hIndex = m_hArrayListedIndex[nItemIndex];
                GMsgEditHome hEdit;
                string sHeader = null, sBody = null;
                GSendRecvManager.GetData(ref sHeader, ref sBody, hIndex);
                int nBodyType = hIndex.m_nBodyType;

                // The viewer is swapped only when the body type changes. The first selection
                // always swaps, because m_nPrevBodyType starts at -1, and that removes the text
                // viewer placed by the constructor. This also means m_hPrevEdit is set before the
                // else branch ever reads it.
                if (nBodyType != m_nPrevBodyType)
                {
                    //以前のデータを全て破棄
                    if (m_hSplitList.Panel2.Controls.Count > 0)
                    {
                        m_hSplitList.Panel2.Controls.RemoveAt(0);
                    }

                    switch (hIndex.m_nBodyType)
                    {
                        default:
                            // An unknown body type returns after the old viewer has been removed,
                            // leaving the panel empty. m_nPrevBodyType is cleared, so the next
                            // selection of any known type adds its viewer again.
                            m_nPrevBodyType = -1;
                            return;
                        case (int)GMessage.MessageID.SENDHTML:
                            hEdit = m_hMsgEditHtml;
                            break;
                        case (int)GMessage.MessageID.SENDTEXT:
                            hEdit = m_hMsgEditText;
                            break;
                        case (int)GMessage.MessageID.SENDRICHTEXT:
                            hEdit = m_hMsgEditRich;
                            break;
                    }
                    m_hSplitList.Panel2.Controls.Add(hEdit);
                    m_hPrevEdit = hEdit;
                    m_nPrevBodyType = nBodyType;
                }
                else
                {
                    hEdit = m_hPrevEdit;
                }

                // The viewer takes the entry's stored balloon size rather than the panel size; the
                // panel's AutoScroll lets a larger viewer be scrolled.
                hEdit.Left = 0;
                hEdit.Top = 0;
                hEdit.Width = hIndex.m_nBalloonWidth;
                hEdit.Height = hIndex.m_nBalloonHeight;


                m_sHeader = sHeader;

                // The displayed header is built from the index's From and To fields, not from the
                // loaded header text.
                hEdit.SetHeader("From: " + hIndex.m_sFrom + "\r\nTo: " + hIndex.m_sTo);

                hEdit.SetBody(sBody);

                hEdit.SetAttach(hIndex.m_sAttachDir, hIndex.m_nSendRecv);

                // A match left by Search is highlighted once. Resetting it to -1 keeps later plain
                // selections from reusing the old range.
                int nSelectStart = m_nSelectStart;
                if (nSelectStart >= 0)
                {
                    hEdit.SelectText(nSelectStart, m_nSelectLength);
                    m_nSelectStart = -1;
                    m_nSelectLength = -1;
                }
            }
            catch (Exception ex)
            {
                GTrace.TraceError(0, "送受信ログリストの選択変更イベントの処理に失敗しました。{0}", ex.Message);
            }
        }



        //===================================================================
        //! ツリー選択変更イベントの処理メソッド
        //===================================================================
        private void OnTreeAfterSelect(object sender, TreeViewEventArgs e)
        {
            // For folder nodes, Name is the full directory path that ReloadList passes to
            // LoadIndex.
            ReloadList(e.Node.Name);
        }



        //===================================================================
        //! リフレッシュボタン下時の処理メソッド
        //===================================================================
        private void OnToolRefreshClick(object sender, EventArgs e)
        {
            // Refresh does nothing when no node is selected. Otherwise ReloadTree rebuilds the
            // tree and reselects the node with the same path, which reloads its list.
            if (m_hMsgTree.SelectedNode == null)
            {
                return;
            }
            ReloadTree();
        }



        //===================================================================
        //! 検索ボタン下時の処理メソッド
        //===================================================================
        private void OnToolSearchNextClick(object sender, EventArgs e)
        {
            Search(0);
        }
        private void OnToolSearchPrevClick(object sender, EventArgs e)
        {
            Search(1);
        }
        private void OnToolSearchKeyDown(object sender, KeyEventArgs e)
        {
            // Enter in the search box searches forward and Shift+Enter searches backward, the same
            // as F3 and Shift+F3.
            if (e.KeyCode == Keys.Return)
            {
                if (e.Shift)
                {
                    Search(1);
                }
                else
                {
                    Search(0);
                }
            }
        }
    }
}
