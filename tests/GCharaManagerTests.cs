/*
 * Tests GCharaManager by showing one saved message through its character. SavedMessage stores a
 * received message and a history entry through GSendRecvManager, reads the newest entry back, and
 * builds the manager from what was read. Run starts GCharaManager.CharaStartThread on its own STA
 * thread. WaitStatus polls until the character exists and reaches a status. OnThread marshals
 * every read or action onto the character's thread through Invoke. SendAway picks the menu item
 * that sends the character off, then checks that the thread ends and both windows are disposed.
 * Calls go in that order, because m_hChara stays null until the thread has created it.
 */
using System;
using System.Threading;
using System.Windows.Forms;
using GMessageLib;
using Xunit;

namespace GMessenger.Tests
{
	/// <summary>
	/// A saved message shown by its character on the STA thread the server and the history panel start.
	/// </summary>
	public class GCharaManagerTests
	{
		/// <summary>
		/// Saves a received message and its history entry as the server does, and reads it back as the
		/// history panel does.
		/// </summary>
		internal static unsafe GCharaManager SavedMessage(int p_nHosyu, string p_sFrom, string p_sBody)
		{
			// The Hosyu value goes into both the Id and the Hosyu fields, so each call has its own
			// id. The second test passes 1 with the sender root() and gets the password flow.
			string sHeader = "X-GMessenger-Id: chara" + p_nHosyu + "\r\nX-GMessenger-From: " + p_sFrom + "\r\nX-GMessenger-To: 受信者(127.0.0.2)"
				+ "\r\nX-GMessenger-Size: 300,200\r\nX-GMessenger-Plugin: GMPNChikan.gpl\r\nX-GMessenger-Speed: 3\r\nX-GMessenger-Hosyu: " + p_nHosyu
				+ "\r\nX-GMessenger-Date: 2026/12/13 12:00:00\r\nX-GMessenger-BodyType: 1\r\nX-GMessenger-MsgType: 1\r\n";
			// Parses the header into an index entry with the same parser the mail test uses on a
			// received session.
			GSendRecvIndex hIndex = GSendRecvManager.AnalyzeRecvHeader(sHeader);
			// Empty, so the entry names no attachment folder.
			hIndex.m_sAttachDir = "";
			int nOffset = 0, nSize = 0;
			// SaveData returns the record's offset and size through pointers, which is why the
			// method is unsafe, and the file name through ref. The last argument 1 is a received
			// message; the other tests pass 0 for the send log.
			Assert.True(GSendRecvManager.SaveData(sHeader, p_sBody, &nOffset, &nSize, ref hIndex.m_sFileName, 1));
			// GetData finds the record only by this file name, offset and size, so all three must
			// go into the entry.
			hIndex.m_nFileOffset = nOffset;
			hIndex.m_nFileSize = nSize;
			// With a maximum of 20 the oldest entries drop off, and the new one is appended last.
			Assert.True(GSendRecvManager.AppendHistoryIndex(hIndex, 20));

			GSendRecvIndex[] hHistory = GSendRecvManager.LoadHistoryIndex();
			// The newest entry is at the end, as the history test shows with its trimmed list.
			GSendRecvIndex hSaved = hHistory[hHistory.Length - 1];
			string sSavedHeader = null, sSavedBody = null;
			Assert.True(GSendRecvManager.GetData(ref sSavedHeader, ref sSavedBody, hSaved));
			// The manager gets the header and body as they came back from disk, not the strings
			// built above.
			return new GCharaManager(hSaved, sSavedHeader, sSavedBody);
		}

		static Thread Run(GCharaManager p_hManager)
		{
			Thread hThread = new Thread(GCharaManager.CharaStartThread);
			// The character's windows are WinForms forms, so the thread needs an STA apartment.
			hThread.SetApartmentState(ApartmentState.STA);
			// Background, so a character that never ends cannot keep the test process alive.
			hThread.IsBackground = true;
			hThread.Start(p_hManager);
			return hThread;
		}

		static void WaitStatus(GCharaManager p_hManager, uint p_nStatus)
		{
			DateTime dtEnd = DateTime.Now.AddSeconds(30);
			// m_hChara is null until the character thread creates it, so both conditions are
			// checked.
			while (p_hManager.m_hChara == null || p_hManager.m_hChara.Status != p_nStatus)
			{
				// The failure message gives the last status seen, or says that no character was
				// made.
				Assert.True(DateTime.Now < dtEnd, "status " + p_nStatus + " never came: " + (p_hManager.m_hChara == null ? "no character" : p_hManager.m_hChara.Status.ToString()));
				Thread.Sleep(50);
			}
		}

