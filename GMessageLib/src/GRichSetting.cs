using System;
using System.Drawing;
using System.Windows.Forms;


namespace GMessageLib
{
	public partial class GRichSetting : UserControl
	{
		#region コンストラクタ
		public GRichSetting()
		{
			InitializeComponent();
		}

		/// <summary>
		/// 書式を設定するリッチテキストボックスを受け取る
		/// </summary>
		/// <param name="p_hRich">対象のリッチテキストボックス</param>
		public GRichSetting(RichTextBox p_hRich)
		{
			InitializeComponent();

			m_hRich = p_hRich;
			foreach (FontFamily hFamily in FontFamily.Families)
			{
				m_hToolComboFont.Items.Add(hFamily.Name);
			}
			m_hRich.SelectionChanged += new EventHandler(OnRichSelectionChanged);
		}
		#endregion

		#region イベントハンドラ

		/// <summary>
		/// リッチテキストボックスフォントコンボボックスの変更イベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnFontSelectionIndexChanged(object sender, System.EventArgs e)
		{
			String	hName = (String)m_hToolComboFont.SelectedItem;
			FontFamily font = new FontFamily(hName);

			// The family is replaced and the current size is kept. A selection of mixed fonts has no
			// SelectionFont; it takes the box's size.
			m_hRich.SelectionFont = new Font(font, (m_hRich.SelectionFont ?? m_hRich.Font).Size);
		}

		/// <summary>
		/// リッチテキストボックスのサイズコンボボックスの変更イベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSizeSelectionIndexChanged(object sender, System.EventArgs e)
		{
			// Choosing a list item also changes Text, so OnSizeTextChanged may apply the same size
			// again. The items are whole numbers, so the conversion does not depend on the decimal
			// separator.
			float fSize = System.Convert.ToSingle(m_hToolComboSize.SelectedItem);

			// Family and style are taken from the current selection (the box's for mixed fonts) so
			// that only the size changes.
			Font hSelFont = m_hRich.SelectionFont ?? m_hRich.Font;
			Font hFont = new Font(hSelFont.FontFamily, fSize, hSelFont.Style);
			m_hRich.SelectionFont = hFont;
		}

		/// <summary>
		/// 独自にサイズを指定できるようにするコンボボックスのテキスト変更イベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnSizeTextChanged(object sender, EventArgs e)
		{
			String hString = m_hToolComboSize.Text;

			float fSize;
			// This fires on every keystroke, so typing "14" first applies size 1 and then 14. Text
			// that does not parse, or a size of zero or less, is ignored because the Font
			// constructor rejects sizes that are not positive.
			if (!float.TryParse(hString, out fSize) || fSize <= 0)
			{
				return;
			}

			// Family and style come from the current selection (the box's for mixed fonts), so only
			// the size changes.
			Font hSelFont = m_hRich.SelectionFont ?? m_hRich.Font;
			Font hFont = new Font(hSelFont.FontFamily, fSize, hSelFont.Style);
			m_hRich.SelectionFont = hFont;
		}

		/// <summary>
		/// ボールド変更ボタンのクリック時の変更イベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnBoldBtnClick(object sender, EventArgs e)
		{
			// A selection of mixed fonts has no SelectionFont; it takes the box's font.
			Font	hFont = m_hRich.SelectionFont ?? m_hRich.Font;
			FontStyle	nStyle = hFont.Style;

			// CheckOnClick is set on this button, so CheckState has already toggled when Click
			// fires. The handler reads the new state instead of flipping it again.
			if (m_hToolBtnBold.CheckState == CheckState.Checked)
			{
				// Only the Bold flag changes. For example, Italic|Underline becomes
				// Bold|Italic|Underline.
				nStyle |= FontStyle.Bold;
			}
			else
			{
				// Clearing Bold from Bold|Italic leaves Italic.
				nStyle &= ~FontStyle.Bold;
			}

			m_hRich.SelectionFont = new Font(hFont.FontFamily, hFont.Size, nStyle);
		}

		/// <summary>
		/// イタリック変更ボタンのクリック時の変更イベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnItalicBtnClick(object sender, EventArgs e)
		{
			Font hFont = m_hRich.SelectionFont ?? m_hRich.Font;
			FontStyle nStyle = hFont.Style;

			// CheckState has already toggled by the time Click fires, as with the bold button.
			if (m_hToolBtnItalic.CheckState == CheckState.Checked)
			{
				nStyle |= FontStyle.Italic;
			}
			else
			{
				// Only the Italic flag is removed, so bold and underline are kept.
				nStyle &= ~FontStyle.Italic;
			}

			m_hRich.SelectionFont = new Font(hFont.FontFamily, hFont.Size, nStyle);
		}

		/// <summary>
		/// 下線変更ボタンのクリック時の変更イベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnUnderBtnClick(object sender, EventArgs e)
		{
			Font hFont = m_hRich.SelectionFont ?? m_hRich.Font;
			FontStyle nStyle = hFont.Style;

			// CheckState has already toggled by the time Click fires, as with the bold button.
			if (m_hToolBtnUnder.CheckState == CheckState.Checked)
			{
				nStyle |= FontStyle.Underline;
			}
			else
			{
				// Only the Underline flag is removed, so the other styles are kept.
				nStyle &= ~FontStyle.Underline;
			}

			m_hRich.SelectionFont = new Font(hFont.FontFamily, hFont.Size, nStyle);
		}

