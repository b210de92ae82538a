/*
 * Declares the contract between a host and one animated character: descriptive properties, an
 * Initialize call that returns the baseline Y, and per-frame image methods. The image methods
 * report draw offsets through ref Points. The Move methods also update the position and an end
 * flag in place, so the caller keeps the state between frames and feeds it back each call.
 */
using System.IO;
using System.Drawing;

namespace GMPlugin
{
  internal interface IGMChara
  {
    string Name{get;}
    int Width{get;}
    int Height{get;}
    int MsgPos{get;}
    Color Opacity{get;}
    Icon CharaIcon{get;}
    string FromSuffix{get;}
    string ToSuffix{get;}
    Stream DoorSound{get;}

    int Initialize(int p_nStartX,
                   int p_nEndX,
                   int p_nWidth,
                   int p_nHeight);

    Image DoorImage(ref System.Drawing.Point p_ptMargin);
    Image BackgroundDoorImage(ref System.Drawing.Point p_ptMargin);
    Image OpenDoorImage(ref System.Drawing.Point p_ptMargin);
    Image CloseDoorImage(ref System.Drawing.Point p_ptMargin);
    Image StandAppear(ref System.Drawing.Point p_ptMargin,
                      ref System.Drawing.Point p_ptSecretMargin);
    Image MoveAppear(ref int p_x, ref int p_y,
                     int p_nStandX, int p_nStandY,
                     ref bool p_bEnd,
                     ref System.Drawing.Point p_ptSecretMargin);
    Image MoveDisappear(ref int p_x, ref int p_y,
                     int p_nDoorX, int p_nDoorY,
                     ref bool p_bEnd,
                     ref System.Drawing.Point p_ptSecretMargin);
    Image Talk(ref System.Drawing.Point p_ptMargin, 
               ref System.Drawing.Point p_ptSecretMargin);
    Image Stand(ref System.Drawing.Point p_ptMargin, 
                ref System.Drawing.Point p_ptSecretMargin);
  }
}
