using System;
using System.Net.Sockets;

using System.Threading;
using System.Security.Cryptography;

using System.Windows.Forms;

using GMessageLib;

namespace GMessageSrv 
{
    //***************************************************************
	// 監視クラス
	// サーバデーモンを監視する
    //***************************************************************
    public partial class GWatcher	: IDisposable
	{
		//=========================================================
		// いろいろ
		//=========================================================
		#region 変数
		protected static Form m_hForm;
		/// <summary>
		/// The POP watch thread. It is null until Start succeeds.
		/// </summary>
		protected Thread m_hPopThread;

		/// <summary>
		/// These fields are static, so every GWatcher instance and thread sees the same last index
		/// and mail text.
		/// </summary>
		private static GMessageLib.GSendRecvIndex m_hstIndex;
		private static string m_sMailMessage;
		#endregion
		#region GenerateProperty

		// 最新の設定受け渡し用
		private static GPopSetting m_hPopSetting = null;
		/// <summary>
		/// Stores the time of the last POP setting hand-off, alongside m_hPopSetting.
		/// </summary>
		private static DateTime m_dtPopSetting = new DateTime();
		#endregion
		//*****************************************************************
		/// <summary>コンストラクタ</summary>
		/// <param name="p_hForm">フォームポインタ</param>
		//*****************************************************************
		public GWatcher(Form p_hForm)
		{
			m_hPopThread = null;
			m_hForm		 = p_hForm;
			// Creating a watcher clears the shared index, so reshowing mail is unavailable until
			// new mail is recorded.
			m_hstIndex = null;
		}

		//*****************************************************************
		/// <summary>デストラクタ</summary>
		//*****************************************************************
		private void ReleaseResources()
		{
			if(m_hPopThread != null)
			{
				// The watch thread is aborted rather than signalled to stop.
				m_hPopThread.Abort();
			}

			// The index is shared, so disposing it here affects every holder of the reference
			// returned by SendReceiveIndex.
			if(m_hstIndex != null)
			{
				if(m_hstIndex is IDisposable)
				{
					((IDisposable) m_hstIndex).Dispose();
				}
			}

		}

		//*****************************************************************
		/// <summary>監視サーバスタート</summary>
		//*****************************************************************
		public bool Start()
		{
            GTrace.TraceDebug("GWatcher::Start start");
      		try
			{
				GTrace.TraceInformation("POP監視サーバを起動します。");

				// スレッド起動
				m_hPopThread = new Thread(new ParameterizedThreadStart(this.PopWatchThread));
				// STA is set before Start, since the apartment state cannot be changed once the
				// thread is running.
				m_hPopThread.SetApartmentState(System.Threading.ApartmentState.STA);
				// As a background thread it does not block process exit.
				m_hPopThread.IsBackground = true;
				m_hPopThread.Start(null);
			}
			catch (Exception e)
			{
				GTrace.TraceError(0, "GWatcher::Startでエラーが発生しました。{0}", e.Message);
				// Errors are logged and reported only through the false return.
				return false;
			}
			finally
			{
				GTrace.TraceDebug("GWatcher::Start end");
			}

			return true;
		}
		//＜プロパティ＞
		public GMessageLib.GSendRecvIndex SendReceiveIndex
		{
			get
			{
				return m_hstIndex;
			}
		}

		public string MailMessage
		{
			get
			{
				return m_sMailMessage;
			}
		}

		//*****************************************************************
		/// <summary>解放</summary>
		//*****************************************************************

		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				this.ReleaseResources();
			}
		}
		public void Dispose()
		{
			Dispose(true);
			// No finalizer work is needed after explicit disposal.
			System.GC.SuppressFinalize(this);
		}

	}
}
