/*
 * A minimal POP3 client over a TcpClient with ASCII line reader and writer. Open connects to the
 * first resolved address and signs in with USER and PASS, then Command sends the listing, header,
 * retrieve and delete requests and reads single- or multi-line replies. GetUIDL marks a message
 * new when its UIDL is not in the previous list, which GetPrevUIDL loads or SetNewUIDL takes from
 * the current run. That previous list must be sorted ascending, because the lookup is a binary
 * search. Quit, Close and Dispose end the session, and IsAddressBookSender caches the address book
 * until its file timestamp changes.
 */
using System;
using System.Collections;
using System.Text;

using System.IO;

using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Data.SqlClient;

namespace GMessageSrv
{
	/// <summary>
	/// POP3クライアント
	/// </summary>
	public class GPopClient : IDisposable
	{
        /// <summary>
        /// POP3サーバと接続するためのクラス
        /// </summary>
        private TcpClient m_hPopClient = null;

        /// <summary>
        /// 送受信用のストリームリーダとライタ
        /// </summary>
        private StreamReader m_hPopReader = null;
        private StreamWriter m_hPopWriter = null;

        /// <summary>
        /// One GPopData per message on the server, in the order the UIDL reply lists them; GetUIDL
        /// replaces it on each call.
        /// </summary>
        ArrayList m_hArrayPopData = null;
        /// <summary>
        /// UIDLs from the latest GetUIDL, sorted ascending so that they can later serve as the
        /// previous list.
        /// </summary>
        ArrayList m_hArrayUIDL = null;
        /// <summary>
        /// Must be in ascending order, because GetUIDL looks UIDLs up in it with BinarySearch.
        /// </summary>
        ArrayList m_hArrayPrevUIDL = null;
		GMessageLib.GAddressCollection m_hAddresses = null;

		/// <summary>
		/// The address file's write time when m_hAddresses was last loaded; a different time forces
		/// a reload.
		/// </summary>
		DateTime m_dtAddress;
		int m_nMessengerMessageIndex;

		/// <summary>
		/// コンストラクタ
		/// </summary>
		public GPopClient()
		{
			m_hPopClient = null;
			m_hPopReader = null;
			m_hPopWriter = null;
			m_hArrayUIDL = null;
			m_hAddresses = null;
		}

		/// <summary>
		/// 送受信用のストリームリーダとライタが不要になったら削除するやつ
		/// </summary>
		private void ReleaseResources()
		{
			// Disposes the reader and the writer, then closes and disposes the TcpClient and
			// clears its field.
			if ( m_hPopReader != null )
                m_hPopReader.Dispose();
            if (m_hPopWriter != null)
                m_hPopWriter.Dispose();
            if (m_hPopClient != null)
            {
                m_hPopClient.Close();
                if( m_hPopClient != null )((IDisposable)m_hPopClient).Dispose();
                m_hPopClient = null;
            }
		}

		#region IDisposable メンバ
		protected virtual void Dispose(bool disposing)
		{
			if( disposing)    ReleaseResources();
		}
		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		#endregion


