/*
 * Shows ascii-art files kept per user under Data\<user name>\AA beside the executable, in three
 * subfolders: Text, Rich and Html. Each folder has a list box and a read-only preview, and only
 * the pair matching the current message body type is visible. Selecting an entry reads the file
 * through GetAA into the preview. Double-clicking raises AsciiDoubleClick with the preview's
 * content. The edit button opens a GAsciiArtList dialog and, after OK, reloads all three lists and
 * restores each selection by name. GetAA and ReloadList are static and build the same folder path,
 * so the layout must stay in step between them.
 */
using Microsoft.VisualC;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Text;
using System.Windows.Forms;
using GMessageLib;

namespace GMessenger {

    public class GAsciiArtPanel : UserControl {
      // Events
      public delegate void AsciiDoubleClickHandler(string sName);
      /// <summary>
      /// Both accessors carry MethodImplOptions.Synchronized, which locks on this instance, so
      /// concurrent subscribe and unsubscribe calls cannot lose a handler from the combined
      /// delegate in ev.
      /// </summary>
      public virtual event AsciiDoubleClickHandler AsciiDoubleClick {
         [MethodImpl(MethodImplOptions.Synchronized)]
         add { this.ev = (AsciiDoubleClickHandler) Delegate.Combine(this.ev, value); }
         [MethodImpl(MethodImplOptions.Synchronized)]
         remove { this.ev = (AsciiDoubleClickHandler) Delegate.Remove(this.ev, value); }
      }[SpecialName]
      protected virtual void raise_AsciiDoubleClick(string p_sAA) {
         // The local copy keeps a handler removed between the null check and the call from turning
         // the invoke into a null dereference.
         AsciiDoubleClickHandler handler = this.ev;
         if (handler != null) {
            handler.Invoke(p_sAA);
         }
      }
      // Fields
      private ToolStrip m_hToolStrip;
      private SplitContainer m_hSplitContainer;
      private ListBox m_hAAList;
      private TextBox m_hPreviewText;
      private ListBox m_hAARichList;
      private RichTextBox m_hPreviewRichText;
      private ListBox m_hAAHtmlList;
      private TextBox m_hPreviewHtmlText;
      private ToolStripButton m_hToolStripBtnEdit;
      /// <summary>
      /// Selects the list set: 0 is Text, 1 is Rich and 2 is Html, matching the cases in
      /// ChangedTab. It starts at 0 because InitializeComponent leaves only the Text list and
      /// preview visible.
      /// </summary>
      private int m_nType;
      private Container components;
      private AsciiDoubleClickHandler ev;

      // Methods
      public GAsciiArtPanel() {
         // If construction throws before the end of the try block, the finally disposes the base
         // control so the half-built window handle and children are released.
         bool bInitialized = false;
         try {
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            this.InitializeComponent();
            this.m_nType = 0;
            // All three lists are filled up front, so ChangedTab only switches visibility and
            // never touches the disk.
            this.ReloadTextList();
            this.ReloadRichList();
            this.ReloadHtmlList();
            bInitialized = true;
         }
         finally {
            if (!bInitialized) {
               base.Dispose(true);
            }
         }
      }

