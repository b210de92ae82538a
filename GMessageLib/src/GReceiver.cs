/*
 * Reads one length-prefixed message at a time from a socket, blocking until that message is
 * complete. Any bytes received past the end of the message stay in an internal stream, and the
 * next ReceiveData call starts from them. The first 8 bytes are read as a GMsgHeader, and its size
 * field tells how many bytes make up the message. Dispose does nothing beyond suppressing
 * finalization.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;
using System.IO;

namespace GMessageLib
{
    /// <summary>
    /// メッセージ受信クラス
    /// </summary>
    public class GReceiver : IDisposable
    {
        /// <summary>
        /// Holds bytes received but not yet returned. Because it persists across calls, one
        /// instance should read only one socket's stream.
        /// </summary>
        MemoryStream m_hRcvData;
        byte[] m_hArrayRcvBuf;

        public GReceiver()
        {
            m_hArrayRcvBuf = new byte[1024];
            m_hRcvData = new MemoryStream();
        }

        /// <summary>
        /// 1メッセージ分受信（ブロック）
        /// </summary>
        /// <param name="p_hSock">受け取り側データソケット</param>
        public byte[] ReceiveData(Socket p_hSock)
        {
            int nMsgSize;
            byte[] arrayAllData;
            GMsgHeader stHeader;
            while (true)
            {
                // Once at least a header is buffered, the size field decides whether to stop.
                // Until then, each pass blocks on Receive for up to 1024 more bytes.
                if (m_hRcvData.Length >= GMsgHeader.GetSize())
                {
                    arrayAllData = m_hRcvData.ToArray();
                    stHeader = new GMsgHeader();
                    stHeader.SetBytes(arrayAllData);
                    // A size below 8 returns null, and the buffered bytes are left as they were.
                    if (stHeader.m_nSize < GMsgHeader.GetSize())
                    {
                        // ヘッダーサイズ未満のサイズは不正なので受信終了
                        return null;
                    }
                    if (m_hRcvData.Length >= stHeader.m_nSize)
                    {
                        // 必要なだけ確保できたのでループを抜ける
                        break;
                    }
                }

                const SocketFlags hFlags = SocketFlags.None;
                const int nRecvDataMaxSize = 1024;
                int nRecvSize = p_hSock.Receive(m_hArrayRcvBuf, nRecvDataMaxSize, hFlags);
                // Receive returns 0 when the peer has shut down. Socket exceptions are not caught
                // and reach the caller.
                if (nRecvSize <= 0)
                {
                    // ０以下の場合はエラーなので受信終了
                    return null;
                }
                m_hRcvData.Write(m_hArrayRcvBuf, 0, nRecvSize);
            }

            // 必要分を切り出して変換
            nMsgSize = stHeader.m_nSize;
            // Example: with 30 bytes buffered and a size field of 20, the first 20 bytes are
            // returned and the remaining 10 become the new buffer.
            byte[] hRetArrayData = new byte[nMsgSize];
            using (MemoryStream hMemory = new MemoryStream(hRetArrayData))
            using (BinaryWriter hWriter = new BinaryWriter(hMemory))
            {
                // arrayAllData is the snapshot from the final loop pass, so it holds every
                // buffered byte, including any beyond nMsgSize.
                hWriter.Write(arrayAllData, 0, nMsgSize);

                // MemoryStreamに残りを移す
                MemoryStream hMemTemp = new MemoryStream();
                if (m_hRcvData.Length > nMsgSize)
                {
                    hMemTemp.Write(arrayAllData, nMsgSize, arrayAllData.Length - nMsgSize);
                }

                m_hRcvData.Close();
                if (null != m_hRcvData) m_hRcvData.Dispose();

                m_hRcvData = hMemTemp;
            }
            return hRetArrayData;
        }

        protected virtual void Dispose(bool b)
        {
        }

        public void Dispose()
        {
            this.Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
