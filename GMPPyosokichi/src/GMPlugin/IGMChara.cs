/*
 * Declares what a message character supplies: descriptive properties, plus image methods that
 * return one frame per call and report drawing offsets, positions and completion through ref
 * parameters. GMsgChara implements it with an opening and closing door, a hopping walk to and from
 * that door, and standing and talking frames that bob.
 */
using System.Drawing;
using System.IO;
namespace GMPlugin
{
	internal interface IGMChara
	{
		string Name
		{
			get;
		}
		int Width
		{
			get;
		}
		int Height
		{
			get;
		}
		int MsgPos
		{
			get;
		}
		Color Opacity
		{
			get;
		}
		Icon CharaIcon
		{
			get;
		}
		string FromSuffix
		{
			get;
		}
		string ToSuffix
		{
			get;
		}
		Stream DoorSound
		{
			get;
		}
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
	}
}