      /// <summary>
      /// Exactly one list and its matching preview are made visible, and m_nType records which one.
      /// The editor opened from the tool strip receives that value. Plain-text bodies map to the
      /// Text list (0), simple HTML bodies to the Html list (2) and rich text to the Rich list (1).
      /// Any other body type changes nothing.
      /// </summary>
      public void ChangedTab(GMsgEditHome.GMsgEditBodyType p_nType) {
         switch (p_nType) {
            case GMsgEditHome.GMsgEditBodyType.EBT_SIMPLE_HTML:
            case GMsgEditHome.GMsgEditBodyType.EBT_SIMPLE_HTML_NOIMG:
               this.m_hPreviewHtmlText.Visible = true;
               this.m_hAAHtmlList.Visible = true;
               this.m_hPreviewText.Visible = false;
               this.m_hAAList.Visible = false;
               this.m_hPreviewRichText.Visible = false;
               this.m_hAARichList.Visible = false;
               this.m_nType = 2;
               return;

            case GMsgEditHome.GMsgEditBodyType.EBT_TEXT:
            case GMsgEditHome.GMsgEditBodyType.EBT_TEXT_NOIMG:
               this.m_hPreviewText.Visible = true;
               this.m_hAAList.Visible = true;
               this.m_hPreviewRichText.Visible = false;
               this.m_hAARichList.Visible = false;
               this.m_hPreviewHtmlText.Visible = false;
               this.m_hAAHtmlList.Visible = false;
               this.m_nType = 0;
               return;

            case GMsgEditHome.GMsgEditBodyType.EBT_RICHTEXT:
            case GMsgEditHome.GMsgEditBodyType.EBT_RICHTEXT_NOIMG:
               this.m_hPreviewRichText.Visible = true;
               this.m_hAARichList.Visible = true;
               this.m_hPreviewText.Visible = false;
               this.m_hAAList.Visible = false;
               this.m_hPreviewHtmlText.Visible = false;
               this.m_hAAHtmlList.Visible = false;
               this.m_nType = 1;
               return;
         }
      }

      /// <summary>
      /// Base disposal also releases the child controls added in InitializeComponent.
      /// </summary>
      protected override void Dispose(bool disposing) {
         if (disposing && (this.components != null)) {
            this.components.Dispose();
         }
         base.Dispose(disposing);
      }

      /// <summary>
      /// Returns null when nothing is selected or when reading fails, after logging the error. The
      /// file path is the executable folder plus Data, the user name, AA, p_sDir and the selected
      /// item's text, which ReloadList stores as a bare file name.
      /// </summary>
      public static string GetAA(ListBox p_hList, string p_sDir) {
         FileStream stream = null;
         GTrace.TraceDebug("GAsciiArtPanel::GetAA start", new object[0]);
         if (p_hList.SelectedIndex < 0) {
            return null;
         }
         string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Data\" + Environment.UserName + @"\AA\" + p_sDir + @"\";
         try {
            byte[] buffer;
            stream = new FileStream(path + p_hList.Items[p_hList.SelectedIndex], FileMode.Open);
            // The whole file is read into one buffer sized from its length, so content is decoded
            // in a single pass.
            buffer = new byte[(int) stream.Length];
            stream.Read(buffer, 0, (int) stream.Length);
            stream.Close();
            Encoding unicode = Encoding.Unicode;
            Encoding encoding2 = Encoding.GetEncoding(932);
            // A leading FF FE byte-order mark means UTF-16 little-endian, decoded from offset 2 to
            // skip the mark; for example, bytes FF FE 41 00 give "A". Anything else is decoded as
            // code page 932. A file shorter than two bytes throws on the index check and ends in
            // the catch, returning null.
            return (((buffer[0] == 0xff) && (buffer[1] == 0xfe)) ? unicode.GetString(buffer, 2, buffer.Length - 2) : encoding2.GetString(buffer));
         }
         catch (Exception exception) {
            GTrace.TraceError(0, "{0}", new object[] { exception.Message });
            return null;
         }
         finally {
            // On success the stream is already closed, so this Dispose matters on the exception
            // path.
            if (stream != null) {
               stream.Dispose();
            }
            GTrace.TraceDebug("GAsciiArtPanel::GetAA end", new object[0]);
         }
      }

