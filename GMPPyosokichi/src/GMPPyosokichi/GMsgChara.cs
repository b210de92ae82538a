/*
 * Animates a small character beside a door for a message display, handing back one Image per call
 * along with offsets through ref parameters. Initialize must run first, since every image method
 * indexes arrays it fills from the assembly's embedded resources. The door opens and closes
 * through eight frames. The character walks toward a target point with a 16-call hop, and stands
 * or talks with a 32-call up-and-down bob. m_nSequence drives both the hop and the bob, so the
 * order of move, stand and talk calls decides where each animation resumes. m_nDoorSequence is
 * shared by opening and closing.
 */
using System;
using System.Reflection;
using System.Resources;
using System.IO;
using System.Drawing;
using System.Runtime.InteropServices;
namespace GMPPyosokichi
{
	public class GMsgChara : GMPlugin.IGMChara, IDisposable
	{
		private int m_nStartX;
		private int m_nEndX;
		private int m_nStartY;
		private int m_nEndY;
		/// <summary>
		/// Walk-frame counter running 0..7; the frame shown is this value halved, so each of the
		/// four walk frames lasts two moves.
		/// </summary>
		private int m_nCharaSequence;
		/// <summary>
		/// Counts door frames handed out; OpenDoorImage and CloseDoorImage both read it and wrap it
		/// from 8 back to 0 before use.
		/// </summary>
		private int m_nDoorSequence;
		private int m_nTalkSequence;
		/// <summary>
		/// Cycles 0..31 in Stand and Talk; Stand divides it by 32 to index a one-element frame
		/// array.
		/// </summary>
		private int m_nStandSequence;
		/// <summary>
		/// Shared phase counter: the move methods wrap it at 16 for the hop, Stand and Talk at 32
		/// for the bob. Starting at 1 means the first hop step's previous index is 0, whose height
		/// is 0.
		/// </summary>
		private int m_nSequence;
		/// <summary>
		/// Cleared by the first MoveDisappear call and set only here, so that call's reset happens
		/// once per instance.
		/// </summary>
		private bool m_bFirstDisappear;
		private Image[] m_hArrayImageDoor;
		private Image[] m_hArrayImageRChara;
		private Image[] m_hArrayImageLChara;
		private Image[] m_hArrayImageTLKChara;
		private Image[] m_hArrayImageCharStand;
		private Image m_hImageCharaStand;
		private Image m_hImageDoorBack;
		public GMsgChara()
		{
			m_nCharaSequence = 0;
			m_nDoorSequence = 0;
			m_nTalkSequence = 0;
			m_nStandSequence = 0;
			m_nSequence = 1;
			m_bFirstDisappear = true;
		}
		public virtual string Name
		{
			get
			{
				return "ピョソ吉";
			}
		}
		public virtual int Width
		{
			get
			{
				return 16;
			}
		}
		public virtual int Height
		{
			get
			{
				return 16;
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
		public virtual Icon CharaIcon
		{
			get
			{
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				// Each access builds a new ResourceManager over this assembly's embedded resources
				// and casts the named object.
				ResourceManager resourceManager = new ResourceManager(executingAssembly.GetName().Name + ".GMPPyosokichi", executingAssembly);
				return (Icon)resourceManager.GetObject("pyosokichi");
			}
		}
		public virtual string FromSuffix
		{
			get
			{
				return " DE 脱獄！！";
			}
		}
		public virtual string ToSuffix
		{
			get
			{
				return " AT HEAVEN！！";
			}
		}
		public virtual Stream DoorSound
		{
			get
			{
				Assembly executingAssembly = Assembly.GetExecutingAssembly();
				ResourceManager resourceManager = new ResourceManager(executingAssembly.GetName().Name + ".GMPPyosokichi", executingAssembly);
				return (Stream)resourceManager.GetObject("open");
			}
		}
		public virtual int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight)
		{
			m_nCharaSequence = 0;
			m_nDoorSequence = 0;
			m_nStartX = p_nStartX;
			m_nEndX = p_nEndX;
			// Start and end Y are both 128 pixels above the given height, e.g. height 600 gives
			// 472, which is also returned.
			this.m_nEndY = p_nHeight - 128;
			this.m_nStartY = this.m_nEndY;
			Assembly executingAssembly = Assembly.GetExecutingAssembly();
			ResourceManager resourceManager = new ResourceManager(executingAssembly.GetName().Name + ".GMPPyosokichi", executingAssembly);
			this.m_hImageDoorBack = (Image)resourceManager.GetObject("backdoor");
			this.m_hArrayImageDoor = new Image[8];
			// Loads door1..door8 into indexes 0..7.
			int i = 0;
			do
			{
				int next = i + 1;
				this.m_hArrayImageDoor[i] = (Image)resourceManager.GetObject("door" + next.ToString());
				i = next;
			}
			while (i < 8);
			// Four walk frames with the middle image repeated (000, 001, 002, 001), giving a
			// back-and-forth cycle.
			this.m_hArrayImageRChara = new Image[4];
			this.m_hArrayImageRChara[0] = (Image)resourceManager.GetObject("pyosokichiWR000");
			this.m_hArrayImageRChara[1] = (Image)resourceManager.GetObject("pyosokichiWR001");
			this.m_hArrayImageRChara[2] = (Image)resourceManager.GetObject("pyosokichiWR002");
			this.m_hArrayImageRChara[3] = (Image)resourceManager.GetObject("pyosokichiWR001");
			this.m_hArrayImageLChara = new Image[4];
			this.m_hArrayImageLChara[0] = (Image)resourceManager.GetObject("pyosokichiWL000");
			this.m_hArrayImageLChara[1] = (Image)resourceManager.GetObject("pyosokichiWL001");
			this.m_hArrayImageLChara[2] = (Image)resourceManager.GetObject("pyosokichiWL002");
			this.m_hArrayImageLChara[3] = (Image)resourceManager.GetObject("pyosokichiWL001");
			this.m_hArrayImageCharStand = new Image[1];
			this.m_hArrayImageCharStand[0] = (Image)resourceManager.GetObject("pyosokichi000");
			this.m_hImageCharaStand = (Image)resourceManager.GetObject("pyosokichi000");
			this.m_hArrayImageTLKChara = new Image[2];
			this.m_hArrayImageTLKChara[0] = (Image)resourceManager.GetObject("pyosokichi000");
			this.m_hArrayImageTLKChara[1] = (Image)resourceManager.GetObject("pyosokichi001");
			return this.m_nStartY;
		}
		/// <summary>
		/// Returns the first door frame, with no offset.
		/// </summary>
		public virtual Image DoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			return this.m_hArrayImageDoor[0];
		}
		public virtual Image BackgroundDoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			return this.m_hImageDoorBack;
		}
		public virtual Image OpenDoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			// Wrapping before indexing lets a new eight-frame run start once the previous run has
			// left the counter at 8, without calling Initialize again.
			if (this.m_nDoorSequence == 8)
			{
				this.m_nDoorSequence = 0;
			}
			int nDoorSequence = this.m_nDoorSequence;
			Image result = this.m_hArrayImageDoor[nDoorSequence];
			this.m_nDoorSequence = nDoorSequence + 1;
			return result;
		}
		public virtual Image CloseDoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			if (this.m_nDoorSequence == 8)
			{
				this.m_nDoorSequence = 0;
			}
			int nDoorSequence = this.m_nDoorSequence;
			// Reads the shared counter backwards, so after a full open (counter at 8) closing
			// shows frames 7 down to 0.
			Image result = this.m_hArrayImageDoor[7 - nDoorSequence];
			this.m_nDoorSequence = nDoorSequence + 1;
			return result;
		}
		public virtual Image StandAppear(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			// The same (8,16) shift that MoveAppear and MoveDisappear add to their target point.
			p_ptMargin.X = 8;
			p_ptMargin.Y = 16;
			p_ptSecretMargin.X = -8;
			p_ptSecretMargin.Y = -8;
			return this.m_hImageCharaStand;
		}
		public virtual Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin)
		{
			p_nStandX += 8;
			p_nStandY += 16;
			p_ptSecretMargin.X = -8;
			p_ptSecretMargin.Y = -8;
			int nNextSequence;
			Image result;
			// Horizontal step is at most 4 px toward the target, e.g. 10 px away takes steps of 4,
			// 4 and 2; at equal X the else branch moves 0 and uses a left-facing frame.
			if (p_x < p_nStandX)
			{
				int nDistance = p_nStandX - p_x;
				int nStep;
				if (nDistance > 4)
				{
					nStep = 4;
				}
				else
				{
					nStep = nDistance;
				}
				p_x += nStep;
				result = this.m_hArrayImageRChara[this.m_nCharaSequence / 2];
			}
			else
			{
				int nDistance = p_x - p_nStandX;
				int nStep;
				if (nDistance > 4)
				{
					nStep = 4;
				}
				else
				{
					nStep = nDistance;
				}
				p_x -= nStep;
				result = this.m_hArrayImageLChara[this.m_nCharaSequence / 2];
			}
			this.m_nCharaSequence = this.m_nCharaSequence + 1;
			// Hop: index 0..15 maps to phase 0..60 and height 3*phase*(64-phase)/64, e.g. index 1
			// gives 11 and index 8 gives the peak of 48. Index 0 takes 15 as its previous index.
			int nSequence = this.m_nSequence;
			int nPrevSequence = nSequence - 1;
			if (nPrevSequence < 0)
			{
				nPrevSequence = 15;
			}
			int nPrevPhase = nPrevSequence * 4 % 64;
			int nPhase = nSequence * 4 % 64;
			int nHeight = (nPhase - 64) * nPhase * 3 / -64;
			// Removes the previous step's height and applies this one's, since screen Y grows
			// downward; e.g. going from index 0 to 1 lifts p_y by 11.
			p_y += -nHeight - (nPrevPhase - 64) * nPrevPhase * 3 / 64;
			int nY = p_y;
			// nY + nHeight is the ground line under the hop. It moves at most 2 px per call toward
			// the target Y and snaps onto it when within 2.
			if (nHeight + nY < p_nStandY)
			{
				if (p_nStandY - nY - nHeight > 2)
				{
					p_y = nY + 2;
				}
				else
				{
					p_y = p_nStandY - nHeight;
				}
			}
			else if (nHeight + nY > p_nStandY)
			{
				if (nY - p_nStandY + nHeight > 2)
				{
					p_y = nY - 2;
				}
				else
				{
					p_y = p_nStandY - nHeight;
				}
			}
			if (this.m_nCharaSequence >= 8)
			{
				this.m_nCharaSequence = 0;
			}
			// Compared against the shifted target; p_y here still includes the hop offset.
			if (p_x == p_nStandX && p_y == p_nStandY)
			{
				p_bEnd = true;
			}
			else
			{
				p_bEnd = false;
			}
			// Advance the hop phase; 16 calls make one full hop.
			nNextSequence = this.m_nSequence + 1;
			this.m_nSequence = nNextSequence;
			if (nNextSequence >= 16)
			{
				this.m_nSequence = 0;
			}
			return result;
		}
		public virtual Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin)
		{
			// Only on the first disappear: cap the stand counter at 15 and restart the hop at 1,
			// so the first step starts from a previous height of 0 instead of wherever Stand or
			// Talk left the counter (up to 31).
			if (this.m_bFirstDisappear)
			{
				if (this.m_nStandSequence > 15)
				{
					this.m_nStandSequence = 15;
				}
				this.m_bFirstDisappear = false;
				this.m_nSequence = 1;
			}
			// From here the method mirrors MoveAppear, with the door point as the target.
			p_nDoorX += 8;
			p_nDoorY += 16;
			p_ptSecretMargin.X = -8;
			p_ptSecretMargin.Y = -8;
			int nNextSequence;
			Image result;
			if (p_x < p_nDoorX)
			{
				int nDistance = p_nDoorX - p_x;
				int nStep;
				if (nDistance > 4)
				{
					nStep = 4;
				}
				else
				{
					nStep = nDistance;
				}
				p_x += nStep;
				result = this.m_hArrayImageRChara[this.m_nCharaSequence / 2];
			}
			else
			{
				int nDistance = p_x - p_nDoorX;
				int nStep;
				if (nDistance > 4)
				{
					nStep = 4;
				}
				else
				{
					nStep = nDistance;
				}
				p_x -= nStep;
				result = this.m_hArrayImageLChara[this.m_nCharaSequence / 2];
			}
			this.m_nCharaSequence = this.m_nCharaSequence + 1;
			int nSequence = this.m_nSequence;
			int nPrevSequence = nSequence - 1;
			if (nPrevSequence < 0)
			{
				nPrevSequence = 15;
			}
			int nPrevPhase = nPrevSequence * 4 % 64;
			int nPhase = nSequence * 4 % 64;
			int nHeight = (nPhase - 64) * nPhase * 3 / -64;
			p_y += -nHeight - (nPrevPhase - 64) * nPrevPhase * 3 / 64;
			int nY = p_y;
			if (nHeight + nY < p_nDoorY)
			{
				if (p_nDoorY - nY - nHeight > 2)
				{
					p_y = nY + 2;
				}
				else
				{
					p_y = p_nDoorY - nHeight;
				}
			}
			else if (nHeight + nY > p_nDoorY)
			{
				if (nY - p_nDoorY + nHeight > 2)
				{
					p_y = nY - 2;
				}
				else
				{
					p_y = p_nDoorY - nHeight;
				}
			}
			if (this.m_nCharaSequence >= 8)
			{
				this.m_nCharaSequence = 0;
			}
			if (p_x == p_nDoorX && p_y == p_nDoorY)
			{
				p_bEnd = true;
			}
			else
			{
				p_bEnd = false;
			}
			nNextSequence = this.m_nSequence + 1;
			this.m_nSequence = nNextSequence;
			if (nNextSequence >= 16)
			{
				this.m_nSequence = 0;
			}
			return result;
		}
		public virtual Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			p_ptSecretMargin.X = -8;
			p_ptSecretMargin.Y = -8;
			// Advances the stand counter as Stand does, cycling it through 0..31.
			int nStandSequence = this.m_nStandSequence + 1;
			this.m_nStandSequence = nStandSequence;
			if (nStandSequence == 32)
			{
				this.m_nStandSequence = 0;
			}
			// Bob: index 0..31 gives phase 0..62 and a Y margin of -(3*phase*(64-phase)/64), which
			// is never positive; e.g. index 16 gives -48, the top of the 32-call cycle.
			int nSequence = this.m_nSequence + 1;
			this.m_nSequence = nSequence;
			if (nSequence >= 32)
			{
				this.m_nSequence = 0;
			}
			int nPhase = this.m_nSequence * 2 % 64;
			p_ptMargin.Y = (nPhase - 64) * nPhase * 3 / 64;
			// Mouth counter cycles 0..11: values 0..5 show frame 000 and values 6..11 show frame
			// 001, six calls each.
			int nTalkSequence = this.m_nTalkSequence + 1;
			this.m_nTalkSequence = nTalkSequence;
			if (nTalkSequence == 12)
			{
				this.m_nTalkSequence = 0;
			}
			if (this.m_nTalkSequence < 6)
			{
				return this.m_hArrayImageTLKChara[0];
			}
			return this.m_hArrayImageTLKChara[1];
		}
		public virtual Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			p_ptSecretMargin.X = -8;
			p_ptSecretMargin.Y = -8;
			int nStandSequence = this.m_nStandSequence + 1;
			this.m_nStandSequence = nStandSequence;
			if (nStandSequence == 32)
			{
				this.m_nStandSequence = 0;
			}
			int nSequence = this.m_nSequence + 1;
			this.m_nSequence = nSequence;
			if (nSequence >= 32)
			{
				this.m_nSequence = 0;
			}
			// Same 32-call bob as Talk; the frame index is always 0 because the counter stays
			// below 32.
			int nPhase = this.m_nSequence * 2 % 64;
			p_ptMargin.Y = (nPhase - 64) * nPhase * 3 / 64;
			return this.m_hArrayImageCharStand[this.m_nStandSequence / 32];
		}
		protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
		{
		}
		public void Dispose()
		{
			// Calls the virtual overload with true, then suppresses finalization.
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}
	}
}
