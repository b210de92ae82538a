/*
 * Runs as an invisible form whose only user interface is a tray icon and its context menu. The
 * constructor reads the stored sound setting and picks the tray icon. It then starts a GMsgServer
 * on the given port and a GWatcher that polls mail in the background. The watcher reports new mail
 * back through m_hTaskChangeNotifyDelegate, invoked on this form's thread, which sets the tooltip
 * and icon and records m_nMailNotifyType. That value later decides the idle icon and whether the
 * replay menu item is enabled. Disposing the form disposes the watcher, the message server and the
 * designer components.
 */
using System;
using System.IO;
using System.Drawing;
using System.Threading;


using System.Windows.Forms;

using Microsoft.Win32;
using System.Reflection;
using System.Diagnostics;
using System.Resources;

using GMessageLib;

namespace GMessageSrv
{
	/// <summary>
	/// GServer の概要の説明です。
	/// </summary>
	public class GServer : System.Windows.Forms.Form
	{
		/// タスク変更通知デリゲート型
		public delegate void TaskChangeNotifyDelegate(string p_sMsg, int p_nType);

		//=========================================================
		// いろいろ
		//=========================================================
		#region MenuItems
		private System.Windows.Forms.ToolStripMenuItem m_hMailToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_hExecToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_hWatchToolStripMenuItem;
		private System.Windows.Forms.ToolStripMenuItem m_hVersionToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator m_hToolStripSeparator2;
		private ToolStripMenuItem m_hSRLogToolStripMenuItem;
		private ToolStripMenuItem m_hWatManToolStripMenuItem;
		/// <summary>
		/// Its Checked state is the sound setting: it is loaded from the server config in the
		/// constructor, saved back on each click, and chooses between the normal and silent idle
		/// icons.
		/// </summary>
		private ToolStripMenuItem m_hSoundToolStripMenuItem;
		private System.Windows.Forms.ToolStripSeparator m_hToolStripSeparator;
		#endregion
		#region 変数

		/// タスク変更通知デリゲート
		public TaskChangeNotifyDelegate m_hTaskChangeNotifyDelegate;

		/// <summary>
		/// Message receiving server started on the constructor's port; disposed in
		/// ReleaseResources.
		/// </summary>
		private GMsgServer m_hMsgServer;

		/// <summary>
		/// Background mail poller; it is given this form so it can marshal icon updates onto the UI
		/// thread, and OnMailMenuClick reads its last alert through it.
		/// </summary>
		private GWatcher m_hWatcher;
		/// <summary>
		/// Last messenger process found or started by ExecuteMessenger.
		/// </summary>
		private Process m_hMessengerProc;

		/// <summary>
		/// 0 means no pending mail notice and 1 means an alert was shown; set by ChangeTaskNotify
		/// and read by ChangeIconSilent and OnContextMenuOpening.
		/// </summary>
		private int m_nMailNotifyType;
		#endregion

        #region GenerateProperty

       	#region Components

		/// <summary>
		/// Tray icon that stays visible for the life of the form; its tooltip and icon are swapped
		/// at run time.
		/// </summary>
		private System.Windows.Forms.NotifyIcon		m_hNotifyIcon;	                                    
		private System.Windows.Forms.ContextMenuStrip m_hContextMenu;	                                    
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.ToolStripMenuItem m_hQuitToolStripMenuItem;
        #endregion

        #endregion

		/// <summary>
		/// Every setup step runs inside one try, so an exception is only logged and each later step
		/// is skipped; for example, if StartServer throws, the watcher is never started.
		/// </summary>
		public GServer(ushort p_nPortNumber)
		{
			try
			{
				//
				// InitializeComponent
				//
				InitializeComponent();
				// 初期化
				m_hTaskChangeNotifyDelegate = new TaskChangeNotifyDelegate(this.ChangeTaskNotify);
				m_hMessengerProc  = null;
				m_nMailNotifyType = 0;

				// アイコンの初期化
				GServerConfig hSetting = null;
				// hSetting stays null when no server config is stored; that case writes a new
				// config with sound on, so the next start finds it.
				GConfig.GetServerConfig(ref hSetting);
				
				if(hSetting == null)
				{
					GServerConfig hConfig = new GServerConfig();
					hConfig.Sound = true;
					GConfig.SetServerConfig(hConfig);
					m_hSoundToolStripMenuItem.Checked = true;
				}
				else
				{
					// The stored setting overrides the designer default of Checked = true.
					m_hSoundToolStripMenuItem.Checked = hSetting.Sound;
					if(hSetting is IDisposable)
					{
						((IDisposable) hSetting).Dispose();
					}
				}

				// Must follow the Checked assignment above so the icon matches the loaded sound
				// setting; m_nMailNotifyType was just set to 0, so the icon is replaced here.
				this.ChangeIconSilent();				

				// サーバを起動
				GTrace.TraceInformation("メッセージ受信サーバを開始します。");
				m_hMsgServer	= new GMsgServer();
				// Started before the watcher; the port comes straight from the caller.
				m_hMsgServer.StartServer(p_nPortNumber);

				// 監視サーバを起動
				GTrace.TraceInformation("いろんなもの監視サーバを開始します。");
				// Passing this form lets the watcher call Invoke on it from its polling thread.
				m_hWatcher = new GWatcher(this);
				m_hWatcher.Start();
			}
			catch (Exception e)
			{
				GTrace.TraceError(0, "GTaskの構築でエラーが発生しました。{0}", e.Message);
			}
		}

