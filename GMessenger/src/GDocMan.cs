/*
 * Runs a pair of auto-hide panels, one docked left and one right, inside a tool strip content
 * panel. AddContent wraps a content in a new window and hands it to the panel that matches its
 * dock state; that panel draws a vertical tab for each content. Hovering a tab slides the window
 * out from zero width on a 20 ms timer. The window hides again once the mouse is outside both the
 * window and the tabs and the window has no focus. RemoveShowingWindowExcept keeps at most one
 * window out across both panels.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using GMessageLib;

namespace GMessenger
{
	public class GDocMan : IDisposable
	{
		//　自動隠し窓を制御するクラス

		#region メンバ変数
		//　コンテンツ全体のコレクション
		private GManagerContentCollection _contents;
		//　ウィンドウの背景色
		private Color _backcolor;
		//　自動隠し窓へのコンテナ
		private ToolStripContentPanel _contentPanel;
		//　左にドックされる自動隠しパネル
		private GAutoPanel _leftAutoPanel;
		//　右にドックされる自動隠しパネル
		private GAutoPanel _rightAutoPanel;

		#endregion
		#region コンストラクタ
		public GDocMan(ToolStripContentPanel contentPanel)
		{
			_contentPanel = contentPanel;
			// Create the Contents collection.
			this._contents = new GManagerContentCollection(this);

			// Set the background color to control color.
			this._backcolor = SystemColors.ControlLightLight;

			// This must run after _contentPanel and _backcolor are set, because the panels are
			// added to the container and each panel copies BackColor in its constructor.
			AddAutoPanels();
		}
		#endregion

		#region プロパティ

		//　コンテンツ全体の管理
		public GManagerContentCollection Contents
		{
			get { return _contents; }
		}

		//　自動隠しウィンドウの背景色
		public Color BackColor
		{
			get { return _backcolor; }
		}

		//　自動隠しウィンドウのコンテナ
		public ToolStripContentPanel Container
		{
			get { return _contentPanel; }
		}
		#endregion

		#region メソッド
		private void ReleaseResources()
		{
		}
		// コンテンツを追加し、そのコンテンツを含む自動隠し窓を作る
		public GWindowContent AddContent(GContent c, GState s)
		{
			GWindowContent wContent = new GWindowContent();
			wContent.Contents.Add(c);
			wContent.State = s;
			// Any state other than DockLeft, including unexpected values, sends the window to the
			// right panel.
			if (s == GState.DockLeft)
				_leftAutoPanel.AddWindowContent(wContent);
			else
				_rightAutoPanel.AddWindowContent(wContent);
			return wContent;
		}

		// 既存の自動隠し窓にコンテンツを追加する
		public GWindowContent AddContentToWindowContent(GContent c, GWindowContent wc)
		{
			// A content already in wc is not added twice. Tabs are not touched here: a panel only
			// lists the contents that were in the window when AddWindowContent ran.
			if (c.ParentWindowContent == wc) return wc;

			wc.Contents.Add(c);
			return wc;
		}

		// exceptで指定された以外の自動隠し窓を隠します。
		public void RemoveShowingWindowExcept(GAutoPanel except)
		{
			// Passing null hides the windows of both panels.
			if (except != _leftAutoPanel)
				_leftAutoPanel.RemoveShowingWindow();
			if (except != _rightAutoPanel)
				_rightAutoPanel.RemoveShowingWindow();
		}

		// 左右につ自動隠しパネルを作る
		private void AddAutoPanels()
		{
			_leftAutoPanel = new GAutoPanel(this, DockStyle.Left);
			_rightAutoPanel = new GAutoPanel(this, DockStyle.Right);
			
			_contentPanel.Controls.AddRange(new Control[] {
													_leftAutoPanel,
													_rightAutoPanel
												});
		}
        protected virtual void Dispose(bool b)
        { 
        }
        public void Dispose()
        { 
            Dispose(true); 
            GC.SuppressFinalize(this); 
        }
		#endregion
	}

	/// <summary>
	/// 左右にドックしてコンテンツのタブを縦に並べ、タブに触れると自動隠し窓を引き出すパネル
	/// </summary>
	public class GAutoPanel : Panel
	{
		// タブ列の幅、アイコンの大きさ、引き出しを何回に分けるか
		private const int c_m_nTabWidth = 24;
		private const int c_m_nImgSize = 16;
		/// <summary>
		/// Each tick grows the window by target/5 using integer division, capped at the target. For
		/// 203 px that is 40, 80, 120, 160, 200 and then 203, so six ticks.
		/// </summary>
		private const int c_m_nSlideCount = 5;

		private GDocMan m_hDocMan;
		// タブに並ぶコンテンツと、同じ並びのタブ位置（OnPaint で決まる）
		private ArrayList m_hArrayContent;
		/// <summary>
		/// Holds one tab rectangle per entry in m_hArrayContent, in the same order. Each stays
		/// Rectangle.Empty until the first OnPaint, so mouse moves find no tab before then.
		/// </summary>
		private ArrayList m_hArrayTabRect;
		// 引き出している窓と、引き出し終えたときの幅
		private GWindowContent m_hShowingWindow;
		/// <summary>
		/// Target width for the current slide, taken from the hovered content's DisplaySize.
		/// </summary>
		private int m_nShowingWidth;
		// 引き出しと、マウスが離れたときの自動隠しを進めるタイマ
		private Timer m_hTimer;

		public GAutoPanel(GDocMan p_hDocMan, DockStyle p_nDock)
		{
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
			m_hDocMan = p_hDocMan;
			m_hArrayContent = new ArrayList();
			m_hArrayTabRect = new ArrayList();
			m_hShowingWindow = null;
			this.Dock = p_nDock;
			// コンテンツを受け取るまでは幅を取らない
			this.Width = 0;
			this.BackColor = p_hDocMan.BackColor;
			m_hTimer = new Timer();
			m_hTimer.Interval = 20;
			// The timer is only started by ShowContent and is stopped by RemoveShowingWindow.
			m_hTimer.Tick += new EventHandler(OnTimerTick);
		}

		// 自動隠し窓を受け取り、そのコンテンツをタブに並べる
		public void AddWindowContent(GWindowContent p_hWindow)
		{
			// Both lists get an entry for each content, so index i refers to the same tab in each.
			foreach (GContent hContent in p_hWindow.Contents)
			{
				m_hArrayContent.Add(hContent);
				m_hArrayTabRect.Add(Rectangle.Empty);
			}
			p_hWindow.Visible = false;
			// The window goes into the shared container rather than this panel, so it can sit
			// beside the tab strip. It stays hidden until a tab is hovered.
			m_hDocMan.Container.Controls.Add(p_hWindow);
			this.Width = c_m_nTabWidth;
			Invalidate();
		}

		// 引き出している自動隠し窓を隠す
		public void RemoveShowingWindow()
		{
			// Stopping the timer ends both the slide and the auto-hide check. Calling this when
			// nothing is shown is harmless.
			m_hTimer.Stop();
			if (m_hShowingWindow != null)
			{
				m_hShowingWindow.Visible = false;
				m_hShowingWindow = null;
			}
		}

		// コンテンツの自動隠し窓を幅0から引き出し、そのコンテンツのページを選ぶ
		protected void ShowContent(GContent p_hContent)
		{
			GWindowContent hWindow = p_hContent.ParentWindowContent;
			// Another panel's open window is closed first, so only one window is ever out.
			m_hDocMan.RemoveShowingWindowExcept(this);
			// Hovering another tab of the window that is already out only switches its page and
			// does not restart the slide.
			if (hWindow != m_hShowingWindow)
			{
				RemoveShowingWindow();
				m_hShowingWindow = hWindow;
				m_nShowingWidth = p_hContent.DisplaySize.Width;
				// SetWindowWidth sizes m_hShowingWindow, so that field has to be assigned on the
				// line before.
				SetWindowWidth(0);
				hWindow.Visible = true;
				hWindow.BringToFront();
				m_hTimer.Start();
			}
			// The page chosen is the content's position in the window's own Contents list, not its
			// tab index in this panel.
			hWindow.TabCtrl.SelectedIndex = ((IList)hWindow.Contents).IndexOf(p_hContent);
		}

		// 窓をこのパネルの外側に接して、コンテナの高さいっぱいに置く
		private void SetWindowWidth(int p_nWidth)
		{
			// A left panel puts the window's left edge at its own right edge. A right panel ends
			// the window at its own left edge, so with Left 500 and width 200 the window spans 300
			// to 500.
			int nLeft = (this.Dock == DockStyle.Left) ? this.Right : this.Left - p_nWidth;
			m_hShowingWindow.SetBounds(nLeft, 0, p_nWidth, m_hDocMan.Container.ClientSize.Height);
		}

		private void OnTimerTick(object sender, EventArgs e)
		{
			// While the slide is still growing, the method returns early, so the window can't be
			// hidden mid-slide.
			if (m_hShowingWindow.Width < m_nShowingWidth)
			{
				SetWindowWidth(Math.Min(m_hShowingWindow.Width + m_nShowingWidth / c_m_nSlideCount, m_nShowingWidth));
				return;
			}
			// 他の窓（ダイアログなど）が前にある間と、窓がフォーカスを持つ間は出したままにする
			if ((Form.ActiveForm != null && Form.ActiveForm != FindForm()) || m_hShowingWindow.ContainsFocus)
				return;
			Point hPoint = Control.MousePosition;
			// Both rectangles are in screen coordinates, so the window and the tab strip count
			// together as one hover zone.
			if (!m_hShowingWindow.RectangleToScreen(m_hShowingWindow.ClientRectangle).Contains(hPoint)
				&& !RectangleToScreen(ClientRectangle).Contains(hPoint))
			{
				RemoveShowingWindow();
			}
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			e.Graphics.Clear(BackColor);
			int nTop = 2;
			using (Pen hPen = new Pen(SystemColors.ControlDark))
			{
				for (int i = 0; i < m_hArrayContent.Count; i++)
				{
					GContent hContent = (GContent)m_hArrayContent[i];
					// Tab height is the icon, 6 px of padding and the title's measured width. A 50
					// px title gives 72, so the next tab starts 74 px lower.
					int nHeight = c_m_nImgSize + 6 + (int)e.Graphics.MeasureString(hContent.Title, Font).Width;
					Rectangle hRect = new Rectangle(1, nTop, Width - 3, nHeight);
					m_hArrayTabRect[i] = hRect;
					e.Graphics.DrawRectangle(hPen, hRect);
					e.Graphics.DrawImage(hContent.ImgList.Images[hContent.ImgIndex], hRect.X + 2, hRect.Y + 2, c_m_nImgSize, c_m_nImgSize);
					// アイコンの下に、題名を90度回して上から下へ書く
					System.Drawing.Drawing2D.GraphicsState hState = e.Graphics.Save();
					// After a 90-degree rotation the text runs downward and its body extends to
					// the left of the origin. That is why the origin is 3 px inside the right edge
					// and just below the icon.
					e.Graphics.TranslateTransform(hRect.Right - 3, hRect.Y + c_m_nImgSize + 4);
					e.Graphics.RotateTransform(90);
					e.Graphics.DrawString(hContent.Title, Font, SystemBrushes.ControlText, 0, 0);
					e.Graphics.Restore(hState);
					nTop += nHeight + 2;
				}
			}
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			for (int i = 0; i < m_hArrayTabRect.Count; i++)
			{
				// The first tab containing the pointer wins. Empty rectangles from before the
				// first paint match nothing.
				if (((Rectangle)m_hArrayTabRect[i]).Contains(e.Location))
				{
					ShowContent((GContent)m_hArrayContent[i]);
					break;
				}
			}
			base.OnMouseMove(e);
		}

		protected override void Dispose(bool b)
		{
			if (b)
				m_hTimer.Dispose();
			base.Dispose(b);
		}
	}
}
