/*
 * Supplies an animated on-screen character as an IGMChara plugin. It has a fixed name, size,
 * colour and greeting suffixes, and it loads its icon, door sound and bitmap frames from the
 * assembly's embedded resources. Initialize must run before the door, walk, talk and stand
 * methods, because it fills the image arrays those methods index into. Each of those methods
 * advances a private counter on every call, so the frame returned depends on how often it has been
 * called. The walk methods also move the caller's position by at most 4 pixels per axis per call
 * and report arrival through p_bEnd.
 */
using System;
using System.IO;
using System.Resources;
using System.Drawing;
using System.Reflection;
using GMPlugin;

namespace GMPNChikan
{
    public class GMsgChara : IGMChara, IDisposable
    {
        /// <summary>
        /// ドアを開けるときのちかんくん関係の設定
        /// </summary>
        private int         m_nStartX;
        private int         m_nEndX;
        private int         m_nStartY;
        private int         m_nEndY;
        /// <summary>
        /// Walk frame index shared by MoveAppear and MoveDisappear. It stays in 0..7 because both
        /// methods wrap it after using it, and Initialize resets it to 0.
        /// </summary>
        private int         m_nCharaSequence;
        /// <summary>
        /// Door frame index shared by OpenDoorImage and CloseDoorImage. Each wraps it from 8 back
        /// to 0 before indexing, so an open run followed by a close run plays the eight frames
        /// forward and then backward.
        /// </summary>
        private int         m_nDoorSequence;
        /// <summary>
        /// Talk and stand counters are reset only by the constructor, not by Initialize, so their
        /// cycles carry over between runs.
        /// </summary>
        private int         m_nTalkSequence;
        private int         m_nStandSequence;
        private Image[]     m_hArrayImageDoor;
        private Image[]     m_hArrayImageRChara;
        private Image[]     m_hArrayImageLChara;
        private Image[]     m_hArrayImageTLKChara;
        private Image[]     m_hArrayImageCharStand;
        private Image       m_hImageCharaStand;
        private Image       m_hImageDoorBack;

        public GMsgChara()
        {
            m_nCharaSequence    = 0;
            m_nDoorSequence     = 0;
            m_nTalkSequence     = 0;
            m_nStandSequence    = 0;
        }

        #region IGMChara メンバ

        public virtual String Name
        {
            get
            {
                return "ちかん君";
            }
        }

        public virtual int Width
        {
            get {
                return 32;
            }
        }
        public virtual int Height
        {
            get {
                return 32;
            }
        }
        public virtual int  MsgPos{
            get{
                return 0;
            }
        }
        public virtual Color  Opacity{
            get{
                return Color.Yellow;
            }
        }

        public virtual String FromSuffix
        {
            get
            {
                return "さんからだよ・・・";
            }
        }
        public virtual String ToSuffix
        {
            get
            {
                return "さんへだよ・・・";
            }
        }

        public virtual Icon CharaIcon
        {
            get
            {
                Assembly      hAssembly = Assembly.GetExecutingAssembly();
                // A new ResourceManager is built on each read of this property, with the base name
                // formed from the executing assembly's name plus ".GMPNChikan".
                ResourceManager hRsrc = new ResourceManager(hAssembly.GetName().Name+".GMPNChikan",hAssembly);

                return (Icon)hRsrc.GetObject("chikankun");
            }
        }

        public virtual Stream DoorSound
        {
            get
            {
                Assembly      hAssembly = Assembly.GetExecutingAssembly();
                ResourceManager hRsrc = new ResourceManager(hAssembly.GetName().Name+".GMPNChikan",hAssembly);

                return (Stream)hRsrc.GetObject("open");
            }
        }

