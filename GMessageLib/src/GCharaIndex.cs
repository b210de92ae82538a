/*
 * Holds a character plugin's display name and sort order and packs them into a fixed 72-byte
 * record: a 4-byte byte count, a 64-byte UTF-16 name field and a 4-byte order.
 * GPluginManager.GetCharaIndex cuts chara.gdx into records of this size and calls SetBytes on each
 * one.
 */
using System;
using System.IO;

namespace GMessageLib
{
	/// <summary>
	/// GCharaIndex の概要の説明です。
	/// </summary>
	public class GCharaIndex
	{
		public String m_sName;
		public Int32 m_nOrder;

		public GCharaIndex()
		{
		}
		/// <summary>
		/// Windows 固有型メンバの取得。
		/// </summary>
		/// <param name="pArrayByte">unsafeバッファのアドレス。</param>
		/// <param name="nOffset">オフセット。</param>
		public void SetBytes(Byte[] p_hArrayByte, Int32 p_nOffset)
		{
			Int32 nKanjiLen = BitConverter.ToInt32(p_hArrayByte, p_nOffset);
			m_sName = System.Text.Encoding.Unicode.GetString(p_hArrayByte, p_nOffset + 4, nKanjiLen);
			// Offset 68 skips the count (4) and the whole name field (64), whatever the actual
			// name length is.
			m_nOrder = BitConverter.ToInt32(p_hArrayByte, p_nOffset + 68);
		}
		/// <summary>
		/// Windows 固有型のバイトパック時の長さ
		/// </summary>
		/// <returns>Windows 固有型のバイトパック時の長さ。</returns>
		public static Int32 GetSize()
		{
			return (sizeof(Int32) + 64 + sizeof(Int32));
		}
		/// <summary>
		/// ファイルへの書出し。
		/// </summary>
		/// <param name="p_hBinWriter">ファイルへ書き込むwriter</param>
		public void WriteBytes(BinaryWriter p_hBinWriter)
		{
			Byte[] pArrayByte = null;
	
			// 2バイトコード文字列は[バイト数]へ変換
			pArrayByte = System.Text.Encoding.Unicode.GetBytes(this.m_sName.ToCharArray());
			int nKanjiLen = pArrayByte.Length;
			int nByte;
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
			// The order is written after the padded name, so it lands at offset 68, where SetBytes
			// reads it.
			p_hBinWriter.Write(this.m_nOrder);

		}
	}
}
