/*
 * A user control that lists character plugins in an owner-drawn list box, each with its icon, and
 * reports the chosen plugin's icon and its start and end keys to subscribers. SetChara fills two
 * parallel arrays (plugin indexes and icons) in list order, opening each plugin to read its name
 * and icon, and preselects either the first entry or the configured default. Each selection change
 * reopens the chosen plugin to read its keys and raises CharaPanelSelectedChanged. The edit button
 * shows GCharaEdit and reloads the list after OK. The list's selected index is used directly as an
 * index into both arrays, so all three must stay in the same order.
 */
namespace GMessenger
{
	using System;
	using System.Drawing;
	using System.ComponentModel;
	using System.Windows.Forms;

	/// <summary>
	/// パネルウィンドウ（キャラクタ表示）
	/// </summary>
	public class GCharaPanel : System.Windows.Forms.UserControl
	{
		private System.Windows.Forms.ToolStrip m_hToolStrip;					// ツールストリップ
		private System.Windows.Forms.ToolStripButton m_hToolBtnEdit;				// 編集ボタン
		private System.Windows.Forms.ListBox m_hCharaList;						// キャラクタリスト
		/// <summary>
		/// Entry i here, in m_hArrayIcon and in the list box all describe the same plugin.
		/// </summary>
		private GMessageLib.GCharaIndex[] m_hArrayCharaIndex = null;			// キャラクタインデックス配列
		private System.Drawing.Icon[] m_hArrayIcon = null;						// キャラクタアイコン
		private GForm m_hForm = null;											// フォーム

		// 本文差分取得用キー
		private string m_sFromSuffix;			// 開始キー
		/// <summary>
		/// Only SetChara assigns these two keys; selection changes pass fresh keys through the
		/// event without storing them.
		/// </summary>
		private string m_sToSuffix;				// 終了キー

		/// <summary>
		/// 本文差分取得用開始キーを取得する
		/// </summary>
		public string FromSuffix {
			get {
				return m_sFromSuffix;
			}
		}
		/// <summary>
		/// 本文差分取得用終了キーを取得する
		/// </summary>
		public string ToSuffix {
			get {
				return m_sToSuffix;
			}
		}

		/// <summary>
		/// パネルが選択されたときに発生するイベント
		/// </summary>
		public delegate void CharPanelSelectedChangedHandler(System.Drawing.Icon p_hIcon, string p_sFromSuffix, string p_sEndSuffix);
		public virtual event CharPanelSelectedChangedHandler CharaPanelSelectedChanged;
		/// <summary>
		/// パネル選択変更イベントを発生させる
		/// </summary>
		protected virtual void raise_CharaPanelSelectedChanged(System.Drawing.Icon p_hIcon, string p_sFromSuffix, string p_sToSuffix)
		{
			// Copying the delegate to a local first means an unsubscribe between the null check
			// and the call cannot leave a null to invoke.
			CharPanelSelectedChangedHandler handler = CharaPanelSelectedChanged;
			if (handler != null)
			{
				handler(p_hIcon, p_sFromSuffix, p_sToSuffix);
			}
		}

