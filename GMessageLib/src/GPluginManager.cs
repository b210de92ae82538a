/*
 * Loads a character plugin assembly from the plugin\chara folder beside this library and drives it
 * entirely through reflection. OpenPlugin picks the first public, non-abstract class that
 * implements GMPlugin.IGMChara and keeps its Type and one instance of it. Every wrapper then calls
 * a property or method of that instance by name, so OpenPlugin must have returned true before any
 * wrapper is used. Wrappers with ref parameters pass an argument array and copy the plugin's
 * by-ref results back out of it. GetCharaIndex separately reads chara.gdx into GCharaIndex records
 * sorted by their order.
 */
using System;
using System.Drawing;
using System.Reflection;
using System.Collections;
using System.IO;


namespace GMessageLib
{
	/// <summary>
	/// GPluginManager の概要の説明です。
	/// </summary>
	public class GPluginManager : System.IDisposable
	{
		private Assembly m_hAsmbl;
		private Type m_hType;
		private Object m_hPlugin;
		/// <summary>
		/// Built from the executing assembly's location, so plugins are looked up relative to this
		/// library's folder, not the working directory.
		/// </summary>
		private string m_sPluginPath;
		private static string	m_sDefaultPluginName = "GMPNChikan.gpl";
		public GPluginManager()
		{
			this.m_hAsmbl = null;
			this.m_hType = null;
			this.m_hPlugin = null;
			this.m_sPluginPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location) + @"\plugin\chara";

		}
		protected virtual void Dispose(bool b)
		{
		}

		public void Dispose()
		{
			Dispose(true) ;
			GC.SuppressFinalize(this) ;
		}

		/// <summary>
		/// プラグインアセンブリをロードする。
		/// </summary>
		/// <param name="sName">ファイル名</param>
		/// <returns>成功/失敗</returns>
		public Boolean OpenPlugin(String p_sName)
		{
			// Clearing these first means that a file with no matching class leaves m_hType null
			// instead of keeping the previous plugin's type.
			this.m_hAsmbl = null;
			this.m_hType = null;

			try
			{
				// プラグインをアセンブリとしてロード
				m_hAsmbl = System.Reflection.Assembly.LoadFrom(m_sPluginPath + @"//" + p_sName);

				// アセンブリの中から、IGMCharaインターフェイスを実装したクラスを
				// 探す
				Type[] arType = m_hAsmbl.GetTypes();

				for (int i=0; i < arType.Length; i++)
				{
					Type t = arType[i];
					// The interface is matched by its full name string, so the plugin does not
					// need to share a Type object with this library; the first match in GetTypes
					// order wins.
					if(((t.IsClass == true) && (t.IsPublic == true) && (t.IsAbstract == false) && (t.GetInterface("GMPlugin.IGMChara") != null)))
					{
						m_hType = t;
						break;
					}
				}
				if (m_hType == null)
				{
					GTrace.TraceError(0, "指定されたファイルはGeniusPluginではありませんね！じっちゃんの名にかけて！！");
					return false;
				}

				// Assembly.CreateInstance uses the public parameterless constructor, so the plugin
				// class needs one.
				m_hPlugin = m_hAsmbl.CreateInstance(m_hType.FullName);

			}
			catch(System.Exception e)
			{
				// Any failure to load, list types or construct is logged at warning level and
				// reported as false rather than thrown.
				GTrace.TraceWarning(0, "プラグインアセンブリのオープンに失敗しました。{0}", e.Message);
				return false;
			}
			return true;
		}
		#region Pluginへのインターフェイス
		/// <summary>
		/// プラグインの名前を取得する
		/// </summary>
		/// <returns>プラグインの名称</returns>
		public String GetName()
		{
			// Each getter reads the named property through late binding. The cast has to match
			// what the plugin returns, or it throws InvalidCastException; for int, the boxed value
			// must be exactly an Int32.
			return (String)m_hType.InvokeMember("Name", BindingFlags.GetProperty, null, m_hPlugin, null);
		}

		/// <summary>
		/// アイコンを取得する
		/// </summary>
		/// <returns>アイコン</returns>
		public System.Drawing.Icon GetIcon()
		{
			return (System.Drawing.Icon)m_hType.InvokeMember("CharaIcon", BindingFlags.GetProperty, null, m_hPlugin, null);
		}


