/*
 * Keeps an ordered list of GAddress entries in a public ArrayList that XmlSerializer reads and
 * writes directly. The indexer, Length and the add, insert and remove methods all act on that one
 * list, so positions shift after an insert or remove.
 */
using System;
using System.Xml.Serialization;
using System.Collections;

namespace GMessageLib
{
  public class GAddressCollection : IDisposable
    {
        public GAddressCollection()
        {
          Addresses = new ArrayList();
		}

        /// <summary>
        /// Casts the stored item, so a non-GAddress entry throws InvalidCastException and an index
        /// outside 0 to Length-1 throws ArgumentOutOfRangeException.
        /// </summary>
        public GAddress this[int index]
		{
			get { return ((GAddress)Addresses[index]); }
		}
		
		public int Length
		{
			get { return Addresses.Count; }
		}

        public void AddAddress(GAddress address)
        {
            Addresses.Add(address);
        }

        public void InsertAddress(int nindex, GAddress address)
        {
           Addresses.Insert(nindex, address);
        }

        public void RemoveAddress(int nindex)
        {
           Addresses.RemoveAt(nindex);
        }

        /// <summary>
        /// Tells XmlSerializer that items of the untyped list are GAddress elements so they
        /// round-trip.
        /// </summary>
        [XmlArrayItem(Type = typeof(GAddress))]
        public ArrayList Addresses;

        #region Dispose(), Dispose( bool disposing )
        /// <summary>
        /// Disposes the list only if it implements IDisposable; the GAddress items are not disposed
        /// one by one here.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
          if (disposing)
          {
            if(Addresses != null)
            {
              IDisposable dispose = Addresses as IDisposable;
              if(dispose != null)
                dispose.Dispose();
            }
          }
    }

        public void Dispose()
    {
      Dispose(true);
            GC.SuppressFinalize(this);
    }
    #endregion
  }
}
