using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GMessageLib;
using Xunit;

namespace GMessenger.Tests
{
	/// <summary>
	/// What several test classes need: the programs' data folder, a free loopback port, a private field,
	/// and an end to the character shows that a received message starts.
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

		/// <summary>
		/// Waits until p_nShows character shows are up, then closes each show's door back (its loop's
		/// main form), which ends its thread. Mono's X11 driver keeps one caret for all threads, so a
		/// show left running can crash the windows of a later test.
		/// </summary>
		public static void EndShows(int p_nShows)
		{
			DateTime dtEnd = DateTime.Now.AddSeconds(30);
			while (Shown<GDoorBack>().Length < p_nShows)
			{
				Assert.True(DateTime.Now < dtEnd, "the character never came");
				Thread.Sleep(50);
			}
			foreach (GDoorBack hDoor in Shown<GDoorBack>())
			{
				hDoor.BeginInvoke(new MethodInvoker(hDoor.Close));
			}
			while (Shown<GDoorBack>().Length > 0)
			{
				Assert.True(DateTime.Now < dtEnd, "a character show did not end");
				Thread.Sleep(50);
			}
		}

		/// <summary>
		/// The open forms of type T, of every thread. Ask them anything only after this returns:
		/// forms are added and removed under this lock, from every thread.
		/// </summary>
		public static T[] Shown<T>()
		{
			lock (Application.OpenForms)
			{
				return Application.OpenForms.OfType<T>().ToArray();
			}
		}
	}
}
