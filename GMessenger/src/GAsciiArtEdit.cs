/*
 * Edits one named ascii-art entry and saves it as a file under the executable's folder. Type 1
 * shows a rich text box loaded as RTF, and any other type shows a plain multiline text box. A null
 * name puts the dialog in new-entry mode with an editable name box. OK checks the name, picks a
 * Rich, Html or Text subfolder from the type, writes the visible box as UTF-16 and sets
 * DialogResult to OK. Cancel compares the content with the source given at construction and can
 * save through the OK path before closing.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using GMessenger;

namespace GMessenger
{
	/// <summary>
    /// アスキーアート編集
	/// </summary>
	public class GAsciiArtEdit : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Button m_hBtnOK;
        private TextBox m_hAAText;
        private RichTextBox m_hAARich;
        private TextBox m_hTextName;
        private Label m_hLabelName;
        private Button m_hBtnCancel;

		// Required designer variable.
		private System.ComponentModel.Container components = null;
		/// <summary>
		/// True only when no name was passed, so the name can be edited and an existing file of the
		/// same name leads to an overwrite question.
		/// </summary>
		private bool m_bIsNew;
		
		private int m_nType;
		/// <summary>
		/// Source given at construction, or null; the cancel handler compares the current content
		/// against it to detect edits.
		/// </summary>
		private string m_sDefaultText;
		
        public GAsciiArtEdit(int p_nType, string p_sName, string p_sSrc)
        {
            bool bInitialized = false;
            try
            {
                InitializeComponent();

                m_sDefaultText = null;
                if (p_sSrc != null)
                {
                    m_sDefaultText = p_sSrc;
                }

                if (p_sName != null)
                {
                    m_hTextName.Text = p_sName;
                    m_bIsNew = false;
                    m_hTextName.Enabled = false;
                }
                else
                {
                    m_bIsNew = true;
                    m_hTextName.Enabled = true;
                }

                // Both boxes sit at the same position and only one is visible; for type 1 the
                // source is parsed as RTF.
                if (p_nType == 1)
                {
                    m_hAARich.Visible = true;
                    m_hAAText.Visible = false;
                    if (p_sSrc != null)
                    {
                        m_hAARich.Rtf = p_sSrc;
                    }
                }
                else
                {
                    m_hAARich.Visible = false;
                    m_hAAText.Visible = true;
                    if (p_sSrc != null)
                    {
                        m_hAAText.Text = p_sSrc;
                    }
                }
                m_nType = p_nType;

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
        /// 名前を取得する。
        /// </summary>
        public string Name
        {
            // Returns the name box text as typed, without the trimming the OK handler applies;
            // because this read-only property hides the form's Name, InitializeComponent assigns
            // base.Name.
            get
            {
                return m_hTextName.Text;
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GAsciiArtEdit));
            this.m_hBtnOK = new System.Windows.Forms.Button();
            this.m_hAAText = new System.Windows.Forms.TextBox();
            this.m_hAARich = new System.Windows.Forms.RichTextBox();
            this.m_hTextName = new System.Windows.Forms.TextBox();
            this.m_hLabelName = new System.Windows.Forms.Label();
            this.m_hBtnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // m_hBtnOK
            // 
            this.m_hBtnOK.Location = new System.Drawing.Point(210, 232);
            this.m_hBtnOK.Name = "m_hBtnOK";
            this.m_hBtnOK.Size = new System.Drawing.Size(75, 23);
            this.m_hBtnOK.TabIndex = 4;
            this.m_hBtnOK.Text = "OK";
            this.m_hBtnOK.UseVisualStyleBackColor = true;
            this.m_hBtnOK.Click += new System.EventHandler(this.OnOkClick);
            // 
            // m_hAAText
            // 
            this.m_hAAText.BackColor = System.Drawing.SystemColors.Window;
            this.m_hAAText.Location = new System.Drawing.Point(0, 32);
            this.m_hAAText.Multiline = true;
            this.m_hAAText.Name = "m_hAAText";
            this.m_hAAText.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.m_hAAText.Size = new System.Drawing.Size(288, 195);
            this.m_hAAText.TabIndex = 2;
            this.m_hAAText.WordWrap = false;
            // 
            // m_hAARich
            // 
            this.m_hAARich.BackColor = System.Drawing.SystemColors.Window;
            this.m_hAARich.Location = new System.Drawing.Point(0, 32);
            this.m_hAARich.Name = "m_hAARich";
            this.m_hAARich.Size = new System.Drawing.Size(288, 195);
            this.m_hAARich.TabIndex = 2;
            this.m_hAARich.Text = "";
            this.m_hAARich.Visible = false;
            this.m_hAARich.WordWrap = false;
            // 
            // m_hTextName
            // 
            this.m_hTextName.Location = new System.Drawing.Point(39, 6);
            this.m_hTextName.MaxLength = 16;
            this.m_hTextName.Name = "m_hTextName";
            this.m_hTextName.Size = new System.Drawing.Size(115, 19);
            this.m_hTextName.TabIndex = 1;
            // 
            // m_hLabelName
            // 
            this.m_hLabelName.AutoSize = true;
            this.m_hLabelName.Location = new System.Drawing.Point(4, 9);
            this.m_hLabelName.Name = "m_hLabelName";
            this.m_hLabelName.Size = new System.Drawing.Size(29, 12);
            this.m_hLabelName.TabIndex = 0;
            this.m_hLabelName.Text = "名前";
            // 
            // m_hBtnCancel
            // 
            this.m_hBtnCancel.Location = new System.Drawing.Point(129, 232);
            this.m_hBtnCancel.Name = "m_hBtnCancel";
            this.m_hBtnCancel.Size = new System.Drawing.Size(75, 23);
            this.m_hBtnCancel.TabIndex = 5;
            this.m_hBtnCancel.Text = "キャンセル";
            this.m_hBtnCancel.UseVisualStyleBackColor = true;
            this.m_hBtnCancel.Click += new System.EventHandler(this.OnBtnCancelClick);
            // 
            // GAsciiArtEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(288, 259);
            this.Controls.Add(this.m_hBtnCancel);
            this.Controls.Add(this.m_hTextName);
            this.Controls.Add(this.m_hLabelName);
            this.Controls.Add(this.m_hAARich);
            this.Controls.Add(this.m_hAAText);
            this.Controls.Add(this.m_hBtnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            base.Name = "GAsciiArtEdit";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "AA設定";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

		#endregion

        /// <summary>
        /// OKボタンが押された。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnOkClick(object sender, System.EventArgs e)
        {
            string sFileName = m_hTextName.Text.Trim();
            if (sFileName == "")
            {
                MessageBox.Show("名前を入力してください。", "GeniusMessenger");
                return;
            }

            // The name is appended to the save path directly; a name such as "a/b" returns here
            // with DialogResult unchanged, which the cancel handler relies on.
            char[] cInvalidPathChars = { '\\', ':', '/', '*', '?', '\"', '<', '>', '|' };
            if (sFileName.IndexOfAny(cInvalidPathChars) >= 0)
            {
                MessageBox.Show("一身上の都合により、名前に　\\:/*?\"<>|　は使わないでいただけますでしょうか。 ", "Genius Messenger", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            string sDir;
            // Type 1 maps to Rich and 2 to Html; any other value, such as 0, falls to Text, the
            // same mapping the list form uses.
            switch (m_nType)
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

            // For type 2 and name cat the target is <executable folder>\Data\<Windows user
            // name>\AA\Html\cat, with no extension added.
            string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Data\\" + Environment.UserName + "\\AA\\" + sDir + "\\" + sFileName;

            FileStream fStream = null;
            try
            {
                if (m_bIsNew)
                {
                    // 新規の場合既存のファイルがあったら上書きするかどうか聞く
                    try
                    {
                        // CreateNew throws an IOException when the file already exists, and that
                        // exception leads to the overwrite question below.
                        fStream = new FileStream(sPath, FileMode.CreateNew, FileAccess.Write, FileShare.Read);
                    }
                    catch (IOException)
                    {
                        if (MessageBox.Show("そのファイルはすでに存在します。\r\n上書きしますか？", "GeniusMessenger", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button1) == DialogResult.No)
                        {
                            // Declining leaves DialogResult unchanged, so the dialog stays open
                            // for another name.
                            return;
                        }
                        
                        fStream = new FileStream(sPath, FileMode.Create, FileAccess.Write, FileShare.Read);
                    }
                }
                else
                {
                    fStream = new FileStream(sPath, FileMode.Create, FileAccess.Write, FileShare.Read);
                }
                Encoding encoding = Encoding.Unicode;
                byte[] encBy;
                if (m_nType == 1)
                {
                    // Only the visible box is saved, so Html entries are stored from the plain
                    // text box just like Text ones.
                    encBy = encoding.GetBytes(m_hAARich.Rtf);
                }
                else
                {
                    encBy = encoding.GetBytes(m_hAAText.Text);
                }
                // Encoding.GetBytes emits no preamble, so the little-endian UTF-16 byte-order mark
                // is written by hand first.
                byte[] addEncBy = { 0xFF, 0xFE };
                fStream.Write(addEncBy, 0, 2);
                fStream.Write(encBy, 0, encBy.Length);
                // The file is closed before DialogResult is set, because setting it closes the
                // modal dialog and reports OK to the caller.
                fStream.Close();
                DialogResult = DialogResult.OK;

            }
            finally
            {
                if (fStream != null)
                {
                    fStream.Dispose();
                }
            }
        }

        /// <summary>
        /// キャンセルボタンが押された。
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnBtnCancelClick(object sender, System.EventArgs e)
        {
            string sTmp;

            bool bChanged = false;

            if (m_nType == 1)
            {
                sTmp = m_hAARich.Rtf;
            }
            else
            {
                sTmp = m_hAAText.Text;
            }

            // With a source, any difference counts as a change; without one, any non-empty content
            // does.
            if (m_sDefaultText != null)
            {
                if (m_sDefaultText != sTmp)
                {
                    bChanged = true;
                }
            }
            else
            {
                if (sTmp != null && sTmp != "")
                {
                    bChanged = true;
                }
            }

            if (bChanged == true)
            {
                // Yes saves through the OK handler, No falls through to close, and Cancel keeps
                // the dialog open.
                DialogResult dResult = MessageBox.Show("変更されていますが保存しますか？", "GeniusMessenger", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                if (dResult == DialogResult.Cancel)
                {
                    // キャンセル
                    return;
                }
                else if (dResult == DialogResult.Yes)
                {
                    // はい = OK
                    OnOkClick(sender, e);
                    // The OK handler sets OK only after a successful write, so a refused name or a
                    // declined overwrite keeps the dialog open.
                    if (DialogResult != DialogResult.OK)
                    {
                        // 何か失敗した
                        return;
                    }
                }
            }
            // いいえ = 保存せず
            Close();
        }

        /// <summary>
        /// メモリの解放
        /// </summary>
        /// <param name="b"></param>
        protected override void Dispose([MarshalAs(UnmanagedType.U1)] bool b)
        {
            // The container is freed first, and the finally disposes the base form even if that
            // throws.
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
