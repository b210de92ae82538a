/*
 * A WinForms user control that shows one message: a read-only header box at the top, a body whose
 * controls depend on the body type given to the constructor, an attachment list along the bottom
 * and, for editable rich text, a formatting bar below it. The constructor builds only the body
 * controls that type needs and leaves the others null, so most methods branch on m_nBodyType or on
 * which body field is non-null. Recalc lays everything out from the client size and the header
 * font, and stores the header rectangle that OnPaint and OnPaintBackground read; it runs on resize
 * and after every change to the attachment list. Each attachment item keeps the file's full path
 * in its second subitem, which the copy, save, open, duplicate and size checks all read. A
 * password mode swaps the header text for an input box and reports the entered text through the
 * hPassTextEnter delegate.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Windows.Forms;

namespace GMessageLib
{
	/// <summary>
	/// メッセージを表示するUserControlクラス
	/// </summary>
	public partial class GMsgEditHome : System.Windows.Forms.UserControl
	{
		//パスワード入力時に使用するデリゲート
		public delegate void PassTextEnterHandler(string p_sPassText);
		/// <summary>
		/// Called by OnPassKeyUp with the text of the password box when Enter is released in it.
		/// </summary>
		public PassTextEnterHandler hPassTextEnter;

		//外部から参照可能な定数定義
		public enum GMsgEditBodyType
		{
			/// <summary>
			/// Values by type: Html 0, Text 1, HtmlNoEdit 2, TextNoEdit 3, Rich 4, RichNoEdit 5;
			/// the three NoEdit types clear m_bEdit in the constructor.
			/// </summary>
			Text		= 1,	//テキストエディタ
			RichNoEdit	= 5,	//リッチテキストエディタ(編集不可)
			Rich		= 4,	//リッチテキストエディタ
			TextNoEdit	= 3,	//テキストエディタ(編集不可)
			HtmlNoEdit	= 2,	//ウェブブラウザ(編集不可)
			Html		= 0,	//ウェブブラウザ&テキストエディタ

			/// <summary>
			/// Aliases that share the values above, so code using either set of names selects the
			/// same branches in every switch.
			/// </summary>
			EBT_TEXT				= Text,
			EBT_TEXT_NOIMG			= TextNoEdit,
			EBT_SIMPLE_HTML			= Html,
			EBT_SIMPLE_HTML_NOIMG	= HtmlNoEdit,
			EBT_RICHTEXT			= Rich,
			EBT_RICHTEXT_NOIMG		= RichNoEdit
		}


		//パーツの間隔サイズの定数
		private static int	m_nAttachListHeight	= 22;		//添付ファイルリストのサイズ
		private static int	m_nHeaderMargin		= 5;		//ヘッダのサイズ
		private static int	m_nMessageMargin	= 3;

		//コントロールを変数に保持
		ImageList		m_hAttachImage;		//添付ファイルのアイコンイメージ
		TextBox			m_hHeader;			//ヘッダ表示部
		/// <summary>
		/// Each item's text is the file name and SubItems[1] the full path; AddAttach, SetAttach,
		/// GetAttachFiles and the menu handlers all depend on that second subitem.
		/// </summary>
		ListView		m_hListAttach;		//添付ファイルのリストビュー
		/// <summary>
		/// Set by Recalc to the full client width and a height of nTabTop; OnPaint draws its bottom
		/// line and OnPaintBackground fills it with the base color.
		/// </summary>
		Rectangle		m_stRectHeader;		//ヘッダのサイズ


		//コンテキストメニューを変数に保持
		ContextMenuStrip	m_hContextMenuRich;		//リッチ版
		ContextMenuStrip	m_hContextMenuAttach;	//添付ファイル


		/// <summary>
		/// Which body fields are non-null depends on the type: Html has tab, text box and browser;
		/// Text and TextNoEdit only the text box; HtmlNoEdit only the browser; Rich the rich box
		/// and formatting bar; RichNoEdit only the rich box.
		/// </summary>
		WebBrowser			m_hBrowserBody;		//ブラウザ
		RichTextBox			m_hRichBody;		//リッチテキストボディコントロール
		TextBox				m_hTextBody;		//テキストボディコントロール
		GTabCtrl			m_hTabCtrl;			//タブコントロール
		GRichSetting		m_hRichSetting;		//リッチテキストの書式設定

		/// <summary>
		/// Exposed only through SelectedIndexArray; no method here reads it.
		/// </summary>
		ArrayList			m_hArraySelectedAddress;	//選択アドレス群(Index)

		GMsgEditBodyType	m_nBodyType;		//ボディタイプ
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox m_hPassText;
		/// <summary>
		/// True unless the body type is a NoEdit one; gates deleting and pasting attachments.
		/// </summary>
		private bool	m_bEdit;			//編集設定
		
		/// <summary>
		/// Holds the header text while password mode has cleared the header, and is written back
		/// when the mode is turned off.
		/// </summary>
		private string m_sPassBuff;			//パスワードのためのバッファ

		//コンテキストメニュー項目
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem2;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem3;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem4;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem5;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem6;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem7;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem8;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem9;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem10;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem11;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
		private System.Windows.Forms.ToolStripMenuItem toolStripMenuItem12;

		#region 主要関数
		/// <summary>
		/// 初期化関数
		/// </summary>
		public GMsgEditHome( GMsgEditBodyType ntype)
		{
			// Any exception during construction disposes the partly built control and rethrows, so
			// the caller never receives a half-initialised instance. The control's own KeyDown is
			// routed to the attachment list handler as well.
			try
			{
				GTrace.TraceDebug("GMsgEditHome::GMsgEditHome start");

				//
				//描画スタイル設定
				//
				SetStyle(ControlStyles.UserPaint |	ControlStyles.AllPaintingInWmPaint |
						ControlStyles.DoubleBuffer, true);

				//
				//コントロールの初期化
				//
				InitializeComponent();
				//
				//キー処理
				//
				KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnAttachListKeyDown);

				//
				//メンバ変数にボディタイプを記憶
				//
				m_nBodyType		= ntype;
				// Editable by default; only the NoEdit branches below clear it.
				m_bEdit			= true;

				//
				//コントロールの初期化
				//
				m_hRichSetting	= null;
				// All body fields start null so the null checks in later methods reveal which
				// controls this type built.
				m_hTabCtrl		= null;
				m_hTextBody		= null;
				m_hBrowserBody	= null;
				m_hRichBody		= null;

				//タイプに応じてコントロールを初期化(HTML)
				if (ntype == GMsgEditBodyType.Html)
				{
					// Html: tab 0 holds the editable source text box, tab 1 a browser preview that
					// OnTabChanged rebuilds from that text each time it is selected.
					m_hTabCtrl					= new GTabCtrl();

					GTabPage hTextTab			= new GTabPage("Html Code");
					GTabPage hBrowserTab		= new GTabPage("Preview");
					m_hBrowserBody				= new WebBrowser();
					m_hBrowserBody.ScriptErrorsSuppressed = false;

					m_hTextBody					= new TextBox();
					m_hTextBody.Multiline		= true;
					m_hTextBody.BorderStyle		= BorderStyle.None;
					m_hTextBody.ScrollBars		= System.Windows.Forms.ScrollBars.Vertical;
					m_hTextBody.HideSelection	= false;
					// Ctrl+V in the source box also pastes clipboard files as attachments through
					// OnTextKeyDown.
					m_hTextBody.KeyDown			+= new KeyEventHandler(this.OnTextKeyDown);

					hTextTab.Ctrl					= m_hTextBody;
					hBrowserTab.Ctrl				= m_hBrowserBody;

					//タブコントロールにタブページを追加
					m_hTabCtrl.TabPages.Insert(0, hTextTab);
					m_hTabCtrl.TabPages.Insert(1, hBrowserTab);

					//タブコントロールにイベント追加
					m_hTabCtrl.TabPageChange		+= new GTabCtrl.CtrlPageHandler(this.OnTabChanged);

					//設定
					m_hTabCtrl.SelectedIndex		= 0;
					m_hTabCtrl.TabTop				= false;

					this.Controls.Add(m_hTabCtrl);
				}
				else if (ntype == GMsgEditBodyType.Text)
				{
					m_hTextBody					= new TextBox();
					m_hTextBody.Multiline		= true;
					m_hTextBody.BorderStyle		= BorderStyle.None;
					m_hTextBody.ScrollBars		= System.Windows.Forms.ScrollBars.Vertical;
					m_hTextBody.HideSelection	= false;
					m_hTextBody.KeyDown			+= new KeyEventHandler(this.OnTextKeyDown);

					this.Controls.Add(m_hTextBody);
				}
				else if (ntype == GMsgEditBodyType.HtmlNoEdit)
				{
					// The browser is created but not added to Controls; AddRichBody adds it and
					// RemoveRichBody takes it out.
					m_bEdit						= false;

					m_hBrowserBody				= new WebBrowser();
					m_hBrowserBody.ScriptErrorsSuppressed = false;
				}
				else if (ntype == GMsgEditBodyType.TextNoEdit)
				{
					m_bEdit						= false;

					m_hTextBody					= new TextBox();
					m_hTextBody.Multiline		= true;
					m_hTextBody.BorderStyle		= BorderStyle.None;
					m_hTextBody.ScrollBars		= System.Windows.Forms.ScrollBars.Vertical;
					// Read-only, with a white background so it keeps the look of the editable
					// body.
					m_hTextBody.ReadOnly		= true;
					m_hTextBody.BackColor		= Color.White;
					m_hTextBody.HideSelection	= false;
					
					this.Controls.Add(m_hTextBody);
				}
				else if (ntype == GMsgEditBodyType.Rich)
				{
					m_hRichBody					= new RichTextBox();
					m_hRichBody.BorderStyle		= System.Windows.Forms.BorderStyle.None;
					m_hRichBody.Name			= "m_hRichBody";
					m_hRichBody.TabIndex		= 0;
					m_hRichBody.Text			= "";
					m_hRichBody.ScrollBars		= System.Windows.Forms.RichTextBoxScrollBars.Vertical;
					m_hRichBody.Font			= new System.Drawing.Font("MS UI Gothic", 9F, FontStyle.Regular, GraphicsUnit.Point , ((System.Byte)(128)));
					m_hRichBody.HideSelection	= false;

					// The formatting bar is given the rich box it works on; Recalc places it in a
					// 25-pixel strip at the bottom and shrinks the rich body by the same amount.
					m_hRichSetting				= new GRichSetting(m_hRichBody);

					this.Controls.Add(m_hRichBody);
					this.Controls.Add(m_hRichSetting);
				}
				else if (ntype == GMsgEditBodyType.RichNoEdit)
				{
					m_bEdit						= false;

					// As with HtmlNoEdit, this rich box is not added to Controls here; AddRichBody
					// does that.
					m_hRichBody					= new RichTextBox();
					m_hRichBody.BorderStyle		= System.Windows.Forms.BorderStyle.None;
					m_hRichBody.Name			= "m_hRichBody";
					m_hRichBody.TabIndex		= 0;
					m_hRichBody.Text			= "";
					m_hRichBody.ScrollBars		= System.Windows.Forms.RichTextBoxScrollBars.Vertical;
					m_hRichBody.Font			= new System.Drawing.Font("MS UI Gothic", 9F, FontStyle.Regular, GraphicsUnit.Point , ((System.Byte)(128)));
					m_hRichBody.BackColor		= System.Drawing.Color.White;
					m_hRichBody.HideSelection	= false;
				}

				//RTB用コンテキストメニューを登録
				if (m_hRichBody != null)
				{
					// Both rich types share the Undo, Cut, Copy, Paste, Delete and Select All
					// menu; OnRichContextOpening disables the editing items when the box is
					// read-only.
					m_hRichBody.ContextMenuStrip	= m_hContextMenuRich;
				}

				//コントロールの色を変更
				m_hHeader.BackColor			= GColorMan.BaseColor;
				m_hListAttach.BackColor		= GColorMan.BaseColor;

				// Starts empty; the SelectedIndexArray setter can replace it with any list,
				// including null.
				m_hArraySelectedAddress		= new ArrayList();

				GTrace.TraceDebug("GMsgEditHome::GMsgEditHome end");
			}
			catch
			{
				//インスタンス作成途中の例外に対する措置
				base.Dispose(true);
				throw;
			}
		}

		/// <summary>
		/// ヘッダ部を設定
		/// </summary>
		/// <param name="sAddress"></param>
		public void SetHeader(string sAddress)
		{
			// Replaces the whole header; while password mode is on, turning it off overwrites this
			// with the saved buffer.
			m_hHeader.Text = sAddress;
		}

		/// <summary>
		/// 選択インデックスを取得・設定する。
		/// </summary>
		public ArrayList SelectedIndexArray
		{
			get{ return m_hArraySelectedAddress;}
			set{ m_hArraySelectedAddress = value;}
		}






		/// <summary>
		/// ヘッダ部の文字列を返す
		/// </summary>
		public string HeaderText
		{
			// Reads the box directly, so it returns an empty string while password mode has
			// cleared the header.
			get{return m_hHeader.Text;}
		}

		/// <summary>
		/// ボディタイプを返す
		/// </summary>
		public GMsgEditBodyType BodyType
		{
			get{return m_nBodyType;}
		}		

		/// <summary>
		/// 現在のボディ部に入力されている文章を返す。
		/// </summary>
		/// <returns></returns>
		public string GetBody()
		{
			// Rich types return RTF markup rather than plain text; other types return the text box
			// contents, so HtmlNoEdit, which has no text box, yields an empty string, as does any
			// exception, which is logged.
			try
			{
				//RichTextの場合
				if (m_nBodyType == GMsgEditBodyType.Rich || m_nBodyType == GMsgEditBodyType.RichNoEdit)
				{
					return m_hRichBody.Rtf;
				}
				else
				{
					//TextBodyの場合は返す。
					if (m_hTextBody != null)
					{
						return m_hTextBody.Text;
					}
				}
			}
			catch(Exception e)
			{
				object[] objParams = {e.Message};
				GTrace.TraceError(0, "本文の取得でエラーが発生しました。{0}", objParams);
			}

			return "";//空文字
		}


		/// <summary>
		/// ボディ部にテキストを設定する
		/// </summary>
		/// <param name="s"></param>
		public void SetBody(string s)
		{
			try
			{
				// The string is read per type: Html types take it as HTML body content, Text types
				// as plain text, Rich types as RTF; an RTF string the rich box rejects throws
				// inside the Rtf setter and is only logged.
				switch (m_nBodyType)
				{
					//HTMLの場合
					case GMsgEditBodyType.Html:
					case GMsgEditBodyType.HtmlNoEdit:

						if (m_hTextBody != null)
						{
							m_hTextBody.Text = s;
						}
						if (m_hBrowserBody != null)
						{
							// MakeHTML wraps s in a page with fixed styling; for Html the preview
							// is rebuilt again on each switch to the Preview tab.
							m_hBrowserBody.DocumentText = MakeHTML(s);
						}
						break;

					//TEXTの場合
					case GMsgEditBodyType.Text:
					case GMsgEditBodyType.TextNoEdit:
						if (m_hTextBody != null)
						{
							m_hTextBody.Text = s;
						}
						break;

					//RTFの場合
					case GMsgEditBodyType.Rich:
					case GMsgEditBodyType.RichNoEdit:
						if (m_hRichBody != null)
						{
							m_hRichBody.Rtf = s;
						}
						break;
				}
			}
			catch(Exception e)
			{
				object[] objParams = {e.Message};
				GTrace.TraceError(0, "本文の設定でエラーが発生しました。{0}", objParams);
			}
		}

		/// <summary>
		/// 添付ファイルを設定する
		/// </summary>
		/// <param name="p_sAttachDir"></param>
		/// <param name="p_nSendRecv"></param>
		/// <returns></returns>
		public bool SetAttach(string p_sAttachDir, int p_nSendRecv)
		{
			// List and icons are cleared first, so a null or empty directory name leaves no
			// attachments at all.
			m_hListAttach.Items.Clear();
			m_hAttachImage.Images.Clear();

			if(p_sAttachDir == null)
			{
				return true;
			}

			if(p_sAttachDir == "")
			{
				return true;
			}

			
			string	s;

			//送信と受信
			if(p_nSendRecv == 0)
			{
				// 0 selects the Send folder; any other value selects Receive.
				s = "Send";
			}
			else
			{
				s = "Receive";
			}

			//現在のセッションフォルダの\\Attach\\ディレクトリ中の、add_dirディレクトリを読み込む
			string	s_dir = p_sAttachDir;
			
			//追加ディレクトリをいじくる。
			string s_full_dir = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + "\\Data\\" + Environment.UserName + "\\Log\\" + s + "\\Attach\\" + s_dir + "\\";

			//ディレクトリ読み込み開始
			try
			{
				// Files come from <assembly folder>\Data\<user name>\Log\Send or
				// Receive\Attach\<p_sAttachDir>\; a receive call with "a1" lists
				// ...\Log\Receive\Attach\a1\. A missing folder throws here, is logged, and the
				// method still returns true.
				string[] str_file = System.IO.Directory.GetFiles( s_full_dir );
				
				for ( int i=0 ; i<str_file.Length ; ++i )
				{
					//ファイルパスを取得
					string	str_file_full = str_file[i];

					//アイコンを取得
					Icon	icon = GetIconFromFile(str_file_full);
					
					//アイコンを登録
					m_hAttachImage.Images.Add( icon );

					//ファイルのパスからファイル名を取得
					int	n_find = str_file_full.LastIndexOfAny(new char[] { '\\', '/' });
					// n_find is -1 when the path has no separator, so Substring(0) keeps the whole
					// string as the name.
					string s_file_name = str_file_full.Substring(n_find+1);

					//ファイル名の登録
					m_hListAttach.Items.Add( s_file_name , m_hAttachImage.Images.Count-1 ).SubItems.Add(str_file_full);

				}

				//リストのサイズを調整
				Recalc();
			}
			catch(Exception e)
			{
				object[] objParams = {e.Message};
				GTrace.TraceError(0, "添付ファイルの設定でエラーが発生しました。{0}", objParams);
			}
	

			// Always true; failures show only in the trace log and an empty or partial list.
			return true;
		}

		/// <summary>
		/// ボディ部から文字を削除する。
		/// </summary>
		public void ClearBody()
		{
			//ブラウザの場合
			if(m_hBrowserBody != null)
			{
				// Clears every body control that exists for this type, then the attachments, and
				// re-lays out so the list area collapses to nothing.
				m_hBrowserBody.DocumentText = "";
			}

			if(m_hRichBody != null)
			{
				m_hRichBody.Text = "";
			}

			if(m_hTextBody != null)
			{
				m_hTextBody.Text = "";
			}

			//添付ファイルを削除
			m_hListAttach.Items.Clear();
			m_hAttachImage.Images.Clear();
			Recalc();
		}

		/// <summary>
		/// HTMLタグを付加する。
		/// </summary>
		/// <param name="s"></param>
		/// <returns></returns>
		public string MakeHTML(string s)
		{
			// No escaping is applied: s is inserted as it is between the body tags, so it is
			// treated as markup.
			string	s1 = 	"<html>\r\n" + 
							"<style>\r\n" + 
							"body\r\n" + 
							"{\r\n" + 
							"\tbackground-color:#ffffff;\r\n" +
							"\tmargin:1pt;\r\n" + 
							"\tfont-family:MS UI Gothic;\r\n" + 
							"\tfont-size:9pt;\r\n" + 
							"}\r\n" + 
							"</style>\r\n" + 
							"<body scroll='yes'>\r\n" +
							s + 
							"\r\n</body>\r\n" +
							"</html>";

			return s1;
		}

		/// <summary>
		/// ボディ部にテキストを挿入する
		/// </summary>
		/// <param name="s"></param>
		public void InsertText(string s)
		{
			// Replaces the current selection, or inserts at the caret when nothing is selected; a
			// rich body takes s as RTF. Errors are logged rather than thrown.
			try
			{
				//RichTextの場合は追加する。
				if (m_hRichBody != null)
				{
					m_hRichBody.SelectedRtf = s;
				}
				//TextBodyの場合は追加する。
				else if (m_hTextBody != null)
				{
					m_hTextBody.SelectedText = s;
				}
			}
			catch(Exception e)
			{
				object[] objParams = {e.Message};
				GTrace.TraceError(0, "テキストの挿入でエラーが発生しました。{0}", objParams);
			}
		}

		/// <summary>
		/// 添付ファイルを追加
		/// </summary>
		/// <param name="p_hArrayAttach">ファイル名一覧</param>
		/// <returns>成否</returns>
		public bool AddAttach(string[] p_hArrayAttach)
		{
			try
			{
				// AutoArrange is off while items are added and turned back on after ArrangeIcons,
				// so the list is arranged once at the end.
				m_hListAttach.AutoArrange = false;

				//ファイルをリストに追加する
				foreach(string s in p_hArrayAttach)
				{
					//現在登録されているアイテムをチェックする。
					bool	b_exist = false;
					foreach(ListViewItem item in m_hListAttach.Items)
					{
						// Duplicates are found by comparing full paths case-insensitively with
						// SubItems[1]; a duplicate shows a message and is skipped while the
						// remaining files are still processed.
						if(String.Compare(item.SubItems[1].Text, s, true) == 0)
						{
							string a = s.Substring(s.LastIndexOfAny(new char[] { '\\', '/' }) + 1);
							String Caption = "[" + a + "] は、すでに登録されております。";
							MessageBox.Show(Caption, "GeniusMessenger", MessageBoxButtons.OK,MessageBoxIcon.Information);
							b_exist = true;
							break;
						}
					}

					//添付ファイルリストにあれば、次へ行く。
					if(b_exist)
					{
						continue;
					}

					//現在の添付ファイル合計を算出
					int		n_total = 0;
					// The total is recomputed from disk for every candidate, so each file already
					// listed has to exist or FileInfo.Length throws and the whole call returns
					// false.
					foreach(ListViewItem item in m_hListAttach.Items)
					{
						n_total += (int)new System.IO.FileInfo(item.SubItems[1].Text).Length;
					}
					
					//全体で1M越えランになったら
					//警告する。
					if((new System.IO.FileInfo(s).Length + n_total) > (1024 * 1024))
					{
						// The limit is 1 MiB (1,048,576 bytes) across all attachments: with 700 KB
						// listed, a 400 KB file gives 1,126,400 bytes and is refused. The break
						// also stops every file after it in the array.
						String Caption = "添付ファイルの合計は1MBにさせていただいております。";
						MessageBox.Show(Caption, "GeniusMessenger", MessageBoxButtons.OK,MessageBoxIcon.Warning);
						break;
					}


					//アイコンを取得+追加
					Icon	icon = GetIconFromFile(s);
					
					//アイコンを登録
					m_hAttachImage.Images.Add( icon );

					//ファイルのパスからファイル名を取得
					int	n_find = s.LastIndexOfAny(new char[] { '\\', '/' });
					string s_file_name = s.Substring(n_find+1);

					//ファイル名の登録
					m_hListAttach.Items.Add( s_file_name , m_hAttachImage.Images.Count-1 ).SubItems.Add(s);

				}

				m_hListAttach.ArrangeIcons();
				m_hListAttach.AutoArrange = true;

				//リストのサイズを調整
				Recalc();
			}
			
			catch(Exception e)
			{
				object[] objParams = {e.Message};
				GTrace.TraceError(0, "添付ファイルの追加でエラーが発生しました。{0}", objParams);
				// Any exception returns false after logging; files added before it stay in the
				// list.
				return false;
			}

			return true;
		}

		/// <summary>
		/// 添付ファイルのリストを取得する
		/// </summary>
		/// <returns></returns>
		public string[]	GetAttachFiles()
		{
			// Returns null, not an empty array, when nothing is attached; otherwise the full paths
			// in list order.
			if(m_hListAttach.Items.Count <= 0)
			{
				return null;
			}

			//ファイル配列を作成
			string[]	s = new string[m_hListAttach.Items.Count];

			//ファイルをリストに追加する
			for(int i=0;i<m_hListAttach.Items.Count;i++)
			{
				//ファイル名(パス込み)を取得
				s[i] = m_hListAttach.Items[i].SubItems[1].Text;
			}

			//戻り値を返す
			return s;
		}


		/// <summary>
		/// テキストの検索を行う
		/// </summary>
		/// <param name="p_sText"></param>
		/// <param name="p_nMode"></param>
		/// <returns></returns>
		public bool Search(string p_sText, int p_nMode)
		{
			GTrace.TraceDebug("GMsgEditHome::Search start");

			//各リッチエディットの場合
			try
			{
				// p_nMode 0 searches forward from the end of the current selection, any other
				// value searches backward from the caret; a match is selected and true returned.
				// Html types always return false.
				switch(m_nBodyType)
				{
					//ブラウザ系後回し
					case GMsgEditBodyType.Html:
					case GMsgEditBodyType.HtmlNoEdit:
						return false;
				
					//テキストボディ
					case GMsgEditBodyType.Text:
					case GMsgEditBodyType.TextNoEdit:
					{
						//順方向
						int		n_start	= m_hTextBody.SelectionStart;
						int		n_find	= -1;
					
						//順方向の場合
						if(p_nMode == 0)
						{
							// Forward search wraps to the start only when the caret is at or past
							// the end: in "abcabc" with 0..3 selected, "abc" is searched from 3
							// and 3..6 is selected, and the next call searches from 6, finds
							// nothing and returns false.
							if(n_start >= m_hTextBody.Text.Length)
							{
								n_start = 0;
							}
							else
							{
								n_start	+= m_hTextBody.SelectionLength;
							}
							n_find = m_hTextBody.Text.IndexOf(p_sText, n_start);
						}
						else
						{
							if(n_start <= 0)
							{
								return false;
							}
							// Backward search starts one character before the caret, so a match
							// has to end before it: in "abcabc" with the caret at 3, "abc" is
							// found at 0. IndexOf and LastIndexOf with these arguments compare
							// culture-sensitively.
							n_find = m_hTextBody.Text.LastIndexOf(p_sText, n_start-1);
						}

						if(n_find < 0)
						{
							return false;
						}

						//検索文字列を選択
						m_hTextBody.Select(n_find , p_sText.Length);
						return true;
					}
					
					//RichText
					case GMsgEditBodyType.Rich:
					case GMsgEditBodyType.RichNoEdit:
					{
						//順方向
						int		n_start	= m_hRichBody.SelectionStart;
						int		n_find	= -1;
					
						//順方向の場合
						if(p_nMode == 0)
						{

							// Starting at SelectionStart + SelectionLength skips the match
							// currently selected, so repeated calls step through later matches.
							n_find = m_hRichBody.Find(p_sText,
														(m_hRichBody.SelectionLength + n_start),
														RichTextBoxFinds.None);
						}
						else
						{
							if(m_hRichBody.Text.Length <= 0)
							{
								return false;
							}
							// Reverse search over 0..n_start-1 finds the last match before the
							// caret; with the caret at 0 the end becomes -1, which the rich box
							// reads as the end of the text, so the whole body is searched.
							n_find = m_hRichBody.Find(	p_sText,
														0,
														(n_start-1),
														RichTextBoxFinds.Reverse);
						}

						if(n_find < 0)
						{
							return false;
						}

						//検索文字列を選択
						m_hRichBody.Select(n_find , p_sText.Length);
						return true;
					}
				}
			}
			catch(Exception e)
			{
				object[] objParams = {e.Message};
				GTrace.TraceError(0, "テキスト内の検索でエラーが発生しました。{0}", objParams);
				return false;
			}
			finally
			{
				GTrace.TraceDebug("GMsgEditHome::Search end");
			}

			// Reached only for a body type value outside the cases above.
			return false;
		}
		
		/// <summary>
		/// テキストを選択する
		/// </summary>
		/// <param name="p_nStart"></param>
		/// <param name="p_nLength"></param>
		public void SelectText(int p_nStart, int p_nLength)
		{
			GTrace.TraceDebug("GMsgEditHome::SelectText start");

			//各リッチエディットの場合
			try
			{
				// Html types are ignored; the values go straight to Select, and a negative start
				// throws there and is logged.
				switch(m_nBodyType)
				{
					//ブラウザ系後回し
					case GMsgEditBodyType.Html:
					case GMsgEditBodyType.HtmlNoEdit:
						return ;
				
					//テキストボディ
					case GMsgEditBodyType.Text:
					case GMsgEditBodyType.TextNoEdit:
						m_hTextBody.Select(p_nStart , p_nLength);
						break;
					
					//RichText
					case GMsgEditBodyType.Rich:
					case GMsgEditBodyType.RichNoEdit:
						m_hRichBody.Select(p_nStart , p_nLength);
						break;
				}
			}
			catch(Exception e)
			{
				object[] objParams = {e.Message};
				GTrace.TraceError(0, "テキストの選択でエラーが発生しました。{0}", objParams);
			}
			finally
			{
				GTrace.TraceDebug("GMsgEditHome::SelectText start");
			}
		}

		/// <summary>
		/// パスワード処理のためのモード変更
		/// </summary>
		/// <param name="p_b"></param>
		public void ChangeModePass(bool p_b)
		{
			// true adds label1 and m_hPassText, which exist from InitializeComponent, sends the
			// header behind them, saves and clears its text and focuses the box; false removes
			// both and restores the saved text. Turning it off restores only what a previous true
			// call saved, and a second true call in a row stores the already cleared header.
			if(p_b)
			{

				//コントロールを追加
				Controls.Add(label1);
				Controls.Add(m_hPassText);
				
				//ヘッダ部を背面に持っていく
				m_hHeader.SendToBack();

				//バッファを用意・ヘッダを空にしておく
				m_sPassBuff = m_hHeader.Text;
				m_hHeader.Text = "";

				//フォーカスをパスワードへ
				m_hPassText.Focus();
			}
			else
			{
				//コントロールを無効化
				Controls.Remove(label1);
				Controls.Remove(m_hPassText);

				//ヘッダ部を元に戻す
				m_hHeader.Text = m_sPassBuff;
			}
		}

		/// <summary>
		/// リッチテキストボディを追加(表示用)
		/// </summary>
		public void	AddRichBody()
		{
			// Only RichNoEdit and HtmlNoEdit bodies are left out of Controls by the constructor,
			// so only they are added here; other types do nothing and failures are ignored. Recalc
			// sizes these bodies whether or not they are in Controls.
			switch(m_nBodyType)
			{
				case GMsgEditBodyType.RichNoEdit:
					try
					{
						this.Controls.Add(m_hRichBody);
					}
					catch
					{
						//追加できなければだめー。
					}
					break;
				case GMsgEditBodyType.HtmlNoEdit:
					try
					{
						this.Controls.Add(m_hBrowserBody);
					}
					catch
					{
						//追加できなければだめー。
					}
					break;
			}
		}

		/// <summary>
		/// リッチテキストボディを削除(表示用)
		/// </summary>
		public void	RemoveRichBody()
		{
			// Takes the display-only body out of Controls without disposing it; CleanupControls
			// disposes it when the control is disposed.
			switch(m_nBodyType)
			{
				case GMsgEditBodyType.RichNoEdit:
					try
					{
						this.Controls.Remove(m_hRichBody);
					}
					catch
					{
						//削除できなければだめー。
					}
					break;
				case GMsgEditBodyType.HtmlNoEdit:
					try
					{
						this.Controls.Remove(m_hBrowserBody);
					}
					catch
					{
						//削除できなければだめー。
					}
					break;
			}
		}
		#endregion

		#region 内部処理
		/// <summary>
		/// 後始末
		/// </summary>
		private void CleanupControls()
		{
			//タブコントロールの後始末
			if(m_hTabCtrl != null)
			{
				// Called only from Dispose(true); disposes the body controls the constructor
				// created, while the designer parts are left to components and the base disposal.
				m_hTabCtrl.Dispose		();
			}

			//各エディットの後始末
			if(m_hTextBody != null)
			{
				m_hTextBody.Dispose		();
			}
			if(m_hBrowserBody != null)
			{
				m_hBrowserBody.Dispose		();
			}
			if(m_hRichBody != null)
			{
				m_hRichBody.Dispose		();
			}
			if(m_hRichSetting != null)
			{
				m_hRichSetting.Dispose	();
			}
		}

		/// <summary>
		/// テキストボディに対応するキーボイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnTextKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Ctrl+V in the text body also adds any files on the clipboard as attachments; the key
			// is not marked handled, so the text box still performs its own paste.
			if(e.Control && e.KeyCode == Keys.V)
			{
				OnAttachPasteClick(m_hListAttach,null);
			}
		}

		/// <summary>
		/// サイズが変更されたときの動作
		/// </summary>
		/// <param name="e"></param>
		protected override void OnResize(EventArgs e)
		{
			// Layout is recomputed before the base raises Resize, so Resize handlers see the new
			// child bounds.
			Recalc();
			base.OnResize (e);
		}

		/// <summary>
		/// 描画処理
		/// </summary>
		/// <param name="e"></param>

		protected override void OnPaint(PaintEventArgs e)
		{
			using(Pen black_pen = new Pen(SystemColors.ControlDark))
			{
				// Separator one pixel above the bottom of the header strip, inset 5 pixels on each
				// side.
				e.Graphics.DrawLine(black_pen, 5, m_stRectHeader.Bottom-1, m_stRectHeader.Width-5, m_stRectHeader.Bottom-1);
				if(m_hListAttach.Items.Count > 0)
				{
					int		n_height;
					if(m_hTextBody != null)
					{
						n_height = m_hTextBody.Height;
					}
					else if(m_hRichBody!=null)
					{
						n_height = m_hRichBody.Height;
					}
					else
					{
						n_height = 0;
					}

					// With attachments, a second line sits 5 pixels past the body's height below
					// the header: a 40-pixel header and a 200-pixel body give y = 245, between the
					// body and the list.
					int n = m_stRectHeader.Height + n_height + 5;
					e.Graphics.DrawLine(black_pen, 5, n, m_stRectHeader.Width-5, n);
				}
				//リッチ書式設定部分
				if(m_hRichSetting != null)
				{
					// Line just above the formatting bar that Recalc places at the bottom.
					e.Graphics.DrawLine(black_pen, 5, m_hRichSetting.Top-1, m_stRectHeader.Width-5, m_hRichSetting.Top-1);
				}

				base.OnPaint (e);
			}
		}

		/// <summary>
		/// 背景が書かれるときの処理
		/// </summary>
		/// <param name="e"></param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
			// The base method is not called: the clip area is filled with the window color and the
			// header strip with the shared base color, the same color the constructor gives the
			// header and list.
			using(SolidBrush hBrush = new SolidBrush(SystemColors.Window))
			{
				e.Graphics.FillRectangle(hBrush,e.ClipRectangle);
				using(SolidBrush hBrushHeader = new SolidBrush(GColorMan.BaseColor))
				{
					e.Graphics.FillRectangle(hBrushHeader,m_stRectHeader);
				}
			}
		}

		/// <summary>
		/// サイズ位置を再計算
		/// </summary>
		private void Recalc()
		{
			// Lays out the header from the top and the formatting bar and list from the bottom,
			// fits the body between them, then invalidates so the separators follow. Every add,
			// remove and clear of attachments calls it because the list height depends on the item
			// count.
			try
			{
				GTrace.TraceDebug("GMsgEditHome::Recalc start");

				// Heights come from one measured glyph of the header font: a glyph 12 pixels high
				// gives nTabTop = 10 + 30 = 40, header box bounds (5, 5, width-10, 30), and bodies
				// starting at y = 43.
				Graphics	gg			= this.CreateGraphics();
				Rectangle	rect_client	= this.ClientRectangle;

				//ヘッダ部分の大きさを計算
				System.Drawing.SizeF	sizef		= gg.MeasureString("鬱",m_hHeader.Font);
				gg.Dispose();

				//リストビューの高さを計算
				int					n_height_list	= 0;

				//フォント高さからタブの位置を算出
				int	nTabTop = 10 - (int)(sizef.Height * (-2.5));

				//ヘッダ部長方形を算出
				Rectangle			rect_header		= new Rectangle(0, 0, rect_client.Width, nTabTop);

				//ヘッダ部長方形を記憶
				m_stRectHeader = rect_header;

				//ヘッダ部を移動
				m_hHeader.SetBounds(5, 5, rect_client.Width-10, (int)(sizef.Height * 2.5));

				//Listの設置
				if(m_hListAttach.Items.Count > 0)
				{
					// List height counts rows of equal items: items 100 wide in a 350-wide client
					// give n_each = 3, so 7 items need ((7-1)/3)+1 = 3 rows, that is 3 item
					// heights plus 5 pixels; when one or fewer fit across, every item gets its own
					// row.
					int				n_width		= m_hListAttach.Items[0].Bounds.Width;
					int				n_count		= m_hListAttach.Items.Count;
					int				n_each	= rect_client.Width / n_width;
					
					if(n_each <= 1)
					{
						n_height_list = m_hListAttach.Items[0].Bounds.Height * n_count+5;
					}
					else
					{
						n_height_list = m_hListAttach.Items[0].Bounds.Height * (((n_count-1)/n_each)+1) + 5;
					}
					
					// The list sits directly above the 25-pixel formatting bar when one exists,
					// otherwise on the bottom edge; with no items it collapses to zero size.
					int	n_rich_add = 25;
					if(m_hRichSetting == null)
					{
						n_rich_add = 0;
					}

					m_hListAttach.SetBounds(0, rect_client.Bottom - n_rich_add - n_height_list, rect_client.Width, n_height_list);
				}
				else
				{
					m_hListAttach.SetBounds(0, 0, 0, 0);
				}

				if(m_hRichSetting != null)
				{
					m_hRichSetting.SetBounds(0, rect_client.Bottom - 25, rect_client.Width, 25);
				}

				//タブコントロールの場合
				switch(m_nBodyType)
				{
					//ブラウザ&HTML
					case GMsgEditBodyType.Html:
						if(m_hTabCtrl != null)
						{
							// Each body fills the space from the header down to the list with a
							// 3-pixel margin on every side.
							m_hTabCtrl.SetBounds(	3,
													nTabTop + 3,
													rect_client.Width-6,
													rect_client.Height-6-nTabTop-n_height_list);
						}
						break;

					//ブラウザ
					case GMsgEditBodyType.HtmlNoEdit:
						if(m_hBrowserBody != null)
						{
							m_hBrowserBody.SetBounds(		3,
															nTabTop + 3,
															rect_client.Width-6,
															rect_client.Height-6-nTabTop-n_height_list);
						}
						break;

					//リッチ
					case GMsgEditBodyType.Rich:
					case GMsgEditBodyType.RichNoEdit:
						if(m_hRichBody != null)
						{
							// Only the rich layout also subtracts the 25-pixel bar, and only when
							// a formatting bar exists, which is the Rich type.
							int	n_rich_sub = 25;
							if(m_hRichSetting == null)
							{
								n_rich_sub = 0;
							}

							m_hRichBody.SetBounds(	3,
													nTabTop + 3,
													rect_client.Width-6,
													rect_client.Height-6-n_rich_sub-nTabTop-n_height_list);
						}
						break;

					//TEXT
					default:
						if(m_hTextBody != null)
						{
							m_hTextBody.SetBounds(			3,
															nTabTop + 3,
															rect_client.Width-6,
															rect_client.Height-6-nTabTop-n_height_list);
						}
						break;
				}

				// Repaints the separators, whose positions depend on the bounds just set.
				this.Invalidate();
			}
			finally
			{
				GTrace.TraceDebug("GMsgEditHome::Recalc end");
			}
		}

		/// <summary>
		/// タブ切り替え時の動作
		/// </summary>
		/// <param name="tab">タブ</param>
		/// <param name="nindex">インデックス</param>
		private void OnTabChanged(GTabPage tab, int nindex)
		{
			// Index 1 is the Preview tab inserted by the constructor; switching to it rebuilds the
			// page from the current source text, while switching back changes nothing.
			if(nindex == 1)
			{
				m_hBrowserBody.DocumentText = MakeHTML(m_hTextBody.Text);
			}
		}

		#endregion

		#region コントロール群
		private System.ComponentModel.IContainer components;
		#endregion

		#region Component Designer generated code
		/// <summary>
		/// Builds the header box, the owner-drawn attachment list in List view with 16x16 icons,
		/// the attachment and rich context menus, and the password label and box, which
		/// ChangeModePass adds to Controls on demand.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.m_hListAttach = new System.Windows.Forms.ListView();
			this.m_hContextMenuAttach = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem4 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem2 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem6 = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hAttachImage = new System.Windows.Forms.ImageList(this.components);
			this.m_hHeader = new System.Windows.Forms.TextBox();
			this.m_hContextMenuRich = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.toolStripMenuItem7 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem8 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem9 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem10 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripMenuItem11 = new System.Windows.Forms.ToolStripMenuItem();
			this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
			this.toolStripMenuItem12 = new System.Windows.Forms.ToolStripMenuItem();
			this.label1 = new System.Windows.Forms.Label();
			this.m_hPassText = new System.Windows.Forms.TextBox();
			this.m_hContextMenuAttach.SuspendLayout();
			this.m_hContextMenuRich.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_hListAttach
			// 
			this.m_hListAttach.AllowDrop = true;
			this.m_hListAttach.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.m_hListAttach.CausesValidation = false;
			this.m_hListAttach.ContextMenuStrip = this.m_hContextMenuAttach;
			this.m_hListAttach.Font = new System.Drawing.Font("MS UI Gothic", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
			this.m_hListAttach.LargeImageList = this.m_hAttachImage;
			this.m_hListAttach.Location = new System.Drawing.Point(3, 165);
			this.m_hListAttach.Name = "m_hListAttach";
			this.m_hListAttach.OwnerDraw = true;
			this.m_hListAttach.Size = new System.Drawing.Size(325, 23);
			this.m_hListAttach.SmallImageList = this.m_hAttachImage;
			this.m_hListAttach.TabIndex = 1;
			this.m_hListAttach.UseCompatibleStateImageBehavior = false;
			this.m_hListAttach.View = System.Windows.Forms.View.List;
			this.m_hListAttach.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.OnAttachListMouseDoubleClick);
			this.m_hListAttach.DragDrop += new System.Windows.Forms.DragEventHandler(this.OnAttachDragDrop);
			this.m_hListAttach.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.OnAttachListDrawItem);
			this.m_hListAttach.KeyDown += new System.Windows.Forms.KeyEventHandler(this.OnAttachListKeyDown);
			// 
			// m_hContextMenuAttach
			// 
			this.m_hContextMenuAttach.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem1,
            this.toolStripMenuItem4,
            this.toolStripMenuItem2,
            this.toolStripSeparator1,
            this.toolStripMenuItem3,
            this.toolStripMenuItem5,
            this.toolStripSeparator2,
            this.toolStripMenuItem6});
			this.m_hContextMenuAttach.Name = "m_hContextMenuAttach";
			this.m_hContextMenuAttach.ShowImageMargin = false;
			this.m_hContextMenuAttach.Size = new System.Drawing.Size(153, 148);
			this.m_hContextMenuAttach.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextAttachOpening);
			// 
			// toolStripMenuItem1
			// 
			this.toolStripMenuItem1.Name = "toolStripMenuItem1";
			this.toolStripMenuItem1.Size = new System.Drawing.Size(152, 22);
			this.toolStripMenuItem1.Text = "開く(&O)";
			this.toolStripMenuItem1.Click += new System.EventHandler(this.OnAttachOpenClick);
			// 
			// toolStripMenuItem4
			// 
			this.toolStripMenuItem4.Name = "toolStripMenuItem4";
			this.toolStripMenuItem4.Size = new System.Drawing.Size(152, 22);
			this.toolStripMenuItem4.Text = "別名で保存(&S)";
			this.toolStripMenuItem4.Click += new System.EventHandler(this.OnAttachSaveClick);
			// 
			// toolStripMenuItem2
			// 
			this.toolStripMenuItem2.Name = "toolStripMenuItem2";
			this.toolStripMenuItem2.Size = new System.Drawing.Size(152, 22);
			this.toolStripMenuItem2.Text = "エクスプローラを開く(&E)";
			this.toolStripMenuItem2.Click += new System.EventHandler(this.OnAttachExplorerClick);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(149, 6);
			// 
			// toolStripMenuItem3
			// 
			this.toolStripMenuItem3.Name = "toolStripMenuItem3";
			this.toolStripMenuItem3.Size = new System.Drawing.Size(152, 22);
			this.toolStripMenuItem3.Text = "コピー(&C)";
			this.toolStripMenuItem3.Click += new System.EventHandler(this.OnAttachCopyClick);
			// 
			// toolStripMenuItem5
			// 
			this.toolStripMenuItem5.Name = "toolStripMenuItem5";
			this.toolStripMenuItem5.Size = new System.Drawing.Size(152, 22);
			this.toolStripMenuItem5.Text = "貼り付け(&P)";
			this.toolStripMenuItem5.Click += new System.EventHandler(this.OnAttachPasteClick);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(149, 6);
			// 
			// toolStripMenuItem6
			// 
			this.toolStripMenuItem6.Name = "toolStripMenuItem6";
			this.toolStripMenuItem6.Size = new System.Drawing.Size(152, 22);
			this.toolStripMenuItem6.Text = "削除(&D)";
			this.toolStripMenuItem6.Click += new System.EventHandler(this.OnAttachRemoveClick);
			// 
			// m_hAttachImage
			// 
			this.m_hAttachImage.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
			this.m_hAttachImage.ImageSize = new System.Drawing.Size(16, 16);
			this.m_hAttachImage.TransparentColor = System.Drawing.Color.Yellow;
			// 
			// m_hHeader
			// 
			this.m_hHeader.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.m_hHeader.Location = new System.Drawing.Point(0, 0);
			this.m_hHeader.Multiline = true;
			this.m_hHeader.Name = "m_hHeader";
			this.m_hHeader.ReadOnly = true;
			this.m_hHeader.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
			this.m_hHeader.Size = new System.Drawing.Size(100, 31);
			this.m_hHeader.TabIndex = 3;
			// 
			// m_hContextMenuRich
			// 
			this.m_hContextMenuRich.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem7,
            this.toolStripSeparator3,
            this.toolStripMenuItem8,
            this.toolStripMenuItem9,
            this.toolStripMenuItem10,
            this.toolStripMenuItem11,
            this.toolStripSeparator4,
            this.toolStripMenuItem12});
			this.m_hContextMenuRich.Name = "m_hContextMenuRich";
			this.m_hContextMenuRich.ShowImageMargin = false;
			this.m_hContextMenuRich.Size = new System.Drawing.Size(118, 148);
			this.m_hContextMenuRich.Opening += new System.ComponentModel.CancelEventHandler(this.OnRichContextOpening);
			// 
			// toolStripMenuItem7
			// 
			this.toolStripMenuItem7.Name = "toolStripMenuItem7";
			this.toolStripMenuItem7.Size = new System.Drawing.Size(117, 22);
			this.toolStripMenuItem7.Text = "元に戻す(&U)";
			this.toolStripMenuItem7.Click += new System.EventHandler(this.OnRichUndoClick);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(114, 6);
			// 
			// toolStripMenuItem8
			// 
			this.toolStripMenuItem8.Name = "toolStripMenuItem8";
			this.toolStripMenuItem8.Size = new System.Drawing.Size(117, 22);
			this.toolStripMenuItem8.Text = "切り取り(&T)";
			this.toolStripMenuItem8.Click += new System.EventHandler(this.OnRichCutClick);
			// 
			// toolStripMenuItem9
			// 
			this.toolStripMenuItem9.Name = "toolStripMenuItem9";
			this.toolStripMenuItem9.Size = new System.Drawing.Size(117, 22);
			this.toolStripMenuItem9.Text = "コピー(&C)";
			this.toolStripMenuItem9.Click += new System.EventHandler(this.OnRichCopyClick);
			// 
			// toolStripMenuItem10
			// 
			this.toolStripMenuItem10.Name = "toolStripMenuItem10";
			this.toolStripMenuItem10.Size = new System.Drawing.Size(117, 22);
			this.toolStripMenuItem10.Text = "貼り付け(&P)";
			this.toolStripMenuItem10.Click += new System.EventHandler(this.OnRichPasteClick);
			// 
			// toolStripMenuItem11
			// 
			this.toolStripMenuItem11.Name = "toolStripMenuItem11";
			this.toolStripMenuItem11.Size = new System.Drawing.Size(117, 22);
			this.toolStripMenuItem11.Text = "削除(&D)";
			this.toolStripMenuItem11.Click += new System.EventHandler(this.OnRichDeleteClick);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			this.toolStripSeparator4.Size = new System.Drawing.Size(114, 6);
			// 
			// toolStripMenuItem12
			// 
			this.toolStripMenuItem12.Name = "toolStripMenuItem12";
			this.toolStripMenuItem12.Size = new System.Drawing.Size(117, 22);
			this.toolStripMenuItem12.Text = "すべて選択(&A)";
			this.toolStripMenuItem12.Click += new System.EventHandler(this.OnRichAllSelectClick);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.BackColor = System.Drawing.Color.White;
			this.label1.Location = new System.Drawing.Point(7, 0);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(115, 12);
			this.label1.TabIndex = 4;
			this.label1.Text = "パスワード シルブプレ？";
			// 
			// m_hPassText
			// 
			this.m_hPassText.Location = new System.Drawing.Point(9, 15);
			this.m_hPassText.Name = "m_hPassText";
			this.m_hPassText.PasswordChar = '*';
			this.m_hPassText.Size = new System.Drawing.Size(208, 19);
			this.m_hPassText.TabIndex = 5;
			this.m_hPassText.KeyUp += new System.Windows.Forms.KeyEventHandler(this.OnPassKeyUp);
			// 
			// GMsgEditHome
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_hHeader);
			this.Controls.Add(this.m_hListAttach);
			this.Name = "GMsgEditHome";
			this.m_hContextMenuAttach.ResumeLayout(false);
			this.m_hContextMenuRich.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion


		/// <summary>
		/// 添付ファイルリストの項目作成
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAttachListDrawItem(object sender, System.Windows.Forms.DrawListViewItemEventArgs e)
		{
			//アイテムが選択されているとき
			if((e.State&ListViewItemStates.Selected) != 0)
			{
				// Owner drawing: selected items get a light blue fill and a focus rectangle,
				// others the list background; the icon is drawn at the item's corner and the name
				// 16 pixels to its right, the width of the image list icons.
				using(SolidBrush hBrush = new SolidBrush(Color.FromArgb(175, 196, 248)))
				{
					e.Graphics.FillRectangle(hBrush, e.Bounds);
					e.DrawFocusRectangle();
				}
			}
			else
			{
				using(SolidBrush hBrush = new SolidBrush(m_hListAttach.BackColor))
				{
					e.Graphics.FillRectangle(hBrush, e.Bounds);
				}
			}
			using(SolidBrush hBrush = new SolidBrush(m_hListAttach.ForeColor))
			{
				// ImageIndex was set to the icon's position when the item was added, so each item
				// draws its own file's icon.
				e.Graphics.DrawImage(	m_hAttachImage.Images[m_hListAttach.Items[e.Item.Index].ImageIndex],
										e.Bounds.X,
										e.Bounds.Y);
				e.Graphics.DrawString(	m_hListAttach.Items[e.Item.Index].Text,
										m_hListAttach.Font,
										hBrush,
										e.Bounds.X + 16,
										e.Bounds.Y);
			}
		}

		/// <summary>
		/// 添付ファイルリストのキーイベントプロシージャ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAttachListKeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Also wired to the control's own KeyDown. Delete removes every selected attachment
			// and Ctrl+V pastes files only when editable; Ctrl+C copies in read-only mode too.
			if(e.KeyCode == Keys.Delete)
			{
				if(m_bEdit)
				{
					foreach(ListViewItem item in m_hListAttach.SelectedItems)
					{
						item.Remove();
					}
					Recalc();
				}
			}
			else if(e.Control && e.KeyCode == Keys.C)
			{
				OnAttachCopyClick(m_hListAttach,null);
			}
			else if(e.Control && e.KeyCode == Keys.V && m_bEdit)
			{
				OnAttachPasteClick(m_hListAttach,null);
			}
		}

		/// <summary>
		/// 添付ファイルリストのコンテキストメニュー
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnContextAttachOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Enables by selection count: none disables Open, Explorer, Copy, Save As and Delete;
			// one enables them all; several keep Open, Copy and Delete but not Explorer or Save
			// As.
			if(m_hListAttach.SelectedItems.Count == 0)
			{
				//何も選択されていない場合は
				//開く、エクスプローラを開く、コピー、別名で保存、削除の
				//メニューを使用不可とする
				toolStripMenuItem1.Enabled = false;	//開く
				toolStripMenuItem2.Enabled = false;	//エクスプローラを開く
				toolStripMenuItem3.Enabled = false;	//コピー
				toolStripMenuItem4.Enabled = false;	//別名で保存
				toolStripMenuItem6.Enabled = false;	//削除
			}
			else
			{
				if(m_hListAttach.SelectedItems.Count == 1)
				{
					//１つだけ選択されているばあいは
					//開く、エクスプローラで開く、別名で保存、の
					//メニューを使用可とする
					toolStripMenuItem1.Enabled = true;	//開く
					toolStripMenuItem2.Enabled = true;	//エクスプローラを開く
					toolStripMenuItem4.Enabled = true;	//別名で保存
				}
				else
				{
					//複数選択されている場合は
					//「開く」のみを使用可能とする
					toolStripMenuItem1.Enabled = true;	//開く
					toolStripMenuItem2.Enabled = false;	//エクスプローラを開く
					toolStripMenuItem4.Enabled = false;	//別名で保存
				}
				//選択されている場合は
				//コピー、削除を使用可とする
				toolStripMenuItem3.Enabled = true;	//コピー
				toolStripMenuItem6.Enabled = true;	//削除
			}
			// Paste needs an editable control and at least one file on the clipboard; read-only
			// mode also disables Delete, overriding the selection rules above.
			if(m_bEdit)
			{
				System.Collections.Specialized.StringCollection	string_collection = System.Windows.Forms.Clipboard.GetFileDropList();
				if(string_collection != null && string_collection.Count != 0)
				{
					toolStripMenuItem5.Enabled = true;	//貼り付け
				}
				else
				{
					toolStripMenuItem5.Enabled = false;	//貼り付け
				}
			}
			else
			{
				toolStripMenuItem5.Enabled = false;		//貼り付け
				toolStripMenuItem6.Enabled = false;		//削除
			}
		}

		/// <summary>
		/// 添付ファイルリストのコンテキストメニューコピー
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAttachCopyClick(object sender, System.EventArgs e)
		{
			// Puts the selected full paths on the clipboard as a file drop list, the same format
			// OnAttachPasteClick reads, so files can move between these controls or to other
			// programs.
			if(m_hListAttach.SelectedItems.Count != 0)
			{
				//選択しているファイルのリスト作成
				System.Collections.Specialized.StringCollection string_collection = new System.Collections.Specialized.StringCollection();
				foreach(ListViewItem item in m_hListAttach.SelectedItems)
				{
					//選択しているファイルのパスを追加
					string	s_add = item.SubItems[1].Text;
					string_collection.Add(s_add);
				}

				System.Windows.Forms.Clipboard.SetFileDropList(string_collection);
			}
		}

		/// <summary>
		/// 添付ファイルリストのコンテキストメニュー、別名保存
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAttachSaveClick(object sender, System.EventArgs e)
		{
			// Acts only with exactly one selection, matching the menu rule.
			if(m_hListAttach.SelectedItems.Count == 1)
			{
				using(System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog())
				{
					//初期フォルダを設定＆ファイル名を初期化
					string	string_attach_name = m_hListAttach.SelectedItems[0].SubItems[1].Text;
					// Both InitialDirectory and FileName are seeded with the attachment's full
					// path.
					dlg.InitialDirectory = string_attach_name;
					dlg.Filter = "All Files (*.*)|*.*";
					dlg.FileName = string_attach_name;

					//OKボタンが押下されたら
					if(dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
					{
						string s = dlg.FileName;

						//保存ファイルを作成する
						try
						{
							// Choosing the same path, compared case-insensitively, returns without
							// copying; otherwise the file is copied and an existing target is
							// overwritten, and copy errors show a warning box.
							if(String.Compare(string_attach_name, s, true) == 0)
							{
								dlg.Dispose ();
								return;
							}

							System.IO.File.Copy(string_attach_name, s, true);
							return ;
						}
						catch(Exception a)
						{
							MessageBox.Show(String.Format("保存に失敗しました。{0}",a.Message),"GeniusMessenger", MessageBoxButtons.OK,MessageBoxIcon.Warning);
							return ;
						}
					}
				}
			}
		}

		/// <summary>
		/// 添付ファイルリストのコンテキストメニュー貼り付け
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAttachPasteClick(object sender, System.EventArgs e)
		{
			// Converts the clipboard file list to an array and hands it to AddAttach, so the
			// duplicate check and size limit apply; this method itself does not check m_bEdit.
			System.Collections.Specialized.StringCollection string_collection = System.Windows.Forms.Clipboard.GetFileDropList();
			if(string_collection != null)
			{
				if(string_collection.Count != 0)
				{
					//添付リストへの追加動作
					string[]		s = new string[string_collection.Count];
					int				n = 0;
					foreach (String c in string_collection)
					{
						s[n++] = c;
					}
					AddAttach(s);
				}
			}
		}

		/// <summary>
		/// 添付ファイルリストのコンテキストメニュー削除
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAttachRemoveClick(object sender, System.EventArgs e)
		{
			// Removes only list entries, never the files on disk; nothing happens in read-only
			// mode.
			if(m_hListAttach.SelectedItems.Count != 0)
			{
				if(m_bEdit)
				{
					foreach(ListViewItem item in m_hListAttach.SelectedItems)
					{
						item.Remove();
					}
					Recalc();
				}
			}
		}

		/// <summary>
		/// ドラッグ・ドロップ
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAttachDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
		{
			//未対応
		}

		/// <summary>
		/// ファイルに関連付けられたアイコンを取得する（取れなければ既定のアイコン）
		/// </summary>
		/// <param name="p_sFile">ファイルのパス</param>
		/// <returns>アイコン</returns>
		private Icon GetIconFromFile(string p_sFile)
		{
			try
			{
				// Falls back to the standard Windows logo icon when no associated icon is returned
				// or the lookup throws, logging a warning in the latter case.
				Icon hIcon = Icon.ExtractAssociatedIcon(p_sFile);
				if(hIcon != null)
				{
					return hIcon;
				}
			}
			catch(Exception e)
			{
				GTrace.TraceWarning(0, "アイコンの取得に失敗しました。{0}", e.Message);
			}
			return SystemIcons.WinLogo;
		}

		/// <summary>
		/// 添付ファイルを関連付けられたプログラムで開く
		/// </summary>
		/// <param name="p_sFile">ファイルのパス</param>
		private void OpenAttachFile(string p_sFile)
		{
			try
			{
				// Starts the file through Process.Start; failures show a warning box instead of
				// propagating.
				System.Diagnostics.Process.Start(p_sFile);
			}
			catch(Exception e)
			{
				MessageBox.Show(String.Format("ファイルを開けませんでした。{0}",e.Message),"GeniusMessenger", MessageBoxButtons.OK,MessageBoxIcon.Warning);
			}
		}

		/// <summary>
		/// 添付ファイルリストのダブルクリック、カーソル下のファイルを開く
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAttachListMouseDoubleClick(object sender, System.Windows.Forms.MouseEventArgs e)
		{
			// Opens only the item under the pointer, so double-clicking empty space does nothing.
			ListViewItem item = m_hListAttach.GetItemAt(e.X, e.Y);
			if(item != null)
			{
				OpenAttachFile(item.SubItems[1].Text);
			}
		}

		/// <summary>
		/// 添付ファイルリストのコンテキストメニュー、開く
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAttachOpenClick(object sender, System.EventArgs e)
		{
			// Opens every selected attachment in turn, each with its own error box on failure.
			foreach(ListViewItem item in m_hListAttach.SelectedItems)
			{
				OpenAttachFile(item.SubItems[1].Text);
			}
		}

		/// <summary>
		/// 添付ファイルリストのコンテキストメニュー、エクスプローラで開く（Windowsのみ）
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnAttachExplorerClick(object sender, System.EventArgs e)
		{
			if(m_hListAttach.SelectedItems.Count == 1)
			{
				try
				{
					// The /select, argument makes Explorer open the containing folder with the
					// file highlighted.
					System.Diagnostics.Process.Start("explorer.exe", "/select," + m_hListAttach.SelectedItems[0].SubItems[1].Text);
				}
				catch(Exception a)
				{
					MessageBox.Show(String.Format("エクスプローラを開けませんでした。{0}",a.Message),"GeniusMessenger", MessageBoxButtons.OK,MessageBoxIcon.Warning);
				}
			}
		}
		
		//
		//リッチテキストのコンテキストメニュ
		//
		/// <summary>
		/// リッチテキストのコンテキストメニュ、元に戻す
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRichUndoClick(object sender, System.EventArgs e)
		{
			if(m_hRichBody != null)	{	m_hRichBody.Undo();										}
		}

		/// <summary>
		/// リッチテキストのコンテキストメニュ、切り取り
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRichCutClick(object sender, System.EventArgs e)
		{
			if(m_hRichBody != null)	{	m_hRichBody.Cut();										}
		}

		/// <summary>
		/// リッチテキストのコンテキストメニュ、コピー
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRichCopyClick(object sender, System.EventArgs e)
		{
			if(m_hRichBody != null) {	m_hRichBody.Copy();										}
		}

		/// <summary>
		/// リッチテキストのコンテキストメニュ、貼り付け
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRichPasteClick(object sender, System.EventArgs e)
		{
			if(m_hRichBody != null)
			{
				// Formats are tried in the order RTF, HTML, plain text, and the first one the
				// clipboard holds as non-empty text is pasted; with none of them nothing happens.
				String s_rtf	= System.Windows.Forms.Clipboard.GetText(System.Windows.Forms.TextDataFormat.Rtf);
				if(s_rtf != null && s_rtf != "")
				{
					m_hRichBody.Paste(System.Windows.Forms.DataFormats.GetFormat(System.Windows.Forms.DataFormats.Rtf));
				}
				else
				{
					String	s_html	= System.Windows.Forms.Clipboard.GetText(System.Windows.Forms.TextDataFormat.Html);
					if(s_html != null && s_html != "")
					{
						m_hRichBody.Paste(System.Windows.Forms.DataFormats.GetFormat(System.Windows.Forms.DataFormats.Html));
					}
					else
					{
						String s_txt  = System.Windows.Forms.Clipboard.GetText(System.Windows.Forms.TextDataFormat.Text);
						if(s_txt != null && s_txt != "")
						{
							m_hRichBody.Paste(System.Windows.Forms.DataFormats.GetFormat(System.Windows.Forms.DataFormats.Text));
						}
					}
				}
			}
		}

		/// <summary>
		/// リッチテキストのコンテキストメニュ、削除
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRichDeleteClick(object sender, System.EventArgs e)
		{
			// Replaces the selection with empty text; with no selection it changes nothing.
			if(m_hRichBody != null)	{	m_hRichBody.SelectedText = "";							}
		}

		/// <summary>
		/// リッチテキストのコンテキストメニュ、すべて選択
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnRichAllSelectClick(object sender, System.EventArgs e)
		{
			if(m_hRichBody != null) {	m_hRichBody.SelectAll();								}
		}

		

		/// <summary>
		/// リッチテキストのコンテキストメニュー
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		
		private void OnRichContextOpening(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Undo follows CanUndo, Cut, Copy and Delete need a non-empty selection, Paste needs
			// RTF, text or HTML on the clipboard; a read-only box then disables every editing
			// item, leaving Copy and Select All.
			if(m_hRichBody != null)
			{
				//まずは逆戻し(Undo)
				if(m_hRichBody.CanUndo)
				{
					toolStripMenuItem7.Enabled = true;								//元に戻す
				}
				else
				{
					toolStripMenuItem7.Enabled = false;								//元に戻す
				}

				//※選択に関連のある項目
				if(m_hRichBody.SelectedText.Length > 0)
				{
					toolStripMenuItem8.Enabled = true;								//切り取り
					toolStripMenuItem9.Enabled = true;								//コピー
					toolStripMenuItem11.Enabled = true;								//削除
				}
				else
				{
					toolStripMenuItem8.Enabled = false;								//切り取り
					toolStripMenuItem9.Enabled = false;								//コピー
					toolStripMenuItem11.Enabled = false;							//削除
				}

				//貼り付け
				if(m_hRichBody.CanPaste(System.Windows.Forms.DataFormats.GetFormat(System.Windows.Forms.DataFormats.Rtf))
					||	m_hRichBody.CanPaste(System.Windows.Forms.DataFormats.GetFormat(System.Windows.Forms.DataFormats.Text))
					||	m_hRichBody.CanPaste(System.Windows.Forms.DataFormats.GetFormat(System.Windows.Forms.DataFormats.Html)))
				{
					toolStripMenuItem10.Enabled = true;
				}
				else
				{
					toolStripMenuItem10.Enabled = false;
				}

				//リードオンリーの場合は何もだめ・・すべて選択を除く。
				if(m_hRichBody.ReadOnly)
				{
					toolStripMenuItem7.Enabled = false;								//元に戻す
					toolStripMenuItem8.Enabled = false;								//切り取り
					toolStripMenuItem10.Enabled = false;							//貼り付け
					toolStripMenuItem11.Enabled = false;							//削除
				}

				//すべて選択
				toolStripMenuItem12.Enabled = true;
			}
		}
		
		/// <summary>
		/// パスワードを入れてリターンキーを押されたときのキーイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnPassKeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			if(e.KeyCode == Keys.Return)
			{
				// Focus moves to the label before the delegate runs, taking it out of the password
				// box; the text is passed as typed and the box is not cleared.
				label1.Focus();
				hPassTextEnter(m_hPassText.Text);
			}
		}

		/// <summary>
		/// インスタンスの破壊
		/// </summary>
		/// <param name="b"></param>
		protected override void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool b)
		{
			// With b true the body controls and the component container are disposed, and the base
			// disposal runs in finally even if that cleanup throws; with false only the base runs.
			if(b)
			{
				try
				{
					CleanupControls();
					if(components != null)
					{
						components.Dispose();
					}
				}
				finally
				{
					base.Dispose (true);
				}
			}
			else
			{
				base.Dispose (false);
			}
		}
	}
}
