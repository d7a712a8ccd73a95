using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;

namespace TortaTec.ManagedAddIns.CommandLine.Processes 
{
	/// <summary>
	/// Finds the first visible, unowned top-level window of one process; the result stays
	/// IntPtr.Zero when none matches.
	/// </summary>
	public class MainWindowFinder 
	{
		IntPtr bestHandle;
		int processId;
		
		public MainWindowFinder(int processId) {
			bestHandle = IntPtr.Zero;
			this.processId = processId;
		}
		
		public IntPtr FindMainWindow() {
			NativeMethods.EnumThreadWindowsCallback callBack = 
				new NativeMethods.EnumThreadWindowsCallback(EnumWindowsCallback);
			NativeMethods.EnumWindows(callBack, IntPtr.Zero);
			// Native code holds only a function pointer to the delegate, so it must stay reachable
			// until EnumWindows returns.
			GC.KeepAlive(callBack);
			return bestHandle;
		}
		
		private bool EnumWindowsCallback(IntPtr handle, IntPtr extraParameter) {
			int processId;
			NativeMethods.GetWindowThreadProcessId(new HandleRef(this, handle), out processId);
			// Returning false stops EnumWindows at the first match, so later candidate windows of
			// the same process are never considered.
			if (processId == this.processId && IsMainWindow(handle)) {
				bestHandle = handle;
	            return false;
			}
			return true;
		}

		/// <summary>
		/// A main window here has no owner window and is visible; owned dialogs and hidden windows
		/// are skipped.
		/// </summary>
		private bool IsMainWindow(IntPtr handle) {
			if (IntPtr.Zero == NativeMethods.GetWindow(new HandleRef(this, handle), NativeMethods.GW_OWNER) &&
				NativeMethods.IsWindowVisible(new HandleRef(this, handle))) {
				return true;
			}
			return false;
		}
	}

	// copied from System.Diagnostics
	internal class NativeMethods {
		public const int GW_OWNER = 4;

		/// <devdoc>
		///     The GetWindowThreadProcessId function retrieves the identifier of the
		///     thread that created the specified window and, optionally, the identifier
		///     of the process that created the window.
		/// </devdoc>
		[DllImport("user32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		public static extern int GetWindowThreadProcessId(HandleRef handle, out int processId);

		/// <devdoc>
		///     The GetWindowTextLength function retrieves the length of the text
		///     of the specified window's title bar (if it has one).
		/// </devdoc>
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern int GetWindowTextLength(HandleRef hWnd);
		
		/// <devdoc>
		///     The GetWindowText function copies the text of the specified
		///     window's title bar (if it has one) into a buffer.
		/// </devdoc>
		[DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern int GetWindowText(HandleRef hWnd, StringBuilder lpString, int nMaxCount);


        [DllImport("user32.dll", SetLastError=true, CharSet=CharSet.Auto)]
		public static extern bool EnumWindows(EnumThreadWindowsCallback callback, IntPtr extraData);
		
        [DllImport("user32.dll", ExactSpelling=true, CharSet=CharSet.Auto)]
		public static extern IntPtr GetWindow(HandleRef hWnd, int uCmd);

        [DllImport("user32.dll", CharSet=CharSet.Auto)]
		public static extern bool IsWindowVisible(HandleRef hWnd);
		
		internal delegate bool EnumThreadWindowsCallback(IntPtr hWnd, IntPtr lParam);

	}
}
