/*
 * Holds one address-book entry as plain settable state: a name, a primary and secondary IP with
 * matching ports, an email address, a send-default number and a panel flag. No property checks its
 * value or links to another, so callers keep each IP and port pair consistent themselves.
 */
using System;

namespace GMessageLib
{
  public class GAddress : IDisposable
  {
    public string Name
    {
      get { return m_sName; }
			set { m_sName = value; }
    }
    
    public string IPPrimary
    {
      get { return m_sIPPrimary; }
			set { m_sIPPrimary = value; }
    }
    
    public string IPSecondary
    {
      get { return m_sIPSecondary; }
			set { m_sIPSecondary = value; }
    }
    
    public int PortPrimary
    {
      get { return m_nPortPrimary; }
			set { m_nPortPrimary = value; }
    }
    
    public int PortSecondary
    {
      get { return m_nPortSecondary; }
			set { m_nPortSecondary = value; }
    }
    
		public string EmailAddress
		{
			get { return m_sEmailAddress; }
			set { m_sEmailAddress = value; }
		}

    public int SendDefault
    {
      get { return m_nSendDefault; }
			set { m_nSendDefault = value; }
    }

		public bool IsExistPanel
		{
			get { return m_bExistPanel; }
			set { m_bExistPanel = value; }
		}

		/// <summary>
		/// SendDefault starts at 0 and IsExistPanel at false; the strings stay null and both ports
		/// 0 until set.
		/// </summary>
		public GAddress()
		{
			m_nSendDefault = 0;
			m_bExistPanel = false;
		}

    #region Dispose(), Dispose( bool disposing )
    /// <summary>
    /// Releases nothing; Dispose calls it with true and then suppresses finalization, so a subclass
    /// can override it to free its own resources.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
    }
    
    public void Dispose()
    {
      Dispose(true);
      GC.SuppressFinalize(this);
    }
    #endregion

    private string m_sName;
    private string m_sIPPrimary;
    private string m_sIPSecondary;
    private int m_nPortPrimary;
    private int m_nPortSecondary;
    private string m_sEmailAddress;
    private int m_nSendDefault;
		private bool m_bExistPanel;
  }
}
