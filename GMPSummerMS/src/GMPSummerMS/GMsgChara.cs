/*
 * Defines one character for a plugin host. It reports fixed metrics, colours and text suffixes,
 * and returns animation frames and a door sound. All of these are read from the resources embedded
 * in the assembly. Initialize must run before any frame method, because it loads every image array
 * those methods index into. The host then pulls one frame per call, and each call advances a
 * counter held in this object. Open and close share the door counter, both walk methods share the
 * walk counter, and talking and standing each have their own.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;

namespace GMPSummerMS
{
	public class GMsgChara : GMPlugin.IGMChara, IDisposable
	{
		/// <summary>
		/// Only the four frame counters are zeroed here, so every image field stays null until
		/// Initialize loads it.
		/// </summary>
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
				return "\u30b5\u30de\u30fc\u7687\u5b50";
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
				return 64;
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
				return "\u3055\u3093\u304b\u3089\u3060\u3057";
			}
		}

		public virtual string ToSuffix
		{
			get
			{
				return "\u3055\u3093\u3078\u3060\u3057";
			}
		}

		public virtual Icon CharaIcon
		{
			get
			{
				// A new ResourceManager is built on each access. The base name is the assembly
				// name plus ".GMPSummerMS", and the entry read is "summer".
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				return (Icon)new ResourceManager(executingAssembly.GetName().Name + ".GMPSummerMS", executingAssembly).GetObject("summer");
			}
		}

		public virtual Stream DoorSound
		{
			get
			{
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				// This reads the "open" entry as a Stream, through a new ResourceManager created
				// on each get.
				return (Stream)new ResourceManager(executingAssembly.GetName().Name + ".GMPSummerMS", executingAssembly).GetObject("open");
			}
		}

		public virtual int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight)
		{
			// The character row is fixed at 128 pixels above the bottom of the area, and start and
			// end Y are equal. For example, a height of 768 gives 640, which is also the return
			// value.
			int nY = p_nHeight - 128;
			m_nStartY = nY;
			m_nEndY = nY;
			// Resetting both counters here means the first door and walk frames after
			// initialization begin at index 0.
			m_nCharaSequence = 0;
			m_nDoorSequence = 0;
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			ResourceManager resourceManager = new ResourceManager(executingAssembly.GetName().Name + ".GMPSummerMS", executingAssembly);
			m_hImageDoorBack = (Image)resourceManager.GetObject("backdoor");
			m_hArrayImageDoor = new Image[8];
			int i = 0;
			// Resources door1 to door8 are stored at indices 0 to 7.
			do
			{
				int next = i + 1;
				m_hArrayImageDoor[i] = (Image)resourceManager.GetObject("door" + next);
				i = next;
			}
			while (i < 8);
			m_hArrayImageRChara = new Image[4];
			// Frame 000 is used at both index 0 and index 2, so a walk plays 000, 001, 000, 002.
			m_hArrayImageRChara[0] = (Image)resourceManager.GetObject("SummerWR000");
			m_hArrayImageRChara[1] = (Image)resourceManager.GetObject("SummerWR001");
			m_hArrayImageRChara[2] = (Image)resourceManager.GetObject("SummerWR000");
			m_hArrayImageRChara[3] = (Image)resourceManager.GetObject("SummerWR002");
			m_hArrayImageLChara = new Image[4];
			m_hArrayImageLChara[0] = (Image)resourceManager.GetObject("SummerWL000");
			m_hArrayImageLChara[1] = (Image)resourceManager.GetObject("SummerWL001");
			m_hArrayImageLChara[2] = (Image)resourceManager.GetObject("SummerWL000");
			m_hArrayImageLChara[3] = (Image)resourceManager.GetObject("SummerWL002");
			m_hArrayImageCharStand = new Image[2];
			m_hArrayImageCharStand[0] = (Image)resourceManager.GetObject("Summer000");
			m_hArrayImageCharStand[1] = (Image)resourceManager.GetObject("SummerS000");
			m_hImageCharaStand = (Image)resourceManager.GetObject("Summer000");
			m_hArrayImageTLKChara = new Image[2];
			m_hArrayImageTLKChara[0] = (Image)resourceManager.GetObject("Summer000");
			m_hArrayImageTLKChara[1] = (Image)resourceManager.GetObject("Summer001");
			return m_nStartY;
		}

		public virtual Image DoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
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
			// The wrap is checked before indexing. Calls 1 to 8 therefore return frames 0 to 7,
			// and the 9th call starts again at 0. CloseDoorImage shares this counter, so a close
			// that follows eight opens wraps on its first call.
			if (m_nDoorSequence == 8)
			{
				m_nDoorSequence = 0;
			}
			int nSequence = m_nDoorSequence;
			Image image = m_hArrayImageDoor[nSequence];
			m_nDoorSequence = nSequence + 1;
			return image;
		}

		public virtual Image CloseDoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			if (m_nDoorSequence == 8)
			{
				m_nDoorSequence = 0;
			}
			int nSequence = m_nDoorSequence;
			// Reading at 7 minus the counter plays the same frames in reverse, starting with
			// door8.
			Image image = m_hArrayImageDoor[7 - nSequence];
			m_nDoorSequence = nSequence + 1;
			return image;
		}

		public virtual Image StandAppear(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			p_ptMargin.X = 0;
			// The standing image is raised 32 pixels, matching the 32 taken off the target Y in
			// MoveAppear and MoveDisappear.
			p_ptMargin.Y = -32;
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = 0;
			return m_hImageCharaStand;
		}

		public virtual Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin)
		{
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = 0;
			p_nStandY -= 32;
			// The counter runs from 0 to 15, and each walk frame is held for four calls. For
			// example, a counter of 9 gives frame 2.
			int nFrame = m_nCharaSequence / 4;
			Image image;
			// When p_x already equals the target, the else branch moves by 0 and still shows a
			// left-facing frame.
			if (p_x < p_nStandX)
			{
				int nMoveX = p_nStandX - p_x;
				// Each call moves each axis by at most 4 pixels. For example, p_x 10 with a target
				// of 20 becomes 14, then 18, then 20.
				if (nMoveX > 4)
				{
					nMoveX = 4;
				}
				p_x += nMoveX;
				image = m_hArrayImageRChara[nFrame];
				m_nCharaSequence++;
			}
			else
			{
				int nMoveX = p_x - p_nStandX;
				if (nMoveX > 4)
				{
					nMoveX = 4;
				}
				p_x -= nMoveX;
				image = m_hArrayImageLChara[nFrame];
				m_nCharaSequence++;
			}
			if (p_y < p_nStandY)
			{
				int nMoveY = p_nStandY - p_y;
				if (nMoveY > 4)
				{
					nMoveY = 4;
				}
				p_y += nMoveY;
			}
			else
			{
				int nMoveY = p_y - p_nStandY;
				if (nMoveY > 4)
				{
					nMoveY = 4;
				}
				p_y -= nMoveY;
			}
			// Resetting after the increment keeps the next nFrame between 0 and 3.
			if (m_nCharaSequence >= 16)
			{
				m_nCharaSequence = 0;
			}
			// The end flag is set only when both coordinates reach the target. The Y target here
			// is the raised one, 32 above p_nStandY as passed in.
			if (p_x == p_nStandX && p_y == p_nStandY)
			{
				p_bEnd = true;
			}
			else
			{
				p_bEnd = false;
			}
			return image;
		}

		public virtual Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin)
		{
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = 0;
			// The steps and frame choice are the same as in MoveAppear, aimed at the door point
			// raised by 32. The walk counter is shared, so the walk cycle carries on from where
			// appearing left it.
			p_nDoorY -= 32;
			int nFrame = m_nCharaSequence / 4;
			Image image;
			if (p_x < p_nDoorX)
			{
				int nMoveX = p_nDoorX - p_x;
				if (nMoveX > 4)
				{
					nMoveX = 4;
				}
				p_x += nMoveX;
				image = m_hArrayImageRChara[nFrame];
				m_nCharaSequence++;
			}
			else
			{
				int nMoveX = p_x - p_nDoorX;
				if (nMoveX > 4)
				{
					nMoveX = 4;
				}
				p_x -= nMoveX;
				image = m_hArrayImageLChara[nFrame];
				m_nCharaSequence++;
			}
			if (p_y < p_nDoorY)
			{
				int nMoveY = p_nDoorY - p_y;
				if (nMoveY > 4)
				{
					nMoveY = 4;
				}
				p_y += nMoveY;
			}
			else
			{
				int nMoveY = p_y - p_nDoorY;
				if (nMoveY > 4)
				{
					nMoveY = 4;
				}
				p_y -= nMoveY;
			}
			if (m_nCharaSequence >= 16)
			{
				m_nCharaSequence = 0;
			}
			if (p_x == p_nDoorX && p_y == p_nDoorY)
			{
				p_bEnd = true;
			}
			else
			{
				p_bEnd = false;
			}
			return image;
		}

		public virtual Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = 0;
			// The counter is incremented before it is tested, so it cycles 1 to 11 and then 0.
			// Values 0 to 5 show the first image and 6 to 11 the second, which gives 6 calls per
			// image.
			int nSequence = m_nTalkSequence + 1;
			m_nTalkSequence = nSequence;
			if (nSequence == 12)
			{
				m_nTalkSequence = 0;
			}
			if (m_nTalkSequence < 6)
			{
				return m_hArrayImageTLKChara[0];
			}
			return m_hArrayImageTLKChara[1];
		}

		public virtual Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = 0;
			// The counter cycles 1 to 15 and then 0, and dividing by 8 picks the image. For
			// example, 12 selects index 1, and 0 to 7 select index 0.
			int nSequence = m_nStandSequence + 1;
			m_nStandSequence = nSequence;
			if (nSequence == 16)
			{
				m_nStandSequence = 0;
			}
			return m_hArrayImageCharStand[m_nStandSequence / 8];
		}

		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}

		public void Dispose()
		{
			// The overload is called with true, then finalization is suppressed for this object.
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private int m_nStartX;

		private int m_nEndX;

		private int m_nStartY;

		private int m_nEndY;

		/// <summary>
		/// The walk counter, from 0 to 15, is shared by MoveAppear and MoveDisappear.
		/// </summary>
		private int m_nCharaSequence;

		/// <summary>
		/// The door counter, from 0 to 8, is shared by OpenDoorImage and CloseDoorImage.
		/// </summary>
		private int m_nDoorSequence;

		private int m_nTalkSequence;

		private int m_nStandSequence;

		private Image[] m_hArrayImageDoor;

		private Image[] m_hArrayImageRChara;

		private Image[] m_hArrayImageLChara;

		private Image[] m_hArrayImageTLKChara;

		private Image[] m_hArrayImageCharStand;

		private Image m_hImageCharaStand;

		private Image m_hImageDoorBack;
	}
}