		static T OnThread<T>(GCharaManager p_hManager, Func<T> p_hFunc)
		{
			// Control.Invoke runs the delegate on the thread that created the character and
			// returns its result as object, which is cast back to T.
			return (T)p_hManager.m_hChara.Invoke(p_hFunc);
		}

		static void SendAway(GCharaManager p_hManager, Thread p_hThread)
		{
			// Menu choice 2 sends the character away. The lambda returns 0 only because OnThread
			// needs a value.
			OnThread(p_hManager, () => { p_hManager.m_hChara.CharaContextSelect(2); return 0; });
			Assert.True(p_hThread.Join(30000), "the character thread did not end");
			Assert.True(p_hManager.m_hChara.IsDisposed);
			Assert.True(p_hManager.m_hBalloon.IsDisposed);
		}

		[Fact]
		public void SavedMessageIsToldInTheBalloonAndSendingAwayEndsTheThread()
		{
			GCharaManager hManager = SavedMessage(0, "送信者(127.0.0.1)", "こんにちは、ちかん君です。");
			Thread hThread = Run(hManager);

			WaitStatus(hManager, 5);
			// TrimEnd because the saved body comes back with a trailing CRLF.
			Assert.Equal("こんにちは、ちかん君です。", OnThread(hManager, () => hManager.m_hBalloon.MsgEditHome.GetBody()).TrimEnd());
			Assert.True(OnThread(hManager, () => hManager.m_hBalloon.Visible));
			// Each line of the header uses the text in parentheses of the From and To fields.
			Assert.Equal("127.0.0.1さんからだよ・・・\r\n127.0.0.2さんへだよ・・・", OnThread(hManager, () => hManager.m_hBalloon.MsgEditHome.HeaderText));

			// A standing character that the window manager widens (as Mono's does below 110 pixels) is not
			// resized back each frame: Mono takes each such resize for the user's, which closes every menu.
			OnThread(hManager, () => hManager.m_hChara.Width = 110);
			// Gives the frame timer time to run several frames at the new width.
			Thread.Sleep(500);
			Assert.Equal(110, OnThread(hManager, () => hManager.m_hChara.Width));

			SendAway(hManager, hThread);
		}

		[Fact]
		public void MaintenanceMessageRefusesAWrongPasswordAndShowsAfterTheRightOne()
		{
			GSecretPassword hPassword = new GSecretPassword();
			hPassword.SecretPassword = "himitsu";
			// The secret password must be in the settings before the message is shown.
			Assert.True(GConfig.SetSecretPassword(hPassword));
			GCharaManager hManager = SavedMessage(1, "root()", "保守の本文");
			Thread hThread = Run(hManager);

			WaitStatus(hManager, 13);
			GSecret hSecret = hManager.m_hSecret;
			// While the message is locked, its balloon stays hidden.
			Assert.False(OnThread(hManager, () => hManager.m_hBalloon.Visible));

			// Invoke is synchronous, so the status change from mosaic menu choice 0 can be read
			// right after it returns.
			OnThread(hManager, () => { hSecret.SecretContextSelect(0); return 0; });
			Assert.Equal(14u, hManager.m_hChara.Status);
			OnThread(hManager, () => { hManager.m_hBalloon.MsgEditHome.hPassTextEnter("wrong"); return 0; });
			// A wrong password goes back to status 13 with a notice in the header, leaves the
			// mosaic up and the body empty.
			Assert.Equal(13u, hManager.m_hChara.Status);
			Assert.Equal("パスワードが違います。", OnThread(hManager, () => hManager.m_hBalloon.MsgEditHome.HeaderText));
			Assert.True(OnThread(hManager, () => hSecret.Visible));
			Assert.Equal("", OnThread(hManager, () => hManager.m_hBalloon.MsgEditHome.GetBody()));

			// The mosaic menu has to be chosen again before each password entry.
			OnThread(hManager, () => { hSecret.SecretContextSelect(0); return 0; });
			OnThread(hManager, () => { hManager.m_hBalloon.MsgEditHome.hPassTextEnter("himitsu"); return 0; });
			Assert.False(OnThread(hManager, () => hSecret.Visible));
			WaitStatus(hManager, 5);
			Assert.Equal("保守の本文", OnThread(hManager, () => hManager.m_hBalloon.MsgEditHome.GetBody()).TrimEnd());
			// A messenger message from a sender with no address is still headed from and to.
			Assert.Equal("さんからだよ・・・\r\n127.0.0.2さんへだよ・・・", OnThread(hManager, () => hManager.m_hBalloon.MsgEditHome.HeaderText));

			SendAway(hManager, hThread);
			// The mosaic's animation stops with its window.
			Assert.False(TestSupport.Field<System.Windows.Forms.Timer>(hSecret, "m_hTimer").Enabled);
		}
	}
}
