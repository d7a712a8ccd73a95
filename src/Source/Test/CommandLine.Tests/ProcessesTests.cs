/*
 * Tests process lookup with a real child process started under a unique name. A second test checks
 * that a VisualStudioProcess caption falls back to the process name when the window title is
 * empty.
 */
using System.Diagnostics;
using TortaTec.ManagedAddIns.CommandLine.Processes;
using Xunit;

namespace TortaTec.ManagedAddIns.CommandLine.Tests
{
	public class ProcessesTests
	{
		[Fact]
		public void FindsOnlyTheNamedProcessIgnoringCaseAndKillsIt() {
			string name = TestProcess.NewName();
			using (Process process = TestProcess.Start(name)) {
				ProcessInfo[] processInfos = new ProcessInfoHelper().GetProcessInfos();
				Assert.Contains(processInfos, info => info.ProcessName == name && info.ProcessId == process.Id);

				// Upper-casing the name tests case-insensitive matching, and the name that matches
				// nothing must add no entry, so exactly one match is expected.
				VisualStudioProcess[] found = new VisualStudioProcesses(new string[] { "nosuchprocess", name.ToUpper() }).FindVisualStudioProcesses();
				VisualStudioProcess visualStudioProcess = Assert.Single(found);
				visualStudioProcess.Kill();
				// WaitForExit returns false after five seconds, so a Kill that failed makes the
				// test fail instead of hanging.
				Assert.True(process.WaitForExit(5000));
			}
		}

		[Fact]
		public void CaptionIsTheWindowTitleOrElseTheProcessName() {
			ProcessInfo processInfo = new ProcessInfo();
			processInfo.ProcessName = "devenv";
			processInfo.MainWindowTitle = "";
			Assert.Equal("devenv", new VisualStudioProcess(processInfo).Caption);
			processInfo.MainWindowTitle = "Solution - Microsoft Visual Studio";
			Assert.Equal("Solution - Microsoft Visual Studio", new VisualStudioProcess(processInfo).Caption);
		}
	}
}
