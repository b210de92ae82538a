/// <summary>
/// Runs the messenger as a single-instance Windows Forms app, and also holds user32 imports and an
/// SMTP reply parser. main either brings an already running copy to the front and exits, or loads
/// the system profile, sets tracing from it and runs the main form.
/// </summary>
internal class Module1 {
	[System.Runtime.InteropServices.DllImport("USER32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "RegisterWindowMessageW")]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern unsafe uint RegisterWindowMessageW(char* p0);

	[System.Runtime.InteropServices.DllImport("USER32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "SetForegroundWindow")]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern int SetForegroundWindow(System.IntPtr p0);

	[System.Runtime.InteropServices.DllImport("USER32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "SetWindowPos")]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern int SetWindowPos(System.IntPtr p0, System.IntPtr p1, int p2, int p3, int p4, int p5, uint p6);

	[System.Runtime.InteropServices.DllImport("USER32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "ShowWindow")]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern int ShowWindow(System.IntPtr p0, int p1);

	/// <summary>
	/// p_sReceive must already hold the first reply line; a '-' at index 3 marks a continuation, so
	/// reading goes on until a final line. Example: "250-SIZE" then "250 OK" gives ["250","OK"] and
	/// true, while a bare "250" gives one token and false.
	/// </summary>
	[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
	internal static bool GMSmtpReceive(ref string[] p_hArraySplit, ref string p_sReceive, System.IO.StreamReader p_hSmtpReader) {
		if (p_sReceive == null) {
			GMessageLib.GTrace.TraceError(0, "戻り値の取得に失敗しています。");
			return false;
		}
		while (p_sReceive != null && p_sReceive.Length >= 3) {
			if (p_sReceive.Length <= 3 || p_sReceive[3] != '-') {
				p_hArraySplit = p_sReceive.Split(new char[1] { ' ' });
				return p_hArraySplit.Length >= 2;
			}
			GMessageLib.GTrace.TraceInformation("次に続く[{0}]", new object[1] { p_sReceive });
			// A null from the reader or a line shorter than three characters ends the loop with
			// the error return.
			p_sReceive = p_hSmtpReader.ReadLine();
		}
		GMessageLib.GTrace.TraceError(0, "戻り値が変です。{0}", new object[1] { p_sReceive });
		return false;
	}

	[System.STAThread]
	static int Main(string[] args) {
		return main(args);
	}

	[System.STAThread]
	internal static int main(string[] args) {
		System.Windows.Forms.Application.EnableVisualStyles();
		System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(defaultValue: false);
		// The result includes this process, so more than one entry means another copy is running.
		System.Diagnostics.Process[] processesByName = System.Diagnostics.Process.GetProcessesByName("GMessenger");
		if (processesByName.Length > 1) {
			System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
			for (int i = 0; i < processesByName.Length; i++) {
				if (currentProcess.Id != processesByName[i].Id) {
					// 9 restores a minimized window; flags 3 keep its size and position while
					// moving it to the top.
					ShowWindow(processesByName[i].MainWindowHandle, 9);
					SetWindowPos(processesByName[i].MainWindowHandle, System.IntPtr.Zero, 0, 0, 0, 0, 3u);
					SetForegroundWindow(processesByName[i].MainWindowHandle);
				}
			}
			return 0;
		}
		global::GMessageLib.GSystemProfile gSystemProfile = new global::GMessageLib.GSystemProfile();
		if (!global::GMessageLib.GConfig.GetSystemProfile(ref gSystemProfile)) {
			// With no profile there is no trace setting, so the error goes to a Trace folder under
			// the working directory.
			global::GMessageLib.GTrace.SetTraceDirectory(".\\Trace");
			global::GMessageLib.GTrace.SetTraceLogLevel(1);
			global::GMessageLib.GTrace.TraceError(0, "システム設定情報読み込みでエラーが発生しました。");
			return -1;
		}
		global::GMessageLib.GTrace.SetTraceDirectory(gSystemProfile.TraceDirectory);
		global::GMessageLib.GTrace.SetTraceLogLevel(gSystemProfile.TraceLevel);
		global::GMessageLib.GTrace.TraceInformation("ψGenius Messenger 起動。がんばりま～す");
		global::GMessenger.GForm gForm = new global::GMessenger.GForm();
		// If the form failed to initialize, the message loop is skipped but 0 is still returned.
		if (gForm.IsInitializeSuccess) {
			System.Windows.Forms.Application.Run(gForm);
		}
		global::GMessageLib.GTrace.TraceInformation("ψGenius Messenger 終了。おつかれさまでした～");
		return 0;
	}
}