      /// <summary>
      /// All three lists are docked to fill Panel1 and all three previews to fill Panel2, so they
      /// overlap, and the Visible flags alone decide which pair shows.
      /// </summary>
      private void InitializeComponent() {
         ComponentResourceManager resources = new ComponentResourceManager(typeof(GAsciiArtPanel));
         this.m_hToolStrip = new ToolStrip();
         this.m_hToolStripBtnEdit = new ToolStripButton();
         this.m_hSplitContainer = new SplitContainer();
         this.m_hAAHtmlList = new ListBox();
         this.m_hAARichList = new ListBox();
         this.m_hAAList = new ListBox();
         this.m_hPreviewHtmlText = new TextBox();
         this.m_hPreviewRichText = new RichTextBox();
         this.m_hPreviewText = new TextBox();
         this.m_hToolStrip.SuspendLayout();
         this.m_hSplitContainer.Panel1.SuspendLayout();
         this.m_hSplitContainer.Panel2.SuspendLayout();
         this.m_hSplitContainer.SuspendLayout();
         base.SuspendLayout();
         this.m_hToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.m_hToolStripBtnEdit });
         this.m_hToolStrip.Location = new Point(0, 0);
         this.m_hToolStrip.Name = "m_hToolStrip";
         this.m_hToolStrip.Size = new Size(150, 25);
         this.m_hToolStrip.TabIndex = 0;
         this.m_hToolStrip.Text = "toolStrip1";
         this.m_hToolStripBtnEdit.DisplayStyle = ToolStripItemDisplayStyle.Image;
         this.m_hToolStripBtnEdit.Image = (Image) resources.GetObject("m_hToolStripBtnEdit.Image");
         this.m_hToolStripBtnEdit.ImageTransparentColor = Color.Red;
         this.m_hToolStripBtnEdit.Name = "m_hToolStripBtnEdit";
         this.m_hToolStripBtnEdit.Size = new Size(23, 22);
         this.m_hToolStripBtnEdit.Text = "編集";
         this.m_hToolStripBtnEdit.Click += new EventHandler(this.OnToolStripBtnEditClick);
         this.m_hSplitContainer.Dock = DockStyle.Fill;
         this.m_hSplitContainer.Location = new Point(0, 25);
         this.m_hSplitContainer.Name = "m_hSplitContainer";
         this.m_hSplitContainer.Orientation = Orientation.Horizontal;
         this.m_hSplitContainer.Panel1.Controls.Add(this.m_hAAHtmlList);
         this.m_hSplitContainer.Panel1.Controls.Add(this.m_hAARichList);
         this.m_hSplitContainer.Panel1.Controls.Add(this.m_hAAList);
         this.m_hSplitContainer.Panel2.Controls.Add(this.m_hPreviewHtmlText);
         this.m_hSplitContainer.Panel2.Controls.Add(this.m_hPreviewRichText);
         this.m_hSplitContainer.Panel2.Controls.Add(this.m_hPreviewText);
         this.m_hSplitContainer.Size = new Size(150, 125);
         this.m_hSplitContainer.SplitterDistance = 62;
         this.m_hSplitContainer.TabIndex = 1;
         this.m_hAAHtmlList.BorderStyle = BorderStyle.None;
         this.m_hAAHtmlList.Dock = DockStyle.Fill;
         this.m_hAAHtmlList.DrawMode = DrawMode.OwnerDrawFixed;
         this.m_hAAHtmlList.FormattingEnabled = true;
         this.m_hAAHtmlList.IntegralHeight = false;
         this.m_hAAHtmlList.Location = new Point(0, 0);
         this.m_hAAHtmlList.Name = "m_hAAHtmlList";
         this.m_hAAHtmlList.Size = new Size(150, 62);
         this.m_hAAHtmlList.TabIndex = 2;
         this.m_hAAHtmlList.Visible = false;
         this.m_hAAHtmlList.DrawItem += new DrawItemEventHandler(this.OnHtmlListDrawItem);
         this.m_hAAHtmlList.DoubleClick += new EventHandler(this.OnHtmlListDoubleClick);
         this.m_hAAHtmlList.SelectedIndexChanged += new EventHandler(this.OnHtmlListSelectedIndexChanged);
         this.m_hAARichList.BorderStyle = BorderStyle.None;
         this.m_hAARichList.Dock = DockStyle.Fill;
         this.m_hAARichList.DrawMode = DrawMode.OwnerDrawFixed;
         this.m_hAARichList.FormattingEnabled = true;
         this.m_hAARichList.IntegralHeight = false;
         this.m_hAARichList.Location = new Point(0, 0);
         this.m_hAARichList.Name = "m_hAARichList";
         this.m_hAARichList.Size = new Size(150, 62);
         this.m_hAARichList.TabIndex = 1;
         this.m_hAARichList.Visible = false;
         this.m_hAARichList.DrawItem += new DrawItemEventHandler(this.OnRichListDrawItem);
         this.m_hAARichList.DoubleClick += new EventHandler(this.OnRichListDoubleClick);
         this.m_hAARichList.SelectedIndexChanged += new EventHandler(this.OnRichListSelectedIndexChanged);
         this.m_hAAList.BorderStyle = BorderStyle.None;
         this.m_hAAList.Dock = DockStyle.Fill;
         this.m_hAAList.DrawMode = DrawMode.OwnerDrawFixed;
         this.m_hAAList.FormattingEnabled = true;
         this.m_hAAList.IntegralHeight = false;
         this.m_hAAList.Location = new Point(0, 0);
         this.m_hAAList.Name = "m_hAAList";
         this.m_hAAList.Size = new Size(150, 62);
         this.m_hAAList.TabIndex = 0;
         this.m_hAAList.DrawItem += new DrawItemEventHandler(this.OnListDrawItem);
         this.m_hAAList.DoubleClick += new EventHandler(this.OnListDoubleClick);
         this.m_hAAList.SelectedIndexChanged += new EventHandler(this.OnListSelectedIndexChanged);
         this.m_hPreviewHtmlText.BackColor = SystemColors.Window;
         this.m_hPreviewHtmlText.BorderStyle = BorderStyle.None;
         this.m_hPreviewHtmlText.Dock = DockStyle.Fill;
         this.m_hPreviewHtmlText.Location = new Point(0, 0);
         this.m_hPreviewHtmlText.MaxLength = 0;
         this.m_hPreviewHtmlText.Multiline = true;
         this.m_hPreviewHtmlText.Name = "m_hPreviewHtmlText";
         this.m_hPreviewHtmlText.ReadOnly = true;
         this.m_hPreviewHtmlText.Size = new Size(150, 59);
         this.m_hPreviewHtmlText.TabIndex = 2;
         this.m_hPreviewHtmlText.Visible = false;
         this.m_hPreviewHtmlText.WordWrap = false;
         this.m_hPreviewRichText.BackColor = SystemColors.Window;
         this.m_hPreviewRichText.BorderStyle = BorderStyle.None;
         this.m_hPreviewRichText.Dock = DockStyle.Fill;
         this.m_hPreviewRichText.Location = new Point(0, 0);
         this.m_hPreviewRichText.Name = "m_hPreviewRichText";
         this.m_hPreviewRichText.ReadOnly = true;
         this.m_hPreviewRichText.ScrollBars = RichTextBoxScrollBars.None;
         this.m_hPreviewRichText.Size = new Size(150, 59);
         this.m_hPreviewRichText.TabIndex = 1;
         this.m_hPreviewRichText.Text = "";
         this.m_hPreviewRichText.Visible = false;
         this.m_hPreviewRichText.WordWrap = false;
         this.m_hPreviewText.BackColor = SystemColors.Window;
         this.m_hPreviewText.BorderStyle = BorderStyle.None;
         this.m_hPreviewText.Dock = DockStyle.Fill;
         this.m_hPreviewText.Location = new Point(0, 0);
         this.m_hPreviewText.MaxLength = 0;
         this.m_hPreviewText.Multiline = true;
         this.m_hPreviewText.Name = "m_hPreviewText";
         this.m_hPreviewText.ReadOnly = true;
         this.m_hPreviewText.Size = new Size(150, 59);
         this.m_hPreviewText.TabIndex = 0;
         this.m_hPreviewText.WordWrap = false;
         this.AutoScaleDimensions = new SizeF(6f, 12f);
         base.AutoScaleMode = AutoScaleMode.Font;
         base.Controls.Add(this.m_hSplitContainer);
         base.Controls.Add(this.m_hToolStrip);
         base.Name = "GAsciiArtPanel";
         this.m_hToolStrip.ResumeLayout(false);
         this.m_hToolStrip.PerformLayout();
         this.m_hSplitContainer.Panel1.ResumeLayout(false);
         this.m_hSplitContainer.Panel2.ResumeLayout(false);
         this.m_hSplitContainer.Panel2.PerformLayout();
         this.m_hSplitContainer.ResumeLayout(false);
         base.ResumeLayout(false);
         base.PerformLayout();
      }

      /// <summary>
      /// Sends the preview's text rather than re-reading the file, so it depends on
      /// SelectedIndexChanged having already loaded the selection.
      /// </summary>
      private void OnHtmlListDoubleClick(object sender, EventArgs e) {
         if (this.m_hAAHtmlList.SelectedIndex >= 0) {
            this.raise_AsciiDoubleClick(this.m_hPreviewHtmlText.Text);
         }
      }

      /// <summary>
      /// Selected rows get a fixed light blue (175, 196, 248) instead of the system highlight, and
      /// text is drawn 2 pixels in from the left. For an empty list e.Index is -1, so only the
      /// background and focus rectangle are painted.
      /// </summary>
      private void OnHtmlListDrawItem(object sender, DrawItemEventArgs e) {
         Brush hBackBrush;
         if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) {
            hBackBrush = new SolidBrush(Color.FromArgb(175, 196, 248));
         }
         else {
            hBackBrush = new SolidBrush(this.m_hAAHtmlList.BackColor);
         }
         e.Graphics.FillRectangle(hBackBrush, e.Bounds);
         hBackBrush.Dispose();
         if (e.Index >= 0) {
            Brush hTextBrush;
            hTextBrush = new SolidBrush(this.m_hAAHtmlList.ForeColor);
            Rectangle bounds =  e.Bounds;
            e.Graphics.DrawString(this.m_hAAHtmlList.Items[e.Index].ToString(), e.Font, hTextBrush, bounds.X + 2,bounds.Y);
            if (hTextBrush != null) {
               hTextBrush.Dispose();
            }
         }
         e.DrawFocusRectangle();
      }

      /// <summary>
      /// On a failed read the preview keeps its previous content, and the end trace is written only
      /// on success.
      /// </summary>
      private void OnHtmlListSelectedIndexChanged(object sender, EventArgs e) {
         GTrace.TraceDebug("GAsciiArtPanel::OnHtmlListSelectedIndexChanged start", new object[0]);
         string sAA = GetAA(this.m_hAAHtmlList, "Html");
         if (sAA != null) {
            this.m_hPreviewHtmlText.Text = sAA;
            GTrace.TraceDebug("GAsciiArtPanel::OnHtmlListSelectedIndexChanged end", new object[0]);
         }
      }

      private void OnListDoubleClick(object sender, EventArgs e) {
         if (this.m_hAAList.SelectedIndex >= 0) {
            this.raise_AsciiDoubleClick(this.m_hPreviewText.Text);
         }
      }

      /// <summary>
      /// Uses the same drawing rules as OnHtmlListDrawItem, applied to the Text list.
      /// </summary>
      private void OnListDrawItem(object sender, DrawItemEventArgs e) {
         Brush hBackBrush;
         if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) {
            hBackBrush = new SolidBrush(Color.FromArgb(175, 196, 248));
         }
         else {
            hBackBrush = new SolidBrush(this.m_hAAList.BackColor);
         }
         e.Graphics.FillRectangle(hBackBrush, e.Bounds);
         hBackBrush.Dispose();
         if (e.Index >= 0) {
            Brush hTextBrush;
            hTextBrush = new SolidBrush(this.m_hAAList.ForeColor);
            Rectangle bounds =  e.Bounds;
            e.Graphics.DrawString(this.m_hAAList.Items[e.Index].ToString(), e.Font, hTextBrush, bounds.X +2,
               bounds.Y);
            if (hTextBrush != null) {
               hTextBrush.Dispose();
            }
         }
         e.DrawFocusRectangle();
      }

      /// <summary>
      /// Loads from the Text subfolder into the plain preview box.
      /// </summary>
      private void OnListSelectedIndexChanged(object sender, EventArgs e) {
         GTrace.TraceDebug("GAsciiArtPanel::OnListSelectedIndexChanged start", new object[0]);
         string sAA = GetAA(this.m_hAAList, "Text");
         if (sAA != null) {
            this.m_hPreviewText.Text = sAA;
            GTrace.TraceDebug("GAsciiArtPanel::OnListSelectedIndexChanged end", new object[0]);
         }
      }

      /// <summary>
      /// Passes the Rtf property, so subscribers receive RTF markup rather than the visible plain
      /// text.
      /// </summary>
      private void OnRichListDoubleClick(object sender, EventArgs e) {
         if (this.m_hAARichList.SelectedIndex >= 0) {
            this.raise_AsciiDoubleClick(this.m_hPreviewRichText.Rtf);
         }
      }

      /// <summary>
      /// Uses the same drawing rules as OnHtmlListDrawItem, applied to the Rich list.
      /// </summary>
      private void OnRichListDrawItem(object sender, DrawItemEventArgs e) {
         Brush hBackBrush;
         if ((e.State & DrawItemState.Selected) == DrawItemState.Selected) {
            hBackBrush = new SolidBrush(Color.FromArgb(175, 196, 248));
         }
         else {
            hBackBrush = new SolidBrush(this.m_hAARichList.BackColor);
         }
         e.Graphics.FillRectangle(hBackBrush, e.Bounds);
         hBackBrush.Dispose();
         if (e.Index >= 0) {
            Brush hTextBrush;
            hTextBrush = new SolidBrush(this.m_hAARichList.ForeColor);
            Rectangle bounds = e.Bounds;
            e.Graphics.DrawString(this.m_hAARichList.Items[e.Index].ToString(), e.Font, hTextBrush, bounds.X + 2, bounds.Y);
            if (hTextBrush != null) {
               hTextBrush.Dispose();
            }
         }
         e.DrawFocusRectangle();
      }

      /// <summary>
      /// Files in the Rich subfolder are assigned to the Rtf property, so their content has to be
      /// RTF markup.
      /// </summary>
      private void OnRichListSelectedIndexChanged(object sender, EventArgs e) {
         GTrace.TraceDebug("GAsciiArtPanel::OnRichListSelectedIndexChanged start", new object[0]);
         string sAA = GetAA(this.m_hAARichList, "Rich");
         if (sAA != null) {
            this.m_hPreviewRichText.Rtf = sAA;
            GTrace.TraceDebug("GAsciiArtPanel::OnRichListSelectedIndexChanged end", new object[0]);
         }
      }

      /// <summary>
      /// The dialog receives m_nType. For each list, the selected file name is saved before the
      /// reload and looked up afterwards. FindString matches a case-insensitive prefix and returns
      /// the first item beginning with the saved name. Setting SelectedIndex fires
      /// SelectedIndexChanged, which reloads the preview from disk.
      /// </summary>
      private void OnToolStripBtnEditClick(object sender, EventArgs e) {
         string item = null;
         GAsciiArtList asciiList = new GAsciiArtList(this.m_nType);
         try {
            int nTextIndex;
            int nRichIndex;
            int nHtmlIndex;
            // Cancelling leaves every list and selection untouched, and the finally still disposes
            // the dialog.
            if (asciiList.ShowDialog() != DialogResult.OK) {
               return;
            }
            if (this.m_hAAList.SelectedIndex >= 0) {
               item = this.m_hAAList.Items[this.m_hAAList.SelectedIndex].ToString();
            }
            // Reloading clears the items, which drops the selection. If the name is no longer
            // found, the list stays unselected while the preview keeps its old text, because GetAA
            // returns null with no selection.
            this.ReloadTextList();
            if (item != null) {
               nTextIndex = this.m_hAAList.FindString(item);
               if (nTextIndex >= 0) {
                  this.m_hAAList.SelectedIndex = nTextIndex;
               }
            }
            item = null;
            if (this.m_hAARichList.SelectedIndex >= 0) {
               item = this.m_hAARichList.Items[this.m_hAARichList.SelectedIndex].ToString();
            }
            this.ReloadRichList();
            if (item != null) {
               nRichIndex = this.m_hAARichList.FindString(item);
               if (nRichIndex >= 0) {
                  this.m_hAARichList.SelectedIndex = nRichIndex;
               }
            }
            item = null;
            if (this.m_hAAHtmlList.SelectedIndex >= 0) {
               item = this.m_hAAHtmlList.Items[this.m_hAAHtmlList.SelectedIndex].ToString();
            }
            this.ReloadHtmlList();
            if (item != null) {
               nHtmlIndex = this.m_hAAHtmlList.FindString(item);
               if (nHtmlIndex >= 0) {
                  this.m_hAAHtmlList.SelectedIndex = nHtmlIndex;
               }
            }
         }
         finally {
            asciiList.Dispose();
         }
      }

      protected void ReloadHtmlList() {
         ReloadList(this.m_hAAHtmlList, "Html");
      }

      /// <summary>
      /// Creates the subfolder when it is missing, so a new user gets empty lists instead of an
      /// error. It then fills the list with bare file names in the order Directory.GetFiles returns
      /// them. It returns true on success, or false after logging any exception.
      /// </summary>
      public static bool ReloadList(ListBox p_hList, string p_sDir) {
         GTrace.TraceDebug("GAsciiArtPanel::ReloadList start", new object[0]);
         string path = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Data\" + Environment.UserName + @"\AA\" + p_sDir;
         try {
            if (!Directory.Exists(path)) {
               Directory.CreateDirectory(path);
            }
            path = path + @"\";
            // Clearing happens before BeginUpdate, so the clear fires the selection change on its
            // own.
            p_hList.Items.Clear();
            string[] files = Directory.GetFiles(path);
            p_hList.BeginUpdate();
            int index = 0;
            while (index < files.Length) {
               int nSeparator;
               string sFileName = files[index];
               // Keeps only the text after the last backslash or slash; for example,
               // "...\AA\Text\smile.txt" becomes "smile.txt", the form GetAA appends to the folder
               // path.
               if ((nSeparator = sFileName.LastIndexOfAny(new char[] { '\\', '/' })) >= 0) {
                  sFileName = sFileName.Substring(nSeparator + 1);
               }
               p_hList.Items.Add(sFileName);
               index++;
            }
            p_hList.EndUpdate();
            return true;
         }
         catch (Exception exception) {
            GTrace.TraceError(0, "AAパネルのリストのリロードに失敗しました。{0}", new object[] { exception.Message });
            return false;
         }
         finally {
            GTrace.TraceDebug("GAsciiArtPanel::ReloadList end", new object[0]);
         }
      }

      protected void ReloadRichList() {
         ReloadList(this.m_hAARichList, "Rich");
      }

      protected void ReloadTextList() {
         ReloadList(this.m_hAAList, "Text");
      }
   }

 
}
