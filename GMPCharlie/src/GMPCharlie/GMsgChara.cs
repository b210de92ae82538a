/*
 * Supplies a walking character's sprite frames, door frames, door sound, icon and text to a plugin
 * host through the IGMChara members. Initialize loads every image from the assembly's embedded
 * resources and has to run before any image method, because those methods index the arrays it
 * fills. The host then calls the per-frame methods repeatedly. Each one advances its own counter
 * field, so successive calls step through an animation cycle, while the move methods also step the
 * caller's coordinates toward a target and report arrival. Every image method writes fixed values
 * into all of its Point outputs before returning.
 */
using System;
using System.Security;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.Drawing;
using System.Reflection;
using GMPlugin;

namespace GMPCharlie
{
    public class GMsgChara : GMPlugin.IGMChara, IDisposable
    {
        /// <summary>
        /// Ranges stored by Initialize; both vertical fields receive the same value, p_nHeight -
        /// 128.
        /// </summary>
        private int m_nStartX;
        private int m_nEndX;
        private int m_nStartY;
        private int m_nEndY;
 
        // Image list
        private int m_nCharaSequence;
        /// <summary>
        /// Door frame index shared by OpenDoorImage and CloseDoorImage and wrapped at 8.
        /// </summary>
        private int m_nDoorSequence;
        /// <summary>
        /// Talk counter, which runs 0..11.
        /// </summary>
        private int m_nTalkSequence;
        /// <summary>
        /// Stand counter, which runs 0..31.
        /// </summary>
        private int m_nStandSequence;
 
        /// <summary>
        /// Null until Initialize runs, so any image method called earlier fails when it indexes
        /// these arrays.
        /// </summary>
        private Image[] m_hArrayImageDoor;
        /// <summary>
        /// Eight walk entries reuse resources in the order 001, 002, 003, 002, 001, 004, 005, 004,
        /// which makes the cycle loop smoothly back to 001.
        /// </summary>
        private Image[] m_hArrayImageRChara;
        private Image[] m_hArrayImageLChara;
        private Image[] m_hArrayImageTLKChara;
        /// <summary>
        /// Entries 0 and 2 load the same resource, so the idle cycle plays 000, 001, 000, 002.
        /// </summary>
        private Image[] m_hArrayImageCharStand;
        /// <summary>
        /// Loaded from the same resource as talk frame 0.
        /// </summary>
        private Image m_hImageCharaStand;
        private Image m_hImageDoorBack;
 
        // Constructor & Destructor
        public GMsgChara()
        {
        	// Variable
            m_nCharaSequence = 0;
            m_nDoorSequence = 0;
            m_nTalkSequence = 0;
            m_nStandSequence = 0;
        }
 
        /// <summary>
        /// Follows the standard dispose pattern, with the virtual overload available for subclasses
        /// to release resources.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool p_bDisposing)
        {
        }
 
        // Character
        public virtual string Name
        {
            get { return "チャーリー"; }
        }
        public virtual int    Width
        {
            get { return 32; }
        }
        public virtual int    Height
        {
            get { return 32; }
        }
        public virtual int    MsgPos
        {
            get { return 0; }
        }
        public virtual Color Opacity
        {
            get { return Color.Yellow; }
        }
        public virtual string  FromSuffix
        {
            get { return "さんからなりよ～"; }
        }
        public virtual string  ToSuffix
        {
            get { return "さんへなりよ～"; }
        }
       	public virtual Icon CharaIcon
        {
            get 
            { 
                Assembly curAssem = Assembly.GetExecutingAssembly();
                // Each access builds a new ResourceManager over the embedded resources named by
                // the assembly name plus ".GMPCharlie". The cast throws if the resource is not an
                // Icon.
                System.Resources.ResourceManager res = new System.Resources.ResourceManager( curAssem.GetName().Name + ".GMPCharlie", curAssem );
                return (Icon)res.GetObject("charlie");
            }
        }
        public virtual System.IO.Stream DoorSound
        {
            get 
            { 
                Assembly curAssem = Assembly.GetExecutingAssembly();
                System.Resources.ResourceManager res = new System.Resources.ResourceManager( curAssem.GetName().Name + ".GMPCharlie", curAssem );
                // Uses the same lookup as CharaIcon and returns the "open" resource as a Stream.
                return (System.IO.Stream)res.GetObject("open");
            }
        }
 
