/*
 * Provides a tab strip panel whose pages each hold a GMsgEditHome editor and which can show close
 * and clear buttons. Insert and remove calls on the page collection reach this control through its
 * Inserted, Removing and Removed events, which add or remove page controls, keep a parallel list
 * of tab rectangles the same length as the page list, and move the selection. Recalc places a
 * 24-pixel strip at the top or bottom (or hides it), sizes the tabs from their measured titles,
 * gives every page control the same bounds and places the buttons; OnPaint then draws borders and
 * tabs from those rectangles. Changing the selection hides the old page's control, shows the new
 * one and raises TabPageChange. SetButton must run before ImageListTabButtons is assigned, or the
 * button images are not applied.
 */
using System;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Collections;


using GMessageLib;

namespace GMessageLib
{
	/// <summary>
	/// Tab用ユーザコントロール
	/// </summary>
	public class GTabCtrl : Panel
	{
		// Tabの位置情報計算の定数
		const int	c_m_nBorderTop = 1;
		const int	c_m_nBorderLeft = 1;
		const int	c_m_nBorderBottom = 0;
		const int	c_m_nBorderRight = 2;
		const int	c_m_nImgGapTop = 3;
		const int	c_m_nImgGapLeft = 2;
		const int	c_m_nImgGapBottom = 1;
		const int	c_m_nImgGapRight = 1;
		const int	c_m_nTextOffset = 2;
		const int	c_m_nTextGapLeft = 1;
		const int	c_m_nTabsGapBottom = 3;
		const int	c_m_nButtonOffset = 2;
		const int	c_m_nTabareaStartInsert = 0;
		const int	c_m_nImgHeight = 16;
		const int	c_m_nImgWidth = 16;
		const int	c_m_nTabareaEndInsert = 5;
		const int	c_m_nButtonGap = 3;
		const int	c_m_nButtonWidth = 14;
		const int	c_m_nButtonHeight = 14;
		/// <summary>
		/// ボタン等の表示色に関する定数
		/// </summary>
		static Color s_m_colBackLight = ControlPaint.Light( SystemColors.Control );
		static Color s_m_colBackLightLight = ControlPaint.LightLight(SystemColors.Control );
		static Color s_m_colBackDark = ControlPaint.Dark( SystemColors.Control );
		static Color s_m_colBackDarkDark = ControlPaint.DarkDark( SystemColors.Control );
        /// <summary>
		/// 表示設定変更用のイベント発行コードの定義
		/// </summary>
		public delegate void CtrlPageHandler(GTabPage sender, int nindex);
		// イベント発行コード
		private CtrlPageHandler m_hTabPageChange;
		public virtual event CtrlPageHandler TabPageChange
		{
			add	{m_hTabPageChange = (CtrlPageHandler)System.Delegate.Combine(m_hTabPageChange, value);	}
			remove	{m_hTabPageChange = (CtrlPageHandler)System.Delegate.Remove(m_hTabPageChange, value);	}
		}
		
		/// <summary>
		/// このコントロール用イベント発行メソッド
		/// イベント発行コードから発行元のコントロール情報取得
		/// </summary>
		/// <param name="value0">選択されたページ</param>
		/// <param name="value1">選択されたページのインデックス</param>
		protected virtual void raise_TabPageChange(GTabPage value0, int value1)
		{
			// The handler is copied to a local so a handler removed between the null check and the
			// call cannot leave a null delegate to invoke.
			CtrlPageHandler p_Handler = m_hTabPageChange;
			if (p_Handler != null)
				p_Handler(value0, value1);
		}
		/// <summary>
		/// Tabs before m_nStartPage are parked here: the rectangle is off screen and has zero size,
		/// so Rectangle.Contains is false for it and OnMouseDown can never hit such a tab.
		/// </summary>
		static Rectangle s_m_stRecNullPos = new Rectangle(-999, -999, 0, 0);
		/// <summary>
		/// Holds one boxed Rectangle per page at the same index as m_hTabPages. OnInsertedPage
		/// appends an entry and OnRemovedPage removes one, so the two lists stay the same length,
		/// which RecalcTabs, DrawTab and OnMouseDown rely on when they index by page.
		/// </summary>
		ArrayList	m_hArrayListTabRects;
		GTabButton	m_hButtonClose;
		GTabButton	m_hButtonAdd;
		GTabButton	m_hButtonTextAdd;
		GTabButton	m_hButtonClear;
		GTabPageCollection	m_hTabPages;
		
		/// <summary>
		/// Index of the selected page, or -1 when no page is selected.
		/// </summary>
		int m_nPageSelected;
		
		/// <summary>
		/// Strip rectangle in client coordinates; it is empty when TabHide is set, and
		/// RecalcButtons positions the buttons from it.
		/// </summary>
		Rectangle	m_stRecTabsArea;
		Rectangle	m_stRecPageArea;
		/// <summary>
		/// Copy of the page area that Recalc uses to derive the inset bounds of each page control.
		/// </summary>
		Rectangle	m_stRecPage;
		
		bool		m_bTabHide;
		bool		m_bTabTop;
		/// <summary>
		/// Starts true so that the first OnPaint runs Recalc; Recalc clears it.
		/// </summary>
		bool		m_bRecalc;
		
		/// <summary>
		/// Both are set by RecalcTabs to the Y of the tab row.
		/// </summary>
		int m_nTopYPos;
		int m_nBottomYPos;
		/// <summary>
		/// Index of the first page given a real tab slot; it is -1 until the first page is inserted
		/// and 0 after that.
		/// </summary>
		int m_nStartPage;
		
		ImageList	m_hImgListTabButtons;
        ImageList	m_hImgListTab;

        /// <summary>
        /// Becomes true in SetButton; until then the button fields are null, and Recalc and
        /// ImageListTabButtons skip them.
        /// </summary>
        bool		m_bHasButton;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public GTabCtrl()
		{
			// If any step below throws, the finally block disposes the base panel, so a partly
			// built control releases its resources before the exception propagates.
			bool bCreated = false;
            try
            {
				// With UserPaint, AllPaintingInWmPaint and DoubleBuffer, all drawing happens in
				// OnPaint into an off-screen buffer; the empty OnPaintBackground completes this.
				SetStyle(ControlStyles.UserPaint |
					ControlStyles.AllPaintingInWmPaint |
					ControlStyles.DoubleBuffer, true);

				m_hTabPages = new GTabPageCollection();
				m_hArrayListTabRects = new ArrayList();

				// Because these handlers are attached here, any Insert or Remove on TabPages,
				// including one made by outside code, keeps Controls, the rectangle list and the
				// selection in step.
				m_hTabPages.Inserted += new CollectionChange(OnInsertedPage);
				m_hTabPages.Removing += new CollectionChange(OnRemovingPage);
				m_hTabPages.Removed += new CollectionChange(OnRemovedPage);
			
				m_nPageSelected = -1;
				m_bTabHide = false;
				m_bTabTop = true;
				m_bRecalc = true;
				m_nStartPage = -1;
			
				m_hImgListTab = null;
				m_hImgListTabButtons = null;
			
				m_hButtonClose = null;
				m_hButtonAdd = null;
				m_hButtonTextAdd = null;
				m_hButtonClear = null;
			
				m_bHasButton = false;

				bCreated = true;
			}
			finally
			{
                if (!bCreated)
                    base.Dispose(true);
			}
		}

