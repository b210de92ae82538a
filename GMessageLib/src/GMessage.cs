namespace GMessageLib
{
	/// <summary>
	/// メッセージの定義
	/// </summary>
	public class GMessage
	{
		/// <summary>
		/// メッセージ本文の種別（GSendRecvIndex.m_nBodyType の値）
		/// </summary>
		public enum MessageID
		{
			SENDHTML		= 0,
			SENDTEXT		= 1,
			SENDRICHTEXT	= 4,
			SENDVECTOR		= 16,
			SENDFILE		= 17,
			SENDIMAGE		= 18
		}
	}

	/// <summary>
	/// トレースに渡すエラー番号
	/// </summary>
	public class GErrorCode
	{
		public const int ERRORCODE_INIT = 1;
	}
}
