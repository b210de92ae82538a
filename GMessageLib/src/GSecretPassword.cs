/*
 * Wraps a single password string, which op_Assign copies from another instance before returning
 * this one.
 */
namespace GMessageLib
{
	public class GSecretPassword
	{
		public GSecretPassword()
		{}

		#region =========== Operator Overloads ==============

		/// <summary>
		/// A null stPassword throws NullReferenceException.
		/// </summary>
		public GSecretPassword op_Assign(GSecretPassword stPassword)
		{
			this.m_sSecretPassword = stPassword.m_sSecretPassword;
			return this;
		}
		#endregion
   
		public string SecretPassword
		{
			get { return m_sSecretPassword; }
			set { m_sSecretPassword= value; }
		}

		private string m_sSecretPassword;
	}
}
