/*
 * Holds the receive state of one connection: its socket and GUID, a 1024-byte buffer, a stream of
 * bytes received so far, the head and body text, and two attachment lists. The constructor reads
 * the client address once from the socket's remote endpoint. Properties let other code read most
 * fields and replace them.
 */
using System.Net.Sockets;
using System.IO;
using System.Windows.Forms;
using System.Collections;
using System.Net;

namespace GMessageLib
{
    public class GRcvData
    {
        /// <summary>
        /// 受信待ち受けソケット
        /// </summary>
        private Socket m_hSocket;
        /// <summary>
        /// 識別ID
        /// </summary>
        private string m_sGUID;

        /// <summary>
        /// 受信データストリーム
        /// </summary>
        private MemoryStream m_rcvdata;
        /// <summary>
        /// 受信バッファ
        /// </summary>
        private byte[] m_rcvbuf;

        /// <summary>
        /// 送信者情報
        /// </summary>
        private string m_sMsgHead;
        /// <summary>
        /// 受信メッセージ
        /// </summary>
        private string m_sMsgBody;
        /// <summary>
        /// 添付データ保存ArrayList(2016/01/19 Use Of System.Collections）
        /// </summary>
        private ArrayList m_hArrayAttach;
        /// <summary>
        /// 添付ファイル名ArrayList(2016/01/19 Use Of System.Collections）
        /// </summary>
        private ArrayList m_hArrayAttachFileName;

        /// <summary>
        /// クライアントアドレス
        /// </summary>
        private long m_nAddress;

        /// <summary>
        /// The socket must already be connected. If it is not, RemoteEndPoint is null and the cast
        /// and the access on the next lines fail.
        /// </summary>
        public GRcvData(Socket p_Sock, string p_sGUID)
        {
            m_hSocket = p_Sock;
            m_sGUID = p_sGUID;

            m_rcvbuf = new byte[1024];
            m_rcvdata = new MemoryStream();
            m_hArrayAttach = new ArrayList();
            m_hArrayAttachFileName = new ArrayList();
            IPEndPoint hEndPoint = (IPEndPoint)m_hSocket.RemoteEndPoint;
            // IPAddress.Address works only for IPv4 and throws SocketException for an IPv6
            // endpoint.
            m_nAddress = hEndPoint.Address.Address;
        }

        public Socket Sock
        {
            get { return m_hSocket; }
            set { m_hSocket = value; }
        }
        /// <summary>
        /// Only a getter is offered, but it returns the same array, so callers fill it in place.
        /// </summary>
        public byte[] RcvBuff
        {
            get { return m_rcvbuf; }
        }
        public MemoryStream RcvData
        {
            get { return m_rcvdata; }
            set { m_rcvdata = value; }
        }
        public string MessageBody
        {
            get { return m_sMsgBody; }
            set { m_sMsgBody = value; }
        }
        public string MessageHead
        {
            get { return m_sMsgHead; }
            set { m_sMsgHead = value; }
        }
        public ArrayList ArrayAttach
        {
            get { return m_hArrayAttach; }
            set { m_hArrayAttach = value; }
        }
        public ArrayList ArrayAttachFileName
        {
            get { return m_hArrayAttachFileName; }
            set { m_hArrayAttachFileName = value; }
        }

        /// <summary>
        /// Fixed at construction. It keeps its value even if Sock is later replaced through the
        /// setter.
        /// </summary>
        public long Address
        {
            get { return m_nAddress; }
        }
    }
}
