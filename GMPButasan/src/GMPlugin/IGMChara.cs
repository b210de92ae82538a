using System.IO;
using System.Drawing;
using System.Resources;

namespace GMPlugin
{
	/// <summary>
	/// Contract between the notifier and a character plug-in. Frame methods return the image for
	/// one step and report position offsets through ref Points.
	/// </summary>
	internal interface IGMChara
	{
		/// <summary>
		/// キャラクタ名
		/// </summary>
		string Name{get;}

		/// <summary>
		/// 横幅
		/// </summary>
		int Width{get;}

		/// <summary>
		/// 縦幅
		/// </summary>
		int Height{get;}

		/// <summary>
		/// 口の位置
		/// </summary>
		int MsgPos{get;}

		/// <summary>
		/// 透明色
		/// </summary>
		Color Opacity{get;}

		/// <summary>
		/// キャラアイコン
		/// </summary>
		Icon CharaIcon{get;}

		/// <summary>
		/// 差出人のおわり
		/// </summary>
		string FromSuffix{get;}

		/// <summary>
		/// 宛先のおわり
		/// </summary>
		string ToSuffix{get;}

		/// <summary>
		/// ドアの音
		/// </summary>
		Stream DoorSound{get;}

		/// <summary>
		/// 初期化
		/// </summary>
		/// <param name="p_nStartX">初期位置</param>
		/// <param name="p_nEndX">終了位置</param>
		/// <param name="p_nWidth">画面横幅</param>
		/// <param name="p_nHeight">画面縦幅</param>
		/// <returns></returns>
		int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight);

		/// <summary>
		/// ドアイメージ
		/// </summary>
		/// <returns>イメージ</returns>
		Image DoorImage(ref Point p_ptMargin);

		/// <summary>
		/// バックグラウンド用ドアイメージ
		/// </summary>
		/// <returns>イメージ</returns>
		Image BackgroundDoorImage(ref Point p_ptMargin);

		/// <summary>
		/// ドア開イメージ
		/// </summary>
		/// <returns></returns>
		Image OpenDoorImage(ref Point p_ptMargin);

		/// <summary>
		/// ドア閉イメージ
		/// </summary>
		/// <returns></returns>
		Image CloseDoorImage(ref Point p_ptMargin);

		/// <summary>
		/// 登場時立ち絵イメージ
		/// </summary>
		/// <returns>イメージ</returns>
		Image StandAppear(ref Point p_ptMargin, ref Point p_ptSecretMargin);

		/// <summary>
		/// 登壇
		/// </summary>
		/// <param name="p_x"></param>
		/// <param name="p_y"></param>
		/// <param name="p_nStandX"></param>
		/// <param name="p_nStandY"></param>
		/// <param name="p_bEnd"></param>
		/// <returns></returns>
		Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin);
		/// <summary>
		/// 帰宅
		/// </summary>
		/// <param name="p_x"></param>
		/// <param name="p_y"></param>
		/// <param name="p_nDoorX"></param>
		/// <param name="p_nDoorY"></param>
		/// <param name="p_bEnd"></param>
		/// <returns></returns>
		Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin);

		/// <summary>
		/// 喋りイメージ
		/// </summary>
		/// <returns>イメージ</returns>
		Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin);

		/// <summary>
		/// 立ち絵イメージ
		/// </summary>
		/// <returns>イメージ</returns>
		Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin);
	};
}
