namespace GMPlugin
{
	using System.Drawing;

	/// <summary>
	/// キャラクタインターフェイス
	/// </summary>
	internal interface IGMChara
	{
		/// <summary>
		/// キャラクター名称
		/// </summary>
		string Name {get;}

		/// <summary>
		/// キャラクター幅
		/// </summary>
		int Width {get;}

		/// <summary>
		/// キャラクター高
		/// </summary>
		int Height {get;}

		/// <summary>
		/// メッセージ枠の左の開き方 0:上下とも 1:下 2:上
		/// </summary>
		int MsgPos {get;}

		/// <summary>
		/// メッセージ枠の色
		/// </summary>
		System.Drawing.Color Opacity {get;}

		/// <summary>
		/// キャラアイコン
		/// </summary>
		System.Drawing.Icon CharaIcon {get;}

		/// <summary>
		/// 送り手の後ろに付ける文字
		/// </summary>
		string FromSuffix{get;}

		/// <summary>
		/// 受け手の後ろに付ける文字
		/// </summary>
		string ToSuffix {get;}

		/// <summary>
		/// ドアの出現時の音声ストリーム
		/// 呼出し元でソースを開放するので、プラグイン側で保持しないこと
		/// </summary>
		System.IO.Stream DoorSound {get;}


		#region メソッド

		/// <summary>
		/// 初期化
		/// </summary>
		int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight);


		#region 出現・退場関連
		/// <summary>
		/// ドア出現中描画
		/// </summary>
		Image DoorImage(ref Point p_ptMargin);

		/// <summary>
		/// ドア出現中背面描画
		/// </summary>
		Image BackgroundDoorImage(ref Point p_ptMargin);

		/// <summary>
		/// ドアオープン
		/// </summary>
		Image OpenDoorImage(ref Point p_ptMargin);

		/// <summary>
		/// ドアクローズ
		/// </summary>
		Image CloseDoorImage(ref Point p_ptMargin);

		/// <summary>
		/// 出現済み画像取得
		/// </summary>
		Image StandAppear(ref Point p_ptMargin, ref Point p_ptSecretMargin);

		/// <summary>
		/// 出現中移動
		/// </summary>
		Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin);

		/// <summary>
		/// 退場中移動
		/// </summary>
		Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin);
		#endregion

		#region しゃべり、立ち行動関連
		/// <summary>
		/// しゃべり
		/// </summary>
		Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin);

		/// <summary>
		/// 立ち
		/// </summary>
		Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin);
		#endregion

		#endregion
	}
}
