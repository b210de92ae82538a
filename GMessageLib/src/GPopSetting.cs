/*
 * Holds one POP mail-check configuration: server, port, SSL choice, polling time, credentials, and
 * flags for alerting, deleting and checking the sender. Properties read and write the fields
 * directly, and op_Assign copies a whole configuration from another instance into this one.
 */
using System;

namespace GMessageLib
{
	public class GPopSetting : IDisposable
	{
		public bool IsPopCheck
		{
			get { return m_bPopCheck; }
			set { m_bPopCheck = value; }
		}

		public string PopServer
		{
			get { return m_sPopServer; }
			set { m_sPopServer = value; }
		}

		public int PortNumber
		{
			get { return m_nPortNumber; }
			set { m_nPortNumber = value; }
		}

		public bool IsPopOverSSL
		{
			get { return m_bPopOverSSL; }
			set { m_bPopOverSSL = value; }
		}

		public int PollingTime
		{
			get { return m_nPollingTime; }
			set { m_nPollingTime = value; }
		}

		public string User
		{
			get { return m_sUser; }
			set { m_sUser = value; }
		}
            
		public string Password
		{
			get { return m_sPassword; }
			set { m_sPassword = value; }
		}

		public bool IsAlert
		{
			get { return m_bAlert; }
			set { m_bAlert = value; }
		}

		public bool IsDeleteGMessage
		{
			get { return m_bDeleGMessage; }
			set { m_bDeleGMessage = value; }
		}

		public bool IsFromCheck
		{
			get { return m_bFromCheck; }
			set { m_bFromCheck = value; }
		}

		/// <summary>
		/// Every flag starts false and the polling time at 30; PopServer, User and Password stay
		/// null and PortNumber 0 until set.
		/// </summary>
		public GPopSetting()
		{
			m_bPopCheck = false;
			m_bPopOverSSL = false;
			m_nPollingTime = 30;
			m_bAlert = false;
			m_bDeleGMessage = false;
			m_bFromCheck = false;
		}

		#region =========== Operator Overloads ==============

		/// <summary>
		/// Copies all ten fields from stProfile and returns this, so the result can be assigned or
		/// chained. A null stProfile throws NullReferenceException, and a field added to the class
		/// must be added here or it will not be copied.
		/// </summary>
		public GPopSetting op_Assign(GPopSetting stProfile)
		{
			this.m_bPopCheck = stProfile.m_bPopCheck;
			this.m_sPopServer = stProfile.m_sPopServer;
			this.m_nPortNumber = stProfile.m_nPortNumber;
			this.m_bPopOverSSL = stProfile.m_bPopOverSSL;
			this.m_nPollingTime = stProfile.m_nPollingTime;
			this.m_sUser = stProfile.m_sUser;
			this.m_sPassword = stProfile.m_sPassword;
			this.m_bAlert = stProfile.m_bAlert;
			this.m_bDeleGMessage = stProfile.m_bDeleGMessage;
			this.m_bFromCheck = stProfile.m_bFromCheck;
			return this;
    }
    #endregion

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

    private bool m_bPopCheck;
		private string m_sPopServer;       
		private int m_nPortNumber;         
		private bool m_bPopOverSSL;        
		private int m_nPollingTime;        
		private string m_sUser;            
		private string m_sPassword;        
		private bool m_bAlert;             
		private bool m_bDeleGMessage;      
		private bool m_bFromCheck;         
	}
}
