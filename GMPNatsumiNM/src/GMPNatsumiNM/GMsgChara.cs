/*
 * Supplies the frames and screen offsets for an animated character who comes out of a door, walks
 * to a standing spot, talks or idles with occasional winks, and walks back. Initialize must run
 * first: it loads all images from the assembly's embedded resources and returns the standing Y
 * coordinate. The caller then drives each phase one frame per call. Each method advances its own
 * counter field. The door counter is shared by opening and closing, and the walk counter by
 * appearing and leaving. Offsets come back through ref Point arguments.
 */
#undef DEBUG

namespace GMPNatsumiNM
{
	using System;
	using System.IO;
	using System.Drawing;
	using System.Drawing.Drawing2D;
	using System.Resources;
	using System.Reflection;
	using System.Windows.Forms;
	using GMPlugin;

	/// <summary>
	/// なつみキャラクター
	/// </summary>
	public class GMsgChara : IGMChara, IDisposable
	{
		#region メンバ
		/// <summary>
		/// Set by Initialize; the start and end Y are both fixed at the given height minus 128.
		/// </summary>
		private int m_nStartX;
		private int m_nEndX;
		private int m_nStartY;
		private int m_nEndY;
		/// <summary>
		/// Per-animation frame counters, each advanced by the method that returns the matching
		/// frames: walk cycles 0 to 7, door 0 to 8, talk 0 to 11 and stand 0 to 31.
		/// </summary>
		private int m_nCharaSequence;
		private int m_nDoorSequence;
		private int m_nTalkSequence;
		private int m_nStandSequence;
		/// <summary>
		/// These arrays stay null until Initialize fills them, so every image method needs
		/// Initialize to have run first.
		/// </summary>
		private Image[] m_hArrayImageDoor;
		private Image[] m_hArrayImageRChara;
		private Image[] m_hArrayImageLChara;
		private Image[] m_hArrayImageTLKChara;
		private Image[] m_hArrayImageCharStand;
		private Image[] m_hArrayImageCharStandW;
		/// <summary>
		/// m_nWink counts the wink frames still to show; m_nNotContinueWink counts idle calls to
		/// wait before another wink may start.
		/// </summary>
		private int m_nWink;
		private int m_nNotContinueWink;
		private System.Random m_hWinkdom;
		private Image m_hImageCharaStand;
		private Image m_hImageDoorBack;
		#endregion

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public GMsgChara()
		{
			// Only the counters are reset here; the images and m_hWinkdom are created in
			// Initialize.
			m_nCharaSequence = 0;
			m_nDoorSequence = 0;
			m_nTalkSequence = 0;
			m_nStandSequence = 0;
			m_nWink = 0;
			m_nNotContinueWink = 0;
		}

		#region プロパティ
		/// <summary>
		/// キャラクター名称
		/// </summary>
		public virtual string Name
		{
			get { return "なつみ"; }
		}

		/// <summary>
		/// キャラクター幅
		/// </summary>
		public virtual int Width
		{
			get { return 32; }
		}

		/// <summary>
		/// キャラクター高
		/// </summary>
		public virtual int Height
		{
			get { return 48; }
		}

		/// <summary>
		/// メッセージ枠の左の開き方 0:上下とも 1:下 2:上
		/// </summary>
		public virtual int MsgPos
		{
			get { return 0; }
		}

		/// <summary>
		/// メッセージ枠の色
		/// </summary>
		public virtual System.Drawing.Color Opacity
		{
			get { return Color.Yellow; }
		}

		/// <summary>
		/// 送り手の後ろに付ける文字
		/// </summary>
		public virtual string FromSuffix
		{
			get { return "さんからですよん☆"; }
		}

		/// <summary>
		/// 受け手の後ろに付ける文字
		/// </summary>
		public virtual string ToSuffix
		{
			get { return "さんへですよん☆"; }
		}

		/// <summary>
		/// キャラアイコン
		/// </summary>
		public virtual Icon CharaIcon
		{
			get
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				// A new ResourceManager is built on every access, reading the resource set named
				// after the assembly plus ".GMPNatsumiNM".
				ResourceManager manager =
					new ResourceManager(assembly.GetName().Name + ".GMPNatsumiNM", assembly);
				return (Icon)manager.GetObject("natsumi");
			}
		}

