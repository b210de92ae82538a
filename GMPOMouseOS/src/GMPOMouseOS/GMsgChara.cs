/*
 * Supplies a sprite character to a host through the IGMChara contract: fixed metadata, an icon and
 * a sound from embedded resources, and animation images handed out one frame per call. Initialize
 * loads every frame array from the assembly's resource set and has to run before the image methods
 * that index those arrays, which stay null until then. Each animation method advances its own
 * counter and wraps it so the index stays inside its array. The door counter is shared by opening
 * and closing, and the walk counter by appearing and disappearing. The move methods step the
 * caller's coordinates toward a target and report arrival through p_bEnd.
 */
using System;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using GMPlugin;

namespace GMPOMouseOS {
    public class GMsgChara : IGMChara, IDisposable {
        private int m_nStartX;
        private int m_nEndX;
        /// <summary>
        /// Initialize gives both Y fields the same value, the height minus 128.
        /// </summary>
        private int m_nStartY;
        private int m_nEndY;
        /// <summary>
        /// Frame counters: walk runs 0-3, door 0-7, talk 0-11 divided by 3, and stand 0-31 divided
        /// by 8, so each one maps onto a four- or eight-entry array.
        /// </summary>
        private int m_nCharaSequence;
        private int m_nDoorSequence;
        private int m_nTalkSequence;
        private int m_nStandSequence;
        /// <summary>
        /// The arrays below are created and filled only by Initialize.
        /// </summary>
        private Image[] m_hArrayImageDoor;
        private Image[] m_hArrayImageRChara;
        private Image[] m_hArrayImageLChara;
        private Image[] m_hArrayImageTLKChara;
        private Image[] m_hArrayImageCharStand;
        private Image m_hImageCharaStand;
        private Image m_hImageDoorBack;

        /// <summary>
        /// All four counters start at zero here, but Initialize resets only the walk and door
        /// counters, so talk and stand carry over across re-initialization.
        /// </summary>
        public GMsgChara() {
            m_nCharaSequence = 0;
            m_nDoorSequence = 0;
            m_nTalkSequence = 0;
            m_nStandSequence = 0;
        }

        private void dg() {
        }

        public virtual string Name {
            get {
                return "オサムマウス";
            }
        }

        public virtual int Width {
            get {
                return 48;
            }
        }

        public virtual int Height {
            get {
                return 32;
            }
        }

        public virtual int MsgPos {
            get {
                return 0;
            }
        }

        public virtual Color Opacity {
            get {
                return Color.Yellow;
            }
        }

        public virtual string FromSuffix {
            get {
                return "さんからでちゅ～";
            }
        }

        public virtual string ToSuffix {
            get {
                return "さんへでちゅ～";
            }
        }

        /// <summary>
        /// Builds a new ResourceManager on every access, over the resource set named after the
        /// assembly plus ".GMPOMouseOS", and casts the "omouse" entry to Icon; an entry of another
        /// type makes the cast throw InvalidCastException.
        /// </summary>
        public virtual Icon CharaIcon {
            get {
                Assembly assembly = Assembly.GetExecutingAssembly();
                return (Icon)new ResourceManager(assembly.GetName().Name + ".GMPOMouseOS", assembly).GetObject("omouse");
            }
        }

        /// <summary>
        /// Same lookup as CharaIcon, here casting the "open" entry to Stream; a new manager is
        /// created on each read.
        /// </summary>
        public virtual Stream DoorSound {
            get {
                Assembly assembly = Assembly.GetExecutingAssembly();
                return (Stream)new ResourceManager(assembly.GetName().Name + ".GMPOMouseOS", assembly).GetObject("open");
            }
        }

