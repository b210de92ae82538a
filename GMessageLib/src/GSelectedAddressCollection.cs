/*
 * Holds a list of strings in a public ArrayList that XmlSerializer writes as string items, with an
 * indexer, a count and methods to get or replace the whole list.
 */
using System;

using System.Xml.Serialization;
using System.Collections;

namespace GMessageLib
{
  public class GSelectedAddressCollection : IDisposable
  {
    public GSelectedAddressCollection()
    {
      Selects = new ArrayList();
		}

		[XmlArrayItem(Type = typeof(string))]
		public ArrayList Selects;

		public string this[int index]
		{
			get { return ((string)Selects[index]); }
		} 
		
		public int Length
		{
			get { return Selects.Count; }
		}

    /// <summary>
    /// Returns the list itself, not a copy, so changes the caller makes show up in this collection.
    /// </summary>
    public ArrayList GetSelectList()
    {
      return Selects;
    }

    /// <summary>
    /// Replaces the list reference; after a null is passed, Length and the indexer throw
    /// NullReferenceException.
    /// </summary>
    public void SetSelectsList(ArrayList p_hSelects)
    {
      Selects = p_hSelects;
    }

    #region Dispose(), Dispose( bool disposing )
    protected virtual void Dispose(bool disposing)
		{
    }
    
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
		}
    #endregion
  }
}
