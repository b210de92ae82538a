/*
 * A container that shows its contents as tabs. It owns a GContentCollection and a GTabCtrl docked
 * to fill it. Each content added to the collection becomes a GTabPage inserted at the same index,
 * and the first content sets the container's size.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GMessageLib
{
	/// <summary>
	/// 自動隠し窓のドック位置
	/// </summary>
	public enum GState
	{
		DockLeft,
		DockRight
	}

	/// <summary>
	/// ウィンドウ①
	/// </summary>
	public class GWindowContent : ContainerControl
	{

		private GContentCollection m_hContents;
		private GTabCtrl m_hTabCtrl;
		private GState m_cState;

		public GWindowContent()
		{
			try
			{
				m_hContents = new GContentCollection();
				// Only the collection created here gets this handler; a collection assigned later
				// through Contents is not subscribed.
				m_hContents.Inserted += new CollectionChange(OnContentInserted);
				m_hTabCtrl = new GTabCtrl();
				m_hTabCtrl.Dock = DockStyle.Fill;
				this.Controls.Add(m_hTabCtrl);
			}
			catch
			{
				base.Dispose(true);
				throw;
			}
		}
		
		private void DisposeTabCtrl()
		{
			if(m_hTabCtrl != null)
			{
				m_hTabCtrl.Dispose();
			}
		}

		public GContentCollection Contents
		{
			get { return m_hContents; }
			set { m_hContents = value; }
		}

		public GTabCtrl TabCtrl
		{
			get { return m_hTabCtrl; }
		}

		public GState State
		{
			get { return m_cState; }
			set { m_cState = value; }
		}

		virtual protected void OnContentInserted(int index, object value)
		{
			GContent hContent = (GContent)value;
			// Inserted fires after the add, so Count is 1 only for the first content. Its
			// DisplaySize, the width it was given and a height of 150, becomes the window size.
			if (m_hContents.Count == 1)
			{
				this.Size = hContent.DisplaySize;
			}
			hContent.ParentWindowContent = this;
			GTabPage page = new GTabPage(hContent.Title);
			page.Ctrl = hContent.Ctrl;
			// Tag keeps the GContent so code holding the page can get back to its content.
			page.Tag  = hContent;
			m_hTabCtrl.TabPages.Insert(index, page);
		}
		
	    

	    #region ContainerControl member
	    protected override void Dispose(bool b)
		{
			// Disposes the tab control before the base only on the disposing path; the finalizer
			// path just calls the base.
			if(b)
			{
				try
				{
					DisposeTabCtrl();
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
	    #endregion
	}
}
