using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;

using GMessageLib;

namespace GMessenger
{
	/// <summary>
	/// Shows the per-recipient outcome of a send or a connection test. Closing is blocked while one
	/// is running.
	/// </summary>
	public class GSendResult : Form
	{
		public delegate int					AddSendListDelegate( int p_nImgIndex , string p_sSendTo );
		public				GSendResult.AddSendListDelegate	hAddSendListDelegate	= null;

		public delegate void				ModifySendListDelegate( int nindex , int nStatus , string p_sStatus );
		public				GSendResult.ModifySendListDelegate	hModifySendListDelegate	= null;

		public delegate void				EndAllThreadDelegate();
		public				GSendResult.EndAllThreadDelegate	hEndAllThreadDelegate	= null;

		public delegate bool				IsStopDelegate();
		public				GSendResult.IsStopDelegate			hIsStopDelegate			= null;

		public delegate void				AlertDelegate( string p_sMsg , int p_nType );
		public				GSendResult.AlertDelegate			hAlertDelegate			= null;

		private ToolStripContainer			m_hToolStripContainer		= null;
		private StatusStrip					m_hStatusStrip				= null;
		private ToolStrip					m_hToolStrip				= null;

		private ToolStripProgressBar		m_hToolStripProgressBar		= null;
		private ToolStripButton				m_hToolStripBtnSend			= null;
		private ToolStripButton				m_hToolStripBtnTest			= null;
		private ToolStripSeparator			toolStripSeparator1			= null;
		private ToolStripButton				m_hToolStripBtnStop			= null;
		private ListView					m_hListResult				= null;
		private ColumnHeader				m_hHeaderResult				= null;
		private ColumnHeader				m_hHeaderSendTo				= null;
		private ColumnHeader				m_hHeaderStatus				= null;

		private ContextMenuStrip			m_hListContextMenu			= null;
		private ToolStripMenuItem			m_hPrimaryToolStripMenuItem			= null;
		private ToolStripMenuItem			m_hSecondaryToolStripMenuItem		= null;
		private ToolStripMenuItem			m_hMailAddressToolStripMenuItem		= null;
		private ImageList					m_hImageList = null;
		private ToolStripButton				m_hToolStripBtnReSend		= null;
		private ImageList					m_hImageListIcon = null;

		private GMessageLib.GAddressCollection	m_hAddresses		= null;
		private int								m_nWidth			= 0;
		private int								m_nHeight			= 0;
		private string							m_sBody				= "";
		private string							m_sPluginName		= "";
		private int								m_nBodyType			= 0;
		private string[]						m_hArrayAttach		= null;
		private GForm							m_hForm				= null;
		private bool							m_bCanClose			= false;
		private bool							m_bStop				= false;
		private System.Windows.Forms.ListViewItem	m_hDownItem		= null;
		private bool							m_bTestOnly			= false;
		private int[]							m_hArrayImageIndex	= null;
		private bool							m_bSecret			= false;

		private System.ComponentModel.IContainer components = null;

		/// <summary>
		/// Connection-test-only constructor. There is no body, size or attachments, so m_bTestOnly
		/// is set.
		/// </summary>
		public GSendResult( GMessageLib.GAddressCollection p_hAddresses , GForm p_hForm )
		{
			bool bSuccess = false;

			try
			{
				this.Init();

				m_hAddresses	= p_hAddresses;
				m_nWidth		= 0;
				m_nHeight		= 0;
				m_sBody			= "";
				m_sPluginName	= "";
				m_nBodyType		= 0;
				m_hArrayAttach	= null;
				m_hForm			= p_hForm;
				m_bCanClose		= true;
				m_bStop			= false;
				m_hDownItem		= null;
				m_bTestOnly		= true;
				m_bSecret		= false;
				// One status slot per address, indexed by list row. This holds because OnLoadForm
				// adds rows in address order.
				m_hArrayImageIndex	= new int[p_hAddresses.Length];

				bSuccess = true;
			}
			finally
			{
				// Disposes the form when setup throws, since the caller never receives it.
				if( !bSuccess )
				{
					base.Dispose( true );
				}
			}
		}

