/*
 * Declares the internal contract a character plug-in fulfils: fixed metrics, icon, door sound, an
 * Initialize call, and per-frame image requests for the door and for the character's entry, exit,
 * talking and idle states. The ref Point and ref int parameters are outputs or in/out values that
 * the implementation writes back alongside each returned image.
 */
using System.Drawing;

namespace GMPlugin {
    /// <summary>
    /// With no access modifier the interface is internal to its assembly.
    /// </summary>
    interface IGMChara {

        string Name { get; }
        int Width { get; }
        int Height { get; }
        int MsgPos { get; }
        Color Opacity { get; }
        Icon CharaIcon { get; }

        string FromSuffix { get; }
        string ToSuffix { get; }

        /// <summary>
        /// Returns a stream for the door-opening sound.
        /// </summary>
        System.IO.Stream DoorSound { get; }

        // 初期化
        int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight);

        // ﾄﾞｱ画像取得
        Image DoorImage(ref Point p_ptMargin);                   // ドア
        Image BackgroundDoorImage(ref Point p_ptMargin);         // 背景ドア
        /// <summary>
        /// Opening and closing are requested repeatedly, one frame per call.
        /// </summary>
        Image OpenDoorImage(ref Point p_ptMargin);              // 開くドア
        Image CloseDoorImage(ref Point p_ptMargin);             // 閉じるドア

        // 立ち絵画像取得
        // 出現
        Image StandAppear(ref Point p_ptMargin,ref Point p_ptSecretMargin);//立絵

        /// <summary>
        /// p_x and p_y hold the current position on entry and receive the next one; p_bEnd is set
        /// once that position equals the target.
        /// </summary>
        Image MoveAppear(ref int p_x,//X座標
                                                        ref int p_y,//Y座標
                                                        int p_nStandX,//立絵判定X座標
                                                        int p_nStandY,//立絵判定Y座標
                                                        ref bool p_bEnd,//立絵ﾄﾞｱ判定終了
                                                        ref Point p_ptSecretMargin);//立絵余白（出現に関わらない部分）
        /// <summary>
        /// Same in/out convention as MoveAppear, with the door position as the target.
        /// </summary>
        Image MoveDisappear(ref int p_x,//X座標
                                                            ref int p_y,//Y座標
                                                            int p_nDoorX,//ﾄﾞｱX座標
                                                            int p_nDoorY,//ﾄﾞｱY座標
                                                            ref bool p_bEnd,//立絵ﾄﾞｱ判定終了
                                                            ref Point p_ptSecretMargin);//立絵余白（出現に関わらない部分）
        // 他
        Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin);  // 会話
        /// <summary>
        /// Requested while no message is being shown, one idle frame per call.
        /// </summary>
        Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin);  //  待機状態

    }
}
