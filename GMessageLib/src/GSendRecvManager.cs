/*
 * Stores and retrieves messenger log data under a per-user Data folder beside the running
 * assembly: message text in monthly UTF-16 part files, fixed-size 472-byte index records, raw mail
 * copies and attachment folders. SaveData appends a header and body to the current part file and
 * reports the file name, offset and byte size. GetData reads a message back from an index record's
 * file name, offset and size, the same three values SaveData reports. LoadIndex and
 * LoadHistoryIndex turn index files back into records, AnalyzeRecvHeader builds a record from a
 * received header, and the Append methods persist records. The history index is guarded by a named
 * mutex shared by AppendHistoryIndex and DeleteHistoryIndex, and failures are mostly traced and
 * turned into false or null returns.
 */
using System;
using System.IO;
using System.Reflection;
using System.Collections;
using System.Threading;
using System.Text;
using System.Windows.Forms;

namespace GMessageLib
{
	#region メッセージ送受信ログ管理クラス

	/// <summary>
	/// メッセージ送受信ログ管理クラス
	/// </summary>
	public class GSendRecvManager
	{
		/// <summary>
		/// Per-user log folders and a history limit of 20, set by the constructor; the static
		/// methods below build the same folders themselves from the assembly location instead of
		/// reading these fields.
		/// </summary>
		private string	m_sSendPath;
		private string	m_sRecvPath;
		private string	m_sHistoryPath;
		private int		m_nHistoryMax;

		/// <summary>
		/// Composes &lt;program folder&gt;\Data\&lt;Windows user name&gt;\Log\ and the Send,
		/// Receive and History folders beneath it; nothing is created on disk here.
		/// </summary>
		public GSendRecvManager()
		{
			//==================================
			// ソフトが動作しているパスを求める
			//==================================
			Assembly thisExe;
			thisExe = System.Reflection.Assembly.GetExecutingAssembly();
			string	sPath = System.IO.Path.GetDirectoryName( thisExe.Location );
			string	sLogPath = sPath + "\\Data\\" + Environment.UserName + "\\Log\\";

			m_sSendPath = sLogPath + "Send";
			m_sRecvPath = sLogPath + "Receive";
			m_sHistoryPath = sLogPath + "History";
			m_nHistoryMax = 20;
		}

		/// <summary>
		/// Reads ghistory.gdx in Log\History through LoadIndex. It takes no mutex, unlike
		/// AppendHistoryIndex and DeleteHistoryIndex, and returns null when the file is absent.
		/// </summary>
		public static GSendRecvIndex[] LoadHistoryIndex()
		{
			#region トレース
			object[] objArray1 = new object[0];
			GTrace.TraceDebug("GSendRecvManager::LoadHistoryIndex start", objArray1);
			#endregion

			try
			{
				return LoadIndex(System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location ) + "\\Data\\" + Environment.UserName + "\\Log\\History", "ghistory.gdx");
			}
			finally
			{
				#region トレース
				object[] objArray2 = new object[0];
				GTrace.TraceDebug("GSendRecvManager::LoadHistoryIndex end", objArray2);
				#endregion
			}
		}

		#region インデックスの読み込み

		/// <summary>
		/// Loads an index file into an array of fixed-length records; a null file name means
		/// glist.gdx, the name AppendLogIndex writes. A missing file, a missing folder and any read
		/// error all yield null, while an existing empty file yields an empty array, so callers
		/// must tell the two apart.
		/// </summary>
		public static GSendRecvIndex[] LoadIndex(string p_sPath, string p_sFileName)
		{
			#region トレース
			object[] objArray1 = new object[0];
			GTrace.TraceDebug("GSendRecvManager::LoadIndex start", objArray1);
			#endregion

			try
			{
				//================================
				// ファイル名の決定
				//================================
				string sFileName;
				if( p_sFileName != null )
				{
					sFileName = p_sFileName;
				}
				else
				{
					sFileName = "glist.gdx";
				}

				//================================
				// フルパスを組み立て
				//================================
				string	sPath = p_sPath + "\\" + sFileName;

				FileStream	hFile;
				try
				{
					// FileShare.ReadWrite lets the file be opened even while another handle has it
					// open for writing.
					hFile = new FileStream( sPath , FileMode.Open, 
						FileAccess.Read, FileShare.ReadWrite );
					int		nSize = (int)hFile.Length;
					byte[]		WorkData = new byte[nSize];

					//==========================
					// メモリに読み込み
					//==========================
					hFile.Read( WorkData , 0 , nSize );
					hFile.Close();

					int		nIndexCount;
					int		nCnt;
					GSendRecvIndex		hIndex;

					//=============================
					// インデックスを展開して返す
					//=============================
					const int GSENDRECV_INDEX_LENGTH	=	472;
					// Integer division drops a trailing partial record: a 1000-byte file gives 2
					// records (944 bytes) and the last 56 bytes are ignored.
					nIndexCount = nSize / GSENDRECV_INDEX_LENGTH;
					GSendRecvIndex[]	oArrayOut = new GSendRecvIndex[nIndexCount];
					for( nCnt = 0; nCnt < nIndexCount; nCnt++ )
					{
						hIndex = new GSendRecvIndex();
						// Each record is decoded from its own 472-byte slice starting at nCnt *
						// 472, so the fourth record (index 3) starts at byte 1416.
						hIndex.SetFromBytes( WorkData , nCnt * GSENDRECV_INDEX_LENGTH );
						oArrayOut[nCnt] = hIndex;
					}
					return oArrayOut;
				}
				catch( FileNotFoundException )
				{
					#region トレース
					// A missing index is a normal first-run state, so it is traced as information
					// rather than as an error.
					object[] objArray2 = new object[0];
					GTrace.TraceInformation("インデックスファイルが無いです。", objArray2);
					#endregion
					//==========================
					// ファイルが存在しない場合
					//==========================
					return null;
				}
				catch( Exception e )
				{
					// Any other failure, including a missing folder or an exception from
					// SetFromBytes, is traced and also turned into null.
					object[] objArray3 = new object[1]{e.Message};
					GTrace.TraceError(0, "履歴の読み込みでエラーが発生しました。{0}", objArray3);
					return null;
				}
			}
			finally
			{
				#region トレース
				object[] objArray4 = new object[0];
				GTrace.TraceDebug("GSendRecvManager::LoadIndex end", objArray4);
				#endregion
			}
		}
		#endregion

