/*
 * Holds one server option, a Sound flag that starts false.
 */
namespace GMessageLib
{
	public class GServerConfig
	{
		public bool Sound
		{
			get { return m_bSound; }
			set { m_bSound = value; }
		}

		public GServerConfig()
		{}

		private bool m_bSound;
	}
}
