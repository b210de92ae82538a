/*
 * Tests the server's POP watcher by running it against Pop3Responder, a minimal POP3 mailbox on a
 * loopback socket that records every command it gets. Each test writes pop.xml through GConfig and
 * builds a GPopClient that has loaded its previous UIDLs. It then calls GWatcher.PopWatch for a
 * round and checks the history index, the saved mail files, notices and commands sent. The
 * constructor and Dispose both delete pop.xml and prevuidl.xml, so no UIDL carries over between
 * tests. EndShows waits for, then closes, the character show a saved message starts.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using GMessageLib;
using GMessageSrv;
using Xunit;
using static GMessenger.Tests.TestSupport;

namespace GMessenger.Tests
{
	/// <summary>
	/// GMessageSrv's POP watcher against a POP3 responder on loopback; pop.xml is written through GConfig
	/// as the settings dialog does. Each test starts and ends without pop.xml and prevuidl.xml.
	/// </summary>
	public class GWatcherTests : IDisposable
	{
		/// <summary>
		/// A POP3 mailbox on loopback: UIDL, TOP n 0, RETR, DELE, QUIT, dot-stuffed replies; records the commands.
		/// </summary>
		class Pop3Responder : IDisposable
		{
			/// <summary>
			/// Port 0 lets the system pick a free port, which Port reads back.
			/// </summary>
			readonly TcpListener m_hListener;
			readonly string[] m_hMails;
			/// <summary>
			/// This is a per-responder UIDL prefix. Mail index i is listed as number i + 1 with id
			/// prefix + i, so the third mail is "3 &lt;prefix&gt;2".
			/// </summary>
			readonly string m_sRun = Guid.NewGuid().ToString("N");
			/// <summary>
			/// Holds every line the client sent, in order, across all connections.
			/// </summary>
			public readonly List<string> Commands = new List<string>();
			/// <summary>
			/// When set, the first RETR closes the connection with no reply, a round cut off
			/// midway. The flag is cleared so later RETRs are answered.
			/// </summary>
			public bool DropFirstRetr;

			public Pop3Responder(params string[] p_hMails) : this(IPAddress.Loopback, p_hMails)
			{
			}

			public Pop3Responder(IPAddress p_hAddress, params string[] p_hMails)
			{
				m_hListener = new TcpListener(p_hAddress, 0);
				m_hMails = p_hMails;
				m_hListener.Start();
				// Background, so a responder still blocked in accept does not keep the test
				// process alive.
				new Thread(Run) { IsBackground = true }.Start();
			}

			public int Port { get { return ((IPEndPoint)m_hListener.LocalEndpoint).Port; } }

			void Run()
			{
				try
				{
					while (true)
					{
						// Connections are served one after another. Each round of the watcher is
						// one connection.
						using (TcpClient hClient = m_hListener.AcceptTcpClient())
						{
							// A client silent for 10 seconds makes ReadLine throw. The outer catch
							// takes that exception, so the responder stops serving.
							hClient.ReceiveTimeout = 10000;
							StreamReader hReader = new StreamReader(hClient.GetStream(), Encoding.ASCII);
							StreamWriter hWriter = new StreamWriter(hClient.GetStream(), Encoding.ASCII) { NewLine = "\r\n", AutoFlush = true };
							hWriter.WriteLine("+OK ready");
							string sLine;
							while ((sLine = hReader.ReadLine()) != null)
							{
								lock (Commands) Commands.Add(sLine);
								string[] hArg = sLine.Split(' ');
								// This is checked before the +OK, so the client gets no reply at
								// all before the connection closes.
								if (hArg[0] == "RETR" && DropFirstRetr)
								{
									DropFirstRetr = false;
									break;
								}
								// Every command gets +OK, including USER, PASS and any unknown
								// ones.
								hWriter.WriteLine("+OK");
								if (hArg[0] == "UIDL")
								{
									for (int i = 0; i < m_hMails.Length; i++)
										hWriter.WriteLine((i + 1) + " " + m_sRun + i);
									hWriter.WriteLine(".");
								}
								else if (hArg[0] == "TOP" || hArg[0] == "RETR")
								{
									// POP message numbers start at 1, the array at 0.
									string sMail = m_hMails[int.Parse(hArg[1]) - 1];
									if (hArg[0] == "TOP")
										sMail = sMail.Substring(0, sMail.IndexOf("\r\n\r\n") + 2);
									// Dot-stuffing: each line that starts with a dot gets a second
									// one, so the client can tell it from the terminating "."
									// line.
									hWriter.Write(Regex.Replace(sMail, "^\\.", "..", RegexOptions.Multiline));
									hWriter.WriteLine(".");
								}
								else if (hArg[0] == "QUIT")
									break;
							}
						}
					}
				}
				catch (Exception)
				{
					// Dispose stopped the listener.
				}
			}

			public void Dispose()
			{
				m_hListener.Stop();
			}
		}

		static string SettingFile(string p_sDir, string p_sName)
		{
			// Built as the program builds its paths, so it finds the same file with or without MONO_IOMAP.
			return Path.GetDirectoryName(typeof(GConfig).Assembly.Location) + "\\Data\\" + Environment.UserName + "\\" + p_sDir + "\\" + p_sName;
		}

		/// <summary>
		/// Clears leftovers from an earlier run before the test starts.
		/// </summary>
		public GWatcherTests()
		{
			Dispose();
		}

		public void Dispose()
		{
			File.Delete(SettingFile("Setting", "pop.xml"));
			File.Delete(SettingFile("Temporary", "prevuidl.xml"));
		}

		static string B64(string p_sText)
		{
			return Convert.ToBase64String(Encoding.UTF8.GetBytes(p_sText));
		}

		/// <summary>
		/// A mail as GMessenger's SMTP sending writes it, plus a multipart preamble line that starts with a dot.
		/// </summary>
		static string MessengerMail(string p_sId, string p_sFrom, string p_sBody)
		{
			// The body is base64 UTF-8 inside a multipart part. The dotted preamble line gets
			// stuffed by the responder and must come back unstuffed in the saved original.
			return "From: <" + p_sFrom + ">\r\nTo: <me@localhost>\r\nSubject: Genius Messenger\r\nMIME-Version: 1.0\r\n"
				+ "X-GMessenger-Id: " + p_sId + "\r\nX-GMessenger-From: =?UTF-8?B?" + B64("送る人(" + p_sFrom + ")") + "?=\r\n"
				+ "X-GMessenger-To: =?UTF-8?B?" + B64("受ける人(me@localhost)") + "?=\r\nX-GMessenger-Size: 200,100\r\n"
				+ "X-GMessenger-Plugin: GMPNChikan.gpl\r\nX-GMessenger-Speed: 10\r\nX-GMessenger-Hosyu: 0\r\n"
				+ "X-GMessenger-Date: 2026/12/13 10:00:00\r\nX-GMessenger-BodyType: 1\r\nX-GMessenger-MsgType: 0\r\n"
				+ "Content-Type: multipart/mixed; boundary=\"b0\"\r\n\r\n.preamble\r\n--b0\r\nContent-Type: text/plain; charset=utf-8\r\n"
				+ "Content-Transfer-Encoding: base64\r\n\r\n" + B64(p_sBody) + "\r\n--b0--\r\n";
		}

		static void WritePopSetting(int p_nPort, bool p_bAlert, bool p_bFromCheck, bool p_bDelete)
		{
			GPopSetting hSetting = new GPopSetting();
			hSetting.IsPopCheck = true;
			hSetting.PopServer = "127.0.0.1";
			hSetting.PortNumber = p_nPort;
			hSetting.User = "user";
			hSetting.Password = "pass";
			hSetting.PollingTime = 3600;
			hSetting.IsAlert = p_bAlert;
			hSetting.IsFromCheck = p_bFromCheck;
			hSetting.IsDeleteGMessage = p_bDelete;
			Assert.True(GConfig.SetPopSetting(hSetting));
		}

		static GPopClient NewPopClient()
		{
			GPopClient hPopClient = new GPopClient();
			// prevuidl.xml was deleted, so loading must still succeed, starting with no known
			// UIDLs.
			Assert.True(hPopClient.GetPrevUIDL());
			return hPopClient;
		}

		static bool InHistory(string p_sId)
		{
			// A null index counts as an empty history.
			return (GSendRecvManager.LoadHistoryIndex() ?? new GSendRecvIndex[0]).Any(x => x.m_sMsgID == p_sId);
		}

		[Fact]
		public void RoundSavesMessengerMailAndNotifiesOtherMailThenFindsNothingNew()
		{
			string sId = Guid.NewGuid().ToString("N").Substring(0, 16);
			// An encoded-word subject followed by 60 characters makes the mail message longer than
			// the 63 characters a notice carries.
			string sSubject = "=?ISO-2022-JP?B?" + Convert.ToBase64String(Encoding.GetEncoding("iso-2022-jp").GetBytes("お知らせ")) + "?=";
			using (Pop3Responder hPop = new Pop3Responder(MessengerMail(sId, "sender@localhost", "こんにちは"),
				"From: someone@localhost\r\nSubject: " + sSubject + " " + new string('x', 60) + "\r\n\r\n..body\r\n"))
			using (GServer hForm = new GServer(0))
			{
				hForm.Show();
				List<string> hNotices = new List<string>();
				// Each notice is recorded as "number:text" so one assertion can check both.
				hForm.m_hTaskChangeNotifyDelegate = (s, n) => hNotices.Add(n + ":" + s);
				WritePopSetting(hPop.Port, true, false, false);
				GWatcher hWatcher = new GWatcher(hForm);
				GPopClient hPopClient = NewPopClient();

				hWatcher.PopWatch(hPopClient);

				GSendRecvIndex hIndex = GSendRecvManager.LoadHistoryIndex().Last();
				Assert.Equal(sId, hIndex.m_sMsgID);
				Assert.Equal("sender@localhost", hIndex.m_sFrom);
				string sHeader = null, sBody = null;
				Assert.True(GSendRecvManager.GetData(ref sHeader, ref sBody, hIndex));
				Assert.Equal("こんにちは\r\n", sBody);
				string sMailDir = SettingFile("Log\\Mail\\\\" + DateTime.Now.ToString("yyyyMM"), DateTime.Now.ToString("yyyyMMdd"));
				// The original mail is the day's last numbered file, found as SaveOriginalMail numbers them.
				string sOriginal = null;
				// Files are numbered 0000.txt, 0001.txt and so on. The last existing one is read
				// as UTF-16.
				for (int i = 0; File.Exists(sMailDir + "\\" + i.ToString("d4") + ".txt"); i++)
					sOriginal = File.ReadAllText(sMailDir + "\\" + i.ToString("d4") + ".txt", Encoding.Unicode);
				Assert.Contains(sId, sOriginal);
				Assert.Contains("\r\n.preamble\r\n", sOriginal);
				Assert.Contains("Subject: お知らせ", hWatcher.MailMessage);
				Assert.Equal(1, hNotices.Count);
				// The notice is number 1 with the first 63 characters of the mail message.
				Assert.Equal("1:" + hWatcher.MailMessage.Substring(0, 63), hNotices[0]);
				Assert.DoesNotContain(hPop.Commands, x => x.StartsWith("DELE"));

				// The second round finds both UIDLs already known, so no notice is added. The TOP
				// and QUIT counts below cover both rounds together.
				hWatcher.PopWatch(hPopClient);

				Assert.Equal(1, hNotices.Count);
				Assert.Equal(2, hPop.Commands.Count(x => x.StartsWith("TOP")));
				Assert.Equal(2, hPop.Commands.Count(x => x == "QUIT"));
				EndShows(1);
			}
		}

		[Fact]
		public void FromCheckTakesOnlyAddressBookSendersAndDeleteRemovesThem()
		{
			string sKnown = Guid.NewGuid().ToString("N").Substring(0, 16), sUnknown = Guid.NewGuid().ToString("N").Substring(0, 16);
			string sAddressFile = SettingFile("Setting", "address.xml");
			// address.xml is rewritten for this test, so its old bytes are put back in finally.
			byte[] hSaved = File.Exists(sAddressFile) ? File.ReadAllBytes(sAddressFile) : null;
			try
			{
				GAddressCollection hAddresses = new GAddressCollection();
				hAddresses.AddAddress(new GAddress { Name = "知人", EmailAddress = sKnown + "@localhost" });
				Assert.True(GConfig.SetAddressList(ref hAddresses));
				using (Pop3Responder hPop = new Pop3Responder(MessengerMail(sKnown, sKnown + "@localhost", "known"), MessengerMail(sUnknown, sUnknown + "@localhost", "unknown")))
				{
					WritePopSetting(hPop.Port, false, true, true);
					// With no server form, the round runs without any notice target.
					new GWatcher(null).PopWatch(NewPopClient());

					Assert.True(InHistory(sKnown));
					Assert.False(InHistory(sUnknown));
					// Only message 1, the mail from the address book sender, may be deleted.
					Assert.Equal(new[] { "DELE 1" }, hPop.Commands.Where(x => x.StartsWith("DELE")));
					Assert.Equal("QUIT", hPop.Commands.Last());
					EndShows(1);
				}
			}
			finally
			{
				if (hSaved != null)
					File.WriteAllBytes(sAddressFile, hSaved);
				else
					File.Delete(sAddressFile);
			}
		}

		[Fact]
		public void PopServerOnIPv6LoopbackIsReached()
		{
			using (Pop3Responder hPop = new Pop3Responder(IPAddress.IPv6Loopback))
			using (GPopClient hPopClient = new GPopClient())
			{
				// Only the greeting is awaited before USER and PASS, and nothing else is sent.
				Assert.True(hPopClient.Open("::1", hPop.Port, "user", "pass"));
				Assert.Equal(new[] { "USER user", "PASS pass" }, hPop.Commands);
			}
		}

		[Fact]
		public void RoundCutOffMidwayIsFetchedAgainNextRound()
		{
			string sId = Guid.NewGuid().ToString("N").Substring(0, 16);
			// The first round is cut at RETR, so the mail is neither saved nor kept as seen. The
			// second round must then fetch it.
			using (Pop3Responder hPop = new Pop3Responder(MessengerMail(sId, "sender@localhost", "again")) { DropFirstRetr = true })
			{
				WritePopSetting(hPop.Port, false, false, false);
				GWatcher hWatcher = new GWatcher(null);
				GPopClient hPopClient = NewPopClient();

				hWatcher.PopWatch(hPopClient);
				Assert.False(InHistory(sId));

				hWatcher.PopWatch(hPopClient);
				Assert.True(InHistory(sId));
				EndShows(1);
			}
		}
	}
}
