using System;
using System.Diagnostics;
using TortaTec.ManagedAddIns.CommandLine.Processes;

namespace TortaTec.ManagedAddIns.CommandLine 
{
	/// <summary>
	/// Wraps one ProcessInfo for display and termination. Caption prefers the window title and
	/// falls back to the process name. Kill looks the process up again by id and ends it, writing
	/// any failure to debug output instead of throwing.
	/// </summary>
	public class VisualStudioProcess 
	{
		private ProcessInfo processInfo;
		
		public VisualStudioProcess(ProcessInfo processInfo) {
			this.processInfo = processInfo;
		}
		
		public void Kill() {
			try {
				Process p = Process.GetProcessById(processInfo.ProcessId);
				p.Kill();
			} catch (Exception ex) {
				Debug.WriteLine(ex);
			}
		}
		
		public override string ToString() {
			return Caption;
		}

		public string Caption {
			get {
				try {
					string caption = processInfo.MainWindowTitle;
					if (caption==null || caption.Length==0) {
						caption = processInfo.ProcessName;
					}
					return caption;
				} catch (Exception ex) {
					Debug.WriteLine(ex);
					return ex.Message;
				}
			}
		}
	}
}