		/// <summary>
		/// Releases the close and clear buttons and the page collection; only Dispose(true) calls
		/// it.
		/// </summary>
		private void ExecDispose()
		{
			if(m_hButtonClose != null) m_hButtonClose.Dispose();
			if(m_hButtonClear != null) m_hButtonClear.Dispose();
			// The collection is disposed only if it implements IDisposable, so this works
			// whichever way the collection type is defined.
			if(m_hTabPages != null) if (m_hTabPages is IDisposable) (m_hTabPages as IDisposable).Dispose();
		}
		/// <summary>
		/// 選択状態プロパティ
		/// </summary>
		public int SelectedIndex
		{
			get	{	return m_nPageSelected; }
			set
			{
				// Values outside 0..Count-1, including -1, are ignored without error, so this
				// setter cannot clear the selection.
				if ((value >= 0) && (value < m_hTabPages.Count))
				{
					if (m_nPageSelected != value)
					{
						GTabPage p_pageOld = null;
						GTabPage p_pageNew = null;
						if (m_nPageSelected != -1)
							p_pageOld = m_hTabPages[m_nPageSelected];
						if (value != -1)
							p_pageNew = m_hTabPages[value];
						
						// The field is updated before Selectpage raises TabPageChange, so a
						// handler that reads SelectedIndex already sees the new index.
						m_nPageSelected = value;
						
						if (p_pageOld != null)
							DeSelectpage(p_pageOld);
						if (p_pageNew != null)
							Selectpage(p_pageNew);
						this.Invalidate();
					}
				}
			}
		}

		/// <summary>
		/// TabPageアクセスプロパティ
		/// </summary>
		public GTabPageCollection TabPages
		{
			get	{	return m_hTabPages;	}
		}
		
		/// <summary>
		/// TabHideプロパティ
		/// </summary>
		public bool TabHide
		{
			get	{	return m_bTabHide;	}
			// Setting this does not relayout or repaint; the change appears after the next Recalc
			// (resize, page add or remove, or the first paint).
			set	{	m_bTabHide = value;	}
		}
		/// <summary>
		/// TabTopプロパティ
		/// </summary>
		public bool TabTop
		{
			get	{	return m_bTabTop;	}
			// Like TabHide, this takes effect only at the next Recalc.
			set	{	m_bTabTop = value;	}
		}

		/// <summary>
		/// Tabボタンイメージリストプロパティ
		/// </summary>
		public ImageList ImageListTabButtons
		{
			set 
			{
                // Without SetButton the button fields are null, so the value is dropped and the
                // getter keeps returning the old list. Image 1 goes to the close button and image
                // 3 to the clear button.
                if (m_bHasButton)
                {
                    m_hImgListTabButtons = value;
                    m_hButtonClose.ImgList = value;
                    m_hButtonClose.ImgIndex = 1;
                    m_hButtonClear.ImgList = m_hImgListTabButtons;
                    m_hButtonClear.ImgIndex = 3;
                }
			}
			get	{	return m_hImgListTabButtons;	}
		}
		/// <summary>
		/// Tab用イメージリストプロパティ
		/// </summary>
		public ImageList ImageListTab
		{
			set 
			{
				// AddTabPage copies this list into each new page, so only pages created after the
				// assignment use it.
				m_hImgListTab = value;
			}
			get	{	return m_hImgListTab;	}
		}

		/// <summary>
		/// ページ追加メソッド
		/// </summary>
		/// <param name="p_nBodyType">本文種別</param>
		public void AddTabPage(GMsgEditHome.GMsgEditBodyType p_nBodyType)
		{
			GTabPage p_pageAdd;
			string p_sMail;
			// Html gives the title "HTML" and Rich gives "RICH"; any other body type falls to
			// "TEXT".
			switch (p_nBodyType)
			{
				case (GMsgEditHome.GMsgEditBodyType.Html):
					p_sMail = "HTML";
					break;
				case (GMsgEditHome.GMsgEditBodyType.Rich):
					p_sMail = "RICH";
					break;
				default:
					p_sMail = "TEXT";
					break;
			}
			p_pageAdd = new GTabPage(p_sMail);
			p_pageAdd.ImgList = m_hImgListTab;
			// Index 0 only marks that the page should draw an image; DrawTab picks the actual
			// image from the editor's body type.
			p_pageAdd.ImgIndex = 0;

			GMsgEditHome p_ctrlTemp = new GMsgEditHome(p_nBodyType);
			p_ctrlTemp.BorderStyle = BorderStyle.None;
			// When a page is selected, the new editor starts with a copy of that editor's
			// SelectedIndexArray. A new ArrayList is built so the two pages do not share one list
			// object.
			if (m_nPageSelected != -1)
			{
				ArrayList p_OldArray = (TabPages[m_nPageSelected].Ctrl as GMsgEditHome).SelectedIndexArray;
				ArrayList p_NewArray = new System.Collections.ArrayList();
				foreach (string p_sIndex in p_OldArray)
					p_NewArray.Add(p_sIndex);
				p_ctrlTemp.SelectedIndexArray = p_NewArray;
			}
			p_pageAdd.Ctrl = p_ctrlTemp;

			// Insert at the end fires Inserted, so OnInsertedPage adds the control (hidden) and a
			// rectangle slot; setting SelectedIndex then shows the page and raises TabPageChange.
			TabPages.Insert(TabPages.Count, p_pageAdd);
			SelectedIndex = TabPages.Count - 1;

			// Recalc sizes the new page control and the tabs, which the insert handler does not
			// do.
			Recalc();
			this.Invalidate();
		}
		
		/// <summary>
		/// タブ内ページにボタン追加メソッド
		/// </summary>
		public void SetButton()
		{
			// Creates the close and clear buttons, wires their ButtonUp events and adds them as
			// child controls; RecalcButtons sets their positions on the next Recalc.
			m_hButtonClose = new GTabButton("タブを閉じる");
			m_hButtonClear = new GTabButton("テキストクリア");

			m_hButtonClose.ButtonUp += new GTabButton.TabButtonUpHandler(OnCloseButtonUp);
			m_hButtonClear.ButtonUp += new GTabButton.TabButtonUpHandler(OnTabClearButtonUp);
			
			this.Controls.Add(m_hButtonClose);
			this.Controls.Add(m_hButtonClear);
			
			m_bHasButton = true;
		}

