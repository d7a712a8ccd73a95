/*
 * Runs tasklist.exe with redirected output and no window, then parses its fixed-width table into
 * ProcessInfo records. Column widths come from the line of '=' runs under the header. Each later
 * line is sliced by those widths, the name loses a trailing .exe, and the id is parsed with
 * invariant culture. The window handle and title are looked up as in the other helpers, and a
 * nonzero exit code throws after parsing.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace TortaTec.ManagedAddIns.CommandLine.Processes 
{
	public class TaskListProcessInfoHelper : IProcessInfoHelper
	{
		public ProcessInfo[] GetProcessInfos() {
			ProcessStartInfo startInfo = new ProcessStartInfo("tasklist.exe");
            startInfo.UseShellExecute = false;
			startInfo.RedirectStandardOutput = true;
			startInfo.RedirectStandardInput = true;
			startInfo.RedirectStandardError = true;
			startInfo.CreateNoWindow = true;
			Process process = Process.Start(startInfo);
			try 
			{
				return parseProcessInfos(process.StandardOutput);
			} 
			finally
			{
				// This runs even after a parse failure; a nonzero exit code then throws and
				// replaces any exception from parsing.
				process.WaitForExit();
				int exitCode = process.ExitCode;
				if (exitCode != 0)
					throw new ApplicationException("ExitCode from 'tasklist.exe' was '"+exitCode+"'");
			}
		}
		
		private static ProcessInfo[] parseProcessInfos(TextReader reader) {
			ArrayList infos = new ArrayList();
			string[] markers = null;
			while (true) {
				string markerLine = reader.ReadLine();
				if (markerLine==null) 
					throw new ApplicationException("Didn't find column markers");
				// A separator such as '==== =====' splits on single spaces into one marker per
				// column, and the marker lengths set the column widths.
				if (markerLine.StartsWith("==")) {
					markers = markerLine.Split(" ".ToCharArray());
					break;
				} 
			}
			while (true) {
				string line = reader.ReadLine();
				if (line==null) break;
				string[] values = splitColumns(markers, line);
				ProcessInfo info = new ProcessInfo();
				string processName = values[0];
				string exeExtension = ".exe";
				if (processName.ToLower().EndsWith(exeExtension))
					processName = processName.Substring(0, processName.Length-exeExtension.Length);
				info.ProcessName = processName;
				// The second column must hold the numeric id, or Parse throws.
				info.ProcessId = Int32.Parse(values[1], NumberFormatInfo.InvariantInfo);
				
				MainWindowFinder windowFinder = new MainWindowFinder(info.ProcessId);
				info.MainWindowHandle = windowFinder.FindMainWindow();
				WindowHelper windowHelper = new WindowHelper(info.MainWindowHandle);
				info.MainWindowTitle = windowHelper.FindWindowTitle();
				
				infos.Add(info);
			}
			return (ProcessInfo[])infos.ToArray(typeof(ProcessInfo));
		}

		private static string[] splitColumns(string[] markers, string line) {
			string[] values=new string[markers.Length];
			int start = 0;
			for (int i=0; i < markers.Length; i++) {
				string marker = markers[i];
				// Each column starts one character past the previous one. With markers of lengths
				// 4 and 5, the columns are characters 0-3 and 5-9. A line shorter than the last
				// column's end makes Substring throw ArgumentOutOfRangeException.
				values[i] = line.Substring(start, marker.Length).Trim(" ".ToCharArray());
				start += marker.Length+1;
			}
			return values;
		}
	}
}
