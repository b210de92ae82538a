/*
 * Stores the GContent objects held by one GDocMan. Add builds a content from a control, title,
 * image list entry and width, stores it and returns it. It does not place the content in any
 * auto-hide panel.
 */
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using GMessageLib;

namespace GMessenger
{
	[System.Reflection.DefaultMember("Item")]
	public class GManagerContentCollection : CollectionBase
		//	コンテンツ管理系
		//	コンテンツ格納用コレクション
	{
		#region メンバー変数
	
		private GDocMan _docman;
        
		#endregion

		#region コンストラクタ
		public GManagerContentCollection(GDocMan docman)
		{
			_docman = docman;
		}
		#endregion

		#region メソッド
        //
		// 新しいコンテンツを追加します。
		//
		public GContent Add(Control control, string stitle, ImageList imglist, int imgindex, int nWidth)
		{
			GContent content =	new GContent(control, stitle, imglist,imgindex, nWidth);
			this.List.Add(content);
			return content;
		}

		#endregion
	} //GManagerContentCollection
}
