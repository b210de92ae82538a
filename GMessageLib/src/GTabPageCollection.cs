/*
 * A typed list of tab pages. Add, Insert and Remove go through GCollectionWithEvent, so they raise
 * its Inserted, Removing and Removed events.
 */
using System;
using System.Windows.Forms;

namespace GMessageLib
{
	// Tab page collection.
	public class GTabPageCollection : GCollectionWithEvent 
	{
		public GTabPageCollection() 
		{
		}

		public GTabPage Add(GTabPage tab) 
		{
			List.Add(tab);
			return tab;
		}

		public int IndexOf(GTabPage tab) 
		{
			return List.IndexOf(tab);
		}

		public void Insert(int index, GTabPage tab) 
		{
			// An index equal to Count appends; any larger index throws.
			List.Insert(index, tab);
		}

		public void Remove(GTabPage tab) 
		{
			List.Remove(tab);
		}

		public GTabPage this[int index] 
		{
			get { return (GTabPage) List[index]; }
		}
	}
}
