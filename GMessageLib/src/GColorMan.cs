/*
 * Supplies a fixed palette of colors through read-only static properties. The values are created
 * once when the type is initialized and never change. The protected constructor stops callers from
 * creating instances but still allows a subclass.
 */
using System.Drawing;
using System.Windows.Forms;

namespace GMessageLib
{
	public class GColorMan
	{
		/// <summary>
		/// The three-argument FromArgb sets alpha to 255, so this color is fully opaque, like the
		/// others that state 0xFF or 255 explicitly.
		/// </summary>
		private static Color _base		= Color.FromArgb(246, 245, 244);
		private static Color _menusep	= Color.FromArgb(0xFF, 166, 166, 166);
		
		private static Color _base2		= Color.FromArgb(0xFF, 0xDA, 0xD7, 0xD0);
		private static Color _cap2		= Color.FromArgb(0xFF, 0x80, 0x80, 0x80);
		private static Color _open		= Color.FromArgb(0xFF, 0x66, 0x66, 0x66);
		private static Color _sepdark	= Color.FromArgb(0xFF, 0xa6, 0xa6, 0xa6);
		/// <summary>
		/// Both track fields hold identical values, so TrackLightLightColor and
		/// TrackLightLightColor2 return the same color.
		/// </summary>
		private static Color _trackll	= Color.FromArgb(255, 213, 214, 218);
		private static Color _trackll2	= Color.FromArgb(255, 213, 214, 218);

		/// <summary>
		/// The hover, pressed and border colors below are returned unchanged by BtnOver, BtnDown
		/// and BtnBorder.
		/// </summary>
		private static Color _btnover	= Color.FromArgb(0xFF, 0xB5, 0xBD, 0xD2);
		private static Color _btndown	= Color.FromArgb(0xFF, 0x84, 0x91, 0xB4);
		private static Color _btnborder	= Color.FromArgb(255, 83, 101, 150);

		protected GColorMan()
		{
		}

		public static Color BaseColor       // 基本色
		{
			get
			{
				return GColorMan._base;
			}
		}

		public static Color MenuSeparatorColor
		{
			get
			{
				return GColorMan._menusep;
			}
		}

		public static Color BaseColor2      // 背景色
		{
			get
			{
				return GColorMan._base2;
			}
		}

		public static Color CaptionColor2   // キャプション色
		{
			get
			{
				return GColorMan._cap2;
			}

		}

		public static Color OpenBorderColor  // 枠色
		{
			get
			{
				return GColorMan._open;
			}
		}

		public static Color SepDarkColor     //              セパレータの色
		{
			get
			{
				return GColorMan._sepdark;
			}
		}

		public static Color TrackLightLightColor
		{
			get
			{
				return GColorMan._trackll;
			}

		}
		public static Color TrackLightLightColor2
		{
			get
			{
				return GColorMan._trackll2;
			}

		}


		public static Color BtnOver
		{
			get
			{
				return GColorMan._btnover;
			}
		}

		public static Color BtnDown
		{
			get
			{
				return GColorMan._btndown;
			}
		}

		public static Color BtnBorder
		{
			get
			{
				return GColorMan._btnborder;
			}
		}


	}
}
