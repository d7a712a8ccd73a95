/*
 * Reads a window's title text; a zero handle gives an empty string without any native call.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Text;

namespace TortaTec.ManagedAddIns.CommandLine.Processes 
{
	public class WindowHelper 
	{
		private IntPtr windowHandle;
		
		public WindowHelper(IntPtr windowHandle) {
			this.windowHandle = windowHandle;
		}
		
		public string FindWindowTitle() {
			if (windowHandle==IntPtr.Zero) 
				return String.Empty;
			// GetWindowText receives sb.Capacity as its maximum count, so doubling the length
			// leaves room beyond the title for the terminating null; a 10-character title gets
			// capacity 20.
			int length = NativeMethods.GetWindowTextLength(new HandleRef(this, windowHandle))*2;
			StringBuilder sb = new StringBuilder(length);
			NativeMethods.GetWindowText(new HandleRef(this, windowHandle), sb, sb.Capacity);
			return sb.ToString();
		}
	}
}