		/// <summary>
		/// テキスト挿入メソッド
		/// </summary>
		/// <param name="sText">挿入テキスト</param>
		public void InsertText(string sText)
		{
			// Does nothing when no page is selected.
			int p_nPageSelected = m_nPageSelected;
			if (p_nPageSelected >= 0)
			{
				(TabPages[p_nPageSelected].Ctrl as GMsgEditHome).InsertText(sText);				
			}
		}


		/// <summary>
		/// テキストクリアメソッド
		/// </summary>
		public void ClearText()
		{
			// Clears the body of the selected page's editor whenever at least one page exists.
			if (TabPages.Count >= 1)
			{
				(TabPages[m_nPageSelected].Ctrl as GMsgEditHome).ClearBody();				
			}

		}


		/// <summary>
		/// 添付ファイル追加メソッド
		/// </summary>
		/// <param name="p_hArrayAttach">添付ファイルフルパス名配列</param>
		public bool AddAttach(string[] p_hArrayAttach)
		{
			// Returns true when no page is selected; otherwise it returns the result of the
			// selected editor's AddAttach.
			if (m_nPageSelected < 0)
				return true;
			return (TabPages[m_nPageSelected].Ctrl as GMsgEditHome).AddAttach(p_hArrayAttach);
		}

				
		/// <summary>
		/// 指定パネルを選択状態にするメソッド
		/// </summary>
		/// <param name="page">コントロールページ</param>
		protected void Selectpage(GTabPage page)
		{
			// Shows the page control and marks it selected, which makes DrawTab fill the tab white
			// and GetTabPageSpace measure the title in bold; it then raises TabPageChange with the
			// page's index. Exceptions from handlers are swallowed so a failing listener cannot
			// break the selection change.
			page.Ctrl.Show();
			page.Selected = true;
			//外部通知
			try
			{
				raise_TabPageChange(page, m_hTabPages.IndexOf(page));
			}
			catch(Exception)
			{
			}
		}
		/// <summary>
		/// 指定パネルを非表示にするメソッド
		/// </summary>
		/// <param name="page">コントロールページ</param>
		protected void DeSelectpage(GTabPage page)
		{
			// Hides the control and clears Selected, but leaves m_nPageSelected alone; callers
			// update it.
			page.Ctrl.Hide();
			page.Selected = false;
		}

		/// <summary>
		/// 各表示オブジェクトの位置を再算出するメソッド
		/// </summary>
		protected void Recalc()
		{
			int p_nHeight;
			Rectangle	p_stRecPos;
			
			// There are three layouts: the page fills the control, or a 24-pixel strip sits on top
			// or at the bottom. For example, at Height 300 with tabs on top the strip is
			// (0,0,W,24) and the page area is (0,24,W,276).
			if (m_bTabHide)
			{
				m_stRecPageArea = new Rectangle(0, 0, Width, Height);
				m_stRecTabsArea = new Rectangle(0, 0, 0, 0);
			}
			else if (m_bTabTop)
			{
				m_stRecPageArea = new Rectangle(0, 24, Width, Height - 24);
				m_stRecTabsArea = new Rectangle(0, 0, Width, 24);
			}
			else
			{
				m_stRecTabsArea = new Rectangle(0, Height - 24, Width, 24);
				m_stRecPageArea = new Rectangle(0, 0, Width, Height - 24);
			}

			if (!m_bTabHide)
			{
				if (m_hTabPages.Count > 0)
				{
					p_stRecPos = new Rectangle();
					if (m_bTabTop)
					{
						// Each tab row is 20 pixels high and starts 21 above the strip bottom (y=3
						// on top) or 1 below the strip top at the bottom. The starting width of 3
						// is the base that RecalcTabs widens.
						p_stRecPos = new Rectangle(0, m_stRecTabsArea.Bottom - 21, 3, 20);
					}
					else
					{
						p_stRecPos = new Rectangle(0, m_stRecTabsArea.Top + 1, 3, 20);
					}
					
					int p_nLeftX = m_stRecTabsArea.Left;
					// The right edge reserves 5 pixels plus two button slots of 17 (gap 3 + width
					// 14) each, even when no buttons exist. For example, W=400 gives 400-5-34=361
					// pixels for tabs.
					int p_nRightX = m_stRecTabsArea.Right - c_m_nTabareaEndInsert;
					p_nRightX = p_nRightX - ((2) * (c_m_nButtonGap + c_m_nButtonWidth));
					int p_nXWidth = p_nRightX - p_nLeftX;
					RecalcTabs(p_nXWidth, p_nLeftX, p_stRecPos);
				}
			}
			
			m_stRecPage = m_stRecPageArea;
			p_nHeight = 0;
			if (m_bTabHide)
			{
				p_nHeight = 1;
			}
			// Page controls are inset by 1 pixel at the left and right and 1 at the bottom; with
			// the strip hidden they also move down 1 pixel below the top frame line. For example,
			// tabs on top with W=400 and H=300 give bounds (1,24,398,275).
			Point p_Point = new Point(m_stRecPage.Left + 1, m_stRecPage.Top + p_nHeight);
			Size p_Size = new Size(m_stRecPage.Width - 2, m_stRecPage.Height - p_nHeight - 1);
			
			foreach(GTabPage p_pageTemp in m_hTabPages)
			{
				// Every page control gets the same bounds; only the selected one is visible.
				p_pageTemp.Ctrl.SetBounds(p_Point.X, p_Point.Y, p_Size.Width, p_Size.Height);
			}
			
			if (m_bHasButton)
			{
				RecalcButtons();
			}
			m_bRecalc = false;
		}
		