		/// <summary>
		/// 必要なデザイナ変数です。
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		/// <param name="p_hForm">フォーム</param>
		public GCharaPanel( GForm p_hForm )
		{
			try
			{
				// Double buffering with all painting done in WM_PAINT keeps the list from
				// flickering on redraw.
				SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);	// ちらつき防止

				// この呼び出しは、windows.Formsデザイナで必要です。
				InitializeComponent();

				m_hForm = p_hForm;
			}
			catch (Exception)
			{
				// コンストラクタ内の処理で何らかのExceptionを受けた場合は、オブジェクトの開放を行う
				base.Dispose(true);
				// Rethrowing keeps the original exception for the caller once the base control has
				// been released.
				throw;
			}

		}
		/// <summary>
		/// キャラクタをセットする
		/// </summary>
		/// <returns>true;成功/false:失敗</returns>
		public bool SetChara()
		{
			bool bSuccess = false;

			try
			{
				m_hArrayCharaIndex = GMessageLib.GPluginManager.GetCharaIndex();

				GMessageLib.GPluginManager hPlugin = new GMessageLib.GPluginManager();

				string sDefName = null;
				GMessageLib.GConfig.GetPluginDefault( ref sDefName );
				// Only an empty string triggers the fallback to the manager's default name.
				if( sDefName == "" )
				{
					// 空だった場合は、設定値が取得できないため取得してくる
					sDefName = GMessageLib.GPluginManager.GetDefaultPluginName();
				}

				// Clearing first keeps the list from accumulating duplicates when the edit button
				// calls SetChara again.
				m_hCharaList.Items.Clear();

				// キャラクタの取得
				int iValue = 0;
				// If a plugin fails to open, the method returns false at once, and the items added
				// before it stay in the list.
				m_hArrayIcon = new Icon[ m_hArrayCharaIndex.Length ];
				foreach( GMessageLib.GCharaIndex hCharaIndex in m_hArrayCharaIndex )
				{
					// キャラクタ名も同時に取得
					if( !hPlugin.OpenPlugin( hCharaIndex.m_sName ) )
					{
						// プラグインがおかしい場合は処理を打ち切りる
						return false;
					}

					string sName = hPlugin.GetName();
					// The icon is stored before the item is added, so the selection event fired
					// below already finds it.
					m_hArrayIcon[ iValue ] = hPlugin.GetIcon();

					// リストボックスに追加する
					int iItemIndex = m_hCharaList.Items.Add( sName );
					// Example: with plugins A, B, C and default B, A is selected first with its
					// keys, then B at index 1 replaces both the selection and the keys.
					if( iItemIndex == 0 )
					{
						m_hCharaList.SelectedIndex = 0;				// 何もなかった場合、最初のものが選択されているようにする
						m_sFromSuffix = hPlugin.GetFromSuffix();
						m_sToSuffix = hPlugin.GetToSuffix();
					}
					if( sDefName == m_hArrayCharaIndex[ iValue ].m_sName )
					{
						// Setting SelectedIndex fires SelectedIndexChanged, so subscribers are
						// notified during SetChara.
						m_hCharaList.SelectedIndex = iItemIndex;		// デフォルトに設定する
						m_sFromSuffix = hPlugin.GetFromSuffix();
						m_sToSuffix = hPlugin.GetToSuffix();
					}
					iValue++;
				}
				bSuccess = true;
			}
			catch( Exception e )
			{
				object[] oArg = { e.Message };
				// The error is traced and the method returns false.
				GMessageLib.GTrace.TraceError( GMessageLib.GErrorCode.ERRORCODE_INIT, "Charaパネルのキャラクタの設定に失敗しました。{0}", oArg );
			}
			return bSuccess;
		}

		/// <summary>
		/// 選択されているプラグイン名を返す
		/// </summary>
		/// <returns>null;なし/プラグイン名</returns>
		public string GetSelectedPluginName()
		{
			if( m_hCharaList.SelectedIndex >= 0 )
			{
				// Returns null when nothing is selected.
				return m_hArrayCharaIndex[ m_hCharaList.SelectedIndex ].m_sName;	// プラグイン名
			}
			return null;
		}

        /// <summary>
        /// タブのアイコンを取得する
        /// </summary>
        public System.Drawing.Icon TabIcon
        {
			get {
				// SelectedIndex is -1 when nothing is selected: no icon then, like no array.
				if( m_hArrayIcon != null && m_hCharaList.SelectedIndex >= 0 )
				{
					return m_hArrayIcon[ m_hCharaList.SelectedIndex ];
				}
                return null;
			}
        }

