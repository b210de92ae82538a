using System;

namespace GMessageLib
{
	/// <summary>
	/// ネットワークバイトオーダー（ビッグエンディアン）との変換
	/// </summary>
	public static class Module1
	{
		public static uint htonl(uint p_nHost)
		{
			if (!BitConverter.IsLittleEndian)
			{
				return p_nHost;
			}
			return (p_nHost >> 24) | ((p_nHost >> 8) & 0xFF00) | ((p_nHost << 8) & 0xFF0000) | (p_nHost << 24);
		}

		public static uint ntohl(uint p_nNet)
		{
			return htonl(p_nNet);
		}
	}
}