        /// <summary>
        /// Resets the walk and door counters, computes the vertical position from the height alone,
        /// and loads all frames from one ResourceManager before returning that position.
        /// </summary>
        public virtual int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight) {
            m_nCharaSequence = 0;
            m_nDoorSequence = 0;
            // Example: a height of 600 gives 472, which is stored in both Y fields and returned.
            int nY = p_nHeight - 128;
            m_nStartY = nY;
            m_nEndY = nY;
            Assembly assembly = Assembly.GetExecutingAssembly();
            ResourceManager resources = new ResourceManager(assembly.GetName().Name + ".GMPOMouseOS", assembly);
            m_hImageDoorBack = (Image)resources.GetObject("backdoor");
            m_hArrayImageDoor = new Image[8];
            // Appending the single-digit index to "osamudoor00" yields names ending 000 through
            // 007 for slots 0-7.
            int i = 0;
            do {
                m_hArrayImageDoor[i] = (Image)resources.GetObject("osamudoor00" + i.ToString());
                i = i + 1;
            } while (i < 8);
            m_hArrayImageRChara = new Image[4];
            m_hArrayImageRChara[0] = (Image)resources.GetObject("OsamuMouseR000");
            m_hArrayImageRChara[1] = (Image)resources.GetObject("OsamuMouseR001");
            m_hArrayImageRChara[2] = (Image)resources.GetObject("OsamuMouseR002");
            m_hArrayImageRChara[3] = (Image)resources.GetObject("OsamuMouseR003");
            m_hArrayImageLChara = new Image[4];
            m_hArrayImageLChara[0] = (Image)resources.GetObject("OsamuMouse000");
            m_hArrayImageLChara[1] = (Image)resources.GetObject("OsamuMouse001");
            m_hArrayImageLChara[2] = (Image)resources.GetObject("OsamuMouse002");
            m_hArrayImageLChara[3] = (Image)resources.GetObject("OsamuMouse003");
            // The stand cycle is first frame, S001, S002, S001, so index 3 eases back toward the
            // start; slot 0 reuses the first left-walk frame.
            m_hArrayImageCharStand = new Image[4];
            m_hArrayImageCharStand[0] = (Image)resources.GetObject("OsamuMouse000");
            m_hArrayImageCharStand[1] = (Image)resources.GetObject("OsamuMouseS001");
            m_hArrayImageCharStand[2] = (Image)resources.GetObject("OsamuMouseS002");
            m_hArrayImageCharStand[3] = (Image)resources.GetObject("OsamuMouseS001");
            m_hImageCharaStand = (Image)resources.GetObject("OsamuMouseStand");
            // Talk frames follow the same four-slot back-and-forth pattern as the stand frames,
            // again sharing the first left-walk frame in slot 0.
            m_hArrayImageTLKChara = new Image[4];
            m_hArrayImageTLKChara[0] = (Image)resources.GetObject("OsamuMouse000");
            m_hArrayImageTLKChara[1] = (Image)resources.GetObject("OsamuMouseT001");
            m_hArrayImageTLKChara[2] = (Image)resources.GetObject("OsamuMouseT002");
            m_hArrayImageTLKChara[3] = (Image)resources.GetObject("OsamuMouseT001");
            return m_nStartY;
        }

        /// <summary>
        /// Always returns door frame 0 with a zero margin and leaves the door counter untouched.
        /// </summary>
        public virtual Image DoorImage(ref Point p_ptMargin) {
            p_ptMargin.X = 0;
            p_ptMargin.Y = 0;
            return m_hArrayImageDoor[0];
        }

        public virtual Image BackgroundDoorImage(ref Point p_ptMargin) {
            p_ptMargin.X = 0;
            p_ptMargin.Y = 0;
            return m_hImageDoorBack;
        }

        /// <summary>
        /// The wrap test runs before the read, so a counter left at 8 restarts at frame 0, and
        /// eight calls play frames 0 to 7 in order.
        /// </summary>
        public virtual Image OpenDoorImage(ref Point p_ptMargin) {
            p_ptMargin.X = 0;
            p_ptMargin.Y = 0;
            if (m_nDoorSequence == 8) {
                m_nDoorSequence = 0;
            }
            int sequence = m_nDoorSequence;
            Image image = m_hArrayImageDoor[sequence];
            m_nDoorSequence = sequence + 1;
            return image;
        }

        /// <summary>
        /// Plays the door frames in reverse, 7 down to 0, using the counter it shares with
        /// OpenDoorImage. After a full opening the counter is 8, is reset here to 0, and closing
        /// starts at frame 7; after a partial opening to 3, closing would start at frame 4.
        /// </summary>
        public virtual Image CloseDoorImage(ref Point p_ptMargin) {
            p_ptMargin.X = 0;
            p_ptMargin.Y = 0;
            if (m_nDoorSequence == 8) {
                m_nDoorSequence = 0;
            }
            int sequence = m_nDoorSequence;
            Image image = m_hArrayImageDoor[7 - sequence];
            m_nDoorSequence = sequence + 1;
            return image;
        }

        /// <summary>
        /// Returns the single standing image without touching any counter; the secret margin (0,
        /// -8) matches the value set by every walking, talking and standing method.
        /// </summary>
        public virtual Image StandAppear(ref Point p_ptMargin, ref Point p_ptSecretMargin) {
            p_ptMargin.X = 0;
            p_ptMargin.Y = 0;
            p_ptSecretMargin.X = 0;
            p_ptSecretMargin.Y = -8;
            return m_hImageCharaStand;
        }

