/*
 * Filters the process list from ProcessInfoHelper down to the processes whose name matches one of
 * the given names, ignoring case, and wraps each match in a VisualStudioProcess. Any error is
 * written to debug output, and the method still returns the matches collected so far, possibly
 * none.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Diagnostics;
using TortaTec.ManagedAddIns.CommandLine.Processes;

namespace TortaTec.ManagedAddIns.CommandLine 
{
	public class VisualStudioProcesses 
	{
		private string[] processNames;
		
		public VisualStudioProcesses(string[] processNames) {
			this.processNames = processNames;
		}

		public VisualStudioProcess[] FindVisualStudioProcesses() {
			// StringDictionary drops duplicate names and stores its keys in lowercase, and the
			// comparison lowercases both sides as well.
			StringDictionary processNamesDict = new StringDictionary();
			foreach (string processName in processNames) 
				processNamesDict[processName] = processName;
			ArrayList visualStudioProcesses = new ArrayList();
			try {
				ProcessInfoHelper processInfoHelper = new ProcessInfoHelper();
				ProcessInfo[] processInfos = processInfoHelper.GetProcessInfos();
				foreach (ProcessInfo processInfo in processInfos) {
					try {
                        foreach (string processName in processNamesDict.Keys)
    						if (processName.ToLower()==processInfo.ProcessName.ToLower()) {
    							VisualStudioProcess vsProcess = new VisualStudioProcess(processInfo);
    							visualStudioProcesses.Add(vsProcess);
    							// The break stops one process from being added once per matching
    							// name.
    							break;
    						}
					} catch (Exception ex) {
						Debug.WriteLine(ex);
					}
				}
			} catch (Exception ex) {
				Debug.WriteLine(ex);
				// swallow exception
			}
			return (VisualStudioProcess[])visualStudioProcesses.ToArray(typeof(VisualStudioProcess));
		}
	}
}
