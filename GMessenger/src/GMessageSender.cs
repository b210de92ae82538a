/*
 * Sends a messenger message to every address in a list, or only to a chosen subset, and tests
 * connections to those addresses, all on background threads that report progress per address to a
 * result dialog. Send and ConnectTest copy their arguments into a parameter object and start
 * SendThread or ConnectThread. These start one worker per address (SendMsgThread over TCP,
 * SmtpMsgThread by mail, or ConnectTestThread), then poll every 100 ms until all workers end, the
 * dialog asks to stop, or a time limit passes. Each worker returns its outcome in its own
 * ArrayList: an empty string means success, and any other string is the failure text. Workers
 * still running at the end are aborted, and the dialog is then told that all threads have ended.
 */
using System;
using System.Web.Mail;
using System.Text;
using System.Net;
using System.Net.Sockets;
using System.Net.Security;
using System.IO;
using System.Windows.Forms;
using System.Threading;
using System.Collections;
using System.Diagnostics;
using GMessageLib;

namespace GMessenger
{
	/// <summary>
	/// Client(メッセンジャー)からの呼び出しクラス
	/// </summary>
	public partial class GMessageSender : IDisposable
	{
		/// <summary>
		/// 字送りの速さ(X-GMessenger-Speed)
		/// </summary>
		private const int SPEED = 10;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public GMessageSender()
		{			
		}

		private void ReleaseResources()
		{
		}

		/// <summary>
		/// メッセージ送信メソッド
		/// </summary>
		/// <remarks>
		/// 処理内容
		///　① いくつかのパラメータのセット
		///　② スレッドの開始
		/// </remarks>
		/// <returns>成功=true/失敗=false</returns>
		public bool Send(GAddressCollection p_hAddresses, 
				int p_nWidth, 
				int p_nHeight, 
				string p_sBody, 
				string p_sPluginName, 
				int p_nBodyType, 
				string[] p_hArrayAttach, 
				bool p_bSecret,  
				GForm p_hForm, 
				GSendResult p_hSendResult,
				int[] p_hReSendSelects)
		{
			try
			{
				// Everything SendThread needs travels in this one object, because
				// ParameterizedThreadStart passes a single object argument.
				GMessageThreadParam hParam = new GMessageThreadParam();
				hParam.m_hAddresses = p_hAddresses;
				hParam.m_nWidth = p_nWidth;
				hParam.m_nHeight =p_nHeight;
				hParam.m_sBody = p_sBody;
				hParam.m_sPluginName = p_sPluginName;
				hParam.m_nBodyType = p_nBodyType;
				hParam.m_hArrayAttach = p_hArrayAttach;
				hParam.m_bSecret = p_bSecret;
				hParam.m_hForm = p_hForm;
				hParam.m_hSendResult = p_hSendResult;
				hParam.m_hReSendSelects = p_hReSendSelects;

				// スレッド開始
				Thread hThread = new Thread(new ParameterizedThreadStart(SendThread));
				// A background thread does not keep the process alive if the application exits
				// while a send is still running.
				hThread.IsBackground = true;
                // SetApartmentState must be called before Start; on a thread that has already
                // started it throws, and the catch below would then return false.
                hThread.SetApartmentState(ApartmentState.STA);
				hThread.Start(hParam);
			}
			catch(Exception hEx)
			{
				object[] obj = {hEx.Message};
				GTrace.TraceError(0,"送信でエラーが発生しました。{0}",obj);
				return false;
			}

			// true only means that the send thread started; the results for each address reach the
			// dialog later through m_hSendResult.
			return true;
		}
		/// <summary>
		/// 接続テストメソッド
		/// </summary>
		/// <returns>成功=true/失敗=false</returns>
		public bool ConnectTest(GAddressCollection p_hAddresses, 
								GForm p_hForm, 
								GSendResult p_hSendResult,
								int[] p_hReSendSelects)
		{
			try
			{
				// ConnectThread needs only the addresses, the form, the dialog and the optional
				// reselect list, so no message content is copied.
				GConnectThreadParam hParam = new GConnectThreadParam();
				hParam.m_hAddresses = p_hAddresses;
				hParam.m_hForm = p_hForm;
				hParam.m_hSendResult = p_hSendResult;
				hParam.m_hReSendSelects = p_hReSendSelects;

				// スレッド開始
				Thread hThread = new Thread(new ParameterizedThreadStart(ConnectThread));
				hThread.IsBackground = true;
                // As in Send, the apartment state has to be set before Start is called.
                hThread.SetApartmentState(ApartmentState.STA);
				hThread.Start(hParam);
			}
			catch(Exception hEx)
			{
				object[] obj = {hEx.Message};
				GTrace.TraceError(0,"接続テストでエラーが発生しました。{0}",obj);
				return false;
			}

			return true;
		}

