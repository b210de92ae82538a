/*
 * Declares the contract a host uses to drive a character plugin: read-only metadata, icon and
 * door-sound properties, Initialize returning a vertical position, and per-frame methods that each
 * return an Image and report offsets through ref Point parameters.
 */
using System.Drawing;
using System.IO;

namespace GMPlugin {
    internal interface IGMChara {
        string Name { get; }
        int Width { get; }
        int Height { get; }
        int MsgPos { get; }
        Color Opacity { get; }
        Icon CharaIcon { get; }
        string FromSuffix { get; }
        string ToSuffix { get; }
        Stream DoorSound { get; }
        int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight);
        Image DoorImage(ref Point p_ptMargin);
        Image BackgroundDoorImage(ref Point p_ptMargin);
        Image OpenDoorImage(ref Point p_ptMargin);
        Image CloseDoorImage(ref Point p_ptMargin);
        Image StandAppear(ref Point p_ptMargin, ref Point p_ptSecretMargin);
        /// <summary>
        /// The move methods update the ref coordinates in place and set p_bEnd when the target is
        /// reached.
        /// </summary>
        Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin);
        Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin);
        Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin);
        Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin);
    }
}