		//*****************************************************************
		/// <summary>デストラクタ</summary>
		//*****************************************************************
		private void ReleaseResources()
		{
			// Each resource is disposed only if it was created, since a failed constructor can
			// leave later fields null; any exception is logged rather than rethrown, so Dispose
			// still reaches base.Dispose.
			try
			{
				 //--------------------------------------------
				// 監視終了
				if(m_hWatcher != null)
				{
					m_hWatcher.Dispose();
				}

				if(m_hMsgServer != null)
				{
					m_hMsgServer.Dispose();
				}

				if (components != null) 
				{
					components.Dispose();
				}
			}
			catch (Exception e)
			{
				GTrace.TraceError(0, "デストラクタでエラーが発生しました。{0}", e.Message);
			}
		}

		//********************************************************
		/// <summary>タスクトレイの状態変更通知</summary>
		//********************************************************
		public void ChangeTaskNotify(string p_sMsg, int p_nType)
		{
			try
			{
				System.Reflection.Assembly thisExe;
				thisExe = System.Reflection.Assembly.GetExecutingAssembly();

				// Icons are loaded from the embedded resource set named after the assembly plus
				// ".GMessageSrv"; the manager is rebuilt on every call.
				ResourceManager hResMgr = new ResourceManager(thisExe.GetName().Name + ".GMessageSrv", thisExe);
				// Sets the tooltip; GWatcher cuts its message to 63 characters before calling,
				// which is the longest text NotifyIcon.Text accepts.
				m_hNotifyIcon.Text = p_sMsg;


				// 通知メールの有無
				switch(p_nType)
				{
					// 0 is the idle state: the icon depends on the sound menu item, just as in
					// ChangeIconSilent.
					case 0:
						if(m_hSoundToolStripMenuItem.Checked)
						{
							m_hNotifyIcon.Icon = (Icon)hResMgr.GetObject("chikan_normal");
						}
						else
						{
							m_hNotifyIcon.Icon = (Icon)hResMgr.GetObject("chikan_silent");
						}
						break;
					// 1 shows the new-mail icon, which stays until a call with type 0, because
					// ChangeIconSilent does nothing while the type is non-zero.
					case 1:
						m_hNotifyIcon.Icon = (Icon)hResMgr.GetObject("chikan_mail");
						break;
				}

				// Stored even for values other than 0 and 1, which leave the icon unchanged; any
				// non-zero value enables the replay menu item.
				m_nMailNotifyType = p_nType;
			}
			catch (Exception e)
			{
				GTrace.TraceError(0, "タスクトレイのアイコン変更でエラーが発生しました。{0}", e.Message);
			}
		}

