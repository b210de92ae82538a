using System;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Media;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;

[assembly: InternalsVisibleTo("GMessenger.Tests")]

namespace GMessageLib
{
	/// <summary>
	/// 保存したメッセージをキャラクタに表示させる（GDoorBack, GDoor, GChara, GBalloon, GSecret を動かす）
	/// CharaStartThread builds the windows on its STA thread and runs that thread's message loop; a
	/// timer steps the show one frame per tick. The step is kept in GChara.Status, which also
	/// enables its menu: 1 door opening, 2 walking in, 3 standing up, 5 standing, 6 talking,
	/// 7 walking out, 8 door closing, 13 standing behind GSecret, 14 asking for the password.
	/// </summary>
	public class GCharaManager : IMessageFilter
	{
		/// <summary>
		/// 引用を GMessenger のメインウィンドウに知らせる登録ウィンドウメッセージの名前
		/// </summary>
		public const string m_sQuoteMessageName = "GMESSENGER_QUOTE_MESSAGE";

		// Every plug-in holds door1..door8, played forwards to open and backwards to close.
		private const int m_nDoorFrames = 8;

		private GSendRecvIndex	m_hIndex;
		private string			m_sBody;
		private string			m_sHeader;
		private GPluginManager	m_hPlugin;
		private System.Windows.Forms.Timer	m_hTimer;
		private SoundPlayer		m_hSound;
		private GDoorBack		m_hDoorBack;
		private GDoor			m_hDoor;
		internal GChara			m_hChara;
		internal GBalloon		m_hBalloon;
		internal GSecret		m_hSecret;
		private int				m_nDoorX;
		private int				m_nStandX;
		private int				m_nY;
		private int				m_nX;
		private int				m_nCharaY;
		private int				m_nFrame;
		private int				m_nFeed;
		private Point			m_ptSecret;
		private Size			m_szChara;