		/// <summary>
		/// 接続テスト処理スレッド
		/// </summary>
		/// <returns>なし</returns>
		static private void ConnectThread(object p_hObj)
		{
			GTrace.TraceDebug("GMessageSender::ConnectThread start");
			// The argument must be the GConnectThreadParam that ConnectTest builds.
			GConnectThreadParam hParam = (GConnectThreadParam)p_hObj;
			try
			{
				// 宛先リストのサイズ分のスレッドを用意
				Thread[] hArrayThread = new Thread[hParam.m_hAddresses.Length];
				// スレッドの返却値
				ArrayList[] hArrayReturn = new ArrayList[hParam.m_hAddresses.Length];

				// 宛先単位で
				for(int i=0; i<hParam.m_hAddresses.Length; i++)
				{
					// With a reselect list, only the indexes it contains are tested; for example,
					// selects {0, 2} on three addresses leaves index 1 with a null thread and no
					// dialog update.
					if(hParam.m_hReSendSelects != null)
					{
						bool bNextFlag = false;

						// 送信対象か
						for(int j=0; j<hParam.m_hReSendSelects.Length; j++)
						{
							if(hParam.m_hReSendSelects[j] == i)
							{
								bNextFlag = true;
								break;
							}
						}
					
						if(bNextFlag == false)
						{
							hArrayThread[i] = null;
							continue;
						}
					}

					// デフォルトでの送信先を取得
					int nSendDefault = hParam.m_hAddresses[i].SendDefault;
			
					// 送信タイプから送信判断する
					if(nSendDefault == 0 ||
						nSendDefault == 1)
					{
						// 接続テスト開始をダイアログに表示
						object[] obj = {i, 0, "接続テスト開始.."};
						// Dialog rows are addressed by the address index i; status 0 is paired
						// here with the start text.
						hParam.m_hSendResult.Invoke(hParam.m_hSendResult.hModifySendListDelegate, obj);

						// 接続テスト用Parameter
						GConnectTestThreadParam hTestParam = new GConnectTestThreadParam();
						hTestParam.m_hAddress = hParam.m_hAddresses[i];
						// 返却値取得用列挙
						hArrayReturn[i] = new ArrayList();
						hTestParam.m_hArrayReturn = hArrayReturn[i];

						// スレッド開始
						Thread hThread = new Thread(new ParameterizedThreadStart(ConnectTestThread));
						hThread.IsBackground = true;
						hThread.Start(hTestParam);

						// スレッドを追加
						hArrayThread[i] = hThread;
					}
					else
					{
						// 接続テストは行わない
						object[] obj = {i, 3, "接続テスト対象ではありません。"};
						// SendDefault values other than 0 and 1, such as the mail value 2 used by
						// SendThread, have no TCP endpoint to test, so the row gets status 3 and
						// no thread.
						hParam.m_hSendResult.Invoke(hParam.m_hSendResult.hModifySendListDelegate, obj);
						hArrayThread[i] = null;
					}
				}
					
				// 処理中フラグ配列を生成
				bool[] bThreadFlag = new bool[hArrayThread.Length];
				// Skipped or untested addresses have no thread and count as already finished, so
				// the wait loop watches only the tests that were started.
				for(int i=0; i<hArrayThread.Length; i++)
				{
					if(hArrayThread[i] != null)
						bThreadFlag[i] = false;
					else
						bThreadFlag[i] = true;
				}

				// 最大待ち時間 15[sec]
				bool bStopFlag = false;
				// 150 rounds with a 100 ms sleep give the limit of about 15 seconds; DoEvents
				// processes window messages queued for this thread while it waits.
				for(int i=0; i<150; i++)
				{
					Application.DoEvents();
					Thread.Sleep(100);

					// 中止確認
					try
					{
						// Invoke runs the dialog's stop check on the dialog's thread; if the
						// dialog is gone, Invoke throws and the wait ends, but bStopFlag stays
						// false, so any aborted rows later get the forced-end text.
						bStopFlag = (bool)hParam.m_hSendResult.Invoke(hParam.m_hSendResult.hIsStopDelegate);
						if(bStopFlag == true)
							break;
					}
					catch(Exception)
					{
						// パラメータエラー。ダイアログがなくなったと考える
						break;
					}

					// スレッドの終了確認
					for(int j=0; j<hArrayThread.Length; j++)
					{
						// 終了処理が済んでいなくて
						// かつ
						// スレッドが生存していない場合は終了している
						if(bThreadFlag[j] == false && 
							hArrayThread[j].IsAlive == false)
						{
							// The flag is set first so that each finished test is reported exactly
							// once across later rounds.
							bThreadFlag[j] = true;

							string sMessage = (string)hArrayReturn[j][0];
							int nResult;

							// An empty string is the success convention of ConnectTestThread; any
							// other text is its error message and is appended after the failure
							// prefix.
							if(sMessage == "")
							{
								// 成功
								sMessage = "接続成功";
								nResult = 1;
							}
							else
							{
								// 失敗
								sMessage = "接続失敗。" + sMessage;
								nResult = 2;
							}

							// 表示を変更
							try
							{
								 object[] obj = {j,
													nResult,
													sMessage};
								 hParam.m_hSendResult.Invoke(hParam.m_hSendResult.hModifySendListDelegate, obj);
							}
							catch(Exception)
							{
								// パラメータエラー。ダイアログがなくなったと考える
								Trace.TraceWarning("送信ダイアログがないよ。");
							}
						}
					}

					// 全部終了していないか
					bool bEndFlag = true;
					// The wait ends early once every flag is true, which means every started test
					// has been reported.
					for(int j=0; j<hArrayThread.Length; j++)
					{
						if(bThreadFlag[j] == false)
						{
							bEndFlag = false;
							break;
						}
					}

					// 終了していたらおしまい
					if(bEndFlag == true)
						break;
				}
				
				// A flag that is still false means the thread was running when the wait ended by
				// stop, lost dialog or timeout; Abort ends it, and the row gets status 3 with the
				// stop text if the user stopped, otherwise status 2 with the forced-end text.
				for(int i=0; i<hArrayThread.Length; i++)
				{
					// 強制終了確認
					if(bThreadFlag[i] == false)
					{
						// 中止している場合は中止
						hArrayThread[i].Abort();

						// NGを返却
						try
						{
							object[] obj = new object[3];
							obj[0] = i;
							if(bStopFlag == true)
							{
								obj[2] = "中断しました。";
								obj[1] = 3;
							}
							else
							{
								obj[2] = "接続失敗。なかなか終わらなかったので強制終了しました。";
								obj[1] = 2;
							}
							hParam.m_hSendResult.Invoke(hParam.m_hSendResult.hModifySendListDelegate, obj);

						}
						catch(Exception)
						{
							// パラメータエラー。ダイアログがなくなったと考える
							Trace.TraceWarning("送信ダイアログがないよ。");
						}
					}
				}
			}
			catch(Exception hException)
			{
				// Unexpected errors go to the trace log and, if the dialog still exists, to its
				// alert delegate with argument 2.
				string sAlert = string.Format("接続テストでエラーが発生しました。{0}", hException.Message);
				GTrace.TraceError(0, sAlert);
				try
				{
					object[] hParams = {sAlert,
										   2};
					hParam.m_hSendResult.Invoke(hParam.m_hSendResult.hAlertDelegate, hParams);
				}
				catch(Exception)
				{
					// パラメータエラー。ダイアログがなくなったと考える
					Trace.TraceWarning("送信ダイアログがないよ。");
				}
			}
			finally
			{
				// This runs on every path out of the try, so the dialog always gets the
				// end-of-threads signal; a missing dialog is only traced.
				try
				{
					// 終了信号を送信
					hParam.m_hSendResult.Invoke(hParam.m_hSendResult.hEndAllThreadDelegate);
				}
				catch(Exception)
				{
					// パラメータエラー。ダイアログがなくなったと考える
					Trace.TraceWarning("送信ダイアログがないよ。");
				}

				GTrace.TraceDebug("GMessageSender::ConnectThread end");
			}
		}

