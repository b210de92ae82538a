/*
 * Holds three settings (trace directory, trace level and port number) with defaults set in the
 * constructor; the properties store and return values as given, with no range or null checks.
 */
using System;

namespace GMessageLib
{
	/// <summary>
	/// GProfile の概要の説明です。
	/// </summary>
	public class GSystemProfile
	{
		String m_sTraceDirectory;
		Int32 m_nTraceLevel;
		UInt16	m_nPortNumber;
		public GSystemProfile()
		{
			// The trace defaults here are the same ones the GTrace constructor sets.
			m_nPortNumber = 34344;
			m_nTraceLevel = 1;
			m_sTraceDirectory = ".\\Trace";
		}

		/// <summary>
		/// トレースディレクトリのセット・取得。
		/// </summary>
		public string TraceDirectory
		{
			set
			{
				m_sTraceDirectory = value;
			}
			get
			{
				return m_sTraceDirectory;
			}
		}

		/// <summary>
		/// トレースレベルのセット・取得。
		/// </summary>
		public Int32 TraceLevel
		{
			set
			{
				m_nTraceLevel = value;
			}
			get
			{
				return m_nTraceLevel;
			}
		}

		/// <summary>
		/// ポート番号のセット・取得。
		/// </summary>
		public UInt16 PortNumber
		{
			set
			{
				m_nPortNumber = value;
			}
			get
			{
				return m_nPortNumber;
			}
		}
	}
}