        /// <summary>
        /// Moves p_x and p_y toward the stand point by at most 4 per axis per call, each axis on
        /// its own. Example: x from 10 toward 20 gives 14, 18, then 20, with p_bEnd set only once y
        /// also matches. A right-facing frame is used when x must grow; otherwise, including when x
        /// is already there, a left-facing frame is used.
        /// </summary>
        public virtual Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin) {
            p_ptSecretMargin.X = 0;
            p_ptSecretMargin.Y = -8;
            Image result;
            if (p_x < p_nStandX) {
                int step;
                int distance = p_nStandX - p_x;
                if (distance > 4) {
                    step = 4;
                } else {
                    step = distance;
                }
                p_x = p_x + step;
                // The counter is read before it is incremented and wrapped further down, so it
                // indexes 0-3 as long as it starts below 4.
                int sequence = m_nCharaSequence;
                result = m_hArrayImageRChara[sequence];
                m_nCharaSequence = sequence + 1;
            } else {
                int distance = p_x - p_nStandX;
                int step;
                if (distance > 4) {
                    step = 4;
                } else {
                    step = distance;
                }
                p_x = p_x - step;
                int sequence = m_nCharaSequence;
                result = m_hArrayImageLChara[sequence];
                m_nCharaSequence = sequence + 1;
            }
            int currentY = p_y;
            if (currentY < p_nStandY) {
                int distance = p_nStandY - currentY;
                int step;
                if (distance > 4) {
                    step = 4;
                } else {
                    step = distance;
                }
                p_y = currentY + step;
            } else {
                int distance = currentY - p_nStandY;
                int step;
                if (distance > 4) {
                    step = 4;
                } else {
                    step = distance;
                }
                p_y = currentY - step;
            }
            // Wrapping after the increment keeps the next call's index inside the four-frame walk
            // arrays.
            if (m_nCharaSequence >= 4) {
                m_nCharaSequence = 0;
            }
            if (p_x == p_nStandX && p_y == p_nStandY) {
                p_bEnd = true;
            } else {
                p_bEnd = false;
            }
            return result;
        }

        /// <summary>
        /// Uses the same stepping and frame choice as MoveAppear, but toward the door point;
        /// because the walk counter carries over, disappearing continues the appear cycle instead
        /// of restarting it.
        /// </summary>
        public virtual Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin) {
            p_ptSecretMargin.X = 0;
            p_ptSecretMargin.Y = -8;
            Image result;
            if (p_x < p_nDoorX) {
                int step;
                int distance = p_nDoorX - p_x;
                if (distance > 4) {
                    step = 4;
                } else {
                    step = distance;
                }
                p_x = p_x + step;
                int sequence = m_nCharaSequence;
                result = m_hArrayImageRChara[sequence];
                m_nCharaSequence = sequence + 1;
            } else {
                int distance = p_x - p_nDoorX;
                int step;
                if (distance > 4) {
                    step = 4;
                } else {
                    step = distance;
                }
                p_x = p_x - step;
                int sequence = m_nCharaSequence;
                result = m_hArrayImageLChara[sequence];
                m_nCharaSequence = sequence + 1;
            }
            int currentY = p_y;
            if (currentY < p_nDoorY) {
                int distance = p_nDoorY - currentY;
                int step;
                if (distance > 4) {
                    step = 4;
                } else {
                    step = distance;
                }
                p_y = currentY + step;
            } else {
                int distance = currentY - p_nDoorY;
                int step;
                if (distance > 4) {
                    step = 4;
                } else {
                    step = distance;
                }
                p_y = currentY - step;
            }
            if (m_nCharaSequence >= 4) {
                m_nCharaSequence = 0;
            }
            if (p_x == p_nDoorX && p_y == p_nDoorY) {
                p_bEnd = true;
            } else {
                p_bEnd = false;
            }
            return result;
        }

        /// <summary>
        /// Increments before indexing, so the counter runs 1 to 11 and then 0; dividing by 3 holds
        /// each of the four frames for three calls, e.g. a counter of 7 gives index 2.
        /// </summary>
        public virtual Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin) {
            p_ptMargin.X = 0;
            p_ptMargin.Y = 0;
            p_ptSecretMargin.X = 0;
            p_ptSecretMargin.Y = -8;
            int sequence = m_nTalkSequence + 1;
            m_nTalkSequence = sequence;
            if (sequence == 12) {
                m_nTalkSequence = 0;
            }
            return m_hArrayImageTLKChara[m_nTalkSequence / 3];
        }

        /// <summary>
        /// Same scheme with eight calls per frame: the counter runs 1 to 31 and then 0, so 17 gives
        /// index 2 and a full cycle takes 32 calls.
        /// </summary>
        public virtual Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin) {
            p_ptMargin.X = 0;
            p_ptMargin.Y = 0;
            p_ptSecretMargin.X = 0;
            p_ptSecretMargin.Y = -8;
            int sequence = m_nStandSequence + 1;
            m_nStandSequence = sequence;
            if (sequence == 32) {
                m_nStandSequence = 0;
            }
            return m_hArrayImageCharStand[m_nStandSequence / 8];
        }

        /// <summary>
        /// No cleanup is done in this overload, and the images loaded by Initialize are not
        /// disposed by it.
        /// </summary>
        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool Disposing) {
        }

        /// <summary>
        /// Calls the overload with true, then suppresses finalization.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
