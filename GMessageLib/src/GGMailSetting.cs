/*
 * Holds the settings for checking a GMail account: an on/off flag, user name, password and polling
 * time, read and written through plain properties.
 */
namespace GMessageLib
{
	public class GGMailSetting
	{

		private bool m_bGMailCheck;
		private string m_sUser;            
		private string m_sPassword;        
		private int m_nPollingTime;
		/// <summary>
		/// Checking starts disabled with a polling time of 30; User and Password stay null until
		/// set.
		/// </summary>
		public GGMailSetting()
		{
			m_nPollingTime = 30;
			m_bGMailCheck = false;
		}

		// Declare properties
		public bool IsGMailCheck
		{
			get { return m_bGMailCheck; }
			set { m_bGMailCheck = value; }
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
	}
}
