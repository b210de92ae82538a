/*
 * Encrypts and decrypts strings and byte arrays with Rijndael, using a key and IV held in static
 * arrays that every instance shares. String input is turned into UTF-16 bytes, encrypted, and
 * returned as Base64. Decryption reverses these steps and trims trailing zero bytes before
 * decoding the text. The byte-array overloads do the cryptography and the string overloads
 * delegate to them. Each method logs through GTrace and returns false on failure instead of
 * throwing.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GMessageLib
{
	public   class GCrypto : IDisposable
	{
		/// <summary>
		/// A 32-byte key selects 256-bit Rijndael, and a 16-byte IV matches RijndaelManaged's
		/// default 128-bit block, as CreateEncryptor and CreateDecryptor require.
		/// </summary>
		static byte[] m_hArrayKey = new byte[32];
		static byte[] m_hArrayIV  = new byte[16];
		
		// コンストラクタ
		public GCrypto()
		{
		}

	/// <summary>
	/// p_sDesc is only assigned on success, so on failure it keeps whatever the caller passed in.
	/// </summary>
	public bool Encrypto(ref string p_sDesc, string p_sSrc)
	{
		GTrace.TraceDebug("GCrypto::Encrypto start");
		try
		{
			System.Text.Encoding enc = Encoding.Unicode;
			byte[] hArraySrc  = enc.GetBytes(p_sSrc);
			byte[] hArrayDesc = null;
			if(!this.Encrypto(ref hArrayDesc, hArraySrc))
			{
				GTrace.TraceError(0, "暗号化に失敗しました。");
				return false;
			}
			// Base64 keeps the binary ciphertext text-safe; Decrypto(ref string, string) expects
			// exactly this form.
			p_sDesc = Convert.ToBase64String(hArrayDesc);
			return true;
		}
		catch(Exception e)
		{
			GTrace.TraceError(0, "暗号化に失敗しました。{0}", e.Message);
			return false;
		}
		finally
		{
			GTrace.TraceDebug("GCrypto::Encrypto end");
		}

	}


	//   「暗号化出力、暗号化出力」         p_hArraySrc : 本文input  p_hArrayDesc : 暗号文output
		public bool Encrypto(ref byte[] p_hArrayDesc, byte[] p_hArraySrc)
		{
			// Does the encryption for the other Encrypto overloads. With RijndaelManaged's default
			// padding, the ciphertext is the plaintext length rounded up to the next multiple of
			// 16. For example, 10 characters become 20 UTF-16 bytes, which encrypt to 32 bytes.
			MemoryStream hMemStream = null;
			CryptoStream hCryptoStream = null;
			RijndaelManaged rm = null;
			System.Security.Cryptography.ICryptoTransform trn = null;
			GTrace.TraceDebug("GCrypto::Encrypto start");
			try
			{
				rm = new RijndaelManaged();
				trn = rm.CreateEncryptor(GCrypto.m_hArrayKey, GCrypto.m_hArrayIV);      // rm.Key : 秘密鍵, rm.IV : 初期化ベクトル
				using(hMemStream = new MemoryStream())
				using(hCryptoStream = new CryptoStream(hMemStream, trn, CryptoStreamMode.Write))
				{
					hCryptoStream.Write(p_hArraySrc, 0, p_hArraySrc.Length);
					// FlushFinalBlock pads and writes the last block; reading the MemoryStream
					// before this would miss the final block.
					hCryptoStream.FlushFinalBlock();
					p_hArrayDesc = hMemStream.ToArray();
					hMemStream.Close();
					hCryptoStream.Close();
				}
				return true;
			}
			catch(Exception e)
			{
				GTrace.TraceError(0, "暗号化に失敗しました。{0}", e.Message);
				return false;
			}
			finally
			{
				GTrace.TraceDebug("GCrypto::Encrypto end");
			}
		}

	//   「暗号化    文字列から」             p_hArraySrc : 本文input  p_hArrayDesc : 暗号文output
	public bool Encrypto(ref byte[] p_hArrayDesc, string p_sSrc)
	{
		GTrace.TraceDebug("GCrypto::Encrypto start");
		try
		{
			System.Text.Encoding enc = Encoding.Unicode;
			byte[] hArraySrc  = enc.GetBytes(p_sSrc);
			return this.Encrypto(ref p_hArrayDesc, hArraySrc);
		}
		catch(Exception e)
		{
			GTrace.TraceError(0, "暗号化に失敗しました。{0}", e.Message);
			return false;
		}
		finally
		{
			GTrace.TraceDebug("GCrypto::Encrypto end");
		}
	}


	/// <summary>
	/// A string that is not valid Base64 makes FromBase64String throw; the catch turns that into
	/// false.
	/// </summary>
	public bool Decrypto(ref string p_sDesc, string p_sSrc)
	{
		GTrace.TraceDebug("GCrypto::Decrypto start");
		try
		{
			byte[] hArraySrc  = System.Convert.FromBase64String(p_sSrc);
			System.Text.Encoding enc = System.Text.Encoding.Unicode;
			
			byte[] hArrayDesc = null;
			if(!this.Decrypto(ref hArrayDesc, hArraySrc, 0, hArraySrc.Length))
			{
				return false;
			}
			
			// AES のパディングが入ってる場合があるので、
			// UNICODEの文字列に含まれない0x0000をすべてカットする。
			int nSz = hArrayDesc.Length;
			// Walks back two bytes at a time while both bytes of the last UTF-16 unit are zero.
			// For example, with 41 00 00 00 00 00, the length goes 6 → 4 → 2 and then stops
			// because byte 0 is 0x41, which decodes to "A".
			while(nSz > 0 && hArrayDesc[nSz-1]==0)
			{
				int nCh = nSz-2;
				if(hArrayDesc[nCh] != 0)
					break;
				nSz = nCh;
			}
			
			p_sDesc = enc.GetString(hArrayDesc, 0, nSz);
			return true;
		}
		catch(Exception e)
		{
			GTrace.TraceError(0, "復号化に失敗しました。{0}", e.Message);
			return false;
		}
		finally
		{
			GTrace.TraceDebug("GCrypto::Decrypto end");
		}
	}

	//   「復号化」                        p_hArraySrc : 暗号文input  p_hArrayDesc : 復号文output
	public bool Decrypto(ref byte[] p_hArrayDesc, byte[] p_hArraySrc, int p_nOffset, int p_nSize)
	{
		CryptoStream hCryptoStream = null;
		byte[] hArrayBufDesc = null;
		System.Security.Cryptography.ICryptoTransform trn = null;
		RijndaelManaged rm = null;
		MemoryStream hMemStream = null;
		
		GTrace.TraceDebug("GCrypto::Decrypto start");
		try
		{
			System.Text.Encoding enc = Encoding.Unicode;
			
			using(hMemStream = new MemoryStream(p_hArraySrc, p_nOffset, p_nSize))
			using(rm = new RijndaelManaged())
			{
				trn = rm.CreateDecryptor(GCrypto.m_hArrayKey, GCrypto.m_hArrayIV);      // rm.Key : 秘密鍵, rm.IV : 初期化ベクトル
				using(hCryptoStream = new CryptoStream(hMemStream, trn, CryptoStreamMode.Read))
				{
					hArrayBufDesc = null;
					// The buffer is sized to the ciphertext length, which is never shorter than
					// the plaintext. Bytes that decryption does not fill stay zero, which is why
					// the string overloads trim trailing zeros.
					hArrayBufDesc = new byte[p_nSize];
					hCryptoStream.Read(hArrayBufDesc, 0, p_nSize);
					// The caller receives the whole p_nSize buffer, not a count of the bytes Read
					// returned.
					p_hArrayDesc = hArrayBufDesc;
					hMemStream.Close();
					hCryptoStream.Close();
				}
			}

			return true;
		}
		catch(Exception e)
		{
			GTrace.TraceError(0, "復号化に失敗しました。{0}", e.Message);
			return false;
		}
		finally
		{
			GTrace.TraceDebug("GCrypto::Decrypto end");
		}
	}


	/// <summary>
	/// Same as Decrypto(ref string, string), but takes the ciphertext as a byte slice instead of a
	/// Base64 string.
	/// </summary>
	public bool Decrypto(ref string p_sDesc, byte[] p_hArraySrc, int p_nOffset, int p_nSize)
	{
		GTrace.TraceDebug("GCrypto::Decrypto start");
		try
		{
			System.Text.Encoding enc = Encoding.Unicode;

			byte[] hArrayDesc = null;
			if(!this.Decrypto(ref hArrayDesc, p_hArraySrc, p_nOffset, p_nSize))
			{
				return false;
			}
			
			// AES のパディングが入ってる場合があるので、
			// UNICODEの文字列に含まれない0x0000をすべてカットする。
			int nSz = hArrayDesc.Length;
			while(nSz > 0 && hArrayDesc[nSz-1]==0)
			{
				int nCh = nSz-2;
				if(hArrayDesc[nCh] != 0)
					break;
				nSz = nCh;
			}
			
			p_sDesc = enc.GetString(hArrayDesc, 0, nSz);
			return true;
		}
		catch(Exception e)
		{
			GTrace.TraceError(0, "復号化に失敗しました。{0}", e.Message);
			return false;
		}
		finally
		{
			GTrace.TraceDebug("GCrypto::Decrypto end");
		}
	}

	#region IDisposable メンバ

	/// <summary>
	/// Holds no resources: each method creates and releases its own streams.
	/// </summary>
	protected virtual void Dispose(bool b) 
	{
	}

	public void Dispose()
	{
		this.Dispose(true);
		System.GC.SuppressFinalize(this);
	}

	#endregion

	}
}
