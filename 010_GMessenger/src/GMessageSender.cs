using System;
using System.Web.Mail;
using System.Text;
using System.Net;
using System.Net.Sockets;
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
		/// コンストラクタ
		/// </summary>
		public GMessageSender()
		{			
		}

		private void ep()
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
				// Background so a pending send cannot keep the process alive on exit.
				hThread.IsBackground = true;
                // The send thread runs as STA and pumps messages while it waits for its workers.
                hThread.SetApartmentState(ApartmentState.STA);
				hThread.Start(hParam);
			}
			catch(Exception hEx)
			{
				object[] obj = {hEx.Message};
				GTrace.TraceError(0,"送信でエラーが発生しました。{0}",obj);
				// Only failures in setting up or starting the thread are caught here; later errors
				// are reported by the thread itself.
				return false;
			}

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
				GConnectThreadParam hParam = new GConnectThreadParam();
				hParam.m_hAddresses = p_hAddresses;
				hParam.m_hForm = p_hForm;
				hParam.m_hSendResult = p_hSendResult;
				hParam.m_hReSendSelects = p_hReSendSelects;

				// スレッド開始
				Thread hThread = new Thread(new ParameterizedThreadStart(ConnectThread));
				// Same thread setup as Send.
				hThread.IsBackground = true;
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
					// A null selection list means every address is tested; otherwise only the
					// indexes listed are tested and the others get a null slot.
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
						hParam.m_hSendResult.Invoke(hParam.m_hSendResult.hModifySendListDelegate, obj);
						hArrayThread[i] = null;
					}
				}
					
				// 処理中フラグ配列を生成
				bool[] bThreadFlag = new bool[hArrayThread.Length];
				for(int i=0; i<hArrayThread.Length; i++)
				{
					if(hArrayThread[i] != null)
						bThreadFlag[i] = false;
					else
						bThreadFlag[i] = true;
				}

				// 最大待ち時間 15[sec]
				bool bStopFlag = false;
				// 150 polls of 100 ms give the 15-second ceiling; the loop exits early once every
				// slot is flagged done, the user stops, or the dialog can no longer be reached.
				for(int i=0; i<150; i++)
				{
					// This thread is STA and pumps its own messages here so it stays responsive
					// while polling.
					Application.DoEvents();
					Thread.Sleep(100);

					// 中止確認
					try
					{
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
							bThreadFlag[j] = true;

							// Each worker adds exactly one entry before it exits normally, so
							// index 0 is its result; a thread ended by Abort below never reaches
							// this read.
							string sMessage = (string)hArrayReturn[j][0];
							int nResult;

							// An empty string is added only on the path that runs to the end of
							// the worker; any other text is the failure reason.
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
								 // Display codes used with hModifySendListDelegate: 0 started, 1
								 // success, 2 failure, 3 stopped or not a target.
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
				
				// Anything still unflagged here either timed out or was running when the user
				// stopped, and is aborted.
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
							// The stop flag decides the label: a user stop is reported as code 3,
							// a timeout as a failure with code 2.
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
				// Runs on every exit path, including errors, so the dialog always learns that all
				// threads have ended.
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

			GSendMessageThreadParam hParam = (GSendMessageThreadParam)p_hObj;
			try
			{
				// 暗号化クラスの生成
				GCrypto hCrypto = new GCrypto();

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
				
				using(GReceiver hReceive = new GReceiver())
				{
					// メッセージ開始を通知
					GMsgMessage st_Msg = new GMsgMessage();
					// Sizes are taken from the encrypted bytes, since those are what goes on the
					// wire.
					st_Msg.m_nHeaderSize = pHeadCrypto.Length;
					st_Msg.m_nBodySize = pBodyCrypto.Length;

					st_Msg.m_stMsgHeader.m_nType = 4097;
					// Total size counts the fixed message block plus both encrypted parts; with a
					// 48-byte encrypted head and a 320-byte encrypted body it is GetSize() + 368.
					st_Msg.m_stMsgHeader.m_nSize = GMsgMessage.GetSize() + st_Msg.m_nBodySize + st_Msg.m_nHeaderSize;

					byte[] pMsg = st_Msg.GetBytes();

					// 送信先IP、ポート取得
					string sIp;
					int nPort;
					// SendDefault 1 selects the secondary endpoint; every other value falls back
					// to the primary one.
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
						GTrace.TraceError(0,"メッセージ送信時の接続戻りの受信に失敗しました。");
												
						// スレッドの返却値取得用リストに返却値を追加
						hParam.m_hArrayReturn.Add("メッセージ送信時の接続戻りの受信に失敗しました。");
						return;
					}

					// ヘッダ情報取得
					GMsgHeader st_Header = new GMsgHeader();
					st_Header.SetBytes(pBytes);

					if(st_Header.m_nType != 1)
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

					if(st_Header.m_nType != 1)
					{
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
					// Attachments are sent only after the message itself was acknowledged, each
					// waiting for its own reply.
					if(hParam.m_hArrayAttachByte != null)
					{
						// 暗号化した添付ファイルを配列化
						foreach(byte[] pAttach in hParam.m_hArrayAttachByte)
						{
							// 登録がなければ次へ
							if(pAttach == null)
							{
								// The index still advances for an empty slot so file names stay
								// aligned with the attachment array.
								nAttachIndex++;
								continue;
							}

							// NULLではない
							// 暗号化
							byte[] pAttachCrypto = null;
							hCrypto.Encrypto(ref pAttachCrypto, pAttach);

							// 添付ファイル送信
							// 添付ファイル情報
							GMsgAttach st_Attach = new GMsgAttach();
							st_Attach.m_sFileName = hParam.m_hArrayFileName[nAttachIndex];
							// Both the plain and the encrypted length are sent; the header size
							// counts only the encrypted bytes.
							st_Attach.m_nAttachSize = pAttach.Length;
							st_Attach.m_nAttachCryptoSize = pAttachCrypto.Length;
							
							st_Attach.m_stMsgHeader.m_nType = 4098;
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

							if(st_Header.m_nType != 1)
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

					hSocket.Close();
				}
			}				
			catch (Exception hEx)
			{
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
					// Same endpoint choice as sending: 1 is secondary, anything else primary.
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

					if(st_Header.m_nType != 1)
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

		#region IDisposable メンバ

		protected virtual void Dispose(bool b)
		{
		}

		public void Dispose()
		{
			Dispose(true);
			System.GC.SuppressFinalize(this);
		}

		#endregion
	}
}
