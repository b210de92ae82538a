/*
 * Holds a sender profile: display name, email address and SMTP server, port, SSL, authentication
 * and credentials, with UseSmtp as a switch. Properties expose each field unchanged, and op_Assign
 * copies a whole profile from another instance.
 */
using System;

namespace GMessageLib
{
    public class GPrivateProfile : IDisposable
	{
		private string m_sName;
		private string m_sEmailAddress;
		private string m_sSmtpServer;
		private string m_sSmtpUser;
		private string m_sSmtpPassword;
		private int m_nSmtpPort;
		private bool m_bSmtpOverSSL;
		private bool m_bSmtpAuth;
		private bool m_bUseSmtp;

		/// <summary>
		/// SSL, authentication and UseSmtp start false; the strings stay null and the port 0 until
		/// set.
		/// </summary>
		public GPrivateProfile()
		{
			m_bSmtpOverSSL = false;
			m_bSmtpAuth = false;
			m_bUseSmtp = false;
		}

		#region =========== Operator Overloads ==============

		/// <summary>
		/// Copies all nine fields, including the email address and both SMTP credentials, from
		/// stProfile and returns this; a null argument throws NullReferenceException, and any new
		/// field must be copied here as well for the two instances to match.
		/// </summary>
		public GPrivateProfile op_Assign(GPrivateProfile stProfile)
		{
			this.m_sName = stProfile.m_sName;
			this.m_sSmtpServer = stProfile.m_sSmtpServer;
			this.m_nSmtpPort = stProfile.m_nSmtpPort;
			this.m_bUseSmtp = stProfile.m_bUseSmtp;
			this.m_sEmailAddress = stProfile.m_sEmailAddress;
			this.m_bSmtpAuth = stProfile.m_bSmtpAuth;
			this.m_bSmtpOverSSL = stProfile.m_bSmtpOverSSL;
			this.m_sSmtpUser = stProfile.m_sSmtpUser;
			this.m_sSmtpPassword = stProfile.m_sSmtpPassword;
			return this;
		}
		#endregion

		// Declare properties
		public string Name
		{
			get { return m_sName; }
			set { m_sName = value; }
		}

        public string EmailAddress
		{
			get { return m_sEmailAddress; }
			set { m_sEmailAddress = value; }
		}

		public bool UseSmtp
		{
			get { return m_bUseSmtp; }
			set { m_bUseSmtp = value; }
		}

		public string SmtpServer
		{
			get { return m_sSmtpServer; }
			set { m_sSmtpServer = value; }
		}

		public int SmtpPortNumber
		{
			get { return m_nSmtpPort; }
			set { m_nSmtpPort = value; }
		}

        public bool IsSmtpOverSSL
		{
			get { return m_bSmtpOverSSL; }
			set { m_bSmtpOverSSL = value; }
		}

        public bool IsSmtpAuth
		{
			get { return m_bSmtpAuth; }
			set { m_bSmtpAuth = value; }
		}

		public string SmtpUser
		{
			get { return m_sSmtpUser; }
			set { m_sSmtpUser = value; }
		}

		public string SmtpPassword
		{
			get { return m_sSmtpPassword; }
			set { m_sSmtpPassword = value; }
		}

        #region Dispose(), Dispose( bool disposing )
        /// <summary>
        /// Has nothing to release; Dispose calls it with true and then suppresses finalization,
        /// leaving the hook for a subclass.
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
    }
}