		/// <summary>
		/// 送信操作スレッド
		/// </summary>
		/// <remarks>
		/// 送信用メッセージ生成
		/// メッセージヘッダ・ボディ・添付ファイル暗号化
		/// 接続確認
		/// メッセージ送信
		/// 送信完了確認
		/// </remarks>
		/// <returns>なし</returns>
		static private void SendMsgThread(object p_hObj)
		{
			GTrace.TraceDebug("GMessageSender::SendMessageThread start");

			// The argument is the GSendMessageThreadParam that SendThread builds for one address.
			GSendMessageThreadParam hParam = (GSendMessageThreadParam)p_hObj;
			try
			{
				// 暗号化クラスの生成
				GCrypto hCrypto = new GCrypto();

				// Encrypto fills these arrays by reference; their lengths feed the size fields of
				// the start record.
				byte[] pHeadCrypto = null;
				byte[] pBodyCrypto = null;
			
				// 暗号化
				hCrypto.Encrypto(ref pHeadCrypto, hParam.m_sMsgHead);
				hCrypto.Encrypto(ref pBodyCrypto, hParam.m_sMsgBody);

				// System.Text.Encoding
				Encoding enc = Encoding.Unicode;

				// Socket生成
				Socket hSocket = null; 

				byte[] pBytes = null;
				
				// GReceiver is disposed when this block ends, including on the early returns
				// below.
				using(GReceiver hReceive = new GReceiver())
				{
					// メッセージ開始を通知
					GMsgMessage st_Msg = new GMsgMessage();
					st_Msg.m_nHeaderSize = pHeadCrypto.Length;
					st_Msg.m_nBodySize = pBodyCrypto.Length;

					st_Msg.m_stMsgHeader.m_nType = 4097;
					// The type is 4097, and the size covers the whole transmission, fixed record
					// plus both encrypted parts; for example, a 64-byte encrypted header and a
					// 256-byte body add 320 to GMsgMessage.GetSize().
					st_Msg.m_stMsgHeader.m_nSize = GMsgMessage.GetSize() + st_Msg.m_nBodySize + st_Msg.m_nHeaderSize;

					byte[] pMsg = st_Msg.GetBytes();

					// 送信先IP、ポート取得
					string sIp;
					int nPort;
					// SendDefault 1 picks the secondary IP and port, and any other value picks the
					// primary; the name is resolved by DNS and the first address returned is used.
					if(hParam.m_hAddress.SendDefault == 1)
					{
						sIp = hParam.m_hAddress.IPSecondary;
						nPort = hParam.m_hAddress.PortSecondary;
					}
					else
					{
						sIp = hParam.m_hAddress.IPPrimary;
						nPort = hParam.m_hAddress.PortPrimary;
					}

					// 送信先のIPEndPointを取得とSocket生成
					IPEndPoint hIpEndPoint = new IPEndPoint(System.Net.Dns.GetHostEntry(sIp).AddressList[0], nPort);
				
					// ソケット　アドレスファミリ,ソケットの種類,プロトコル
					hSocket = new Socket(hIpEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				
					// 接続
					hSocket.Connect(hIpEndPoint);

					// 結果受信待ち
					pBytes = hReceive.ReceiveData(hSocket);
				
					// The peer replies first after Connect; null from ReceiveData means no reply
					// arrived. Each early return in this method skips the final empty-string
					// entry, so the error text is the list's only entry.
					if(pBytes == null)
					{
						// 通信中に切断された
						GTrace.TraceError(0,"メッセージ送信時の接続戻りの受信に失敗しました。");
												
						// スレッドの返却値取得用リストに返却値を追加
						hParam.m_hArrayReturn.Add("メッセージ送信時の接続戻りの受信に失敗しました。");
						return;
					}

					// ヘッダ情報取得
					GMsgHeader st_Header = new GMsgHeader();
					st_Header.SetBytes(pBytes);

					// Header type 0 is the only reply accepted; anything else closes the socket
					// and ends this address.
					if(st_Header.m_nType != 0)
					{
						// 状態異常
						GTrace.TraceError(0,"メッセージ送信時の接続でエラーが返されました。");
						
						// 接続を切る
						hSocket.Close();
				
						// スレッドの返却値取得用リストに返却値を追加
						hParam.m_hArrayReturn.Add("メッセージ送信時の接続でエラーが返されました。");
						return;
					}

					// 受取ステータスを文字列で保持
					string sStatus = enc.GetString(pBytes, GMsgHeader.GetSize(), st_Header.m_nSize-GMsgHeader.GetSize()); 

					// 送信
					hSocket.Send(pMsg);
					// Order matters: the start record, then the encrypted header, then the
					// encrypted body, all sent before one reply is read.
					hSocket.Send(pHeadCrypto);
					hSocket.Send(pBodyCrypto);

					// 結果受信待ち
					pBytes = hReceive.ReceiveData(hSocket);
				
					if(pBytes == null)
					{
						// 通信中に切断された
						GTrace.TraceError(0,"メッセージ送信時の送信戻りの受信に失敗しました。");
						
						// スレッドの返却値取得用リストに返却値を追加
						hParam.m_hArrayReturn.Add("メッセージ送信時の送信戻りの受信に失敗しました。");
						return;
					}

					// ヘッダ情報取得
					st_Header.SetBytes(pBytes);

					if(st_Header.m_nType != 0)
					{
						// The status text follows the header: bytes from GMsgHeader.GetSize() up
						// to m_nSize, decoded as UTF-16; for example, m_nSize 40 with an 8-byte
						// header gives 32 bytes, or 16 characters.
						string sStatusMessage = enc.GetString(pBytes, GMsgHeader.GetSize(), st_Header.m_nSize-GMsgHeader.GetSize());

						// 状態異常
						GTrace.TraceError(0,"メッセージ送信時のデータ送信でエラーが返されました。{0}",sStatusMessage);
						
						// 接続を切る
						hSocket.Close();
				
						// スレッドの返却値取得用リストに返却値を追加
						hParam.m_hArrayReturn.Add("メッセージ送信時のデータ送信でエラーが返されました。" + sStatusMessage);
						return;
					}

					// 添付ファイル送信
					// 添付ファイル番号
					int nAttachIndex = 0;
					// Attachments are sent one at a time after the message is accepted, and each
					// waits for its own reply before the next one is sent.
					if(hParam.m_hArrayAttachByte != null)
					{
						// 暗号化した添付ファイルを配列化
						foreach(byte[] pAttach in hParam.m_hArrayAttachByte)
						{
							// 登録がなければ次へ
							if(pAttach == null)
							{
								// A null entry still advances the index, so the file names stay
								// aligned with the byte arrays.
								nAttachIndex++;
								continue;
							}

							// NULLではない
							// 暗号化
							byte[] pAttachCrypto = null;
							// Each attachment is encrypted here, in each worker, because
							// SendThread passes the same plain bytes to every worker.
							hCrypto.Encrypto(ref pAttachCrypto, pAttach);

							// 添付ファイル送信
							// 添付ファイル情報
							GMsgAttach st_Attach = new GMsgAttach();
							st_Attach.m_sFileName = hParam.m_hArrayFileName[nAttachIndex];
							st_Attach.m_nAttachSize = pAttach.Length;
							st_Attach.m_nAttachCryptoSize = pAttachCrypto.Length;
							
							st_Attach.m_stMsgHeader.m_nType = 4098;
							// The type is 4098, and the size is the fixed attachment record plus
							// the encrypted bytes; m_nAttachSize keeps the plain length.
							st_Attach.m_stMsgHeader.m_nSize = GMsgAttach.GetSize() + st_Attach.m_nAttachCryptoSize;

							byte[] pAttachInfo = st_Attach.GetBytes();

							// 送信
							hSocket.Send(pAttachInfo);
							hSocket.Send(pAttachCrypto);

							// 結果受信待ち
							pBytes = hReceive.ReceiveData(hSocket);
					
							if(pBytes == null)
							{
								// 通信中に切断された
								GTrace.TraceError(0,"添付ファイル送信時の送信戻りの受信に失敗しました。");
								
								// スレッドの返却値取得用リストに返却値を追加
								hParam.m_hArrayReturn.Add("添付ファイル送信時の送信戻りの受信に失敗しました。");
								return;
							}

							// ヘッダ情報取得
							st_Header.SetBytes(pBytes);

							if(st_Header.m_nType != 0)
							{
								string sStatusMessage = enc.GetString(pBytes, GMsgHeader.GetSize(), st_Header.m_nSize-GMsgHeader.GetSize());

								// 状態異常
								GTrace.TraceError(0,"添付ファイル送信時のデータ送信でエラーが返されました。{0}",sStatusMessage);
								
								// 接続を切る
								hSocket.Close();
					
								// スレッドの返却値取得用リストに返却値を追加
								hParam.m_hArrayReturn.Add("添付ファイル送信時のデータ送信でエラーが返されました。" + sStatusMessage);
								return;
							}

							nAttachIndex++;
						}
					}

					// 完了通知送信
					GMsgSender.SendQuit(hSocket);

					// 送信完了応答待ち
					pBytes = hReceive.ReceiveData(hSocket);

					// ヘッダ情報取得
					if(pBytes != null)
						st_Header.SetBytes(pBytes);

					// The reply to the quit message is parsed when present but not checked, so
					// reaching this close counts as success.
					hSocket.Close();
				}
			}				
			catch (Exception hEx)
			{
				// Any exception ends this address with a single prefixed message, and the return
				// skips the success entry below.
				string sResult = string.Format("メッセージの送信でエラーが発生しました。{0}",hEx.Message);
				GTrace.TraceError(0, sResult);
	
				// スレッドの返却値取得用リストに返却値を追加
				hParam.m_hArrayReturn.Add(sResult);
				return;
			}
			finally
			{
				GTrace.TraceDebug("GMessageSender::SendMessageThread end");
			}

			// スレッドの返却値取得用リストに返却値を追加
			hParam.m_hArrayReturn.Add("");
		}

		/// <summary>
		/// 接続テスト操作スレッド
		/// </summary>
		/// <remarks>
		/// 接続確認
		/// </remarks>
		/// <returns>なし</returns>
		static private void ConnectTestThread(object p_hObj)
		{
			GTrace.TraceDebug("GMessageSender::SendMessageThread start");

			// This runs the same handshake as SendMsgThread without any payload: connect, expect a
			// type 0 reply, send quit, close.
			GConnectTestThreadParam hParam = (GConnectTestThreadParam)p_hObj;
			try
			{
				// Socket生成
				Socket hSocket = null; 

				byte[] pBytes = null;
				
				using(GReceiver hReceive = new GReceiver())
				{
					// 送信先IP、ポート取得
					string sIp;
					int nPort;
					// The endpoint is chosen by the same rule as in SendMsgThread: SendDefault 1
					// uses the secondary address, anything else the primary.
					if(hParam.m_hAddress.SendDefault == 1)
					{
						sIp = hParam.m_hAddress.IPSecondary;
						nPort = hParam.m_hAddress.PortSecondary;
					}
					else
					{
						sIp = hParam.m_hAddress.IPPrimary;
						nPort = hParam.m_hAddress.PortPrimary;
					}

					// 送信先のIPEndPointを取得とSocket生成
					IPEndPoint hIpEndPoint = new IPEndPoint(System.Net.Dns.GetHostEntry(sIp).AddressList[0], nPort);
				
					// ソケット　アドレスファミリ,ソケットの種類,プロトコル
					hSocket = new Socket(hIpEndPoint.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
				
					// 接続
					hSocket.Connect(hIpEndPoint);

					// 結果受信待ち
					pBytes = hReceive.ReceiveData(hSocket);
				
					if(pBytes == null)
					{
						// 通信中に切断された
						GTrace.TraceError(0,"接続戻りの受信に失敗しました。");
												
						// スレッドの返却値取得用リストに返却値を追加
						hParam.m_hArrayReturn.Add("接続戻りの受信に失敗しました。");
						return;
					}

					// ヘッダ情報取得
					GMsgHeader st_Header = new GMsgHeader();
					st_Header.SetBytes(pBytes);

					if(st_Header.m_nType != 0)
					{
						// 状態異常
						GTrace.TraceError(0,"接続でエラーが返されました。");
						
						// 接続を切る
						hSocket.Close();
				
						// スレッドの返却値取得用リストに返却値を追加
						hParam.m_hArrayReturn.Add("接続でエラーが返されました。");
						return;
					}

					// 切断メッセージ送信
					GMsgSender.SendQuit(hSocket);

					// 送信完了応答待ち
					pBytes = hReceive.ReceiveData(hSocket);

					// ヘッダ情報取得
					if(pBytes != null)
						st_Header.SetBytes(pBytes);

					hSocket.Close();
				}
			}				
			catch (Exception hEx)
			{
				string sResult = string.Format("接続テストでエラーが発生しました。{0}",hEx.Message);
				GTrace.TraceError(0, sResult);
	
				// スレッドの返却値取得用リストに返却値を追加
				hParam.m_hArrayReturn.Add(sResult);
				return;
			}
			finally
			{
				GTrace.TraceDebug("GMessageSender::SendMessageThread end");
			}

			// スレッドの返却値取得用リストに返却値を追加
			hParam.m_hArrayReturn.Add("");
		}

		/// <summary>
		/// 送信処理スレッド
		/// </summary>
		/// <remarks>
		/// 処理内容
		///　① メッセージヘッダの生成と添付ファイルの読み込み
		///　② 宛先ごとに送信スレッド(TCP:SendMsgThread/SMTP:SmtpMsgThread)を開始して結果を表示
		///　③ 送信したメッセージをログと履歴に保存
		/// </remarks>
		/// <returns>なし</returns>
		static private unsafe void SendThread(object p_hObj)
		{
			GTrace.TraceDebug("GMessageSender::SendThread start");
			GMessageThreadParam hParam = (GMessageThreadParam)p_hObj;
			try
			{
				// The profile supplies the sender name and address and all SMTP settings.
				GPrivateProfile hProfile = hParam.m_hForm.PrivateProfile;

				// 宛先 名前(アドレス),名前(アドレス)...
				string sTo = "";
				for(int i=0; i<hParam.m_hAddresses.Length; i++)
				{
					GAddress hAddress = hParam.m_hAddresses[i];
					if(sTo != "")
						sTo += ",";
					// Each entry is Name(target), where target is the email address for
					// SendDefault 2, the secondary IP for 1 and the primary IP otherwise; entries
					// are joined by commas, for example Name(a),Name(b).
					sTo += hAddress.Name + "(" + (hAddress.SendDefault == 2 ? hAddress.EmailAddress : hAddress.SendDefault == 1 ? hAddress.IPSecondary : hAddress.IPPrimary) + ")";
				}

				// メッセージヘッダ(受信側はGSendRecvManager.AnalyzeRecvHeaderで読む)
				string sHead = "X-GMessenger-Id: " + Guid.NewGuid().ToString("N") + "\r\n"
					+ "X-GMessenger-From: " + hProfile.Name + "(" + hProfile.EmailAddress + ")\r\n"
					+ "X-GMessenger-To: " + sTo + "\r\n"
					+ "X-GMessenger-Size: " + hParam.m_nWidth + "," + hParam.m_nHeight + "\r\n"
					+ "X-GMessenger-Plugin: " + hParam.m_sPluginName + "\r\n"
					+ "X-GMessenger-Speed: " + SPEED + "\r\n"
					+ "X-GMessenger-Hosyu: " + (hParam.m_bSecret ? 1 : 0) + "\r\n"
					+ "X-GMessenger-Date: " + DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss") + "\r\n"
					+ "X-GMessenger-BodyType: " + hParam.m_nBodyType + "\r\n"
					+ "X-GMessenger-MsgType: 0\r\n";

				// 添付ファイル読み込み
				byte[][] hArrayAttachByte = null;
				// Files are read whole before any worker starts; a read failure throws to the
				// outer catch and no address is tried. The header above, with a fresh GUID, is
				// shared by all addresses.
				string[] hArrayFileName = null;
				if(hParam.m_hArrayAttach != null)
				{
					hArrayAttachByte = new byte[hParam.m_hArrayAttach.Length][];
					hArrayFileName = new string[hParam.m_hArrayAttach.Length];
					for(int i=0; i<hParam.m_hArrayAttach.Length; i++)
					{
						hArrayAttachByte[i] = File.ReadAllBytes(hParam.m_hArrayAttach[i]);
						hArrayFileName[i] = Path.GetFileName(hParam.m_hArrayAttach[i]);
					}
				}

				// 宛先リストのサイズ分のスレッドを用意
				Thread[] hArrayThread = new Thread[hParam.m_hAddresses.Length];
				// スレッドの返却値
				ArrayList[] hArrayReturn = new ArrayList[hParam.m_hAddresses.Length];

				// 宛先単位で(再送信は選択された宛先だけ)
				for(int i=0; i<hParam.m_hAddresses.Length; i++)
				{
					// When reselecting, indexes not in the list keep a null thread and a null
					// result list.
					if(hParam.m_hReSendSelects != null && Array.IndexOf(hParam.m_hReSendSelects, i) < 0)
						continue;

					// 送信開始をダイアログに表示
					object[] obj = {i, 0, "送信中.."};
					hParam.m_hSendResult.Invoke(hParam.m_hSendResult.hModifySendListDelegate, obj);

					// Each address gets its own result list, which its worker alone fills.
					hArrayReturn[i] = new ArrayList();
					Thread hThread;
					// SendDefault 2 はメール、それ以外はTCP(0 プライマリ、1 セカンダリ)
					if(hParam.m_hAddresses[i].SendDefault == 2)
					{
						GSmtpMessageThreadParam hSmtpParam = new GSmtpMessageThreadParam();
						hSmtpParam.m_sFrom = hProfile.EmailAddress;
						hSmtpParam.m_hArrayListTo = new ArrayList();
						hSmtpParam.m_hArrayListTo.Add(hParam.m_hAddresses[i].EmailAddress);
						hSmtpParam.m_sMailHeader = sHead;
						hSmtpParam.m_sMailBody = hParam.m_sBody;
						hSmtpParam.m_sServer = hProfile.SmtpServer;
						hSmtpParam.m_nPortNumber = hProfile.SmtpPortNumber;
						hSmtpParam.m_bSmtpAuth = hProfile.IsSmtpAuth;
						hSmtpParam.m_bSmtpSSL = hProfile.IsSmtpOverSSL;
						hSmtpParam.m_sUser = hProfile.SmtpUser;
						hSmtpParam.m_sPassword = hProfile.SmtpPassword;
						// The attachment arrays are shared by every worker of this send and are
						// only read by them.
						hSmtpParam.m_hArrayAttachByte = hArrayAttachByte;
						hSmtpParam.m_hArrayFileName = hArrayFileName;
						// The boundary is unique for each mail because the GUID in "N" format is
						// 32 hex digits with no separators.
						hSmtpParam.m_sBoundary = "GMessenger_" + Guid.NewGuid().ToString("N");
						hSmtpParam.m_hArrayReturn = hArrayReturn[i];

						hThread = new Thread(new ParameterizedThreadStart(SmtpMsgThread));
						hThread.IsBackground = true;
						hThread.Start(hSmtpParam);
					}
					else
					{
						GSendMessageThreadParam hSendParam = new GSendMessageThreadParam();
						hSendParam.m_hAddress = hParam.m_hAddresses[i];
						hSendParam.m_sMsgHead = sHead;
						hSendParam.m_sMsgBody = hParam.m_sBody;
						hSendParam.m_hArrayAttachByte = hArrayAttachByte;
						hSendParam.m_hArrayFileName = hArrayFileName;
						hSendParam.m_hArrayReturn = hArrayReturn[i];

						hThread = new Thread(new ParameterizedThreadStart(SendMsgThread));
						hThread.IsBackground = true;
						hThread.Start(hSendParam);
					}
					hArrayThread[i] = hThread;
				}

				// 最大待ち時間 60[sec]
				bool bStopFlag = false;
				bool bSuccess = false;
				bool[] bThreadFlag = new bool[hArrayThread.Length];
				// 600 rounds of 100 ms set the limit of about 60 seconds. Unlike ConnectThread,
				// the stop check here has no try of its own, so a failed Invoke goes to the outer
				// catch.
				for(int n=0; n<600; n++)
				{
					// ConnectThreadと同じく自分でメッセージを処理しながら待つ
					Application.DoEvents();
					Thread.Sleep(100);

					// 中止確認
					bStopFlag = (bool)hParam.m_hSendResult.Invoke(hParam.m_hSendResult.hIsStopDelegate);

					// スレッドの終了確認
					bool bEndFlag = true;
					for(int j=0; j<hArrayThread.Length; j++)
					{
						// Null threads are addresses skipped by reselect; flagged threads have
						// already been reported.
						if(hArrayThread[j] == null || bThreadFlag[j] == true)
							continue;
						// A thread that is still alive keeps bEndFlag false, so the loop goes on.
						if(hArrayThread[j].IsAlive == true)
						{
							bEndFlag = false;
							continue;
						}
						bThreadFlag[j] = true;

						// 空文字は成功、それ以外は失敗の理由
						string sMessage = (string)hArrayReturn[j][0];
						// One success is enough to save the message later, even when other
						// addresses failed.
						if(sMessage == "")
							bSuccess = true;
						object[] obj = {j,
										   sMessage == "" ? 1 : 2,
										   sMessage == "" ? "送信成功" : "送信失敗。" + sMessage};
						hParam.m_hSendResult.Invoke(hParam.m_hSendResult.hModifySendListDelegate, obj);
					}

					// A stop leaves the loop at once, and threads that are still alive are handled
					// by the abort loop below.
					if(bEndFlag == true || bStopFlag == true)
						break;
				}

				// 中止または時間切れで終わっていないものは強制終了
				for(int j=0; j<hArrayThread.Length; j++)
				{
					if(hArrayThread[j] == null || bThreadFlag[j] == true)
						continue;
					// Threads left running after a stop or a timeout are aborted, and their rows
					// get status 3 with the stop text or status 2 with the forced-end text.
					hArrayThread[j].Abort();
					object[] obj = {j,
									   bStopFlag == true ? 3 : 2,
									   bStopFlag == true ? "中断しました。" : "送信失敗。なかなか終わらなかったので強制終了しました。"};
					hParam.m_hSendResult.Invoke(hParam.m_hSendResult.hModifySendListDelegate, obj);
				}

				// 送信したメッセージを保存
				if(bSuccess == true)
				{
					// The saved record is parsed back from the same header text, so it carries the
					// same Id, To and Date that were sent. It is marked with m_nSendRecv 0, and
					// the attachment folder is filled only when files were attached.
					GSendRecvIndex hIndex = GSendRecvManager.AnalyzeRecvHeader(sHead);
					hIndex.m_nSendRecv = 0;
					hIndex.m_sAttachDir = "";
					if(hParam.m_hArrayAttach != null)
						GSendRecvManager.SaveAttachForSendLog(hParam.m_hArrayAttach, ref hIndex.m_sAttachDir);
					string sFileName = null;
					int nFileOffset = 0;
					int nFileSize = 0;
					// SaveData writes through pointers to these locals, which is why the method is
					// unsafe; the file name, offset and size it returns locate the stored message
					// for the index.
					GSendRecvManager.SaveData(sHead, hParam.m_sBody, &nFileOffset, &nFileSize, ref sFileName, 0);
					hIndex.m_sFileName = sFileName;
					hIndex.m_nFileOffset = nFileOffset;
					hIndex.m_nFileSize = nFileSize;
					// The same index is appended to history and to the log, and the form's history
					// panel is then reloaded on the form's thread.
					GSendRecvManager.AppendHistoryIndex(hIndex, 20);
					GSendRecvManager.AppendLogIndex(hIndex, 0);

					// 履歴パネルを再読み込み
					hParam.m_hForm.Invoke(hParam.m_hForm.hHisPanelDelegate);
				}
			}
			catch(Exception hException)
			{
				string sAlert = string.Format("送信でエラーが発生しました。{0}", hException.Message);
				GTrace.TraceError(0, sAlert);
				try
				{
					object[] hParams = {sAlert,
										   2};
					hParam.m_hSendResult.Invoke(hParam.m_hSendResult.hAlertDelegate, hParams);
				}
				catch(Exception)
				{
					// パラメータエラー。ダイアログがなくなったと考える
					Trace.TraceWarning("送信ダイアログがないよ。");
				}
			}
			finally
			{
				// どの終わり方でもダイアログを閉じられるようにする
				try
				{
					// 終了信号を送信
					hParam.m_hSendResult.Invoke(hParam.m_hSendResult.hEndAllThreadDelegate);
				}
				catch(Exception)
				{
					// パラメータエラー。ダイアログがなくなったと考える
					Trace.TraceWarning("送信ダイアログがないよ。");
				}

				// The end trace is written after the dialog signal, whatever the outcome.
				GTrace.TraceDebug("GMessageSender::SendThread end");
			}
		}

		/// <summary>
		/// SMTP送信操作スレッド
		/// </summary>
		/// <remarks>
		/// 接続(SSL) EHLO AUTH MAIL FROM RCPT TO
		/// DATA(ヘッダ・本文・添付ファイルをMIMEマルチパートで) QUIT
		/// </remarks>
		/// <returns>なし</returns>
		static private void SmtpMsgThread(object p_hObj)
		{
			GTrace.TraceDebug("GMessageSender::SmtpMsgThread start");

			// The argument is the GSmtpMessageThreadParam that SendThread builds for one mail
			// address.
			GSmtpMessageThreadParam hParam = (GSmtpMessageThreadParam)p_hObj;
			string sResult;
			try
			{
				// The connection goes to the profile's SMTP server and port; the using block
				// disposes the client when the session ends.
				using(TcpClient hClient = new TcpClient(hParam.m_sServer, hParam.m_nPortNumber))
				{
					Stream hStream = hClient.GetStream();
					if(hParam.m_bSmtpSSL)
					{
						// With SSL on, TLS starts right after connecting, before the greeting, and
						// the server name is used to check the certificate.
						SslStream hSslStream = new SslStream(hStream);
						hSslStream.AuthenticateAsClient(hParam.m_sServer);
						hStream = hSslStream;
					}
					StreamReader hReader = new StreamReader(hStream, Encoding.ASCII);
					StreamWriter hWriter = new StreamWriter(hStream, Encoding.ASCII);
					// SMTP lines end in CRLF; AutoFlush sends each command before ReadLine waits
					// for the reply.
					hWriter.NewLine = "\r\n";
					hWriter.AutoFlush = true;

					// Each step runs only while sResult is still empty, so the first failure
					// message is kept and all later commands are skipped.
					sResult = SmtpCommand(hWriter, hReader, null, "220");
					if(sResult == "")
						sResult = SmtpCommand(hWriter, hReader, "EHLO " + Dns.GetHostName(), "250");
					// AUTH PLAIN sends the base64 of NUL, user, NUL, password encoded in UTF-8,
					// and expects 235.
					if(sResult == "" && hParam.m_bSmtpAuth)
						sResult = SmtpCommand(hWriter, hReader, "AUTH PLAIN " + Convert.ToBase64String(Encoding.UTF8.GetBytes("\0" + hParam.m_sUser + "\0" + hParam.m_sPassword)), "235");
					if(sResult == "")
						sResult = SmtpCommand(hWriter, hReader, "MAIL FROM:<" + hParam.m_sFrom + ">", "250");
					// Each recipient gets its own RCPT command; SendThread passes one recipient
					// per mail.
					foreach(string sTo in hParam.m_hArrayListTo)
					{
						if(sResult == "")
							sResult = SmtpCommand(hWriter, hReader, "RCPT TO:<" + sTo + ">", "250");
					}
					if(sResult == "")
						sResult = SmtpCommand(hWriter, hReader, "DATA", "354");
					if(sResult == "")
					{
						// メールヘッダとメッセンジャーのヘッダ(ASCII以外はRFC2047で)
						hWriter.WriteLine("From: <" + hParam.m_sFrom + ">");
						// Recipients are wrapped and joined, so ["a@x", "b@y"] becomes <a@x>,
						// <b@y>.
						hWriter.WriteLine("To: <" + string.Join(">, <", (string[])hParam.m_hArrayListTo.ToArray(typeof(string))) + ">");
						hWriter.WriteLine("Date: " + DateTime.UtcNow.ToString("r"));
						hWriter.WriteLine("Subject: Genius Messenger");
						hWriter.WriteLine("MIME-Version: 1.0");
						// Each messenger header line is split at its first ": ", and only the
						// value goes through MimeWord, so a value with non-ASCII text becomes an
						// encoded word while the header name stays plain.
						foreach(string sLine in hParam.m_sMailHeader.Split(new string[]{"\r\n"}, StringSplitOptions.RemoveEmptyEntries))
						{
							int nTok = sLine.IndexOf(": ");
							hWriter.WriteLine(sLine.Substring(0, nTok + 2) + MimeWord(sLine.Substring(nTok + 2)));
						}
						// The blank line after this header ends the mail headers; every part below
						// starts with this boundary.
						hWriter.WriteLine("Content-Type: multipart/mixed; boundary=\"" + hParam.m_sBoundary + "\"");
						hWriter.WriteLine();

						// 本文(UTF-8をBase64で)
						hWriter.WriteLine("--" + hParam.m_sBoundary);
						hWriter.WriteLine("Content-Type: text/plain; charset=utf-8");
						hWriter.WriteLine("Content-Transfer-Encoding: base64");
						hWriter.WriteLine();
						// Base64 with InsertLineBreaks wraps at 76 characters, which keeps each
						// line short for SMTP.
						hWriter.WriteLine(Convert.ToBase64String(Encoding.UTF8.GetBytes(hParam.m_sMailBody), Base64FormattingOptions.InsertLineBreaks));

						// 添付ファイル(Base64で)
						for(int i=0; hParam.m_hArrayAttachByte != null && i<hParam.m_hArrayAttachByte.Length; i++)
						{
							hWriter.WriteLine("--" + hParam.m_sBoundary);
							hWriter.WriteLine("Content-Type: application/octet-stream; name=\"" + MimeWord(hParam.m_hArrayFileName[i]) + "\"");
							hWriter.WriteLine("Content-Disposition: attachment; filename=\"" + MimeWord(hParam.m_hArrayFileName[i]) + "\"");
							hWriter.WriteLine("Content-Transfer-Encoding: base64");
							hWriter.WriteLine();
							hWriter.WriteLine(Convert.ToBase64String(hParam.m_hArrayAttachByte[i], Base64FormattingOptions.InsertLineBreaks));
						}
						// The closing boundary, with the two trailing dashes, ends the multipart
						// body.
						hWriter.WriteLine("--" + hParam.m_sBoundary + "--");
						// A lone dot ends DATA, and 250 means the server accepted the mail.
						sResult = SmtpCommand(hWriter, hReader, ".", "250");
					}
					// QUIT is sent only after success, and its reply does not change the result.
					if(sResult == "")
						SmtpCommand(hWriter, hReader, "QUIT", "221");
				}
			}
			catch(Exception hEx)
			{
				// An exception also sets sResult, so the single Add below runs on every path and
				// the list always gets exactly one entry.
				sResult = string.Format("メールの送信でエラーが発生しました。{0}", hEx.Message);
				GTrace.TraceError(0, sResult);
			}
			finally
			{
				GTrace.TraceDebug("GMessageSender::SmtpMsgThread end");
			}

			// スレッドの返却値取得用リストに返却値を追加
			hParam.m_hArrayReturn.Add(sResult);
		}

		/// <summary>
		/// SMTPコマンドを送信して応答コードを確認する(コマンドがnullなら応答だけ読む)
		/// </summary>
		/// <returns>成功="" / 失敗=エラー内容</returns>
		static private string SmtpCommand(StreamWriter p_hWriter, StreamReader p_hReader, string p_sCommand, string p_sCode)
		{
			// A null command sends nothing and only reads a reply, as for the greeting.
			if(p_sCommand != null)
				p_hWriter.WriteLine(p_sCommand);

			string[] hArraySplit = null;
			// The first reply line is read here and passed, with the reader, to
			// Module1.GMSmtpReceive; success needs that call to return true and the first element
			// of the split to equal the expected code, for example "250".
			string sReceive = p_hReader.ReadLine();
			if(Module1.GMSmtpReceive(ref hArraySplit, ref sReceive, p_hReader) == true && hArraySplit[0] == p_sCode)
				return "";

			GTrace.TraceError(0, "SMTPサーバからエラーが返されました。{0}", sReceive);
			// The failure text includes the reply line, and it becomes the worker's result.
			return "SMTPサーバからエラーが返されました。" + sReceive;
		}

		/// <summary>
		/// ASCII以外を含む文字列をメールヘッダ用にRFC2047(UTF-8 Base64)で符号化する
		/// </summary>
		static private string MimeWord(string p_sText)
		{
			// UTF-8 byte count equals the character count only when every character is ASCII, so
			// "abc" (3 bytes, 3 chars) is returned unchanged, while a single Japanese character (3
			// bytes, 1 char) is encoded as an encoded word.
			if(Encoding.UTF8.GetByteCount(p_sText) == p_sText.Length)
				return p_sText;
			return "=?UTF-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(p_sText)) + "?=";
		}

		#region IDisposable メンバ

		protected virtual void Dispose(bool b)
		{
		}

		public void Dispose()
		{
			// SuppressFinalize follows the standard dispose pattern, so the finalizer will not run
			// for this object.
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		#endregion
	}

	/// <summary>
	/// 送信スレッド(SendMsgThread)のデリゲート
	/// </summary>
	public delegate void SendMessageThreadDelegate(object p_hObj);
	/// <summary>
	/// SMTP送信スレッド(SmtpMsgThread)のデリゲート
	/// </summary>
	public delegate void SmtpMessageThreadDelegate(object p_hObj);
}
