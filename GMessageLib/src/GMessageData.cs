/*
 * Appends a message's header and body to UTF-16 files grouped in a yyyyMM subfolder of p_sPath. It
 * moves on to the next numbered file once the current one has grown past 2 MB. Through the
 * pointers it reports the byte offset where the message starts and how many bytes it wrote, and it
 * returns the 13-character file name. Together these let a caller find the message again.
 */
using System;
using System.IO;
using System.Data;
using System.Data.OleDb;
using System.Text;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;

namespace GMessageLib
{
	/// <summary>
	/// 書込関連
	/// </summary>
	public class GMessageData
	{
		// ファイル分割サイズ 2MB（2097152バイト）
		private const long GMAIL_FILE_SIZE = 2097152;

		/// <summary>
		/// 新規メッセージを、ファイルに書きこみます。
		/// </summary>
		/// <param name="p_sPath">保存先</param>
		/// <param name="p_sHeader">ヘッダ文字列</param>
		/// <param name="p_sBody">ボディ文字列</param>
		/// <param name="p_nFileOffset">書かれた場所(返値)</param>
		/// <param name="p_nFileSize">(HTDMとGXTの)書き込んだサイズ</param>
		/// <param name="p_sFileName">(返値)　書いたファイル名</param>
		[return: MarshalAs(UnmanagedType.U1)]
        unsafe static public bool GMSaveData(string p_sPath, 
				                                string p_sHeader, 
				                                string p_sBody, 
				                                int* p_nFileOffset, 
				                                int* p_nFileSize,
                                                ref String p_sFileName)
		{
			GTrace.TraceDebug("GMessenger::GMSaveData start");
			FileStream hFileStream = null;
			try
			{
				DateTime hDateTime = System.DateTime.Now;
				string sDate  = hDateTime.ToString("yyyyMM");		// 「200410」
				string dirPath = p_sPath + @"\" + sDate;

				if(!Directory.Exists(dirPath))
					Directory.CreateDirectory(dirPath);

				// The two-character wildcard matches suffixes 00 to 99. Because the suffix is
				// zero-padded, sorting by name leaves the highest number last, and that file is
				// the one appended to.
				string sFileWild = sDate + "_??.gxt";
				String[] fileArray = Directory.GetFiles(dirPath, sFileWild);
				Array.Sort(fileArray);
				string sFilePath;
				int nSz = fileArray.Length;
				if(nSz == 0)
				{
					 sFilePath = dirPath + @"\" + sDate + "_00.gxt";		// 「200410_00.gxt」
				}
				else
				{
					sFilePath = fileArray[nSz -1];
				}
				hFileStream = new FileStream(sFilePath, System.IO.FileMode.Append);
				// The size is checked only after opening, so a file can end somewhat above 2 MB
				// before a split. The two digits before ".gxt" are incremented and formatted with
				// "d2", so yyyyMM_03.gxt is followed by yyyyMM_04.gxt.
				if (hFileStream.Length > GMAIL_FILE_SIZE )		// ファイル分割
				{
					hFileStream.Close();
					using(hFileStream)
					{
					}
					hFileStream = null;
					int nFileCount = System.Convert.ToInt32(sFilePath.Substring(sFilePath.Length - 6, 2));
					nFileCount ++;
					sFilePath = dirPath + @"\" + sDate + "_" + nFileCount.ToString("d2") + ".gxt";
					hFileStream = new FileStream(sFilePath, System.IO.FileMode.Create );
				}

			
				System.Text.Encoding enc = System.Text.Encoding.Unicode;
                
				// The little-endian BOM is written only to an empty file, so a new file's first
				// message starts at offset 2.
				if(hFileStream.Length == 0)
				{
					byte[] aBOM = new byte[]{0xFF, 0xFE};	// UNICODE の BOM (リトルエンディアン)
					hFileStream.Write(aBOM, 0, 2);
				}

				// ストリームの中身を全てバイト配列に変換する
				*p_nFileOffset = (int)hFileStream.Length;
				// Each part ends with CRLF and UTF-16 uses 2 bytes per character. For example, a
				// header "ab" takes (2+2)×2 = 8 bytes.
				byte[] headerBytes = enc.GetBytes(p_sHeader + "\r\n");
				byte[] bodyBytes   = enc.GetBytes(p_sBody   + "\r\n");

				hFileStream.Write(headerBytes, 0, headerBytes.Length);
				hFileStream.Write(bodyBytes, 0, bodyBytes.Length);
				hFileStream.Close();

				// The last 13 characters are yyyyMM_nn.gxt (6+1+2+4), the name without its folder.
				string sName = sFilePath.Substring(sFilePath.Length - 13);
				*p_nFileSize = (headerBytes.Length + bodyBytes.Length);
				p_sFileName = sName.ToString();
				return true;
			}
			catch(Exception e)
			{
				GTrace.TraceError(0, "メッセージの保存でエラーが発生しました。{0}", e.Message);
				return false;
			}
			finally
			{
				// Disposes the stream on every path, including when an exception was thrown before
				// Close.
				if(hFileStream != null)
				{
					using(hFileStream)
					{
					}
				}
				GTrace.TraceDebug("GMessenger::GMSaveData end");
			}
		}
	}
}
