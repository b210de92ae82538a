/// <summary>
/// Entry point of the server process. It reads the system profile, points GTrace at the profile's
/// trace directory and level, and runs a GServer form on the profile's port until its message loop
/// ends, then returns 0. If the profile cannot be read, it traces the error to a fallback folder
/// and returns -1. The class also declares Win32 imports for showing, placing and foregrounding
/// windows and for reading the last error.
/// </summary>
internal class Module1 {
	public const uint SWP_NOSIZE = 0x0001;
	public const uint SWP_NOMOVE = 0x0002;

	public enum ShowWindowCommand {
		Normal = 1
	}

	[System.Runtime.InteropServices.DllImport("USER32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "ShowWindow")]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern int ShowWindow(int p_hWnd, int p_nCmdShow);

	[System.Runtime.InteropServices.DllImport("USER32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "SetWindowPos")]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern int SetWindowPos(int p_hWnd, int p_hWndInsertAfter, int p_nX, int p_nY, int p_nCx, int p_nCy, uint p_nFlags);

	[System.Runtime.InteropServices.DllImport("USER32.dll", SetLastError = true, CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "SetForegroundWindow")]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern int SetForegroundWindow(int p_hWnd);

	[System.Runtime.InteropServices.DllImport("KERNEL32.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.StdCall, EntryPoint = "GetLastError")]
	[System.Security.SuppressUnmanagedCodeSecurity]
	public static extern uint GetLastError();

	[System.STAThread]
	internal static int Main(string[] args) {
		System.Windows.Forms.Application.EnableVisualStyles();
		System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
		GMessageLib.GSystemProfile hSystemProfile = new GMessageLib.GSystemProfile();
		// The profile failed to load, so tracing gets fixed settings (a Trace folder under the
		// working directory, level 1) just to record this error.
		if (!GMessageLib.GConfig.GetSystemProfile(ref hSystemProfile)) {
			GMessageLib.GTrace.SetTraceDirectory(".\\Trace");
			GMessageLib.GTrace.SetTraceLogLevel(1);
			GMessageLib.GTrace.TraceError(0, "システム設定情報読み込みでエラーが発生しました。");
			return -1;
		}
		GMessageLib.GTrace.SetTraceDirectory(hSystemProfile.TraceDirectory);
		GMessageLib.GTrace.SetTraceLogLevel(hSystemProfile.TraceLevel);
		GMessageLib.GTrace.TraceInformation("ψGenius Messenger サーバ起動。");
		// Run blocks this STA thread until the server form's message loop ends, and only then is
		// the shutdown traced.
		System.Windows.Forms.Application.Run(new GMessageSrv.GServer(hSystemProfile.PortNumber));
		GMessageLib.GTrace.TraceInformation("ψGenius Messenger サーバ終了。");
		return 0;
	}
}