		#region インデックス追加

		/// <summary>
		/// Appends one record to the history index while keeping at most p_nMaxCount records,
		/// dropping the oldest from the front. The file is read, trimmed and rewritten whole while
		/// holding the named mutex GMESSENGER_HISTORY_INDEX, which DeleteHistoryIndex also takes,
		/// so processes using these methods do not interleave their read-modify-write. Returns
		/// false on a 10-second mutex timeout or any I/O error.
		/// </summary>
		public static bool AppendHistoryIndex( GSendRecvIndex p_hIndex , int p_nMaxCount )
		{
			#region トレース
			object[] objArray1 = new object[0];
			GTrace.TraceDebug("GSendRecvManager::AppendHistoryIndex start", objArray1);
			#endregion

			//================================
			// フルパスを組み立て
			//================================
			string	sPath = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
			sPath = sPath + "\\Data\\" + Environment.UserName + "\\Log\\History";

			FileStream	hFile = null;
			MemoryStream	WorkStream = null;
			BinaryWriter	sWorkBinary = null;
			Mutex hMutex = null;
			// bLocked records whether WaitOne succeeded, so the finally block calls ReleaseMutex
			// only when this thread owns the mutex; releasing an unowned mutex throws.
			bool bLocked = false;
			try
			{
				try
				{
					//================================
					// パスが無ければ作成
					//================================
					if( !Directory.Exists( sPath ) )
					{
						// Creating the folder first lets the later FileMode.Create succeed on a
						// first run.
						Directory.CreateDirectory( sPath );
					}

					sPath = sPath + "\\ghistory.gdx";

					int	nSize = 0;
					int	nRead = 0;
					int	nOverCount;
					int	nOffset = 0;
					byte[]	WorkData;
					const int	GSENDRECV_INDEX_LENGTH	=	472;

					WorkData = null;
					try
					{
						#region トレース
						object[] objArray2 = new object[0];
						GTrace.TraceInformation("履歴インデックス用のMUTEX構築",objArray2);
						#endregion
						// initiallyOwned is false, so ownership comes only from the WaitOne below.
						hMutex = new Mutex(false, "GMESSENGER_HISTORY_INDEX");
						#region トレース
						object[] objArray3 = new object[0];
						GTrace.TraceInformation("履歴インデックス用のMUTEXで待ち開始(10秒だけ待ってやる)",objArray3);
						#endregion
						// Waits at most 10 seconds; returning false here still runs the outer
						// finally, which closes the handle without releasing it.
						if( !hMutex.WaitOne( 10 * 1000, false ))
						{
							#region トレース
							object[] objArray4 = new object[0];
							GTrace.TraceError(0, "履歴インデックス用のMUTEX待ちで待ちくたびれました。",objArray4);
							#endregion
							return false;
						}
						bLocked = true;

						//==========================
						// 読み込み
						//==========================
						hFile = new FileStream( sPath , FileMode.Open, 
							FileAccess.Read, FileShare.ReadWrite );
						nSize = (int)hFile.Length;
						nOverCount = nSize / GSENDRECV_INDEX_LENGTH;
						// When the file already holds p_nMaxCount or more records, nOffset skips
						// the oldest ones so that exactly p_nMaxCount - 1 remain, leaving room for
						// the new one.
						if( nOverCount >= p_nMaxCount )
						{
							// With p_nMaxCount 20, a 25-record file has nSize 11800, nOffset =
							// 11800 - 9440 + 472 = 2832 (6 records skipped) and nSize becomes
							// 8968, the newest 19 records; with exactly 20 records nOffset is 472
							// and again 19 remain.
							nOffset = nSize - (p_nMaxCount  * GSENDRECV_INDEX_LENGTH ) + GSENDRECV_INDEX_LENGTH;
							nSize = nSize - nOffset;
						}
					
						// The buffer holds the kept records plus one empty 472-byte slot at the
						// end, which the new record fills.
						WorkData = new byte[nSize + GSENDRECV_INDEX_LENGTH];
						hFile.Seek( nOffset, SeekOrigin.Begin );
						hFile.Read( WorkData , 0 , nSize );
						hFile.Close();
						hFile = null;
				
					}
					catch( FileNotFoundException	sException )
					{
						#region トレース
						object[] objArray5 = new object[0];
						GTrace.TraceInformation("インデックスファイルが無いです。",objArray5);
						#endregion
						// With no file yet, nSize stays 0 and the buffer is just the one slot, so
						// the result is a single-record file.
						WorkData = new byte[GSENDRECV_INDEX_LENGTH];
					}


					// The MemoryStream is a fixed, non-growing window of 472 bytes over WorkData
					// starting at nSize, so WriteBytes lands in the last slot; writing past the
					// window throws instead of enlarging the buffer.
					WorkStream = new MemoryStream( WorkData , nSize , GSENDRECV_INDEX_LENGTH );
					sWorkBinary = new BinaryWriter( WorkStream );
					p_hIndex.WriteBytes( sWorkBinary );

					//==========================
					// 書き込み
					//==========================
					hFile = new FileStream( sPath , FileMode.Create, 
						FileAccess.Write, FileShare.Read );
					// FileMode.Create truncated the old file, so the whole trimmed buffer replaces
					// it; FileShare.Read lets readers such as LoadIndex open it in the meantime.
					hFile.Write( WorkData , 0 , WorkData.Length );
					hFile.Close();
					hFile = null;

					// Closing the writer also closes its MemoryStream; the data in WorkData has
					// already been written to the file.
					sWorkBinary.Close();
					sWorkBinary = null;
				}
				catch( Exception e )
				{
					object[] objArray6 = new object[1]{e.Message};
					GTrace.TraceError(0, "履歴の書き込みでエラーが発生しました。{0}", objArray6);
					return false;
				}
			}
			finally
			{
				#region トレース
				if( hMutex != null)
				{
					if( bLocked )
					{
						hMutex.ReleaseMutex();
						object[] objArray7 = new object[0];
						GTrace.TraceInformation("履歴インデックス用のMUTEXを開放してあげた。",objArray7);
					}
					hMutex.Close();
				}
				#endregion
				#region トレース
				object[] objArray8 = new object[0];
				GTrace.TraceDebug("GSendRecvManager::AppendHistoryIndex end", objArray8);
				#endregion
				// hFile is non-null here only when an exception left the file open.
				if( hFile != null )
				{
					hFile.Close();
				}
			}
			return true;
		}

