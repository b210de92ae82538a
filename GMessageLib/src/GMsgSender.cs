/*
 * Sends fixed-form protocol messages over a connected socket. Each method builds an 8-byte
 * GMsgHeader whose size field counts the header plus any body, sends it, and then sends the body
 * if there is one. Any exception is caught and traced, and the caller gets false or null instead
 * of an exception. Type 0 is used both for a bare OK and for a connect OK that carries a GUID.
 * Type 1 carries a UTF-16 description, and type 4101 marks quit.
 */
using System;
using System.Net.Sockets;
using System.Windows.Forms;

namespace GMessageLib
{
    public class GMsgSender
    {
        /// <summary>
        /// Header-only message. Its size field equals the header size, 8, so the receiver returns
        /// exactly these 8 bytes as one message.
        /// </summary>
        public static bool SendOK(Socket p_hSock)
        {
            try
            {
                // ＯＫメッセージ送信
                GMsgHeader stHeader = new GMsgHeader();
                stHeader.m_nType = 0;
                stHeader.m_nSize = GMsgHeader.GetSize();
                byte[] arrayHead = stHeader.GetBytes();
                // The count argument limits the send to the 8 header bytes. The number of bytes
                // Send reports is not checked.
                p_hSock.Send(arrayHead, GMsgHeader.GetSize(), SocketFlags.None);
            }
            catch (Exception e)
            {
                GTrace.TraceError(0, "成功送信時にエラーが発生しました。{0}", e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// カスタムＮＧメッセージ送信
        /// </summary>
        public static bool SendNG(Socket p_hSock, string p_sDesc)
        {
            try
            {
                // UTF-16 little-endian uses 2 bytes per character, so "abc" becomes 6 bytes and
                // the size field becomes 6 + 8 = 14. A null description makes GetBytes throw,
                // which is caught and returns false.
                byte[] arrayDesc = System.Text.Encoding.Unicode.GetBytes(p_sDesc);

                // ＮＧメッセージ送信
                GMsgHeader stHeader = new GMsgHeader();
                stHeader.m_nType = 1;
                stHeader.m_nSize = arrayDesc.Length + GMsgHeader.GetSize();
                byte[] arrayHead = stHeader.GetBytes();
                // Header and body go out in two separate sends. The receiver joins them again by
                // reading until the total in the size field is buffered.
                p_hSock.Send(arrayHead);
                p_hSock.Send(arrayDesc);
            }
            catch (Exception e)
            {
                GTrace.TraceError(0, "失敗送信時にエラーが発生しました。{0}", e.Message);
                return false;
            }
            return true;
        }

        /// <summary>
        /// コネクト成功送信
        /// </summary>
        /// <param name="p_hSock">送信先ソケット</param>
        /// <returns>接続成功時にユニークGUID</returns>
        public static string SendConnectOK(Socket p_hSock)
        {
            string sGUID = null;
            try
            {
                // ＯＫメッセージ送信
                Guid guid = Guid.NewGuid();
                // Format "N" gives 32 hex digits with no hyphens, which is 64 bytes in UTF-16, so
                // the size field is 72.
                sGUID = guid.ToString("N");

                byte[] arrayGUID = System.Text.Encoding.Unicode.GetBytes(sGUID);

                GMsgHeader stHeader = new GMsgHeader();
                stHeader.m_nType = 0;
                stHeader.m_nSize = arrayGUID.Length + GMsgHeader.GetSize();
                byte[] arrayHead = stHeader.GetBytes();
                p_hSock.Send(arrayHead);
                p_hSock.Send(arrayGUID);
            }
            catch (Exception e)
            {
                GTrace.TraceError(0, "コネクト成功送信時にエラーが発生しました。{0}", e.Message);
                // Null signals failure even if the GUID was already created or partly sent.
                return null;
            }
            return sGUID;
        }

        /// <summary>
        /// 終了メッセージ送信
        /// </summary>
        public static bool SendQuit(Socket p_hSock)
        {
            try
            {
                // 終了メッセージ送信
                GMsgHeader stHeader = new GMsgHeader();
                stHeader.m_nType = 4101;
                stHeader.m_nSize = GMsgHeader.GetSize();
                byte[] arrayHead = stHeader.GetBytes();
                p_hSock.Send(arrayHead, GMsgHeader.GetSize(), SocketFlags.None);
            }
            catch (Exception e)
            {
                GTrace.TraceError(0, "終了送信時にエラーが発生しました。{0}", e.Message);
                return false;
            }
            return true;
        }
    }
}
