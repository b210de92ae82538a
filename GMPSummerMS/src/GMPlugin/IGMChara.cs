/*
 * This is the contract a host uses to read a character's fixed properties and pull its animation
 * frames one call at a time. Implementations fill the margins passed by ref with drawing offsets.
 * The move methods update the ref position and report arrival through the ref end flag.
 */
using System.Drawing;
using System.IO;

namespace GMPlugin
{
	internal interface IGMChara
	{
		string Name { get; }

		int Width { get; }

		int Height { get; }

		int MsgPos { get; }

		Color Opacity { get; }

		Icon CharaIcon { get; }

		string FromSuffix { get; }

		string ToSuffix { get; }

		Stream DoorSound { get; }

		/// <summary>
		/// In GMsgChara this loads the frames and returns the Y row, so it is called before the
		/// frame methods.
		/// </summary>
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
