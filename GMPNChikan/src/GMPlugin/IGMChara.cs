using System.Drawing;
using System.Windows.Forms;

namespace GMPlugin
{
    /// <summary>
    ///  GMsg（メッセージ鮭延長形式）での字送りキャラクタのインターフェイス
    /// </summary>
    interface IGMChara
    {
        /// <summary>
        /// キャラクタ名
        /// </summary>
        string Name
        {
            get;
        }
        /// <summary>
        /// キャラの横幅
        /// </summary>
        int Width
        {
            // GMsgChara returns 32 for width and height whatever size the loaded images are.
            get;
        }
        /// <summary>
        /// キャラの高さ
        /// </summary>
        int Height
        {
            get;
        }
        /// <summary>
        /// アイコンのメッセージの位置
        /// 0 or 1
        /// </summary>
        int  MsgPos
        {
            get;
        }
        /// <summary>
        /// メッセージの不透明度
        /// </summary>
        Color  Opacity
        {
            // Despite the summary, this returns a Color rather than a number, and GMsgChara gives
            // Color.Yellow.
            get;
        }
        /// <summary>
        /// キャラのアイコン
        /// </summary>
        Icon CharaIcon
        {
            get;
        }
        /// <summary>
        /// 前からの挨拶の接尾文字列
        /// </summary>
        string FromSuffix
        {
            get;
        }
        /// <summary>
        /// 後への挨拶の接尾文字列
        /// </summary>
        string ToSuffix
        {
            get;
        }

        /// <summary>
        /// Door音
        /// </summary>
        System.IO.Stream DoorSound
        {
            // GMsgChara builds a new ResourceManager on every read and returns the "open" resource
            // as a Stream.
            get;
        }

        /// <summary>
        /// 一番最初の初期化
        /// </summary>
        /// <param name="p_nStartX">ドアＸ始点座標</param>
        /// <param name="p_nEndX">ドアＸ終点座標</param>
        /// <param name="p_nWidth">ドア横幅</param>
        /// <param name="p_nHeight">ドア高さ</param>
        /// <returns>キャラ表示座標Ｙ</returns>
        int Initialize(int p_nStartX,int p_nEndX,int p_nWidth,int p_nHeight);

        /// <summary>
        /// ドアの展開が始まる前の背景に置く画像
        /// </summary>
        /// <param name="p_ptMargin">ドアからのマージン</param>
        /// <returns>ドアの展開が始まる前に背景に置く画像</returns>
        Image BackgroundDoorImage(ref Point p_ptMargin);

        /// <summary>
        /// ドアの展開画像
        /// </summary>
        /// <param name="p_ptMargin">ドアからのマージン</param>
        /// <returns>ドアの展開画像</returns>
        Image DoorImage(ref Point p_ptMargin);

        /// <summary>
        /// ドアを開けたときの画像
        /// </summary>
        /// <param name="p_ptMargin">ドアからのマージン</param>
        /// <returns>ドアが開け終わったときの画像</returns>
        Image OpenDoorImage(ref Point p_ptMargin);

        /// <summary>
        /// ドアを閉めたときの画像
        /// </summary>
        /// <param name="p_ptMargin">ドアからのマージン</param>
        /// <returns>ドアが閉め終わったときの画像</returns>
        Image CloseDoorImage(ref Point p_ptMargin);

        /// <summary>
        /// キャラが画面に立つの画像
        /// </summary>
        /// <param name="p_ptMargin">キャラ位置からのマージン</param>
        /// <param name="p_ptSecretMargin">キャラの秘部からのマージン</param>
        /// <returns></returns>
        Image StandAppear(ref Point p_ptMargin,ref Point p_ptSecretMargin);

        /// <summary>
        /// キャラが目的先に移動する際の画像
        /// 停止に成功した場合はp_bEndをtrueにすること。
        /// </summary>
        /// <param name="p_x">キャラはどのＸ位置にいるのかの情報</param>
        /// <param name="p_y">キャラはどのＹ位置にいるのかの情報</param>
        /// <param name="p_nStandX">移動先のＸ位置</param>
        /// <param name="p_nStandY">移動先のＹ位置</param>
        /// <param name="p_bEnd">移動が終わったか？</param>
        /// <param name="p_ptSecretMargin">キャラの秘部からのマージン</param>
        /// <returns>画像</returns>
        Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin);

        /// <summary>
        /// This mirrors MoveAppear but moves toward the door position, and implementers must set
        /// p_bEnd once p_x and p_y equal p_nDoorX and p_nDoorY.
        /// </summary>
        Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin);

        /// <summary>
        /// キャラが立ったときに更新して行くの画像
        /// </summary>
        /// <param name="p_ptMargin">キャラ位置からのマージン</param>
        /// <param name="p_ptSecretMargin">キャラの秘部からのマージン</param>
        /// <returns></returns>
        Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin);

        /// <summary>
        /// キャラが立っているときに更新して行く画像
        /// </summary>
        /// <param name="p_ptMargin">キャラ位置からのマージン</param>
        /// <param name="p_ptSecretMargin">キャラの秘部からのマージン</param>
        /// <returns></returns>
        Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin);
    }
}