		//********************************************************
		/// <summary>
		/// メッセンジャの起動
		/// </summary>
		//********************************************************
		protected void ExecuteMessenger()
		{
            GTrace.TraceDebug("GServer::ExecuteMessenger() start");
     		try
			{
				 // Looks for an already running messenger by process name; when several match, the
				 // first one returned is used.
				 Process [] pArray = Process.GetProcessesByName("GMessenger");
				if(pArray.Length > 0)
				{
					m_hMessengerProc = pArray[0];
					//ウィンドウがアクティブになるようにフォーカス移動
					IntPtr hWnd = m_hMessengerProc.MainWindowHandle;
					// MainWindowHandle is zero when the process has no main window, in which case
					// nothing is done to bring it forward.
					if(hWnd != IntPtr.Zero)
					{
						//最小化されている状態だとだめなので、戻す
						Module1.ShowWindow(hWnd.ToInt32(), (int)Module1.ShowWindowCommand.Normal);
				        UInt32 err = Module1.GetLastError();

						// The SWP_NOSIZE and SWP_NOMOVE flags are passed so the window keeps its
						// size and position.
						Module1.SetWindowPos(m_hMessengerProc.MainWindowHandle.ToInt32(), 0, 0, 0, 0, 0, Module1.SWP_NOSIZE | Module1.SWP_NOMOVE);
						Module1.SetForegroundWindow(m_hMessengerProc.MainWindowHandle.ToInt32());
						Form hForm = (Form)Form.FromChildHandle(m_hMessengerProc.MainWindowHandle);
					}
				}
				else
				{
					// Otherwise the messenger is started from GMessenger.exe in the same directory
					// as this assembly, not from the working directory.
					string sProcessPath = Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "GMessenger.exe");
					m_hMessengerProc = Process.Start(sProcessPath);
				}
			
			}
			catch (Exception e)
			{
				// Errors from lookup, focusing or starting are only logged; the debug end trace
				// still runs from finally.
				GTrace.TraceError(0, "メッセンジャの起動または関連付けに失敗しました。{0}", e.Message);
				return;
			}
			finally
			{
				GTrace.TraceDebug("GServer::ExecuteMessenger() end");
			}

			return;
		}	

        //********************************************************
        /// <summary>
        /// 無音表示でアイコンを変更
        /// </summary>
        //********************************************************
        protected void ChangeIconSilent()
        {
            // Only refreshes the icon when no mail notice is pending, so toggling sound while the
            // mail icon shows leaves the mail icon in place.
            if (m_nMailNotifyType == 0)
            {
                //アイコンをロード、セット
                System.Reflection.Assembly thisExe;
                thisExe = System.Reflection.Assembly.GetExecutingAssembly();

                ResourceManager hResMgr = new ResourceManager(thisExe.GetName().Name + ".GMessageSrv", thisExe);

                if (m_hSoundToolStripMenuItem.Checked)
                {
                    m_hNotifyIcon.Icon = (Icon)hResMgr.GetObject("chikan_normal");
                }
                else
                {
                    m_hNotifyIcon.Icon = (Icon)hResMgr.GetObject("chikan_silent");
                }
            }
        }