		[DllImport("USER32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
		private static extern uint RegisterWindowMessageW(string p_sName);

		[DllImport("USER32.dll", SetLastError = true)]
		private static extern bool PostMessageW(IntPtr p_hWnd, uint p_nMsg, IntPtr p_nWParam, IntPtr p_nLParam);

		public GCharaManager(GSendRecvIndex p_hIndex, string p_sHeader, string p_sBody)
		{
			m_hIndex = p_hIndex;
			m_sHeader = p_sHeader;
			m_sBody = p_sBody;
		}

		/// <summary>
		/// キャラクタ表示スレッド（STA）。送り返されるまで戻らない。
		/// </summary>
		public static void CharaStartThread(object p_hManager)
		{
			GCharaManager hManager = (GCharaManager)p_hManager;
			try
			{
				// The door's back window is the loop's main form: it stays up for the whole show
				// (and Mono ends a later thread's loop only through a main form).
				if (hManager.Start())
				{
					Application.AddMessageFilter(hManager);
					Application.Run(hManager.m_hDoorBack);
				}
			}
			catch (Exception e)
			{
				GTrace.TraceError(0, "キャラクタの表示でエラーが発生しました。{0}", e.Message);
			}
			finally
			{
				Application.RemoveMessageFilter(hManager);
				foreach (IDisposable h in new IDisposable[] { hManager.m_hTimer, hManager.m_hSound, hManager.m_hSecret, hManager.m_hBalloon, hManager.m_hChara, hManager.m_hDoor, hManager.m_hDoorBack, hManager.m_hPlugin })
				{
					if (h != null)
					{
						h.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Under Mono, WM_ACTIVATE is posted, and menus and message filters are shared by all threads: a
		/// show window that hands the focus to another of them (the character or GSecret just right-clicked)
		/// would close the menu that click opens. That deactivation is dropped. Windows sends WM_ACTIVATE
		/// past the filters, so nothing changes there.
		/// </summary>
		public bool PreFilterMessage(ref Message p_hMsg)
		{
			return p_hMsg.Msg == 0x0006 && p_hMsg.WParam == IntPtr.Zero && IsShowForm(Control.FromHandle(p_hMsg.HWnd)) && IsShowForm(Form.ActiveForm);
		}

		private bool IsShowForm(Control p_hControl)
		{
			return p_hControl != null && Array.IndexOf(new Control[] { m_hDoorBack, m_hDoor, m_hChara, m_hSecret, m_hBalloon }, p_hControl) >= 0;
		}

		/// <summary>
		/// Opens the plug-in, lays out door, stand and balloon on the working area, shows the door
		/// and starts the timer. False when no plug-in opens (OpenPlugin traces why).
		/// </summary>
		private bool Start()
		{
			m_hPlugin = new GPluginManager();
			string sName = string.IsNullOrEmpty(m_hIndex.m_sPluginName) ? GPluginManager.GetDefaultPluginName() : m_hIndex.m_sPluginName;
			if (!m_hPlugin.OpenPlugin(sName) && !m_hPlugin.OpenPlugin(GPluginManager.GetDefaultPluginName()))
			{
				return false;
			}

			m_hBalloon = new GBalloon(m_hIndex.m_nBodyType);
			m_hBalloon.StartPosition = FormStartPosition.Manual;
			if (m_hIndex.m_nBalloonWidth > 0 && m_hIndex.m_nBalloonHeight > 0)
			{
				m_hBalloon.ClientSize = new Size(m_hIndex.m_nBalloonWidth, m_hIndex.m_nBalloonHeight);
			}

			// The door stands near the right edge; the character stops where the balloon above it
			// still fits on the screen, its tail over the character's middle.
			Rectangle hArea = Screen.PrimaryScreen.WorkingArea;
			int nWidth = m_hPlugin.GetWidth();
			m_nDoorX = hArea.Right - nWidth * 2;
			m_nStandX = Math.Min(m_nDoorX - nWidth * 3, hArea.Right - (m_hBalloon.Width + nWidth) / 2);
			m_nY = hArea.Top + m_hPlugin.Initialize(m_nDoorX, m_nStandX, hArea.Width, hArea.Height);
			m_hBalloon.Location = new Point(m_nStandX + (nWidth - m_hBalloon.Width) / 2, Math.Max(hArea.Top, m_nY - m_hBalloon.Height));

			// A messenger message (it has an X-GMessenger-Id) is headed like the composer's page, even with
			// no sender; a mail notice keeps its own header.
			if (!string.IsNullOrEmpty(m_hIndex.m_sMsgID))
			{
				m_sHeader = m_hIndex.m_sFrom + m_hPlugin.GetFromSuffix() + "\r\n" + m_hIndex.m_sTo + m_hPlugin.GetToSuffix();
			}
			m_hBalloon.SetHeader(m_sHeader);
			m_hBalloon.AddBody();
			m_hBalloon.SetAttach(m_hIndex.m_sAttachDir, m_hIndex.m_nSendRecv);
			m_hBalloon.MsgEditHome.hPassTextEnter = new GMsgEditHome.PassTextEnterHandler(OnPassTextEnter);

			Point ptMargin = Point.Empty;
			m_hDoorBack = new GDoorBack();
			m_hDoorBack.FormImage = m_hPlugin.BackgroundDoorImage(ref ptMargin);
			PlaceForm(m_hDoorBack, m_hDoorBack.FormImage, m_nDoorX + ptMargin.X, m_nY + ptMargin.Y);
			m_hDoor = new GDoor();
			m_hDoor.FormImage = m_hPlugin.DoorImage(ref ptMargin);
			PlaceForm(m_hDoor, m_hDoor.FormImage, m_nDoorX + ptMargin.X, m_nY + ptMargin.Y);

			m_hChara = new GChara();
			m_hChara.BodyType = (uint)m_hIndex.m_nBodyType;
			m_hChara.CharaContextSelect = new GChara.CharaContextMenuSelectHandler(OnCharaContextSelect);
			m_hChara.Status = 1;

			// 保守メッセージはパスワードが通るまで GSecret で隠す
			if (m_hIndex.m_nCryptMode != 0)
			{
				m_hSecret = new GSecret();
				m_hSecret.SecretContextSelect = new GSecret.SecretContextMenuSelectHandler(OnSecretContextSelect);
			}

			m_hDoorBack.Show();
			m_hDoor.Show();

			GServerConfig hServerConfig = null;
			if (GConfig.GetServerConfig(ref hServerConfig) && hServerConfig != null && hServerConfig.Sound)
			{
				m_hSound = new SoundPlayer(m_hPlugin.GetDoorSound());
				m_hSound.Play();
			}

			m_hTimer = new System.Windows.Forms.Timer();
			m_hTimer.Interval = 100;
			m_hTimer.Tick += new EventHandler(OnTimerTick);
			m_hTimer.Start();
			return true;
		}

		/// <summary>
		/// One frame of the show. An error ends the show, since the loop has nobody else to tell.
		/// </summary>
		private void OnTimerTick(object p_hSender, EventArgs p_hEventArgs)
		{
			try
			{
				Point ptMargin = Point.Empty;
				bool bEnd = false;
				switch (m_hChara.Status)
				{
					case 1:
						m_hDoor.FormImage = m_hPlugin.OpenDoorImage(ref ptMargin);
						PlaceForm(m_hDoor, m_hDoor.FormImage, m_nDoorX + ptMargin.X, m_nY + ptMargin.Y);
						if (++m_nFrame == m_nDoorFrames)
						{
							m_nX = m_nDoorX;
							m_nCharaY = m_nY;
							m_hChara.Status = 2;
						}
						break;
					case 2:
						m_hChara.FormImage = m_hPlugin.MoveAppear(ref m_nX, ref m_nCharaY, m_nStandX, m_nY, ref bEnd, ref m_ptSecret);
						PlaceChara(m_nX, m_nCharaY);
						if (bEnd)
						{
							m_hChara.Status = 3;
						}
						break;
					case 3:
						m_hChara.FormImage = m_hPlugin.StandAppear(ref ptMargin, ref m_ptSecret);
						PlaceChara(m_nStandX + ptMargin.X, m_nY + ptMargin.Y);
						if (m_hSecret != null)
						{
							m_hChara.Status = 13;
						}
						else
						{
							StartTalk();
						}
						break;
					case 5:
					case 13:
					case 14:
						m_hChara.FormImage = m_hPlugin.Stand(ref ptMargin, ref m_ptSecret);
						PlaceChara(m_nStandX + ptMargin.X, m_nY + ptMargin.Y);
						break;
					case 6:
						m_hChara.FormImage = m_hPlugin.Talk(ref ptMargin, ref m_ptSecret);
						PlaceChara(m_nStandX + ptMargin.X, m_nY + ptMargin.Y);
						// 字送り: m_nSpeed characters a tick, 0 shows the whole body at once
						FeedBody(m_hIndex.m_nSpeed > 0 ? m_nFeed + m_hIndex.m_nSpeed : m_sBody.Length);
						break;
					case 7:
						m_hChara.FormImage = m_hPlugin.MoveDisappear(ref m_nX, ref m_nCharaY, m_nDoorX, m_nY, ref bEnd, ref m_ptSecret);
						PlaceChara(m_nX, m_nCharaY);
						if (bEnd)
						{
							m_hChara.Hide();
							m_nFrame = 0;
							m_hChara.Status = 8;
						}
						break;
					case 8:
						m_hDoor.FormImage = m_hPlugin.CloseDoorImage(ref ptMargin);
						PlaceForm(m_hDoor, m_hDoor.FormImage, m_nDoorX + ptMargin.X, m_nY + ptMargin.Y);
						if (++m_nFrame == m_nDoorFrames)
						{
							m_hTimer.Stop();
							Application.ExitThread();
						}
						break;
				}
			}
			catch (Exception e)
			{
				GTrace.TraceError(0, "キャラクタの表示でエラーが発生しました。{0}", e.Message);
				m_hTimer.Stop();
				Application.ExitThread();
			}
		}

		/// <summary>
		/// GChara のメニュー: 0 話せ, 1 黙れ, 2 帰れ, 3 引用
		/// </summary>
		private void OnCharaContextSelect(int p_nType)
		{
			switch (p_nType)
			{
				case 0:
					m_nFeed = 0;
					m_hChara.Status = 6;
					break;
				case 1:
					FeedBody(m_sBody.Length);
					break;
				case 2:
					SendAway();
					break;
				case 3:
					Quote();
					break;
			}
		}

		/// <summary>
		/// GSecret のメニュー: 0 パスワード, 1 帰れ
		/// </summary>
		private void OnSecretContextSelect(int p_nType)
		{
			if (p_nType == 1)
			{
				SendAway();
			}
			else if (m_hChara.Status == 13)
			{
				// ChangeModePass keeps the header it empties and puts it back when the mode ends; the
				// balloon is shown first, so that it can put the focus in the password box.
				m_hBalloon.SetHeader(m_sHeader);
				m_hBalloon.Show();
				m_hBalloon.Activate();
				m_hBalloon.MsgEditHome.ChangeModePass(true);
				m_hChara.Status = 14;
			}
		}

		/// <summary>
		/// パスワード入力（リターン）: 保守パスワードと一致すれば表示を続け、違えば GSecret のまま
		/// </summary>
		private void OnPassTextEnter(string p_sPassText)
		{
			GSecretPassword hPassword = null;
			bool bMatch = GConfig.GetSecretPassword(ref hPassword) && p_sPassText == (hPassword != null ? hPassword.SecretPassword : "");

			m_hBalloon.MsgEditHome.ChangeModePass(false);
			if (bMatch)
			{
				m_hSecret.Hide();
				StartTalk();
			}
			else
			{
				m_hBalloon.SetHeader("パスワードが違います。");
				m_hChara.Status = 13;
			}
		}

		private void StartTalk()
		{
			if (m_hBalloon.MsgEditHome.BodyType != GMsgEditHome.GMsgEditBodyType.TextNoEdit)
			{
				m_hBalloon.SetBody(m_sBody);
			}
			m_hBalloon.Show();
			m_nFeed = 0;
			m_hChara.Status = 6;
		}

		/// <summary>
		/// Shows the body up to p_nFeed characters (plain text only; rich text and HTML are shown
		/// whole and the count only times the talking). The whole body ends the talk.
		/// </summary>
		private void FeedBody(int p_nFeed)
		{
			m_nFeed = Math.Min(p_nFeed, m_sBody.Length);
			if (m_hBalloon.MsgEditHome.BodyType == GMsgEditHome.GMsgEditBodyType.TextNoEdit)
			{
				m_hBalloon.SetBody(m_sBody.Substring(0, m_nFeed));
			}
			if (m_nFeed == m_sBody.Length)
			{
				m_hChara.Status = 5;
			}
		}

		private void SendAway()
		{
			if (m_hSecret != null)
			{
				m_hSecret.Hide();
			}
			m_hBalloon.Hide();
			m_hChara.Status = 7;
		}

		/// <summary>
		/// 引用: 本文を Data\&lt;user&gt;\Temporary\__quote__ に UTF-16LE で書き、GMessenger のメイン
		/// ウィンドウに登録メッセージ（WParam 1）をポストする（Windows のみ）
		/// </summary>
		private void Quote()
		{
			try
			{
				string sText = m_sBody;
				if (m_hIndex.m_nBodyType == (int)GMessage.MessageID.SENDRICHTEXT)
				{
					using (RichTextBox hRich = new RichTextBox())
					{
						hRich.Rtf = m_sBody;
						sText = hRich.Text;
					}
				}
				string sPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Data\\" + Environment.UserName + "\\Temporary";
				Directory.CreateDirectory(sPath);
				File.WriteAllBytes(sPath + "\\__quote__", Encoding.Unicode.GetBytes(sText));

				Process[] hArrayProcess = Process.GetProcessesByName("GMessenger");
				if (!PostMessageW(hArrayProcess[0].MainWindowHandle, RegisterWindowMessageW(m_sQuoteMessageName), (IntPtr)1, IntPtr.Zero))
				{
					GTrace.TraceError(0, "引用の通知に失敗しました。{0}", Marshal.GetLastWin32Error());
				}
			}
			catch (Exception e)
			{
				GTrace.TraceError(0, "引用の通知に失敗しました。{0}", e.Message);
			}
		}

		private void PlaceChara(int p_nX, int p_nY)
		{
			// Resized only when the frame's size changes: Mono's window manager widens windows below its
			// minimum, and Mono takes each resize it answers so for the user's, which closes every open menu
			// of the process (the tray's too).
			Image hImage = m_hChara.FormImage;
			PlaceForm(m_hChara, hImage != null && hImage.Size != m_szChara ? hImage : null, p_nX, p_nY);
			m_szChara = hImage != null ? hImage.Size : m_szChara;
			if (!m_hChara.Visible)
			{
				m_hChara.Show();
			}
			// GSecret covers the character from its walk in until the password is right
			if (m_hSecret != null && (m_hChara.Status < 5 || m_hChara.Status >= 13))
			{
				m_hSecret.Location = new Point(p_nX + m_ptSecret.X, p_nY + m_ptSecret.Y);
				if (!m_hSecret.Visible)
				{
					m_hSecret.Show();
				}
			}
		}

		private static void PlaceForm(Form p_hForm, Image p_hImage, int p_nX, int p_nY)
		{
			if (p_hImage != null)
			{
				p_hForm.ClientSize = p_hImage.Size;
			}
			p_hForm.Location = new Point(p_nX, p_nY);
			p_hForm.Invalidate();
		}
	}
}
