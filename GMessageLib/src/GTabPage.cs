/*
 * A panel that stands for one tab, holding its title, image list and index, the hosted control and
 * a selection flag. GWindowContent creates one for each inserted content.
 */
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace GMessageLib
{
	// Tab page class.
	public class GTabPage : System.Windows.Forms.Panel
	{
		public GTabPage(string title) 
		{
			try
			{
				m_sTitle = title; 
				m_bSelected = false; 
				// An index of -1 means the tab has no image until ImgIndex is set.
				m_nImgIndex = -1; 
				m_hImgList = null;
			}
			catch
			{
				// Releases the panel if initialization throws, then rethrows so the caller still
				// sees the error.
				base.Dispose(true);
				throw;
			}
		}

		public string Title 
		{
			get { return m_sTitle; }
			set { m_sTitle = value; } 
		}
		
		public Control Ctrl
		{
			get { return m_hControl; }
			set { m_hControl = value; }
		}

		public ImageList ImgList
		{
		    get { return m_hImgList; }
			set { m_hImgList = value; }
		}

	    public int ImgIndex
	    {
			get { return m_nImgIndex;  }
			set { m_nImgIndex = value; }
	    }

	    public bool Selected
	    {
	    	// MarshalAs U1 makes the flag cross interop as a single byte.
	    	[return: MarshalAs(UnmanagedType.U1)]get { return m_bSelected; }
			[param: MarshalAs(UnmanagedType.U1)]set { m_bSelected = value; }
	    }

	    private string m_sTitle;
	    private ImageList m_hImgList;
	    private int m_nImgIndex;
	    
	    private Control m_hControl;
	    
	    private bool m_bSelected;
	}
}
