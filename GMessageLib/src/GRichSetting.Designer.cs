namespace GMessageLib
{
	partial class GRichSetting
	{
		private System.Windows.Forms.RichTextBox m_hRich;
		private System.Windows.Forms.ToolStrip m_hToolStrip;
		private System.Windows.Forms.ToolStripComboBox m_hToolComboFont;
		private System.Windows.Forms.ToolStripComboBox m_hToolComboSize;
		private System.Windows.Forms.ToolStripSplitButton m_hToolBtnColors;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemBlack;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemBrown;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemGreen;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemOlive;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemNavy;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemPurple;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemTeal;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemGray;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemSilver;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemRed;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemLime;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemYellow;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemBlue;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemFuchsia;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemCyan;
		private System.Windows.Forms.ToolStripMenuItem m_hToolStripMenuItemWhite;
		private System.Windows.Forms.ToolStripButton m_hToolBtnBold;
		private System.Windows.Forms.ToolStripButton m_hToolBtnItalic;
		private System.Windows.Forms.ToolStripButton m_hToolBtnUnder;

		/// <summary>
		/// 必要なデザイナ変数
		/// </summary>
		private System.ComponentModel.Container components = null;

		/// <summary>
		/// 使用中のリソースをすべてクリーンアップします。
		/// </summary>
		/// <param name="disposing"></param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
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
					base.Dispose(true);
				}
			}
			else
			{
				base.Dispose(false);
			}
		}

		#region コンポーネント デザイナで生成されたコード

		/// <summary>
		/// デザイナ サポートに必要なメソッド
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(GRichSetting));
			this.m_hToolStrip = new System.Windows.Forms.ToolStrip();
			this.m_hToolComboFont = new System.Windows.Forms.ToolStripComboBox();
			this.m_hToolComboSize = new System.Windows.Forms.ToolStripComboBox();
			this.m_hToolBtnColors = new System.Windows.Forms.ToolStripSplitButton();
			this.m_hToolStripMenuItemBlack = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemBrown = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemGreen = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemOlive = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemNavy = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemPurple = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemTeal = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemGray = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemSilver = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemRed = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemLime = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemYellow = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemBlue = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemFuchsia = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemCyan = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolStripMenuItemWhite = new System.Windows.Forms.ToolStripMenuItem();
			this.m_hToolBtnBold = new System.Windows.Forms.ToolStripButton();
			this.m_hToolBtnItalic = new System.Windows.Forms.ToolStripButton();
			this.m_hToolBtnUnder = new System.Windows.Forms.ToolStripButton();
			this.m_hToolStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// m_hToolStrip
			// 
			this.m_hToolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
			this.m_hToolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.m_hToolComboFont,
				this.m_hToolComboSize,
				this.m_hToolBtnColors,
				this.m_hToolBtnBold,
				this.m_hToolBtnItalic,
				this.m_hToolBtnUnder});
			this.m_hToolStrip.Location = new System.Drawing.Point(0, 0);
			this.m_hToolStrip.Name = "m_hToolStrip";
			this.m_hToolStrip.Size = new System.Drawing.Size(324, 25);
			this.m_hToolStrip.Stretch = true;
			this.m_hToolStrip.TabIndex = 3;
			this.m_hToolStrip.Text = "toolStrip1";
			// 
			// m_hToolComboFont
			// 
			this.m_hToolComboFont.Name = "m_hToolComboFont";
			this.m_hToolComboFont.Size = new System.Drawing.Size(100, 25);
			this.m_hToolComboFont.SelectedIndexChanged += new System.EventHandler(this.OnFontSelectionIndexChanged);
			// 
			// m_hToolComboSize
			// 
			this.m_hToolComboSize.DropDownWidth = 75;
			this.m_hToolComboSize.Items.AddRange(new object[] {
				"6",
				"8",
				"9",
				"10",
				"12",
				"14",
				"18",
				"20",
				"24",
				"36",
				"48",
				"72",
				"96",
				"144"});
			this.m_hToolComboSize.Name = "m_hToolComboSize";
			this.m_hToolComboSize.Size = new System.Drawing.Size(75, 25);
			this.m_hToolComboSize.SelectedIndexChanged += new System.EventHandler(this.OnSizeSelectionIndexChanged);
			this.m_hToolComboSize.TextChanged += new System.EventHandler(this.OnSizeTextChanged);
			// 
			// m_hToolBtnColors
			// 
			this.m_hToolBtnColors.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolBtnColors.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
				this.m_hToolStripMenuItemBlack,
				this.m_hToolStripMenuItemBrown,
				this.m_hToolStripMenuItemGreen,
				this.m_hToolStripMenuItemOlive,
				this.m_hToolStripMenuItemNavy,
				this.m_hToolStripMenuItemPurple,
				this.m_hToolStripMenuItemTeal,
				this.m_hToolStripMenuItemGray,
				this.m_hToolStripMenuItemSilver,
				this.m_hToolStripMenuItemRed,
				this.m_hToolStripMenuItemLime,
				this.m_hToolStripMenuItemYellow,
				this.m_hToolStripMenuItemBlue,
				this.m_hToolStripMenuItemFuchsia,
				this.m_hToolStripMenuItemCyan,
				this.m_hToolStripMenuItemWhite});
			this.m_hToolBtnColors.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolBtnColors.Image")));
			this.m_hToolBtnColors.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolBtnColors.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_hToolBtnColors.Name = "m_hToolBtnColors";
			this.m_hToolBtnColors.Size = new System.Drawing.Size(35, 22);
			this.m_hToolBtnColors.Text = "色";
			// 
			// m_hToolStripMenuItemBlack
			// 
			this.m_hToolStripMenuItemBlack.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemBlack.Image")));
			this.m_hToolStripMenuItemBlack.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemBlack.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemBlack.Name = "m_hToolStripMenuItemBlack";
			this.m_hToolStripMenuItemBlack.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemBlack.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemBlack.Text = "黒";
			this.m_hToolStripMenuItemBlack.Click += new System.EventHandler(this.OnColorBlackClick);
			// 
			// m_hToolStripMenuItemBrown
			// 
			this.m_hToolStripMenuItemBrown.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemBrown.Image")));
			this.m_hToolStripMenuItemBrown.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemBrown.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemBrown.Name = "m_hToolStripMenuItemBrown";
			this.m_hToolStripMenuItemBrown.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemBrown.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemBrown.Text = "茶色";
			this.m_hToolStripMenuItemBrown.Click += new System.EventHandler(this.OnColorBrownClick);
			// 
			// m_hToolStripMenuItemGreen
			// 
			this.m_hToolStripMenuItemGreen.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemGreen.Image")));
			this.m_hToolStripMenuItemGreen.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemGreen.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemGreen.Name = "m_hToolStripMenuItemGreen";
			this.m_hToolStripMenuItemGreen.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemGreen.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemGreen.Text = "緑";
			this.m_hToolStripMenuItemGreen.Click += new System.EventHandler(this.OnColorGreenClick);
			// 
			// m_hToolStripMenuItemOlive
			// 
			this.m_hToolStripMenuItemOlive.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemOlive.Image")));
			this.m_hToolStripMenuItemOlive.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemOlive.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemOlive.Name = "m_hToolStripMenuItemOlive";
			this.m_hToolStripMenuItemOlive.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemOlive.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemOlive.Text = "オリーブ";
			this.m_hToolStripMenuItemOlive.Click += new System.EventHandler(this.OnColorOliveClick);
			// 
			// m_hToolStripMenuItemNavy
			// 
			this.m_hToolStripMenuItemNavy.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemNavy.Image")));
			this.m_hToolStripMenuItemNavy.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemNavy.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemNavy.Name = "m_hToolStripMenuItemNavy";
			this.m_hToolStripMenuItemNavy.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemNavy.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemNavy.Text = "紺";
			this.m_hToolStripMenuItemNavy.Click += new System.EventHandler(this.OnColorNavyClick);
			// 
			// m_hToolStripMenuItemPurple
			// 
			this.m_hToolStripMenuItemPurple.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemPurple.Image")));
			this.m_hToolStripMenuItemPurple.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemPurple.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemPurple.Name = "m_hToolStripMenuItemPurple";
			this.m_hToolStripMenuItemPurple.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemPurple.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemPurple.Text = "紫";
			this.m_hToolStripMenuItemPurple.Click += new System.EventHandler(this.OnColorPurpleClick);
			// 
			// m_hToolStripMenuItemTeal
			// 
			this.m_hToolStripMenuItemTeal.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemTeal.Image")));
			this.m_hToolStripMenuItemTeal.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemTeal.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemTeal.Name = "m_hToolStripMenuItemTeal";
			this.m_hToolStripMenuItemTeal.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemTeal.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemTeal.Text = "青緑";
			this.m_hToolStripMenuItemTeal.Click += new System.EventHandler(this.OnColorTealClick);
			// 
			// m_hToolStripMenuItemGray
			// 
			this.m_hToolStripMenuItemGray.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemGray.Image")));
			this.m_hToolStripMenuItemGray.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemGray.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemGray.Name = "m_hToolStripMenuItemGray";
			this.m_hToolStripMenuItemGray.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemGray.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemGray.Text = "灰色";
			this.m_hToolStripMenuItemGray.Click += new System.EventHandler(this.OnColorGrayClick);
			// 
			// m_hToolStripMenuItemSilver
			// 
			this.m_hToolStripMenuItemSilver.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemSilver.Image")));
			this.m_hToolStripMenuItemSilver.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemSilver.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemSilver.Name = "m_hToolStripMenuItemSilver";
			this.m_hToolStripMenuItemSilver.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemSilver.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemSilver.Text = "銀色";
			this.m_hToolStripMenuItemSilver.Click += new System.EventHandler(this.OnColorSilverClick);
			// 
			// m_hToolStripMenuItemRed
			// 
			this.m_hToolStripMenuItemRed.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemRed.Image")));
			this.m_hToolStripMenuItemRed.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemRed.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemRed.Name = "m_hToolStripMenuItemRed";
			this.m_hToolStripMenuItemRed.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemRed.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemRed.Text = "赤";
			this.m_hToolStripMenuItemRed.Click += new System.EventHandler(this.OnColorRedClick);
			// 
			// m_hToolStripMenuItemLime
			// 
			this.m_hToolStripMenuItemLime.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemLime.Image")));
			this.m_hToolStripMenuItemLime.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemLime.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemLime.Name = "m_hToolStripMenuItemLime";
			this.m_hToolStripMenuItemLime.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemLime.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemLime.Text = "ライム";
			this.m_hToolStripMenuItemLime.Click += new System.EventHandler(this.OnColorLimeClick);
			// 
			// m_hToolStripMenuItemYellow
			// 
			this.m_hToolStripMenuItemYellow.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemYellow.Image")));
			this.m_hToolStripMenuItemYellow.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemYellow.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemYellow.Name = "m_hToolStripMenuItemYellow";
			this.m_hToolStripMenuItemYellow.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemYellow.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemYellow.Text = "黄色";
			this.m_hToolStripMenuItemYellow.Click += new System.EventHandler(this.OnColorYellowClick);
			// 
			// m_hToolStripMenuItemBlue
			// 
			this.m_hToolStripMenuItemBlue.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemBlue.Image")));
			this.m_hToolStripMenuItemBlue.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemBlue.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemBlue.Name = "m_hToolStripMenuItemBlue";
			this.m_hToolStripMenuItemBlue.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemBlue.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemBlue.Text = "青";
			this.m_hToolStripMenuItemBlue.Click += new System.EventHandler(this.OnColorBlueClick);
			// 
			// m_hToolStripMenuItemFuchsia
			// 
			this.m_hToolStripMenuItemFuchsia.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemFuchsia.Image")));
			this.m_hToolStripMenuItemFuchsia.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemFuchsia.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemFuchsia.Name = "m_hToolStripMenuItemFuchsia";
			this.m_hToolStripMenuItemFuchsia.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemFuchsia.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemFuchsia.Text = "赤紫";
			this.m_hToolStripMenuItemFuchsia.Click += new System.EventHandler(this.OnColorFuchsiaClick);
			// 
			// m_hToolStripMenuItemCyan
			// 
			this.m_hToolStripMenuItemCyan.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemCyan.Image")));
			this.m_hToolStripMenuItemCyan.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemCyan.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemCyan.Name = "m_hToolStripMenuItemCyan";
			this.m_hToolStripMenuItemCyan.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemCyan.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemCyan.Text = "水色";
			this.m_hToolStripMenuItemCyan.Click += new System.EventHandler(this.OnColorCyanClick);
			// 
			// m_hToolStripMenuItemWhite
			// 
			this.m_hToolStripMenuItemWhite.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolStripMenuItemWhite.Image")));
			this.m_hToolStripMenuItemWhite.ImageScaling = System.Windows.Forms.ToolStripItemImageScaling.None;
			this.m_hToolStripMenuItemWhite.ImageTransparentColor = System.Drawing.Color.Red;
			this.m_hToolStripMenuItemWhite.Margin = new System.Windows.Forms.Padding(2, 0, 0, 0);
			this.m_hToolStripMenuItemWhite.Name = "m_hToolStripMenuItemWhite";
			this.m_hToolStripMenuItemWhite.Padding = new System.Windows.Forms.Padding(0);
			this.m_hToolStripMenuItemWhite.Size = new System.Drawing.Size(105, 20);
			this.m_hToolStripMenuItemWhite.Text = "白";
			this.m_hToolStripMenuItemWhite.Click += new System.EventHandler(this.OnColorWhiteClick);
			// 
			// m_hToolBtnBold
			// 
			this.m_hToolBtnBold.CheckOnClick = true;
			this.m_hToolBtnBold.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolBtnBold.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolBtnBold.Image")));
			this.m_hToolBtnBold.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_hToolBtnBold.Name = "m_hToolBtnBold";
			this.m_hToolBtnBold.Size = new System.Drawing.Size(23, 22);
			this.m_hToolBtnBold.Text = "toolStripButton1";
			this.m_hToolBtnBold.ToolTipText = "ボールド";
			this.m_hToolBtnBold.Click += new System.EventHandler(this.OnBoldBtnClick);
			// 
			// m_hToolBtnItalic
			// 
			this.m_hToolBtnItalic.CheckOnClick = true;
			this.m_hToolBtnItalic.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolBtnItalic.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolBtnItalic.Image")));
			this.m_hToolBtnItalic.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_hToolBtnItalic.Name = "m_hToolBtnItalic";
			this.m_hToolBtnItalic.Size = new System.Drawing.Size(23, 22);
			this.m_hToolBtnItalic.Text = "toolStripButton1";
			this.m_hToolBtnItalic.ToolTipText = "イタリック";
			this.m_hToolBtnItalic.Click += new System.EventHandler(this.OnItalicBtnClick);
			// 
			// m_hToolBtnUnder
			// 
			this.m_hToolBtnUnder.CheckOnClick = true;
			this.m_hToolBtnUnder.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.m_hToolBtnUnder.Image = ((System.Drawing.Image)(resources.GetObject("m_hToolBtnUnder.Image")));
			this.m_hToolBtnUnder.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.m_hToolBtnUnder.Name = "m_hToolBtnUnder";
			this.m_hToolBtnUnder.Size = new System.Drawing.Size(23, 22);
			this.m_hToolBtnUnder.Text = "toolStripButton1";
			this.m_hToolBtnUnder.ToolTipText = "下線";
			this.m_hToolBtnUnder.Click += new System.EventHandler(this.OnUnderBtnClick);
			// 
			// GRichSetting
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.Controls.Add(this.m_hToolStrip);
			this.Name = "GRichSetting";
			this.Size = new System.Drawing.Size(324, 25);
			this.m_hToolStrip.ResumeLayout(false);
			this.m_hToolStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