        // Image
        public virtual int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight)
        {
            // Variable
            m_nCharaSequence = 0;
            m_nDoorSequence  = 0;
            m_nStartX = p_nStartX;
            m_nEndX   = p_nEndX;
            // For example, p_nHeight 600 gives a start and end Y of 472, and that value is
            // returned to the caller.
            m_nStartY = p_nHeight - 128;
            m_nEndY   = m_nStartY;
 
            // Resource manager
            Assembly curAssem = Assembly.GetExecutingAssembly();
            System.Resources.ResourceManager res = new System.Resources.ResourceManager( curAssem.GetName().Name + ".GMPCharlie", curAssem );
            
			// Back door
            m_hImageDoorBack = (Image)res.GetObject("backdoor");
 
            // Door image
            m_hArrayImageDoor = new Image[8];
            m_hArrayImageDoor[0] = (Image)res.GetObject("door1");
            m_hArrayImageDoor[1] = (Image)res.GetObject("door2");
            m_hArrayImageDoor[2] = (Image)res.GetObject("door3");
            m_hArrayImageDoor[3] = (Image)res.GetObject("door4");
            m_hArrayImageDoor[4] = (Image)res.GetObject("door5");
            m_hArrayImageDoor[5] = (Image)res.GetObject("door6");
            m_hArrayImageDoor[6] = (Image)res.GetObject("door7");
            m_hArrayImageDoor[7] = (Image)res.GetObject("door8");
 			
 			// Right move
            m_hArrayImageRChara = new Image[8];
            m_hArrayImageRChara[0] = (Image)res.GetObject("charlieWR001");
            m_hArrayImageRChara[1] = (Image)res.GetObject("charlieWR002");
            m_hArrayImageRChara[2] = (Image)res.GetObject("charlieWR003");
            m_hArrayImageRChara[3] = (Image)res.GetObject("charlieWR002");
            m_hArrayImageRChara[4] = (Image)res.GetObject("charlieWR001");
            m_hArrayImageRChara[5] = (Image)res.GetObject("charlieWR004");
            m_hArrayImageRChara[6] = (Image)res.GetObject("charlieWR005");
            m_hArrayImageRChara[7] = (Image)res.GetObject("charlieWR004");

 			// Left move
            m_hArrayImageLChara = new Image[8];
            m_hArrayImageLChara[0] = (Image)res.GetObject("charlieW001");
            m_hArrayImageLChara[1] = (Image)res.GetObject("charlieW002");
            m_hArrayImageLChara[2] = (Image)res.GetObject("charlieW003");
            m_hArrayImageLChara[3] = (Image)res.GetObject("charlieW002");
            m_hArrayImageLChara[4] = (Image)res.GetObject("charlieW001");
            m_hArrayImageLChara[5] = (Image)res.GetObject("charlieW004");
            m_hArrayImageLChara[6] = (Image)res.GetObject("charlieW005");
            m_hArrayImageLChara[7] = (Image)res.GetObject("charlieW004");

			// Stand

            m_hArrayImageCharStand = new Image[4];
            m_hArrayImageCharStand[0] = (Image)res.GetObject("charliestand000");
            m_hArrayImageCharStand[1] = (Image)res.GetObject("charliestand001");
            m_hArrayImageCharStand[2] = (Image)res.GetObject("charliestand000");
            m_hArrayImageCharStand[3] = (Image)res.GetObject("charliestand002");
            m_hImageCharaStand = (Image)res.GetObject("charlie000");

			// Talk
			
            m_hArrayImageTLKChara = new Image[2];
            m_hArrayImageTLKChara[0] = (Image)res.GetObject("charlie000");
            m_hArrayImageTLKChara[1] = (Image)res.GetObject("charlie001");
 
            return m_nStartY;
        }

        /// <summary>
        /// Always returns door1 and leaves the door counter unchanged.
        /// </summary>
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
 
