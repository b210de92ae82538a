/*
 * Polls a POP mailbox on a background thread and turns new mail into either a stored messenger
 * message or a tray alert. Start launches PopWatchThread, which calls PopWatch once per polling
 * interval with one GPopClient that keeps the UIDL list between rounds. PopWatch reloads settings
 * when the settings file's write time changes, hands mail carrying a messenger ID to
 * RecvMessengerMail, and collects From and Subject lines of other new mail. It then notifies the
 * owning GServer through Form.Invoke. The last alert is kept in static fields that GServer reads
 * through SendReceiveIndex and MailMessage.
 */
using System;
using System.Collections;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;

using System.Threading;
using System.Security.Cryptography;

using System.Windows.Forms;

using GMessageLib;

[assembly: InternalsVisibleTo("GMessenger.Tests")]

namespace GMessageSrv 
{
    //***************************************************************
	// 監視クラス
	// サーバデーモンを監視する
    //***************************************************************
    public partial class GWatcher	: IDisposable
	{
		//=========================================================
		// いろいろ
		//=========================================================
		#region 変数
		protected static Form m_hForm;
		/// <summary>
		/// Polling thread created by Start; ReleaseResources aborts it.
		/// </summary>
		protected Thread m_hPopThread;

		/// <summary>
		/// Static, so the last alert is shared across instances; the constructor resets it to null.
		/// </summary>
		private static GMessageLib.GSendRecvIndex m_hstIndex;
		private static string m_sMailMessage;
		#endregion
		#region GenerateProperty

		// 最新の設定受け渡し用
		private static GPopSetting m_hPopSetting = null;
		/// <summary>
		/// Last write time of the POP settings file seen by PopWatch; it starts as
		/// default(DateTime), so the first poll reloads unless the file time equals that value.
		/// </summary>
		private static DateTime m_dtPopSetting = new DateTime();
		#endregion
		//*****************************************************************
		/// <summary>コンストラクタ</summary>
		/// <param name="p_hForm">フォームポインタ</param>
		//*****************************************************************
		public GWatcher(Form p_hForm)
		{
			m_hPopThread = null;
			m_hForm		 = p_hForm;
			m_hstIndex = null;
		}

		//*****************************************************************
		/// <summary>デストラクタ</summary>
		//*****************************************************************
		private void ReleaseResources()
		{
			if(m_hPopThread != null)
			{
				m_hPopThread.Abort();
			}

			if(m_hstIndex != null)
			{
				if(m_hstIndex is IDisposable)
				{
					((IDisposable) m_hstIndex).Dispose();
				}
			}

		}

		//*****************************************************************
		/// <summary>監視サーバスタート</summary>
		//*****************************************************************
		public bool Start()
		{
            GTrace.TraceDebug("GWatcher::Start start");
      		try
			{
				GTrace.TraceInformation("POP監視サーバを起動します。");

				// スレッド起動
				m_hPopThread = new Thread(new ParameterizedThreadStart(this.PopWatchThread));
				// STA and background, so this thread does not keep the process running at exit.
				m_hPopThread.SetApartmentState(System.Threading.ApartmentState.STA);
				m_hPopThread.IsBackground = true;
				// The argument is ignored by PopWatchThread.
				m_hPopThread.Start(null);
			}
			catch (Exception e)
			{
				GTrace.TraceError(0, "GWatcher::Startでエラーが発生しました。{0}", e.Message);
				return false;
			}
			finally
			{
				GTrace.TraceDebug("GWatcher::Start end");
			}

			return true;
		}
		//*****************************************************************
		/// <summary>POP監視スレッド</summary>
		/// <param name="p_hObj">未使用</param>
		//*****************************************************************
		private void PopWatchThread(object p_hObj)
		{
			using(GPopClient hPopClient = new GPopClient())
			{
				// Loads the previously seen UIDLs once, before the first poll.
				hPopClient.GetPrevUIDL();
				while(true)
				{
					// 監視間隔(秒)。設定が無ければ既定値
					Thread.Sleep((m_hPopSetting != null ? m_hPopSetting.PollingTime : new GPopSetting().PollingTime) * 1000);
					try
					{
						PopWatch(hPopClient);
					}
					catch(Exception e)
					{
						// Any exception in a round is logged and the loop goes on with the next
						// interval.
						GTrace.TraceError(0, "POP監視でエラーが発生しました。{0}", e.Message);
					}
				}
			}
		}