		/// <summary>
		/// 送受信ログビューア用に、保存したメッセージのインデックスを
		/// Data\&lt;user&gt;\Root\{Send|Receive}\&lt;yyyyMM&gt;\glist.gdx の末尾に追加する。
		/// </summary>
		/// <param name="p_hIndex">保存したメッセージのインデックス</param>
		/// <param name="p_nSendRecv">0:送信 1:受信</param>
		/// <returns>成功/失敗</returns>
		public static bool AppendLogIndex( GSendRecvIndex p_hIndex , int p_nSendRecv )
		{
			// Unlike the history index, the log index lives under Data\<user>\Root, in one folder
			// per direction and current month; any p_nSendRecv other than 0 is treated as receive.
			string	sPath = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
			sPath = sPath + "\\Data\\" + Environment.UserName + "\\Root\\" + (p_nSendRecv == 0 ? "Send" : "Receive") + "\\" + DateTime.Now.ToString("yyyyMM");
			try
			{
				// Locking on the type object serializes appends only among threads of this
				// process; other processes are not excluded, unlike the named mutex used for the
				// history index.
				lock( typeof(GSendRecvManager) )
				{
					// CreateDirectory does nothing when the folder already exists, so no Exists
					// check is needed.
					Directory.CreateDirectory( sPath );
					// FileMode.Append creates the file if needed and positions at its end, so each
					// call adds one record without reading the file; the using blocks flush and
					// close even when WriteBytes throws.
					using( FileStream hFile = new FileStream( sPath + "\\glist.gdx" , FileMode.Append, FileAccess.Write, FileShare.Read ) )
					using( BinaryWriter hWriter = new BinaryWriter( hFile ) )
					{
						p_hIndex.WriteBytes( hWriter );
					}
				}
			}
			catch( Exception e )
			{
				GTrace.TraceError(0, "ログインデックスの書き込みでエラーが発生しました。{0}", e.Message);
				return false;
			}
			return true;
		}

		#endregion

		#region 受信メッセージのヘッダの解析