		/// <summary>
		/// Tabの位置を再算出するメソッド
		/// </summary>
		/// <param name="xWidth">横幅</param>
		/// <param name="xStart">横開始位置</param>
		/// <param name="tabPosition">Tab位置</param>
		protected void RecalcTabs(int xWidth, int xStart, Rectangle tabPosition)
		{
			// The Graphics object is used only to measure titles in GetTabPageSpace and is
			// disposed after the width loop.
			Graphics p_Graphics = CreateGraphics();
			m_nBottomYPos = m_nTopYPos = tabPosition.Top;
		
			int p_nIndex;
			for(p_nIndex = 0; p_nIndex < m_hTabPages.Count; p_nIndex++)
			{
				// First pass: each page gets either the parked rectangle or the base tab
				// rectangle, so every entry is rewritten by index and stale values from earlier
				// layouts are cleared.
				if (p_nIndex < m_nStartPage)
				{
					m_hArrayListTabRects[p_nIndex] = s_m_stRecNullPos;
				}
				else
				{
					m_hArrayListTabRects[p_nIndex] = tabPosition;
				}
			}
			
			// What remains is the spare width after each tab's base width plus a 1-pixel gap. For
			// example, 361 pixels with 3 pages leaves 361-3*4=349.
			xWidth -= m_hTabPages.Count * (tabPosition.Width + 1);
			if (xWidth != 0)
			{
				ArrayList p_ListAdjusted = new ArrayList();
				for(p_nIndex = m_nStartPage; p_nIndex < m_hTabPages.Count; p_nIndex++)
				{
					p_ListAdjusted.Add(m_hTabPages[p_nIndex]);
				}
				int p_nCounter;
				do
				{
					ArrayList p_ListTemp = p_ListAdjusted;
					p_ListAdjusted = new ArrayList();
					// Each round, every tab still wanting space may take at most the remaining
					// spare divided by the total page count. With 349 and 3 pages the share is
					// 116: a tab that measures 60 takes 57 and reaches width 60, while a tab that
					// measures 200 wants 197, takes 116 and is queued for the next round.
					p_nCounter = xWidth / m_hTabPages.Count;
					foreach(GTabPage p_tabpage in p_ListTemp)
					{
						int index = m_hTabPages.IndexOf(p_tabpage);
						Rectangle p_rect1 = (Rectangle)m_hArrayListTabRects[index];
						int	p_nNeededSpace = GetTabPageSpace(p_Graphics, p_tabpage) - p_rect1.Width;
						if (p_nNeededSpace > p_nCounter)
						{
							p_nNeededSpace = p_nCounter;
							p_ListAdjusted.Add(p_tabpage);
						}
						p_rect1.Width += p_nNeededSpace;
						m_hArrayListTabRects[index] = p_rect1;
						xWidth -= p_nNeededSpace;
					}
				}
				while ((p_ListAdjusted.Count > 0) && (p_nCounter > 0) && (xWidth > 0));
			}
			p_Graphics.Dispose();
			// Tabs are laid out left to right from xStart with a 1-pixel gap. For example, widths
			// 60 and 119 starting at 0 give X positions 0 and 61.
			for(p_nIndex = m_nStartPage; p_nIndex < m_hTabPages.Count; p_nIndex++)
			{
				Rectangle p_rect1 = (Rectangle)m_hArrayListTabRects[p_nIndex];
				p_rect1.X = xStart;
				m_hArrayListTabRects[p_nIndex] = p_rect1;
				xStart = ((p_rect1.Width + xStart) + 1);
			}
		}
		/// <summary>
		/// ボタンの位置を再算出するメソッド
		/// </summary>
		protected void RecalcButtons()
		{
			int p_nRightPos;
			int p_nHeightPos;
			// The buttons are centred vertically in the strip and nudged down 2: (24-14)/2+2=7.
			// With W=400 the close button's X is 400-14-3=383.
			p_nHeightPos = (m_stRecTabsArea.Height - c_m_nButtonHeight) / 2 + 2;
			p_nRightPos = m_stRecTabsArea.Right - c_m_nButtonWidth - c_m_nButtonGap;

			Point p_Location;
			p_Location = new Point(p_nRightPos, m_stRecTabsArea.Top + p_nHeightPos);
			m_hButtonClose.Location = p_Location;

			int p_nTextPos;
			// The clear button sits one slot (14+3) to the left of the close button, at 366 in the
			// example above.
			p_nTextPos = p_nRightPos - c_m_nButtonWidth - c_m_nButtonGap;
			p_Location = new Point(p_nTextPos, m_stRecTabsArea.Top + p_nHeightPos);
			m_hButtonClear.Location = p_Location;
		}
		
		/// <summary>
		/// 外部colorの表示メソッド
		/// </summary>
		/// <param name="g">グラフィックオブジェクト</param>
		protected void DrawOuterBorders(Graphics g)
		{
			// Because OnPaintBackground is empty, this fill is what paints the background:
			// BaseColor for the strip and white for the page area.
			SolidBrush p_Brush = null;
			SolidBrush p_Brush1 = null;
            Color g_colourLowlight = Color.White;
			try
			{
				p_Brush = new SolidBrush(GColorMan.BaseColor);
				g.FillRectangle(p_Brush, m_stRecTabsArea);
				p_Brush1 = new SolidBrush(g_colourLowlight);
				// The nested try blocks dispose each brush even if a later fill throws.
				try
				{
					g.FillRectangle(p_Brush1, m_stRecPageArea);
				}
				finally
				{
					p_Brush1.Dispose();
				}
			}
			finally
			{
				p_Brush.Dispose();
			}
		}
		
		
		/// <summary>
		/// 内部colorの表示メソッド
		/// </summary>
		/// <param name="g">グラフィックオブジェクト</param>
		protected void DrawInnerBorders(Graphics g)
		{
			Pen p_Pen = null;
			LinearGradientBrush p_Brush = null;
			SolidBrush p_Brush1 = null;
			Color p_COLOR_Light = GColorMan.BaseColor;
			Color p_COLOR_Dark = SystemColors.ControlDark;
			Color p_COLOR_FaceLight = GColorMan.CaptionColor2;
			// With the strip hidden, a 1-pixel frame is drawn round the whole control with a
			// vertical (90°) gradient from CaptionColor2 to ControlDark spanning the full height,
			// so the side lines shade from top to bottom.
			if (m_bTabHide)
			{
				
				Rectangle rectangle = new Rectangle(-1, -1, (this.Width + 1), (this.Height + 1));
				p_Brush = new LinearGradientBrush(rectangle, p_COLOR_FaceLight, p_COLOR_Dark, 90f);
				try
				{
					g.FillRectangle(p_Brush, 0, 0, (this.Width), 1);
					g.FillRectangle(p_Brush, 0, 0, 1, (this.Height - 1));
					g.FillRectangle(p_Brush, (this.Width - 1), 0, 1, (this.Height - 1));
					g.FillRectangle(p_Brush, 0, (this.Height - 1), (this.Width), 1);
				}
				finally
				{
					p_Brush.Dispose();
				}
				return;
			}
			// With the strip shown, a BaseColor line runs along the strip's bottom edge and a
			// ControlDark outline encloses the page area. That outline runs from the strip bottom
			// down to Height-1 when tabs are on top, and from 0 down to the strip top when they
			// are at the bottom.
			p_Brush1 = new SolidBrush(p_COLOR_Light);
			try
			{
				g.FillRectangle(p_Brush1, 0, (m_stRecTabsArea.Bottom - 1), (m_stRecTabsArea.Width), 1);
				p_Pen = new Pen(p_COLOR_Dark);
				try
				{
					if (m_bTabTop)
					{
						g.FillRectangle(p_Brush1, 0, (m_stRecTabsArea.Bottom - 1), (m_stRecTabsArea.Width), 1);
						g.DrawLine(p_Pen, 0, (this.Height - 1), 0, ((m_stRecTabsArea.Bottom) - 1));
						g.DrawLine(p_Pen, 0, ((m_stRecTabsArea.Bottom) - 1), (this.Width - 1), ((m_stRecTabsArea.Bottom) - 1));
						g.DrawLine(p_Pen, (this.Width - 1), ((m_stRecTabsArea.Bottom) - 1), (this.Width - 1), (this.Height - 1));
						g.DrawLine(p_Pen, (this.Width - 1), (this.Height - 1), 0, (this.Height - 1));
						g.DrawLine(p_Pen, 0, ((m_stRecTabsArea.Bottom) - 1), (m_stRecTabsArea.Width), ((m_stRecTabsArea.Bottom) - 1));
					}
					else
					{
						g.FillRectangle(p_Brush1, 0, ((m_stRecTabsArea.Bottom) - 2), (m_stRecTabsArea.Width), 2);
						g.DrawLine(p_Pen, 0, m_stRecTabsArea.Top, 0, 0);
						g.DrawLine(p_Pen, 0, 0, (this.Width - 1), 0);
						g.DrawLine(p_Pen, (this.Width - 1), 0, (this.Width - 1), m_stRecTabsArea.Top);
						g.DrawLine(p_Pen, (this.Width - 1), m_stRecTabsArea.Top, 0, m_stRecTabsArea.Top);
						g.DrawLine(p_Pen, 0, m_stRecTabsArea.Top, (m_stRecTabsArea.Width), m_stRecTabsArea.Top);
					}
				}
				finally
				{
					p_Pen.Dispose();
				}
			}
			finally
			{
				p_Brush1.Dispose();
			}
		}
		