		public int GetWidth()
		{
			return (int)m_hType.InvokeMember("Width", BindingFlags.GetProperty, null, m_hPlugin, null);
		}

		public int GetHeight()
		{
			return (int)m_hType.InvokeMember("Height", BindingFlags.GetProperty, null, m_hPlugin, null);
		}

		public int GetMsgPos()
		{
			return (int)m_hType.InvokeMember("MsgPos", BindingFlags.GetProperty, null, m_hPlugin, null);
		}

		public String GetFromSuffix()
		{
			return (String)m_hType.InvokeMember("FromSuffix", BindingFlags.GetProperty, null, m_hPlugin, null);
		}
		public String GetToSuffix()
		{
			return (String)m_hType.InvokeMember("ToSuffix", BindingFlags.GetProperty, null, m_hPlugin, null);
		}
		public Color GetOpacity()
		{
			return (Color)m_hType.InvokeMember("Opacity", BindingFlags.GetProperty, null, m_hPlugin, null);
		}
		public Stream GetDoorSound()
		{
			return (Stream)m_hType.InvokeMember("DoorSound", BindingFlags.GetProperty, null, m_hPlugin, null);
		}
		public int Initialize(int p_nStartX, int p_nEndX, int p_nWidth, int p_nHeight)
		{
			// Passes the four values in this order to the plugin's Initialize method and returns
			// its int result unchanged.
			return (int)m_hType.InvokeMember("Initialize", BindingFlags.InvokeMethod, null, m_hPlugin, new System.Object[] {p_nStartX, p_nEndX, p_nWidth, p_nHeight});
		}
		public Image DoorImage(ref Point p_ptMargin)
		{
			// InvokeMember writes by-ref results back into the argument array, so the margin is
			// read from oArg[0] after the call.
			object[] oArg = new object[]{p_ptMargin};
			Image hRetImage = (Image)m_hType.InvokeMember("DoorImage", BindingFlags.InvokeMethod, null, m_hPlugin, oArg);
			p_ptMargin = (Point)oArg[0];
			return hRetImage;
		}
		public Image BackgroundDoorImage(ref Point p_ptMargin)
		{
			object[] oArg = new object[]{p_ptMargin};
			Image hRetImage = (Image)m_hType.InvokeMember("BackgroundDoorImage", BindingFlags.InvokeMethod, null, m_hPlugin, oArg);
			p_ptMargin = (Point)oArg[0];
			return hRetImage;
		}
		public Image OpenDoorImage(ref Point p_ptMargin)
		{
			object[] oArg = new object[]{p_ptMargin};
			Image hRetImage = (Image)m_hType.InvokeMember("OpenDoorImage", BindingFlags.InvokeMethod, null, m_hPlugin, oArg);
			p_ptMargin = (Point)oArg[0];
			return hRetImage;
		}
		public Image CloseDoorImage(ref	Point p_ptMargin)
		{
			object[] oArg = new object[]{p_ptMargin};
			Image hRetImage = (Image)m_hType.InvokeMember("CloseDoorImage", BindingFlags.InvokeMethod, null, m_hPlugin, oArg);
			p_ptMargin = (Point)oArg[0];
			return hRetImage;
		}