		/// <summary>
		/// Builds an index record for a received message from its header text, one "Tag: value"
		/// line at a time. Tags are matched case-insensitively, lines without ": " and unknown tags
		/// are ignored, and a repeated tag overwrites the earlier value. Any conversion error, such
		/// as a non-numeric Speed value, makes the whole result null.
		/// </summary>
		public static GSendRecvIndex AnalyzeRecvHeader(string p_sHeader)
		{
			#region トレース
			object[] objArray1 = new object[0];
			GTrace.TraceDebug("GSendRecvManager::AnalyzeRecvHeader start", objArray1);
			#endregion

			GSendRecvIndex	hOutIndex = null;

			try
			{
				StringReader	sWorkString = new StringReader( p_sHeader );
				string			sValue;
				string			sTag;
				int				nTok;
				int				nNTok;
				int				nFindAddrPoint;
				int				nFindAddrPoint2;
				string[]		SplitString1;
				string[]		SplitString2;


				hOutIndex = new GSendRecvIndex();
				// Marks the record as received (1), matching GetData, where 0 selects Send and
				// anything else Receive.
				hOutIndex.m_nSendRecv = 1;

				while( true )
				{
					sValue = sWorkString.ReadLine();
					if( sValue == null )
					{
						break;
					}

					// Splits at the first ": " only, so a value may itself contain colons; the
					// space is required, so a line like "Tag:value" is skipped.
					nTok = sValue.IndexOf(": ");
					if( nTok >= 0 )
					{
						sTag = sValue.Substring( 0, nTok );
						sValue = sValue.Substring( nTok + 2 );

						if( string.Compare( sTag , "X-GMessenger-Id" , true) == 0 )
						{
							hOutIndex.m_sMsgID = sValue;
						}
						else if( string.Compare( sTag , "X-GMessenger-From" , true) == 0 )
						{
							// The sender is the text between the first '(' and the last ')'; for
							// "name(abc)" this gives "abc", and a value without a valid pair
							// leaves m_sFrom empty.
							nFindAddrPoint = sValue.IndexOf('(');
							nFindAddrPoint2 = sValue.LastIndexOf(')');
							if( nFindAddrPoint != -1 && nFindAddrPoint2 != -1 && nFindAddrPoint < nFindAddrPoint2 )
							{
								hOutIndex.m_sFrom = sValue.Substring( nFindAddrPoint + 1 , nFindAddrPoint2 - nFindAddrPoint - 1 );
							}
							else
							{
								hOutIndex.m_sFrom = "";
							}
						}
						else if( string.Compare( sTag , "X-GMessenger-To" , true) == 0 )
						{
							const char GADR_CONNECTION_BEFORE  = '(';
							const char GADR_CONNECTION_AFTER   = ')';
							char[] sComma = new Char[]{','};
							// Recipients are split on commas, and from each piece the text between
							// its first '(' and last ')' is kept and joined with "、"; pieces
							// without parentheses are dropped, so "a(x),b,c(y)" becomes "x、y". A
							// comma inside parentheses splits that entry.
							SplitString1 = sValue.Split(sComma);
							// Reset for each To line, so a second To header replaces the list
							// rather than extending it.
							hOutIndex.m_sTo = "";
							for( nNTok = 0 ; nNTok < SplitString1.Length ; nNTok++ )
							{
								nFindAddrPoint = SplitString1[nNTok].IndexOf( GADR_CONNECTION_BEFORE );
								nFindAddrPoint2 = SplitString1[nNTok].LastIndexOf( GADR_CONNECTION_AFTER );

								if( nFindAddrPoint != -1 && nFindAddrPoint2 != -1 && nFindAddrPoint < nFindAddrPoint2 )
								{
									if( hOutIndex.m_sTo != "" )
									{
										hOutIndex.m_sTo = hOutIndex.m_sTo + "、";
									}
									hOutIndex.m_sTo = hOutIndex.m_sTo + SplitString1[nNTok].Substring( nFindAddrPoint + 1 , nFindAddrPoint2 - nFindAddrPoint - 1 );
								}
							}
						}
						else if( string.Compare( sTag , "X-GMessenger-Size" , true) == 0 )
						{
							char[] sComma = new Char[]{','};
							SplitString2 = sValue.Split(sComma);
							// Only a width,height pair with exactly two parts, such as "200,100",
							// is used; any other shape leaves both size fields unchanged.
							if( SplitString2.Length == 2 )
							{
								hOutIndex.m_nBalloonWidth = Convert.ToInt32(SplitString2[0]);
								hOutIndex.m_nBalloonHeight = Convert.ToInt32(SplitString2[1]);
							}
						}
						else if( string.Compare( sTag , "X-GMessenger-Plugin" , true) == 0 )
						{
							hOutIndex.m_sPluginName = sValue;
						}
						else if( string.Compare( sTag , "X-GMessenger-Speed" , true) == 0 )
						{
							hOutIndex.m_nSpeed = Convert.ToInt32(sValue);
						}
						else if( string.Compare( sTag , "X-GMessenger-Hosyu" , true) == 0 )
						{
							// The Hosyu tag's number is stored in m_nCryptMode.
							hOutIndex.m_nCryptMode = Convert.ToInt32(sValue);
						}
						else if( string.Compare( sTag , "X-GMessenger-Date" , true) == 0 )
						{
							hOutIndex.m_sDate = sValue;
						}
						else if( string.Compare( sTag , "X-GMessenger-BodyType" , true) == 0 )
						{
							hOutIndex.m_nBodyType = Convert.ToInt32(sValue);
						}
						else if( string.Compare( sTag , "X-GMessenger-MsgType" , true) == 0 )
						{
							hOutIndex.m_nMsgType = Convert.ToInt32(sValue);
						}
					}
				}
			}
			catch( Exception e )
			{
				object[] objArray2 = new object[1]{e.Message};
				GTrace.TraceError(0, "受信メッセージの解析でエラーが発生しました。",objArray2);
				return null;
			}
			finally
			{
				#region トレース
				object[] objArray3 = new object[0];
				GTrace.TraceDebug("GRcvData::AnalyzeRecvHeader end", objArray3);
				#endregion
			}
			// Reached only without an exception, so a partly parsed record is never returned.
			return hOutIndex;
		}

