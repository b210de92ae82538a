/*
 * Shows the character plugins listed in the plugin\chara index file, each drawn with its icon, and
 * lets the user import .gpl files, remove entries from the index and move a single entry up or
 * down. ReloadList fills m_hArrayCharaIndex, m_hArrayIcon and the list items in one loop, so they
 * stay parallel by position, and every change calls it after writing the index. Import appends new
 * records to chara.gdx, while removal and reordering delete the file and write every kept record
 * again. Any write sets m_bModify, which OnFormClosing turns into DialogResult.OK so the caller
 * can tell the index changed.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using GMessageLib;

namespace GMessenger {
	/// <summary>
	/// キャラクタ編集画面クラス
	/// </summary>
	public class GCharaEdit : Form {
		/// <summary>
		/// キャラクタ一覧配列
		/// </summary>
		private GCharaIndex[] m_hArrayCharaIndex;
		/// <summary>
		/// アイコン一覧
		/// </summary>
		private Icon[] m_hArrayIcon;
		/// <summary>
		/// 修正フラグ
		/// </summary>
		private bool m_bModify;
		/// <summary>
		/// ツールバー
		/// </summary>
		private ToolStrip m_hToolStrip;
		/// <summary>
		/// キャラクタリスト
		/// </summary>
		private ListBox m_hCharaList;
		/// <summary>
		/// インポートボタン
		/// </summary>
		private ToolStripButton m_hBtnImport;
		/// <summary>
		/// 削除ボタン
		/// </summary>
		private ToolStripButton m_hToolBtnRemove;
		/// <summary>
		/// ツールバーのセパレータ
		/// </summary>
		private ToolStripSeparator toolStripSeparator1;
		/// <summary>
		/// ツールバーのセパレータ
		/// </summary>
		private ToolStripSeparator toolStripSeparator2;
		/// <summary>
		/// 上へボタン
		/// </summary>
		private ToolStripButton m_hToolBtnUp;
		/// <summary>
		/// 下へボタン
		/// </summary>
		private ToolStripButton m_hToolBtnDown;
		/// <summary>
		/// ツールバーのセパレータ
		/// </summary>
		private ToolStripSeparator toolStripSeparator3;

		private System.ComponentModel.Container components = null;
		#region "コンストラクタ"
		/// <summary>
		/// コンストラクタ
		/// </summary>
		public GCharaEdit() {
			try {
				// Double buffering cuts flicker while the owner-drawn list repaints.
				SetStyle( ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true ) ;
				//
				InitializeComponent();
				//
				m_hArrayIcon = null;
				m_bModify = false;
				//
				ReloadList();
			} catch {
				// If setup or the first ReloadList throws, the half-built form is disposed before
				// the exception goes on to the caller.
				base.Dispose(true);
				throw;
			}
		}
		#endregion
		#region "デストラクタ"
		/// <summary>
		/// Called only from Dispose(true). It drops the icon array and disposes the designer
		/// container.
		/// </summary>
		private void ReleaseResources() {
			if( m_hArrayIcon!= null) {
				m_hArrayIcon = null;
			}
			if (components != null) components.Dispose();
		}
		#endregion
		#region "リストのリロード処理"
		/// <summary>
		/// キャラクタ一覧の再読み込み
		/// </summary>
		protected bool ReloadList() {
			GPluginManager cPlugin = null;
			try {
				m_hCharaList.BeginUpdate();
				// The index is read before the plugin manager is created, so m_hArrayCharaIndex is
				// replaced even if a later step fails.
				m_hArrayCharaIndex = GPluginManager.GetCharaIndex();
				cPlugin = new GPluginManager();
				try {
					if( m_hArrayIcon != null ) {
						m_hArrayIcon = null;
					}
					m_hCharaList.Items.Clear();
					GCharaIndex[] aCharaIndex = m_hArrayCharaIndex;
					// There is one icon slot per index entry, and OnDrawCharaList looks an icon up
					// by list position.
					m_hArrayIcon = new Icon[aCharaIndex.Length];
					int idx = 0;
					foreach( GCharaIndex c in aCharaIndex ) {
						// A plugin that fails to open ends the reload early and returns false, but
						// the finally blocks still dispose the manager and call EndUpdate.
						if( !cPlugin.OpenPlugin( c.m_sName ) ) { return( false ); }
						String sName = cPlugin.GetName();
						m_hArrayIcon[idx] = cPlugin.GetIcon();
						m_hCharaList.Items.Add( sName );
						idx++;
					}
				} finally {
					cPlugin.Dispose();
				}
			} catch( Exception e ) {
				Object[] o = { e.Message };
				GTrace.TraceError( 0, "CharaEditのリストのリロードに失敗しました。{0}", o );
				return( false );
			} finally {
				m_hCharaList.EndUpdate();
			}
			return( true );
		}
		/// <summary>
		/// インデックスファイルの書き直し
		/// </summary>
		protected void ReWriteIndex() {
			// Deletes the index file, then appends every entry in array order, opening the file
			// once per record. File.Delete does not throw when the file is missing.
			String sFull = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)+"\\plugin\\chara\\chara.gdx";
			File.Delete( sFull );
			for( int i = 0 ; i < m_hArrayCharaIndex.Length ; i++ ) {
				using( FileStream fs = new FileStream(sFull,FileMode.Append,FileAccess.Write,FileShare.Read) ) {
					using( BinaryWriter bw = new BinaryWriter(fs) ) {
						m_hArrayCharaIndex[i].WriteBytes( bw );
						fs.Close();
						m_bModify = true;
					}
				}
			}
		}
		#endregion
		#region "コンポーネント初期化"

		/// <summary>
		/// デザイナ サポートに必要なメソッドです。このメソッドの内容を 
		/// コード エディタで変更しないでください。
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GCharaEdit));
			this.m_hToolStrip = new System.Windows.Forms.ToolStrip();
			this.m_hBtnImport = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.m_hToolBtnRemove = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.m_hToolBtnUp = new System.Windows.Forms.ToolStripButton();
			this.m_hToolBtnDown = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.m_hCharaList = new System.Windows.Forms.ListBox();
			this.m_hToolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_hToolStrip
			// 
			this.m_hToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_hBtnImport,
            this.toolStripSeparator1,
            this.m_hToolBtnRemove,
            this.toolStripSeparator2,
            this.m_hToolBtnUp,
            this.m_hToolBtnDown,
            this.toolStripSeparator3});
			this.m_hToolStrip.Location = new System.Drawing.Point(0, 0);
			this.m_hToolStrip.Name = "m_hToolStrip";
			this.m_hToolStrip.Size = new System.Drawing.Size(186, 25);
			this.m_hToolStrip.Stretch = true;
			this.m_hToolStrip.TabIndex = 0;
			this.m_hToolStrip.Text = "toolStrip1";
			// 
			// m_hBtnImport
			// 
			this.m_hBtnImport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hBtnImport.Image = ((System.Drawing.Image)(resources.GetObject("m_hBtnImport.Image")));
			this.m_hBtnImport.ImageTransparentColor = System.Drawing.Color.Red;
			this.m_hBtnImport.Name = "m_hBtnImport";
			this.m_hBtnImport.Size = new System.Drawing.Size(23, 22);
			this.m_hBtnImport.Text = "インポート";
			this.m_hBtnImport.Click += new System.EventHandler(this.OnImportBtnClick);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
			// 
			// m_hToolBtnRemove
			// 
			this.m_hToolBtnRemove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolBtnRemove.Enabled = false;
			this.m_hToolBtnRemove.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolBtnRemove.Image")));
			this.m_hToolBtnRemove.ImageTransparentColor = System.Drawing.Color.Red;
			this.m_hToolBtnRemove.Name = "m_hToolBtnRemove";
			this.m_hToolBtnRemove.Size = new System.Drawing.Size(23, 22);
			this.m_hToolBtnRemove.Text = "削除";
			this.m_hToolBtnRemove.Click += new System.EventHandler(this.OnRemoveBtnClick);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 25);
			// 
			// m_hToolBtnUp
			// 
			this.m_hToolBtnUp.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolBtnUp.Enabled = false;
			this.m_hToolBtnUp.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolBtnUp.Image")));
			this.m_hToolBtnUp.ImageTransparentColor = System.Drawing.Color.Red;
			this.m_hToolBtnUp.Name = "m_hToolBtnUp";
			this.m_hToolBtnUp.Size = new System.Drawing.Size(23, 22);
			this.m_hToolBtnUp.Text = "上へ";
			this.m_hToolBtnUp.Click += new System.EventHandler(this.OnUpBtnClick);
			// 
			// m_hToolBtnDown
			// 
			this.m_hToolBtnDown.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolBtnDown.Enabled = false;
			this.m_hToolBtnDown.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolBtnDown.Image")));
			this.m_hToolBtnDown.ImageTransparentColor = System.Drawing.Color.Red;
			this.m_hToolBtnDown.Name = "m_hToolBtnDown";
			this.m_hToolBtnDown.Size = new System.Drawing.Size(23, 22);
			this.m_hToolBtnDown.Text = "下へ";
			this.m_hToolBtnDown.Click += new System.EventHandler(this.OnDownBtnClick);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 25);
			// 
			// m_hCharaList
			// 
			this.m_hCharaList.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_hCharaList.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
			this.m_hCharaList.FormattingEnabled = true;
			this.m_hCharaList.IntegralHeight = false;
			this.m_hCharaList.ItemHeight = 20;
			this.m_hCharaList.Location = new System.Drawing.Point(0, 25);
			this.m_hCharaList.Name = "m_hCharaList";
			this.m_hCharaList.SelectionMode = System.Windows.Forms.SelectionMode.MultiExtended;
			this.m_hCharaList.Size = new System.Drawing.Size(186, 256);
			this.m_hCharaList.TabIndex = 0;
			this.m_hCharaList.DrawItem += new System.Windows.Forms.DrawItemEventHandler(this.OnDrawCharaList);
			this.m_hCharaList.SelectedIndexChanged += new System.EventHandler(this.OnCharaListSelectedIndexChanged);
			// 
			// GCharaEdit
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(186, 281);
			this.Controls.Add(this.m_hCharaList);
			this.Controls.Add(this.m_hToolStrip);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "GCharaEdit";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "キャラクタ編集";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.OnFormClosing);
			this.m_hToolStrip.ResumeLayout(false);
			this.m_hToolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
		#region "キャラクタ一覧描画イベント"
		private void OnDrawCharaList(object sender, System.Windows.Forms.DrawItemEventArgs e) {
			Brush bColor;
			// Selected rows get a fixed light-blue fill and all other rows the list background,
			// and each brush is disposed straight after use.
			if( (e.State & DrawItemState.Selected) == DrawItemState.Selected ) {
				bColor = new SolidBrush( Color.FromArgb(175,196,248) );
			} else {
				bColor = new SolidBrush( m_hCharaList.BackColor );
			}
			e.Graphics.FillRectangle( bColor, e.Bounds );
			bColor.Dispose();
			// Index is -1 when the list has no items, so only the background and focus rectangle
			// are drawn.
			if( e.Index >= 0 ) {
				SolidBrush bText = new SolidBrush( m_hCharaList.ForeColor );
				e.Graphics.DrawString( m_hCharaList.Items[e.Index].ToString(), e.Font, bText, e.Bounds.X+18, e.Bounds.Y+6 );	// 文字描画
				bText.Dispose();
				// For a row whose bounds start at (0,40), the icon goes at (2,44) and the text at
				// (18,46), so the 18-pixel indent leaves room for the icon.
				e.Graphics.DrawIcon( m_hArrayIcon[e.Index], e.Bounds.X+2, e.Bounds.Y+4 );				// アイコン描画
			}
			e.DrawFocusRectangle();
		}
		#endregion
		#region "アクションイベント"
		private void OnImportBtnClick(object sender, System.EventArgs e) {
			using( OpenFileDialog cODlg = new OpenFileDialog() ) {
				String sPluginDir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)+"\\plugin\\chara";
				cODlg.InitialDirectory = sPluginDir;
				cODlg.Filter = "Genius Messenger Plugin (*.gpl)|*.gpl";
				cODlg.Multiselect = true;
				try {
					if( cODlg.ShowDialog() == DialogResult.OK ) {
						String[] asFileNames = cODlg.FileNames;
						if( asFileNames.Length > 0 ) {
							// New entries are numbered on from the current count; with 3
							// registered and 2 picked, they get orders 3 and 4.
							int iCnt = m_hArrayCharaIndex.Length;
							String sIdxTarget = sPluginDir+"\\chara.gdx";
							foreach( String sFullName in asFileNames ) {
								String sName = Path.GetFileName( sFullName );
								String sCurDir = Path.GetDirectoryName( sFullName );
								bool bFind = false;
								foreach( GCharaIndex c in m_hArrayCharaIndex ) {
									// Duplicates are found by file name alone, ignoring case and
									// folder.
									if( String.Compare( c.m_sName, sName, true ) == 0 ) { bFind = true; break; }
								}
								String sTarget = sPluginDir+"\\"+sName;
								if( !bFind ) {
									// A file picked from inside the plug-in folder is already in
									// place, so it is registered without copying (GetFullPath
									// evens out the separators of the two paths).
									if( String.Compare( Path.GetFullPath( sPluginDir ), sCurDir, true ) != 0 ) {
										// Overwrites any same-named file in the plugin folder even
										// though it isn't in the index.
										File.Copy( sFullName, sTarget, true );
									}
									GCharaIndex cIndex = new GCharaIndex();
									cIndex.m_nOrder = iCnt++;
									cIndex.m_sName = sName;
									// New records are appended to chara.gdx, so the existing
									// records are not rewritten.
									using( FileStream fs = new FileStream(sIdxTarget,FileMode.Append,FileAccess.Write,FileShare.Read) ) {
										using( BinaryWriter bw = new BinaryWriter(fs) ) {
											cIndex.WriteBytes( bw );
											fs.Close();
											m_bModify = true;
										}
									}
								} else {
									// Two different messages: one when the picked file is already
									// the registered copy, another when a different file has the
									// same name.
									if( String.Compare( sFullName, Path.GetFullPath( sTarget ), true ) == 0 ) {
										MessageBox.Show( sName+"はすでに登録されてますよ。", "GeniusMessenger", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
									} else {
										MessageBox.Show( sName+"はすでに登録されてます。一旦メッセンジャを終了して上書きしてください。", "GeniusMessenger", MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
									}
								}
							}
						}
					}
					// Runs even when the dialog is cancelled, so the list is refreshed either way.
					ReloadList();
				} catch( Exception ee ) {
					MessageBox.Show( "インポートに失敗しました。"+ee.Message, "GeniusMessenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
				}
			}
		}
		/// <summary>
		/// OK tells the caller the index file was written at least once while the form was open.
		/// </summary>
		private void OnFormClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
			if( m_bModify ) {
				this.DialogResult = DialogResult.OK;
			} else {
				this.DialogResult = DialogResult.Cancel;
			}
		}
		private void OnRemoveBtnClick(object sender, System.EventArgs e) {
			int iCnt = m_hCharaList.SelectedIndices.Count;
			if( iCnt != 0 ) {
				// Removing every entry is refused, so at least one character remains.
				if( iCnt == m_hArrayCharaIndex.Length ) {
					MessageBox.Show( "少なくともひとつは残してください。", "GeniusMessenger", MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
				} else {
					if( MessageBox.Show( "選択されているキャラクタをリストから削除します。よろしいですか？\r\nリストから削除されるだけで、実際のファイルは削除されません。",
						"GeniusMessenger", MessageBoxButtons.OKCancel, MessageBoxIcon.Question ) == DialogResult.OK ) {
						String sIdxTarget = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)+"\\plugin\\chara\\chara.gdx";
						int idx = 0;
						// Kept entries are renumbered from 0 in list order; with 4 entries and
						// index 1 selected, entries 0, 2 and 3 get orders 0, 1 and 2.
						File.Delete( sIdxTarget );
						for( int i = 0 ; i < m_hArrayCharaIndex.Length ; i++ ) {
							bool bSelect = false;
							for( int j = 0 ; j < iCnt ; j++ ) {
								// Checks each position against every selected index, a linear scan
								// per entry.
								if( m_hCharaList.SelectedIndices[j] == i ) { bSelect = true; break; }
							}
							if( !bSelect ) {
								// Only the index record is written; the plugin files stay on disk.
								m_hArrayCharaIndex[i].m_nOrder = idx++;
								using( FileStream fs = new FileStream(sIdxTarget,FileMode.Append,FileAccess.Write,FileShare.Read) ) {
									using( BinaryWriter bw = new BinaryWriter(fs) ) {
										m_hArrayCharaIndex[i].WriteBytes( bw );
										fs.Close();
										m_bModify = true;
									}
								}
							}
						}
						ReloadList();
					}
				}
			}
		}
		private void OnCharaListSelectedIndexChanged(object sender, System.EventArgs e) {
			// Up and Down work only on a single selection, so they are disabled for none or many;
			// Remove needs at least one.
			switch( m_hCharaList.SelectedItems.Count ) {
				case 0:
					m_hToolBtnRemove.Enabled = false;
					m_hToolBtnUp.Enabled = false;
					m_hToolBtnDown.Enabled = false;
					break;
				case 1:
					m_hToolBtnRemove.Enabled = true;
					// A lone item can move neither way; otherwise Up is off at the top and Down is
					// off at the bottom.
					if( m_hCharaList.Items.Count == 1 ) {
						m_hToolBtnUp.Enabled = false;
						m_hToolBtnDown.Enabled = false;
					} else {
						if( m_hCharaList.SelectedIndex == 0 ) {
							m_hToolBtnUp.Enabled = false;
						} else {
							m_hToolBtnUp.Enabled = true;
						}
						if( m_hCharaList.SelectedIndex == (m_hCharaList.Items.Count-1) ) {
							m_hToolBtnDown.Enabled = false;
						} else {
							m_hToolBtnDown.Enabled = true;
						}
					}
					break;
				default:
					m_hToolBtnRemove.Enabled = true;
					m_hToolBtnUp.Enabled = false;
					m_hToolBtnDown.Enabled = false;
					break;
			}
		}
		private void OnUpBtnClick(object sender, System.EventArgs e) {
			if( m_hCharaList.Items.Count != 1 && m_hCharaList.SelectedItems.Count == 1 ) {
				int iIdx = m_hCharaList.SelectedIndex;
				if( iIdx != 0 ) {
					// Swaps the m_nOrder values of the selected entry and the one above it.
					int iIdxForward = iIdx-1;
					GCharaIndex cIndex = m_hArrayCharaIndex[iIdxForward];
					int iOrder = cIndex.m_nOrder;
					cIndex.m_nOrder = m_hArrayCharaIndex[iIdx].m_nOrder;
					m_hArrayCharaIndex[iIdx].m_nOrder = iOrder;
					// The index is rewritten, then the list is rebuilt with ReloadList, before the
					// moved item is selected again.
					ReWriteIndex();
					ReloadList();
					// Setting SelectedIndex raises SelectedIndexChanged, which refreshes the
					// button states for the new position.
					m_hCharaList.SelectedIndex = iIdxForward;
				}
			}
		}
		private void OnDownBtnClick(object sender, System.EventArgs e) {
			if( m_hCharaList.Items.Count != 1 && m_hCharaList.SelectedItems.Count == 1 ) {
				int iIdx = m_hCharaList.SelectedIndex;
				// Same as OnUpBtnClick, but with the entry below; the last row cannot move down.
				if( iIdx != (m_hCharaList.Items.Count-1) ) {
					int iIdxForward = iIdx+1;
					GCharaIndex cIndex = m_hArrayCharaIndex[iIdxForward];
					int iOrder = cIndex.m_nOrder;
					cIndex.m_nOrder = m_hArrayCharaIndex[iIdx].m_nOrder;
					m_hArrayCharaIndex[iIdx].m_nOrder = iOrder;
					ReWriteIndex();
					ReloadList();
					m_hCharaList.SelectedIndex = iIdxForward;
				}
			}
		}
		#endregion
		#region "Disposeのオーバーライド"
		/// <summary>
		/// The finally block makes sure the base form is disposed even if ReleaseResources throws.
		/// </summary>
		protected override void Dispose(bool disposing) {
			if( disposing ) {
				try {
					ReleaseResources();
				} finally {
					base.Dispose( true );
				}
			} else {
				base.Dispose( false );
			}
		}
		#endregion
	}
}
