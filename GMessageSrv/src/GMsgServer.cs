/*
 * Receives messages over TCP: StartServer listens on a port and keeps one asynchronous accept
 * pending, AcceptCallback replies to each new client and starts receiving on it, and
 * RecvDataCallback joins incoming bytes into length-prefixed packets that RecvServerProc handles.
 * The static callbacks share no fields; everything for one connection travels in a GRcvData passed
 * as the async state. A message packet stores the decrypted header and body on that GRcvData, and
 * attachment packets add to its lists. Only the end packet closes the connection, and then
 * SaveRecvMessage writes the message to the logs and starts a thread to display it.
 */
using System;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Data.SqlClient;

namespace GMessageSrv
{
    /// <summary>
    /// メッセージ受信サーバ
    /// </summary>
    public partial class GMsgServer: IDisposable
    {
        // 指定ポートでListenする
        private Socket m_hSocket = null;

        public GMsgServer()
        {
            m_hSocket = null;
        }
        #region IDisposable メンバ
        /// <summary>
        /// Only the managed path does anything: it disposes the listening socket that the accept
        /// loop keeps re-arming, which is what stops new connections from being accepted.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if(disposing)
            {
                if (m_hSocket != null) ((IDisposable)m_hSocket).Dispose();
                return;
            }
        }
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #endregion


        /// <summary>
        /// サーバを開始する
        /// </summary>
        public bool StartServer( int p_nPort )
        {
            // Binds to every IPv4 interface on p_nPort, starts listening with a backlog of 1000,
            // posts the first asynchronous accept and returns at once; true means the accept loop
            // is running. On any failure the socket is disposed and m_hSocket reset to null before
            // false is returned, so the field holds either a listening socket or null.
            GMessageLib.GTrace.TraceDebug("GMsgServer::StartServer start");

            // Listenするエンドポイント（IPアドレスとポート番号）を設定します
            IPEndPoint ep = null;
            try
            {
                try
                {
                    // AddressFamily.InterNetwork makes this an IPv4-only listener, so clients must
                    // connect over IPv4.
                    m_hSocket = new Socket( AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp );

                    ep = new IPEndPoint( IPAddress.Any, p_nPort );
                    // IPAddress.Anyはすべてのインターフェイス（全IPアドレス）を指定したときのIPアド レスを表します
                    // ソケットにエンドポイントを設定します（ポートを開く）
                    m_hSocket.Bind( ep );

                    // 同時に接続する数を指定してListenを開始します
                    m_hSocket.Listen( 1000 );

                    // 非同期的に接続を受け入れます
                    m_hSocket.BeginAccept( new AsyncCallback(AcceptCallback),m_hSocket );
                }
                catch (SocketException e)
                {
                    GMessageLib.GTrace.TraceError(0, "メッセージ受信サーバでソケット関連エラーが発生しました。{0}", e.Message);
                    if (m_hSocket != null ) ((IDisposable)m_hSocket).Dispose();
                    m_hSocket = null;
                    return false;
                }
                catch (Exception e)
                {
                    GMessageLib.GTrace.TraceError(0, "メッセージ受信サーバでエラーが発生しました。{0}", e.Message);
                    if (m_hSocket != null) ((IDisposable)m_hSocket).Dispose();
                    m_hSocket = null;
                    return false;
                }
            }
            finally
            {
                // Runs on every path, including the early false returns from the catch blocks.
                GMessageLib.GTrace.TraceDebug("GMsgServer::StartServer end");
            }

            return true;
        }

        /// <summary>
        /// 非同期アクセプトのコールバック-接続された時に呼ばれる
        /// </summary>
        private static void AcceptCallback(System.IAsyncResult ar)
        {
            // Being static, the callback gets the listening socket from AsyncState, which
            // StartServer and the re-arm below both set. EndAccept yields the client socket,
            // SendConnectOK answers the client and returns a reception ID, and a new GRcvData
            // holds the socket, buffers and results for that one connection.
            GMessageLib.GTrace.TraceDebug("GMsgServer::AcceptCallback start");
            Socket hSock = (Socket)ar.AsyncState;
            try
            {
                Socket hNextSock = null;
                hNextSock = hSock.EndAccept(ar);
                // 送信
                string sRecepID = GMessageLib.GMsgSender.SendConnectOK( hNextSock );
                // With no reception ID, no receive is started on this connection, but the finally
                // block still re-arms the accept.
                if ( sRecepID == null ){
                    GMessageLib.GTrace.TraceError(0, "受信監視サーバのアクセプト成功送信でエラーが発生しました。");
                    return;
                }

                GMessageLib.GRcvData hRcvData = new GMessageLib.GRcvData( hNextSock, sRecepID);

                // The GRcvData is passed as the state, so each connection's receive callbacks use
                // only its own buffers.
                hNextSock.BeginReceive( hRcvData.RcvBuff, 0, hRcvData.RcvBuff.Length, SocketFlags.None, new AsyncCallback(RecvDataCallback), hRcvData );
            }
            catch (Exception e)
            {
                GMessageLib.GTrace.TraceError(0, "アクセプトのコールバック関数でエラーが発生しました。{0}", e.Message);
            }
           finally{
                // もういっかい開始！
                GMessageLib.GTrace.TraceInformation("アクセプトもういっかい開始！" );
                // Re-arming in finally means a failure with one client does not stop the server
                // accepting others. Only one accept is pending at a time. If BeginAccept itself
                // throws, the loop ends for good and the log asks for a restart.
                try
                {
                    hSock.BeginAccept(new AsyncCallback(AcceptCallback),hSock);
                }
                catch (Exception e)
                {
                    GMessageLib.GTrace.TraceError(0, "メッセージ受信でのアクセプト開始に失敗したため、メッセージを受信できません。\r\nメッセンジャサーバを再起動すると大丈夫になります。{0}", e.Message);
                }
                GMessageLib.GTrace.TraceDebug("GMsgServer::AcceptCallback end");
           }
       }