		#endregion

		#region インデックスを削除

		/// <summary>
		/// Removes the whole history index while holding the same named mutex as
		/// AppendHistoryIndex, so the deletion cannot fall in the middle of an append. File.Delete
		/// does not fail when the file is already gone, so repeated calls still return true.
		/// </summary>
		public static bool DeleteHistoryIndex()
		{
			#region トレース
			object[] objArray1 = new object[0];
			GTrace.TraceDebug("GSendRecvManager::DeleteHistoryIndex start", objArray1);
			#endregion

			//================================
			// フルパスを組み立て
			//================================
			string	sPath = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
			sPath = sPath + "\\Data\\" + Environment.UserName + "\\Log\\History";

			Mutex hMutex = null;
			bool bLocked = false;
			try
			{
				sPath = sPath + "\\ghistory.gdx";

				#region トレース
				object[] objArray2 = new object[0];
				GTrace.TraceInformation("履歴インデックス用のMUTEX構築",objArray2);
				#endregion
				hMutex = new Mutex(false, "GMESSENGER_HISTORY_INDEX");
				#region トレース
				object[] objArray3 = new object[0];
				GTrace.TraceInformation("履歴インデックス用のMUTEXで待ち開始(10秒だけ待ってやる)",objArray3);
				#endregion
				if( !hMutex.WaitOne( 10 * 1000, false ))
				{
					#region トレース
					object[] objArray4 = new object[0];
					GTrace.TraceError(0, "履歴インデックス用のMUTEX待ちで待ちくたびれました。",objArray4);
					#endregion
					return false;
				}
				bLocked = true;

				File.Delete( sPath );
			}
			catch( Exception e )
			{
				object[] objArray5 = new object[1]{e.Message};
				GTrace.TraceError(0, "履歴の全削除でエラーが発生しました。{0}", objArray5);
				return false;
			}
			finally
			{
				#region トレース
				if( hMutex != null)
				{
					if( bLocked )
					{
						hMutex.ReleaseMutex();
						object[] objArray6 = new object[0];
						GTrace.TraceInformation("履歴インデックス用のMUTEXを開放してあげた。",objArray6);
					}
					hMutex.Close();
				}
				#endregion
				#region トレース
				object[] objArray7 = new object[0];
				GTrace.TraceDebug("GSendRecvManager::DeleteHistoryIndex end", objArray7);
				#endregion
			}
			return true;
		}

		#endregion

		#region ファイルに保存

