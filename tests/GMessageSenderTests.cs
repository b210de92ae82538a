/*
 * Tests GMessenger's sending end to end through the GSendResult dialog. NewForm builds the main
 * window with a sender name and address. The dialog is given one or more addresses and shown.
 * WaitEnd pumps messages until the dialog's m_bCanClose flag is set, then returns each row's
 * status text. Targets include a GMsgServer on a free loopback port, ports nobody listens on, a
 * listener that never answers, and an in-test SMTP responder thread. Afterwards the send and
 * receive log indexes under the shared data folder are checked.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using GMessageLib;
using GMessageSrv;
using Xunit;
using static GMessenger.Tests.TestSupport;

namespace GMessenger.Tests
{
	/// <summary>
	/// GMessenger's sending as its users meet it: the send-result dialog sends over TCP to a GMessageSrv on
	/// loopback or by mail to an SMTP responder in the test, and saves what was sent.
	/// </summary>
	public class GMessageSenderTests
	{
		static GSendRecvIndex[] LogList(string p_sSendRecv)
		{
			// LoadIndex can return null, for example before the month has a folder, so an empty
			// array stands in.
			return GSendRecvManager.LoadIndex(Path.Combine(DataDir(), "Root", p_sSendRecv, DateTime.Now.ToString("yyyyMM")), null) ?? new GSendRecvIndex[0];
		}

		// The main window as Main makes it; its handle must exist for the history reload.
		static GForm NewForm()
		{
			GForm hForm = new GForm();
			Assert.True(hForm.IsInitializeSuccess);
			// Reading Handle creates the window handle if it does not exist yet.
			Assert.NotEqual(IntPtr.Zero, hForm.Handle);
			hForm.PrivateProfile.Name = "送る人";
			hForm.PrivateProfile.EmailAddress = "me@example.com";
			return hForm;
		}

		static GAddressCollection Addresses(params GAddress[] p_hArray)
		{
			GAddressCollection hAddresses = new GAddressCollection();
			foreach (GAddress hAddress in p_hArray)
			{
				hAddresses.AddAddress(hAddress);
			}
			return hAddresses;
		}

		static GAddress Tcp(string p_sName, int p_nPort)
		{
			// SendDefault 0 picks the IP and port, where SendMail uses 2 with an e-mail address.
			return new GAddress { Name = p_sName, IPPrimary = "127.0.0.1", PortPrimary = p_nPort, SendDefault = 0 };
		}

		// Pumps the dialog until its thread ends (the dialog may close again), then gives each row's status.
		static string[] WaitEnd(GSendResult p_hResult)
		{
			// The test thread owns the dialog, so DoEvents lets its queued updates run. 1500
			// rounds of 20 ms give about 30 seconds.
			for (int i = 0; i < 1500 && !Field<bool>(p_hResult, "m_bCanClose"); i++)
			{
				Application.DoEvents();
				Thread.Sleep(20);
			}
			Assert.True(Field<bool>(p_hResult, "m_bCanClose"), "the send never ended");
			// The third column holds each row's status text.
			return Field<ListView>(p_hResult, "m_hListResult").Items.Cast<ListViewItem>().Select(i => i.SubItems[2].Text).ToArray();
		}

		[Fact]
		public void MessageSentToTheServerArrivesWithAttachmentAndIsSavedOnBothSides()
		{
			// The Guid keeps the body unique across runs, so the server's copy can be told apart.
			string sBody = "こんにちは " + Guid.NewGuid().ToString("N");
			string sAttach = Path.Combine(Path.GetTempPath(), "送信添付.bin");
			// 3000 bytes of i*7, wrapped to a byte.
			byte[] hAttach = Enumerable.Range(0, 3000).Select(i => (byte)(i * 7)).ToArray();
			File.WriteAllBytes(sAttach, hAttach);
			int nPort = FreePort();
			// Counted before the send, so exactly one new entry can be expected.
			int nSent = LogList("Send").Length;

			using (GMsgServer hServer = new GMsgServer())
			using (GForm hForm = NewForm())
			using (GSendResult hResult = new GSendResult(Addresses(Tcp("相手", nPort)), 320, 200, sBody, "GMPNChikan.gpl", 1, new[] { sAttach }, true, hForm))
			{
				// The server is listening before the dialog is shown.
				Assert.True(hServer.StartServer(nPort));
				hResult.Show();
				Assert.Equal(new[] { "送信成功" }, WaitEnd(hResult));
			}

			// The sender's log, history and viewer index.
			GSendRecvIndex[] hSentList = LogList("Send");
			Assert.Equal(nSent + 1, hSentList.Length);
			GSendRecvIndex hSent = hSentList.Last();
			string sHeader = null, sSavedBody = null;
			Assert.True(GSendRecvManager.GetData(ref sHeader, ref sSavedBody, hSent));
			Assert.Contains("X-GMessenger-From: 送る人(me@example.com)", sHeader);
			// The stored body gains a trailing CRLF.
			Assert.Equal(sBody + "\r\n", sSavedBody);
			// Holds 0 for a sent message, the target host as To, the balloon size and plugin given
			// to the dialog, crypt mode 1 and body type 1.
			Assert.Equal(new object[] { 0, "127.0.0.1", 320, 200, "GMPNChikan.gpl", 1, 1 },
				new object[] { hSent.m_nSendRecv, hSent.m_sTo, hSent.m_nBalloonWidth, hSent.m_nBalloonHeight, hSent.m_sPluginName, hSent.m_nCryptMode, hSent.m_nBodyType });
			Assert.Contains(GSendRecvManager.LoadHistoryIndex(), h => h.m_sMsgID == hSent.m_sMsgID && h.m_nSendRecv == 0);
			// The attachment folder is stored with backslashes and is converted for this
			// platform's path.
			Assert.Equal(hAttach, File.ReadAllBytes(Path.Combine(DataDir(), "Log", "Send", "Attach", hSent.m_sAttachDir.Replace('\\', '/'), "送信添付.bin")));

			// The server's side, written by its receive thread.
			GSendRecvIndex hRecv = null;
			// The server saves on its own receive thread, so this polls for up to about 10
			// seconds.
			for (int i = 0; i < 100 && hRecv == null; i++)
			{
				Thread.Sleep(100);
				hRecv = LogList("Receive").LastOrDefault(h => h.m_sMsgID == hSent.m_sMsgID);
			}
			Assert.NotNull(hRecv);
			Assert.True(GSendRecvManager.GetData(ref sHeader, ref sSavedBody, hRecv));
			Assert.Equal(sBody + "\r\n", sSavedBody);
			// The receiver keeps only the address inside the From field's parentheses.
			Assert.Equal("me@example.com", hRecv.m_sFrom);
			Assert.Equal(hAttach, File.ReadAllBytes(Path.Combine(DataDir(), "Log", "Receive", "Attach", hRecv.m_sAttachDir.Replace('\\', '/'), "送信添付.bin")));
			EndShows(1);
		}

		[Fact]
		public void SendToAClosedPortFailsOnlyForTheSelectedRowAndSavesNothing()
		{
			int nSent = LogList("Send").Length;
			// Two free ports that nothing listens on.
			GAddressCollection hAddresses = Addresses(Tcp("一", FreePort()), Tcp("二", FreePort()));
			using (GForm hForm = NewForm())
			using (GSendResult hResult = new GSendResult(hAddresses, hForm))
			{
				hResult.Show();
				// As the dialog's re-send button does for the selected first row.
				typeof(GSendResult).GetField("m_bCanClose", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(hResult, false);
				// The last argument {0} limits the send to the first row.
				Assert.True(new GMessageSender().Send(hAddresses, 100, 100, "本文", "GMPNChikan.gpl", 1, null, false, hForm, hResult, new[] { 0 }));
				string[] hRows = WaitEnd(hResult);
				Assert.StartsWith("送信失敗。", hRows[0]);
				// The unselected second row is never tried, so its status stays empty.
				Assert.Equal("", hRows[1]);
			}
			// A failed send writes no log entry.
			Assert.Equal(nSent, LogList("Send").Length);
		}

		[Fact]
		public void StopButtonEndsASendThatGetsNoReply()
		{
			// Takes the connection but never answers.
			TcpListener hSilent = new TcpListener(IPAddress.Loopback, 0);
			hSilent.Start();
			try
			{
				using (GForm hForm = NewForm())
				using (GSendResult hResult = new GSendResult(Addresses(Tcp("無言", ((IPEndPoint)hSilent.LocalEndpoint).Port)), 100, 100, "本文", "GMPNChikan.gpl", 1, null, false, hForm))
				{
					hResult.Show();
					// Stop is clicked at once, while the send is still waiting for the silent
					// listener.
					Field<ToolStripButton>(hResult, "m_hToolStripBtnStop").PerformClick();
					Assert.Equal(new[] { "中断しました。" }, WaitEnd(hResult));
				}
			}
			finally
			{
				hSilent.Stop();
			}
		}

		[Fact]
		public void ConnectionTestSucceedsAgainstTheServer()
		{
			int nPort = FreePort();
			using (GMsgServer hServer = new GMsgServer())
			using (GForm hForm = NewForm())
			using (GSendResult hResult = new GSendResult(Addresses(Tcp("相手", nPort)), hForm))
			{
				Assert.True(hServer.StartServer(nPort));
				hResult.Show();
				// The connection test acts on the selected row.
				Field<ListView>(hResult, "m_hListResult").Items[0].Selected = true;
				Field<ToolStripButton>(hResult, "m_hToolStripBtnTest").PerformClick();
				Assert.Equal(new[] { "接続成功" }, WaitEnd(hResult));
			}
		}

		// A small SMTP server on loopback: answers each command, refuses RCPT with p_sRcptReply, records the session.
		static Thread SmtpResponder(TcpListener p_hListener, string p_sRcptReply, StringBuilder p_hSession)
		{
			// Serves one client only, then the thread ends.
			Thread hThread = new Thread(() =>
			{
				using (TcpClient hClient = p_hListener.AcceptTcpClient())
				{
					// A 10-second receive timeout ends the loop if the client stops talking.
					hClient.ReceiveTimeout = 10000;
					StreamReader hReader = new StreamReader(hClient.GetStream(), Encoding.ASCII);
					StreamWriter hWriter = new StreamWriter(hClient.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
					hWriter.WriteLine("220 test ESMTP");
					bool bData = false;
					string sLine;
					while ((sLine = hReader.ReadLine()) != null)
					{
						// Every line is recorded, including the message lines sent after DATA.
						p_hSession.Append(sLine).Append("\r\n");
						if (bData)
						{
							// During DATA only a lone dot ends the message; the other lines get no
							// reply.
							if (sLine == ".")
							{
								bData = false;
								hWriter.WriteLine("250 queued");
							}
						}
						else if (sLine.StartsWith("EHLO"))
							hWriter.Write("250-test\r\n250 AUTH PLAIN LOGIN\r\n");
						else if (sLine.StartsWith("AUTH"))
							hWriter.WriteLine("235 ok");
						else if (sLine.StartsWith("RCPT"))
							hWriter.WriteLine(p_sRcptReply);
						else if (sLine == "DATA")
						{
							bData = true;
							hWriter.WriteLine("354 go on");
						}
						else if (sLine == "QUIT")
						{
							hWriter.WriteLine("221 bye");
							break;
						}
						else
							hWriter.WriteLine("250 ok");
					}
				}
			});
			hThread.IsBackground = true;
			hThread.Start();
			return hThread;
		}

		static string[] SendMail(string p_sRcptReply, string p_sBody, StringBuilder p_hSession)
		{
			TcpListener hListener = new TcpListener(IPAddress.Loopback, 0);
			// Port 0 again; the chosen port is read back from LocalEndpoint for the profile.
			hListener.Start();
			try
			{
				Thread hThread = SmtpResponder(hListener, p_sRcptReply, p_hSession);
				using (GForm hForm = NewForm())
				{
					// Switches the sender profile to SMTP with authentication and no SSL.
					hForm.PrivateProfile.UseSmtp = true;
					hForm.PrivateProfile.SmtpServer = "127.0.0.1";
					hForm.PrivateProfile.SmtpPortNumber = ((IPEndPoint)hListener.LocalEndpoint).Port;
					hForm.PrivateProfile.IsSmtpOverSSL = false;
					hForm.PrivateProfile.IsSmtpAuth = true;
					hForm.PrivateProfile.SmtpUser = "user";
					hForm.PrivateProfile.SmtpPassword = "pass";
					GAddress hTo = new GAddress { Name = "メール相手", EmailAddress = "you@example.com", SendDefault = 2 };
					using (GSendResult hResult = new GSendResult(Addresses(hTo), 300, 150, p_sBody, "GMPNChikan.gpl", 1, null, false, hForm))
					{
						hResult.Show();
						string[] hRows = WaitEnd(hResult);
						// The responder ends after QUIT or on timeout, and the session must be
						// complete before it is read.
						Assert.True(hThread.Join(10000));
						return hRows;
					}
				}
			}
			finally
			{
				hListener.Stop();
			}
		}

		[Fact]
		public void MailThroughSmtpCarriesTheMessengerHeadersAndTheBody()
		{
			string sBody = "メールの本文 " + Guid.NewGuid().ToString("N");
			StringBuilder hSession = new StringBuilder();
			Assert.Equal(new[] { "送信成功" }, SendMail("250 ok", sBody, hSession));

			string sSession = hSession.ToString();
			// AUTH PLAIN carries base64 of NUL, user, NUL, password.
			Assert.Contains("AUTH PLAIN " + Convert.ToBase64String(Encoding.UTF8.GetBytes("\0user\0pass")) + "\r\n", sSession);
			Assert.Contains("MAIL FROM:<me@example.com>\r\nRCPT TO:<you@example.com>\r\nDATA\r\n", sSession);
			// The session ends with the end-of-data dot, then QUIT.
			Assert.EndsWith(".\r\nQUIT\r\n", sSession);
			// Non-ASCII header values travel as RFC 2047 words; the messenger's own reader sees them decoded.
			string sHead = string.Join("\r\n", sSession.Split(new[] { "\r\n" }, StringSplitOptions.None)
				.Where(s => s.StartsWith("X-GMessenger-"))
				.Select(s => s.Contains("=?UTF-8?B?") ? s.Substring(0, s.IndexOf("=?")) + Encoding.UTF8.GetString(Convert.FromBase64String(s.Substring(s.IndexOf("=?") + 10, s.Length - s.IndexOf("=?") - 12))) : s));
			// Parsed with the same header parser the receiving side uses.
			GSendRecvIndex hIndex = GSendRecvManager.AnalyzeRecvHeader(sHead);
			Assert.Equal(new object[] { "me@example.com", "you@example.com", 300, 150, "GMPNChikan.gpl", 1 },
				new object[] { hIndex.m_sFrom, hIndex.m_sTo, hIndex.m_nBalloonWidth, hIndex.m_nBalloonHeight, hIndex.m_sPluginName, hIndex.m_nBodyType });
			Assert.Contains("X-GMessenger-From: 送る人(me@example.com)", sHead);
			string sPart = sSession.Substring(sSession.IndexOf("Content-Type: text/plain"));
			// The body starts after the blank line that ends the text part's own headers.
			sPart = sPart.Substring(sPart.IndexOf("\r\n\r\n") + 4);
			// The base64 body runs up to the next MIME boundary line, which starts with "\r\n--".
			Assert.Equal(sBody, Encoding.UTF8.GetString(Convert.FromBase64String(sPart.Substring(0, sPart.IndexOf("\r\n--")))));
		}

		[Fact]
		public void MailRefusedBySmtpReportsTheServersReason()
		{
			StringBuilder hSession = new StringBuilder();
			string[] hRows = SendMail("550 no such user", "本文", hSession);
			// The status row carries the SMTP server's own refusal line.
			Assert.Equal("送信失敗。SMTPサーバからエラーが返されました。550 no such user", hRows[0]);
			// After RCPT is refused the client never starts DATA.
			Assert.DoesNotContain("DATA", hSession.ToString());
		}
	}
}