		/// <summary>
		/// POP3サーバ接続と認証
		/// </summary>
		public bool Open( string p_sHost, int p_nPort, string p_sUser, string p_sPassword)
		{
			// Each step reads one reply line and checks for +OK. A null line means the server
			// closed the stream. Failure at any step closes the client and returns false, and
			// after USER or PASS is rejected QUIT is sent first to end the session.
			GMessageLib.GTrace.TraceDebug("GPopClient::Open start");
			try{
			try{
				// ＰＯＰサーバからの応答
				string sRecv;

				if ( m_hPopClient != null ){
					m_hPopClient.Close();
					m_hPopClient = null;
				}

				// 指定ホストを開く
				IPEndPoint ep = new IPEndPoint( Dns.GetHostEntry(p_sHost).AddressList[0], p_nPort);

				m_hPopClient = new TcpClient( ep.AddressFamily );
				m_hPopClient.Connect( ep );

				// TcpClientのストリームからストリームリーダとストリームライタを作る
				NetworkStream ns = m_hPopClient.GetStream();
				// The writer has AutoFlush set, so each WriteLine is sent at once and the reply
				// can be read straight after it.
				m_hPopReader = new StreamReader( ns, System.Text.Encoding.ASCII );
				m_hPopWriter = new StreamWriter( ns, System.Text.Encoding.ASCII );

				// 改行コードを指定
				m_hPopWriter.NewLine = "\r\n";

				// すぐに送信されるように、AutoFlushにtrueを指定する
				m_hPopWriter.AutoFlush = true;

				//接続確立時のリターンを読み込む
				sRecv = m_hPopReader.ReadLine();
				if ( sRecv == null ){
					GMessageLib.GTrace.TraceError(0,"POPサーバオープンの戻り値取得に失敗しました。");
					m_hPopClient.Close();
					m_hPopClient = null;
					return false;
				}

				GMessageLib.GTrace.TraceDebug("Pop Connect[{0}]", sRecv);

				if ( IsOK(sRecv) == false ){
					GMessageLib.GTrace.TraceError(0,"POPサーバ接続に失敗しました。[{0}]", sRecv);
					m_hPopClient.Close();
					m_hPopClient = null;
					return false;
				}

				// ユーザＩＤを送信する
				m_hPopWriter.WriteLine("USER {0}",p_sUser);

				// 認証OKが認証NGの読み込み
				sRecv = m_hPopReader.ReadLine();
				if ( sRecv == null ){
					GMessageLib.GTrace.TraceError(0,"USERコマンドの戻り値取得に失敗しました。");
					m_hPopClient.Close();
					m_hPopClient = null;
					return false;
				}
				GMessageLib.GTrace.TraceDebug("USER[{0}]", sRecv);

				if ( IsOK(sRecv) == false ){
					GMessageLib.GTrace.TraceError(0,"USERコマンドに失敗しました。[{0}]", sRecv);
					Quit();
					m_hPopClient.Close();
					m_hPopClient = null;
					return false;
				}

				// PASS送信
				m_hPopWriter.WriteLine("PASS {0}",p_sPassword);

				// 認証OKが認証NGの読み込み
				sRecv = m_hPopReader.ReadLine();
				if ( sRecv == null ){
					GMessageLib.GTrace.TraceError(0,"PASSコマンドの戻り値取得に失敗しました。");
					m_hPopClient.Close();
					m_hPopClient = null;
					return false;
				}
				GMessageLib.GTrace.TraceDebug( "PASS[{0}]", sRecv );

				if ( IsOK(sRecv) == false ){
					GMessageLib.GTrace.TraceError(0,"PASSコマンドに失敗しました。[{0}]", sRecv);
					Quit();
					m_hPopClient.Close();
					m_hPopClient = null;
					return false;
				}

			}
			catch (OutOfMemoryException e){
				GMessageLib.GTrace.TraceError(0,"POPサーバ接続でメモリ不足が発生しました。{0}", e.Message );
				if ( m_hPopClient != null ){
					m_hPopClient.Close();
					m_hPopClient = null;
				}
				return false;
			}
			catch (Exception e){
				GMessageLib.GTrace.TraceError(0,"POPサーバ接続でエラーが発生しました。{0}", e.Message );
				if ( m_hPopClient != null ){
					m_hPopClient.Close();
					m_hPopClient = null;
				}
				return false;
			}
			}
			finally{
				GMessageLib.GTrace.TraceDebug("GPopClient::Open end");
			}

			return true;
		}

		/// <summary>
		/// POP3セッションを初期化する
		/// </summary>
		public bool Rset()
		{
			// The single reply line is read and ignored, so a -ERR reply still returns true; with
			// no open writer nothing is sent and true is returned.
			GMessageLib.GTrace.TraceDebug("GPopClient::Rest start");
			try{
			try{
				if ( m_hPopWriter != null ){
					m_hPopWriter.WriteLine("RSET");
					// サーバからの結果を捨てる
					string sDummy = m_hPopReader.ReadLine();
				}
			}
			catch(Exception e){
				GMessageLib.GTrace.TraceError(0,"リセットに失敗しました。{0}", e.Message );
				return false;
			}
			}
			finally{
				GMessageLib.GTrace.TraceDebug("GPopClient::Rest end");
			}
			return true;
		}

