/*
 * Loads and saves the messenger's settings as XML files with XmlSerializer: each Get method reads
 * one file into a caller's ref variable, and each Set method writes one. The system profile sits
 * beside the executing assembly. Every other file lives in a per-user folder, Data\<Windows user
 * name>\, under that directory, split into Setting for configuration and Temporary for run state.
 * Passwords go through GCrypto: decrypted right after loading, and encrypted into a copy right
 * before saving, so the objects callers pass in and get back hold the decrypted form. The per-user
 * Get methods treat a missing file or folder as a first run and still return true, while any other
 * failure is traced and returns false. Every Get and Set method traces a debug line at start and,
 * from its finally block, at end.
 */
using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using System.Windows.Forms;
using GMessageLib;
using System.Collections;
namespace GMessageLib
{
	/// <summary>
	/// Holds no state. Every member is static and rebuilds its file path from the assembly location
	/// and Environment.UserName on each call, so the settings folder follows whichever Windows
	/// account runs the process.
	/// </summary>
	public class GConfig
	{
		/// <summary>
		/// Reads GMessenger.gml from the assembly's folder into p_hSysProfile. When that file does
		/// not exist, a newly constructed GSystemProfile is handed to the caller and written out so
		/// that the next start finds it. The result then reports only whether that write succeeded,
		/// and the caller receives the default object either way. Any other read failure, including
		/// a missing folder, leaves p_hSysProfile as it was and returns false.
		/// </summary>
		public static bool GetSystemProfile( ref GSystemProfile p_hSysProfile )
		{
			object[]s;
			string szAssemblyPath;
			object[] vParams;
		    s = new object[]{};
			GTrace.TraceDebug( "GConfig::GetSystemProfile start", s );
			try 
			{
				szAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				szAssemblyPath += "\\GMessenger.gml";
				// FileShare.ReadWrite lets the file be opened even while another handle still has
				// it open for reading or writing.
				using( FileStream hTextReader = new FileStream (szAssemblyPath,FileMode.Open,FileAccess.Read,FileShare.ReadWrite) )
				{
					// Deserialize throws InvalidOperationException when the XML does not match
					// GSystemProfile's shape, and the general catch below reports that as false.
					XmlSerializer serializer = new XmlSerializer(typeof(GSystemProfile));      
					p_hSysProfile = ( GSystemProfile )serializer.Deserialize(hTextReader);
					hTextReader.Close();
				}
			}
			catch( FileNotFoundException ){
				try 
				{
					GSystemProfile hSysProf;
					hSysProf = new GSystemProfile();
					// The default is assigned before the save attempt, so even when saving fails
					// and false is returned, the caller holds the default profile rather than its
					// previous value.
					p_hSysProfile = hSysProf;
					// SetSystemProfile catches its own exceptions, traces them and returns false,
					// so the nested catch here mainly sees an exception from the GSystemProfile
					// constructor.
					if(! SetSystemProfile( hSysProf ) ) 
					{
						vParams = new object[]{};
						GTrace.TraceError( 0, "初期起動時のシステム情報設定ファイルの保存に失敗しました。", vParams );
						return false;
					}
					
					else{
						return true;
					}

				}
				catch( System.Exception e1 )
				{
					vParams = new object[]{e1.Message.ToString()};
					GTrace.TraceError( 0, "初期起動時のシステム情報設定ファイルの保存に失敗しました。{0}", vParams );
					return false;
				}
			}
			catch( System.Exception ex )
			{
				vParams = new object[]{ex.Message.ToString()};
				GTrace.TraceError( 0, "初期起動時のシステム情報設定ファイルの保存に失敗しました。{0}", vParams );
				return false;
			}
			finally
			{
				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::GetSystemProfile end", vParams );
			}
			// Reached only after a successful read, because every catch above returns.
			return true;

		}

		/// <summary>
		/// Loads the per-user privateprofile.xml and replaces its stored SmtpPassword with the
		/// GCrypto-decrypted text. p_hProfile is reset to null first, so a missing file or folder
		/// returns true with null, and callers see null rather than an empty profile. If decryption
		/// itself throws, the profile was already assigned, so p_hProfile is non-null even though
		/// false is returned.
		/// </summary>
		public static bool GetPrivateProfile( ref GPrivateProfile p_hProfile )
		{
			string szAssemblyPath;
			object[] vParams;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::GMGetProfile start", vParams );
			p_hProfile = null;
			string szPassWord = null;
			try {
				szAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); 
				string szUserName = Environment.UserName;

				szAssemblyPath += "\\Data\\" + szUserName + "\\Setting\\privateprofile.xml";
				using( FileStream hTextReader = new FileStream (szAssemblyPath,FileMode.Open,FileAccess.Read,FileShare.ReadWrite) )
				{
					XmlSerializer serializer = new XmlSerializer( typeof(GPrivateProfile) );      
					p_hProfile = ( GPrivateProfile )serializer.Deserialize( hTextReader );
					hTextReader.Close();

					// Decryption happens right after deserializing, so the password is ciphertext
					// on disk and plaintext in the returned object. Decrypto writes its output
					// into szPassWord through the ref parameter, and SetPrivateProfile performs
					// the matching Encrypto.
					using( GCrypto hCrypto = new GCrypto() )
					{
						hCrypto.Decrypto( ref szPassWord, p_hProfile.SmtpPassword );
						p_hProfile.SmtpPassword = szPassWord;
					}
				}
			}