		/// <summary>
		/// Appends one message, header then body, to the current monthly part file in Log\Send or
		/// Log\Receive and reports where it landed. The pointers receive the byte offset of the
		/// header start and the byte length of both parts, and p_sFileName receives the bare part
		/// name such as yyyyMM_03.gxt; GetData needs exactly these three values. The pointers must
		/// be valid for writing, and after a failure the outputs may be only partly set.
		/// </summary>
		public static unsafe bool SaveData( string p_sHeader , string p_sBody , int* p_nFileOffset , int* p_nFileSize , ref string p_sFileName , int p_nSendRecv )
		{
			#region トレース
			object[] objArray1 = new object[0];
			GTrace.TraceDebug("GMessenger::GMSaveData start", objArray1);
			#endregion

			FileStream	hFile = null;

			try
			{
				string	sPath = null;
				
				//================================
				// ファイル名の決定
				//================================
				if( p_nSendRecv == 0 )
				{
					sPath = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
					sPath = sPath + "\\Data\\" + Environment.UserName + "\\Log\\Send";
				}
				else
				{
					sPath = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
					sPath = sPath + "\\Data\\" + Environment.UserName + "\\Log\\Receive";
				}

				//================================
				// 年月フォルダを立てる
				//================================
				string	sDate;
				string	sExecPath;
				sDate = DateTime.Now.ToString("yyyyMM");
				sExecPath = sPath + "\\" + sDate;

				if( !Directory.Exists( sExecPath ) )
				{
					Directory.CreateDirectory( sExecPath );
				}

				string	sFileName;
				int		nLen;

				string[] lF;
				int		iFileNum;
				string	sFF;
				string	sSS;
				int		sC;
				// Part files are named yyyyMM_NN.gxt with a two-digit part number.
				sFF = sDate + "_??.gxt";
				lF = Directory.GetFiles( sExecPath, sFF );
				Array.Sort( lF );
				iFileNum = lF.Length;
				if( iFileNum == 0)
				{
					// The first message of a month starts part 00.
					sFileName = sExecPath + "\\" + sDate + "_00.gxt";
				}
				else
				{
					// GetFiles gives no guaranteed order, so the names are sorted first; the
					// two-digit suffix keeps them the same length, so the last is the newest part.
					sFileName = lF[ iFileNum - 1];
				}

				//==========================
				// ファイルオープン
				//==========================
				hFile = new FileStream( sFileName , FileMode.Append, FileAccess.Write, FileShare.Read );

				// A part over 2 MB (2,097,152 bytes) is closed and the next number is started; the
				// size is checked before writing, so a part can end somewhat past the limit.
				if( hFile.Length > 2048 * 1024 )
				{
					hFile.Close();
					hFile = null;
					// The part number is the two characters before ".gxt": for yyyyMM_03.gxt it
					// reads 3, adds 1 and formats it with "d2" as 04.
					sC = Convert.ToInt32( sFileName.Substring( sFileName.Length - 6 , 2 ) );
					sC = sC + 1;
					sSS = sC.ToString( "d2" );
					sFileName = sExecPath + "\\" + sDate + "_" + sSS + ".gxt";
					// FileMode.Create truncates a file of that name if one already exists.
					hFile = new FileStream( sFileName , FileMode.Create, FileAccess.ReadWrite, FileShare.Read );
				}

				// Text is stored as UTF-16 little-endian, and a new part gets the matching FF FE
				// byte order mark, so every reported offset is at least 2.
				Encoding enc = System.Text.Encoding.Unicode;

				if( hFile.Length == 0 )
				{
					byte[] sFHead = {0xFF,0xFE};
					hFile.Write( sFHead , 0 , 2 );
				}

				*p_nFileOffset = (int)hFile.Length;

				// The offset was taken from the length before writing because Append mode puts the
				// header exactly there. Header and body each get one trailing CRLF, so GetData's
				// split at the first blank line finds the boundary only if the header already ends
				// with its own CRLF.
				byte[]		sHeaderData = enc.GetBytes(p_sHeader + "\r\n");
				byte[]		sBodyData = enc.GetBytes(p_sBody + "\r\n");

				hFile.Write( sHeaderData , 0 , sHeaderData.Length );
				hFile.Write( sBodyData , 0 , sBodyData.Length);

				hFile.Close();
				hFile = null;

				string	sFName;
				// The last 13 characters are the bare name, since yyyyMM_NN.gxt is 6 + 1 + 2 + 4
				// characters long; the reported size counts both encoded parts with their CRLFs,
				// two bytes per UTF-16 code unit.
				sFName = sFileName.Substring( sFileName.Length - 13 );
				*p_nFileSize = sBodyData.Length + sHeaderData.Length;
				p_sFileName = sFName.ToString();
			}
			catch( Exception e )
			{
				object[] objArray2 = new object[1]{e.Message};
				GTrace.TraceError(0, "メッセージの保存でエラーが発生しました。", objArray2);
				return false;
			}
			finally
			{
				// hFile is non-null here only when an exception left the file open.
				if( hFile != null )
				{
					hFile.Close();
				}
			}
			#region トレース
			// The end trace is written only on success, because the catch returns before reaching
			// it.
			object[] objArray3 = new object[0];
			GTrace.TraceDebug("GMessenger::GMSaveData end", objArray3);
			#endregion

			return true;
		}

		#endregion

		#region ファイルから取得

		/// <summary>
		/// Reads one stored message back using an index record's file name, offset and size, and
		/// splits it into header and body at the first CRLF CRLF. Without a blank line the whole
		/// text becomes the header and the body is empty. The body keeps the trailing CRLF that
		/// SaveData appended. On any error false is returned and the ref arguments are left
		/// unchanged.
		/// </summary>
		public static bool GetData( ref string p_sHeader , ref string p_sBody , GSendRecvIndex p_hIndex)
		{
			int		nFileOffset;
			int		nFileSize;
			string	sFileName;
			string	sPath;
			string	sVPath;

			FileStream	hFile = null;

			sFileName = p_hIndex.m_sFileName;
			nFileOffset = p_hIndex.m_nFileOffset;
			nFileSize = p_hIndex.m_nFileSize;
			// 0 means Send and anything else Receive, matching SaveData.
			if( p_hIndex.m_nSendRecv == 0 )
			{
				sVPath = "Send";
			}
			else
			{
				sVPath = "Receive";
			}

			//================================
			// ファイルパスを初期化
			//================================
			sPath = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
			sPath = sPath + "\\Data\\" + Environment.UserName + "\\Log\\" + sVPath + "\\";

			try
			{
				//==========================
				// ファイルオープン
				//==========================
				string	sDate;
				// The month folder is the first six characters of the stored name, yyyyMM from
				// yyyyMM_03.gxt, so m_sFileName must be the bare name SaveData returns; a shorter
				// name throws and yields false.
				sDate = sFileName.Substring( 0 , 6 );
				hFile = new FileStream( sPath + sDate + "\\" + sFileName , FileMode.Open, 
					FileAccess.Read, FileShare.ReadWrite );
				int		nSize = (int)hFile.Length;
				byte[]		WorkData = new byte[nFileSize];

				//==========================
				// 指定領域を取得
				//==========================
				hFile.Seek( nFileOffset , SeekOrigin.Begin);
				// Exactly nFileSize bytes from the stored offset are decoded, so offset and size
				// must be the values SaveData reported, which fall on UTF-16 character boundaries.
				hFile.Read( WorkData , 0 , nFileSize );
				hFile.Close();
				hFile = null;

				string	sText;

				//==========================
				// 文字列に変換
				//==========================
				sText = System.Text.Encoding.Unicode.GetString(WorkData);
				int	nFind;
				nFind = sText.IndexOf("\r\n\r\n");
				if( nFind < 0 )
				{
					p_sHeader = sText;
					p_sBody = "";
				}
				else
				{
					p_sHeader = sText.Substring( 0 , nFind);
					p_sBody = sText.Substring( nFind + 4 );
				}
			}
			catch( Exception e )
			{
				object[] objArray1 = new object[1]{e.Message};
				GTrace.TraceError(0, "メッセージの取得でエラーが発生しました。", objArray1);
				return false;
			}
			finally
			{
				if( hFile != null )
				{
					hFile.Close();
				}
			}

			return true;
		}

