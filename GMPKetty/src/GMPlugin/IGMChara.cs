/*
 * Defines the contract between a character plugin and its host. Properties describe the character,
 * its speech bubble, icon and door sound, and Initialize prepares it for a screen region. The
 * image methods return one frame per call and send drawing offsets and walk progress back through
 * ref parameters.
 */
using System.Drawing;
using System.IO;
using System.Runtime;
using System.Runtime.Remoting;

namespace GMPlugin
{
	/// <summary>
	/// Internal, so only code in the same assembly sees it; GMsgChara loads all its frames in
	/// Initialize, so the image methods need that call first.
	/// </summary>
	internal interface IGMChara
	{
		// キャラ名の取得
		string Name { get; }
		// キャラの幅を返す
		int Width { get; }
		// キャラの高さを返す
		int Height { get; }
		// 吹き出しの方向を返す０：上、１：はじめ2：なし
		int MsgPos { get; }
		// 吹き出しの色を返す
		Color Opacity { get; }
		// 〜からだよの suffix
		string FromSuffix { get; }
		// 〜へだよの suffix
		string ToSuffix { get; }
		// アイコンを返す。null設定すると何も設定にならない
		Icon CharaIcon { get; }
		// ドアを開ける音のストリームを返す
		Stream DoorSound { get; }
		// 各種初期化
		// 戻り値：開始時のキャラの高さ（足が画面下から上にいてんする場合には返り値も変える）
		int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight);
		// 開く前のドア画像
		Image DoorImage(ref Point p_ptMargin );
		// 裏の画像
		Image BackgroundDoorImage(ref Point p_ptMargin );
		// 開いたドア画像
		Image OpenDoorImage(ref Point p_ptMargin );
		// 閉じたドア画像
		Image CloseDoorImage(ref Point p_ptMargin );
		// 登場後キャラの待機画像
		Image StandAppear(ref Point p_ptMargin, ref Point p_ptSecretMargin );
		// 登場時のトトタタ歩きキャラ画像
		Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin);
		// 退去時のトトタタ歩きキャラ画像
		Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin);
		// 会話時のキャラ画像
		Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin );
		// 登場後キャラの待機画像
		Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin );
	}
}