		/// <summary>
		/// tabの表示メソッド
		/// </summary>
		/// <param name="g">グラフィックオブジェクト</param>
		/// <param name="page">tabページ</param>
		protected void DrawTab(Graphics g, GTabPage page)
		{
			int p_nTabContentLeft;
			SolidBrush p_Brush = null;
			Pen p_Pen = null;
			Pen p_Pen1 = null;
			Pen p_Pen2 = null;
			StringFormat p_StringFormat = null;
			SolidBrush p_Brush1 = null;
			// The tab's rectangle comes from the parallel list by the page's current index.
			Rectangle p_TabPosRec = (Rectangle)m_hArrayListTabRects[m_hTabPages.IndexOf(page)];
			Color DefShadowColor = SystemColors.ControlDark;
			Color DefDarkShadowColor = GColorMan.SepDarkColor;
			Color DefLightColor = Color.White;
			Color p_Fill = GColorMan.BaseColor;
			// A selected tab is filled white to match the page area, so it looks joined to the
			// page.
			if (page.Selected)
			{
				p_Fill = Color.White;
			}
			
			bool p_bNotShow;
			Bitmap	p_ImageTemp;
  			try
			{
				p_Pen = new Pen(DefShadowColor);
				p_Pen2 = new Pen(DefDarkShadowColor);
				p_Pen1 = new Pen(DefLightColor);
				Rectangle p_FillRec = p_TabPosRec;
				// The fill is inset 1 pixel at the left and made 1 narrower, then shifted 1 pixel
				// toward the page (down on top, up at the bottom) so it covers the seam line drawn
				// by DrawInnerBorders.
				p_FillRec.X++;
				p_FillRec.Width -= 1;
				if (page.Selected)
				{
					p_Brush = new SolidBrush(p_Fill);
					try
					{
						if (m_bTabTop)
						{
							p_FillRec.Y++;
							g.FillRectangle(p_Brush, p_FillRec);
							// The outline draws the two sides and 2-pixel corner diagonals and
							// leaves the edge facing the page open.
							g.DrawLine(p_Pen, p_TabPosRec.Left, p_TabPosRec.Bottom, p_TabPosRec.Left, p_TabPosRec.Top + 2);
							g.DrawLine(p_Pen, p_TabPosRec.Left, p_TabPosRec.Top + 2, p_TabPosRec.Left + 2, p_TabPosRec.Top);
							g.DrawLine(p_Pen, p_TabPosRec.Right, p_TabPosRec.Bottom, p_TabPosRec.Right, p_TabPosRec.Top + 2);
							g.DrawLine(p_Pen, p_TabPosRec.Right, p_TabPosRec.Top + 2, p_TabPosRec.Right - 2, p_TabPosRec.Top);
							g.DrawLine(p_Pen, p_TabPosRec.Left + 2, p_TabPosRec.Top, p_TabPosRec.Right - 2, p_TabPosRec.Top);
						}
						else
						{
							p_FillRec.Y--;
							g.FillRectangle(p_Brush, p_FillRec);
							g.DrawLine(p_Pen, p_TabPosRec.Left, p_TabPosRec.Top - 1, p_TabPosRec.Left, p_TabPosRec.Bottom - 2);
							g.DrawLine(p_Pen, p_TabPosRec.Left, p_TabPosRec.Bottom - 2, p_TabPosRec.Left + 2, p_TabPosRec.Bottom);
							g.DrawLine(p_Pen, p_TabPosRec.Right, p_TabPosRec.Top - 1, p_TabPosRec.Right, p_TabPosRec.Bottom - 2);
							g.DrawLine(p_Pen, p_TabPosRec.Right, p_TabPosRec.Bottom - 2, p_TabPosRec.Right - 2, p_TabPosRec.Bottom);
							g.DrawLine(p_Pen, p_TabPosRec.Left + 2, p_TabPosRec.Bottom, p_TabPosRec.Right - 2, p_TabPosRec.Bottom);
						}
					}
					finally
					{
						p_Brush.Dispose();
					}
				}
				else
				{
					// An unselected tab draws only a separator (dark, then light) at its right
					// edge. The separator is skipped when the next tab is selected, because that
					// tab's outline marks the edge, and it is also skipped for the last tab, since
					// no next tab exists.
					p_bNotShow = false;
					int p_nIndex = m_hTabPages.IndexOf(page);
					if (p_nIndex < (m_hTabPages.Count - 1))
					{
						if (!m_hTabPages[p_nIndex + 1].Selected)
						{
							p_bNotShow = true;
						}
					}
					if (p_bNotShow)
					{
						g.DrawLine(p_Pen2, p_TabPosRec.Right - 1, p_TabPosRec.Top + 2, p_TabPosRec.Right - 1, p_TabPosRec.Bottom - 4);
						g.DrawLine(p_Pen1, p_TabPosRec.Right, p_TabPosRec.Top + 3, p_TabPosRec.Right, p_TabPosRec.Bottom - 3);
					}
				}
				
				// Content may span from Left+1 to Right-2; each element below is drawn only if it
				// still fits.
				p_nTabContentLeft = p_TabPosRec.Left + 1;
				int p_nTabContentRight = p_TabPosRec.Right - 2;
				if (p_nTabContentLeft < p_nTabContentRight)
				{
					if (page.ImgIndex != -1 && page.ImgList != null)
					{
						// The image follows the editor's body type (Text uses image 2, Rich image
						// 1, others image 0); ImgIndex matters only through the -1 check above.
						switch ((page.Ctrl as GMsgEditHome).BodyType)
						{
								case GMsgEditHome.GMsgEditBodyType.Text:
								{
									p_ImageTemp = (Bitmap)page.ImgList.Images[2];
									break;
								}
								case GMsgEditHome.GMsgEditBodyType.Rich:
								{
									p_ImageTemp = (Bitmap)page.ImgList.Images[1];
									break;
								}
								default:
									p_ImageTemp = (Bitmap)page.ImgList.Images[0];
									break;
						}
					
						// The 16x16 image is drawn only if it fits after a 2-pixel gap; the
						// content start then moves past it by 17.
						if ((p_nTabContentLeft + c_m_nImgGapLeft) <= p_nTabContentRight)
						{
							p_nTabContentLeft += c_m_nImgGapLeft;
							int p_nY = p_TabPosRec.Top + c_m_nImgGapTop;
							if ((p_nTabContentLeft + c_m_nImgWidth) <= p_nTabContentRight)
							{
								Rectangle p_r = new Rectangle(p_nTabContentLeft, p_nY, c_m_nImgWidth, c_m_nImgHeight);
								g.DrawImage(p_ImageTemp, p_r);
								p_nTabContentLeft += 17;
							}
						}
					}
					p_StringFormat = new StringFormat();
					try
					{
						// Titles stay on one line, are centred and are trimmed with an ellipsis,
						// and '&' is shown as an underlined hotkey prefix.
						p_StringFormat.FormatFlags = StringFormatFlags.NoWrap | StringFormatFlags.NoClip;
						p_StringFormat.Trimming = StringTrimming.EllipsisCharacter;
						p_StringFormat.Alignment = StringAlignment.Center;
						p_StringFormat.HotkeyPrefix = HotkeyPrefix.Show;
						
						// The text box runs from Top+5 to Bottom-1 of the tab and starts 1 pixel
						// right of the image.
						int p_nTextYPos = p_TabPosRec.Top + 3;
						int p_nTextBottom = p_TabPosRec.Bottom - 1;
						p_nTextYPos += 2;
						p_nTabContentLeft++;
						if (p_nTabContentLeft < p_nTabContentRight)
						{
							Rectangle rectangle = new Rectangle(p_nTabContentLeft, p_nTextYPos, (p_nTabContentRight - p_nTabContentLeft), (p_nTextBottom - p_nTextYPos));
							Color p_Colortemp;
							// The selected tab uses the control's ForeColor; the others use gray.
							if (page.Selected)
							{
								p_Colortemp =  this.ForeColor;
							}
							else
							{
								p_Colortemp =  Color.Gray;
							}							
							p_Brush1 = new SolidBrush(p_Colortemp);
							try
							{
								g.DrawString(page.Title, this.Font, p_Brush1, rectangle, p_StringFormat);
							}
							finally
							{
								p_Brush1.Dispose();
							}
						}
					}
					finally
					{
						p_StringFormat.Dispose();
					}
				}
			}
			finally
			{
				p_Pen.Dispose();
				p_Pen2.Dispose();
				p_Pen1.Dispose();
			}
		}
		
