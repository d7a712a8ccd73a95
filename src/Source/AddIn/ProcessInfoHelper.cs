using System;
using System.Diagnostics;

namespace TortaTec.ManagedAddIns.CommandLine.Processes 
{
	public class ProcessInfoHelper
	{
		/// <summary>
		/// Returns info about processes. Should be quick and robust.
		/// </summary>
		public ProcessInfo[] GetProcessInfos() {
			// Any failure in the Toolhelp helper falls back to System.Diagnostics; errors from the
			// fallback propagate.
			try {
				return new ProcessApiProcessInfoHelper().GetProcessInfos();
			} catch (Exception e) {
                Debug.WriteLine(e);
				return new DiagnosticsProcessInfoHelper().GetProcessInfos();
			}
		}
	}
}