		public Image StandAppear(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			object[] oArg = new object[]{p_ptMargin, p_ptSecretMargin};
			Image hRetImage = (Image)m_hType.InvokeMember("StandAppear", BindingFlags.InvokeMethod, null, m_hPlugin, oArg);
			p_ptMargin = (Point)oArg[0];
			p_ptSecretMargin = (Point)oArg[1];
			return hRetImage;
		}
		public Image MoveAppear(ref int p_x, ref int p_y, int p_nStandX, int p_nStandY, ref bool p_bEnd, ref Point p_ptSecretMargin)
		{
			// Positions 2 and 3 are inputs only; just positions 0, 1, 4 and 5 are copied back,
			// matching the ref parameters.
			object[] oArg = new object[]{p_x, p_y, p_nStandX, p_nStandY, p_bEnd, p_ptSecretMargin};
			Image hRetImage = (Image)m_hType.InvokeMember("MoveAppear", BindingFlags.InvokeMethod, null, m_hPlugin, oArg);
			p_x = (int)oArg[0];
			p_y = (int)oArg[1];
			p_bEnd = (bool)oArg[4];
			p_ptSecretMargin = (Point)oArg[5];
			return hRetImage;
		}
		public Image MoveDisappear(ref int p_x, ref int p_y, int p_nDoorX, int p_nDoorY, ref bool p_bEnd, ref Point p_ptSecretMargin)
		{
			// Same array layout as MoveAppear, with the door position in the input-only slots 2
			// and 3.
			object[] oArg = new object[]{p_x, p_y, p_nDoorX, p_nDoorY, p_bEnd, p_ptSecretMargin};
			Image hRetImage = (Image)m_hType.InvokeMember("MoveDisappear", BindingFlags.InvokeMethod, null, m_hPlugin, oArg);
			p_x = (int)oArg[0];
			p_y = (int)oArg[1];
			p_bEnd = (bool)oArg[4];
			p_ptSecretMargin = (Point)oArg[5];
			return hRetImage;
		}
		public Image Talk(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			object[] oArg = new object[]{p_ptMargin, p_ptSecretMargin};
			Image hRetImage = (Image)m_hType.InvokeMember("Talk", BindingFlags.InvokeMethod, null, m_hPlugin, oArg);
			p_ptMargin = (Point)oArg[0];
			p_ptSecretMargin = (Point)oArg[1];
			return hRetImage;
		}
		public Image Stand(ref Point p_ptMargin, ref Point p_ptSecretMargin)
		{
			object[] oArg = new object[]{p_ptMargin, p_ptSecretMargin};
			Image hRetImage = (Image)m_hType.InvokeMember("Stand", BindingFlags.InvokeMethod, null, m_hPlugin, oArg);
			p_ptMargin = (Point)oArg[0];
			p_ptSecretMargin = (Point)oArg[1];
			return hRetImage;
		}

		

		#endregion
		/// <summary>
		/// Reads chara.gdx from the plugin folder and returns its records sorted ascending by
		/// m_nOrder. A missing file gives an empty array, while any other error is logged and gives
		/// null, so callers have to handle both.
		/// </summary>
		public static GCharaIndex[] GetCharaIndex()
		{
			FileStream pfileStream = null;
			GCharaIndex[] parCharaIndex = null;

			GTrace.TraceDebug("GPluginManager::GetCharaIndex start");

			try
			{
				int nBufferByte = 0;
				string sPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
				string sFilePath = sPath + @"\plugin\chara" + @"\chara.gdx";
				try
				{
					pfileStream = new FileStream(sFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
				}
				catch (System.IO.FileNotFoundException)
				{
					// A missing index is not treated as an error: the buffer stays at zero bytes
					// and the loop below builds no records.
					pfileStream = null;
				}
				if(pfileStream != null)
				{
					nBufferByte = (int)pfileStream.Length;
				}

				Byte[] arByte = new Byte[nBufferByte];
				if(pfileStream != null)
				{
					pfileStream.Read(arByte, 0, nBufferByte);
					pfileStream.Close();
				}
				int nCharaIndex = GCharaIndex.GetSize();
				// Integer division drops any trailing partial record; e.g. a 150-byte file gives
				// 150 / 72 = 2 records, and the last 6 bytes are ignored.
				int nCharaCnt = nBufferByte / nCharaIndex;

				parCharaIndex = new GCharaIndex[nCharaCnt];
				for(int i = 0; i < nCharaCnt; i++)
				{
					GCharaIndex hChara = new GCharaIndex();
					hChara.SetBytes(arByte, i * nCharaIndex);
					parCharaIndex[i] = hChara;
				}

				IComparer hComp = new GCharaOrderComparer();
				// Array.Sort is not stable, so records with equal order values may come out in
				// either order.
				Array.Sort(parCharaIndex, hComp);
			}
			catch(System.Exception e)
			{
				GTrace.TraceError(0, "キャラクタープラグインインデックスの取得でエラーが発生しました。{0}", e.Message);
				return null;
			}
			finally 
			{
				// Closes the stream when an exception skipped the close inside the try.
				if(pfileStream != null)
				{
					pfileStream.Close();
				}
				GTrace.TraceDebug("GPluginManager::GetCharaIndex end");
			}
			return parCharaIndex;
		}

		/// <summary>
		/// Returns the default plugin file name held in a static field; nothing here opens or
		/// checks that file.
		/// </summary>
		public static string GetDefaultPluginName()
		{
			return m_sDefaultPluginName;
		}
	}
}