        /// <summary>
        /// 非同期受信のコールバック-データを受信した時に呼ばれる
        /// </summary>
        private static void RecvDataCallback(System.IAsyncResult ar)
        {
            // Each chunk read into RcvBuff is appended to RcvData, and complete packets are then
            // cut off the front. A packet's length is the m_nSize field of its header, which
            // counts the header itself.
            GMessageLib.GTrace.TraceDebug("GMsgServer::RecvDataCallback start");
            GMessageLib.GRcvData hRcvData = (GMessageLib.GRcvData)ar.AsyncState;
            try
            {
                int nRecvSize = hRcvData.Sock.EndReceive(ar);
                // EndReceive returns 0 once the peer has shut down its side. The socket is closed
                // and no receive is posted, so any partial packet still in RcvData is dropped.
                if (nRecvSize <= 0)
                {
                    // 切断された
                    hRcvData.Sock.Close();
                    return;
                }
                hRcvData.RcvData.Write(hRcvData.RcvBuff, 0, nRecvSize);

                // GReceiverと同じく、そろったパケットを1つずつ切り出して処理
                while (hRcvData.RcvData.Length >= GMessageLib.GMsgHeader.GetSize())
                {
                    byte[] abyAllData = hRcvData.RcvData.ToArray();
                    GMessageLib.GMsgHeader stHeader = new GMessageLib.GMsgHeader();
                    stHeader.SetBytes(abyAllData);
                    // A size below the header size could never consume the header it was read
                    // from, and a size of 0 would repeat this loop without progress, so the
                    // connection is dropped instead.
                    if (stHeader.m_nSize < GMessageLib.GMsgHeader.GetSize())
                    {
                        // ヘッダーサイズ未満のサイズは不正なので受信終了
                        GMessageLib.GTrace.TraceError(0, "受信パケットのサイズが不正です。{0}", stHeader.m_nSize);
                        hRcvData.Sock.Close();
                        return;
                    }
                    // The packet is not complete yet; RcvData is left as it is and the receive
                    // below fetches more.
                    if (abyAllData.Length < stHeader.m_nSize)
                    {
                        break;
                    }
                    byte[] abyPacket = new byte[stHeader.m_nSize];
                    Array.Copy(abyAllData, abyPacket, stHeader.m_nSize);
                    // The new stream holds only the bytes after this packet and is positioned at
                    // their end, so the next Write appends after them.
                    hRcvData.RcvData = new System.IO.MemoryStream();
                    hRcvData.RcvData.Write(abyAllData, stHeader.m_nSize, abyAllData.Length - stHeader.m_nSize);

                    // True comes only from the end packet, after the socket was closed, so
                    // returning here skips the BeginReceive on a closed socket. The message is
                    // saved only if a message packet set MessageHead earlier on this connection.
                    if (RecvServerProc(hRcvData, abyPacket))
                    {
                        // 終了(ソケットは閉じられた)。接続テストはメッセージが無い
                        if (hRcvData.MessageHead != null)
                        {
                            SaveRecvMessage(hRcvData);
                        }
                        return;
                    }
                }

                // 続きを受信
                hRcvData.Sock.BeginReceive(hRcvData.RcvBuff, 0, hRcvData.RcvBuff.Length, SocketFlags.None, new AsyncCallback(RecvDataCallback), hRcvData);
            }
            catch (Exception e)
            {
                // Any exception, from parsing or from the packet handler, closes this connection
                // and posts no further receive.
                GMessageLib.GTrace.TraceError(0, "受信のコールバック関数でエラーが発生しました。{0}", e.Message);
                hRcvData.Sock.Close();
            }
            finally
            {
                GMessageLib.GTrace.TraceDebug("GMsgServer::RecvDataCallback end");
            }
        }