        /// <summary>
        /// Only p_nHeight is used here, and the character's Y coordinate is placed 128 pixels above
        /// it. For example, a height of 600 gives 472, which is both stored and returned.
        /// </summary>
        public virtual int Initialize(int p_nStartX,int p_nEndX,int p_nWidth,int p_nHeight)
        {
            m_nCharaSequence    = 0;
            m_nDoorSequence     = 0;

            m_nStartY    = p_nHeight - 128;
            m_nEndY      = m_nStartY;

            Assembly hAssembly = Assembly.GetExecutingAssembly();
            ResourceManager hRsrc = new ResourceManager(hAssembly.GetName().Name + ".GMPNChikan", hAssembly);

            m_hImageDoorBack    = (Image)hRsrc.GetObject("backdoor");

            // ドアを開ける画像の設定
            m_hArrayImageDoor   = new Image[8];
            // Door frames are looked up by the names door1 to door8 and go into indices 0 to 7.
            for ( int i = 0; i < 8; ++i)
            {
                m_hArrayImageDoor[i]= (Image)hRsrc.GetObject("door"+(i+1).ToString());
            }
            // 右歩き画像の設定
            m_hArrayImageRChara = new Image[8];
            // The eight-step walk cycle uses five distinct images in the order
            // 01,02,03,02,01,04,05,04, stepping out to one pose and back, then out to another and
            // back.
            m_hArrayImageRChara[0]  = (Image)hRsrc.GetObject("chikanwalkR01");
            m_hArrayImageRChara[1]  = (Image)hRsrc.GetObject("chikanwalkR02");
            m_hArrayImageRChara[2]  = (Image)hRsrc.GetObject("chikanwalkR03");
            m_hArrayImageRChara[3]  = (Image)hRsrc.GetObject("chikanwalkR02");
            m_hArrayImageRChara[4]  = (Image)hRsrc.GetObject("chikanwalkR01");
            m_hArrayImageRChara[5]  = (Image)hRsrc.GetObject("chikanwalkR04");
            m_hArrayImageRChara[6]  = (Image)hRsrc.GetObject("chikanwalkR05");
            m_hArrayImageRChara[7]  = (Image)hRsrc.GetObject("chikanwalkR04");
            // 左歩き画像の設定
            m_hArrayImageLChara = new Image[8];
            m_hArrayImageLChara[0]  = (Image)hRsrc.GetObject("chikanwalk01");
            m_hArrayImageLChara[1]  = (Image)hRsrc.GetObject("chikanwalk02");
            m_hArrayImageLChara[2]  = (Image)hRsrc.GetObject("chikanwalk03");
            m_hArrayImageLChara[3]  = (Image)hRsrc.GetObject("chikanwalk02");
            m_hArrayImageLChara[4]  = (Image)hRsrc.GetObject("chikanwalk01");
            m_hArrayImageLChara[5]  = (Image)hRsrc.GetObject("chikanwalk04");
            m_hArrayImageLChara[6]  = (Image)hRsrc.GetObject("chikanwalk05");
            m_hArrayImageLChara[7]  = (Image)hRsrc.GetObject("chikanwalk04");
            // 立ち画像の設定
            m_hArrayImageCharStand = new Image[4];
            // Standing alternates the base image with two variants. Stand shows each entry for 8
            // calls, so one full cycle takes 32 calls.
            m_hArrayImageCharStand[0]   = (Image)hRsrc.GetObject("chikan000");
            m_hArrayImageCharStand[1]   = (Image)hRsrc.GetObject("chikanstand001");
            m_hArrayImageCharStand[2]   = (Image)hRsrc.GetObject("chikan000");
            m_hArrayImageCharStand[3]   = (Image)hRsrc.GetObject("chikanstand002");
            m_hImageCharaStand = (Image)hRsrc.GetObject("chikan000");

            // 会話中画像の設定
            m_hArrayImageTLKChara   = new Image[2];
            m_hArrayImageTLKChara[0]    = (Image)hRsrc.GetObject("chikan000");
            m_hArrayImageTLKChara[1]    = (Image)hRsrc.GetObject("chikan001");

            return m_nStartY;
        }

