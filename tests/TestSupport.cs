using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using GMessageLib;

namespace GMessenger.Tests
{
	/// <summary>
	/// What several test classes need: the programs' data folder, a free loopback port, a private field.
	/// </summary>
	static class TestSupport
	{
		public static string DataDir()
		{
			return Path.Combine(Path.GetDirectoryName(typeof(GConfig).Assembly.Location), "Data", Environment.UserName);
		}

		public static int FreePort()
		{
			TcpListener hListener = new TcpListener(IPAddress.Loopback, 0);
			hListener.Start();
			int nPort = ((IPEndPoint)hListener.LocalEndpoint).Port;
			hListener.Stop();
			return nPort;
		}

		public static T Field<T>(object p_hObj, string p_sName)
		{
			return (T)p_hObj.GetType().GetField(p_sName, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(p_hObj);
		}
	}
}