		/// <summary>
		/// 文字列幅取得メソッド
		/// </summary>
		/// <param name="g">グラフィックオブジェクト</param>
		/// <param name="page">tabページ</param>
		protected int GetTabPageSpace(Graphics g, GTabPage page)
		{
			// The width is built as 19 for an image (2 gap + 16 + 1), the measured title plus 2,
			// and a final 3. For example, an image and a 40-pixel title give 19+42+3=64.
			int	p_nWidth = 0;
			if (page.ImgList != null)
			{
				if (page.ImgIndex != -1)
				{
					p_nWidth = 19;
				}
			}
			if (page.Title.Length > 0)
			{
				Font p_Formattemp = this.Font;
				if (page.Selected)
				{
					// Only a selected tab is measured in bold; that temporary font is disposed,
					// while the control's own Font is never disposed here.
					p_Formattemp = new Font(p_Formattemp, FontStyle.Bold);
				}

				p_nWidth += (int)g.MeasureString(page.Title, p_Formattemp).Width + 2;
				if (page.Selected)
				{
					p_Formattemp.Dispose();
				}

			}
			return p_nWidth + 3;
		}
		
		/// <summary>
		/// コレクションに値が挿入された時のメソッド
		/// </summary>
		/// <param name="nindex">インデックス</param>
		/// <param name="obj">オブジェクト</param>
		protected virtual void OnInsertedPage(int nindex, object obj)
		{
			GTabPage p_PageTemp = (GTabPage)obj;
			// New page controls start hidden and undocked so that Recalc's SetBounds decides their
			// size and only selection shows them.
			p_PageTemp.Ctrl.Hide();
			p_PageTemp.Ctrl.Dock = DockStyle.None;
			this.Controls.Add(p_PageTemp.Ctrl);
			
			// A placeholder is appended even for inserts in the middle, since RecalcTabs rewrites
			// every entry by index. No relayout happens here; AddTabPage calls Recalc itself.
			m_hArrayListTabRects.Add(new Rectangle());
			if (m_nStartPage == -1)
			{
				m_nStartPage = 0;
			}
		}
		/// <summary>
		/// コレクションからの値が削除される時のメソッド
		/// </summary>
		/// <param name="nindex">インデックス</param>
		/// <param name="obj">オブジェクト</param>
		protected virtual void OnRemovingPage(int nindex, object obj)
		{
			GTabPage p_PageTemp = (GTabPage)obj;
			// Runs before the collection drops the page: the control leaves the panel, and a
			// selected page is hidden and unmarked, while m_nPageSelected is left for
			// OnRemovedPage to fix.
			Controls.Remove(p_PageTemp.Ctrl);
			if (nindex == m_nPageSelected)
			{
				DeSelectpage((GTabPage)obj);
			}
		}
		/// <summary>
		/// コレクションからの値が削除された後に実行するメソッド
		/// </summary>
		/// <param name="nindex">インデックス</param>
		/// <param name="obj">オブジェクト</param>
		protected virtual void OnRemovedPage(int nindex, object obj)
		{
			int	p_nPageSelected = m_nPageSelected;
			// Only removals at or before the selection matter. With 3 pages: if selected 2 and 2
			// is removed, 2 is now out of range, so the selection becomes 1. If selected 1 and 0
			// is removed, it becomes 0, the same page, which is reselected and reported with its
			// new index. If selected 1 and 1 is removed, it stays 1 and the next page is shown.
			// Removing the only page leaves -1.
			if (p_nPageSelected >= nindex)
			{
				if ((p_nPageSelected != nindex) || (p_nPageSelected >= m_hTabPages.Count))
				{
					m_nPageSelected = p_nPageSelected - 1;
				}
				if (m_nPageSelected == -1 && (m_hTabPages.Count > 0))
				{
					m_nPageSelected = 0;
				}
				p_nPageSelected = m_nPageSelected;
				if (p_nPageSelected != -1)
				{
					Selectpage(m_hTabPages[p_nPageSelected]);
				}
			}
			// Removing one entry keeps the list the same length as the pages; which entry goes
			// does not matter, because Recalc rewrites them all.
			m_hArrayListTabRects.RemoveAt(0);
			
			Recalc();
			this.Invalidate();
		}
		/// <summary>
		/// ページ表示機能関連メソッド
		/// </summary>
		/// <param name="e">イベント引数</param>
		protected override void OnPaint(PaintEventArgs e)
		{
			// The first paint performs the initial layout, since m_bRecalc starts true.
			if (m_bRecalc)
			{
				Recalc();
			}

			DrawOuterBorders(e.Graphics);
			DrawInnerBorders(e.Graphics);

			// Tabs are drawn in collection order after the borders, so they paint over the strip
			// fill.
			foreach(GTabPage p_pageTemp in m_hTabPages)
			{
				DrawTab(e.Graphics, p_pageTemp);
			}
		}
		