		//*****************************************************************
		/// <summary>POPサーバを1回見に行く</summary>
		/// <param name="p_hPopClient">POPクライアント</param>
		//*****************************************************************
		internal void PopWatch(GPopClient p_hPopClient)
		{
			// 設定が書き換わっていたら読み直す
			DateTime dtPopSetting = GConfig.GetPopSettingXmlLastWriteTime();
			// Settings are reloaded only when the file's write time differs from the cached one,
			// so edits saved by the settings dialog take effect on the next round.
			if(dtPopSetting != m_dtPopSetting)
			{
				GConfig.GetPopSetting(ref m_hPopSetting);
				m_dtPopSetting = dtPopSetting;
			}
			// 設定ファイルが無いか、POPを監視しない
			if(m_hPopSetting == null || !m_hPopSetting.IsPopCheck)
			{
				return;
			}

			// A failed Open returns before the try, so Close is not called for it.
			if(!p_hPopClient.Open(m_hPopSetting.PopServer, m_hPopSetting.PortNumber, m_hPopSetting.User, m_hPopSetting.Password))
			{
				return;
			}
			try
			{
				// Each early return inside the try skips Quit and the UIDL saving below, but
				// finally still closes the connection.
				if(!p_hPopClient.GetUIDL())
				{
					return;
				}

				GSendRecvIndex hMailIndex = null;
				StringBuilder hMailText = new StringBuilder();
				foreach(GPopData hPopData in p_hPopClient.PopDatas)
				{
					// Only mails flagged new by GetUIDL are examined; for each, the header is
					// fetched with TOP and decoded before analysis.
					if(!hPopData.m_bNew)
					{
						continue;
					}
					string sHeader = null;
					if(!p_hPopClient.Top(hPopData.m_nIndex, ref sHeader))
					{
						return;
					}
					sHeader = DecodeHeader(sHeader);
					// A header with a messenger ID counts as a messenger mail; when IsFromCheck is
					// on, its sender must also be in the address book, otherwise the mail falls to
					// the alert branch.
					GSendRecvIndex hIndex = GSendRecvManager.AnalyzeRecvHeader(sHeader);

					// X-GMessenger-Idのあるメールはメッセンジャから（アドレス帳チェック時は登録されている送信者だけ）
					if(hIndex != null && hIndex.m_sMsgID != null && (!m_hPopSetting.IsFromCheck || p_hPopClient.IsAddressBookSender(hIndex.m_sFrom)))
					{
						string sMail = null;
						// The whole mail is downloaded and stored; a failed RETR or store ends the
						// round.
						if(!p_hPopClient.Retr(hPopData.m_nIndex, ref sMail) || !RecvMessengerMail(sMail))
						{
							return;
						}
						// Deletion is attempted only after a successful store.
						if(m_hPopSetting.IsDeleteGMessage && !p_hPopClient.Dele(hPopData.m_nIndex))
						{
							return;
						}
					}
					else if(m_hPopSetting.IsAlert)
					{
						// 差出人と件名を通知する
						hMailIndex = new GSendRecvIndex();
						// Only the last alerted mail's index survives the loop, while hMailText
						// gathers From and Subject lines from every alerted mail.
						hMailIndex.m_nSendRecv = 1;
						hMailIndex.m_nBodyType = (int)GMessage.MessageID.SENDTEXT;
						// Splits on CRLF not followed by space or tab, so folded lines stay
						// joined: "Subject: a\r\n b\r\nFrom: x" gives "Subject: a\r\n b" and
						// "From: x".
						foreach(string sLine in Regex.Split(sHeader, "\r\n(?![ \t])"))
						{
							if(sLine.StartsWith("From:", StringComparison.OrdinalIgnoreCase) || sLine.StartsWith("Subject:", StringComparison.OrdinalIgnoreCase))
							{
								hMailText.Append(sLine).Append("\r\n");
							}
						}
					}
				}

				p_hPopClient.Quit();
				// Reached only when every new mail was handled without an early return.
				p_hPopClient.SavePrevUIDL();
				p_hPopClient.SetNewUIDL();

				if(hMailIndex != null)
				{
					m_hstIndex = hMailIndex;
					m_sMailMessage = hMailText.ToString();
					// Type 1 switches the tray to the mail icon; the tooltip is cut to its first
					// 63 characters.
					m_hForm.Invoke(((GServer)m_hForm).m_hTaskChangeNotifyDelegate, new object[]{m_sMailMessage.Length > 63 ? m_sMailMessage.Substring(0, 63) : m_sMailMessage, 1});
				}
			}
			finally
			{
				p_hPopClient.Close();
			}
		}

