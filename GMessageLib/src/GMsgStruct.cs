/*
 * Defines the fixed binary layouts of the message protocol, with every integer written big-endian
 * through IPAddress.HostToNetworkOrder. GMsgHeader is 8 bytes, holding the type and the total
 * size. GMsgMessage (16 bytes) and GMsgAttach (532 bytes) place a header first, writing it with
 * WriteBytes and reading it with SetBytes, so bytes 0 to 7 have the same meaning in all three.
 * Each GetBytes fills a preallocated array of exactly GetSize() bytes. Each SetBytes reads the
 * same offsets back and expects an array at least that long.
 */
using System;
using System.Text;
using System.IO;
using System.Net;

namespace GMessageLib
{
    /// <summary>
    /// Layout: m_nType at bytes 0-3, then m_nSize at bytes 4-7. m_nSize is the whole message length
    /// including these 8 bytes.
    /// </summary>
    public struct GMsgHeader
    {
        /// <summary>
        /// メッセージ種別
        /// </summary>
        public int m_nType;
        /// <summary>
        /// ヘッダー含む合計バイト数
        /// </summary>
        public int m_nSize;

        /// <summary>
        /// The MemoryStream wraps a fixed 8-byte array and cannot grow, so the two 4-byte writes
        /// fill it exactly.
        /// </summary>
        public byte[] GetBytes()
        {
            byte[] hArrayBuf = new byte[8];
            using (MemoryStream hMemory = new MemoryStream(hArrayBuf))
            using (BinaryWriter hBinWriter = new BinaryWriter(hMemory))
            {
                hBinWriter.Write(IPAddress.HostToNetworkOrder(m_nType));
                hBinWriter.Write(IPAddress.HostToNetworkOrder(m_nSize));

            }
            return hArrayBuf;
        }

