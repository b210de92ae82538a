/*
 * Supplies a pig character to a plugin host through IGMChara: fixed metadata, an icon and door
 * sound read from embedded resources, and animation frames produced one call at a time. Initialize
 * must run before any frame method, because it loads every image array and resets the door, walk
 * and exit counters; until then the arrays are null and indexing them throws. The host then calls
 * the frame methods once per tick. Each call advances its own counter field and returns the next
 * image, and some calls also move the ref coordinates. OpenDoorImage and CloseDoorImage share one
 * counter, so closing starts from wherever opening stopped.
 */
using System;
using System.IO;
using System.Reflection;
using System.Drawing;
using System.Drawing.Imaging;
using System.Resources;

using GMPlugin;

namespace GMPButasan
{
	/// <summary>
	/// Holds the loaded image sets and five frame counters that run independently. Every ref margin
	/// these methods return is (0, 0), except the secret margin, which each pose method sets to (0,
	/// -8).
	/// </summary>
	public class GMsgChara : IGMChara, IDisposable
	{
		/// <summary>
		/// キャラクタの表示開始座標(X座標)
		/// </summary>
		private int m_nStartX;

		/// <summary>
		/// キャラクタの表示終了座標(X座標)
		/// </summary>
		private int m_nEndX;

		/// <summary>
		/// キャラクタの表示開始座標(Y座標)
		/// </summary>
		private int m_nStartY;

		/// <summary>
		/// キャラクタの表示終了座標(Y座標)
		/// </summary>
		private int m_nEndY;

		/// <summary>
		/// ドアから飛び出すシーケンス
		/// </summary>
		private int m_nCharaSequence;

		/// <summary>
		/// ドアの開閉シーケンス
		/// </summary>
		private int m_nDoorSequence;

		/// <summary>
		/// キャラ喋り
		/// </summary>
		private int m_nTalkSequence;

		/// <summary>
		/// 待機
		/// </summary>
		private int m_nStandSequence;

		/// <summary>
		/// ぶたさん
		/// </summary>
		private int m_nShibouSequence;

		/// <summary>
		/// ドアイメージ
		/// </summary>
		private Image[]	m_hArrayImageDoor;

		/// <summary>
		/// 天使
		/// </summary>
		private Image[]	m_hArrayImageAngel;

		/// <summary>
		/// 左歩き
		/// </summary>
		private Image[]	m_hArrayImageLChara;

		/// <summary>
		/// 右歩き
		/// </summary>
		private Image[]	m_hArrayImageRChara;

		/// <summary>
		/// しゃべり待機
		/// </summary>
		private Image[]	m_hArrayImageTLKChara;

		/// <summary>
		/// 待機
		/// </summary>
		private Image[]	m_hArrayImageCharStand;

		/// <summary>
		/// ドア開いてないイメージ
		/// </summary>
		private Image	m_hImageCharaStand;

		/// <summary>
		/// 背景ドアイメージ
		/// </summary>
		private Image	m_hImageDoorBack;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public GMsgChara ()
		{
			// Initialize resets the door, walk and exit counters again; the talk and stand counters
			// carry over between runs.
			m_nCharaSequence = 0;
			m_nDoorSequence = 0;
			m_nTalkSequence = 0;
			m_nStandSequence = 0;
			m_nShibouSequence = 0;
		}

		/// <summary>
		/// キャラクタ名
		/// </summary>
		public virtual string Name
		{
			get
			{
				return "ぶたさん";
			}
		}

		/// <summary>
		/// 横幅
		/// </summary>
		public virtual int Width
		{
			get
			{
				// Width and Height are constants and are not read from the images loaded in
				// Initialize.
				return 32;
			}
		}

		/// <summary>
		/// 縦幅
		/// </summary>
		public virtual int Height
		{
			get
			{
				return 32;
			}
		}

		/// <summary>
		/// 口の位置
		/// </summary>
		public virtual int MsgPos
		{
			get
			{
				return 0;
			}
		}