		/// <summary>
		/// ページ縮尺関連メソッド
		/// </summary>
		/// <param name="e">イベント引数</param>
		protected override void OnResize(EventArgs e)
		{
			// Layout is recomputed for the new size before the base class raises Resize.
			Recalc();
			this.Invalidate();
			base.OnResize(e);
		}
		/// <summary>
		/// 背景描画の無効化メソッド<br />
		/// ティアリング発生解消
		/// </summary>
		/// <param name="e">イベント引数</param>
		protected override void OnPaintBackground(PaintEventArgs e)
		{
		}
		
		/// <summary>
		///ページ種別変更マウスイベント
		/// </summary>	
		protected override void OnMouseDown(MouseEventArgs e)
		{
			Point p_Point = new Point(e.X, e.Y);

			// Only clicks inside the strip are tested; the search is linear over the tab
			// rectangles, and parked tabs cannot match.
			if (m_stRecTabsArea.Contains(p_Point))
			{
				for(int p_nIndex = 0; p_nIndex < m_hTabPages.Count; p_nIndex++)
				{
					Rectangle p_TabRec = (Rectangle)m_hArrayListTabRects[p_nIndex];
					if (p_TabRec.Contains(p_Point))
					{						
						if ((p_nIndex >= 0) && (p_nIndex < m_hTabPages.Count))
						{
							// Clicking the tab that is already selected does nothing; otherwise
							// the page is selected and its editor gets focus.
							if (p_nIndex != SelectedIndex)
							{
								MovePageSelection(m_hTabPages[p_nIndex]);
								m_hTabPages[p_nIndex].Ctrl.Focus();
							}
						}
						break;
					}
				}
			}
		}
	
		protected virtual void MovePageSelection(GTabPage page)
		{
			// Works like the SelectedIndex setter but has no range check: a page not in the
			// collection gives -1, so the old page is hidden and the selection becomes -1.
			int p_nIndex = m_hTabPages.IndexOf(page);
			if (p_nIndex != m_nPageSelected)
			{
				GTabPage p_page1 = null;
				GTabPage p_page2 = null;
				int p_nNewSelected = m_nPageSelected;
				if (p_nNewSelected != -1)
				{
					p_page1 = m_hTabPages[p_nNewSelected];
				}
				if (p_nIndex != -1)
				{
					p_page2 = m_hTabPages[p_nIndex];
				}
				if (p_page1 != null)
				{
					DeSelectpage(p_page1);
				}
				m_nPageSelected = p_nIndex;
				if (p_page2 != null)
				{
					Selectpage(p_page2);
				}
				this.Invalidate();
			}
		}
		/// <summary>
		/// クローズボタンクリックイベント
		/// </summary>
		/// <param name="sender">イベント発行クラスオブジェクト</param>
		private void OnCloseButtonUp(GTabButton sender)
		{
			// The last remaining page cannot be closed. Remove fires Removing and Removed, which
			// fix the selection and layout; the control, already detached from the panel, is then
			// disposed.
			if (TabPages.Count > 1)
			{
				GTabPage page = TabPages[m_nPageSelected];
				TabPages.Remove(page);
				page.Ctrl.Dispose();
			}
		}
		private void OnAddButtonUp(GTabCtrl.GTabButton sender)
		{
			// Adds an Html page through AddTabPage, so the new page is selected and laid out.
			AddTabPage(GMsgEditHome.GMsgEditBodyType.Html);
		}

		private void OnTextAddButtonUp(GTabCtrl.GTabButton sender)
		{
			// Adds a Text page the same way.
			AddTabPage(GMsgEditHome.GMsgEditBodyType.Text);
		}