		/// <summary>
		/// ドアの出現時の音声ストリーム
		/// 呼出し元でソースを開放するので、プラグイン側で保持しないこと
		/// </summary>
		public virtual Stream DoorSound
		{
			get
			{
				Assembly assembly = Assembly.GetExecutingAssembly();
				ResourceManager manager =
					new ResourceManager(assembly.GetName().Name + ".GMPNatsumiNM", assembly);
				return (Stream)manager.GetObject("open");
			}
		}

		#endregion

		/// <summary>
		/// 初期化
		/// </summary>
		public virtual int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight)
		{
			m_nCharaSequence = 0;
			m_nDoorSequence = 0;
			m_nStartX = p_nStartX;
			m_nEndX = p_nEndX;
			// Example: with a height of 600 the character's Y becomes 472, which is also the
			// return value.
			m_nEndY = m_nStartY = p_nHeight - 128;

			// 自アセンブリを取得する
			Assembly assembly = Assembly.GetExecutingAssembly();
			// リソースマネージャを生成する。
			ResourceManager manager =
				new ResourceManager(assembly.GetName().Name + ".GMPNatsumiNM", assembly);

			// ドアイメージ（背景）
			m_hImageDoorBack = (Image)manager.GetObject("backdoor");

			// ドアイメージ
			m_hArrayImageDoor = new Image[8];
			// Resources door1 to door8 fill indices 0 to 7, in the order OpenDoorImage plays them.
			for(int i = 0; i < 8; i++)
			{
				m_hArrayImageDoor[i] = (Image)manager.GetObject("door" + (i + 1).ToString());
			}

			// 右に向いているキャライメージ
			m_hArrayImageRChara = new Image[8];
			// Five images make an eight-step cycle 000,001,002,001,000,003,004,003, so the stride
			// swings out and back on each side before repeating.
			m_hArrayImageRChara[0] = (Image)manager.GetObject("natsumiWR000");
			m_hArrayImageRChara[1] = (Image)manager.GetObject("natsumiWR001");
			m_hArrayImageRChara[2] = (Image)manager.GetObject("natsumiWR002");
			m_hArrayImageRChara[3] = (Image)manager.GetObject("natsumiWR001");
			m_hArrayImageRChara[4] = (Image)manager.GetObject("natsumiWR000");
			m_hArrayImageRChara[5] = (Image)manager.GetObject("natsumiWR003");
			m_hArrayImageRChara[6] = (Image)manager.GetObject("natsumiWR004");
			m_hArrayImageRChara[7] = (Image)manager.GetObject("natsumiWR003");

			// 左に向いているキャライメージ
			m_hArrayImageLChara = new Image[8];
			m_hArrayImageLChara[0] = (Image)manager.GetObject("natsumiWL000");
			m_hArrayImageLChara[1] = (Image)manager.GetObject("natsumiWL001");
			m_hArrayImageLChara[2] = (Image)manager.GetObject("natsumiWL002");
			m_hArrayImageLChara[3] = (Image)manager.GetObject("natsumiWL001");
			m_hArrayImageLChara[4] = (Image)manager.GetObject("natsumiWL000");
			m_hArrayImageLChara[5] = (Image)manager.GetObject("natsumiWL003");
			m_hArrayImageLChara[6] = (Image)manager.GetObject("natsumiWL004");
			m_hArrayImageLChara[7] = (Image)manager.GetObject("natsumiWL003");

			// 立ちイメージ
			m_hArrayImageCharStand = new Image[4];
			// Index 3 repeats 001 so the pose sways 000,001,002,001; Stand shows each index for 8
			// calls.
			m_hArrayImageCharStand[0] = (Image)manager.GetObject("natsumi000");
			m_hArrayImageCharStand[1] = (Image)manager.GetObject("natsumi001");
			m_hArrayImageCharStand[2] = (Image)manager.GetObject("natsumi002");
			m_hArrayImageCharStand[3] = (Image)manager.GetObject("natsumi001");
			// ウィンクイメージ
			m_hArrayImageCharStandW = new Image[4];
			// Wink frames follow the stand sequence index for index, so a wink can begin at any
			// point of the sway without a jump.
			m_hArrayImageCharStandW[0] = (Image)manager.GetObject("natsumi100");
			m_hArrayImageCharStandW[1] = (Image)manager.GetObject("natsumi101");
			m_hArrayImageCharStandW[2] = (Image)manager.GetObject("natsumi102");
			m_hArrayImageCharStandW[3] = (Image)manager.GetObject("natsumi101");
			// 立ちイメージ（初期表示用）
			m_hImageCharaStand = (Image)manager.GetObject("natsumi000");

			// Two talk frames, which Talk alternates every 6 calls.
			m_hArrayImageTLKChara = new Image[2];
			m_hArrayImageTLKChara[0] = (Image)manager.GetObject("natsutalk000");
			m_hArrayImageTLKChara[1] = (Image)manager.GetObject("natsutalk001");

			// Seeded by the parameterless Random constructor; used only to trigger winks.
			m_hWinkdom = new System.Random();

			// キャラの座標を返す
			return m_nStartY;
		}

		#region 出現・退場関連
		/// <summary>
		/// ドア出現中描画
		/// </summary>
		public virtual Image DoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = -16;	// マージンプロパティはy高さ64のキャラクタを前提にしているので補正をかける
			// Always the first door frame, regardless of m_nDoorSequence.
			return m_hArrayImageDoor[0];
		}

		/// <summary>
		/// ドア出現中背面描画
		/// </summary>
		public virtual Image BackgroundDoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = -16;	// マージンプロパティはy高さ64のキャラクタを前提にしているので補正をかける
			return m_hImageDoorBack;
		}

		/// <summary>
		/// ドアオープン
		/// </summary>
		public virtual Image OpenDoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = -16;	// マージンプロパティはy高さ64のキャラクタを前提にしているので補正をかける
			// The counter is reset here rather than after the increment, so after eight calls it
			// stays at 8 until the next open or close call.
			if(m_nDoorSequence == 8)
			{
				m_nDoorSequence = 0;
			}
			return m_hArrayImageDoor[m_nDoorSequence++];
		}

		/// <summary>
		/// ドアクローズ
		/// </summary>
		public virtual Image CloseDoorImage(ref Point p_ptMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = -16;	// マージンプロパティはy高さ64のキャラクタを前提にしているので補正をかける
			if(m_nDoorSequence == 8)
			{
				m_nDoorSequence = 0;
			}
			// Plays door8 back to door1. Because the counter is shared with OpenDoorImage, closing
			// straight after a full open starts at index 7. If opening stopped after 3 frames
			// (counter 3), closing would begin at index 4.
			return m_hArrayImageDoor[7 - m_nDoorSequence++];
		}

		/// <summary>
		/// 出現済み画像取得
		/// </summary>
		public virtual Image StandAppear(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = -16;	// マージンプロパティはy高さ64のキャラクタを前提にしているので補正をかける
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -4;	// マージンプロパティはy高さ64のキャラクタを前提にしているので補正をかける
			return m_hImageCharaStand;
		}

		/// <summary>
		/// 出現中移動
		/// </summary>
		public virtual Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin)
		{
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -4;	// マージンプロパティはy高さ64のキャラクタを前提にしているので補正をかける
			// The target Y is raised by 16 to match the -16 door margin, so p_y converges on
			// p_nStandY minus 16 rather than on p_nStandY.
			p_nStandY -= 16;

			Image image;
			// x座標
			if(p_x < p_nStandX)
			{
				// 増分が4以上なら4増やす
				int nVect = p_nStandX - p_x;
				// Each call moves at most 4 pixels per axis and never overshoots: from x 10 toward
				// 17, x becomes 14, then 17.
				p_x += (nVect < 4) ? nVect : 4;
				image = m_hArrayImageRChara[m_nCharaSequence++];
			}
			else
			{
				// 減分が4以上なら4減らす
				int nVect = p_x - p_nStandX;
				p_x -= (nVect < 4) ? nVect : 4;
				// When x already equals the target, the left-facing set is used, since only x
				// below the target picks the right-facing frames.
				image = m_hArrayImageLChara[m_nCharaSequence++];
			}
			// y座標
			if(p_y < p_nStandY)
			{
				// 増分が4以上なら4増やす
				int nVect = p_nStandY - p_y;
				p_y += (nVect < 4) ? nVect : 4;
			}
			else
			{
				// 減分が4以上なら4減らす
				int nVect = p_y - p_nStandY;
				p_y -= (nVect < 4) ? nVect : 4;
			}
			// The walk counter is post-incremented before this wrap check, so it never indexes
			// past 7.
			if(m_nCharaSequence >= 8)
			{
				m_nCharaSequence = 0;
			}
			// Both axes must reach the shifted target; since they move independently, the longer
			// distance decides how many calls the walk takes.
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
		/// 退場中移動
		/// </summary>
		public virtual Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin)
		{
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -4;	// マージンプロパティはy高さ64のキャラクタを前提にしているので補正をかける
			// Same stepping as MoveAppear, toward the door point raised by 16; the walk counter
			// continues from where the appearance left it unless Initialize reset it.
			p_nDoorY -= 16;

			Image image;
			// x座標
			if(p_x < p_nDoorX)
			{
				// 増分が4以上なら4増やす
				int nVect = p_nDoorX - p_x;
				p_x += (nVect < 4) ? nVect : 4;
				image = m_hArrayImageRChara[m_nCharaSequence++];
			}
			else
			{
				// 減分が4以上なら4減らす
				int nVect = p_x - p_nDoorX;
				p_x -= (nVect < 4) ? nVect : 4;
				image = m_hArrayImageLChara[m_nCharaSequence++];
			}
			// y座標
			if(p_y < p_nDoorY)
			{
				// 増分が4以上なら4増やす
				int nVect = p_nDoorY - p_y;
				p_y += (nVect < 4) ? nVect : 4;
			}
			else
			{
				// 減分が4以上なら4減らす
				int nVect = p_y - p_nDoorY;
				p_y -= (nVect < 4) ? nVect : 4;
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
		#endregion


		#region しゃべり、立ち行動関連
		/// <summary>
		/// しゃべり
		/// </summary>
		public virtual Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -4;	// マージンプロパティはy高さ64のキャラクタを前提にしているので補正をかける
			// Because of the pre-increment, the first call after construction sees 1, so the first
			// talk frame shows for 5 calls and afterwards each frame for 6.
			if(++m_nTalkSequence == 12)
			{
				m_nTalkSequence = 0;
			}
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
		/// 立ち
		/// </summary>
		public virtual Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			p_ptMargin.X = 0;
			p_ptMargin.Y = 0;
			p_ptSecretMargin.X = 0;
			p_ptSecretMargin.Y = -4;	// マージンプロパティはy高さ64のキャラクタを前提にしているので補正をかける
			// The counter runs 0 to 31 and is divided by 8, giving frame index 0 to 3 for eight
			// calls each.
			if(++m_nStandSequence == 32)
			{
				m_nStandSequence = 0;
			}
			// ウィンク中
			if(m_nWink > 0)
			{
				m_nWink--;
				// This early return skips the cooldown countdown, so the 100-call wait only starts
				// after the 10 wink frames end.
				return m_hArrayImageCharStandW[m_nStandSequence / 8];
			}
			
			// ウィンクしてから一定時間はウィンクしない（たまによくウィンクしすぎるので）
			if(m_nNotContinueWink == 0)
			{
				// ウィンク開始中
				if(m_hWinkdom.Next(160) == 12)
				{
					// A 1 in 160 chance per eligible call starts a 10-call wink. The triggering
					// call still returns the normal frame, and at least 110 further calls pass
					// before the next chance.
					m_nWink = 10;
					m_nNotContinueWink = 100;
				}
			}
			else
			{
				// 禁止時間
				m_nNotContinueWink--;
			}
			// それ以外通常
			return m_hArrayImageCharStand[m_nStandSequence / 8];
		}
		#endregion

		
		protected virtual void Dispose(bool disposing)
		{
		}
		#region IDisposable Support
		/// <summary>
		/// Calls the virtual Dispose(bool), which subclasses may override, then suppresses
		/// finalization.
		/// </summary>
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion

	}
}