		#endregion

		#region 原文の保管
		/// <summary>
		/// Stores the raw mail text as a new numbered file NNNN.txt in Log\Mail\yyyyMM\yyyyMMdd,
		/// taking the first number not yet used. The number is chosen and the file created while
		/// holding a named mutex whose name includes the date, so processes saving on the same day
		/// take turns while different days do not block each other. The text is written as UTF-16
		/// little-endian without a byte order mark.
		/// </summary>
		public static bool SaveOriginalMail(string p_sMailText)
		{
			Mutex hMutex = null;
			bool bLocked = false;
			string	sPath = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
			sPath = sPath + "\\Data\\" + Environment.UserName + "\\Log\\Mail\\";

			FileStream hFile = null;
			string	sPath2;
			try
			{
				//================================
				// ファイル名の決定
				//================================

				int	nCnt = 0;
				DateTime now = DateTime.Now;
				string	sFileName;
				string	sPath3;
				string	sDate;

				sFileName = "GMESSENGER_MESSAGE_MAIL_";

				sDate = string.Format("{0:yyyyMM}\\{0:yyyyMMdd}",now);
				sFileName = sFileName + string.Format( "{0:yyyyMM}_{0:yyyyMMdd}",now);
				sPath2 = string.Format("{0}\\{1}",sPath,sDate);

				//================================
				// 年月フォルダを立てる
				//================================
				if( !Directory.Exists( sPath2 ) )
				{
					Directory.CreateDirectory( sPath2 );
				}

				#region トレース
				object[] objArray6 = new object[0];
				GTrace.TraceInformation("メール保存用のMUTEX構築",objArray6);
				#endregion
				hMutex = new Mutex(false, sFileName);
				#region トレース
				object[] objArray7 = new object[0];
				GTrace.TraceInformation("メール保存用のMUTEXで待ち開始(10秒だけ待ってやる)",objArray7);
				#endregion
				if( !hMutex.WaitOne( 10 * 1000, false ))
				{
					#region トレース
					object[] objArray8 = new object[0];
					GTrace.TraceError(0, "メール保存用のMUTEX待ちで待ちくたびれました。",objArray8);
					#endregion
					return false;
				}
				bLocked = true;

				// Probes upward from 0000: with 0000 to 0002 present it picks 0003, and a gap left
				// by a deleted file is reused.
				while( true )
				{
					sPath3 = sPath2 + "\\" + nCnt.ToString("d4")+".txt";
					if( !File.Exists( sPath3 ) )
					{
						break;
					}
					nCnt++;
				}

				byte[]		sData = System.Text.Encoding.Unicode.GetBytes(p_sMailText);

				// CreateNew throws if the file appeared after the probe, which turns into a false
				// return instead of an overwrite.
				hFile = new FileStream( sPath3 , FileMode.CreateNew, FileAccess.Write, FileShare.Read );
				hFile.Write( sData , 0 , sData.Length );
				hFile.Close();
				hFile = null;

			}
			catch( Exception e )
			{
				#region トレース
				object[] objArray9 = new object[1]{e.Message};
				GTrace.TraceError(0, "メールの保存でエラー発生。{0}",objArray9);
				#endregion

				return false;
			}
			#region 終了処理
			finally
			{
				if( hFile != null )
				{
					hFile.Close();
				}
				#region トレース
				if( hMutex != null)
				{
					if( bLocked )
					{
						hMutex.ReleaseMutex();
						object[] objArray10 = new object[0];
						GTrace.TraceInformation("インデックス用のMUTEXを開放してあげた。",objArray10);
					}
					hMutex.Close();
				}
				#endregion
			}
			#endregion
			return true;
		}
		#endregion

		#region 送信添付ファイルの保存