		//*****************************************************************
		/// <summary>メッセンジャからのメールを保存してキャラクタに表示させる</summary>
		/// <param name="p_sMail">メール全体</param>
		//*****************************************************************
		private unsafe bool RecvMessengerMail(string p_sMail)
		{
			// The raw mail is saved before any parsing.
			GSendRecvManager.SaveOriginalMail(p_sMail);

			// ヘッダ(ASCII以外はRFC2047)と本文に分ける
			int nFind = p_sMail.IndexOf("\r\n\r\n");
			// nFind + 2 keeps the last header CRLF; the body starts after the blank line at nFind
			// + 4.
			string sHeader = DecodeHeader(p_sMail.Substring(0, nFind + 2));
			GSendRecvIndex hIndex = GSendRecvManager.AnalyzeRecvHeader(sHeader);
			if(hIndex == null)
			{
				return false;
			}
			hIndex.m_sAttachDir = "";

			// マルチパートの先頭が本文(UTF-8をBase64で)、続きが添付ファイル(Base64で)
			string sBody = null;
			ArrayList hListAttach = new ArrayList();
			ArrayList hListAttName = new ArrayList();
			// Splitting on "--" plus the boundary from the header leaves the preamble at index 0
			// and the closing tail last, so only indexes 1 to Length - 2 are parts; with 4 pieces,
			// piece 1 is the UTF-8 body and piece 2 an attachment.
			string[] hArrayPart = p_sMail.Substring(nFind + 4).Split(new string[]{"--" + Regex.Match(sHeader, "boundary=\"([^\"]*)\"").Groups[1].Value}, StringSplitOptions.None);
			for(int nCnt = 1; nCnt < hArrayPart.Length - 1; nCnt++)
			{
				int nPart = hArrayPart[nCnt].IndexOf("\r\n\r\n");
				byte[] hData = Convert.FromBase64String(hArrayPart[nCnt].Substring(nPart + 4));
				if(nCnt == 1)
				{
					sBody = Encoding.UTF8.GetString(hData);
				}
				else
				{
					hListAttach.Add(hData);
					// The attachment name comes from the part's filename parameter, decoded like a
					// header.
					hListAttName.Add(DecodeHeader(Regex.Match(hArrayPart[nCnt].Substring(0, nPart), "filename=\"([^\"]*)\"").Groups[1].Value));
				}
			}

			int nFileOffset = 0;
			int nFileSize = 0;
			string sFileName = null;
			// メッセージ受信サーバと同じログファイルに書くので
			lock(typeof(GMsgServer))
			{
				// Runs under the lock on typeof(GMsgServer), shared with any code that locks that
				// type, because both write the same log; the attachment directory is written into
				// hIndex.
				if(hListAttach.Count > 0 && !GSendRecvManager.SaveAttachForReceiveLog(hListAttach, hListAttName, ref hIndex.m_sAttachDir))
				{
					return false;
				}
				// SaveData returns the offset, size and file name of the stored text, the first
				// two through pointers, which is why the method is unsafe.
				if(!GSendRecvManager.SaveData(sHeader, sBody, &nFileOffset, &nFileSize, ref sFileName, 1))
				{
					return false;
				}
			}
			hIndex.m_nFileOffset = nFileOffset;
			hIndex.m_nFileSize = nFileSize;
			hIndex.m_sFileName = sFileName;
			// The index is appended to history and log only after the data is saved.
			GSendRecvManager.AppendHistoryIndex(hIndex, 20);
			GSendRecvManager.AppendLogIndex(hIndex, 1);

			GTrace.TraceInformation("メールのメッセージを表示するスレッド起動");
			Thread hThread = new Thread(new ParameterizedThreadStart(GCharaManager.CharaStartThread));
			hThread.SetApartmentState(System.Threading.ApartmentState.STA);
			hThread.IsBackground = true;
			// The character display runs on its own STA background thread so the polling thread is
			// not held up.
			hThread.Start(new GCharaManager(hIndex, sHeader, sBody));
			return true;
		}

		//*****************************************************************
		/// <summary>ヘッダのエンコード(=?charset?B?...?= / Q)を戻す</summary>
		/// <param name="p_sText">ヘッダの行</param>
		//*****************************************************************
		private static string DecodeHeader(string p_sText)
		{
			// Replaces each RFC 2047 encoded word and drops whitespace between two adjacent
			// encoded words. B text is Base64; Q text turns '_' into space and =XX into that byte
			// via code page 28591 (ISO-8859-1), whose chars map one-to-one to bytes. Example:
			// "=?ISO-8859-1?Q?caf=E9?=" gives "café". Unknown charsets or bad data leave the word
			// as it was.
			return Regex.Replace(p_sText, "=\\?([^?]+)\\?([BbQq])\\?([^?]*)\\?=(\\s+(?==\\?))?", delegate(Match p_hMatch)
			{
				try
				{
					string sText = p_hMatch.Groups[3].Value;
					byte[] hBytes = (p_hMatch.Groups[2].Value.ToUpper() == "B") ? Convert.FromBase64String(sText)
						: Encoding.GetEncoding(28591).GetBytes(Regex.Replace(sText.Replace('_', ' '), "=([0-9A-Fa-f]{2})", hHex => ((char)Convert.ToByte(hHex.Groups[1].Value, 16)).ToString()));
					return Encoding.GetEncoding(p_hMatch.Groups[1].Value).GetString(hBytes);
				}
				catch(Exception)
				{
					// 戻せないものはそのまま
					return p_hMatch.Value;
				}
			});
		}

		//＜プロパティ＞
		public GMessageLib.GSendRecvIndex SendReceiveIndex
		{
			get
			{
				// Static data, so every instance reports the same last alert.
				return m_hstIndex;
			}
		}

		public string MailMessage
		{
			get
			{
				return m_sMailMessage;
			}
		}

		//*****************************************************************
		/// <summary>解放</summary>
		//*****************************************************************

		protected virtual void Dispose(bool disposing)
		{
			// Resources are released only when disposing is true.
			if(disposing)
			{
				this.ReleaseResources();
			}
		}
		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

	}
}
