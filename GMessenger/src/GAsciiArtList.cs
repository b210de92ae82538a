/*
 * Browses and manages saved ascii-art files, one type at a time. A toolbar combo picks Text, Rich
 * or Html by index 0, 1 or 2. Changing it reloads the left list through GAsciiArtPanel.ReloadList
 * with that folder name. Selecting an entry shows its content, read through GAsciiArtPanel.GetAA,
 * in a read-only preview: a rich box for Rich and a text box otherwise. New and Edit open
 * GAsciiArtEdit modally with the combo index as its type. Delete removes the selected files from
 * the same per-user folder the edit dialog writes to. Any saved or deleted entry makes the form
 * report OK when it closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using GMessenger;

namespace GMessenger
{
	/// <summary>
    /// AA編集用リスト
	/// </summary>
	public class GAsciiArtList : Form
	{
        private ToolStrip m_hToolStrip;
        private ToolStripComboBox m_hToolStripCombo;

        private SplitContainer m_hSplitContainer;
        private ListBox m_hAAList;
        private RichTextBox m_hAARich;
        private TextBox m_hAAText;

		// Required designer variable.
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// Set once any entry is added, edited or deleted; the closing handler turns it into the
		/// form's DialogResult.
		/// </summary>
		private bool m_bModify;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton m_hToolStripBtnNew;
        private ToolStripButton m_hToolStripBtnEdit;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton m_hToolStripBtnDel;

        public GAsciiArtList(int nSelectedIndex)
        {
            bool bInitialized = false;
            try
            {
                InitializeComponent();
                // The combo starts unselected, so an index other than -1 raises the change
                // handler, which loads the list; an index above 2 throws, and the finally below
                // disposes the form.
                m_hToolStripCombo.SelectedIndex = nSelectedIndex;
                m_bModify = false;

                bInitialized = true;
            }
            finally
            {
                if (!bInitialized)
                {
                    //
                    // 初期化失敗でインスタンス完全に作成前だと、
                    // このオブジェクトを使った人は、呼び出しが出来ない
                    // そのためコンストラクタでのエラー時は、表示是非に関係なく
                    // メモリから削除したい。
                    // そのため下記文を追加。
                    //
                    base.Dispose(true);
                }
            }
        }

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
        private void MyFree()
		{
			if (components != null) 
			{
				components.Dispose();
			}
		}

        protected void ReloadList()
        {
            string sType;

            // Only index 1 uses the rich preview; Html, like Text, is previewed in the plain text
            // box.
            switch (m_hToolStripCombo.SelectedIndex)
            {
                case 1:
                    sType = "Rich";
                    m_hAARich.Visible = true;
                    m_hAAText.Visible = false;
                    break;
                case 2:
                    sType = "Html";
                    m_hAARich.Visible = false;
                    m_hAAText.Visible = true;
                    break;
                default:
                    sType = "Text";
                    m_hAARich.Visible = false;
                    m_hAAText.Visible = true;
                    break;
            }

            GAsciiArtPanel.ReloadList(m_hAAList, sType);
        }

        protected void ChangeAA()
        {
            string sAA;
            switch (m_hToolStripCombo.SelectedIndex)
            {
                case 1:
                    sAA = GAsciiArtPanel.GetAA(m_hAAList, "Rich");
                    // A null result leaves whatever the preview already held.
                    if (sAA != null)
                    {
                        m_hAARich.Rtf = sAA;
                    }
                    break;
                case 2:
                    sAA = GAsciiArtPanel.GetAA(m_hAAList, "Html");
                    if (sAA != null)
                    {
                        m_hAAText.Text = sAA;
                    }
                    break;
                default:
                    sAA = GAsciiArtPanel.GetAA(m_hAAList, "Text");
                    if (sAA != null)
                    {
                        m_hAAText.Text = sAA;
                    }
                    break;
            }
        }

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GAsciiArtList));
            this.m_hToolStrip = new System.Windows.Forms.ToolStrip();
            this.m_hToolStripCombo = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_hToolStripBtnNew = new System.Windows.Forms.ToolStripButton();
            this.m_hToolStripBtnEdit = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.m_hToolStripBtnDel = new System.Windows.Forms.ToolStripButton();
            this.m_hSplitContainer = new System.Windows.Forms.SplitContainer();
            this.m_hAAList = new System.Windows.Forms.ListBox();
            this.m_hAARich = new System.Windows.Forms.RichTextBox();
            this.m_hAAText = new System.Windows.Forms.TextBox();
            this.m_hToolStrip.SuspendLayout();
            this.m_hSplitContainer.Panel1.SuspendLayout();
            this.m_hSplitContainer.Panel2.SuspendLayout();
            this.m_hSplitContainer.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_hToolStrip
            // 
            this.m_hToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_hToolStripCombo,
            this.toolStripSeparator1,
            this.m_hToolStripBtnNew,
            this.m_hToolStripBtnEdit,
            this.toolStripSeparator2,
            this.m_hToolStripBtnDel});
            this.m_hToolStrip.Location = new System.Drawing.Point(0, 0);
            this.m_hToolStrip.Name = "m_hToolStrip";
            this.m_hToolStrip.Size = new System.Drawing.Size(392, 25);
            this.m_hToolStrip.Stretch = true;
            this.m_hToolStrip.TabIndex = 0;
            this.m_hToolStrip.Text = "toolStrip1";
            // 
            // m_hToolStripCombo
            // 
            this.m_hToolStripCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.m_hToolStripCombo.Items.AddRange(new object[] {
            "Text",
            "Rich",
            "Html"});
            this.m_hToolStripCombo.Name = "m_hToolStripCombo";
            this.m_hToolStripCombo.Size = new System.Drawing.Size(121, 25);
            this.m_hToolStripCombo.SelectedIndexChanged += new System.EventHandler(this.OnComboSelectedChanged);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // m_hToolStripBtnNew
            // 
            this.m_hToolStripBtnNew.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_hToolStripBtnNew.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripBtnNew.Image")));
            this.m_hToolStripBtnNew.ImageTransparentColor = System.Drawing.Color.Red;
            this.m_hToolStripBtnNew.Name = "m_hToolStripBtnNew";
            this.m_hToolStripBtnNew.Size = new System.Drawing.Size(23, 22);
            this.m_hToolStripBtnNew.Text = "新規追加";
            this.m_hToolStripBtnNew.Click += new System.EventHandler(this.OnToolStripBtnNewClick);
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
            this.m_hToolStripBtnEdit.Click += new System.EventHandler(this.OnToolStripBtnEditClick);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
            // 
            // m_hToolStripBtnDel
            // 
            this.m_hToolStripBtnDel.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.m_hToolStripBtnDel.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripBtnDel.Image")));
            this.m_hToolStripBtnDel.ImageTransparentColor = System.Drawing.Color.Red;
            this.m_hToolStripBtnDel.Name = "m_hToolStripBtnDel";
            this.m_hToolStripBtnDel.Size = new System.Drawing.Size(23, 22);
            this.m_hToolStripBtnDel.Text = "削除";
            this.m_hToolStripBtnDel.Click += new System.EventHandler(this.OnToolStripBtnDelClick);
            // 
            // m_hSplitContainer
            // 
            this.m_hSplitContainer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_hSplitContainer.Location = new System.Drawing.Point(0, 25);
            this.m_hSplitContainer.Name = "m_hSplitContainer";
            // 
            // m_hSplitContainer.Panel1
            // 
            this.m_hSplitContainer.Panel1.Controls.Add(this.m_hAAList);
            // 
            // m_hSplitContainer.Panel2
            // 
            this.m_hSplitContainer.Panel2.Controls.Add(this.m_hAARich);
            this.m_hSplitContainer.Panel2.Controls.Add(this.m_hAAText);
            this.m_hSplitContainer.Size = new System.Drawing.Size(392, 195);
            this.m_hSplitContainer.SplitterDistance = 100;
            this.m_hSplitContainer.TabIndex = 1;
            // 
            // m_hAAList
            // 
            this.m_hAAList.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_hAAList.FormattingEnabled = true;
            this.m_hAAList.IntegralHeight = false;
            this.m_hAAList.ItemHeight = 12;
            this.m_hAAList.Location = new System.Drawing.Point(0, 0);
            this.m_hAAList.Name = "m_hAAList";
            this.m_hAAList.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
            this.m_hAAList.Size = new System.Drawing.Size(100, 195);
            this.m_hAAList.TabIndex = 0;
            this.m_hAAList.SelectedIndexChanged += new System.EventHandler(this.OnAAListSelectedIndexChanged);
            // 
            // m_hAARich
            // 
            this.m_hAARich.BackColor = System.Drawing.SystemColors.Window;
            this.m_hAARich.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.m_hAARich.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_hAARich.Location = new System.Drawing.Point(0, 0);
            this.m_hAARich.Name = "m_hAARich";
            this.m_hAARich.ReadOnly = true;
            this.m_hAARich.Size = new System.Drawing.Size(288, 195);
            this.m_hAARich.TabIndex = 1;
            this.m_hAARich.Text = "";
            this.m_hAARich.Visible = false;
            this.m_hAARich.WordWrap = false;
            // 
            // m_hAAText
            // 
            this.m_hAAText.BackColor = System.Drawing.SystemColors.Window;
            this.m_hAAText.Dock = System.Windows.Forms.DockStyle.Fill;
            this.m_hAAText.Location = new System.Drawing.Point(0, 0);
            this.m_hAAText.Multiline = true;
            this.m_hAAText.Name = "m_hAAText";
            this.m_hAAText.ReadOnly = true;
            this.m_hAAText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.m_hAAText.Size = new System.Drawing.Size(288, 195);
            this.m_hAAText.TabIndex = 0;
            this.m_hAAText.WordWrap = false;
            // 
            // GAsciiArtList
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(392, 220);
            this.Controls.Add(this.m_hSplitContainer);
            this.Controls.Add(this.m_hToolStrip);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "GAsciiArtList";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "AA編集";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
            this.m_hToolStrip.ResumeLayout(false);
            this.m_hToolStrip.PerformLayout();
            this.m_hSplitContainer.Panel1.ResumeLayout(false);
            this.m_hSplitContainer.Panel2.ResumeLayout(false);
            this.m_hSplitContainer.Panel2.PerformLayout();
            this.m_hSplitContainer.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion

        /// <summary>
        /// タイプが変更される動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnComboSelectedChanged(object sender, System.EventArgs e)
        {
            // Both previews are cleared so content of the previous type does not linger when the
            // new list is empty.
            m_hAARich.Text = "";
            m_hAAText.Text = "";
            ReloadList();
            if (m_hAAList.Items.Count > 0)
            {
                // Selecting the first item raises the list's change handler, which fills the
                // preview.
                m_hAAList.SelectedIndex = 0;
            }
        }

        /// <summary>
        /// リストが選択される動作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnAAListSelectedIndexChanged(object sender, System.EventArgs e)
        {
            // Edit is enabled only for exactly one selected item, matching the single-selection
            // check in the edit handler.
            ChangeAA();

            if (m_hAAList.SelectedIndices.Count == 0)
            {
                // 何も選択されていない。
                m_hToolStripBtnEdit.Enabled = false;
            }
            else if (m_hAAList.SelectedIndices.Count == 1)
            {
                // 1のみ選択されている。
                m_hToolStripBtnEdit.Enabled = true;
            }
            else
            {
                // それ以上の場合
                m_hToolStripBtnEdit.Enabled = false;
            }
        }

        /// <summary>
        /// 新規追加ボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnToolStripBtnNewClick(object sender, System.EventArgs e)
        {
            GAsciiArtEdit GAAEdit = null;
            string sDefName;
            // The combo index is passed as the dialog's type, so 0, 1 and 2 map to the same Text,
            // Rich and Html folders there.
            int nSelectIndex = m_hToolStripCombo.SelectedIndex;
            // 名前、AAソースは空で受け渡す
            GAAEdit = new GAsciiArtEdit(nSelectIndex, null, null);
            try
            {
                if (GAAEdit.ShowDialog() == DialogResult.OK)
                {
                    // Dialogが開かれてOKが押された。

                    sDefName = GAAEdit.Name;
                    // The dialog has already written the file on OK, so the list is reloaded
                    // before the new name is looked up.
                    ReloadList();
                    
                    // リストボックスに何か項目が入っていた時
                    if (m_hAAList.Items.Count > 0)
                    {
                        // 表示してあるリストでヒットしたものを選択する。
                        int nIndex = m_hAAList.FindString(sDefName);
                        // FindString takes the first item that begins with the text, ignoring
                        // case, so a new entry ab could select another entry starting with ab; no
                        // match leaves the selection as the reload left it.
                        if (nIndex >= 0)
                        {
                            m_hAAList.SelectedIndex = nIndex;
                        }
                    }

                    m_bModify = true;
                }
            }
            finally
            {
                // Disposed whether the dialog was confirmed, cancelled or threw.
                GAAEdit.Dispose();
            }
        }

        /// <summary>
        /// 編集ボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnToolStripBtnEditClick(object sender, System.EventArgs e)
        {
            GAsciiArtEdit GAAEdit = null;
            // リストボックスで選択中のAAを選択
            if (m_hAAList.SelectedItems.Count == 1)
            {
                string sDefArt;
                int nSelectIndex = m_hToolStripCombo.SelectedIndex;
                // With exactly one item selected, SelectedIndex is that item even in multi-select
                // mode.
                string sDefName = m_hAAList.Items[m_hAAList.SelectedIndex].ToString();
                // AA編集で名前、タイプ、AAソースを受け取る。
                if (nSelectIndex == 1)
                {
                    // The source comes from the preview on display, and it becomes the edit
                    // dialog's baseline for detecting unsaved changes.
                    sDefArt = m_hAARich.Rtf;
                }
                else
                {
                    sDefArt = m_hAAText.Text;
                }
                GAAEdit = new GAsciiArtEdit(nSelectIndex ,sDefName, sDefArt);
                try
                {
                    // The name cannot change in edit mode, so no reload is needed; the preview is
                    // re-read from the rewritten file.
                    if (GAAEdit.ShowDialog() == DialogResult.OK)
                    {
                        // Dialogが開かれてOKが押された。
                        // 変更されたか、新規登録されたら、変更後のAAを表示
                        ChangeAA();
                        m_bModify = true;
                    }
                }
                finally
                {
                    GAAEdit.Dispose();
                }
            }

        }

        /// <summary>
        /// リストを閉じる時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            // Setting DialogResult while closing makes ShowDialog return OK to the opener after
            // any add, edit or delete, and Cancel otherwise.
            if (m_bModify == true)
            {
                // OK
                DialogResult = DialogResult.OK;
            }
            else
            {
                // キャンセル
                DialogResult = DialogResult.Cancel;
            }            
        }

        /// <summary>
        /// 削除ボタンが押された時の処理
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnToolStripBtnDelClick(object sender, System.EventArgs e)
        {
            // リストボックスで選択中のAAを選択
            if (m_hAAList.SelectedIndices.Count >= 1)
            {
                // メッセージボックス出して確認
                if (MessageBox.Show("削除します。よろしいですか？", "GeniusMessenger", MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                {
                    // リストボックスから選択されているアスキーアートリストの項目を1つづつ読み出す。
                    foreach (int nSelectIndex in m_hAAList.SelectedIndices)
                    {
                        // The list is reloaded only after the loop, so each selected index still
                        // points at the item it came from.
                        string sDef = m_hAAList.Items[nSelectIndex].ToString();
                        string sDir;
                        // Same index-to-folder mapping as ReloadList and the edit dialog, so the
                        // file removed is the one the list showed.
                        switch (m_hToolStripCombo.SelectedIndex)
                        {
                            case 1:
                                sDir = "Rich";
                                break;
                            case 2:
                                sDir = "Html";
                                break;
                            default:
                                sDir = "Text";
                                break;
                        }

                        // 見つかったアスキーアートファイルを消す。
                        File.Delete(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Data\\" + Environment.UserName + "\\AA\\" + sDir + "\\" + sDef);
                    }

                    // The deleted entries may be the ones on display, so both previews are cleared
                    // before reloading.
                    m_hAARich.Text = "";
                    m_hAAText.Text = "";
                    // リストを再読み込み
                    ReloadList();
                    m_bModify = true;
               }
            }
        }

        /// <summary>
        /// メモリの解放
        /// </summary>
        /// <param name="b"></param>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
        {
            // Same order as the edit dialog: the container is freed first, and the base form is
            // always disposed in the finally.
            if(b)
            {
                try
                {
                    MyFree();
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