		/// <summary>
		/// クリアボタンクリックイベント
		/// </summary>
		/// <param name="sender">イベント発行クラスオブジェクト</param>
		private void OnTabClearButtonUp(GTabCtrl.GTabButton sender)
		{
			// Clears the body of the selected editor when any page exists.
			if (TabPages.Count >= 1)
			{
				(TabPages[m_nPageSelected].Ctrl as GMsgEditHome).ClearBody();
			}
		}
		/// <summary>
		/// コントロール削除メソッド
		/// </summary>
		protected override void Dispose(bool b)
		{
            // When disposing, owned objects are released first and the finally block makes sure
            // the base panel is always disposed too; during finalization only the base runs.
            if (b)
            {
                try
                {
                    ExecDispose();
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
		/// ボタンイベント発行
		/// </summary>
		public class GTabButton : Panel
		{			
			/// <summary>
			/// Handler type for ButtonUp; it receives the button that was released.
			/// </summary>
			public delegate void TabButtonUpHandler(GTabButton sender);
			
			private TabButtonUpHandler m_hButtonUp;
			public virtual event TabButtonUpHandler ButtonUp
			{
				add	{ m_hButtonUp = (TabButtonUpHandler)System.Delegate.Combine(m_hButtonUp, value);	}
				remove	{ m_hButtonUp = (TabButtonUpHandler)System.Delegate.Remove(m_hButtonUp, value);	}
			}
			
			/// <summary>
			/// このコントロール用イベント発行メソッド
			/// イベント発行コードから発行元のコントロール情報取得
			/// </summary>
			/// <param name="value0">イベント発行ボタン</param>
			protected virtual void raise_ButtonUp(GTabButton value0)
			{
				// Copying to a local protects the call from a concurrent unsubscribe, as in
				// raise_TabPageChange.
				TabButtonUpHandler p_Handler = m_hButtonUp;
				if (p_Handler != null)
					p_Handler(value0);
			}
			
			/// <summary>
			/// These two flags choose the background in OnPaintBackground; pressed takes priority
			/// over hover.
			/// </summary>
			private bool m_bMouseOver = false;
            private bool m_bMouseDown = false;
            private ImageList m_hImageList = null;
            private int m_nImgIndex = -1;
			
			private ToolTip	m_hToolTip = null;
			
			/// <summary>
			/// コンストラクタ
			/// </summary>
			/// <param name="sCaption">キャプション</param>
			public GTabButton(string sCaption)
			{
                bool bCreate = false;
                try
                {
                    // The button is fixed at 14x14, and ShowAlways lets the caption tooltip appear
                    // even when the form is not active.
                    Width = c_m_nButtonWidth;
                    Height = c_m_nButtonHeight;
                    BackColor = GColorMan.BaseColor;
                    m_hImageList = null;
                    m_nImgIndex = -1;
                    m_bMouseOver = false;
                    m_bMouseDown = false;
                    m_hToolTip = new ToolTip();
                    m_hToolTip.ShowAlways = true;
                    m_hToolTip.SetToolTip(this, sCaption);
                    bCreate = true;
                }
                finally
                {
                    if (!bCreate)
                        base.Dispose(true);
                }
            }

			/// <summary>
			/// Releases the tooltip; only Dispose(true) calls it.
			/// </summary>
			private void ExecDispose()
			{
				if (m_hToolTip != null) m_hToolTip.Dispose();
			}
			
			/// <summary>
			/// イメージリストープロパティ
			/// </summary>
			public ImageList ImgList
			{
				// Set by GTabCtrl.ImageListTabButtons; OnPaint draws nothing while this is null.
				set { m_hImageList = value; }
				get
				{
					return m_hImageList; 
				}
			}
			/// <summary>
			/// イメージ番号プロパティ
			/// </summary>
			public int ImgIndex
			{
				// An index of -1 means no image is drawn.
				set { m_nImgIndex = value; }
				get { return m_nImgIndex; }
			}
						
			/// <summary>
			/// ペイントイベントメソッド
			/// </summary>
			/// <param name="e">イベント引数</param>
			protected override void OnPaint(PaintEventArgs e)
			{
				if(null != m_hImageList)
				if(-1 != m_nImgIndex)
				{
					// The image is scaled into a 12x12 box at (1,1), leaving a 1-pixel margin
					// inside the 14x14 button.
					Bitmap p_Image = (Bitmap)m_hImageList.Images[m_nImgIndex];
					Rectangle p_r = new Rectangle(1, 1, 12, 12);
					e.Graphics.DrawImage(p_Image,p_r);
				}

				base.OnPaint(e);
			}
			
			//ティアリング対応
			protected override void OnPaintBackground(PaintEventArgs e)
			{
				// Pressed uses BtnDown and hover uses BtnOver, each with a border; the normal
				// state uses BaseColor with no border. The border rectangle is 13x13 because
				// DrawRectangle covers width+1 pixels, so the outline fits within 14.
				if (m_bMouseDown)
				{
					SolidBrush p_BrBack   = new SolidBrush(GColorMan.BtnDown);
					Rectangle p_rBounds   = new Rectangle(0, 0, c_m_nButtonWidth, c_m_nButtonHeight);
					e.Graphics.FillRectangle(p_BrBack, p_rBounds);
					
					Pen p_Pen   = new Pen(GColorMan.BtnBorder);
					Rectangle p_r2 = new Rectangle(0, 0, c_m_nButtonWidth - 1, c_m_nButtonHeight - 1);
					e.Graphics.DrawRectangle(p_Pen, p_r2);
					
					p_BrBack.Dispose();
					p_Pen.Dispose();
				}
				else if (m_bMouseOver)
				{
					SolidBrush p_BrBack   = new SolidBrush(GColorMan.BtnOver);
					Rectangle p_rBounds   = new Rectangle(0, 0, c_m_nButtonWidth, c_m_nButtonHeight);
					e.Graphics.FillRectangle(p_BrBack, p_rBounds);
					
					Pen p_Pen   = new Pen(GColorMan.BtnBorder);
					Rectangle p_r2 = new Rectangle(0, 0, c_m_nButtonWidth - 1, c_m_nButtonHeight - 1);
					e.Graphics.DrawRectangle(p_Pen, p_r2);
					p_BrBack.Dispose();
					p_Pen.Dispose();
				}
				else
				{
					SolidBrush p_BrBack   = new SolidBrush(GColorMan.BaseColor);
					Rectangle p_rBounds   = new Rectangle(0, 0, c_m_nButtonWidth, c_m_nButtonHeight);
					
					e.Graphics.FillRectangle(p_BrBack, p_rBounds);
					p_BrBack.Dispose();
				}
			}
			
			/// <summary>
			/// マウス移動イベントメソッド
			/// </summary>
			/// <param name="e">イベント引数</param>
			protected override void OnMouseMove(MouseEventArgs e)
			{
				// Every mouse move sets the hover state and repaints; only OnMouseLeave clears it.
				m_bMouseOver = true;
				Invalidate();
				base.OnMouseMove (e);
			}
			/// <summary>
			/// マウスポイントがコントロール表示位置から外れた時のイベントメソッド
			/// </summary>
			/// <param name="e">イベント引数</param>
			protected override void OnMouseLeave(EventArgs e)
			{
				m_bMouseOver = false;
				Invalidate();
				base.OnMouseLeave (e);
			}
			/// <summary>
			/// マウスイベントで左クリックを検出<br />
			/// クリック状態を認識
			/// </summary>
			/// <param name="e">イベント引数</param>
			protected override void OnMouseDown(MouseEventArgs e)
			{
				// Any mouse button sets the pressed state, since e.Button is not checked.
				m_bMouseDown = true;
				Invalidate();				
				base.OnMouseDown (e);
			}
			/// <summary>
			/// マウスイベントで左クリックの指を離したことを検出
			/// </summary>
			/// <param name="e">イベント引数</param>
			protected override void OnMouseUp(MouseEventArgs e)
			{
				m_bMouseDown = false;
				Invalidate();
				base.OnMouseUp(e);
				// ButtonUp is raised only when the release happens inside the client area, so
				// dragging off the button cancels the click; handler exceptions are swallowed.
				Point p_Point = new Point(e.X, e.Y);
				Rectangle p_ClientRect = this.ClientRectangle;
				if (p_ClientRect.Contains(p_Point))
				{
					try
					{
					raise_ButtonUp(this);
					}
					catch (Exception)
					{
					}
				}
			}
			/// <summary>
			/// コントロール削除メソッド
			/// </summary>
			/// <param name="b">削除指示ビットフラグ</param>
            protected override void Dispose(bool b)
            {
                // Same disposal pattern as the outer control: the tooltip is released, then the
                // base panel is disposed in the finally block.
                if (b)
                {
                    try
                    {
                        ExecDispose();
                    }
                    finally
                    {
                        base.Dispose(true);
                    }
                }
                else
                    base.Dispose(false);
            }
		}
	}
}
