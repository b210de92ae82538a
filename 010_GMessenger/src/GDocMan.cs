using System;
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

			// The contents collection and back colour are set before the panels are built, since
			// GAutoPanel receives this object.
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
			return wContent;
		}

		// 既存の自動隠し窓にコンテンツを追加する
		public GWindowContent AddContentToWindowContent(GContent c, GWindowContent wc)
		{
			// A content already owned by this window returns early, so it is never added twice to
			// the same window.
			if ((object)c.ParentWindowContent == (object)wc) return wc;

			wc.Contents.Add(c);
			return wc;
		}

		// exceptで指定された以外の自動隠し窓を隠します。
		public void RemoveShowingWindowExcept(GAutoPanel except)
		{
			// Each side is hidden unless it is the excepted panel; passing null hides both panels.
			if (except != _leftAutoPanel)
				_leftAutoPanel.RemoveShowingWindow();
			if (except != _rightAutoPanel)
				_rightAutoPanel.RemoveShowingWindow();
		}

		// 左右につ自動隠しパネルを作る
		private void AddAutoPanels()
		{
			// Both panels must exist before the constructor returns, because
			// RemoveShowingWindowExcept calls into them without a null check.
			_leftAutoPanel = new GAutoPanel(this, DockStyle.Left);
			_rightAutoPanel = new GAutoPanel(this, DockStyle.Right);
			
			// The panels are added together to the container, so the docking order follows the
			// array order.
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
            // There is no finalizer work, so finalization is suppressed after the explicit
            // dispose.
            Dispose(true); 
            GC.SuppressFinalize(this); 
        }
		#endregion
	}
}
