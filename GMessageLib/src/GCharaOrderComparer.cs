/*
 * Sorts GCharaIndex records ascending by m_nOrder; e.g. orders 3 and 5 give -2, so 3 comes first.
 */
using System.Collections;

namespace GMessageLib
{
	/// <summary>
	/// GCharaOrderComparer の概要の説明です。
	/// </summary>
	public class GCharaOrderComparer : System.Collections.IComparer 
	{
		public virtual int Compare(object x, object y) 
		{
			return(((GCharaIndex) x).m_nOrder - ((GCharaIndex) y).m_nOrder);
		}
	}
}
