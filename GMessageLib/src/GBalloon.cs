/*
 * Shows a message in a borderless, always-on-top window drawn as a speech balloon, with a
 * GMsgEditHome control inside it that holds the header, body and attachments. Yellow is both the
 * form's background and its transparency key, so only what OnPaint draws in white and black stays
 * visible: a rounded frame with a pointer at the bottom centre. OnResize keeps the hosted control
 * inside that frame. The public setters forward to the control, so the balloon holds no message
 * state of its own.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace GMessageLib
{
public class GBalloon : Form
{
    private GMsgEditHome m_hMsgEditHome = null;
    private System.ComponentModel.IContainer components = null;

    /// <summary>
    /// Maps the three send message IDs to their read-only body types. Any other value is cast
    /// straight to GMsgEditBodyType, so callers may also pass a body type value directly.
    /// </summary>
    public GBalloon(int p_nBodyType) {
        InitializeComponent();
        // Draws the hand-painted frame off-screen and in a single WM_PAINT pass.
        this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

        GMsgEditHome.GMsgEditBodyType hEditBodyType;
        switch (p_nBodyType) {
            case (int)GMessage.MessageID.SENDHTML: hEditBodyType = GMsgEditHome.GMsgEditBodyType.HtmlNoEdit; break;
            case (int)GMessage.MessageID.SENDTEXT: hEditBodyType = GMsgEditHome.GMsgEditBodyType.TextNoEdit; break;
            case (int)GMessage.MessageID.SENDRICHTEXT: hEditBodyType = GMsgEditHome.GMsgEditBodyType.RichNoEdit; break;
            default:
                hEditBodyType = (GMsgEditHome.GMsgEditBodyType)p_nBodyType;
                break;
        }
        m_hMsgEditHome = new GMsgEditHome(hEditBodyType);
        m_hMsgEditHome.BorderStyle = BorderStyle.None;

        // As a child control it is disposed along with the form, which is why Dispose only handles
        // components.
        this.Controls.Add(m_hMsgEditHome);
        // Lay the control out for the default size too; a later resize lays it out again.
        OnResize(this, EventArgs.Empty);
    }

    public void SetHeader(string sHeader) {
        m_hMsgEditHome.SetHeader(sHeader);
    }

    public void SetBody(string sBody) {
        m_hMsgEditHome.SetBody(sBody);
    }

    public bool SetAttach(string p_sAttachDir, int p_nSendRecv) {
        return m_hMsgEditHome.SetAttach(p_sAttachDir, p_nSendRecv);
    }

    public void AddBody() {
        m_hMsgEditHome.AddRichBody();
    }

    public void RemoveBody() {
        m_hMsgEditHome.RemoveRichBody();
    }

    public GMsgEditHome MsgEditHome {
        get { return m_hMsgEditHome; }
    }

    protected override void Dispose(bool disposing) {
        if (disposing && components != null) {
            components.Dispose();
        }
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        this.SuspendLayout();
        // 
        // GBalloon
        // 
        this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
        this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        this.BackColor = System.Drawing.Color.Yellow;
        this.ClientSize = new System.Drawing.Size(315, 223);
        this.ControlBox = false;
        this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
        this.Name = "GBalloon";
        this.ShowInTaskbar = false;
        this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
        this.TopMost = true;
        this.TransparencyKey = System.Drawing.Color.Yellow;
        this.Paint += new System.Windows.Forms.PaintEventHandler(this.OnPaint);
        this.Resize += new System.EventHandler(this.OnResize);
        this.ResumeLayout(false);

    }
    /// <summary>
    /// Builds the white frame from four strips and four corner quarter-pies, then outlines it with
    /// 2-pixel black lines and arcs. The interior is left unpainted, so it stays yellow, and
    /// therefore transparent, wherever the hosted control does not cover it. The body ends at
    /// Height-11, and the last ten rows hold the pointer.
    /// </summary>
    private void OnPaint(object sender, PaintEventArgs e) {
        Rectangle r = this.ClientRectangle;
        Pen pen = new Pen(Color.Black, 2);
        Brush brush= new SolidBrush(Color.White);

        e.Graphics.FillRectangle(brush, 10, 2, r.Width - 20, 8);
        e.Graphics.FillRectangle(brush, 10, r.Height - 20, r.Width - 20, 8);
        e.Graphics.FillRectangle(brush, 2, 10, 8, r.Height - 30);
        e.Graphics.FillRectangle(brush, r.Width - 10, 10, 7, r.Height - 30);

        e.Graphics.FillPie(brush, 0, 0, 20, 20, 180, 90);
        e.Graphics.FillPie(brush, r.Width - 22, 0, 20, 20, 270, 90);
        e.Graphics.FillPie(brush, 0, r.Height - 31, 20, 20, 90, 90);
        e.Graphics.FillPie(brush, r.Width - 22, r.Height - 31, 20, 20, 0, 90);

        e.Graphics.DrawLine(pen, 10, 1, r.Width - 10, 1);
        e.Graphics.DrawLine(pen, 10, r.Height - 11, r.Width - 10, r.Height - 11);
        e.Graphics.DrawLine(pen, 1, 10, 1, r.Height - 20);
        e.Graphics.DrawLine(pen, r.Width - 2, 10, r.Width - 2, r.Height - 20);

        e.Graphics.DrawArc(pen, 0, 0, 20, 20, 180, 90);
        e.Graphics.DrawArc(pen, r.Width - 22, 0, 20, 20, 270, 90);
        e.Graphics.DrawArc(pen, 0, r.Height - 31, 20, 20, 90, 90);
        e.Graphics.DrawArc(pen, r.Width - 22, r.Height - 31, 20, 20, 0, 90);

        // The pointer is a white right triangle hanging below the bottom edge at the horizontal
        // centre. For the default 315x223 client area its corners are (148,211), (157,211) and
        // (157,221), and the two black lines then draw its slanted and vertical sides.
        Point[] pts = new Point[3];
        pts[0] = new Point(r.Width / 2 - 9, r.Bottom - 12);
        pts[1] = new Point(r.Width / 2 , r.Bottom - 12);
        pts[2] = new Point(r.Width / 2, r.Bottom - 2);
        e.Graphics.FillPolygon(brush, pts);

        e.Graphics.DrawLine(pen, r.Width / 2 - 10, r.Bottom - 12, r.Width / 2, r.Bottom - 2);
        e.Graphics.DrawLine(pen, r.Width / 2, r.Bottom - 12, r.Width / 2, r.Bottom - 2);
        pen.Dispose();
        brush.Dispose();
    }

    /// <summary>
    /// Insets the control by 10 pixels on the left, top and right and by 20 on the bottom. At
    /// 315x223 it sits at (10,10) with size 295x193 and ends at y=203, exactly where the white
    /// bottom strip starts. The null check skips layout while the control does not exist yet.
    /// </summary>
    private void OnResize(object sender, EventArgs e) {
        if (m_hMsgEditHome != null) {
            Rectangle r = this.ClientRectangle;
            m_hMsgEditHome.Left = 10;
            m_hMsgEditHome.Top = 10;
            m_hMsgEditHome.Width = r.Width - 20;
            m_hMsgEditHome.Height = r.Height - 30;
        }
    }

}
}