		/// <summary>
		/// 使用しているリソースをすべてクリーンアップします。
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				try
				{
					if (components != null)
					{
						components.Dispose();
					}
				}
				finally
				{
					base.Dispose( disposing );
				}
			}
			else
			{
				base.Dispose( disposing );
			}
		}

		protected override void OnPaint( PaintEventArgs e )
		{
			base.OnPaint(e);
		}


		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GCharaPanel));
			this.m_hToolStrip = new System.Windows.Forms.ToolStrip();
			this.m_hToolBtnEdit = new System.Windows.Forms.ToolStripButton();
			this.m_hCharaList = new System.Windows.Forms.ListBox();
			this.m_hToolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_hToolStrip
			// 
			this.m_hToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_hToolBtnEdit});
			this.m_hToolStrip.Location = new System.Drawing.Point(0, 0);
			this.m_hToolStrip.Name = "m_hToolStrip";
			this.m_hToolStrip.Size = new System.Drawing.Size(150, 25);
			this.m_hToolStrip.TabIndex = 0;
			this.m_hToolStrip.Text = "toolStrip1";
			// 
			// m_hToolBtnEdit
			// 
			this.m_hToolBtnEdit.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolBtnEdit.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolBtnEdit.Image")));
			this.m_hToolBtnEdit.ImageTransparentColor = System.Drawing.Color.Red;
			this.m_hToolBtnEdit.Name = "m_hToolBtnEdit";
			this.m_hToolBtnEdit.Size = new System.Drawing.Size(23, 22);
			this.m_hToolBtnEdit.Text = "編集";
			this.m_hToolBtnEdit.Click += new System.EventHandler(this.OnToolBtnEditClick);
			// 
			// m_hCharaList
			// 
			this.m_hCharaList.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.m_hCharaList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.m_hCharaList.FormattingEnabled = true;
			this.m_hCharaList.IntegralHeight = false;
			this.m_hCharaList.ItemHeight = 20;
			this.m_hCharaList.Location = new System.Drawing.Point(0, 25);
			this.m_hCharaList.Name = "m_hCharaList";
			this.m_hCharaList.Size = new System.Drawing.Size(150, 136);
			this.m_hCharaList.TabIndex = 0;
			this.m_hCharaList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnListDrawItem);
			this.m_hCharaList.SelectedIndexChanged += new System.EventHandler(this.OnListSelectedIndexChange);
			// 
			// GCharaPanel
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.m_hCharaList);
			this.Controls.Add(this.m_hToolStrip);
			this.Name = "GCharaPanel";
			this.Size = new System.Drawing.Size(150, 190);
			this.Resize += new System.EventHandler(this.OnPanelResize);
			this.m_hToolStrip.ResumeLayout(false);
			this.m_hToolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#region イベント
		/// <summary>
		/// キャラクタパネルリサイズ時の処理
		/// </summary>
		private void OnPanelResize(object sender, System.EventArgs e)
		{
			// 25 is the tool strip's height, and the list sits directly below it at y 25.
			m_hCharaList.Height = Height - 25;
			m_hCharaList.Width = Width;
		}

		/// <summary>
		/// リストアイテム描画時の処理
		/// </summary>
		private void OnListDrawItem(object sender, DrawItemEventArgs e)
		{
			Brush hBrush;
			if ( (e.State & DrawItemState.Selected) == DrawItemState.Selected )
			{
				// A new brush is created and disposed for every item drawn.
				hBrush = new SolidBrush(Color.FromArgb(175, 196, 248));		// 選択色（青）
			}
			else
			{
				hBrush = new SolidBrush(m_hCharaList.BackColor);					// 通常色（白）
			}
			e.Graphics.FillRectangle(hBrush, e.Bounds);
			hBrush.Dispose();

			// Index is -1 when the list is empty, so only the background and focus rectangle are
			// drawn.
			if( e.Index >= 0 )
			{
				Rectangle hEventBounds = e.Bounds;
				hBrush = new SolidBrush(m_hCharaList.ForeColor);
				// The text starts 18 pixels in, leaving room for the icon drawn at x + 2 within
				// the 20-pixel item height.
				e.Graphics.DrawString(m_hCharaList.Items[e.Index].ToString(), e.Font, hBrush, hEventBounds.X + 18, hEventBounds.Y + 6);
				hBrush.Dispose();

				// アイコンを表示する
				if( m_hArrayIcon[ e.Index ] != null )
				{
					e.Graphics.DrawIcon( m_hArrayIcon[ e.Index ], e.Bounds.X + 2, e.Bounds.Y + 4 );
				}
			}

			e.DrawFocusRectangle();
		}

		/// <summary>
		/// 編集ボタンを押したときの処理
		/// </summary>
		private void OnToolBtnEditClick(object sender, System.EventArgs e)
		{
			// The using block disposes the dialog whether or not OK was pressed.
			using( GCharaEdit gCharaEdit = new GCharaEdit() )
			{
				if( gCharaEdit.ShowDialog() == DialogResult.OK )
				{
					SetChara();
				}
			}
		}
		/// <summary>
		/// キャラクタ選択個所変更の処理
		/// </summary>
		private void OnListSelectedIndexChange(object sender, System.EventArgs e)
		{
			int iSelectedIndex = m_hCharaList.SelectedIndex;
			// This range check guards both array lookups below against an index outside the loaded
			// plugins.
			if( iSelectedIndex >= 0 && iSelectedIndex < m_hArrayIcon.Length )
			{
				GMessageLib.GPluginManager hPlugin = new GMessageLib.GPluginManager();
				string sDefName;
				if( m_hCharaList.SelectedIndex >= 0 )
				{
					sDefName = m_hArrayCharaIndex[ m_hCharaList.SelectedIndex ].m_sName;
				}
				else
				{
					sDefName = GMessageLib.GPluginManager.GetDefaultPluginName();
				}
				hPlugin.OpenPlugin( sDefName );
				string sFromSuffix;
				string sToSuffix;
				sFromSuffix = hPlugin.GetFromSuffix();
				sToSuffix = hPlugin.GetToSuffix();
				// The keys come from the freshly opened plugin, not from m_sFromSuffix or
				// m_sToSuffix.
				raise_CharaPanelSelectedChanged(m_hArrayIcon[iSelectedIndex], sFromSuffix, sToSuffix);
			}
		}
		#endregion
	}
}