		/// <summary>
        /// 通信を終了する。
        /// </summary>
        public bool Quit()
        {
			// Like Rset, the reply is discarded, so only an exception gives false; with no writer
			// nothing is sent.
			GMessageLib.GTrace.TraceDebug("GPopClient::Quit start");
			try{
			try{

		        if (m_hPopWriter != null)
				{
					// QUITコマンドの送信
			        m_hPopWriter.WriteLine("QUIT");
					// サーバからの結果を捨てる
					string sDummy = m_hPopReader.ReadLine();
				}
			}
			catch(Exception e){
				GMessageLib.GTrace.TraceError(0,"QUITに失敗しました。{0}", e.Message);
				return false;
			}
			}
			finally{
				GMessageLib.GTrace.TraceDebug("GPopClient::Quit end");
			}

			return true;
		}

		/// <summary>
		/// 通信を閉じる
		/// </summary>
		public void Close()
		{
            // Only the TcpClient is closed here; the reader and writer fields are not touched.
            if (m_hPopClient != null)
            {
                m_hPopClient.Close();
                m_hPopClient = null;
            }
		}

		/// <summary>
		/// 今回取得したUIDLを前回分として設定する
		/// </summary>
		public bool SetNewUIDL()
        {
			// This shares the current list rather than copying it. It is already sorted by
			// GetUIDL, and the next GetUIDL builds a new list, so the shared one stays unchanged.
			m_hArrayPrevUIDL = m_hArrayUIDL;
            return true;
        }

        /// <summary>
        /// 前の取得したUIDLを取得する
        /// </summary>
        public bool GetPrevUIDL()
        {
			return GMessageLib.GConfig.GetPreviousUIDL( ref m_hArrayPrevUIDL );
        }

        /// <summary>
        /// UIDLをファイルに保存する
        /// </summary>
        public bool SavePrevUIDL()
        {
			return GMessageLib.GConfig.SetPreviousUIDL(m_hArrayUIDL);
        }

		public void RewindMessengerMessageIndex(){
			m_nMessengerMessageIndex = 0;
		}

		/// <summary>
		/// 今回取得したメールごとのデータ(GPopData)
		/// </summary>
		public ArrayList PopDatas
		{
			get{ return m_hArrayPopData; }
		}

		/// <summary>
		/// UIDLの一覧を取得し、前回分に無いものを新着とする
		/// </summary>
		public bool GetUIDL()
		{
			GMessageLib.GTrace.TraceDebug("GPopClient::GetUIDL start");
			try{
			try{
				string sList = null;
				if ( Command( "UIDL", true, ref sList ) == false ){
					return false;
				}

				// Both lists are rebuilt, so the results of the previous call are discarded.
				m_hArrayPopData = new ArrayList();
				m_hArrayUIDL = new ArrayList();
				// 1行が「番号 UIDL」
				foreach ( string sLine in sList.Split( new string[]{"\r\n"}, StringSplitOptions.RemoveEmptyEntries ) ){
					// For example, the line "3 AbC123" gives index 3 and UIDL "AbC123". A line
					// with a missing field or a non-numeric index throws and makes the method
					// return false.
					string[] hArraySplit = sLine.Split(' ');
					GPopData hPopData = new GPopData();
					hPopData.m_nIndex = Convert.ToInt32( hArraySplit[0] );
					hPopData.m_sUIDL = hArraySplit[1];
					// 前回分はGetPreviousUIDLで昇順に並んでいる
					hPopData.m_bNew = ( m_hArrayPrevUIDL == null || m_hArrayPrevUIDL.BinarySearch( hPopData.m_sUIDL ) < 0 );
					m_hArrayPopData.Add( hPopData );
					m_hArrayUIDL.Add( hPopData.m_sUIDL );
				}
				// Sorting here keeps the list searchable once SetNewUIDL turns it into the
				// previous list; m_hArrayPopData keeps the server order.
				m_hArrayUIDL.Sort();
			}
			catch(Exception e){
				GMessageLib.GTrace.TraceError(0,"UIDLの取得に失敗しました。{0}", e.Message );
				return false;
			}
			}
			finally{
				GMessageLib.GTrace.TraceDebug("GPopClient::GetUIDL end");
			}
			return true;
		}

