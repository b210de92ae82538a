/*
 * Plain value record that pairs a message index with its UIDL text and two flags.
 */
using System.Net.Sockets;
using GMessageLib;

namespace GMessageSrv {
	public struct GPopData {
		public int m_nIndex;
		public string m_sUIDL;
		public bool m_bNew;
		public bool m_bGMessenger;
	}
}
