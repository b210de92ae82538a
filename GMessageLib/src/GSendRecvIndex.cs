/*
 * Holds one message index record and converts it to and from a fixed 472-byte binary layout.
 * WriteBytes writes seven strings, each as an Int32 byte count followed by a fixed-width UTF-16
 * slot, then nine Int32 fields and one Int64. SetFromBytes reads the record back from hard-coded
 * offsets in a byte array, and GetSize returns the record length. Both methods depend on the same
 * slot widths, so changing one width shifts every later offset.
 */
using System;
using System.IO;
using System.Text;

namespace GMessageLib
{
public class GSendRecvIndex {

    public string m_sMsgID;
    public string m_sFrom;
    public string m_sTo;
    public string m_sDate;
    public string m_sFileName;
    public string m_sPluginName;
    public string m_sAttachDir;

    public Int32 m_nBalloonWidth;
    public Int32 m_nBalloonHeight;
    public Int32 m_nSpeed;
    public Int32 m_nCryptMode;
    public Int32 m_nFileOffset;
    public Int32 m_nFileSize;
    public Int32 m_nBodyType;
    public Int32 m_nMsgType;
    public Int32 m_nSendRecv;

    public Int64 m_nAddress;

    /// <summary>
    /// Only m_nAddress gets an explicit zero. The strings start null, so they must be set before
    /// WriteBytes encodes them.
    /// </summary>
    public GSendRecvIndex() {
        this.m_nAddress = 0;
    }

    /// <summary>
    /// Sets no field. It decodes one slot at p_nOffset: it reads the Int32 byte count, then decodes
    /// that many bytes as UTF-16 and returns the string. The count is in bytes, so a count of 6
    /// yields three characters.
    /// </summary>
    public string SetFromBytesLen(byte[] p_hArrayByte, int p_nOffset)
    {
        Encoding enUnicode = Encoding.Unicode;
        int nLenBytes = BitConverter.ToInt32(p_hArrayByte, p_nOffset);
        return enUnicode.GetString(p_hArrayByte, p_nOffset + 4, nLenBytes);
    }

    public void SetFromBytes(byte[] p_hArrayByte, int p_nOffset) {
        Int32 nLenBytes;
        int nIndex;
        Encoding enUnicode = Encoding.Unicode;

        nLenBytes = BitConverter.ToInt32(p_hArrayByte, p_nOffset);
        m_sMsgID=enUnicode.GetString(p_hArrayByte, p_nOffset + 4, nLenBytes);

        // Each string slot is 4 count bytes plus its width (32, 32, 128, 40, 64, 64, 40). Fields
        // therefore start at 0, 36, 72, 204, 248, 316 and 384, and the integers begin at 428. The
        // array must hold at least p_nOffset + 472 bytes.
        nIndex = p_nOffset + 36;
        nLenBytes= BitConverter.ToInt32(p_hArrayByte, nIndex);
        m_sFrom = enUnicode.GetString(p_hArrayByte, nIndex + 4, nLenBytes);

        nIndex = p_nOffset + 72;
        nLenBytes = BitConverter.ToInt32(p_hArrayByte, nIndex);
        m_sTo = enUnicode.GetString(p_hArrayByte, nIndex + 4, nLenBytes);

        nIndex = p_nOffset + 204;
        nLenBytes = BitConverter.ToInt32(p_hArrayByte, nIndex);
        m_sDate = enUnicode.GetString(p_hArrayByte, nIndex + 4, nLenBytes);

        nIndex = p_nOffset + 248;
        nLenBytes = BitConverter.ToInt32(p_hArrayByte, nIndex);
        m_sFileName = enUnicode.GetString(p_hArrayByte, nIndex + 4, nLenBytes);

        nIndex = p_nOffset + 316;
        nLenBytes = BitConverter.ToInt32(p_hArrayByte, nIndex);
        m_sPluginName= enUnicode.GetString(p_hArrayByte, nIndex + 4, nLenBytes);

        nIndex = p_nOffset + 384;
        nLenBytes = BitConverter.ToInt32(p_hArrayByte, nIndex);
        m_sAttachDir = enUnicode.GetString(p_hArrayByte, nIndex + 4, nLenBytes);

        m_nBalloonWidth = BitConverter.ToInt32(p_hArrayByte, p_nOffset + 428);
        m_nBalloonHeight= BitConverter.ToInt32(p_hArrayByte, p_nOffset + 432);
        m_nSpeed        = BitConverter.ToInt32(p_hArrayByte, p_nOffset + 436);
        m_nCryptMode    = BitConverter.ToInt32(p_hArrayByte, p_nOffset + 440);
        m_nFileOffset   = BitConverter.ToInt32(p_hArrayByte, p_nOffset + 444);
        m_nFileSize     = BitConverter.ToInt32(p_hArrayByte, p_nOffset + 448);
        m_nBodyType     = BitConverter.ToInt32(p_hArrayByte, p_nOffset + 452);
        m_nMsgType      = BitConverter.ToInt32(p_hArrayByte, p_nOffset + 456);
        m_nSendRecv     = BitConverter.ToInt32(p_hArrayByte, p_nOffset + 460);
        // The Int64 follows the nine Int32 values at 428 through 460 and ends the record at byte
        // 472.
        m_nAddress      = BitConverter.ToInt64(p_hArrayByte, p_nOffset + 464);

    }