        public virtual Image DoorImage(ref Point p_ptMargin)
        {
            p_ptMargin.X    = 0;
            p_ptMargin.Y    = 0;
            return m_hArrayImageDoor[0];
        }
        public virtual Image BackgroundDoorImage(ref Point p_ptMargin)
        {
            p_ptMargin.X    = 0;
            p_ptMargin.Y    = 0;
            return m_hImageDoorBack;
        }
        public virtual Image OpenDoorImage(ref Point p_ptMargin)
        {
            p_ptMargin.X    = 0;
            p_ptMargin.Y    = 0;
            // The wrap is checked before indexing, so the index used is always 0 to 7 and the
            // counter is left at 1 to 8 afterwards.
            if ( m_nDoorSequence == 8) {
                m_nDoorSequence = 0;
            }
            return 
            m_hArrayImageDoor[m_nDoorSequence++];
        }
        public virtual Image CloseDoorImage(ref Point p_ptMargin)
        {
            p_ptMargin.X    = 0;
            p_ptMargin.Y    = 0;
            if ( m_nDoorSequence == 8) {
                m_nDoorSequence = 0;
            }
            return 
            m_hArrayImageDoor[7-m_nDoorSequence++];
        }
        public virtual Image StandAppear(ref Point p_ptMargin,ref Point p_ptSecretMargin)
        {
            p_ptMargin.X    = 0;
            p_ptMargin.Y    = 0;

            // 画像の秘密を少し上げておく（下の方がセリフが見やすいぞ）
            p_ptSecretMargin.X  = 0;
            p_ptSecretMargin.Y  = -8;
            return m_hImageCharaStand;
        }
        /// <summary>
        /// Each call steps toward (p_nStandX, p_nStandY). For example, x=10 and a target of 20
        /// gives a step of 4 to x=14 with a right-walking frame, while x=22 and a target of 20
        /// gives x=20 with a left-walking frame.
        /// </summary>
        public virtual Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin)
        {
            // 画像の秘密を少し上げておく（下の方がセリフが見やすいぞ）
            p_ptSecretMargin.X  = 0;
            p_ptSecretMargin.Y  = -8;

            Image hImage;
            int dx = p_x;
            if (dx < p_nStandX) {
                int diffx   = ((p_nStandX - dx) > 4) ? 4 : (p_nStandX - dx);
                p_x         = dx + diffx;
                hImage      = m_hArrayImageRChara[m_nCharaSequence++];
            } else {
                dx = dx - p_nStandX;

                int dif     = (dx > 4) ? 4 : dx;

                p_x         = p_x-dif;
                hImage      = m_hArrayImageLChara[m_nCharaSequence++];
            }

            int dy = p_y;
            if (dy < p_nStandY) {
                int diffy   = ((p_nStandY - dy) > 4) ? 4 : (p_nStandY - dy);
                p_y         = dy + diffy;
            } else {
                dy = dy - p_nStandY;

                int dify    = (dy > 4) ? 4 : dy;

                p_y         = p_y-dify;
            }

            // The counter is wrapped after use, which keeps the next index inside the 8-entry walk
            // arrays.
            if (m_nCharaSequence >= 8) {
                m_nCharaSequence = 0;
            }
            // Arrival requires both axes to match exactly. Because each step is capped at the
            // remaining distance, the position never overshoots the target.
            p_bEnd = (p_x == p_nStandX && p_y == p_nStandY);
            return hImage;
        }
        /// <summary>
        /// This follows the same stepping rules as MoveAppear, but heads for the door position, and
        /// it shares the same walk counter, so the animation continues from wherever the last walk
        /// left it.
        /// </summary>
        public virtual Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin)
        {
            // 画像の秘密を少し上げておく（下の方がセリフが見やすいぞ）
            p_ptSecretMargin.X  = 0;
            p_ptSecretMargin.Y  = -8;

            Image hImage;
            int dx = p_x;

            if (dx < p_nDoorX) {
                int diffx   = ((p_nDoorX - dx) > 4) ? 4 : (p_nDoorX - dx);
                p_x         = dx + diffx;
                hImage      = m_hArrayImageRChara[m_nCharaSequence++];
            } else {
                dx = dx - p_nDoorX;

                int dif     = (dx > 4) ? 4 : dx;

                p_x         = p_x-dif;
                hImage      = m_hArrayImageLChara[m_nCharaSequence++];
            }

            int dy = p_y;
            if (dy < p_nDoorY) {
                int diffy   = ((p_nDoorY - dy) > 4) ? 4 : (p_nDoorY - dy);
                p_y         = dy + diffy;
            } else {
                dy = dy - p_nDoorY;

                int dify    = (dy > 4) ? 4 : dy;

                p_y         = p_y-dify;
            }

            if (m_nCharaSequence >= 8) {
                m_nCharaSequence = 0;
            }
            p_bEnd = (p_x == p_nDoorX && p_y == p_nDoorY);
            return hImage;
        }
        public virtual Image Talk(ref Point p_ptMargin,ref Point p_ptSecretMargin)
        {
            p_ptMargin.X    = 0;
            p_ptMargin.Y    = 0;
            // 画像の秘密を少し上げておく（下の方がセリフが見やすいぞ）
            p_ptSecretMargin.X  = 0;
            p_ptSecretMargin.Y  = -8;
            // After the first cycle the counter runs 0..11, so each of the two talk images is
            // shown for six consecutive calls.
            if (++m_nTalkSequence == 12) {
                m_nTalkSequence  = 0;
            }
            if (m_nTalkSequence < 6) {
                return m_hArrayImageTLKChara[0];
            }

            return m_hArrayImageTLKChara[1];
        }
        public virtual Image Stand(ref Point p_ptMargin,ref Point p_ptSecretMargin)
        {
            p_ptMargin.X    = 0;
            p_ptMargin.Y    = 0;

            // 画像の秘密を少し上げておく（下の方がセリフが見やすいぞ）
            p_ptSecretMargin.X  = 0;
            p_ptSecretMargin.Y  = -8;
            // The counter runs up to 31 at most, so dividing by 8 picks an index from 0 to 3 and
            // holds each stand image for 8 calls.
            if (++m_nStandSequence == 32) {
                m_nStandSequence       = 0;
            }
            return m_hArrayImageCharStand[m_nStandSequence/8];
        }
        #endregion

        /// <summary>
        /// Holds no cleanup here; subclasses can override it to release their own resources when
        /// bDispose is true.
        /// </summary>
        protected virtual void Dispose(bool bDispose)
        {
        }


        #region IDisposable メンバ

        public void Dispose()
        {
            Dispose(true);
            // Suppressing finalization is paired with the Dispose(true) call, so a finalizer in a
            // subclass would not run again after explicit disposal.
            GC.SuppressFinalize(this);
        }

        #endregion

}
}