            // The wrap happens before indexing, which keeps the index within 0..7. After eight
            // opens the counter is 8, so the next call resets it to 0 and returns door1.
            if( m_nDoorSequence == 8 ) m_nDoorSequence = 0;
            return m_hArrayImageDoor[m_nDoorSequence++];
        }
        public virtual Image CloseDoorImage(ref Point p_ptMargin)
        {
            p_ptMargin.X = 0;
            p_ptMargin.Y = 0;
 
            if( m_nDoorSequence == 8 ) m_nDoorSequence = 0;
            // Shares the counter with OpenDoorImage. After eight opens, the first close resets it
            // to 0 and returns index 7 (door8). After only three opens it would return index 4
            // (door5).
            return m_hArrayImageDoor[7 - m_nDoorSequence++];
        }
        public virtual Image StandAppear(ref Point p_ptMargin, ref Point p_ptSecretMargin)
        {
            p_ptMargin.X = 0;
            p_ptMargin.Y = 0;
            p_ptSecretMargin.X = 0;
            // Every character image method reports this same secret-margin offset of (0, -8).
            p_ptSecretMargin.Y = -8;

            return m_hImageCharaStand;
        }

        /// <summary>
        /// Moves each axis at most 4 per call toward the stand point. For example, x 10 with stand
        /// 20 gives 14, then 18, then 20; p_bEnd becomes true on the call where both axes match.
        /// </summary>
        public virtual Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin)
        {
            p_ptSecretMargin.X = 0;
            p_ptSecretMargin.Y = -8;
            
            Image hImage;
 
            // When x is already equal to the target, the left-walk frames are used.
            if(p_x < p_nStandX)
            {
                int nWay = p_nStandX - p_x;

                if (nWay > 4) 
         	        p_x += 4; 
	            else 
         	        p_x += nWay;

                // The post-increment can leave the counter at 8; the check after the Y step wraps
                // it before the next call.
                hImage = m_hArrayImageRChara[m_nCharaSequence++];
            }
            else
            {
                int nWay = p_x - p_nStandX;

                if(nWay > 4)
                    p_x -= 4;
                else 
         	        p_x -= nWay;

                hImage = m_hArrayImageLChara[m_nCharaSequence++];
            }
 
            if(p_y < p_nStandY)
            {
                int nWay = p_nStandY - p_y;

                if(nWay > 4) 
         	        p_y += 4; 
	            else 
         	        p_y += nWay;
            }
            else
            {
                int nWay = p_y - p_nStandY;

                if(nWay > 4)
                    p_y -= 4;
                else 
         	        p_y -= nWay;
            }
 
            // The wrap comes after indexing, so this relies on the counter entering below 8, which
            // Initialize guarantees by setting it to 0.
            if( m_nCharaSequence >= 8 ) m_nCharaSequence = 0;
 
            // p_bEnd is assigned on every call, so a stale true from the caller never survives.
            if(p_x == p_nStandX && p_y == p_nStandY) p_bEnd = true;
            else p_bEnd = false;
 
            return hImage;
        }
        /// <summary>
        /// Same stepping as MoveAppear, but toward the door point; it continues the walk cycle
        /// through the shared m_nCharaSequence.
        /// </summary>
        public virtual Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin)
        {
            p_ptSecretMargin.X = 0;
            p_ptSecretMargin.Y = -8;
            
            Image hImage;
 
            if(p_x < p_nDoorX)
            {
                int nWay = p_nDoorX - p_x;

                if (nWay > 4)
                    p_x += 4;
                else 
                    p_x += nWay;

                hImage = m_hArrayImageRChara[m_nCharaSequence++];
            }
            else
            {
                int nWay = p_x - p_nDoorX;

                if (nWay > 4)
                    p_x -= 4;
                else 
                    p_x -= nWay;

                hImage = m_hArrayImageLChara[m_nCharaSequence++];
            }
 
            if(p_y < p_nDoorY)
            {
                int nWay = p_nDoorY - p_y;

                if(nWay > 4)
                    p_y += 4;
                else 
                    p_y += nWay;
            }
            else
            {
                int nWay = p_y - p_nDoorY;

                if(nWay > 4)
                    p_y -= 4;
                else 
                    p_y -= nWay;
            }
 
            if( m_nCharaSequence >= 8 ) m_nCharaSequence = 0;
 
            if(p_x == p_nDoorX && p_y == p_nDoorY)
                p_bEnd = true;
            else
                p_bEnd = false;
 
            return hImage;
        }
 
        public virtual Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin)
        {
            p_ptMargin.X = 0;
            p_ptMargin.Y = 0;
            p_ptSecretMargin.X = 0;
            p_ptSecretMargin.Y = -8;

            // Pre-increment with wrap keeps the counter within 0..11; the first call after
            // construction yields 1.
            if(++m_nTalkSequence == 12) m_nTalkSequence = 0;
 
            // Each talk frame is held for six consecutive calls.
            if(m_nTalkSequence < 6)
                return m_hArrayImageTLKChara[0];
            else
                return m_hArrayImageTLKChara[1];
        }

        public virtual Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin)
        {
            p_ptMargin.X = 0;
            p_ptMargin.Y = 0;
            p_ptSecretMargin.X = 0;
            p_ptSecretMargin.Y = -8;

            // The counter runs 0..31, and dividing by 8 holds each of the four stand frames for
            // eight calls: 0-7 give entry 0, 8-15 give entry 1, and so on.
            if(++m_nStandSequence == 32) m_nStandSequence = 0;
			
            return m_hArrayImageCharStand[m_nStandSequence/8];
        }
    };
}