		/// <summary>
		/// 透明色
		/// </summary>
		public virtual Color Opacity
		{
			get
			{
				return Color.Yellow;
			}
		}

		/// <summary>
		/// 差出人のおわり
		/// </summary>
		public virtual string FromSuffix
		{
			get
			{
				return "さんからだぶ～";
			}
		}

		/// <summary>
		/// 宛先のおわり
		/// </summary>
		public virtual string ToSuffix
		{
			get
			{
				return "さんへだぶ～";
			}
		}

		/// <summary>
		/// キャラアイコン
		/// </summary>
		public virtual Icon CharaIcon
		{
			get
			{
				// Each read builds a new ResourceManager over the base name "<assembly
				// name>.GMPButasan" and looks up "butasan". DoorSound and Initialize repeat the
				// same lookup, so renaming the assembly or the resource file affects all three.
				Assembly assembly = Assembly.GetExecutingAssembly();
				string strNameSpace = assembly.GetName().Name;
				strNameSpace += ".";
				strNameSpace += "GMPButasan";
				ResourceManager	resourceManager = new ResourceManager(strNameSpace, assembly);
				return (Icon)resourceManager.GetObject("butasan");
			}
		}

		/// <summary>
		/// ドアの音
		/// </summary>
		public virtual Stream DoorSound
		{
			get
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				string strNameSpace = assembly.GetName().Name;
				strNameSpace += ".";
				strNameSpace += "GMPButasan";
				ResourceManager	resourceManager = new ResourceManager(strNameSpace, assembly);
				// The result is cast to Stream rather than Image, so the "open" resource must be
				// stored as a stream-typed entry; otherwise the cast throws InvalidCastException.
				return (Stream)resourceManager.GetObject("open");
			}
		}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="p_nStartX">初期位置</param>
		/// <param name="p_nEndX">終了位置</param>
		/// <param name="p_nWidth">画面横幅</param>
		/// <param name="p_nHeight">画面縦幅</param>
		/// <returns></returns>
		public virtual int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight)
		{
			m_nCharaSequence = 0;
			m_nDoorSequence = 0;
			m_nShibouSequence = 0;
			m_nStartX = p_nStartX;
			m_nEndX = p_nEndX;
			// The character row sits 128 pixels above the bottom edge. For a 768-pixel-high
			// screen, start and end Y are both 640, and that value is returned to the caller.
			int	nSY = p_nHeight - 128;
			m_nStartY = nSY;
			m_nEndY = nSY;

			Assembly assembly = Assembly.GetExecutingAssembly();
			string strNameSpace = assembly.GetName().Name;
			strNameSpace += ".";
			strNameSpace += "GMPButasan";
			ResourceManager	resourceManager = new ResourceManager(strNameSpace, assembly);
			m_hImageDoorBack = (Image)resourceManager.GetObject("backdoor");
			// ドア
			m_hArrayImageDoor = new Image[8];
			{
				for(int nIndex = 0; nIndex < 8; nIndex ++)
				{
					// Loads door1 through door8 into indexes 0-7. Index 0 also serves as the still
					// door returned by DoorImage.
					m_hArrayImageDoor[nIndex] = (Image)resourceManager.GetObject("door" + (nIndex + 1).ToString());
				}
			}

			// 天使
			m_hArrayImageAngel = new Image[15];
			m_hArrayImageAngel[ 0] = (Image)resourceManager.GetObject("butaangel000");
			m_hArrayImageAngel[ 1] = (Image)resourceManager.GetObject("butaangel001");
			m_hArrayImageAngel[ 2] = (Image)resourceManager.GetObject("butaangel002");
			m_hArrayImageAngel[ 3] = (Image)resourceManager.GetObject("butaangel003");
			m_hArrayImageAngel[ 4] = (Image)resourceManager.GetObject("butaangel004");
			m_hArrayImageAngel[ 5] = (Image)resourceManager.GetObject("butaangel005");
			m_hArrayImageAngel[ 6] = (Image)resourceManager.GetObject("butaangel006");
			m_hArrayImageAngel[ 7] = (Image)resourceManager.GetObject("butaangel007");
			m_hArrayImageAngel[ 8] = (Image)resourceManager.GetObject("butaangel008");
			m_hArrayImageAngel[ 9] = (Image)resourceManager.GetObject("butaangel009");
			m_hArrayImageAngel[10] = (Image)resourceManager.GetObject("butaangel010");
			m_hArrayImageAngel[11] = (Image)resourceManager.GetObject("butaangel011");
			m_hArrayImageAngel[12] = (Image)resourceManager.GetObject("butaangel012");
			// Indexes 13 and 14 come from separate resources. MoveDisappear holds 13 after the
			// 0-12 run, then alternates 13 and 14 while rising.
			m_hArrayImageAngel[13] = (Image)resourceManager.GetObject("butasanshibou000");
			m_hArrayImageAngel[14] = (Image)resourceManager.GetObject("butasanshibou001");

			// 左歩き
			m_hArrayImageLChara = new Image[8];
			// The eight slots reuse frames in the order 0,1,2,1,0,3,4,3, so a walk cycle swings
			// back and forth from five bitmaps. MoveAppear indexes this array with
			// m_nCharaSequence, which it keeps in 0-7.
			m_hArrayImageLChara[0] = (Image)resourceManager.GetObject("butawalk000");
			m_hArrayImageLChara[1] = (Image)resourceManager.GetObject("butawalk001");
			m_hArrayImageLChara[2] = (Image)resourceManager.GetObject("butawalk002");
			m_hArrayImageLChara[3] = (Image)resourceManager.GetObject("butawalk001");
			m_hArrayImageLChara[4] = (Image)resourceManager.GetObject("butawalk000");
			m_hArrayImageLChara[5] = (Image)resourceManager.GetObject("butawalk003");
			m_hArrayImageLChara[6] = (Image)resourceManager.GetObject("butawalk004");
			m_hArrayImageLChara[7] = (Image)resourceManager.GetObject("butawalk003");
			// 右歩き
			m_hArrayImageRChara = new Image[8];
			// Same 0,1,2,1,0,3,4,3 slot order as the left-walk array, using the R-named frames.
			m_hArrayImageRChara[0] = (Image)resourceManager.GetObject("butawalkR000");
			m_hArrayImageRChara[1] = (Image)resourceManager.GetObject("butawalkR001");
			m_hArrayImageRChara[2] = (Image)resourceManager.GetObject("butawalkR002");
			m_hArrayImageRChara[3] = (Image)resourceManager.GetObject("butawalkR001");
			m_hArrayImageRChara[4] = (Image)resourceManager.GetObject("butawalkR000");
			m_hArrayImageRChara[5] = (Image)resourceManager.GetObject("butawalkR003");
			m_hArrayImageRChara[6] = (Image)resourceManager.GetObject("butawalkR004");
			m_hArrayImageRChara[7] = (Image)resourceManager.GetObject("butawalkR003");
			// 待機
			m_hArrayImageCharStand = new Image[4];
			// Stand divides its counter by 8 to pick one of these four slots, so pose 000 appears
			// in slots 0 and 2, between the 001 and 002 variants.
			m_hArrayImageCharStand[0] = (Image)resourceManager.GetObject("butasan000");
			m_hArrayImageCharStand[1] = (Image)resourceManager.GetObject("butasan001");
			m_hArrayImageCharStand[2] = (Image)resourceManager.GetObject("butasan000");
			m_hArrayImageCharStand[3] = (Image)resourceManager.GetObject("butasan002");
			// A single image, separate from the stand cycle, returned by StandAppear.
			m_hImageCharaStand = (Image)resourceManager.GetObject("butasan000");
			// しゃべり待機
			m_hArrayImageTLKChara = new Image[ 2];
			// Slot 0 is the same standing frame as the stand cycle, so Talk switches between it
			// and butasantalk001.
			m_hArrayImageTLKChara[0] = (Image)resourceManager.GetObject("butasan000");
			m_hArrayImageTLKChara[1] = (Image)resourceManager.GetObject("butasantalk001");

			return m_nStartY;
		}

		/// <summary>
		/// ドアイメージ
		/// </summary>
		/// <returns>イメージ</returns>
		public virtual Image DoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			// Always returns the first door frame and leaves m_nDoorSequence untouched.
			return m_hArrayImageDoor[0];
		}

		/// <summary>
		/// バックグラウンド用ドアイメージ
		/// </summary>
		/// <returns>イメージ</returns>
		public virtual Image BackgroundDoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			return m_hImageDoorBack;
		}

		/// <summary>
		/// ドア開イメージ
		/// </summary>
		/// <returns></returns>
		public virtual Image OpenDoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			// The wrap is checked before indexing, so a counter left at 8 by a finished cycle
			// restarts at frame 0. After the eighth call the counter is left at 8.
			if(m_nDoorSequence == 8)
			{
				m_nDoorSequence = 0;
			}
			Image	hImage = m_hArrayImageDoor[m_nDoorSequence];
			m_nDoorSequence ++;
			return hImage;
		}

		/// <summary>
		/// ドア閉イメージ
		/// </summary>
		/// <returns></returns>
		public virtual Image CloseDoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			if(m_nDoorSequence == 8)
			{
				m_nDoorSequence = 0;
			}
			// Reads the door frames backwards through the shared counter. After eight open calls
			// the counter is 8; it resets to 0 here, so closing starts on frame 7. If opening
			// stopped after 3 calls, closing would start on frame 7-3 = 4.
			Image	hImage = m_hArrayImageDoor[7 - m_nDoorSequence];
			m_nDoorSequence ++;
			return hImage;
		}

		/// <summary>
		/// 登場時立ち絵イメージ
		/// </summary>
		/// <returns>イメージ</returns>
		public virtual Image StandAppear(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -8;
			return m_hImageCharaStand;
		}

		/// <summary>
		/// 登壇
		/// </summary>
		/// <param name="p_x"></param>
		/// <param name="p_y"></param>
		/// <param name="p_nStandX"></param>
		/// <param name="p_nStandY"></param>
		/// <param name="p_bEnd"></param>
		/// <returns></returns>
		public virtual Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin)
		{
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -8;
			int	nX = p_x;
			int	nY = p_y;
			Image	hImage;
			// Each axis moves toward the stand point by at most 4 pixels per call. For example,
			// x=10 and standX=20 give a gap of 10, capped to 4, so x becomes 14 and a right-walk
			// frame is returned. When x already equals standX, the else branch runs with a gap of
			// 0, so left-walk frames show while only y changes.
			if(nX < p_nStandX)
			{
				int	nPointGap = p_nStandX - nX;
				nPointGap = nPointGap <= 4 ? nPointGap : 4;
				p_x = nX + nPointGap;
				hImage = m_hArrayImageRChara[m_nCharaSequence];
				m_nCharaSequence++;
			}
			else
			{
				int	nPointGap = nX - p_nStandX;
				nPointGap = nPointGap <= 4 ? nPointGap : 4;
				p_x = nX - nPointGap;
				hImage = m_hArrayImageLChara[m_nCharaSequence];
				m_nCharaSequence++;
			}
			if(nY < p_nStandY)
			{
				int	nPointGap = p_nStandY - nY;
				nPointGap = nPointGap <= 4 ? nPointGap : 4;
				p_y = nY + nPointGap;
			}
			else
			{
				int	nPointGap = nY - p_nStandY;
				nPointGap = nPointGap <= 4 ? nPointGap : 4;
				p_y = nY - nPointGap;
			}
			// The counter is incremented after indexing and wrapped here, so the next call only
			// ever indexes 0-7.
			if(m_nCharaSequence >= 8)
			{
				m_nCharaSequence = 0;
			}

			// The move finishes only when both coordinates land exactly on the target. Because
			// each step is clamped to the remaining gap, the last step never overshoots, so this
			// equality is reached.
			if(p_x == p_nStandX && p_y == p_nStandY)
			{
				p_bEnd = true;
			}
			else
			{
				p_bEnd = false;
			}

			return hImage;
		}

		/// <summary>
		/// 帰宅
		/// </summary>
		/// <param name="p_x"></param>
		/// <param name="p_y"></param>
		/// <param name="p_nDoorX"></param>
		/// <param name="p_nDoorY"></param>
		/// <param name="p_bEnd"></param>
		/// <returns></returns>
		public virtual Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin)
		{
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -8;
			Image	hImage;
			// Initialize resets the exit counter. Phases: 0-39 hold frame 0, 40-91
			// step frames 0-12 every 4 calls, 92-131 hold frame 13, and from 132 it rises 4 pixels
			// per call, swapping frames 13 and 14.
			int	nSequence = m_nShibouSequence;
			if(nSequence < 40)
			{
				hImage = m_hArrayImageAngel[0];
			}
			else if(nSequence - 40 < 52)
			{
				// For example, sequence 60 gives (60-40)/4 = frame 5, and sequence 91 gives frame
				// 12.
				hImage = m_hArrayImageAngel[(nSequence - 40) / 4];

			}
			else if(nSequence - 40 < 92)
			{
				hImage = m_hArrayImageAngel[13];
			}
			else
			{
				// Only this phase changes y. During the first 132 calls, p_bEnd therefore reflects
				// only the y passed in.
				p_y -= 4;
				nSequence = m_nShibouSequence;
				// The first rising call has sequence 132, which is even, so it shows frame 14,
				// then 13, and so on.
				if(nSequence % 2 != 0)
				{
					hImage = m_hArrayImageAngel[13];
				}
				else
				{
					hImage = m_hArrayImageAngel[14];
				}
			}
			// This counter never wraps here; it keeps growing until Initialize resets it.
			m_nShibouSequence ++;
			// Ends once y drops below -64. Starting from y=640, the rise needs 177 calls, since
			// 640-4*177 = -68 while 176 calls only reach -64.
			if(p_y < -64)
			{
				p_bEnd = true;
			}
			else
			{
				p_bEnd = false;
			}

			return hImage;
		}

		/// <summary>
		/// 喋りイメージ
		/// </summary>
		/// <returns>イメージ</returns>
		public virtual Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -8;
			int	nSequence = m_nTalkSequence;
			nSequence ++;
			m_nTalkSequence = nSequence;
			// The stored value runs 1 through 11 and then 0. Values 0-5 give the standing frame
			// and 6-11 give the talk frame, so each image stays up for six calls.
			if(nSequence == 12)
			{
				m_nTalkSequence = 0;
			}

			if(m_nTalkSequence < 6)
			{
				return m_hArrayImageTLKChara[0];
			}
			else
			{
				return m_hArrayImageTLKChara[1];
			}
		}

		/// <summary>
		/// 立ち絵イメージ
		/// </summary>
		/// <returns>イメージ</returns>
		public virtual Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -8;
			int	nSequence = m_nStandSequence;
			nSequence ++;
			m_nStandSequence = nSequence;
			// The stored value runs 1 through 31 and then 0, and dividing by 8 picks the slot.
			// Values 1-7 and 0 give slot 0, 8-15 give slot 1, 16-23 give slot 2, and 24-31 give
			// slot 3.
			if(nSequence == 32)
			{
				m_nStandSequence = 0;
			}
			return m_hArrayImageCharStand[m_nStandSequence / 8];
		}

		#region Implementation of IDisposable

		/// <summary>
		/// Does nothing in this class; a subclass can override it to release resources when
		/// bDisposing is true.
		/// </summary>
		protected virtual void Dispose(bool bDisposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion
	}
}
