/*
 * Builds one ProcessInfo for each running process from System.Diagnostics.Process, copying its
 * name, id, main window handle and title, and returns them as a typed array, which is empty when
 * no processes are listed.
 */
using System.Collections;
using System.Diagnostics;

namespace TortaTec.ManagedAddIns.CommandLine.Processes 
{
	public class DiagnosticsProcessInfoHelper : IProcessInfoHelper
	{
		public ProcessInfo[] GetProcessInfos() {
			ArrayList infos = new ArrayList();
			Process[] ps = Process.GetProcesses();
			foreach (Process p in ps) {
				ProcessInfo info = new ProcessInfo();
				info.ProcessName = p.ProcessName;
				info.ProcessId = p.Id;
				info.MainWindowHandle = p.MainWindowHandle;
				info.MainWindowTitle = p.MainWindowTitle;
				infos.Add(info);
			}
			return (ProcessInfo[])infos.ToArray(typeof(ProcessInfo));
		}
	}
}
