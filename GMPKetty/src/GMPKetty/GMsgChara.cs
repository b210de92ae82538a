/*
 * Supplies one animated character to the host through IGMChara, taking its icon, sound, door
 * frames and character frames from resources embedded in the running assembly. Initialize must run
 * before any image method, because it fills every image array and stores the screen positions.
 * Each image method returns one frame per call and moves a counter field, so the host steps an
 * animation by calling it repeatedly. OpenDoorImage and CloseDoorImage share one door counter,
 * MoveAppear and MoveDisappear share one walk counter, and Talk and Stand each keep their own.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;

using GMPlugin;

namespace GMPKetty
{
	public class GMsgChara : IGMChara, IDisposable
	{
		/// <summary>
		/// Horizontal range as given to Initialize.
		/// </summary>
		private int		m_nStartX;
		private int		m_nEndX;
		/// <summary>
		/// Both vertical fields are set by Initialize to the screen height minus 128.
		/// </summary>
		private int		m_nStartY;
		private int		m_nEndY;
		/// <summary>
		/// Index into the eight-entry walk arrays, shared by MoveAppear and MoveDisappear and
		/// wrapped back to 0 after index 7.
		/// </summary>
		private int		m_nCharaSequence;
		/// <summary>
		/// Index into the door frames, shared by opening and closing, so a close that follows a
		/// full open starts from the last frame.
		/// </summary>
		private int		m_nDoorSequence;
		/// <summary>
		/// Talk call counter, cycling through 0 to 11.
		/// </summary>
		private int		m_nTalkSequence;
		/// <summary>
		/// Stand call counter, cycling through 0 to 63; divided by 8 it picks the stand frame.
		/// </summary>
		private int		m_nStandSequence;
		private Image[]	m_hArrayImageDoor;
		private Image[]	m_hArrayImageRChara;
		private Image[]	m_hArrayImageLChara;
		private Image[]	m_hArrayImageTLKChara;
		private Image[]	m_hArrayImageCharStand;
		private Image m_hImageCharaStand;
		private Image	m_hImageDoorBack;

		// コンストラクタ
		public GMsgChara()
		{
			m_nCharaSequence = 0;
			m_nDoorSequence = 0;
			m_nTalkSequence = 0;
			m_nStandSequence = 0;
		}

		public virtual string Name
		{
			get
			{
				return "ケティ";
			}
		}

		public virtual int Width
		{
			get
			{
				return 32;
			}
		}

		public virtual int Height
		{
			get
			{
				return 32;
			}
		}

		public virtual int MsgPos
		{
			get
			{
				return 0;
			}
		}

		public virtual Color Opacity
		{
			get
			{
				return Color.Yellow;
			}
		}

		public virtual string FromSuffix
		{
			get
			{
				return "からだよ";
			}
		}

		public virtual string ToSuffix
		{
			get
			{
				return "へだよ";
			}
		}

		public virtual Icon CharaIcon
		{
			get
			{
				string  strBaseName;

				Assembly asmExec =
					Assembly.GetExecutingAssembly();
				// The resource base name is the assembly's simple name plus ".GMPKetty"; each read
				// builds a new ResourceManager.
				strBaseName = asmExec.GetName().Name + ".GMPKetty";
				ResourceManager hResourceMgr = new ResourceManager(strBaseName, asmExec);
				return (Icon)hResourceMgr.GetObject("ketty");
			}
		}

		public virtual Stream DoorSound
		{
			get
			{
				string  strBaseName;

				Assembly asmExec =
					Assembly.GetExecutingAssembly();
				strBaseName = asmExec.GetName().Name + ".GMPKetty";
				ResourceManager hResourceMgr = new ResourceManager(strBaseName, asmExec);
				return (Stream)hResourceMgr.GetObject("open");
			}
		}

		public virtual int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight)
		{
			/// シーケンス番号をリセットする。
			m_nCharaSequence = 0;
			m_nDoorSequence = 0;
			/// 画面サイズを取得しておく。
			m_nStartX = p_nStartX;
			m_nEndX = p_nEndX;
			// Example: a screen height of 768 gives 640, which is also returned as the starting
			// height.
			m_nStartY = p_nHeight - 128;
			m_nEndY = p_nHeight - 128;
			/// 画像をバッファに格納しておく。
			int nCntImage = 0;
			string  strBaseName;
			Assembly asmExec =
				Assembly.GetExecutingAssembly();
			strBaseName = asmExec.GetName().Name + ".GMPKetty";
			ResourceManager hResourceMgr = new ResourceManager(strBaseName, asmExec);
			m_hImageDoorBack = (Image)hResourceMgr.GetObject("backdoor");

			this.m_hArrayImageDoor = new Image[8];
			do
			{
				// The target slot is evaluated before the pre-increment, so slot 0 gets "door1"
				// and slot 7 gets "door8"; the loop ends once the counter reaches 8.
				m_hArrayImageDoor[nCntImage] = (Image)hResourceMgr.GetObject("door" + (++nCntImage).ToString());
			}
			while(nCntImage < 8);
			this.m_hArrayImageRChara = new Image[8];
			// The eight-frame walk cycle reuses base frames between the stride frames; the left
			// cycle differs only in its last entry.
			m_hArrayImageRChara[0] = (Image)hResourceMgr.GetObject("kettywalkR000");
			m_hArrayImageRChara[1] = (Image)hResourceMgr.GetObject("kettywalkR001");
			m_hArrayImageRChara[2] = (Image)hResourceMgr.GetObject("kettywalkR002");
			m_hArrayImageRChara[3] = (Image)hResourceMgr.GetObject("kettywalkR001");
			m_hArrayImageRChara[4] = (Image)hResourceMgr.GetObject("kettywalkR000");
			m_hArrayImageRChara[5] = (Image)hResourceMgr.GetObject("kettywalkR003");
			m_hArrayImageRChara[6] = (Image)hResourceMgr.GetObject("kettywalkR004");
			m_hArrayImageRChara[7] = (Image)hResourceMgr.GetObject("kettywalkR000");
			this.m_hArrayImageLChara = new Image[8];
			m_hArrayImageLChara[0] = (Image)hResourceMgr.GetObject("kettywalk000");
			m_hArrayImageLChara[1] = (Image)hResourceMgr.GetObject("kettywalk001");
			m_hArrayImageLChara[2] = (Image)hResourceMgr.GetObject("kettywalk002");
			m_hArrayImageLChara[3] = (Image)hResourceMgr.GetObject("kettywalk001");
			m_hArrayImageLChara[4] = (Image)hResourceMgr.GetObject("kettywalk000");
			m_hArrayImageLChara[5] = (Image)hResourceMgr.GetObject("kettywalk003");
			m_hArrayImageLChara[6] = (Image)hResourceMgr.GetObject("kettywalk004");
			m_hArrayImageLChara[7] = (Image)hResourceMgr.GetObject("kettywalk003");
			// Base pose alternates with the three variants, and Stand shows each entry for 8
			// calls.
			this.m_hArrayImageCharStand = new Image[8];
			m_hArrayImageCharStand[0] = (Image)hResourceMgr.GetObject("ketty000");
			m_hArrayImageCharStand[1] = (Image)hResourceMgr.GetObject("kettystand002");
			m_hArrayImageCharStand[2] = (Image)hResourceMgr.GetObject("ketty000");
			m_hArrayImageCharStand[3] = (Image)hResourceMgr.GetObject("kettystand003");
			m_hArrayImageCharStand[4] = (Image)hResourceMgr.GetObject("ketty000");
			m_hArrayImageCharStand[5] = (Image)hResourceMgr.GetObject("kettystand001");
			m_hArrayImageCharStand[6] = (Image)hResourceMgr.GetObject("ketty000");
			m_hArrayImageCharStand[7] = (Image)hResourceMgr.GetObject("kettystand001");
			m_hImageCharaStand = (Image)hResourceMgr.GetObject("ketty000");
			this.m_hArrayImageTLKChara = new Image[2];
			m_hArrayImageTLKChara[0] = (Image)hResourceMgr.GetObject("ketty000");
			m_hArrayImageTLKChara[1] = (Image)hResourceMgr.GetObject("ketty001");
			return m_nStartY;
		}

		public virtual Image DoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			// Always the first, fully closed frame, and the door counter is left as it is.
			return m_hArrayImageDoor[0];
		}

		public virtual Image BackgroundDoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			return m_hImageDoorBack;
		}

		public virtual Image OpenDoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			// The wrap is checked before indexing, so after an open that ends at 8 the next call
			// starts again at 0.
			if(m_nDoorSequence == m_hArrayImageDoor.Length)
			{
				m_nDoorSequence = 0;
			}
			/// 戻り値の画像の数と扉のアニメーションの数が
			/// 異なる場合は実装してはいけない
			return m_hArrayImageDoor[m_nDoorSequence++];
		}

		public virtual Image CloseDoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			if(m_nDoorSequence == m_hArrayImageDoor.Length)
			{
				m_nDoorSequence = 0;
			}
			/// 戻り値の画像の数と扉のアニメーションの数が
			/// 異なる場合は実装してはいけない
			return m_hArrayImageDoor[m_hArrayImageDoor.Length - 1 - m_nDoorSequence++];
		}

		public virtual Image StandAppear(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -8;
			return m_hImageCharaStand;
		}

		public virtual Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin)
		{
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -8;
			int nChipX;
			int nChipY;
			Image hImgRet;
			/// キャラを横移動させる
			if (p_x < p_nStandX)
			{
				// The step is at most 4 pixels per call. Example: x=10 toward a stand point of 3
				// moves to 6, then to 3. When x already equals the target, the else branch steps 0
				// but still shows a left-facing frame.
				nChipX = (p_nStandX - p_x > 4) ? 4 : p_nStandX - p_x;
				p_x += nChipX;
				hImgRet = m_hArrayImageRChara[m_nCharaSequence++];
			}
			else
			{
				nChipX = (p_x - p_nStandX > 4) ? 4 : p_x - p_nStandX;
				p_x -= nChipX;
				hImgRet = m_hArrayImageLChara[m_nCharaSequence++];
			}
			/// キャラを縦移動させる
			if (p_y < p_nStandY)
			{
				nChipY = (p_nStandY - p_y > 4) ? 4 : p_nStandY - p_y;
				p_y += nChipY;
			}
			else
			{
				nChipY = (p_y - p_nStandY > 4) ? 4 : p_y - p_nStandY;
				p_y -= nChipY;
			}
			/// アニメーションのループ判定を行う
			if(m_nCharaSequence >= m_hArrayImageCharStand.Length )
			{
				m_nCharaSequence = 0;
			}
			// Finishes only when both coordinates have reached the target, so a call that
			// completes the move still returns a walk frame.
			if(p_x == p_nStandX && p_y == p_nStandY)
			{
				p_bEnd = true;
			}
			else
			{
				p_bEnd = false;
			}
			/// 直前に移動させた後の画像を返す
			return hImgRet;
		}

		public virtual Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin)
		{
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -8;
			int nChipX;
			int nChipY;
			Image hImgRet;
			/// キャラを横移動させる
			if (p_x < p_nDoorX)
			{
				// Same capped 4-pixel stepping as MoveAppear, aimed at the door; it continues the
				// shared walk counter instead of restarting it.
				nChipX = (p_nDoorX - p_x > 4) ? 4 : p_nDoorX - p_x;
				p_x += nChipX;
				hImgRet = m_hArrayImageRChara[m_nCharaSequence++];
			}
			else
			{
				nChipX = (p_x - p_nDoorX > 4) ? 4 : p_x - p_nDoorX;
				p_x -= nChipX;
				hImgRet = m_hArrayImageLChara[m_nCharaSequence++];
			}
			/// キャラを縦移動させる
			if (p_y < p_nDoorY)
			{
				nChipY = (p_nDoorY - p_y > 4) ? 4 : p_nDoorY - p_y;
				p_y += nChipY;
			}
			else
			{
				nChipY = (p_y - p_nDoorY > 4) ? 4 : p_y - p_nDoorY;
				p_y -= nChipY;
			}
			/// アニメーションのループ判定を行う
			if(m_nCharaSequence >= m_hArrayImageCharStand.Length )
			{
				m_nCharaSequence = 0;
			}
			if(p_x == p_nDoorX && p_y == p_nDoorY)
			{
				p_bEnd = true;
			}
			else
			{
				p_bEnd = false;
			}
			/// 直前に移動させた後の画像を返す
			return hImgRet;
		}

		public virtual Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -8;
			// 8 * 3 / 2 is 12, so the counter runs 1 to 11 and then 0. Values 0 to 5 show frame 0
			// and 6 to 11 show frame 1, six calls each.
			if(++m_nTalkSequence == 8 * 3  / 2)
			{
				m_nTalkSequence = 0;
			}
			if(m_nTalkSequence < 6 )
			{
				return m_hArrayImageTLKChara[0];
			}
			else
			{
				return m_hArrayImageTLKChara[1];
			}
		}

		public virtual Image Stand( ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -8;
			// 8 * 8 is 64, and dividing by 8 gives indices 0 to 7. The first call after
			// construction raises the counter to 1, which still gives index 0.
			if(++m_nStandSequence == 8*8)
			{
				m_nStandSequence = 0;
			}
			return m_hArrayImageCharStand[m_nStandSequence / 8];
		}

		/// <summary>
		/// The body is empty, so Dispose() does nothing beyond suppressing finalization.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