		/// <summary>
		/// Copies the files named in p_hArrayAttach into a fresh numbered folder
		/// Log\Send\Attach\yyyyMM\yyyyMMdd\NNNN and returns that folder through p_sAttachDir
		/// relative to the Attach folder, such as yyyyMM\yyyyMMdd\0002. Returns false if any copy
		/// fails; files copied before the failure stay in the folder.
		/// </summary>
		public static bool SaveAttachForSendLog(string[] p_hArrayAttach, ref string p_sAttachDir)
		{
			//==========================
			// 添付ファイルの保存
			//==========================
			string	sPath;
			string	sFName;
			string	sFileName;
			string	sAttachPath;

			try
			{
				int			nFileCnt;

				nFileCnt = 0;
				sAttachPath = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
				sAttachPath = sAttachPath + "\\Data\\" + Environment.UserName + "\\Log\\Send\\" + "Attach";

				//================================
				// 年月フォルダを立てる
				//================================
				string	sExecPath;
				DateTime now = DateTime.Now;
				// p_sAttachDir already ends with a separator, so the number appended below becomes
				// its last path segment.
				p_sAttachDir = string.Format("{0:yyyyMM}\\{0:yyyyMMdd}\\",now);
				sExecPath = string.Format("{0}\\{1}",sAttachPath,p_sAttachDir);

				// Probes 0000, 0001 and onward and takes the first folder that does not exist; an
				// empty p_hArrayAttach still creates that folder.
				while( true )
				{
					sPath = sExecPath + nFileCnt.ToString( "d4" );
					if( !Directory.Exists( sPath ) )
					{
						Directory.CreateDirectory( sPath );
						p_sAttachDir = p_sAttachDir + nFileCnt.ToString( "d4" );
						foreach( string oFName in p_hArrayAttach )
						{
							int		nLastSlash;

							// Only the part after the last path separator is kept as the target name.
							// Two sources with the same name overwrite each other because of the
							// overwrite flag.
							nLastSlash = oFName.LastIndexOfAny(new char[] { '\\', '/' });
							sFName = oFName.Substring( nLastSlash + 1);
							sFileName = sPath + "\\" + sFName;
							File.Copy( oFName, sFileName , true );
						}
						break;
					}
					nFileCnt++;
				}
			}
			catch( Exception e )
			{
				object[] objArray1 = new object[1]{e.Message};
				GTrace.TraceError(0, "送信添付ファイルの保存でエラーが発生しました。", objArray1);
				return false;
			}

			return true;
		}

		#endregion

		#region 受信添付ファイルの保存

		/// <summary>
		/// Writes received attachments, given as parallel lists of data and names, into a fresh
		/// numbered folder Log\Receive\Attach\yyyyMM\yyyyMMdd\NNNN and returns its relative path
		/// through p_sAttachDir, like the send variant. Item nCnt of p_hListAttach must be a byte[]
		/// and is paired with name nCnt; a shorter name list or a non-byte[] item ends in false,
		/// with earlier files kept.
		/// </summary>
		public static bool SaveAttachForReceiveLog(ArrayList p_hListAttach, ArrayList p_hListAttName,ref string p_sAttachDir)
		{
			FileStream	hFile = null;

			//==========================
			// 添付ファイルの保存
			//==========================
			string	sPath;
			string	sFileName;
			string	sAttachPath;
			try
			{
				int			nFileCnt;
				//================================
				// 添付ファイルのパスを初期化
				//================================
				nFileCnt = 0;
				sAttachPath = System.IO.Path.GetDirectoryName( Assembly.GetExecutingAssembly().Location );
				sAttachPath = sAttachPath + "\\Data\\" + Environment.UserName + "\\Log\\Receive\\" + "Attach";

				//================================
				// 年月フォルダを立てる
				//================================
				string	sExecPath;
				DateTime now = DateTime.Now;
				p_sAttachDir = string.Format("{0:yyyyMM}\\{0:yyyyMMdd}\\",now);
				sExecPath = string.Format("{0}\\{1}",sAttachPath,p_sAttachDir);

				while( true )
				{
					sPath = sExecPath + nFileCnt.ToString( "d4" );
					if( !Directory.Exists( sPath ) )
					{
						Directory.CreateDirectory( sPath );
						p_sAttachDir = p_sAttachDir + nFileCnt.ToString( "d4" );
						for( int nCnt = 0; nCnt < p_hListAttach.Count ; nCnt++ )
						{
							// GetFileName drops any directory part of the received name, so
							// dir\file.txt becomes file.txt.
							string	sAttName = System.IO.Path.GetFileName( Convert.ToString( p_hListAttName[nCnt] ) );
							sFileName = sPath + "\\" + sAttName;
							// The trailing separator stops a sibling folder whose name merely
							// starts with the same text from passing the prefix test.
							string	sFullDir = System.IO.Path.GetFullPath( sPath + "\\" );
							// Rejects names that still resolve outside the numbered folder after
							// normalization; a name of ".." resolves to the parent folder and
							// fails the test, and the throw makes the whole save report false.
							if( !System.IO.Path.GetFullPath( sFileName ).StartsWith( sFullDir, StringComparison.OrdinalIgnoreCase ) )
							{
								throw new IOException( "添付ファイル名が不正です。" + sAttName );
							}
							// FileMode.Create overwrites an earlier attachment with the same name
							// in this folder.
							hFile = new FileStream( sFileName , FileMode.Create, FileAccess.ReadWrite, FileShare.Read );
							byte[]	sDataArray = (byte[])p_hListAttach[nCnt];
							hFile.Write( sDataArray , 0 , sDataArray.Length );
							hFile.Close();
							hFile = null;
						}
						break;
					}
					nFileCnt++;
				}
			}
			catch( Exception e )
			{
				object[] objArray1 = new object[1]{e.Message};
				GTrace.TraceError(0, "受信添付ファイルの保存でエラーが発生しました。", objArray1);
				return false;
			}
			finally
			{
				if( hFile != null )
				{
					hFile.Close();
				}
			}

			return true;
		}

		#endregion
	}

	#endregion
}
