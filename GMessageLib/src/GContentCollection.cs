/*
 * Turns CollectionBase's insert and remove hooks into Inserted, Removing and Removed events, and
 * builds a typed content collection on top of them. GWindowContent subscribes to Inserted so that
 * each added content becomes a tab page.
 */
using System;
using System.Collections;

namespace GMessageLib
{
	/// <summary>
	/// コレクションの追加・削除の通知
	/// </summary>
	public delegate void CollectionChange(int index, object value);

	/// <summary>
	/// 追加・削除をイベントで通知するコレクション
	/// </summary>
	public class GCollectionWithEvent : CollectionBase
	{
		#region Events

		public virtual event CollectionChange	Inserted;
		public virtual event CollectionChange	Removing;
		public virtual event CollectionChange	Removed;

		#endregion

		#region Raisers
		protected virtual void raise_Inserted(int index, object obj)
		{
			if (Inserted != null)
				Inserted(index, obj);
		}

		protected virtual void raise_Removing(int index, object obj)
		{
			if (Removing != null)
				Removing(index, obj);
		}

		protected virtual void raise_Removed(int index, object obj)
		{
			if (Removed != null)
				Removed(index, obj);
		}

		#endregion

		/// <summary>
		/// The item is already in the list when this runs. Any exception from a handler is caught
		/// and discarded, so a failing handler cannot undo or abort the insert.
		/// </summary>
		protected override void OnInsertComplete(int index, object value)
		{
			try { raise_Inserted(index, value); }
			catch (Exception ) { }
		}

		/// <summary>
		/// OnRemove runs before the item leaves the list, so Removing handlers still find it at
		/// index.
		/// </summary>
		protected override void OnRemove(int index, object value)
		{
			try { raise_Removing(index, value); }
			catch (Exception ) { }
		}

		protected override void OnRemoveComplete(int index, object value)
		{
			try { raise_Removed(index, value); }
			catch (Exception ) { }
		}
	}

	/// <summary>
	/// 着脱可能なウィンドウのコンテント
	/// </summary>
	public class GContentCollection : GCollectionWithEvent
	{
		public GContentCollection()
		{
		}

		public GContent Add(GContent p_hContent)
		{
			List.Add(p_hContent);
			return p_hContent;
		}

		public GContent this[int index]
		{
			// An index outside 0..Count-1 throws ArgumentOutOfRangeException.
			get { return (GContent)List[index]; }
		}
	}
}