		/// <summary>
		/// Sending constructor. OnLoadForm starts the send as soon as the form loads.
		/// </summary>
		public GSendResult( GMessageLib.GAddressCollection p_hAddresses , int p_nWidth , int p_nHeight , string p_sBody , string p_sPluginName , int p_nBodyType , string[] p_hArrayAttach , bool p_bSecret , GForm p_hForm )
		{
			bool bSuccess = false;

			try
			{
				this.Init();

				m_hAddresses	= p_hAddresses;
				m_nWidth		= p_nWidth;
				m_nHeight		= p_nHeight;
				m_sBody			= p_sBody;
				m_sPluginName	= p_sPluginName;
				m_nBodyType		= p_nBodyType;
				m_hArrayAttach	= p_hArrayAttach;
				m_hForm			= p_hForm;
				m_bCanClose		= true;
				m_bStop			= false;
				m_hDownItem		= null;
				m_bTestOnly		= false;
				m_bSecret		= p_bSecret;
				m_hArrayImageIndex	= new int[p_hAddresses.Length];

				bSuccess = true;
			}
			finally
			{
				if( !bSuccess )
				{
					base.Dispose( true );
				}
			}
		}

		public void Init()
		{
			// The list is owner-drawn, so painting goes through WM_PAINT double-buffered to avoid
			// flicker.
			this.SetStyle( ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer , true );
			this.InitializeComponent();

			hAddSendListDelegate		= new GSendResult.AddSendListDelegate( this.AddSendList );
			hModifySendListDelegate		= new GSendResult.ModifySendListDelegate( this.ModifySendList );
			hEndAllThreadDelegate		= new GSendResult.EndAllThreadDelegate( this.SendEnd );
			hIsStopDelegate				= new GSendResult.IsStopDelegate( this.IsStop );
			hAlertDelegate				= new GSendResult.AlertDelegate( this.Alert );
		}

		/// <summary>
		/// Returns the new row's index. The status column stays empty until ModifySendList fills
		/// it.
		/// </summary>
		public int AddSendList( int p_nImgIndex , string p_sSendTo )
		{
			System.Windows.Forms.ListViewItem	item = m_hListResult.Items.Add( "" , p_nImgIndex );
			item.SubItems.Add( p_sSendTo );
			item.SubItems.Add( "" );

			return item.Index;
		}

		/// <summary>
		/// nindex is both the list row and the m_hArrayImageIndex slot. nStatus picks an icon from
		/// m_hImageListIcon, and a negative value draws none.
		/// </summary>
		public void ModifySendList( int nindex , int nStatus , string p_sStatus )
		{
			m_hArrayImageIndex[nindex] = nStatus;

			m_hListResult.Items[nindex].SubItems[2].Text = p_sStatus;

			// Column 0 is drawn from m_hArrayImageIndex rather than item state, so a repaint is
			// needed to show the new icon.
			m_hListResult.Invalidate();
		}

		/// <summary>
		/// Restores the idle state and allows closing again. Stop is cleared so the next run does
		/// not end at once.
		/// </summary>
		public void SendEnd()
		{
			m_bCanClose						= true;
			m_hToolStripBtnStop.Enabled		= false;
			m_hToolStripBtnSend.Enabled		= true;
			m_hToolStripBtnTest.Enabled		= true;
			m_hToolStripBtnReSend.Enabled	= true;
			m_hListResult.Enabled			= true;
			m_bStop							= false;

			m_hListResult.Focus();
		}

		/// <summary>
		/// Type 0 shows information, type 1 shows a warning, and any other value shows an error.
		/// </summary>
		public void Alert( string p_sMsg , int p_nType )
		{
			MessageBoxIcon	icon = MessageBoxIcon.None;
			switch( p_nType )
			{
			case 0:
				{
					icon = MessageBoxIcon.Asterisk;
					break;
				}
			case 1:
				{
					icon = MessageBoxIcon.Warning;
					break;
				}
			default:
				{
					icon = MessageBoxIcon.Error;
					break;
				}
			}

			MessageBox.Show( p_sMsg , "Genius Messenger" , MessageBoxButtons.OK , icon );
		}

		private void DisposeComponents()
		{
			if( components != null )
			{
				components.Dispose();
			}
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				try
				{
					this.DisposeComponents();
				}
				finally
				{
					base.Dispose( true );
				}
			}
			else
			{
				base.Dispose( false );
			}
		}

