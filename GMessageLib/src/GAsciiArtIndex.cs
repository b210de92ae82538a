/*
 * Holds a display name and a file name and converts them to and from a fixed 136-byte record, with
 * a 4-byte byte count and a 64-byte UTF-16 field for each string. WriteBytes produces the record
 * that SetBytes reads back from a given offset. The field offsets in SetBytes, the widths written
 * by WriteBytes and the total from GetSize have to stay in step.
 */
using System;
using System.IO;

namespace GMessageLib
{
	/// <summary>
	/// GASCIIArtIndex の概要の説明です。
	/// </summary>
	public class GAsciiArtIndex
	{
		public String m_sName;
		public String m_sFileName;


		/// <summary>
		/// Windows 固有型メンバの取得。
		/// </summary>
		/// <param name="pArrayByte">unsafeバッファのアドレス。</param>
		/// <param name="nOffset">オフセット。</param>
		public void SetBytes(Byte[] p_hArrayByte, Int32 p_nOffset)
		{
			System.Text.UnicodeEncoding hEnc = new System.Text.UnicodeEncoding();

			// The leading Int32 counts bytes, not characters, so a 3-character name reads 6 bytes
			// starting right after the count.
			Int32 nKanjiLen = BitConverter.ToInt32(p_hArrayByte, p_nOffset);
			m_sName = hEnc.GetString(p_hArrayByte, p_nOffset + 4, nKanjiLen);

			// 68 is the 4-byte count plus the full 64-byte name field, which is where the second
			// count begins.
			nKanjiLen = BitConverter.ToInt32(p_hArrayByte, p_nOffset + 68);
			m_sFileName = hEnc.GetString(p_hArrayByte, p_nOffset + 72, nKanjiLen);
		}
		/// <summary>
		/// Windows 固有型のバイトパック時の長さ
		/// </summary>
		/// <returns>Windows 固有型のバイトパック時の長さ。</returns>
		public static Int32 GetSize()
		{
			// 4 + 64 + 4 + 64 = 136 bytes; packed records are stepped through by this size.
			return (sizeof(Int32) + 64 + sizeof(Int32) + 64);
		}
		/// <summary>
		/// ファイルへの書出し。
		/// </summary>
		/// <param name="p_hBinWriter">ファイルへ書き込むwriter</param>
		public void WriteBytes(BinaryWriter p_hBinWriter)
		{
			Byte[] pArrayByte = null;
			int nKanjiLen;
			int nByte;
			System.Text.UnicodeEncoding hEnc = new System.Text.UnicodeEncoding();
	
			// 2バイトコード文字列は[バイト数]へ変換
			pArrayByte = hEnc.GetBytes(this.m_sName.ToCharArray());
			nKanjiLen = pArrayByte.Length;
			// Only 64 bytes fit the field, so the stored count is capped to match; e.g. a
			// 40-character name is 80 bytes and is stored as 64.
			if(nKanjiLen > 64)
			{
				nByte = 64;
			}
			else
			{
				nByte = nKanjiLen;
			}
			p_hBinWriter.Write(nByte);

			// 未使用の領域は0パディング
			System.Array.Resize(ref pArrayByte, 64);

			// 文字列は64バイトで出力する
			p_hBinWriter.Write(pArrayByte);

			// 2バイトコード文字列は[バイト数]へ変換
			pArrayByte = hEnc.GetBytes(this.m_sFileName.ToCharArray());
			nKanjiLen = pArrayByte.Length;
			if(nKanjiLen > 64)
			{
				nByte = 64;
			}
			else
			{
				nByte = nKanjiLen;
			}
			p_hBinWriter.Write(nByte);

			// 未使用の領域は0パディング
			System.Array.Resize(ref pArrayByte, 64);

			// 文字列は64バイトで出力する
			p_hBinWriter.Write(pArrayByte);
		}
	}
}
