/*
 * Holds one detachable piece of window content: the hosted control, its tab title, an image list
 * with an index, and its display sizes. GWindowContent sets ParentWindowContent when the content
 * is inserted into its collection. When it is the first content there, GWindowContent also uses
 * DisplaySize as the window size.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GMessageLib
{
    /** コンテントクラス
      */
    public class GContent : IDisposable
    {
        private Control m_hControl;
        private ImageList m_hImgList;
        private int m_nImgIndex;
        private string m_sTitle;
        private Size m_szDisplaySize;
        private Size m_szAutoSize;
        /// <summary>
        /// A back reference that stays null until the content is inserted into a GWindowContent's
        /// collection.
        /// </summary>
        private GWindowContent m_hParentWindowContent;

        public GContent(Control p_hControl, string p_sTitle, ImageList p_hImgList, int p_nImgIndex, int p_nWidth)
        {
            this.m_hControl = p_hControl;
            this.m_sTitle = p_sTitle;
            // Both sizes start at the given width and a height of 150. DisplaySize has no setter,
            // so only AutoSize can change after construction.
            this.m_szDisplaySize = new Size(p_nWidth, 150);
            this.m_szAutoSize = new Size(p_nWidth, 150);
            this.m_hImgList = p_hImgList;
            this.m_nImgIndex = p_nImgIndex;
        }

        public GWindowContent ParentWindowContent
        {
            get { return m_hParentWindowContent; }
            set { m_hParentWindowContent = value; }
        }
            
        public Control Ctrl
        {
            get { return m_hControl; }
        }
        
        public string Title
        {
            get { return m_sTitle; }
            set { m_sTitle = value; }
        }
        
        public ImageList ImgList
        {
            get { return m_hImgList; }
            set { m_hImgList = value; }
        }

        public int ImgIndex
        {
            get { return m_nImgIndex; }
            set { m_nImgIndex = value; }
        }

        public Size DisplaySize
        {
            get { return m_szDisplaySize; }
        }

        public Size AutoSize
        {
            get { return m_szAutoSize; }
            set { m_szAutoSize = value; }
        }

        #region IDisposable member

        /// <summary>
        /// Does nothing here; a derived class can override it to release resources. The public
        /// Dispose calls it with true and then suppresses finalization.
        /// </summary>
        protected virtual void Dispose(bool b)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            System.GC.SuppressFinalize(this);
        }
        #endregion
    }
}