			catch (FileNotFoundException e) {

				vParams = new object[]{e.Message.ToString()};
				GTrace.TraceWarning(0, "個人情報ファイルが見つかりません。後で設定するから別にいいけど。{0}", vParams );
				return( true );
			}
			catch( System.IO.DirectoryNotFoundException ex1 )
			{
				// No return here: control passes through finally to the last return true, giving
				// the same result as a missing file.
				vParams = new object[]{ ex1.Message.ToString()};
				GTrace.TraceWarning( 0, "個人情報ファイルが見つかりません。後で設定するから別にいいけど。{0}", vParams );
			}
			catch (Exception ex){
				vParams = new object[]{ex.Message.ToString()};
				GTrace.TraceError(0, "GMGetProfileでエラーが発生しました。{0}", vParams );
				return false;
			}
			finally
			{
				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::GMGetProfile end", vParams );
			}
			return true;
		}

		/// <summary>
		/// Follows GetPrivateProfile for pop.xml. The result is reset to null and Password is
		/// decrypted after loading. A missing file or folder is traced as a warning and reported as
		/// success with null. Any other error is reported as false.
		/// </summary>
		public static bool GetPopSetting( ref GPopSetting p_hPopSetting )
		{
			string szAssemblyPath;
			string szPassWord = null;
			object[] vParams;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::GMGetPopSetting start", vParams );
			p_hPopSetting = null;
			try {
				
				szAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); 
				String szUserName = Environment.UserName;

				szAssemblyPath += "\\Data\\" + szUserName + "\\Setting\\pop.xml";

				using( FileStream hTextReader = new FileStream (szAssemblyPath,FileMode.Open,FileAccess.Read,FileShare.ReadWrite) )
				{
					XmlSerializer serializer = new XmlSerializer(typeof(GPopSetting));      
					p_hPopSetting = (GPopSetting)serializer.Deserialize(hTextReader);
					hTextReader.Close();
					
					using( GCrypto hCrypto = new GCrypto() )
					{
						hCrypto.Decrypto( ref szPassWord, p_hPopSetting.Password );
						p_hPopSetting.Password = szPassWord;
					}
				}
				// Returning inside the try still runs the finally block, so the end trace is
				// written before the method exits.
				return true;
			}
			catch (FileNotFoundException e) {

				vParams = new object[]{e.Message.ToString()};
				GTrace.TraceWarning(0, "POP設定ファイルが見つかりません。POPの監視は出来ません。{0}", vParams );
				return( true );
				
			}
			catch( DirectoryNotFoundException ex1 )
			{
				vParams = new object[]{ ex1.Message.ToString()};
				GTrace.TraceWarning( 0, "POP設定ファイルが見つかりません。POPの監視は出来ません。{0}", vParams );
			}