		/// <summary>
		/// メールのヘッダだけを取得する
		/// </summary>
		public bool Top( int p_nIndex, ref string p_sHeader )
		{
			// "TOP n 0" asks for zero body lines, and the reply is read as multi-line text.
			return Command( String.Format( "TOP {0} 0", p_nIndex ), true, ref p_sHeader );
		}

		/// <summary>
		/// メール全体を取得する
		/// </summary>
		public bool Retr( int p_nIndex, ref string p_sMail )
		{
			return Command( String.Format( "RETR {0}", p_nIndex ), true, ref p_sMail );
		}

		/// <summary>
		/// メールを削除する（QUITで確定する）
		/// </summary>
		public bool Dele( int p_nIndex )
		{
			string sDummy = null;
			// DELE gets a single-line reply, so no text is read and sDummy stays null.
			return Command( String.Format( "DELE {0}", p_nIndex ), false, ref sDummy );
		}

		/// <summary>
		/// 送信者がアドレス帳(address.xml)に登録されているかどうか
		/// </summary>
		public bool IsAddressBookSender( string p_sAddress )
		{
			// アドレス帳が書き換わっていたら読み直す
			DateTime dtAddress = GMessageLib.GConfig.GetAddressXmlLastWriteTime();
			// The cached time starts as the default DateTime, so the first call normally loads the
			// list. After that it reloads only when the file's write time changes.
			if ( dtAddress != m_dtAddress ){
				m_hAddresses = null;
				GMessageLib.GConfig.GetAddressList( ref m_hAddresses );
				m_dtAddress = dtAddress;
			}
			if ( m_hAddresses != null ){
				for ( int nCnt = 0; nCnt < m_hAddresses.Length; nCnt++ ){
					// An exact match that ignores case, so addresses that differ only in upper and
					// lower case count as the same sender.
					if ( String.Compare( m_hAddresses[nCnt].EmailAddress, p_sAddress, true ) == 0 ){
						return true;
					}
				}
			}
			return false;
		}

		/// <summary>
		/// コマンドを送って応答を読む。複数行の応答は「.」だけの行までを、行頭の「.」を一つ外してつなげる
		/// </summary>
		private bool Command( string p_sCommand, bool p_bMultiLine, ref string p_sText )
		{
			try{
				// The first line must start with +OK. For multi-line replies, lines are read up to
				// one holding only "." and one leading dot is removed from each, so "..abc"
				// becomes ".abc". If the stream ends first, the null line throws in StartsWith and
				// the catch reports failure.
				m_hPopWriter.WriteLine( p_sCommand );

				string sRecv = m_hPopReader.ReadLine();
				if ( sRecv == null || IsOK(sRecv) == false ){
					GMessageLib.GTrace.TraceError(0,"{0}コマンドに失敗しました。[{1}]", p_sCommand, sRecv );
					return false;
				}

				if ( p_bMultiLine ){
					StringBuilder hText = new StringBuilder();
					while ( ( sRecv = m_hPopReader.ReadLine() ) != "." ){
						hText.Append( sRecv.StartsWith(".") ? sRecv.Substring(1) : sRecv ).Append("\r\n");
					}
					p_sText = hText.ToString();
				}
			}
			catch(Exception e){
				GMessageLib.GTrace.TraceError(0,"{0}コマンドでエラーが発生しました。{1}", p_sCommand, e.Message );
				return false;
			}
			return true;
		}

		/// <summary>
		/// POP3受信データがOKかどうか
		/// </summary>
		protected bool IsOK(string p_sRecv) {
			// Compares at most the first three characters, ignoring case: "+ok ready" passes and
			// "-ERR" fails.
			return (String.Compare( p_sRecv, 0, "+OK", 0, 3, true) == 0);
		}

	}
}
