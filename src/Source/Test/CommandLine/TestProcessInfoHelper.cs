/*
 * Hand-run checks for the three IProcessInfoHelper implementations. Each helper is run, every name
 * is checked for a leftover .exe suffix, and the titles go to debug output. The timing check runs
 * every helper three times and logs the elapsed seconds for each run.
 */
using System;
using System.Diagnostics;

namespace TortaTec.ManagedAddIns.CommandLine.Processes
{
	public class TestProcessInfoHelper
	{
		public void TestTaskListProcessInfoHelper() 
		{
			IProcessInfoHelper helper = new TaskListProcessInfoHelper();
			AssertProcessInfoHelper(helper);
		}
		
		public void TestDiagnosticsProcessInfoHelper()
		{
			IProcessInfoHelper helper = new DiagnosticsProcessInfoHelper();
			AssertProcessInfoHelper(helper);
		}

		public void TestProcessApiProcessInfoHelper()
		{
			IProcessInfoHelper helper = new ProcessApiProcessInfoHelper();
			AssertProcessInfoHelper(helper);
		}
		
        /// <summary>
        /// Runs the three helpers in the same order three times, giving nine timings in all.
        /// </summary>
        public void TimeProcessInfoHelper() {
            TimeProcessInfoHelper(new TaskListProcessInfoHelper());
            TimeProcessInfoHelper(new DiagnosticsProcessInfoHelper());
            TimeProcessInfoHelper(new ProcessApiProcessInfoHelper());
            TimeProcessInfoHelper(new TaskListProcessInfoHelper());
            TimeProcessInfoHelper(new DiagnosticsProcessInfoHelper());
            TimeProcessInfoHelper(new ProcessApiProcessInfoHelper());
            TimeProcessInfoHelper(new TaskListProcessInfoHelper());
            TimeProcessInfoHelper(new DiagnosticsProcessInfoHelper());
            TimeProcessInfoHelper(new ProcessApiProcessInfoHelper());
        }

        public void TimeProcessInfoHelper(IProcessInfoHelper processInfoHelper) {
            // DateTime.Now measures wall-clock time, so the figure includes starting tasklist and
            // the window lookups done for every process.
            DateTime start = DateTime.Now;
            processInfoHelper.GetProcessInfos();
            Debug.WriteLine(((DateTime.Now - start).TotalSeconds) + " seconds", 
                            processInfoHelper.GetType().Name);
        }
        
        public void AssertProcessInfoHelper(IProcessInfoHelper processInfoHelper) {
            ProcessInfo[] processInfos = processInfoHelper.GetProcessInfos();
            foreach (ProcessInfo processInfo in processInfos) {
                // Throws on the first name still ending in '.exe' in any case, such as
                // 'devenv.EXE'; a null name would throw NullReferenceException instead.
                if (processInfo.ProcessName.ToLower().EndsWith(".exe"))
                    throw new ApplicationException("Should be process name not file name '"+processInfo.ProcessName+"'");
                // The category is the name, a colon and the id, such as 'devenv:1234'.
                Debug.WriteLine(processInfo.MainWindowTitle, processInfo.ProcessName+':'+processInfo.ProcessId);
            }
        }
	}
}