		/// <summary>
		/// The bool is marshalled as a single byte if this is called through a native boundary.
		/// </summary>
		[return: MarshalAs(UnmanagedType.U1)]
		protected bool IsStop()
		{
			return m_bStop;
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GSendResult));
			this.m_hListResult = new System.Windows.Forms.ListView();
			this.m_hHeaderResult = new System.Windows.Forms.ColumnHeader();
			this.m_hHeaderSendTo = new System.Windows.Forms.ColumnHeader();
			this.m_hHeaderStatus = new System.Windows.Forms.ColumnHeader();
			this.m_hListContextMenu = new System.Windows.Forms.ContextMenuStrip( this.components );
			this.m_hPrimaryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hSecondaryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hMailAddressToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hImageList = new System.Windows.Forms.ImageList( this.components );
			this.m_hToolStripContainer = new System.Windows.Forms.ToolStripContainer();
			this.m_hStatusStrip = new System.Windows.Forms.StatusStrip();
			this.m_hToolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
			this.m_hToolStrip = new System.Windows.Forms.ToolStrip();
			this.m_hToolStripBtnSend = new System.Windows.Forms.ToolStripButton();
			this.m_hToolStripBtnReSend = new System.Windows.Forms.ToolStripButton();
			this.m_hToolStripBtnTest = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
			this.m_hToolStripBtnStop = new System.Windows.Forms.ToolStripButton();
			this.m_hImageListIcon = new System.Windows.Forms.ImageList( this.components );
			this.m_hListContextMenu.SuspendLayout();
			this.m_hToolStripContainer.BottomToolStripPanel.SuspendLayout();
			this.m_hToolStripContainer.ContentPanel.SuspendLayout();
			this.m_hToolStripContainer.TopToolStripPanel.SuspendLayout();
			this.m_hToolStripContainer.SuspendLayout();
			this.m_hStatusStrip.SuspendLayout();
			this.m_hToolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_hListResult
			// 
			this.m_hListResult.Columns.AddRange( new System.Windows.Forms.ColumnHeader[] {
            this.m_hHeaderResult,
            this.m_hHeaderSendTo,
            this.m_hHeaderStatus} );
			this.m_hListResult.ContextMenuStrip = this.m_hListContextMenu;
			this.m_hListResult.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_hListResult.FullRowSelect = true;
			this.m_hListResult.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
			this.m_hListResult.Location = new System.Drawing.Point( 0 , 0 );
			this.m_hListResult.Name = "m_hListResult";
			this.m_hListResult.OwnerDraw = true;
			this.m_hListResult.Size = new System.Drawing.Size( 300 , 121 );
			this.m_hListResult.SmallImageList = this.m_hImageList;
			this.m_hListResult.TabIndex = 0;
			this.m_hListResult.UseCompatibleStateImageBehavior = false;
			this.m_hListResult.View = System.Windows.Forms.View.Details;
			this.m_hListResult.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler( this.OnListDrawItem );
			this.m_hListResult.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler( this.OnListDrawSubItem );
			this.m_hListResult.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler( this.OnListDrawColumnHead );
			this.m_hListResult.MouseDown += new System.Windows.Forms.MouseEventHandler( this.OnListMouseDown );
			// 
			// m_hHeaderResult
			// 
			this.m_hHeaderResult.Text = "";
			this.m_hHeaderResult.Width = 20;
			// 
			// m_hHeaderSendTo
			// 
			this.m_hHeaderSendTo.Text = "送信先";
			this.m_hHeaderSendTo.Width = 85;
			// 
			// m_hHeaderStatus
			// 
			this.m_hHeaderStatus.Text = "ステータス";
			this.m_hHeaderStatus.Width = 175;
			// 
			// m_hListContextMenu
			// 
			this.m_hListContextMenu.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.m_hPrimaryToolStripMenuItem,
            this.m_hSecondaryToolStripMenuItem,
            this.m_hMailAddressToolStripMenuItem} );
			this.m_hListContextMenu.Name = "m_hListContextMenu";
			this.m_hListContextMenu.ShowCheckMargin = true;
			this.m_hListContextMenu.Size = new System.Drawing.Size( 175 , 92 );
			this.m_hListContextMenu.Opening += new System.ComponentModel.CancelEventHandler( this.OnContextMenuOpening );
			// 
			// m_hPrimaryToolStripMenuItem
			// 
			this.m_hPrimaryToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject( "m_hPrimaryToolStripMenuItem.Image" )));
			this.m_hPrimaryToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Yellow;
			this.m_hPrimaryToolStripMenuItem.Name = "m_hPrimaryToolStripMenuItem";
			this.m_hPrimaryToolStripMenuItem.Size = new System.Drawing.Size( 174 , 22 );
			this.m_hPrimaryToolStripMenuItem.Text = "プライマリ";
			this.m_hPrimaryToolStripMenuItem.Click += new System.EventHandler( this.OnContextPrimaryClick );
			// 
			// m_hSecondaryToolStripMenuItem
			// 
			this.m_hSecondaryToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject( "m_hSecondaryToolStripMenuItem.Image" )));
			this.m_hSecondaryToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Yellow;
			this.m_hSecondaryToolStripMenuItem.Name = "m_hSecondaryToolStripMenuItem";
			this.m_hSecondaryToolStripMenuItem.Size = new System.Drawing.Size( 174 , 22 );
			this.m_hSecondaryToolStripMenuItem.Text = "セカンダリ";
			this.m_hSecondaryToolStripMenuItem.Click += new System.EventHandler( this.OnContextSecondaryClick );
			// 
			// m_hMailAddressToolStripMenuItem
			// 
			this.m_hMailAddressToolStripMenuItem.Image = ((System.Drawing.Image)(resources.GetObject( "m_hMailAddressToolStripMenuItem.Image" )));
			this.m_hMailAddressToolStripMenuItem.ImageTransparentColor = System.Drawing.Color.Yellow;
			this.m_hMailAddressToolStripMenuItem.Name = "m_hMailAddressToolStripMenuItem";
			this.m_hMailAddressToolStripMenuItem.Size = new System.Drawing.Size( 174 , 22 );
			this.m_hMailAddressToolStripMenuItem.Text = "メールアドレス";
			this.m_hMailAddressToolStripMenuItem.Click += new System.EventHandler( this.OnContextMailAddressClick );
			// 
			// m_hImageList
			// 
			this.m_hImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject( "m_hImageList.ImageStream" )));
			this.m_hImageList.TransparentColor = System.Drawing.Color.Yellow;
			this.m_hImageList.Images.SetKeyName( 0 , "Primary.bmp" );
			this.m_hImageList.Images.SetKeyName( 1 , "Secondary.bmp" );
			this.m_hImageList.Images.SetKeyName( 2 , "Mail.bmp" );
			// 
			// m_hToolStripContainer.BottomToolStripPanel
			// 
			this.m_hToolStripContainer.BottomToolStripPanel.Controls.Add( this.m_hStatusStrip );
			// 
			// m_hToolStripContainer.ContentPanel
			// 
			this.m_hToolStripContainer.ContentPanel.Controls.Add( this.m_hListResult );
			this.m_hToolStripContainer.ContentPanel.Size = new System.Drawing.Size( 300 , 121 );
			this.m_hToolStripContainer.Dock = System.Windows.Forms.DockStyle.Fill;
			this.m_hToolStripContainer.LeftToolStripPanelVisible = false;
			this.m_hToolStripContainer.Location = new System.Drawing.Point( 0 , 0 );
			this.m_hToolStripContainer.Name = "m_hToolStripContainer";
			this.m_hToolStripContainer.RightToolStripPanelVisible = false;
			this.m_hToolStripContainer.Size = new System.Drawing.Size( 300 , 168 );
			this.m_hToolStripContainer.TabIndex = 1;
			this.m_hToolStripContainer.Text = "toolStripContainer1";
			// 
			// m_hToolStripContainer.TopToolStripPanel
			// 
			this.m_hToolStripContainer.TopToolStripPanel.Controls.Add( this.m_hToolStrip );
			// 
			// m_hStatusStrip
			// 
			this.m_hStatusStrip.Dock = System.Windows.Forms.DockStyle.None;
			this.m_hStatusStrip.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.m_hToolStripProgressBar} );
			this.m_hStatusStrip.Location = new System.Drawing.Point( 0 , 0 );
			this.m_hStatusStrip.Name = "m_hStatusStrip";
			this.m_hStatusStrip.Size = new System.Drawing.Size( 300 , 22 );
			this.m_hStatusStrip.TabIndex = 0;
			// 
			// m_hToolStripProgressBar
			// 
			this.m_hToolStripProgressBar.Name = "m_hToolStripProgressBar";
			this.m_hToolStripProgressBar.Size = new System.Drawing.Size( 100 , 16 );
			this.m_hToolStripProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			// 
			// m_hToolStrip
			// 
			this.m_hToolStrip.Dock = System.Windows.Forms.DockStyle.None;
			this.m_hToolStrip.Items.AddRange( new System.Windows.Forms.ToolStripItem[] {
            this.m_hToolStripBtnSend,
            this.m_hToolStripBtnReSend,
            this.m_hToolStripBtnTest,
            this.toolStripSeparator1,
            this.m_hToolStripBtnStop} );
			this.m_hToolStrip.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
			this.m_hToolStrip.Location = new System.Drawing.Point( 0 , 0 );
			this.m_hToolStrip.Name = "m_hToolStrip";
			this.m_hToolStrip.Size = new System.Drawing.Size( 300 , 25 );
			this.m_hToolStrip.Stretch = true;
			this.m_hToolStrip.TabIndex = 0;
			// 
			// m_hToolStripBtnSend
			// 
			this.m_hToolStripBtnSend.Image = ((System.Drawing.Image)(resources.GetObject( "m_hToolStripBtnSend.Image" )));
			this.m_hToolStripBtnSend.ImageTransparentColor = System.Drawing.Color.Yellow;
			this.m_hToolStripBtnSend.Name = "m_hToolStripBtnSend";
			this.m_hToolStripBtnSend.Size = new System.Drawing.Size( 49 , 22 );
			this.m_hToolStripBtnSend.Text = "送信";
			this.m_hToolStripBtnSend.Visible = false;
			this.m_hToolStripBtnSend.Click += new System.EventHandler( this.OnToolSendClick );
			// 
			// m_hToolStripBtnReSend
			// 
			this.m_hToolStripBtnReSend.Enabled = false;
			this.m_hToolStripBtnReSend.Image = ((System.Drawing.Image)(resources.GetObject( "m_hToolStripBtnReSend.Image" )));
			this.m_hToolStripBtnReSend.ImageTransparentColor = System.Drawing.Color.Yellow;
			this.m_hToolStripBtnReSend.Name = "m_hToolStripBtnReSend";
			this.m_hToolStripBtnReSend.Size = new System.Drawing.Size( 49 , 22 );
			this.m_hToolStripBtnReSend.Text = "再送";
			this.m_hToolStripBtnReSend.Click += new System.EventHandler( this.OnToolReSendClick );
			// 
			// m_hToolStripBtnTest
			// 
			this.m_hToolStripBtnTest.Image = ((System.Drawing.Image)(resources.GetObject( "m_hToolStripBtnTest.Image" )));
			this.m_hToolStripBtnTest.ImageTransparentColor = System.Drawing.Color.Yellow;
			this.m_hToolStripBtnTest.Name = "m_hToolStripBtnTest";
			this.m_hToolStripBtnTest.Size = new System.Drawing.Size( 75 , 22 );
			this.m_hToolStripBtnTest.Text = "接続テスト";
			this.m_hToolStripBtnTest.Click += new System.EventHandler( this.OnToolConnectTestClick );
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			this.toolStripSeparator1.Size = new System.Drawing.Size( 6 , 25 );
			// 
			// m_hToolStripBtnStop
			// 
			this.m_hToolStripBtnStop.Enabled = false;
			this.m_hToolStripBtnStop.Image = ((System.Drawing.Image)(resources.GetObject( "m_hToolStripBtnStop.Image" )));
			this.m_hToolStripBtnStop.ImageTransparentColor = System.Drawing.Color.Red;
			this.m_hToolStripBtnStop.Name = "m_hToolStripBtnStop";
			this.m_hToolStripBtnStop.Size = new System.Drawing.Size( 49 , 22 );
			this.m_hToolStripBtnStop.Text = "中断";
			this.m_hToolStripBtnStop.Click += new System.EventHandler( this.OnToolStopClick );
			// 
			// m_hImageListIcon
			// 
			this.m_hImageListIcon.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject( "m_hImageListIcon.ImageStream" )));
			this.m_hImageListIcon.TransparentColor = System.Drawing.Color.Yellow;
			this.m_hImageListIcon.Images.SetKeyName( 0 , "iconExec.bmp" );
			this.m_hImageListIcon.Images.SetKeyName( 1 , "iconSuccess.bmp" );
			this.m_hImageListIcon.Images.SetKeyName( 2 , "iconFail.bmp" );
			this.m_hImageListIcon.Images.SetKeyName( 3 , "iconWarn.bmp" );
			// 
			// GSendResult
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF( 6F , 12F );
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size( 300 , 168 );
			this.Controls.Add( this.m_hToolStripContainer );
			this.Icon = ((System.Drawing.Icon)(resources.GetObject( "$this.Icon" )));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "GSendResult";
			this.ShowInTaskbar = false;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "GSendResult";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler( this.OnFormClosing );
			this.Load += new System.EventHandler( this.OnLoadForm );
			this.m_hListContextMenu.ResumeLayout( false );
			this.m_hToolStripContainer.BottomToolStripPanel.ResumeLayout( false );
			this.m_hToolStripContainer.BottomToolStripPanel.PerformLayout();
			this.m_hToolStripContainer.ContentPanel.ResumeLayout( false );
			this.m_hToolStripContainer.TopToolStripPanel.ResumeLayout( false );
			this.m_hToolStripContainer.TopToolStripPanel.PerformLayout();
			this.m_hToolStripContainer.ResumeLayout( false );
			this.m_hToolStripContainer.PerformLayout();
			this.m_hStatusStrip.ResumeLayout( false );
			this.m_hStatusStrip.PerformLayout();
			this.m_hToolStrip.ResumeLayout( false );
			this.m_hToolStrip.PerformLayout();
			this.ResumeLayout( false );

		}

		private void OnLoadForm( object sender , System.EventArgs e )
		{
			for( int ii = 0 ; ii < m_hAddresses.Length ; ii++ )
			{
				// The row image is the address's SendDefault: 0 primary, 1 secondary, 2 mail, as
				// keyed in m_hImageList.
				this.AddSendList( m_hAddresses[ii].SendDefault , m_hAddresses[ii].Name );
				// -1 leaves the status icon blank until a result arrives.
				m_hArrayImageIndex[ii] = -1;
			}

			if( !m_bTestOnly )
			{
				this.Text							= "送信";
				m_hToolStripBtnSend.Enabled			= false;
				m_hToolStripBtnTest.Enabled			= false;
				m_hToolStripBtnStop.Enabled			= true;
				m_hToolStripBtnReSend.Enabled		= false;
				m_hListResult.Enabled				= false;
				m_bStop								= false;

				GMessageSender	hSender = new GMessageSender();
				hSender.Send( m_hAddresses , m_nWidth , m_nHeight , m_sBody , m_sPluginName , m_nBodyType , m_hArrayAttach , m_bSecret , m_hForm , this , null );
				// Closing stays blocked from here until SendEnd sets m_bCanClose again.
				m_bCanClose							= false;
			}
			else
			{
				// Test mode has no message to send, so re-send is hidden.
				m_hToolStripBtnReSend.Visible		= false;
				this.Text							= "接続テスト";
			}
		}

		private void OnListDrawItem( object sender , System.Windows.Forms.DrawListViewItemEventArgs e )
		{
			// Only selected rows get a background here. All cell content is drawn in
			// OnListDrawSubItem.
			if( ( e.State & ListViewItemStates.Selected ) == ListViewItemStates.Selected )
			{
				using( System.Drawing.Brush brush = new System.Drawing.SolidBrush( System.Drawing.Color.FromArgb( 175 , 196 , 248 ) ) )
				{
					e.Graphics.FillRectangle( brush , e.Bounds );
				}
			}
		}

		private void OnListDrawSubItem( object sender , System.Windows.Forms.DrawListViewSubItemEventArgs e )
		{
			if( e.ColumnIndex == 0 )
			{
				if( m_hArrayImageIndex[e.ItemIndex] >= 0 )
				{
					// The ImageList indexer hands back a new bitmap on each access, so each one is
					// disposed after drawing.
					using( Image hIcon = m_hImageListIcon.Images[ m_hArrayImageIndex[e.ItemIndex] ] )
					{
						e.Graphics.DrawImage( hIcon , e.Bounds.X , e.Bounds.Y );
					}
				}
			}
			else if( e.ColumnIndex == 1 )
			{
				if( e.Item.ImageIndex >= 0 )
				{
					using( Image hImage = m_hImageList.Images[ e.Item.ImageIndex ] )
					{
						e.Graphics.DrawImage(	hImage ,
											e.Bounds.X ,
											e.Bounds.Y
						);
					}
				}

				System.Drawing.Color    color	= this.m_hListResult.ForeColor;

				using( SolidBrush hBrush = new SolidBrush( color ) )
				{
					// The 20-pixel offset keeps the name clear of the address-kind image drawn at
					// the left of the cell.
					e.Graphics.DrawString(	e.Item.SubItems[1].Text ,
										this.m_hListResult.Font ,
										hBrush ,
										e.Bounds.X + 20 ,
										e.Bounds.Y + 2
								);
				}
			}
			else
			{
				// The status column keeps the default text drawing.
				e.DrawText();
			}
		}

		private void OnListDrawColumnHead( object sender , System.Windows.Forms.DrawListViewColumnHeaderEventArgs e )
		{
			e.DrawBackground();
			e.DrawText();
		}

		private void OnFormClosing( object sender , System.Windows.Forms.FormClosingEventArgs e )
		{
			// Refuses to close while a send or connection test is running.
			e.Cancel	= !m_bCanClose;
		}

		private void OnToolSendClick( object sender , System.EventArgs e )
		{
		}

		private void OnToolStopClick( object sender , System.EventArgs e )
		{
			// This only raises the flag that IsStop reports. SendEnd and each new run reset it.
			m_bStop = true;
		}

		private void OnListMouseDown( object sender , System.Windows.Forms.MouseEventArgs e )
		{
			// Remembers the row under the mouse for the context menu. It is null on empty space.
			m_hDownItem = this.m_hListResult.GetItemAt( e.X , e.Y );
		}

		private void OnContextMenuOpening( object sender , System.ComponentModel.CancelEventArgs e )
		{
			// With no row under the mouse, every item is disabled, so the click handlers never see
			// a null m_hDownItem.
			if( m_hDownItem == null )
			{
				m_hPrimaryToolStripMenuItem.Text	= "プライマリ";
				m_hSecondaryToolStripMenuItem.Text	= "セカンダリ";
				m_hMailAddressToolStripMenuItem.Text = "メールアドレス";

				m_hPrimaryToolStripMenuItem.Enabled		= false;
				m_hSecondaryToolStripMenuItem.Enabled	= false;
				m_hMailAddressToolStripMenuItem.Enabled	= false;

				m_hPrimaryToolStripMenuItem.Checked		= false;
				m_hSecondaryToolStripMenuItem.Checked	= false;
				m_hMailAddressToolStripMenuItem.Checked	= false;
			}
			else
			{
				// The row index equals the address index, as the rows were added in order.
				GMessageLib.GAddress addr	= m_hAddresses[ m_hDownItem.Index ];

				if( addr.IPPrimary != "" )
				{
					m_hPrimaryToolStripMenuItem.Enabled		= true;
					m_hPrimaryToolStripMenuItem.Text		= "プライマリ(" + addr.IPPrimary + ")";
				}
				else
				{
					m_hPrimaryToolStripMenuItem.Enabled		= false;
					m_hPrimaryToolStripMenuItem.Text		= "プライマリ";
				}

				if( addr.IPSecondary != "" )
				{
					m_hSecondaryToolStripMenuItem.Enabled	= true;
					m_hSecondaryToolStripMenuItem.Text		= "セカンダリ(" + addr.IPSecondary + ")";
				}
				else
				{
					m_hSecondaryToolStripMenuItem.Enabled	= false;
					m_hSecondaryToolStripMenuItem.Text		= "セカンダリ";
				}

				if( addr.EmailAddress != "" )
				{
					m_hMailAddressToolStripMenuItem.Enabled	= true;
					m_hMailAddressToolStripMenuItem.Text	= "メールアドレス(" + addr.EmailAddress + ")";
				}
				else
				{
					m_hMailAddressToolStripMenuItem.Enabled	= false;
					m_hMailAddressToolStripMenuItem.Text	= "メールアドレス";
				}

				// The check mark follows SendDefault. An unknown value checks nothing.
				switch( addr.SendDefault )
				{
				case 0:
					m_hPrimaryToolStripMenuItem.Checked		= true;
					m_hSecondaryToolStripMenuItem.Checked	= false;
					m_hMailAddressToolStripMenuItem.Checked	= false;
					break;
				case 1:
					m_hPrimaryToolStripMenuItem.Checked		= false;
					m_hSecondaryToolStripMenuItem.Checked	= true;
					m_hMailAddressToolStripMenuItem.Checked	= false;
					break;
				case 2:
					m_hPrimaryToolStripMenuItem.Checked		= false;
					m_hSecondaryToolStripMenuItem.Checked	= false;
					m_hMailAddressToolStripMenuItem.Checked	= true;
					break;
				default:
					m_hPrimaryToolStripMenuItem.Checked		= false;
					m_hSecondaryToolStripMenuItem.Checked	= false;
					m_hMailAddressToolStripMenuItem.Checked	= false;
					break;
				}
			}
		}

		private void OnContextPrimaryClick( object sender , System.EventArgs e )
		{
			if( m_hAddresses[m_hDownItem.Index].SendDefault != 0 )
			{
				m_hAddresses[m_hDownItem.Index].SendDefault	= 0;
				// The row image is kept equal to SendDefault, matching how OnLoadForm set it.
				m_hDownItem.ImageIndex						= 0;
				m_hListResult.Invalidate();
			}
		}

		private void OnContextSecondaryClick( object sender , System.EventArgs e )
		{
			if( m_hAddresses[m_hDownItem.Index].SendDefault != 1 )
			{
				m_hAddresses[m_hDownItem.Index].SendDefault = 1;
				m_hDownItem.ImageIndex						= 1;
				m_hListResult.Invalidate();
			}
		}

		private void OnContextMailAddressClick( object sender , System.EventArgs e )
		{
			if( m_hAddresses[m_hDownItem.Index].SendDefault != 2 )
			{
				m_hAddresses[m_hDownItem.Index].SendDefault	= 2;
				m_hDownItem.ImageIndex						= 2;
				m_hListResult.Invalidate();
			}
		}

		private void OnToolReSendClick( object sender , System.EventArgs e )
		{
			System.Windows.Forms.ListView.SelectedIndexCollection	indexes	= m_hListResult.SelectedIndices;

			if( ( indexes != null ) && ( indexes.Count > 0 ) )
			{
				GMessageLib.GAddressCollection	addresses	= new GMessageLib.GAddressCollection();
				string	sSendTo	= "";
				foreach( int index in indexes )
				{
					addresses.AddAddress( m_hAddresses[index] );
					if( sSendTo != "" )
					{
						sSendTo = sSendTo + "、";
					}
					sSendTo = sSendTo + m_hAddresses[index].Name;
				}
				string sAddr = "";
				// Every name in the list is gathered, because recipients see the whole list as
				// addressees even when only some are re-sent to.
				for( int ii = 0 ; ii < m_hAddresses.Length ; ii++ )
				{
					if( sAddr != "" )
					{
						sAddr = sAddr + "、";
					}
					sAddr = sAddr + m_hAddresses[ii].Name;
				}
				// Any answer other than No goes ahead.
				if( MessageBox.Show( sSendTo + "さんにメッセージを送ります。\r\n送信先には" + sAddr + "さん宛と表示されます。\r\nよろしかったですか？" , "Genius Messenger" , MessageBoxButtons.YesNo , MessageBoxIcon.Question ) != DialogResult.No )
				{
					m_hToolStripBtnSend.Enabled		= false;
					m_hToolStripBtnTest.Enabled		= false;
					m_hToolStripBtnStop.Enabled		= true;
					m_hToolStripBtnReSend.Enabled	= false;
					m_hListResult.Enabled			= false;
					m_bStop							= false;

					m_hListResult.Focus();

					int[] arrayIndex = new int[ indexes.Count ];

					for( int ii = 0 ; ii < arrayIndex.Length ; ii++ )
					{
						arrayIndex[ii] = indexes[ii];
					}

					GMessageSender	hSender = new GMessageSender();

					// Send gets the full address list plus the selected row indices, so only those
					// rows are sent to.
					hSender.Send( m_hAddresses , m_nWidth , m_nHeight , m_sBody , m_sPluginName , m_nBodyType , m_hArrayAttach , m_bSecret , m_hForm , this , arrayIndex );
					m_bCanClose						= false;
				}
			}
			else
			{
				MessageBox.Show( "再送信先を指定してください。" , "Genius Messenger" , MessageBoxButtons.OK , MessageBoxIcon.Information );
			}
		}

		private void OnToolConnectTestClick( object sender , System.EventArgs e )
		{
			System.Windows.Forms.ListView.SelectedIndexCollection	indexes	= m_hListResult.SelectedIndices;
			if( ( indexes != null ) && ( indexes.Count > 0 ) )
			{
				m_hToolStripBtnSend.Enabled			= false;
				m_hToolStripBtnTest.Enabled			= false;
				m_hToolStripBtnStop.Enabled			= true;
				m_hToolStripBtnReSend.Enabled		= false;
				m_hListResult.Enabled				= false;
				m_bStop								= false;

				m_hListResult.Focus();

				// The live selection is copied into a plain index array for the sender.
				int[] arrayIndex = new int[ indexes.Count ];

				for( int ii = 0 ; ii < arrayIndex.Length ; ii++ )
				{
					arrayIndex[ii] = indexes[ii];
				}

				GMessageSender	hSender = new GMessageSender();
				hSender.ConnectTest( m_hAddresses , m_hForm , this , arrayIndex );
				m_bCanClose							= false;
			}
			else
			{
				MessageBox.Show( "接続テストするアドレスを選択してください。" , "Genius Messenger" , MessageBoxButtons.OK , MessageBoxIcon.Information );
			}
		}
	}
}
