/*
 * Implements a character plug-in that supplies fixed metrics, an icon, a door sound and animation
 * frames (a door opening and closing, the character walking in and out, talking and idling), all
 * read from the assembly's embedded resources. Initialize must run first: it loads every frame
 * array and returns the Y coordinate derived from the screen height, and until it runs the image
 * methods index null arrays. Each frame method is meant to be called repeatedly and advances its
 * own counter field, wrapping at that animation's cycle length, so the frame returned depends on
 * how many calls came before. Opening and closing share one door counter, and appearing and
 * disappearing share one walk counter.
 */
using System;
using GMPlugin;
using System.Reflection;
using System.Drawing;

namespace GMPKimuemon
{
    public class GMsgChara : IGMChara, IDisposable
    {
        /// <summary>
        /// Start and end positions are stored by Initialize; only m_nStartY is read afterwards, as
        /// its return value.
        /// </summary>
        private int m_nStartX;
        private int m_nEndX;
        private int m_nStartY;
        private int m_nEndY;
        /// <summary>
        /// Walk-frame index into the right- or left-facing arrays, kept in 0..7 by MoveAppear and
        /// MoveDisappear and reset by Initialize.
        /// </summary>
        private int m_nCharaSequence;
        /// <summary>
        /// Door-frame counter shared by OpenDoorImage and CloseDoorImage; it can reach 8 and is
        /// wrapped back to 0 on the next call, before it is used as an index.
        /// </summary>
        private int m_nDoorSequence;
        /// <summary>
        /// Talk and stand counters are never reset by Initialize, so their animations continue from
        /// wherever they stopped.
        /// </summary>
        private int m_nTalkSequence;
        private int m_nStandSequence;
        /// <summary>
        /// Eight door frames; index 0 is the first opening frame and index 7 the last.
        /// </summary>
        private Image[] m_hArrayImageDoor;
        private Image[] m_hArrayImageRChara;
        private Image[] m_hArrayImageLChara;
        private Image[] m_hArrayImageTLKChara;
        private Image[] m_hArrayImageCharStand;
        /// <summary>
        /// Single standing image; it is the same resource as the base frame of the idle and talk
        /// arrays.
        /// </summary>
        private Image m_hImageCharaStand;
        private Image m_hImageDoorBack;

        public GMsgChara()
        {
 	        // Zeroing these is redundant for int fields but states the starting phase of each
 	        // animation explicitly.
 	        m_nCharaSequence = 0;
	        m_nDoorSequence = 0;
	        m_nTalkSequence = 0;    // 会話画像ｼｰｹﾝｽ
	        m_nStandSequence = 0;   // 待機時ｼｰｹﾝｽ
        }

