/*
 * Defines the contract a character plugin fulfils: fixed descriptive properties, a resource-backed
 * icon and door sound, and an Initialize call that takes the layout and returns a vertical
 * position. It also declares the per-frame image methods, which pass offsets back through ref
 * Point parameters, while the move methods additionally update the caller's coordinates and an end
 * flag.
 */
using System.Drawing;

namespace GMPlugin
{
    interface IGMChara
    {
        // Character
        string  Name     { get; }
        int     Width    { get; }
        int     Height   { get; }
        int     MsgPos   { get; }
        Color  Opacity  { get; }
        Icon   CharaIcon { get; }

        string  FromSuffix { get; }
        string  ToSuffix   { get; }
        System.IO.Stream DoorSound { get; }
        int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight);
        Image DoorImage(ref Point p_ptMargin);
        Image BackgroundDoorImage(ref Point p_ptMargin);
        Image OpenDoorImage(ref Point p_ptMargin);
        Image CloseDoorImage(ref Point p_ptMargin);
        Image StandAppear(ref Point p_ptMargin, ref Point p_ptSecretMargin);
        Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin);
        Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin);
        Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin);
        Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin);
    };
}