        /// <summary>
        /// 受信したメッセージを保存してキャラクタに表示させる
        /// </summary>
        private static unsafe void SaveRecvMessage(GMessageLib.GRcvData p_hRcvData)
        {
            // The index record is built from the decrypted header text; if that yields null,
            // nothing is saved or shown. The connection's address is copied in, and the attachment
            // directory starts empty and is filled only when attachments arrived.
            GMessageLib.GSendRecvIndex hIndex = GMessageLib.GSendRecvManager.AnalyzeRecvHeader(p_hRcvData.MessageHead);
            if (hIndex == null)
            {
                return;
            }
            hIndex.m_nAddress = p_hRcvData.Address;
            hIndex.m_sAttachDir = "";

            // SaveData fills these through pointers, which is why the method is unsafe.
            int nFileOffset = 0;
            int nFileSize = 0;
            string sFileName = null;
            // 同時に届いたメッセージが同じログファイルに書き込まないように
            lock (typeof(GMsgServer))
            {
                // Attachments are saved first so that m_sAttachDir is set, through ref, before the
                // index record is appended.
                if (p_hRcvData.ArrayAttach.Count > 0)
                {
                    GMessageLib.GSendRecvManager.SaveAttachForReceiveLog(p_hRcvData.ArrayAttach, p_hRcvData.ArrayAttachFileName, ref hIndex.m_sAttachDir);
                }
                // If SaveData fails, the method returns without appending any index record or
                // showing the message.
                if (!GMessageLib.GSendRecvManager.SaveData(p_hRcvData.MessageHead, p_hRcvData.MessageBody, &nFileOffset, &nFileSize, ref sFileName, 1))
                {
                    return;
                }
            }
            // The index appends below run after the lock is released, so only the attachment save
            // and SaveData are serialized between connections.
            hIndex.m_nFileOffset = nFileOffset;
            hIndex.m_nFileSize = nFileSize;
            hIndex.m_sFileName = sFileName;
            GMessageLib.GSendRecvManager.AppendHistoryIndex(hIndex, 20);
            GMessageLib.GSendRecvManager.AppendLogIndex(hIndex, 1);

            GMessageLib.GTrace.TraceInformation("受信メッセージを表示するスレッド起動");
            GMessageLib.GCharaManager hRef = new GMessageLib.GCharaManager(hIndex, p_hRcvData.MessageHead, p_hRcvData.MessageBody);
            // The message is displayed on its own thread so that the receive callback is not held
            // up. The apartment state must be set before Start. As a background thread, it does
            // not keep the process alive at exit.
            System.Threading.Thread hThread = new System.Threading.Thread(new System.Threading.ParameterizedThreadStart(GMessageLib.GCharaManager.CharaStartThread));
            hThread.SetApartmentState(System.Threading.ApartmentState.STA);
            hThread.IsBackground = true;
            hThread.Start(hRef);
        }

