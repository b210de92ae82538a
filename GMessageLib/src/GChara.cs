/*
 * Shows a small borderless, always-on-top character window that draws the FormImage image at its
 * top-left corner. Yellow is both the background and the transparency key, so only the image's
 * non-yellow pixels show. A context menu offers Talk, Back and Pre, and whether each is available
 * depends on Status. A click calls CharaContextSelect with a code: 0 or 1 from Talk depending on
 * status, 2 from Back, 3 from Pre. Dragging with the left button moves the window, since it has no
 * title bar.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;

namespace GMessageLib
{
    public partial class GChara : Form
    {
        /// <summary>
        /// Callers must assign this delegate before the menu is used, because every click handler
        /// invokes it directly.
        /// </summary>
        public delegate void CharaContextMenuSelectHandler(int nType);

        public CharaContextMenuSelectHandler CharaContextSelect;

        //ドラッグ移動用
        private ValueType m_hPointMouse;

        //フォーム イメージ
        private Image m_hImage = null;

        //状態
        private uint m_nStatus = 0;

        // メニュー用
        private int m_nBodyType = 0;

        /// <summary>
        /// OnContextMenuOpening recomputes which of the three items are enabled each time the menu
        /// opens. The separator only sets Pre apart from the other two.
        /// </summary>
        private System.Windows.Forms.ContextMenuStrip m_hCharaContextMenu;
        private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuTalk;
        private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuBack;
        private System.Windows.Forms.ToolStripSeparator m_hToolStripSeparator1;
        private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuPre;
        private System.ComponentModel.IContainer components;

        //コンストラクタ

        public GChara()
        {
            // If building the controls fails, the components created so far are disposed before
            // the exception is rethrown to the caller.
            try
            {

            InitializeComponent();
            }
            catch (Exception)
            {
                    Dispose(true);

                throw;
            }
        }


        public Image FormImage
        {
            get { return m_hImage; }
            set { m_hImage = value; }
        }

        public uint Status
        {
            get { return m_nStatus; }
            set { m_nStatus = value; }
        }

        /// <summary>
        /// Only whether the value is zero matters here. In status 6, a zero body type keeps Pre
        /// disabled. Values above Int32.MaxValue wrap to negative numbers but stay non-zero.
        /// </summary>
        public uint BodyType
        {
            set { m_nBodyType = (Int32)value; }
        }

        protected override System.Windows.Forms.CreateParams CreateParams
        {
            get
            {
                CreateParams cp = base.CreateParams;
                cp.ExStyle |= 0x00000008;     // WS_EX_TOPMOST
                cp.ExStyle |= 0x00000080;     // WS_EX_TOOLWINDOW = タスクバーに表示しない
                return cp;
            }
        }

        /// <summary>
        /// Only the image is painted, from (0,0) at its own size, and any part beyond the client
        /// area is clipped. With no image, the window shows only its yellow background, which the
        /// transparency key makes see-through.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            Image image = m_hImage;

            if (image != null)
                e.Graphics.DrawImage(image, 0, 0);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }


        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.m_hCharaContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.m_hToolStripMenuTalk = new System.Windows.Forms.ToolStripMenuItem();
            this.m_hToolStripMenuBack = new System.Windows.Forms.ToolStripMenuItem();
            this.m_hToolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.m_hToolStripMenuPre = new System.Windows.Forms.ToolStripMenuItem();
            this.m_hCharaContextMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_hCharaContextMenu
            // 
            this.m_hCharaContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.m_hToolStripMenuTalk,
            this.m_hToolStripMenuBack,
            this.m_hToolStripSeparator1,
            this.m_hToolStripMenuPre});
            this.m_hCharaContextMenu.Name = "m_hCharaContextMenu";
            this.m_hCharaContextMenu.ShowImageMargin = false;
            this.m_hCharaContextMenu.Size = new System.Drawing.Size(128, 98);
            this.m_hCharaContextMenu.Opening += new System.ComponentModel.CancelEventHandler(this.OnContextMenuOpening);
            // 
            // m_hToolStripMenuTalk
            // 
            this.m_hToolStripMenuTalk.Name = "m_hToolStripMenuTalk";
            this.m_hToolStripMenuTalk.Size = new System.Drawing.Size(127, 22);
            this.m_hToolStripMenuTalk.Text = "話せ(&T)";
            this.m_hToolStripMenuTalk.Click += new System.EventHandler(this.OnContextTalkClick);
            // 
            // m_hToolStripMenuBack
            // 
            this.m_hToolStripMenuBack.Name = "m_hToolStripMenuBack";
            this.m_hToolStripMenuBack.Size = new System.Drawing.Size(127, 22);
            this.m_hToolStripMenuBack.Text = "帰れ(&B)";
            this.m_hToolStripMenuBack.Click += new System.EventHandler(this.OnContextBackClick);
            // 
            // m_hToolStripSeparator1
            // 
            this.m_hToolStripSeparator1.Name = "m_hToolStripSeparator1";
            this.m_hToolStripSeparator1.Size = new System.Drawing.Size(124, 6);
            // 
            // m_hToolStripMenuPre
            // 
            this.m_hToolStripMenuPre.Name = "m_hToolStripMenuPre";
            this.m_hToolStripMenuPre.Size = new System.Drawing.Size(127, 22);
            this.m_hToolStripMenuPre.Text = "引用(&P)";
            this.m_hToolStripMenuPre.Click += new System.EventHandler(this.OnContextPreClick);
            // 
            // GChara
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Yellow;
            this.ClientSize = new System.Drawing.Size(32, 32);
            this.ContextMenuStrip = this.m_hCharaContextMenu;
            this.ControlBox = false;
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            this.MinimumSize = new System.Drawing.Size(32, 32);
            this.Name = "GChara";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.TopMost = true;
            this.TransparencyKey = System.Drawing.Color.Yellow;
            this.MouseMove += new System.Windows.Forms.MouseEventHandler(this.OnMouseMove);
            this.MouseDown += new System.Windows.Forms.MouseEventHandler(this.OnMouseDown);
            this.m_hCharaContextMenu.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        /// <summary>
        /// Status 5 enables Talk and Back and gives Talk its first label. Status 6 enables both and
        /// switches Talk to its second label. Statuses 13 and 14 enable only Back, and any other
        /// status disables all three. Pre can be enabled only in status 6.
        /// </summary>
        private void OnContextMenuOpening(object sender, System.ComponentModel.CancelEventArgs e) {
            switch (m_nStatus) {
                case 5: {
                        m_hToolStripMenuTalk.Enabled  = true;
                        m_hToolStripMenuBack.Enabled = true;
                        m_hToolStripMenuPre.Enabled   = false;
                        m_hToolStripMenuTalk.Text = "話せ(&T)";
                        break;
                    }
                case 6: {
                        m_hToolStripMenuTalk.Enabled = true;
                        m_hToolStripMenuBack.Enabled = true;
                        m_hToolStripMenuTalk.Text = "黙れ(&T)";

                        // With a non-zero body type, Pre is enabled only if a process with the
                        // name given here is running and its first match has a non-zero main
                        // window handle. All returned Process objects are disposed afterwards,
                        // whichever branch ran.
                        if (m_nBodyType != 0) {
                            IntPtr hMainWindowHWND;
                            Process[] p = Process.GetProcessesByName("GMessenger");

                            if (p.Length > 0) {
                                hMainWindowHWND = p[0].MainWindowHandle;

                                if (hMainWindowHWND.ToInt32() != 0) {
                                    m_hToolStripMenuPre.Enabled = true;
                                } else {
                                    m_hToolStripMenuPre.Enabled = false;
                                }
                            } else {
                                m_hToolStripMenuPre.Enabled = false;
                            }
                            foreach (Process hProcess in p) {
                                hProcess.Dispose();
                            }
                        } else {
                            m_hToolStripMenuPre.Enabled = false;
                        }
                        break;
                    }
                case 13:
                case 14: {
                        m_hToolStripMenuTalk.Enabled  = false;
                        m_hToolStripMenuBack.Enabled = true;
                        m_hToolStripMenuPre.Enabled   = false;
                        break;
                    }
                default: {
                        m_hToolStripMenuTalk.Enabled  = false;
                        m_hToolStripMenuBack.Enabled = false;
                        m_hToolStripMenuPre.Enabled   = false;
                        break;
                    }
            }
        }

        /// <summary>
        /// Talk reports 0 in status 5 and 1 in status 6. In any other status the click does
        /// nothing, and the opening handler disables Talk there anyway.
        /// </summary>
        private void OnContextTalkClick(object sender, EventArgs e) {
            switch (m_nStatus) {
                case 5: {
                        CharaContextSelect(0);
                        break;
                    }
                case 6: {
                        CharaContextSelect(1);
                        break;
                    }
            }
        }

        /// <summary>
        /// Back always reports 2. The opening handler enables it only for statuses 5, 6, 13 and 14.
        /// </summary>
        private void OnContextBackClick(object sender, EventArgs e) {
            CharaContextSelect(2);
        }

        private void OnContextPreClick(object sender, EventArgs e) {
            CharaContextSelect(3);
        }

        /// <summary>
        /// 枠なしウィンドウを左ボタンでドラッグして動かす
        /// </summary>
        private void OnMouseDown(object sender, MouseEventArgs e) {
            // Stores the grab point, in client coordinates, that OnMouseMove uses.
            if (e.Button == MouseButtons.Left) {
                m_hPointMouse = new Point(e.X, e.Y);
            }
        }

        /// <summary>
        /// While the left button is held, shifts the window so the grab point stays under the
        /// cursor. For example, a press at (5,8) followed by a move to (12,8) moves the window 7
        /// pixels right. Nothing moves until a left press has set the grab point, because the field
        /// starts out null.
        /// </summary>
        private void OnMouseMove(object sender, MouseEventArgs e) {
            if (e.Button == MouseButtons.Left && m_hPointMouse != null) {
                Point hPoint = (Point)m_hPointMouse;
                this.Location = new Point(this.Left + e.X - hPoint.X, this.Top + e.Y - hPoint.Y);
            }
        }
    }
}
