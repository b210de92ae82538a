/*
 * Appends timestamped lines, each tagged with a level, to one log file per day in a trace
 * directory. The level and directory are static and shared by every caller. Until a GTrace is
 * constructed, the level is 0, so every trace call writes nothing. Constructing one resets the
 * level to 1 and the directory to .\Trace, undoing any earlier SetTraceLogLevel or
 * SetTraceDirectory. Each public method filters by level and hands off to Trace, which swallows
 * every exception.
 */
using System;
using System.Reflection;
using System.Text;
using System.IO;


namespace GMessageLib
{
	public class GTrace : System.IDisposable
	{
		private static String m_sTraceDirectory;
		private static Int32 m_nTraceLevel;
		public GTrace()
		{
			m_nTraceLevel = 1;
			m_sTraceDirectory = ".\\Trace";
		}
		protected virtual void Dispose(bool b)
		{
		}
		public void Dispose()
		{
			Dispose(true) ;
			GC.SuppressFinalize(this) ;
		}


		/// <summary>
		/// Levels run 1 error, 2 warning, 3 information and 4 debug. A message is written when the
		/// current level is at least its own, so level 2 keeps errors and warnings.
		/// </summary>
		public static void TraceDebug(String p_sDescription, params object[] p_hArrayArg)
		{
			if(m_nTraceLevel >= 4)
			{
				Trace(4, 0, p_sDescription, p_hArrayArg);
			}
		}

		public static void TraceInformation(String p_sDescription, params object[] p_hArrayArg)
		{
			if(m_nTraceLevel >= 3)
			{
				Trace(3, 0, p_sDescription, p_hArrayArg);
			}
		}

		public static void TraceWarning(int p_nNumber, String p_sDescription, params object[] p_hArrayArg)
		{
			if(m_nTraceLevel >= 2)
			{
				Trace(2, p_nNumber, p_sDescription, p_hArrayArg);
			}
		}

		public static void TraceError(int p_nNumber, String p_sDescription, params object[] p_hArrayArg)
		{
			if(m_nTraceLevel >= 1)
			{
				Trace(1, p_nNumber, p_sDescription, p_hArrayArg);
			}
		}

		public static void SetTraceDirectory(String p_pszDir, params object[] p_hArrayArg)
		{
			// The path is taken relative to this library's folder, not the working directory;
			// Path.Combine returns p_pszDir unchanged if it is absolute.
			m_sTraceDirectory = Path.Combine(Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location), p_pszDir);
		}

		public static void SetTraceLogLevel(int p_nLevel)
		{
			m_nTraceLevel = p_nLevel;
		}

		protected static void Trace(int p_nLevel, int p_nNumber, String p_sDescription, params object[] p_hArrayArg)
		{
		String pszFileName = null;
		String pszLevel = null;
		String pMsg = null;
			
		FileStream fs = null;
		System.Text.Encoding		hEnc = null;
		byte[] abyData = null;

		try
			{
				System.DateTime hDateTime = System.DateTime.Now;
				// Naming the file by the message's date starts a new file each day.
				pszFileName = m_sTraceDirectory + @"\GM" + hDateTime.ToString("yyyyMMdd") + ".log";

				// ディレクトリが無ければ生成する
				if (!Directory.Exists(m_sTraceDirectory))
					Directory.CreateDirectory(m_sTraceDirectory);

				// レベル情報のセット
				pszLevel = "---";
				// Any level outside 1 to 4 keeps the "---" label.
				switch (p_nLevel)
				{
					case 1:
						pszLevel = "ERR";
						break;
					case 2:
						pszLevel = "WRN";
						break;
					case 3:
						pszLevel = "INF";
						break;
					case 4:
						pszLevel = "DBG";
						break;
				}

				// "HH" is the 24-hour clock, so 1:00 and 13:00 stay apart in the log.
				pMsg = hDateTime.ToString("yyyy/MM/dd HH:mm:ss,");
				// E.g. a warning numbered 255 gives the fields WRN,000000ff, before the
				// description.
				pMsg += pszLevel + ",";
				// Writes the caller's error number as 8 hex digits.
				pMsg += p_nNumber.ToString("x8") + ",";
				// A bad format string in the description throws here and is swallowed below, so
				// that message is lost.
				pMsg += String.Format(p_sDescription, p_hArrayArg) + "\r\n";

				// Append creates the file if it is missing, and FileShare.Read lets the log be
				// read while it is being written.
				fs = new FileStream(pszFileName, FileMode.Append, FileAccess.Write, FileShare.Read);
				try
				{
					// Lines are encoded in code page 932, not the UTF-16 used for the records
					// elsewhere in this library.
					hEnc = Encoding.GetEncoding(932);
					abyData = hEnc.GetBytes(pMsg);
					fs.Write(abyData, 0, abyData.Length);
					fs.Close();
				}
				finally
				{
					fs.Dispose();
				}
			}
			catch (Exception)
			{
			}

		}

	}
}