        public void SetBytes(byte[] p_hArrayByte)
        {
            // BitConverter reads in host order, and NetworkToHostOrder then reverses that. On a
            // little-endian machine this restores the big-endian value from the wire.
            m_nType = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(p_hArrayByte, 0));
            m_nSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(p_hArrayByte, 4));
        }
        public static int GetSize()
        {
            return 8;
        }
        /// <summary>
        /// Writes the same 8 bytes as GetBytes, but at the writer's current position, so the larger
        /// structs can place the header first.
        /// </summary>
        public void WriteBytes(BinaryWriter p_hBinWriter)
        {
            p_hBinWriter.Write(IPAddress.HostToNetworkOrder(m_nType));
            p_hBinWriter.Write(IPAddress.HostToNetworkOrder(m_nSize));
        }
    }

    /// <summary>
    /// Layout: header at bytes 0-7, m_nHeaderSize at 8-11, m_nBodySize at 12-15.
    /// </summary>
    public struct GMsgMessage
    {
        /// <summary>
        /// メッセージヘッダー
        /// </summary>
        public GMsgHeader m_stMsgHeader;
        /// <summary>
        /// メッセージヘッダ部
        /// </summary>
        public int m_nHeaderSize;
        /// <summary>
        /// メッセージボディ部
        /// </summary>
        public int m_nBodySize;
        public byte[] GetBytes()
        {
            byte[] hArrayBuf = new byte[16];
            using (MemoryStream hMemory = new MemoryStream(hArrayBuf))
            using (BinaryWriter hBinWriter = new BinaryWriter(hMemory))
            {
                m_stMsgHeader.WriteBytes(hBinWriter);
                hBinWriter.Write(IPAddress.HostToNetworkOrder(m_nHeaderSize));
                hBinWriter.Write(IPAddress.HostToNetworkOrder(m_nBodySize));
            }
            return hArrayBuf;
        }

        public void SetBytes(byte[] p_hArrayByte)
        {
            // The embedded header is parsed from offset 0 of the same array, before the two fields
            // that follow it.
            m_stMsgHeader.SetBytes(p_hArrayByte);
            m_nHeaderSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(p_hArrayByte, 8));
            m_nBodySize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(p_hArrayByte, 12));
        }

        public static int GetSize()
        {
            return 16;
        }
    }

    /// <summary>
    /// Layout: header at 0-7, filename length at 8-11, filename bytes in a 512-byte zero-padded
    /// field at 12-523, m_nAttachSize at 524-527, and m_nAttachCryptoSize at 528-531. The total is
    /// 8 + 4 + 512 + 4 + 4 = 532.
    /// </summary>
    public struct GMsgAttach
    {
        /// <summary>
        /// ヘッダー
        /// </summary>
        public GMsgHeader m_stMsgHeader;
        /// <summary>
        /// ファイル名
        /// </summary>
        public string m_sFileName;
        /// <summary>
        /// レングス
        /// </summary>
        public int m_nAttachSize;
        /// <summary>
        /// 暗号化レングス
        /// </summary>
        public int m_nAttachCryptoSize;

        /// <summary>
        /// Reads a 4-byte big-endian length at p_nOffset, then decodes that many UTF-16 bytes that
        /// start right after it.
        /// </summary>
        public string SetFromBytesLen(byte[] p_hArrayByte, int p_nOffset)
        {
            System.Text.Encoding hEncode = System.Text.Encoding.Unicode;
            int nLen = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(p_hArrayByte, p_nOffset));
            return hEncode.GetString(p_hArrayByte, p_nOffset + 4, nLen);
        }

        /// <summary>
        /// Writes a length prefix of min(actual byte count, p_nMax), then always exactly p_nMax
        /// bytes. For example, "a.txt" gives 10 bytes: the prefix is 10, followed by the 10 bytes
        /// and 502 zeros.
        /// </summary>
        public void WriteBytesLen(BinaryWriter p_hBinWriter, int p_nMax, string p_s)
        {
            byte[] hArrayBytes = null;
            System.Text.Encoding hEncode = System.Text.Encoding.Unicode;

            hArrayBytes = hEncode.GetBytes(p_s);

            int nLen;
            int nRealLen = hArrayBytes.Length;
            if (nRealLen < p_nMax)
            {
                nLen = nRealLen;
            }
            else
            {
                nLen = p_nMax;
            }
            p_hBinWriter.Write(IPAddress.HostToNetworkOrder(nLen));
            // Array.Resize truncates a longer name, or pads a shorter one with zeros, to p_nMax
            // bytes. This keeps the next field at a fixed offset.
            Array.Resize<byte>(ref hArrayBytes, p_nMax);
            p_hBinWriter.Write(hArrayBytes);
        }

        public byte[] GetBytes()
        {
            byte[] hArrayBuf = new byte[532];
            using (MemoryStream hMemory = new MemoryStream(hArrayBuf))
            using (BinaryWriter hBinWriter = new BinaryWriter(hMemory))
            {
                m_stMsgHeader.WriteBytes(hBinWriter);
                WriteBytesLen(hBinWriter, 512, m_sFileName);
                hBinWriter.Write(IPAddress.HostToNetworkOrder(m_nAttachSize));
                hBinWriter.Write(IPAddress.HostToNetworkOrder(m_nAttachCryptoSize));
            }
            return hArrayBuf;
        }

        public void SetBytes(byte[] p_hArrayByte)
        {
            m_stMsgHeader.SetBytes(p_hArrayByte);
            System.Text.Encoding hEncode = System.Text.Encoding.Unicode;
            int nLen = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(p_hArrayByte, 8));
            // Only the first nLen bytes of the field are decoded, so the zero padding is ignored.
            m_sFileName = hEncode.GetString(p_hArrayByte, 12, nLen);
            m_nAttachSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(p_hArrayByte, 524));
            m_nAttachCryptoSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(p_hArrayByte, 528));
        }

        public static int GetSize()
        {
            return 532;
        }
    }

}