        #region IGMChara メンバ
        /// <summary>
        /// キャラクタ名を取得します。
        /// </summary>
        public virtual string Name
        { 
	        // Fixed display name; it does not depend on any state.
	        get { return "キムエモン"; } 
        }
        /// <summary>
        /// キャラクタの幅を取得します。
        /// </summary>
        public virtual int Width
        { 
	        // The character frame is reported as a fixed 32 by 32 size.
	        get { return 32; }
        }
        /// <summary>
        /// キャラクタの高さを取得します。
        /// </summary>
        public virtual int Height
        { 
	        get { return 32; } 
        }
        /// <summary>
        /// ﾒｯｾｰｼﾞの表示位置を取得します。
        /// </summary>
        public virtual int MsgPos
        { 
	        get { return 0; } 
        }
        /// <summary>
        /// 色合いを取得します。
        /// </summary>
        public virtual Color Opacity
        { 
	        // Returns a fixed yellow tint, whatever the property name suggests.
	        get { return Color.Yellow; } 
        }
        /// <summary>
        /// ﾒｯｾｰｼﾞの［from〜］ﾋﾞｭｰに追加する
        /// 末尾文を返却します（適応例：「くんから。」の「くんから」部分
        /// </summary>
        public virtual string FromSuffix
        { 
	        get { return "さんからなのさ～"; } 
        }
        /// <summary>
        /// ﾒｯｾｰｼﾞの［to〜］ﾋﾞｭｰに追加する
        /// 末尾文を返却します（適応例：「くんから。」の「くん」部分
        /// </summary>
        public virtual string ToSuffix
        { 
	        get { return "さんへなのさ～"; } 
        }
        /// <summary>
        /// キャラクタアイコンを取得します。
        /// </summary>
        public virtual Icon CharaIcon
        { 
	        get 
            {
                // A new ResourceManager is built on every read; the base name is the executing
                // assembly's name plus ".GMPKimuemon", so renaming the assembly or the resource
                // file breaks the lookup.
                Assembly hExecute = Assembly.GetExecutingAssembly();
                System.Resources.ResourceManager hResMgr = new System.Resources.ResourceManager(hExecute.GetName().Name + ".GMPKimuemon", hExecute);
		        // GetObject returns null for a missing key, so a missing icon resource comes back
		        // as null rather than throwing.
		        return (Icon)(hResMgr.GetObject("kimuemon"));
	        } 
        }
        /// <summary>
        /// ﾄﾞｱを開いた時に鳴らす音ﾌｧｲﾙの取得を要求します。
        /// </summary>
        public virtual System.IO.Stream DoorSound
        { 
	        get 
            {
                Assembly hExecute = Assembly.GetExecutingAssembly();
                System.Resources.ResourceManager hResMgr = new System.Resources.ResourceManager(hExecute.GetName().Name + ".GMPKimuemon", hExecute);
		        // Same resource lookup as CharaIcon, cast to a Stream.
		        return (System.IO.Stream)(hResMgr.GetObject("open"));
	        } 

        }
        /// <summary>
        /// 画像情報の初期化を要求します。
        /// </summary>
        /// <param name="p_nStartX">出現位置ｾﾝﾀｰ（x）</param>
        /// <param name="p_nEndX">消失位置ｾﾝﾀｰ（x）</param>
        /// <param name="p_nWidth">ﾃﾞｽｸﾄｯﾌﾟｻｲｽﾞ（ｘ）</param>
        /// <param name="p_nHeight">ﾃﾞｽｸﾄｯﾌﾟｻｲｽﾞ（ｙ）</param>
        /// <returns>出現位置Y座標を返答</returns>
        public virtual int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight)
        {
	        // Only the walk and door counters restart here; talk and stand phases carry over
	        // between runs.
	        m_nCharaSequence = 0;
	        m_nDoorSequence = 0;

	        m_nStartX = p_nStartX;				// 出現位置指定（x）
	        m_nEndX   = p_nEndX;				// 消失位置指定（x）

	        // Y is fixed at 128 pixels above the bottom edge, e.g. p_nHeight 768 gives 640; start
	        // and end share it, so the walk is purely horizontal unless the caller passes other
	        // targets.
	        m_nStartY = p_nHeight - 128;		// 出現位置指定（y）
	        m_nEndY   = m_nStartY;				// 消失位置指定（y）

            Assembly hExecute = Assembly.GetExecutingAssembly();
            System.Resources.ResourceManager hResMgr = new System.Resources.ResourceManager(hExecute.GetName().Name + ".GMPKimuemon", hExecute);

            // ドア画像
            m_hImageDoorBack = (Image)hResMgr.GetObject("backdoor");
            m_hArrayImageDoor = new Image[8];
            for (int i = 0; i < 8; i++)
            {
                // Resource names door1..door8 map to indices 0..7.
                m_hArrayImageDoor[i] = (Image)hResMgr.GetObject("door" + (i + 1).ToString());
            }

            // 右向き歩行画像
            m_hArrayImageRChara = new Image[8];
            // Eight steps built from five poses in the order 0,1,3,1,0,4,5,4, so the stride swings
            // out and back through the neutral pose twice per cycle; the array length must stay 8
            // because the walk counter wraps at 8.
            m_hArrayImageRChara[0] = (Image)hResMgr.GetObject("kimuwalkR000");
            m_hArrayImageRChara[1] = (Image)hResMgr.GetObject("kimuwalkR001");
            m_hArrayImageRChara[2] = (Image)hResMgr.GetObject("kimuwalkR003");
            m_hArrayImageRChara[3] = (Image)hResMgr.GetObject("kimuwalkR001");
            m_hArrayImageRChara[4] = (Image)hResMgr.GetObject("kimuwalkR000");
            m_hArrayImageRChara[5] = (Image)hResMgr.GetObject("kimuwalkR004");
            m_hArrayImageRChara[6] = (Image)hResMgr.GetObject("kimuwalkR005");
            m_hArrayImageRChara[7] = (Image)hResMgr.GetObject("kimuwalkR004");

            // 左向き歩行画像
            m_hArrayImageLChara = new Image[8];
            m_hArrayImageLChara[0] = (Image)hResMgr.GetObject("kimuwalk000");
            m_hArrayImageLChara[1] = (Image)hResMgr.GetObject("kimuwalk001");
            m_hArrayImageLChara[2] = (Image)hResMgr.GetObject("kimuwalk003");
            m_hArrayImageLChara[3] = (Image)hResMgr.GetObject("kimuwalk001");
            m_hArrayImageLChara[4] = (Image)hResMgr.GetObject("kimuwalk000");
            m_hArrayImageLChara[5] = (Image)hResMgr.GetObject("kimuwalk004");
            m_hArrayImageLChara[6] = (Image)hResMgr.GetObject("kimuwalk005");
            m_hArrayImageLChara[7] = (Image)hResMgr.GetObject("kimuwalk004");

            // 待機画像
            m_hArrayImageCharStand = new Image[4];
            // The base pose alternates with two variants (0, 1, 0, 2); Stand shows each entry for
            // 8 calls.
            m_hArrayImageCharStand[0] = (Image)hResMgr.GetObject("kimuemon000");
            m_hArrayImageCharStand[1] = (Image)hResMgr.GetObject("kimustand001");
            m_hArrayImageCharStand[2] = (Image)hResMgr.GetObject("kimuemon000");
            m_hArrayImageCharStand[3] = (Image)hResMgr.GetObject("kimustand002");

            // 立ち絵
            m_hImageCharaStand = (Image)hResMgr.GetObject("kimuemon000");

            // 会話画像
            m_hArrayImageTLKChara = new Image[2];
            m_hArrayImageTLKChara[0] = (Image)hResMgr.GetObject("kimuemon000");
            m_hArrayImageTLKChara[1] = (Image)hResMgr.GetObject("kimuemon001");

            // Returned so the caller knows the Y coordinate at which the character enters.
            return m_nStartY;
        }
        #endregion
        #region IGMChara メンバ
        #region 画像取得関連
        /// <summary>
        /// ドア画像の取得を要求します。
        /// </summary>
        /// <param name="p_ptMargin">ドア画像の余白を指定します。(フレームの左上から)</param>
        /// <returns>画像を返却してください。</returns>
        public virtual Image DoorImage(ref Point p_ptMargin)
        {
	        // The closed door is always the first opening frame, drawn at zero margin.
	        p_ptMargin.X = 0;
	        p_ptMargin.Y = 0;
            return m_hArrayImageDoor[0];
        }
        /// <summary>
        /// 背景ドア画像の取得を要求します。
        /// </summary>
        /// <param name="p_ptMargin">ドア画像の余白を指定します。(フレームの左上から)</param>
        /// <returns>画像を返却してください。</returns>
        public virtual Image BackgroundDoorImage(ref Point p_ptMargin)
        {
	        p_ptMargin.X = 0;
	        p_ptMargin.Y = 0;
            return m_hImageDoorBack;
        }
        /// <summary>
        /// ドアを開く画像の取得を要求します。
        /// 連続でﾘｸｴｽﾄされます。
        /// </summary>
        /// <param name="p_ptMargin">ドア画像の余白を指定します。(フレームの左上から)</param>
        /// <returns>画像を返却してください。</returns>
        public virtual Image OpenDoorImage(ref Point p_ptMargin)
        {
	        p_ptMargin.X = 0;
	        p_ptMargin.Y = 0;
	        // The wrap runs before indexing, so a full open sequence returns door[0] through
	        // door[7] over 8 calls and leaves the counter at 8.
	        if(m_nDoorSequence == 8)
	        {
		        m_nDoorSequence = 0;
	        }
            Image image = m_hArrayImageDoor[m_nDoorSequence];
	        m_nDoorSequence++;//ｼｰｹﾝｽ進める
	        return image;
        }
        /// <summary>
        /// ドアを閉じる画像の取得を要求します。
        /// 連続でﾘｸｴｽﾄされます。
        /// </summary>
        /// <param name="p_ptMargin">ドア画像の余白を指定します。(フレームの左上から)</param>
        /// <returns>画像を返却してください。</returns>
        public virtual Image CloseDoorImage(ref Point p_ptMargin)
        {
	        p_ptMargin.X = 0;
	        p_ptMargin.Y = 0;
	        if(m_nDoorSequence == 8)
	        {
		        m_nDoorSequence = 0;
	        }
	        // Indexes from the end, so starting from counter 0 (or 8, which wraps to 0) closing
	        // plays door[7] down to door[0]; if opening stopped part way, closing resumes from the
	        // same counter value rather than from door[7].
	        Image image = m_hArrayImageDoor[7-(m_nDoorSequence)];
	        m_nDoorSequence++;//ｼｰｹﾝｽ進める
	        return image;
        }
        /// <summary>
        /// 立ち絵の取得を要求します。
        /// </summary>
        /// <param name="p_ptMargin">立ち絵の余白を指定します。(フレームの左上から)</param>
        /// <param name="p_ptSecretMargin">立ち絵の非表示エリアを考慮した余白を指定(フレームの左上から)</param>
        /// <returns>画像を返却してください。</returns>
        public virtual Image StandAppear(ref Point p_ptMargin, ref Point p_ptSecretMargin)
        {
	        p_ptMargin.X = 0;
	        p_ptMargin.Y = 0;
	        p_ptSecretMargin.X = 0;
	        // A vertical offset of -8 is used for the hidden-area margin in every character-frame
	        // method.
	        p_ptSecretMargin.Y = -8;
            return m_hImageCharaStand;
        }
        /// <summary>
        /// 出現ﾓｰｼｮﾝの移動座標の取得を要求します。
        /// ﾘｸｴｽﾄ前に現在座標はp_x、p_yに設定されています。
        /// ﾘｸｴｽﾄ後に設定した座標はフレーム表示に使用されます。
        /// </summary>
        /// <param name="p_x">左上の座標の設定（p_nStartX左上　：p_nEndY右下）</param>
        /// <param name="p_y">左上の座標の設定（p_nStartX左上　：p_nEndY右下）</param>
        /// <param name="p_nStandX">立ち絵出現X位置</param>
        /// <param name="p_nStandY">立ち絵出現Y位置</param>
        /// <param name="p_bEnd">destのp_x,p_yがp_nStandX、p_nStandYと一致したらtrue</param>
        /// <param name="p_ptSecretMargin">立ち絵の非表示エリアを考慮した余白を指定(フレームの左上から)</param>
        /// <returns>画像を返却してください。</returns>
        public virtual Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin)
        {
	        p_ptSecretMargin.X = 0;
	        p_ptSecretMargin.Y = -8;
	        int x = p_x;
	        int y;
            Image image;
	        // Moves at most 4 pixels per axis per call: from x=10 toward 17 the calls give 14 and
	        // then 17. When x already equals the target, the else branch is taken, the step is 0
	        // and a left-facing frame is shown.
	        if(x < p_nStandX)
	        {
		        int nWidth = p_nStandX - x;//fabs
		        p_x = x + (nWidth >4?4:nWidth); //X方向の移動値ｾｯﾄ

                image = m_hArrayImageRChara[m_nCharaSequence];
		        m_nCharaSequence++;//ｼｰｹﾝｽ進める
	        }
	        else
	        {
		        int nWidth = x - p_nStandX;//fabs
		        p_x = x - (nWidth >4?4:nWidth);//X方向の移動値ｾｯﾄ
                image = m_hArrayImageLChara[m_nCharaSequence];
		        m_nCharaSequence++;//ｼｰｹﾝｽ進める
	        }
	        y = p_y;
	        if(y < p_nStandY)
	        {
		        int nWidth = p_nStandY - y;//fabs
		        p_y = y + (nWidth >4?4:nWidth);//Y方向の移動値ｾｯﾄ
	        }
	        else
	        {
		        int nWidth = y - p_nStandY;//fabs
		        p_y = y - (nWidth >4?4:nWidth);//Y方向の移動値ｾｯﾄ
	        }
	        // The counter is incremented before this check, so it always leaves the method in 0..7
	        // and the next call indexes safely.
	        if(m_nCharaSequence >= 8)
	        {
		        m_nCharaSequence = 0;
	        }
	        // Ends only when both axes have reached the target, so a longer vertical distance
	        // keeps the walk going after x has arrived.
	        if(p_x == p_nStandX && p_y == p_nStandY)
	        {
		        p_bEnd = true;
	        }
	        else
	        {
		        p_bEnd = false;
	        }
	        return image;
        }
        /// <summary>
        /// 消失ﾓｰｼｮﾝの移動座標の取得を要求します。
        /// ﾘｸｴｽﾄ前に現在座標はp_x、p_yに設定されています。
        /// ﾘｸｴｽﾄ後に設定した座標はフレーム表示に使用されます。
        /// </summary>
        /// <param name="p_x">左上の座標の設定（p_nStartX左上　：p_nEndY右下）</param>
        /// <param name="p_y">左上の座標の設定（p_nStartX左上　：p_nEndY右下）</param>
        /// <param name="p_nDoorX">立ち絵消失X位置</param>
        /// <param name="p_nDoorY">立ち絵消失Y位置</param>
        /// <param name="p_bEnd">destのp_x,p_yがp_nDoorX、p_nDoorYと一致したらtrue</param>
        /// <param name="p_ptSecretMargin">立ち絵の非表示エリアを考慮した余白を指定(フレームの左上から)</param>
        /// <returns>画像を返却してください。</returns>
        public virtual Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin)
        {
	        p_ptSecretMargin.X = 0;
	        p_ptSecretMargin.Y = -8;
	        int x = p_x;
	        int y;
            Image image;
	        // Same stepping and frame logic as MoveAppear, toward the door position; it shares
	        // m_nCharaSequence, so disappearing continues the walk cycle where appearing left it.
	        if(x < p_nDoorX)
	        {
		        int nWidth = p_nDoorX - x;//fabs
		        p_x = x + (nWidth >4?4:nWidth); //X方向の移動値ｾｯﾄ

                image = m_hArrayImageRChara[m_nCharaSequence];
		        m_nCharaSequence++;//ｼｰｹﾝｽ進める
	        }
	        else
	        {
		        int nWidth = x - p_nDoorX;//fabs
		        p_x = x - (nWidth >4?4:nWidth);//X方向の移動値ｾｯﾄ
                image = m_hArrayImageLChara[m_nCharaSequence];
		        m_nCharaSequence++;//ｼｰｹﾝｽ進める
	        }
	        y = p_y;
	        if(y < p_nDoorY)
	        {
		        int nWidth = p_nDoorY - y;//fabs
		        p_y = y + (nWidth >4?4:nWidth);//Y方向の移動値ｾｯﾄ
	        }
	        else
	        {
		        int nWidth = y - p_nDoorY;//fabs
		        p_y = y - (nWidth >4?4:nWidth);//Y方向の移動値ｾｯﾄ
	        }
	        if(m_nCharaSequence >= 8)
	        {
		        m_nCharaSequence = 0;
	        }
	        if(p_x == p_nDoorX && p_y == p_nDoorY)
	        {
		        p_bEnd = true;
	        }
	        else
	        {
		        p_bEnd = false;
	        }
	        return image;
        }
        /// <summary>
        /// ﾒｯｾｰｼﾞを受け取った後に通知される会話画像の取得を要求します。
        /// </summary>
        /// <param name="p_ptMargin">画像の余白を指定します。(フレームの左上から)</param>
        /// <param name="p_ptSecretMargin">立ち絵の非表示エリアを考慮した余白を指定(フレームの左上から)</param>
        /// <returns>画像を返却してください。</returns>
        public virtual Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin)
        {
	        p_ptMargin.X = 0;
	        p_ptMargin.Y = 0;
	        p_ptSecretMargin.X = 0;
	        p_ptSecretMargin.Y = -8;
	

	        // Pre-increment cycles the counter through 1..11 and then 0, a 12-call period; the
	        // first call after construction yields 1.
	        if(++m_nTalkSequence == 12)
	        {
		        m_nTalkSequence = 0;
	        }

	        // Values 0..5 show frame 0 and 6..11 show frame 1, so each talk pose is held for 6
	        // calls.
	        if(m_nTalkSequence < 6)
	        {
                return m_hArrayImageTLKChara[0];
	        }
	        else
	        {
                return m_hArrayImageTLKChara[1];
	        }
        }

        /// <summary>
        /// 会話していない状態の通知を受けます。
        /// </summary>
        /// <param name="p_ptMargin">画像の余白を指定します。(フレームの左上から)</param>
        /// <param name="p_ptSecretMargin">立ち絵の非表示エリアを考慮した余白を指定(フレームの左上から)</param>
        /// <returns>画像を返却してください。</returns>
        public virtual Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin)
        {
	        p_ptMargin.X = 0;
	        p_ptMargin.Y = 0;
	        p_ptSecretMargin.X = 0;
	        p_ptSecretMargin.Y = -8;
	        // A 32-call cycle; dividing by 8 gives indices 0..3, e.g. counter 17 gives index 2, so
	        // each idle entry is held for 8 calls.
	        if(++m_nStandSequence == 32)
	        {
		        m_nStandSequence = 0;
	        }
	        return m_hArrayImageCharStand[m_nStandSequence/8];
        }
        #endregion
        #endregion

        #region IDisposable メンバ
        /// <summary>
        /// Does nothing; the loaded images are not released here.
        /// </summary>
        protected virtual void Dispose([System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)] bool disposing)
        {
        }

        public void Dispose()
        {
            // Standard dispose pattern; SuppressFinalize skips finalization for this instance.
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
        #endregion
    }


}
