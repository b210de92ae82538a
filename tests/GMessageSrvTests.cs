/*
 * Tests GMessageSrv from the outside over raw loopback sockets, plus its tray window and log
 * viewer. A client connects and gets one reply per packet it sends. A message is a GMsgMessage
 * carrying the encrypted sizes, followed by the encrypted header and body. An attachment is a
 * GMsgAttach followed by its encrypted bytes. SendQuit gets a final reply before the server
 * closes. The saved results are checked in the receive index, the history and the attachment
 * folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GMessageLib;
using GMessageSrv;
using Xunit;
using static GMessenger.Tests.TestSupport;

namespace GMessenger.Tests
{
	/// <summary>
	/// GMessageSrv as its users meet it: a client on loopback sends to the server, the tray menu's items.
	/// </summary>
	public class GMessageSrvTests
	{
		static string ReceiveListDir()
		{
			// The viewer's receive index for the current month.
			return Path.Combine(DataDir(), "Root", "Receive", DateTime.Now.ToString("yyyyMM"));
		}

		static GSendRecvIndex[] ReceiveList()
		{
			return GSendRecvManager.LoadIndex(ReceiveListDir(), null) ?? new GSendRecvIndex[0];
		}

		static Socket Connect(int p_nPort)
		{
			Socket hSock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			// A 10-second timeout makes a missing reply fail rather than hang the test.
			hSock.ReceiveTimeout = 10000;
			hSock.Connect(IPAddress.Loopback, p_nPort);
			return hSock;
		}

		// Type of the server's next reply: 0 OK, 1 NG, -1 closed.
		static int Reply(Socket p_hSock, GReceiver p_hReceiver)
		{
			// ReceiveData returns null once the server has closed the connection.
			byte[] hBytes = p_hReceiver.ReceiveData(p_hSock);
			if (hBytes == null)
			{
				return -1;
			}
			GMsgHeader stHeader = new GMsgHeader();
			stHeader.SetBytes(hBytes);
			return stHeader.m_nType;
		}

		[Fact]
		public void MessageWithAttachmentIsSavedToLogHistoryAndViewerIndex()
		{
			// Sixteen hex characters of a Guid give a unique message id.
			string sId = Guid.NewGuid().ToString("N").Substring(0, 16);
			string sHead = "X-GMessenger-Id: " + sId + "\r\nX-GMessenger-From: 送る人(sender)\r\nX-GMessenger-To: 受ける人(me)\r\n"
				+ "X-GMessenger-Size: 200,100\r\nX-GMessenger-Plugin: GMPNChikan.gpl\r\nX-GMessenger-Speed: 10\r\nX-GMessenger-Hosyu: 0\r\n"
				+ "X-GMessenger-Date: 2026/12/13 10:00:00\r\nX-GMessenger-BodyType: 1\r\nX-GMessenger-MsgType: 1\r\n";
			string sBody = "こんにちは " + sId;
			byte[] hAttach = Enumerable.Range(0, 3000).Select(i => (byte)i).ToArray();

			int nPort = FreePort();
			using (GMsgServer hServer = new GMsgServer())
			using (GReceiver hReceiver = new GReceiver())
			using (GCrypto hCrypto = new GCrypto())
			{
				Assert.True(hServer.StartServer(nPort));
				using (Socket hSock = Connect(nPort))
				{
					// The server sends OK as soon as the connection is accepted.
					Assert.Equal(0, Reply(hSock, hReceiver));

					byte[] hHeadCrypto = null, hBodyCrypto = null, hAttachCrypto = null;
					hCrypto.Encrypto(ref hHeadCrypto, sHead);
					hCrypto.Encrypto(ref hBodyCrypto, sBody);
					GMsgMessage stMsg = new GMsgMessage();
					stMsg.m_nHeaderSize = hHeadCrypto.Length;
					stMsg.m_nBodySize = hBodyCrypto.Length;
					stMsg.m_stMsgHeader.m_nType = 0x1001;
					// The packet size counts the struct itself plus both encrypted blocks.
					stMsg.m_stMsgHeader.m_nSize = GMsgMessage.GetSize() + hHeadCrypto.Length + hBodyCrypto.Length;
					byte[] hMsg = stMsg.GetBytes();
					// The packet header arrives split, the rest in the client's own pieces.
					hSock.Send(hMsg, 0, 3, SocketFlags.None);
					// The pause makes it likely the first 3 bytes arrive on their own.
					Thread.Sleep(100);
					hSock.Send(hMsg, 3, hMsg.Length - 3, SocketFlags.None);
					hSock.Send(hHeadCrypto);
					hSock.Send(hBodyCrypto);
					Assert.Equal(0, Reply(hSock, hReceiver));

					// Larger than the server's 1024-byte receive buffer.
					hCrypto.Encrypto(ref hAttachCrypto, hAttach);
					GMsgAttach stAttach = new GMsgAttach();
					stAttach.m_sFileName = "添付.bin";
					stAttach.m_nAttachSize = hAttach.Length;
					stAttach.m_nAttachCryptoSize = hAttachCrypto.Length;
					stAttach.m_stMsgHeader.m_nType = 0x1002;
					// Counts the attachment struct plus the encrypted bytes.
					stAttach.m_stMsgHeader.m_nSize = GMsgAttach.GetSize() + hAttachCrypto.Length;
					hSock.Send(stAttach.GetBytes());
					hSock.Send(hAttachCrypto);
					Assert.Equal(0, Reply(hSock, hReceiver));

					Assert.True(GMsgSender.SendQuit(hSock));
					// QUIT is answered with OK.
					Assert.Equal(0, Reply(hSock, hReceiver));
				}

				GSendRecvIndex hIndex = null;
				for (int i = 0; i < 100 && hIndex == null; i++)
				{
					Thread.Sleep(100);
					hIndex = ReceiveList().FirstOrDefault(x => x.m_sMsgID == sId);
				}
				Assert.NotNull(hIndex);
				Assert.Equal("sender", hIndex.m_sFrom);
				// m_nAddress holds the sender's address as IPAddress.Address gives it.
				Assert.Equal(IPAddress.Loopback.Address, hIndex.m_nAddress);
				Assert.Contains(GSendRecvManager.LoadHistoryIndex(), x => x.m_sMsgID == sId);

				string sHeader = null, sBodyBack = null;
				Assert.True(GSendRecvManager.GetData(ref sHeader, ref sBodyBack, hIndex));
				Assert.Equal(sBody + "\r\n", sBodyBack);
				// The stored folder uses backslashes, converted to this platform's separator.
				Assert.Equal(hAttach, File.ReadAllBytes(Path.Combine(DataDir(), "Log", "Receive", "Attach", hIndex.m_sAttachDir.Replace('\\', Path.DirectorySeparatorChar), "添付.bin")));
				EndShows(1);
			}
		}

		[Fact]
		public void ConnectTestSavesNothingAndUnknownTypeGetsNG()
		{
			int nCount = ReceiveList().Length;
			int nPort = FreePort();
			using (GMsgServer hServer = new GMsgServer())
			using (GReceiver hReceiver = new GReceiver())
			{
				Assert.True(hServer.StartServer(nPort));
				using (Socket hSock = Connect(nPort))
				{
					Assert.Equal(0, Reply(hSock, hReceiver));
					GMsgHeader stHeader = new GMsgHeader();
					stHeader.m_nType = 0x1234;
					stHeader.m_nSize = GMsgHeader.GetSize();
					hSock.Send(stHeader.GetBytes());
					// An unknown type gets NG, but the connection stays open, as the quit that
					// follows shows.
					Assert.Equal(1, Reply(hSock, hReceiver));
					Assert.True(GMsgSender.SendQuit(hSock));
					Assert.Equal(0, Reply(hSock, hReceiver));
					// After answering the quit, the server closes the connection.
					Assert.Equal(-1, Reply(hSock, hReceiver));
				}
				// Gives the receive thread time to save anything it might, before counting.
				Thread.Sleep(500);
				Assert.Equal(nCount, ReceiveList().Length);
			}
		}

		[Fact]
		public void PacketSizeBelowItsHeaderClosesTheConnection()
		{
			int nPort = FreePort();
			using (GMsgServer hServer = new GMsgServer())
			using (GReceiver hReceiver = new GReceiver())
			{
				Assert.True(hServer.StartServer(nPort));
				using (Socket hSock = Connect(nPort))
				{
					Assert.Equal(0, Reply(hSock, hReceiver));
					// Type 0x1001 with a packet size of 4, smaller than the 8-byte header itself.
					// The server closes without a reply.
					hSock.Send(new byte[] { 0, 0, 0x10, 0x01, 0, 0, 0, 4 });
					Assert.Equal(-1, Reply(hSock, hReceiver));
				}
			}
		}

		[Fact]
		public void TrayServerListensSavesSoundAndQuitStopsTheListener()
		{
			int nPort = FreePort();
			// The tray window starts its listener on the given port.
			GServer hForm = new GServer((ushort)nPort);
			hForm.Show();
			using (GReceiver hReceiver = new GReceiver())
			using (Socket hSock = Connect(nPort))
			{
				// The new listener answers a connection with OK.
				Assert.Equal(0, Reply(hSock, hReceiver));
			}

			ToolStripMenuItem hSound = Field<ToolStripMenuItem>(hForm, "m_hSoundToolStripMenuItem");
			bool bSound = hSound.Checked;
			hSound.PerformClick();
			GServerConfig hConfig = null;
			Assert.True(GConfig.GetServerConfig(ref hConfig));
			// Clicking Sound flips the setting and saves it to the server config.
			Assert.Equal(!bSound, hConfig.Sound);
			// Left off: the characters of the other tests would play the door sound on a machine with no sound device.
			if (hSound.Checked) hSound.PerformClick();

			// メッセンジャ起動 starts GMessenger.exe from the server's own folder, and it stays up.
			Field<ToolStripMenuItem>(hForm, "m_hExecToolStripMenuItem").PerformClick();
			using (System.Diagnostics.Process hMessenger = Field<System.Diagnostics.Process>(hForm, "m_hMessengerProc"))
			{
				// Exiting within 5 seconds fails the test; otherwise the still-running messenger
				// is killed before the window is disposed.
				bool bEnded = hMessenger.WaitForExit(5000);
				if (!bEnded) hMessenger.Kill();
				Assert.False(bEnded, "GMessenger ended at once");
			}

			Field<ToolStripMenuItem>(hForm, "m_hQuitToolStripMenuItem").PerformClick();
			Application.DoEvents();
			Assert.True(hForm.IsDisposed);
			// Quit disposes the window and stops the listener, so a connection is refused.
			Assert.Throws<SocketException>(() => Connect(nPort));
		}

		[Fact]
		public unsafe void LogViewerListsTheMonthOpensAMessageAndSearchFindsAnother()
		{
			// Sender names hold at most 16 characters in the index.
			string sId = Guid.NewGuid().ToString("N").Substring(0, 8);
			// Three messages share one id but have different senders. The c- message gets body
			// type 2.
			foreach (string sFrom in new string[] { "a-" + sId, "b-" + sId, "c-" + sId })
			{
				int nOffset = 0, nSize = 0;
				string sFileName = null;
				Assert.True(GSendRecvManager.SaveData("X-GMessenger-Id: " + sId + "\r\n", sFrom + " の本文", &nOffset, &nSize, ref sFileName, 1));
				GSendRecvIndex hIndex = new GSendRecvIndex { m_sMsgID = sId, m_sFrom = sFrom, m_sTo = "me", m_sDate = "d", m_sFileName = sFileName, m_sPluginName = "", m_sAttachDir = "", m_nFileOffset = nOffset, m_nFileSize = nSize, m_nBodyType = sFrom[0] == 'c' ? 2 : 1, m_nBalloonWidth = 200, m_nBalloonHeight = 100, m_nSendRecv = 1 };
				// Written to the receive log index, which ReceiveList and the viewer read.
				Assert.True(GSendRecvManager.AppendLogIndex(hIndex, 1));
			}

			using (GMsgViewer hViewer = new GMsgViewer())
			{
				hViewer.Show();
				TreeView hTree = Field<TreeView>(hViewer, "m_hMsgTree");
				// The month nodes sit two levels below the tree's first root node.
				TreeNode hMonth = hTree.Nodes[0].Nodes[0].Nodes.Cast<TreeNode>().Single(n => n.Text == DateTime.Now.ToString("yyyyMM"));
				hTree.SelectedNode = hMonth;
				ListView hList = Field<ListView>(hViewer, "m_hMsgList");
				// The list shows every entry of the month's receive index.
				Assert.Equal(ReceiveList().Length, hList.Items.Count);

				// Selecting a row opens that message in the text editor.
				hList.Items.Cast<ListViewItem>().Single(x => x.SubItems[1].Text == "a-" + sId).Selected = true;
				GMsgEditHome hText = Field<GMsgEditHome>(hViewer, "m_hMsgEditText");
				Assert.Contains("a-" + sId + " の本文", hText.GetBody());

				// Search goes past the open message to the one that holds the words, and opens it.
				Field<ToolStripComboBox>(hViewer, "m_hToolStripComboSearch").Text = "b-" + sId;
				Field<ToolStripButton>(hViewer, "m_hToolBtnSearchNext").PerformClick();
				Assert.Equal("b-" + sId, hList.SelectedItems[0].SubItems[1].Text);
				Assert.Contains("b-" + sId + " の本文", hText.GetBody());

				// A message of a body type the viewer has no editor for shows nothing; the next text one shows again.
				foreach (string sFrom in new string[] { "c-" + sId, "a-" + sId })
					foreach (ListViewItem hItem in hList.Items)
						hItem.Selected = hItem.SubItems[1].Text == sFrom;
				// The text editor is back in the list split's second panel.
				Assert.Same(Field<SplitContainer>(hViewer, "m_hSplitList").Panel2, hText.Parent);
				Assert.Contains("a-" + sId + " の本文", hText.GetBody());
			}
		}
	}
}
