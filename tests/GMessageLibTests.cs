/*
 * Tests the library parts that the messenger and the server share. Each plugin is walked through a
 * full appearance and two exits. The wire structs are checked byte by byte and read back. GCrypto
 * round-trips text and bytes, including a decrypt at an offset. Saved data reads back, history
 * trims to its maximum, and monthly log parts roll over. The HTML editor and tab drawing are
 * exercised, and the private profile round-trips through its XML file. DataDir and Field come from
 * TestSupport.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using GMessageLib;
using Xunit;
using static GMessenger.Tests.TestSupport;

namespace GMessenger.Tests
{
	/// <summary>
	/// The library's jobs as both programs use them: plug-ins, the wire format, GCrypto, logs and settings.
	/// </summary>
	public class GMessageLibTests
	{
		[Fact]
		public void EveryListedPluginOpensAndRunsItsFrames()
		{
			GCharaIndex[] hIndex = GPluginManager.GetCharaIndex();
			// Exactly ten plugins are listed, and the default plugin's name is among them.
			Assert.Equal(10, hIndex.Length);
			Assert.Contains(hIndex, i => i.m_sName == GPluginManager.GetDefaultPluginName());
			foreach (GCharaIndex i in hIndex)
			{
				// Each plugin gets its own manager, disposed before the next one opens.
				using (GPluginManager hPlugin = new GPluginManager())
				{
					Assert.True(hPlugin.OpenPlugin(i.m_sName), i.m_sName);
					Assert.False(string.IsNullOrEmpty(hPlugin.GetName()));
					Assert.NotNull(hPlugin.GetIcon());
					hPlugin.Initialize(800, 600, 1024, 768);
					Point pt = Point.Empty, ptSecret = Point.Empty;
					Assert.NotNull(hPlugin.BackgroundDoorImage(ref pt));
					Assert.NotNull(hPlugin.DoorImage(ref pt));
					Assert.NotNull(hPlugin.OpenDoorImage(ref pt));
					int x = 0, y = 0, nFrames = 0;
					bool bEnd = false;
					// nFrames++ is post-increment, so at most 2000 frames run. A walk that never
					// sets bEnd fails the next assert instead of hanging.
					while (!bEnd && nFrames++ < 2000)
					{
						Assert.NotNull(hPlugin.MoveAppear(ref x, ref y, 600, 500, ref bEnd, ref ptSecret));
					}
					Assert.True(bEnd, i.m_sName + " never ends its walk");
					Assert.NotNull(hPlugin.StandAppear(ref pt, ref ptSecret));
					Assert.NotNull(hPlugin.Talk(ref pt, ref ptSecret));
					Assert.NotNull(hPlugin.Stand(ref pt, ref ptSecret));

					// Sent away, then shown again after a new Initialize: the way out takes as many frames again.
					int nExitFrames = 0;
					for (int nRun = 0; nRun < 2; nRun++)
					{
						// Initialize returns a y, which is both the start row and the target row
						// of the exit walk.
						int nY = hPlugin.Initialize(800, 600, 1024, 768);
						x = 600; y = nY; nFrames = 0; bEnd = false;
						while (!bEnd && nFrames++ < 2000)
						{
							Assert.NotNull(hPlugin.MoveDisappear(ref x, ref y, 800, nY, ref bEnd, ref ptSecret));
						}
						Assert.True(bEnd, i.m_sName + " never ends its way out");
						// The first run's frame count is kept. The second run, after a fresh
						// Initialize, must take exactly as many frames, so no exit state may
						// survive Initialize.
						if (nRun == 0) nExitFrames = nFrames;
					}
					Assert.Equal(nExitFrames, nFrames);
				}
			}
		}

		[Fact]
		public void OpeningAFileThatIsNoPluginFails()
		{
			using (GPluginManager hPlugin = new GPluginManager())
			{
				// A file that is no plugin and a name with no file both return false rather than
				// throwing.
				Assert.False(hPlugin.OpenPlugin("chara.gdx"));
				Assert.False(hPlugin.OpenPlugin("missing.gpl"));
			}
		}

		[Fact]
		public void WireStructsRoundTripBigEndian()
		{
			GMsgMessage hMsg = new GMsgMessage();
			hMsg.m_stMsgHeader.m_nType = 0x1002;
			hMsg.m_stMsgHeader.m_nSize = 0x01020304;
			hMsg.m_nHeaderSize = 10;
			hMsg.m_nBodySize = 20;
			byte[] hBytes = hMsg.GetBytes();
			// Big-endian, 4 bytes per field: type 0x1002 gives 00 00 10 02, size 0x01020304 gives
			// 01 02 03 04, then header size 10 and body size 20, 16 bytes in all.
			Assert.Equal(new byte[] { 0, 0, 0x10, 0x02, 1, 2, 3, 4, 0, 0, 0, 10, 0, 0, 0, 20 }, hBytes);
			GMsgMessage hBack = new GMsgMessage();
			hBack.SetBytes(hBytes);
			Assert.Equal(hMsg, hBack);

			GMsgAttach hAttach = new GMsgAttach();
			hAttach.m_stMsgHeader.m_nType = 0x1003;
			hAttach.m_sFileName = "添付.txt";
			hAttach.m_nAttachSize = 300;
			hAttach.m_nAttachCryptoSize = 304;
			hBytes = hAttach.GetBytes();
			// GetBytes always writes GetSize bytes, whatever the file name's length.
			Assert.Equal(GMsgAttach.GetSize(), hBytes.Length);
			Assert.Equal(new byte[] { 0, 0, 0, 12 }, new byte[] { hBytes[8], hBytes[9], hBytes[10], hBytes[11] });
			GMsgAttach hAttachBack = new GMsgAttach();
			hAttachBack.SetBytes(hBytes);
			Assert.Equal("添付.txt", hAttachBack.m_sFileName);
			Assert.Equal(300, hAttachBack.m_nAttachSize);
			// Both sizes survive the round trip unchanged.
			Assert.Equal(304, hAttachBack.m_nAttachCryptoSize);
		}

		[Fact]
		public void CryptoRoundTripsTextAndBytes()
		{
			using (GCrypto hCrypto = new GCrypto())
			{
				string sEnc = null, sDec = null;
				Assert.True(hCrypto.Encrypto(ref sEnc, "ひみつ secret"));
				Assert.NotEqual("ひみつ secret", sEnc);
				Assert.True(hCrypto.Decrypto(ref sDec, sEnc));
				Assert.Equal("ひみつ secret", sDec);

				byte[] hSrc = { 1, 2, 3, 250, 0, 7 };
				byte[] hEnc = null, hDec = null;
				Assert.True(hCrypto.Encrypto(ref hEnc, hSrc));
				// The ciphertext is placed 3 bytes into a larger buffer, so Decrypto must honour
				// both offset and length.
				byte[] hPadded = new byte[hEnc.Length + 3];
				Array.Copy(hEnc, 0, hPadded, 3, hEnc.Length);
				Assert.True(hCrypto.Decrypto(ref hDec, hPadded, 3, hEnc.Length));
				// The plain bytes come back in a buffer of the encrypted size; GMsgAttach carries the real size.
				Assert.Equal(hSrc, new ArraySegment<byte>(hDec, 0, hSrc.Length));
			}
		}

		[Fact]
		public unsafe void SavedMessageReadsBackAndHistoryKeepsItsMaximum()
		{
			int nOffset = 0, nSize = 0;
			string sFileName = null;
			Assert.True(GSendRecvManager.SaveData("X-GMessenger-From: a(b)\r\n", "本文です", &nOffset, &nSize, ref sFileName, 1));
			GSendRecvIndex hIndex = new GSendRecvIndex { m_sMsgID = "1", m_sFrom = "a", m_sTo = "b", m_sDate = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss"), m_sFileName = sFileName, m_sPluginName = "GMPNChikan.gpl", m_sAttachDir = "", m_nFileOffset = nOffset, m_nFileSize = nSize, m_nSendRecv = 1 };
			string sHeader = null, sBody = null;
			Assert.True(GSendRecvManager.GetData(ref sHeader, ref sBody, hIndex));
			// The header comes back without its trailing CRLF, and the body gains one.
			Assert.Equal("X-GMessenger-From: a(b)", sHeader);
			Assert.Equal("本文です\r\n", sBody);

			// Starts from an empty history so the trimmed list can be checked exactly.
			GSendRecvManager.DeleteHistoryIndex();
			for (int i = 0; i < 5; i++)
			{
				hIndex.m_sMsgID = i.ToString();
				Assert.True(GSendRecvManager.AppendHistoryIndex(hIndex, 3));
			}
			GSendRecvIndex[] hHistory = GSendRecvManager.LoadHistoryIndex();
			// Five appends with a maximum of 3 keep only the newest three, oldest first.
			Assert.Equal(new[] { "2", "3", "4" }, Array.ConvertAll(hHistory, h => h.m_sMsgID));
			Assert.Equal(sFileName, hHistory[2].m_sFileName);

			// A month of several parts, listed by the folder in any order: the newest by number is the
			// one written to, and once it is full the next number is started; no older part changes.
			string sMonth = DateTime.Now.ToString("yyyyMM");
			string sSendDir = Path.Combine(DataDir(), "Log", "Send"), sDir = Path.Combine(sSendDir, sMonth);
			// Any real parts of this month are moved aside for the test and put back in finally.
			if (Directory.Exists(sDir)) Directory.Move(sDir, sDir + ".aside");
			try
			{
				Directory.CreateDirectory(sDir);
				for (int i = 0; i < 20; i++)
					File.WriteAllBytes(Path.Combine(sDir, sMonth + "_" + i.ToString("d2") + ".gxt"), new byte[i == 19 ? 2048 * 1024 + 1 : 2]);
				Assert.True(GSendRecvManager.SaveData("h", "b", &nOffset, &nSize, ref sFileName, 0));
				Assert.Equal(sMonth + "_20.gxt", sFileName);
				// GMSaveData on the send folder lands in part 20 too, since part 20 is small after
				// one record.
				Assert.True(GMessageData.GMSaveData(sSendDir, "h", "b", &nOffset, &nSize, ref sFileName));
				Assert.Equal(sMonth + "_20.gxt", sFileName);
				// Every older part keeps the size it was written with.
				for (int i = 0; i < 20; i++)
					Assert.Equal(i == 19 ? 2048 * 1024 + 1 : 2, new FileInfo(Path.Combine(sDir, sMonth + "_" + i.ToString("d2") + ".gxt")).Length);
			}
			finally
			{
				// Removes the test's folder, even on failure, before restoring the real one.
				Directory.Delete(sDir, true);
				if (Directory.Exists(sDir + ".aside")) Directory.Move(sDir + ".aside", sDir);
			}
		}

		/// <summary>
		/// A tab control whose tab is drawn the way its paint draws each tab.
		/// </summary>
		class TabCtrlDrawn : GTabCtrl
		{
			public void DrawFirstTab(Graphics p_hGraphics)
			{
				// Reaches the tab control's DrawTab through a subclass, the same way its paint
				// does.
				DrawTab(p_hGraphics, TabPages[0]);
			}
		}

		[Fact]
		public void HtmlEditorGivesBackItsBodyAndATabWithoutIconsDraws()
		{
			using (GMsgEditHome hEdit = new GMsgEditHome(GMsgEditHome.GMsgEditBodyType.Html))
			{
				hEdit.SetBody("<b>引用</b>");
				// The HTML editor returns the markup exactly as it was set.
				Assert.Equal("<b>引用</b>", hEdit.GetBody());
			}

			using (TabCtrlDrawn hTabCtrl = new TabCtrlDrawn())
			using (Bitmap hBitmap = new Bitmap(200, 100))
			using (Graphics hGraphics = Graphics.FromImage(hBitmap))
			{
				hTabCtrl.AddTabPage(GMsgEditHome.GMsgEditBodyType.Text);
				// A text tab drawn into a bitmap must not throw, even though it has no icons.
				hTabCtrl.DrawFirstTab(hGraphics);
			}
		}

		[Fact]
		public void SettingsWriteAndReadBack()
		{
			GPrivateProfile hProfile = new GPrivateProfile();
			hProfile.Name = "テスト";
			hProfile.EmailAddress = "test@example.com";
			hProfile.SmtpServer = "127.0.0.1";
			hProfile.SmtpPortNumber = 2525;
			hProfile.SmtpPassword = "pass";
			Assert.True(GConfig.SetPrivateProfile(hProfile));
			// The password must not appear as plain text inside its element in the saved XML.
			Assert.DoesNotContain("<SmtpPassword>pass<", File.ReadAllText(Path.Combine(DataDir(), "Setting", "privateprofile.xml")));

			GPrivateProfile hBack = null;
			Assert.True(GConfig.GetPrivateProfile(ref hBack));
			Assert.Equal("テスト", hBack.Name);
			Assert.Equal(2525, hBack.SmtpPortNumber);
			// Reading back yields the plain password again, along with the other fields.
			Assert.Equal("pass", hBack.SmtpPassword);
		}
	}
}