        #region コンポーネント デザイナで生成されたコード 
		/// <summary>
		/// The form itself is hidden (zero size, zero opacity, minimized, not in the taskbar, no
		/// control box), so the tray icon and its menu are the only visible parts. The sound item
		/// uses CheckOnClick, so its Checked value is already toggled when OnSoundMenuClick runs.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GServer));
			this.m_hNotifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
			this.m_hContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.m_hExecToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hMailToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hSRLogToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hSoundToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripSeparator = new System.Windows.Forms.ToolStripSeparator();
			this.m_hWatManToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hWatchToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hVersionToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.m_hQuitToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hContextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_hNotifyIcon
			// 
			this.m_hNotifyIcon.ContextMenuStrip = this.m_hContextMenu;
			this.m_hNotifyIcon.Icon = ((System.Drawing.Icon)(resources.GetObject("m_hNotifyIcon.Icon")));
			this.m_hNotifyIcon.Text = "GeniusMessenger";
			this.m_hNotifyIcon.Visible = true;
			this.m_hNotifyIcon.DoubleClick += new System.EventHandler(this.OnNotifyIconDblClick);
			// 
			// m_hContextMenu
			// 
			this.m_hContextMenu.Items.AddRange(new ToolStripItem[] {
            this.m_hExecToolStripMenuItem,
            this.m_hMailToolStripMenuItem,
            this.m_hSRLogToolStripMenuItem,
            this.m_hSoundToolStripMenuItem,
            this.m_hToolStripSeparator,
            this.m_hWatManToolStripMenuItem,
            this.m_hWatchToolStripMenuItem,
            this.m_hVersionToolStripMenuItem,
            this.m_hToolStripSeparator2,
            this.m_hQuitToolStripMenuItem});
			this.m_hContextMenu.Name = "GTaskContextMenu";
			this.m_hContextMenu.ShowCheckMargin = true;
			this.m_hContextMenu.ShowImageMargin = false;
			this.m_hContextMenu.Size = new System.Drawing.Size(196, 192);
			this.m_hContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
			// 
			// m_hExecToolStripMenuItem
			// 
			this.m_hExecToolStripMenuItem.Name = "m_hExecToolStripMenuItem";
			this.m_hExecToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.m_hExecToolStripMenuItem.Text = "メッセンジャ起動(&E)";
			this.m_hExecToolStripMenuItem.Click += new System.EventHandler(this.OnExecMenuClick);
			// 
			// m_hMailToolStripMenuItem
			// 
			this.m_hMailToolStripMenuItem.Name = "m_hMailToolStripMenuItem";
			this.m_hMailToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.m_hMailToolStripMenuItem.Text = "メールをもう一回(&M)";
			this.m_hMailToolStripMenuItem.Click += new System.EventHandler(this.OnMailMenuClick);
			// 
			// m_hSRLogToolStripMenuItem
			// 
			this.m_hSRLogToolStripMenuItem.Name = "m_hSRLogToolStripMenuItem";
			this.m_hSRLogToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.m_hSRLogToolStripMenuItem.Text = "送受信ログを拝見(&L)";
			this.m_hSRLogToolStripMenuItem.Click += new System.EventHandler(this.OnSRLogMenuClick);
			// 
			// m_hSoundToolStripMenuItem
			// 
			this.m_hSoundToolStripMenuItem.Checked = true;
			this.m_hSoundToolStripMenuItem.CheckOnClick = true;
			this.m_hSoundToolStripMenuItem.CheckState = System.Windows.Forms.CheckState.Checked;
			this.m_hSoundToolStripMenuItem.Name = "m_hSoundToolStripMenuItem";
			this.m_hSoundToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.m_hSoundToolStripMenuItem.Text = "音を鳴らす(&M)";
			this.m_hSoundToolStripMenuItem.Click += new System.EventHandler(this.OnSoundMenuClick);
			// 
			// m_hToolStripSeparator
			// 
			this.m_hToolStripSeparator.Name = "m_hToolStripSeparator";
			this.m_hToolStripSeparator.Size = new System.Drawing.Size(192, 6);
			// 
			// m_hWatManToolStripMenuItem
			// 
			this.m_hWatManToolStripMenuItem.Name = "m_hWatManToolStripMenuItem";
			this.m_hWatManToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.m_hWatManToolStripMenuItem.Text = "監視サービスマネージャ(&W)";
			// 
			// m_hWatchToolStripMenuItem
			// 
			this.m_hWatchToolStripMenuItem.Name = "m_hWatchToolStripMenuItem";
			this.m_hWatchToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.m_hWatchToolStripMenuItem.Text = "監視サービスの設定(&P)";
			this.m_hWatchToolStripMenuItem.Click += new System.EventHandler(this.OnWatchMenuClick);
			// 
			// m_hVersionToolStripMenuItem
			// 
			this.m_hVersionToolStripMenuItem.Name = "m_hVersionToolStripMenuItem";
			this.m_hVersionToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.m_hVersionToolStripMenuItem.Text = "バージョン情報(&A)";
			this.m_hVersionToolStripMenuItem.Click += new System.EventHandler(this.OnVersionMenuClick);
			// 
			// m_hToolStripSeparator2
			// 
			this.m_hToolStripSeparator2.Name = "m_hToolStripSeparator2";
			this.m_hToolStripSeparator2.Size = new System.Drawing.Size(192, 6);
			// 
			// m_hQuitToolStripMenuItem
			// 
			this.m_hQuitToolStripMenuItem.Name = "m_hQuitToolStripMenuItem";
			this.m_hQuitToolStripMenuItem.Size = new System.Drawing.Size(195, 22);
			this.m_hQuitToolStripMenuItem.Text = "終了(&X)";
			this.m_hQuitToolStripMenuItem.Click += new System.EventHandler(this.OnClickContextMenuQuit);
			// 
			// GServer
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(0, 0);
			this.ControlBox = false;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.Name = "GServer";
			this.Opacity = 0D;
			this.ShowInTaskbar = false;
			this.WindowState = System.Windows.Forms.FormWindowState.Minimized;
			this.m_hContextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
		}
        #endregion

        #region イベント処理(メインメニュー以外)
        //*****************************************************************
        /// <summary>
        /// 終了メニュー押下処理
        /// </summary>
        //*****************************************************************
        private void OnClickContextMenuQuit(object sender, System.EventArgs e)
		{
			// Exceptions thrown while closing are ignored.
			try
			{
				Close();
			}
			catch(Exception)
			{
			}
		}
		
		//*****************************************************************
		/// <summary>
		/// NotifyIconダブルクリック
		/// </summary>
		//*****************************************************************
		private void OnNotifyIconDblClick(object sender, System.EventArgs e)
		{
			// Same action as the launch menu item.
			ExecuteMessenger();
		}

        //*****************************************************************
        /// <summary>
        /// タスクトレイアイコンのメニューがポップアップする前に
        /// </summary>
        //*****************************************************************
        private void OnContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e)
        {
            //メールをもう一回見るの状態切替
            if (m_nMailNotifyType == 0)
            {
                // With type 0 there is no stored alert to replay, so the item is greyed out.
                m_hMailToolStripMenuItem.Enabled = false;
            }
            else
            {
                m_hMailToolStripMenuItem.Enabled = true;
            }
        }

        //*****************************************************************
        /// <summary>
        /// メールをもう一回見る
        /// </summary>
        //*****************************************************************
        private void OnMailMenuClick(object sender, System.EventArgs e)
        {
            // The watcher keeps only the last alert in static fields; null means none has arrived
            // since the watcher was created.
            if (m_hWatcher.SendReceiveIndex != null)
            {
                GCharaManager hRef = new GCharaManager(m_hWatcher.SendReceiveIndex, "", m_hWatcher.MailMessage);

                GTrace.TraceInformation("メール通知を表示するスレッド起動");
                try
                {
                    // Shown on its own STA background thread so the tray menu returns at once and
                    // the thread does not keep the process running at exit.
                    Thread hThread = new Thread(new ParameterizedThreadStart(GCharaManager.CharaStartThread));

                    hThread.SetApartmentState(System.Threading.ApartmentState.STA);

                    hThread.IsBackground = true;
                    hThread.Start(hRef); // 開始
                }
                catch (Exception ex)
                {
                    GTrace.TraceError(0, "メール通知を表示するスレッドの起動に失敗しました。{0}", ex.Message);
                    return;
                }
            }
        }

        //*****************************************************************
        /// <summary>
        /// GenuisMessenger起動
        /// </summary>
        //*****************************************************************
        private void OnExecMenuClick(object sender, System.EventArgs e)
        {
            ExecuteMessenger();
        }

        //*****************************************************************
        /// <summary>
        /// 監視項目の設定
        /// </summary>
        //*****************************************************************
        private void OnWatchMenuClick(object sender, System.EventArgs e)
        {
            GPopSetting hSetting = null;
            // The dialog opens only when a POP setting could be loaded.
            if (GConfig.GetPopSetting(ref hSetting))
            {
                GWatcherSetting hDialog = new GWatcherSetting(hSetting);
                if (hDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    GPopSetting hReturnSetting = new GPopSetting();
                    hDialog.GetPopSetting(hReturnSetting);
                    // Saving rewrites the POP settings; GWatcher.PopWatch notices the changed
                    // write time on its next poll and reloads them.
                    GConfig.SetPopSetting(hReturnSetting);
                }
                hDialog.Dispose();
            }
        }

        //*****************************************************************
        /// <summary>
        /// バージョン情報
        /// </summary>
        //*****************************************************************
        private void OnVersionMenuClick(object sender, System.EventArgs e)
        {
            GVersion dlg = new GVersion();
            dlg.ShowDialog();
            // Disposed right after the modal dialog closes.
            dlg.Dispose();
        }

        //*****************************************************************
        /// <summary>
        /// 送受信ログ表示
        /// </summary>
        //*****************************************************************
        private void OnSRLogMenuClick(object sender, System.EventArgs e)
        {
            // ログビューア
            GMsgViewer.Instance.Show();
            // Activate brings the viewer to the front after Show, also when it was already open.
            GMsgViewer.Instance.Activate();
        }

        //*****************************************************************
        /// <summary>
        /// 音を鳴らすONOFF
        /// </summary>
        //*****************************************************************
        private void OnSoundMenuClick(object sender, System.EventArgs e)
        {
            // Checked has already been toggled by CheckOnClick, so the icon and the saved config
            // both take the new value.
            ChangeIconSilent();

            // Only Sound is set on the new config before it is saved.
            GServerConfig hConfig = new GServerConfig();
            hConfig.Sound = m_hSoundToolStripMenuItem.Checked;
            GConfig.SetServerConfig(hConfig);
        }
        #endregion

        //*****************************************************************
        /// <summary>解放</summary>
        //*****************************************************************
        protected override void Dispose( bool disposing )
		{
			// On an explicit Dispose, owned resources are released first and base.Dispose runs in
			// finally; otherwise only the base cleanup runs.
			if( disposing )
			{
				try
				{
					this.ReleaseResources();
				}
				finally
				{
					base.Dispose( disposing );
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

    }
}