        /// <summary>
        /// メッセージ受信処理
        /// </summary>
        private static bool RecvServerProc(GMessageLib.GRcvData p_hRcvData, byte[] p_hData)
        {
            string sMessageHead = null;
            string sMessageBody = null;
            GMessageLib.GCrypto hCrypto = null;
            byte[] abyAttachBuf = null;

            // Dispatches one complete packet by its header type. It returns true only for 0x1005,
            // after the socket is closed; every other path, errors included, returns false so the
            // caller keeps receiving. Type 0x1000 does nothing and sends no reply.
            GMessageLib.GTrace.TraceDebug("GMsgServer::RecvServerProc start");
            GMessageLib.GMsgHeader hMsgHeader = new GMessageLib.GMsgHeader();
            hMsgHeader.SetBytes(p_hData);
            switch(hMsgHeader.m_nType){

                case 0x1000:
                    break;

                case 0x1001:

                    try
                    {
                        GMessageLib.GTrace.TraceInformation("メッセージ受信");

                        GMessageLib.GMsgMessage hMsgMessage = new GMessageLib.GMsgMessage();
                        hMsgMessage.SetBytes(p_hData);

                        // The sizes are added as long so that a sum cannot wrap: a header size and
                        // a body size of 2,000,000,000 each would overflow int to a negative total
                        // and pass the check, but as long they exceed p_hData.Length and are
                        // rejected.
                        if (hMsgMessage.m_nHeaderSize < 0 || hMsgMessage.m_nBodySize < 0
                            || (long)GMessageLib.GMsgMessage.GetSize() + (long)hMsgMessage.m_nHeaderSize + (long)hMsgMessage.m_nBodySize > (long)p_hData.Length)
                        {
                            throw new InvalidOperationException("メッセージサイズが不正です。");
                        }

                        //─デコードして
                        using (hCrypto = new GMessageLib.GCrypto())
                        {
                            // The packet layout is the fixed GMsgMessage part, then the encrypted
                            // header, then the encrypted body straight after it, which is where
                            // these offsets come from.
                            hCrypto.Decrypto(ref sMessageHead
                                , p_hData
                                , GMessageLib.GMsgMessage.GetSize()
                                , hMsgMessage.m_nHeaderSize);
                            hCrypto.Decrypto(ref sMessageBody
                                , p_hData
                                , GMessageLib.GMsgMessage.GetSize() + hMsgMessage.m_nHeaderSize
                                , hMsgMessage.m_nBodySize);
                        }

                        // These are kept on the connection and saved only when the end packet
                        // arrives; a later message packet on the same connection overwrites them.
                        p_hRcvData.MessageHead = sMessageHead;
                        p_hRcvData.MessageBody = sMessageBody;

                        //─成功送信
                        GMessageLib.GMsgSender.SendOK(p_hRcvData.Sock);
                    }
                    catch (Exception e)
                    {
                        // An error is answered with NG and returns false, so the connection stays
                        // open for further packets.
                        string sError1 = string.Format("メッセージ受信でエラーが発生しました。{0}", e.Message);
                        GMessageLib.GMsgSender.SendNG(p_hRcvData.Sock, sError1);
                        return false;
                    }

                    break;

                case 0x1002:

                    try
                    {
                        GMessageLib.GTrace.TraceInformation("添付ファイル受信");

                        GMessageLib.GMsgAttach hMsgAttach = new GMessageLib.GMsgAttach();
                        hMsgAttach.SetBytes(p_hData);

                        // The decrypted length must fit inside the encrypted length, and the
                        // encrypted bytes must lie within the packet, with sums taken as long so
                        // they cannot overflow.
                        if (hMsgAttach.m_nAttachCryptoSize < 0 || hMsgAttach.m_nAttachSize < 0
                            || (long)GMessageLib.GMsgAttach.GetSize() + (long)hMsgAttach.m_nAttachCryptoSize > (long)p_hData.Length
                            || (long)hMsgAttach.m_nAttachSize > (long)hMsgAttach.m_nAttachCryptoSize)
                        {
                            throw new InvalidOperationException("添付ファイルサイズが不正です。");
                        }

                        //─デコードして
                        using (hCrypto = new GMessageLib.GCrypto())
                        {
                            abyAttachBuf = null;
                            hCrypto.Decrypto(ref abyAttachBuf
                                , p_hData
                                , GMessageLib.GMsgAttach.GetSize()
                                , hMsgAttach.m_nAttachCryptoSize);
                            // This cuts the decrypted buffer to the real file length, for example
                            // to 20 bytes when m_nAttachCryptoSize is 32 and m_nAttachSize is 20.
                            Array.Resize<byte>(ref abyAttachBuf, hMsgAttach.m_nAttachSize );
                        }

                        //─バッファに格納
                        p_hRcvData.ArrayAttach.Add(abyAttachBuf);
                        // File names are kept parallel to ArrayAttach, so the same index refers to
                        // the same attachment.
                        p_hRcvData.ArrayAttachFileName.Add(hMsgAttach.m_sFileName);

                        //─成功送信
                        GMessageLib.GMsgSender.SendOK(p_hRcvData.Sock);
                    }
                    catch (Exception e)
                    {
                        string sError1 = string.Format("添付ファイル受信でエラーが発生しました。{0}", e.Message);
                        GMessageLib.GMsgSender.SendNG(p_hRcvData.Sock, sError1);
                        return false;
                    }

                    break;

                // The end packet gets OK and the socket is closed. True is returned even if
                // replying fails, because the catch closes the socket as well.
                case 0x1005:
                    try
                    {
                        GMessageLib.GTrace.TraceInformation("メッセージ終了");
                        //─成功送信
                        GMessageLib.GMsgSender.SendOK(p_hRcvData.Sock);
                        //─本当に終了
                        p_hRcvData.Sock.Close();
                    }
                    catch (Exception e)
                    {
                        string sError1 = string.Format("終了でエラーが発生しました。{0}", e.Message);
                        GMessageLib.GMsgSender.SendNG(p_hRcvData.Sock, sError1);
                        p_hRcvData.Sock.Close();
                    }
                    return true;

                default:
                    // Unknown types are answered with NG, but the connection stays open.
                    GMessageLib.GMsgSender.SendNG(p_hRcvData.Sock, "実装されていないメッセージです。");
                    GMessageLib.GTrace.TraceInformation("なんか違う");
                    break;
            }

            GMessageLib.GTrace.TraceDebug("GMsgServer::RecvServerProc end");
            return false;
        }

    }
}