		/// <summary>
		/// リッチテキストボックス変更をユーザーコンポーネントに教えるイベント
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		protected void OnRichSelectionChanged(object sender, EventArgs e)
		{
			// Passes the selection change on unchanged, ignoring sender and e.
			RichSelectChanged();
		}

		/// <summary>
		/// 選択範囲のフォント、サイズ、太字・斜体・下線をツールバーに表示する
		/// </summary>
		protected void RichSelectChanged()
		{
			Font hFont = m_hRich.SelectionFont;

			// The combo handlers would apply the shown values back to the selection.
			m_hToolComboFont.SelectedIndexChanged -= new EventHandler(OnFontSelectionIndexChanged);
			m_hToolComboSize.SelectedIndexChanged -= new EventHandler(OnSizeSelectionIndexChanged);
			m_hToolComboSize.TextChanged -= new EventHandler(OnSizeTextChanged);
			try
			{
				// A selection of mixed fonts has no SelectionFont.
				m_hToolComboFont.SelectedIndex = (hFont == null) ? -1 : m_hToolComboFont.Items.IndexOf(hFont.FontFamily.Name);
				m_hToolComboSize.Text = (hFont == null) ? "" : hFont.Size.ToString();
				m_hToolBtnBold.Checked = (hFont != null) && hFont.Bold;
				m_hToolBtnItalic.Checked = (hFont != null) && hFont.Italic;
				m_hToolBtnUnder.Checked = (hFont != null) && hFont.Underline;
			}
			finally
			{
				m_hToolComboFont.SelectedIndexChanged += new EventHandler(OnFontSelectionIndexChanged);
				m_hToolComboSize.SelectedIndexChanged += new EventHandler(OnSizeSelectionIndexChanged);
				m_hToolComboSize.TextChanged += new EventHandler(OnSizeTextChanged);
			}
		}
		#endregion

		#region アクセサ
		/// <summary>
		/// Indexes 0 to 15 follow the order of the colour drop-down items, from black to white. Any
		/// other index, such as -1 or 16, returns red.
		/// </summary>
		protected Color GetComboColor(int nIndex)
		{
			// The default value is always overwritten by the switch below.
			Color hColor = new Color();

			// Keep these cases in the same order as the drop-down items and their OnColor...Click
			// handlers when a colour is added or moved.
			switch (nIndex)
			{
				case 0:
					hColor = Color.Black;
					break;
				case 1:
					hColor = Color.Brown;
					break;
				case 2:
					hColor = Color.Green;
					break;
				case 3:
					hColor = Color.Olive;
					break;
				case 4:
					hColor = Color.Navy;
					break;
				case 5:
					hColor = Color.Purple;
					break;
				case 6:
					hColor = Color.Teal;
					break;
				case 7:
					hColor = Color.Gray;
					break;
				case 8:
					hColor = Color.Silver;
					break;
				case 9:
					hColor = Color.Red;
					break;
				case 10:
					hColor = Color.Lime;
					break;
				case 11:
					hColor = Color.Yellow;
					break;
				case 12:
					hColor = Color.Blue;
					break;
				case 13:
					hColor = Color.Fuchsia;
					break;
				case 14:
					hColor = Color.Cyan;
					break;
				case 15:
					hColor = Color.White;
					break;

				default:
					hColor = Color.Red;
					break;
			}

			return hColor;
		}
		#endregion

		#region リッチテキストボックスカラーコンボのイベント

		/// <summary>
		/// 黒色をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorBlackClick(object sender, EventArgs e)
		{
			// SelectionColor applies to the selected text, or to text typed at the caret when
			// nothing is selected.
			m_hRich.SelectionColor = Color.Black;
		}

		/// <summary>
		/// 茶色をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorBrownClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.Brown;
		}

		/// <summary>
		/// 緑をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorGreenClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.Green;
		}

		/// <summary>
		/// オリーブをリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorOliveClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.Olive;
		}

		/// <summary>
		/// 紺色をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorNavyClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.Navy;
		}

		/// <summary>
		/// 紫をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorPurpleClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.Purple;
		}

		/// <summary>
		/// 青緑をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorTealClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.Teal;
		}

		/// <summary>
		/// 灰色をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorGrayClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.Gray;
		}

		/// <summary>
		/// 銀色をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorSilverClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.Silver;
		}

		/// <summary>
		/// 赤色をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorRedClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.Red;
		}

		/// <summary>
		/// ライム色をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorLimeClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.Lime;
		}

		/// <summary>
		/// 黄色をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorYellowClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.Yellow;
		}

		/// <summary>
		/// 青色をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorBlueClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.Blue;
		}

		/// <summary>
		/// 赤紫をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorFuchsiaClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.Fuchsia;
		}

		/// <summary>
		/// 水色をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorCyanClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.Cyan;
		}

		/// <summary>
		/// 白色をリッチテキストボックスの選択文字に適用する処理
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void OnColorWhiteClick(object sender, EventArgs e)
		{
			m_hRich.SelectionColor = Color.White;
		}
		#endregion

    }
}