    /// <summary>
    /// Writes the UTF-16 byte count capped at p_nMax, then exactly p_nMax bytes, padding short
    /// strings with zeros and cutting long ones. With p_nMax 32, "abc" gives a count of 6 and six
    /// bytes followed by 26 zeros. A 20-character string gives 40 bytes, a count of 32, and keeps
    /// only its first 16 characters.
    /// </summary>
    public void WriteBytesLen(BinaryWriter p_hBinWriter, int p_nMax, string p_s) {

        Encoding enUnicode = Encoding.Unicode;
        byte[] byBuff=null;

        byBuff = enUnicode.GetBytes(p_s);
        int nLenBytes = byBuff.Length;
        int nMax;
        if (nLenBytes < p_nMax) {
            nMax = nLenBytes;
        } else {
            nMax = p_nMax;
        }
        p_hBinWriter.Write(nMax);
        Array.Resize<byte>(ref byBuff, p_nMax);
        p_hBinWriter.Write(byBuff);
    }
    public void WriteBytes(BinaryWriter p_hBinWriter) {

        WriteBytesLen(p_hBinWriter, 32, m_sMsgID);
        WriteBytesLen(p_hBinWriter, 32, m_sFrom);
        WriteBytesLen(p_hBinWriter, 128, m_sTo);
        WriteBytesLen(p_hBinWriter, 40, m_sDate);
        WriteBytesLen(p_hBinWriter, 64, m_sFileName);
        WriteBytesLen(p_hBinWriter, 64, m_sPluginName);
        WriteBytesLen(p_hBinWriter, 40, m_sAttachDir);

        p_hBinWriter.Write(m_nBalloonWidth);
        p_hBinWriter.Write(m_nBalloonHeight);
        p_hBinWriter.Write(m_nSpeed);
        p_hBinWriter.Write(m_nCryptMode);
        p_hBinWriter.Write(m_nFileOffset);
        p_hBinWriter.Write(m_nFileSize);
        p_hBinWriter.Write(m_nBodyType);
        p_hBinWriter.Write(m_nMsgType);
        p_hBinWriter.Write(m_nSendRecv);
        p_hBinWriter.Write(m_nAddress);
    }

    /// <summary>
    /// Evaluates to 472, the total WriteBytes produces: 400 bytes of string slots, 28 bytes of
    /// counts, 36 bytes of Int32 values and 8 bytes of Int64.
    /// </summary>
    public static Int32 GetSize() {
        return (32 * 2) + (128 * 1) + (40 * 3) + (64 * 2) + (4 * 6)+8;
    }
}
}