			catch (Exception ex){
				vParams = new object[]{ex.Message.ToString()};
				GTrace.TraceError(0, "GMGetSystemProfileでエラーが発生しました。{0}", vParams );
				return false;
			}
			finally
			{
				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::GMGetPopSetting end", vParams );
			}
			return true;
		}

		/// <summary>
		/// Loads gmail.xml the same way but has no decryption step, since nothing in this object
		/// passes through GCrypto. A missing file or folder yields true with a null setting.
		/// </summary>
		public static bool GetGMailSetting( ref GGMailSetting p_hGMailSetting )
		{
			string szAssemblyPath;
			object[] vParams;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::GMGetGMailSetting start", vParams );
			p_hGMailSetting = null;
			try {
				
				szAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); 
				String szUserName = Environment.UserName;

				szAssemblyPath += "\\Data\\" + szUserName + "\\Setting\\gmail.xml";

				using( FileStream hTextReader = new FileStream (szAssemblyPath,FileMode.Open,FileAccess.Read,FileShare.ReadWrite) )
				{
					XmlSerializer serializer = new XmlSerializer(typeof(GGMailSetting));      
					p_hGMailSetting = (GGMailSetting)serializer.Deserialize(hTextReader);
					hTextReader.Close();
				}
				
				return true;
			}
			catch (FileNotFoundException e) {

				vParams = new object[]{e.Message.ToString()};
				GTrace.TraceWarning(0, "GMail設定ファイルが見つかりません。GMailの監視は出来ません。{0}", vParams );
				return( true );
			}
			catch( DirectoryNotFoundException ex1 )
			{
				vParams = new object[]{ ex1.Message.ToString()};
				GTrace.TraceWarning( 0, "GMail設定ファイルが見つかりません。GMailの監視は出来ません。{0}", vParams );
			}

			catch (Exception ex){
				vParams = new object[]{ex.Message.ToString()};
				GTrace.TraceError(0, "GMGetGMailSettingでエラーが発生しました。{0}", vParams );
				return false;
			}
			finally
			{
				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::GMGetGMailSetting end", vParams );
			}
			return true;
		}

		/// <summary>
		/// Reads the list written by SetPreviousUIDL from Temporary\prevuidl.xml and sorts it. A
		/// missing file or folder is the expected first-run state and yields true with a null list
		/// rather than an empty one.
		/// </summary>
		public static bool GetPreviousUIDL( ref ArrayList p_hPopDatas ){

			object[] vParams;
			
			String sAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).ToString(); 

			String sUserName = Environment.UserName;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::GMGetPreviousUIDL start", vParams );
			p_hPopDatas = null;
			try {
				
				sAssemblyPath += "\\Data\\" + sUserName + "\\Temporary\\prevuidl.xml";
				
				using( FileStream hTextReader = new FileStream (sAssemblyPath,FileMode.Open,FileAccess.Read,FileShare.ReadWrite) )
				{
					// The extra type lets the serializer read elements that are themselves
					// ArrayLists. SetPreviousUIDL builds its serializer with the same array, so
					// both sides agree on the XML shape.
					Type[] temp = new Type[]{ typeof(ArrayList)};
					XmlSerializer serializer = new XmlSerializer(typeof(ArrayList),temp);             
					p_hPopDatas = (ArrayList)serializer.Deserialize(hTextReader);
					hTextReader.Close();

					// Sort compares the elements through their IComparable implementation.
					// Elements that cannot be compared with each other make Sort throw, and the
					// general catch turns that into false with the list already assigned.
					p_hPopDatas.Sort();//デフォルトのソートは昇順。
				}

				return (true);
			}
			catch (FileNotFoundException) {

				//初回起動であれば、取得できないことが正常
				vParams = new object[]{};
				GTrace.TraceDebug("最初の起動なのでUDILファイルが無い", vParams);

				return (true);
			}
			catch(DirectoryNotFoundException)
			{
				//初回起動であれば、取得できないことが正常
				vParams = new object[]{};
				GTrace.TraceDebug("最初の起動なのでUDILファイルが無い", vParams);
			}

			catch (Exception ex){
				vParams = new object[]{ex.Message.ToString()};
				GTrace.TraceError(0, "GMGetPreviousUIDLでエラーが発生しました。{0}", vParams );
				return false;
			}

			finally
			{
				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::GMGetPreviousUIDL end", vParams );
			}
			return true;
		}

		/// <summary>
		/// Unlike the other readers, p_hAddresses is never reset. When address.xml or its folder is
		/// missing, or reading fails, the caller's existing collection is left untouched. The
		/// missing cases return true without tracing a warning.
		/// </summary>
		public static bool GetAddressList( ref GAddressCollection p_hAddresses ){
			String szAssemblyPath;
			object[] vParams;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::GetAddressList start", vParams );
			szAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).ToString(); 
			szAssemblyPath += "\\Data\\" + Environment.UserName+ "\\Setting\\address.xml";
			try {
				using( FileStream hTextReader = new FileStream (szAssemblyPath,FileMode.Open,FileAccess.Read,FileShare.ReadWrite) )
				{
				 	XmlSerializer serializer = new XmlSerializer(typeof(GAddressCollection));             
					p_hAddresses = (GAddressCollection)serializer.Deserialize(hTextReader);
					hTextReader.Close();
				}


				return (true);
			}
			catch (FileNotFoundException) {

				//初回起動であれば、取得できないことが正常
				return true;
			}
			catch(DirectoryNotFoundException)
			{
				//初回起動であれば、取得できないことが正常
			}

			catch (Exception ex){
				vParams = new object[]{ex.Message.ToString()};
				GTrace.TraceError(0, "アドレスの読み込みでエラーが発生しました。{0}", vParams );
				return false;
			}

			finally
			{
				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::GetAddressList end", vParams );
			}
			return true;
		}

		/// <summary>
		/// Reads the plugin name that SetPluginDefault stored as a single serialized string in
		/// Temporary\plugindef.xml. A missing file or folder sets p_sPluginName to an empty string
		/// rather than null. Any other error leaves it as passed in and returns false.
		/// </summary>
		public static bool GetPluginDefault( ref String p_sPluginName ){
			FileStream hTextReader = null;

			String szAssemblyPath;
			object[] vParams;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::GetPluginDefault start", vParams );
			szAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).ToString(); 
			szAssemblyPath += "\\Data\\" + Environment.UserName + "\\Temporary\\plugindef.xml";
			try {
				hTextReader = new FileStream (szAssemblyPath,FileMode.Open,FileAccess.Read,FileShare.ReadWrite);
			 	XmlSerializer serializer = new XmlSerializer(typeof(String));             
				p_sPluginName = (String)serializer.Deserialize(hTextReader);
				hTextReader.Close();


				return (true);
			}
			catch (FileNotFoundException) {

				//初回起動であれば、取得できないことが正常
				p_sPluginName = "";
				return (true);
			}
			catch(DirectoryNotFoundException)
			{
				//初回起動であれば、取得できないことが正常
				p_sPluginName = "";
			}

			catch (Exception ex){
				vParams = new object[]{ex.Message.ToString()};
				GTrace.TraceError(0, "プラグインデフォルトの読み込みでエラーが発生しました。{0}", vParams );
				return false;
			}

			finally
			{
				// hTextReader is still null when the open itself failed, as for a missing file.
				// Otherwise this releases the stream even when Deserialize threw, since no using
				// block guards it.
				if( hTextReader != null ) hTextReader.Dispose();

				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::GetPluginDefault end", vParams );
			}
			return true;
		}

		/// <summary>
		/// Loads the selected addresses from Temporary\selectaddr.xml, where they are wrapped in a
		/// GSelectedAddressCollection. When only the older selectedaddr.xml exists, it holds a bare
		/// ArrayList: the list is read, rewritten in the new format and the old file deleted, so
		/// after a successful migration later calls read only the new file. If neither file exists,
		/// the FileNotFoundException from the second open reaches the outer catch, and the method
		/// returns true with a null list.
		/// </summary>
		public static bool  GetSelectedAddress( ref ArrayList p_hAddresses ){
			object[] vParams;

			ArrayList selects = null;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::GetSelectedAddress start", vParams );
			p_hAddresses = null;

			try {
				String fName = "";
				
				fName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).ToString() 
					+ "\\Data\\" + Environment.UserName + "\\Temporary\\selectaddr.xml";
				// Only FileNotFoundException is caught here. A missing Temporary folder therefore
				// skips the legacy lookup and goes straight to the outer
				// DirectoryNotFoundException handler, which also ends in true.
				try{
					using( FileStream hTextReader2 = new FileStream (fName,FileMode.Open,FileAccess.Read,FileShare.ReadWrite) )
					{
				 		GSelectedAddressCollection col =null;
						col = (GSelectedAddressCollection)new XmlSerializer(typeof(GSelectedAddressCollection)).Deserialize(hTextReader2);
						hTextReader2.Close();

						selects = col.Selects;
						p_hAddresses = selects;
					}

				}catch(FileNotFoundException){
					vParams = new object[]{};
					GTrace.TraceDebug("2.0.0.09.B -> 2.0.0.10.B SelectedAdress互換用コード", vParams);

					fName = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).ToString() 
							+ "\\Data\\" + Environment.UserName + "\\Temporary\\selectedaddr.xml";
					using( FileStream hTextReader = new FileStream (fName,FileMode.Open,FileAccess.Read,FileShare.ReadWrite) )
					{
						Type[] temp = new Type[]{ typeof(ArrayList)};
						XmlSerializer serializer = new XmlSerializer(typeof(ArrayList),temp);             
						// The list is assigned before the migration write, so the caller receives
						// it, and true is returned, whether or not the rewrite below succeeds.
						p_hAddresses = (ArrayList)serializer.Deserialize(hTextReader);
						hTextReader.Close();
						// The list is written in the new format before the old file is deleted, so
						// the selection is never held only in memory. A failed write keeps the old file.
						if(SetSelectedAddress(p_hAddresses))
						{
							// Deleting inside the using block works because the stream was already
							// closed above, so this process no longer holds the file open.
							File.Delete(fName);
						}
					}
				}
				return (true);
			}
			catch (FileNotFoundException) {

				//初回起動であれば、取得できないことが正常
				vParams = new object[]{};
				GTrace.TraceDebug("最初の起動なのでUDILファイルが無い", vParams);
				return (true);
			}
			catch(DirectoryNotFoundException)
			{
				//初回起動であれば、取得できないことが正常
				vParams = new object[]{};
				GTrace.TraceDebug("最初の起動なのでUDILファイルが無い", vParams);
			}

			catch (Exception ex){
				vParams = new object[]{ex.Message.ToString()};
				GTrace.TraceError(0, "GetSelectedAddressでエラーが発生しました。{0}", vParams );
				return false;
			}

			finally
			{
				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::GetSelectedAddress end", vParams );
			}
			return true;
		}

		/// <summary>
		/// Loads secretpassword.xml and decrypts its SecretPassword in place, as GetPrivateProfile
		/// does. Both missing-file handlers set p_sPassword to null, so the caller gets null
		/// together with true.
		/// </summary>
		public static bool GetSecretPassword( ref GSecretPassword p_sPassword ){
			String szAssemblyPath;

			object[] vParams;
			String szPassWord = null;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::GSecretPassword start", vParams );
			p_sPassword = null;

			try {
				szAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).ToString(); 
				szAssemblyPath += "\\Data\\" + Environment.UserName + "\\Setting\\secretpassword.xml";
				using( FileStream hTextReader = new FileStream (szAssemblyPath,FileMode.Open,FileAccess.Read,FileShare.ReadWrite) )
				{
					XmlSerializer serializer  = new XmlSerializer(typeof(GSecretPassword));
					p_sPassword = (GSecretPassword)serializer.Deserialize(hTextReader);
					hTextReader.Close();

					using( GCrypto hCrypto = new GCrypto() )
					{
						hCrypto.Decrypto( ref szPassWord, p_sPassword.SecretPassword );
						p_sPassword.SecretPassword = szPassWord;
					}
				}

				return (true);
			}
			catch (FileNotFoundException e) {

				p_sPassword = null;
				vParams = new object[]{e.Message.ToString()};
				GTrace.TraceWarning(0, "保守パスワードファイルが見つかりません。{0}", vParams );
				return true;
			}
			catch( DirectoryNotFoundException e1 )
			{
				p_sPassword = null;
				vParams = new object[]{e1.Message.ToString()};
				GTrace.TraceWarning(  0, "保守パスワードファイルが見つかりません。{0}", vParams );
			}
			catch (Exception ex){
				vParams = new object[]{ex.Message.ToString()};
				GTrace.TraceError(0, "GetSecretPasswordでエラーが発生しました。{0}", vParams );
				return false;
			}

			finally
			{
				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::GetSecretPassword end", vParams );
			}
			return true;
		}

		/// <summary>
		/// Loads serverconfig.xml with no decryption. A missing file or folder returns true with
		/// null and traces nothing besides the start and end lines.
		/// </summary>
		public static bool GetServerConfig( ref GServerConfig p_hServerConfig ){
			String szAssemblyPath;

			object[] vParams;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::GetServerConfig start", vParams );
			p_hServerConfig = null;
			try {
				szAssemblyPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location).ToString(); 
				szAssemblyPath += "\\Data\\" + Environment.UserName + "\\Setting\\serverconfig.xml";
				using( FileStream hTextReader = new FileStream (szAssemblyPath,FileMode.Open,FileAccess.Read,FileShare.ReadWrite) )
				{
					XmlSerializer serializer  = new XmlSerializer(typeof(GServerConfig));
					p_hServerConfig = (GServerConfig)serializer.Deserialize(hTextReader);
					hTextReader.Close();
				}

				return (true);
			}
			catch (FileNotFoundException) {

				//初回起動であれば、取得できないことが正常
				return true;
			}
			catch( System.IO.DirectoryNotFoundException )
			{
				//初回起動であれば、取得できないことが正常
			}
			catch (Exception ex){
				vParams = new object[]{ex.Message.ToString()};
				GTrace.TraceError(0, "GetServerConfigでエラーが発生しました。{0}", vParams );
				return false;
			}

			finally
			{
				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::GetServerConfig end", vParams );
			}
			return true;
		}

		/// <summary>
		/// Writes the profile to GMessenger.gml beside the assembly, replacing any existing file.
		/// GetSystemProfile also calls it to create the default profile on first run. Any exception
		/// is traced and returns false.
		/// </summary>
		public static bool SetSystemProfile( GSystemProfile p_hSysProfile){
			String szSettingPath;
			TextWriter hTextWriter = null;
			object[] vParams;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::GMSetSystemProfile start", vParams );

			try {
				szSettingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); 
				if( !Directory.Exists( szSettingPath) ){
					System.IO.Directory.CreateDirectory(szSettingPath); 
				}
				szSettingPath += "\\GMessenger.gml";

				XmlSerializer serializer = new XmlSerializer( typeof(GSystemProfile) );      
				// StreamWriter(path) creates the file or truncates an existing one, so the old
				// contents are gone as soon as it is opened.
				hTextWriter = new StreamWriter( szSettingPath );
				serializer.Serialize( hTextWriter, p_hSysProfile );
				return (true);
			}

			catch (Exception e){
				vParams = new object[]{e.Message.ToString()};
				GTrace.TraceError(0, "GMSetSystemProfileでエラーが発生しました。{0}", vParams );
				return false;
			}
			finally
			{
				// Disposing in finally closes the file on both the success path and the exception
				// path, after the return value has been chosen.
				if( hTextWriter != null ) hTextWriter.Dispose();

				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::GMSetSystemProfile end", vParams );
			}
		}

		/// <summary>
		/// Saves a copy of the profile to Setting\privateprofile.xml with SmtpPassword encrypted.
		/// op_Assign fills a new GPrivateProfile from the caller's object, and only the copy
		/// receives the ciphertext, so this method never writes the encrypted value into the
		/// caller's object. The using block disposes the copy, and the outer finally disposes the
		/// writer.
		/// </summary>
		public static bool SetPrivateProfile( GPrivateProfile p_hPrivateProfile )
		{
			String szSettingPath;
			GPrivateProfile hPrivateProfile = null;
			TextWriter hTextWriter = null;
			object[] vParams;
			String szPassWord = null;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::SetPrivateProfile start", vParams );

			try 
			{
				using( hPrivateProfile = new GPrivateProfile() )
				{
					hPrivateProfile.op_Assign(p_hPrivateProfile);
					// パスワードの暗号化
					GCrypto hCrypto= new GCrypto();
					hCrypto.Encrypto( ref szPassWord, p_hPrivateProfile.SmtpPassword );
					hPrivateProfile.SmtpPassword = szPassWord;


					szSettingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location); 
					String szUserName = Environment.UserName;
					szSettingPath += "\\Data\\" + szUserName + "\\Setting";
					// CreateDirectory also creates any missing parent folders, so Data and the
					// per-user folder appear on the first save.
					if( !Directory.Exists( szSettingPath) ){ 
						System.IO.Directory.CreateDirectory(szSettingPath) ;
					}
					szSettingPath += "\\privateprofile.xml";

					XmlSerializer serializer = new XmlSerializer( typeof(GPrivateProfile) );      
					hTextWriter = new StreamWriter( szSettingPath );
					serializer.Serialize( hTextWriter, hPrivateProfile );
				}
				return (true);
			}

			catch (Exception e){
				vParams = new object[]{e.Message.ToString()};
				GTrace.TraceError(0, "SetPrivateProfileでエラーが発生しました。{0}", vParams );
				return false;
			}
			finally
			{
				if( hTextWriter != null ) hTextWriter.Dispose();
				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::SetPrivateProfile end", vParams );
			}
		}

		/// <summary>
		/// Uses the same copy-then-encrypt approach as SetPrivateProfile, for pop.xml. Here a null
		/// Password is handed to Encrypto as an empty string.
		/// </summary>
		public static bool SetPopSetting( GPopSetting p_hPopSetting ){
			GPopSetting hPopSetting = null;
			String szSettingPath;
			String szPassWord = null;
			TextWriter hTextWriter = null;
			object[] vParams;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::SetPopSetting start", vParams );
			try {
				using( hPopSetting = new GPopSetting() )
				{
					hPopSetting.op_Assign(p_hPopSetting);

					GCrypto hCrypt = new GCrypto();
					hCrypt.Encrypto( ref szPassWord, p_hPopSetting.Password==null? "":p_hPopSetting.Password );
					hPopSetting.Password =  szPassWord;

					szSettingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)+ "\\Data\\" + Environment.UserName + "\\Setting";
					if( !Directory.Exists( szSettingPath) ){ 
						System.IO.Directory.CreateDirectory(szSettingPath) ;
					}
					szSettingPath += "\\pop.xml";

					XmlSerializer serializer = new XmlSerializer( typeof(GPopSetting) );      
					hTextWriter = new StreamWriter( szSettingPath );
					serializer.Serialize( hTextWriter, hPopSetting );
				}
				return (true);
			}

			catch (Exception e){
				vParams = new object[]{e.Message.ToString()};
				GTrace.TraceError(0, "SetPopSettingでエラーが発生しました。{0}", vParams );
				return false;
			}
			finally
			{
				if( hTextWriter != null ) hTextWriter.Dispose();
				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::SetPopSetting end", vParams );
			}
		}

		/// <summary>
		/// Writes the list that GetPreviousUIDL reads back to Temporary\prevuidl.xml. The list is
		/// stored in its current order, since sorting happens only when it is read.
		/// </summary>
		public static bool SetPreviousUIDL( ArrayList p_hPopDatas ){
			String szSettingPath;
			TextWriter hTextWriter = null;

			object[] vParams;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::GMSetPreviousUIDL start", vParams );
			try {
				szSettingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);				
				String szUserName = Environment.UserName;

				szSettingPath += "\\Data\\" + szUserName + "\\Temporary";
				if( !Directory.Exists( szSettingPath) ){ 
					System.IO.Directory.CreateDirectory(szSettingPath) ;
				}
				szSettingPath += "\\prevuidl.xml";

				Type[] temp = new Type[]{ typeof(ArrayList)};
				XmlSerializer serializer = new XmlSerializer( typeof(ArrayList) ,temp );      
				hTextWriter = new StreamWriter( szSettingPath );
				serializer.Serialize( hTextWriter, p_hPopDatas );
				return (true);
			}

			catch (Exception e){
				vParams = new object[]{e.Message.ToString()};
				GTrace.TraceError(0, "GMSetPreviousUIDLでエラーが発生しました。{0}", vParams );
				return false;
			}
			finally
			{
				if( hTextWriter != null ) hTextWriter.Dispose();

				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::GMSetPreviousUIDL end", vParams );
			}
		}

		/// <summary>
		/// Writes the collection to Setting\address.xml, and the ref parameter is only read. The
		/// folder part of the path is built before the try, so the error handling covers only
		/// folder creation and writing. GetAddressXmlLastWriteTime reports when this file was last
		/// written.
		/// </summary>
		public static bool SetAddressList( ref GAddressCollection p_hAddresses ){
			String szAddressPath;
			TextWriter hTextWriter = null;
			object[] vParams;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::SetAddressList start", vParams );

			szAddressPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
				+ "\\Data\\" + Environment.UserName+ "\\Setting";
	
			try
			{
				if( !Directory.Exists( szAddressPath) )
				{ System.IO.Directory.CreateDirectory(szAddressPath) ;}
				szAddressPath = szAddressPath + "\\address.xml";

				XmlSerializer serializer = new XmlSerializer( typeof(GAddressCollection) );      
				hTextWriter = new StreamWriter( szAddressPath );
				serializer.Serialize( hTextWriter, p_hAddresses );
				return (true);
			}			
			catch (Exception ex){
				vParams = new object[]{ex.Message.ToString()};
				GTrace.TraceError(0, "SetAddressListでエラーが発生しました。{0}", vParams );
				return false;
			}
			finally
			{
				if( hTextWriter != null ) hTextWriter.Close();
				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::SetAddressList end", vParams );
			}
		}

		/// <summary>
		/// Serializes the single name string to Temporary\plugindef.xml for GetPluginDefault to
		/// read.
		/// </summary>
		public static bool SetPluginDefault( String p_sPluginName ){
			String szPluginSettingPath;
			TextWriter hTextWriter = null;

			object[] vParams;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::SetPluginDefault start", vParams );
			
			try
			{
				szPluginSettingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
					+ "\\Data\\" + Environment.UserName + "\\Temporary";
				if( !Directory.Exists( szPluginSettingPath) ){ 
					System.IO.Directory.CreateDirectory(szPluginSettingPath) ;
				}
				szPluginSettingPath += "\\plugindef.xml";

				XmlSerializer serializer = new XmlSerializer( typeof(String) );      
				hTextWriter = new StreamWriter( szPluginSettingPath );
				serializer.Serialize( hTextWriter, p_sPluginName );
				return (true);
			}			
			catch (Exception ex){
				vParams = new object[]{ex.Message.ToString()};
				GTrace.TraceError(0, "SetPluginDefaultでエラーが発生しました。{0}", vParams );
				return false;
			}
			finally
			{
				if( hTextWriter != null ) hTextWriter.Dispose();
				
				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::SetPluginDefault end", vParams );
			}
		}


		/// <summary>
		/// Wraps the list in a GSelectedAddressCollection and writes it to
		/// Temporary\selectaddr.xml, the format GetSelectedAddress tries first. GetSelectedAddress
		/// also calls this to migrate the older bare-list file.
		/// </summary>
		public static bool SetSelectedAddress( ArrayList p_hAddresses ){
			String szSelectedAddressPath;
			TextWriter hTextWriter = null;
			GSelectedAddressCollection temp=null;
			object[] vParams;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::SetSelectedAddress start", vParams );

			try {

				szSelectedAddressPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location)
					+ "\\Data\\" + Environment.UserName + "\\Temporary";
				if( !Directory.Exists( szSelectedAddressPath) ){ 
					Directory.CreateDirectory(szSelectedAddressPath) ;
				}
				szSelectedAddressPath += "\\selectaddr.xml";

				XmlSerializer serializer = new XmlSerializer(typeof(GSelectedAddressCollection));      
				// The writer is opened before the wrapper is built, so the file is already
				// truncated if anything after this step fails.
				hTextWriter = new StreamWriter( szSelectedAddressPath );

				temp = new GSelectedAddressCollection();
				temp.Selects = p_hAddresses;

				serializer.Serialize( hTextWriter, temp );
				return (true);
			}

			catch (Exception e){
				vParams = new object[]{e.Message.ToString()};
				GTrace.TraceError(0, "SetSelectedAddressでエラーが発生しました。{0}", vParams );
				return false;
			}
			finally
			{
				if( hTextWriter != null ) hTextWriter.Dispose();

				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::SetSelectedAddress end", vParams );
			}
		}

		/// <summary>
		/// Encrypts the password into a new GSecretPassword and writes that to
		/// Setting\secretpassword.xml, leaving the caller's object with its plaintext. A null
		/// p_sPassword throws when its SecretPassword is read, and that is reported as false.
		/// </summary>
		public static bool SetSecretPassword( GSecretPassword p_sPassword ){
			String szSettingPath;
			TextWriter hTextWriter = null;
			GSecretPassword pwd;

			object[] vParams;
			String szPassWord = null;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::SetSecretPassword start", vParams );


			try 
			{
				pwd = new GSecretPassword();
				// This plaintext copy is replaced by the ciphertext before anything is written.
				pwd.SecretPassword = p_sPassword.SecretPassword;

				// パスワードの暗号化
				GCrypto hCrypt = new GCrypto();
				hCrypt.Encrypto( ref szPassWord, p_sPassword.SecretPassword );
				pwd.SecretPassword = szPassWord;

				szSettingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				String szUserName = Environment.UserName;
				szSettingPath += "\\Data\\" + szUserName + "\\Setting";
				if( !Directory.Exists( szSettingPath) ){ 
					System.IO.Directory.CreateDirectory(szSettingPath) ;
				}
				szSettingPath += "\\secretpassword.xml";

				XmlSerializer serializer = new XmlSerializer( typeof(GSecretPassword) );      
				hTextWriter = new StreamWriter( szSettingPath );
				serializer.Serialize( hTextWriter, pwd );
				return (true);
			}

			catch (Exception e){
				vParams = new object[]{e.Message.ToString()};
				GTrace.TraceError(0, "SetSecretPasswordでエラーが発生しました。{0}", vParams );
				return false;
			}
			finally
			{
				if( hTextWriter != null ) hTextWriter.Dispose();

				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::SetSecretPassword end", vParams );
			}
		}

		/// <summary>
		/// Writes serverconfig.xml without any encryption, matching GetServerConfig, which does no
		/// decryption.
		/// </summary>
		public static bool SetServerConfig( GServerConfig p_hServerConfig ){
			String szSettingPath;
			TextWriter hTextWriter = null;

			object[] vParams;

			vParams = new object[]{};
			GTrace.TraceDebug( "GConfig::GMSetServerConfig start", vParams );

			try {
				szSettingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
				szSettingPath += "\\Data\\" + Environment.UserName + "\\Setting";
				if( !Directory.Exists( szSettingPath) ){ 
					System.IO.Directory.CreateDirectory(szSettingPath) ;
				}
				szSettingPath += "\\serverconfig.xml";


				XmlSerializer serializer = new XmlSerializer( typeof(GServerConfig) );      
				hTextWriter = new StreamWriter( szSettingPath );
				serializer.Serialize( hTextWriter, p_hServerConfig );
				return (true);
			}

			catch (Exception e){
				vParams = new object[]{e.Message.ToString()};
				GTrace.TraceError(0, "GMSetServerConfigでエラーが発生しました。{0}", vParams );
				return false;
			}
			finally
			{
				if( hTextWriter != null ) hTextWriter.Dispose();

				vParams = new object[]{};
				GTrace.TraceDebug( "GConfig::GMSetServerConfig end", vParams );
			}
		}

		/// <summary>
		/// Returns the local last-write time of address.xml, or a zero-tick DateTime equal to
		/// DateTime.MinValue when the file is absent. Comparing the results of two calls shows
		/// whether the file was rewritten in between. Nothing here is traced, and exceptions are
		/// not caught.
		/// </summary>
		public static DateTime GetAddressXmlLastWriteTime()
		{
			String szSettingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Data\\" + Environment.UserName + "\\Setting";
			szSettingPath += "\\address.xml";

			DateTime dtTime = new DateTime(0);

			if( File.Exists( szSettingPath ) )
			{
				dtTime = File.GetLastWriteTime( szSettingPath );
			}

			return dtTime;
		}

		/// <summary>
		/// Performs the same check for pop.xml, and the zero-tick value compares earlier than any
		/// real write time.
		/// </summary>
		public static DateTime GetPopSettingXmlLastWriteTime()
		{
			String szSettingPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\Data\\" + Environment.UserName + "\\Setting";
			szSettingPath += "\\pop.xml";

			DateTime dtTime = new DateTime(0);

			if( File.Exists( szSettingPath ) )
			{
				dtTime = File.GetLastWriteTime( szSettingPath );
			}

			return dtTime;
		}
	}
}
