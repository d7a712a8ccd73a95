/*
 * Runs the command-line program in-process through its assembly's entry point and checks the
 * results. Unknown commands and missing parameters are written to the trace and still return zero.
 * closevisualstudio keeps showing its dialog while the named process runs, and stops on Cancel or
 * once the process is gone.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Xunit;

namespace TortaTec.ManagedAddIns.CommandLine.Tests
{
	public class ProgramTests
	{
		static int Main(params string[] args) {
			// Invokes the entry point by reflection, passing the whole argument array as its
			// single parameter; the result is cast to int.
			return (int)typeof(VisualStudioProcess).Assembly.EntryPoint.Invoke(null, new object[] { args });
		}

		[Fact]
		public void UnknownCommandAndMissingParameterAreTracedAndReturnZero() {
			StringWriter log = new StringWriter();
			TextWriterTraceListener listener = new TextWriterTraceListener(log);
			// The listener is removed in finally, so a failed assertion does not leave it attached
			// for later tests.
			Trace.Listeners.Add(listener);
			try {
				Assert.Equal(0, Main("nosuchcommand"));
				Assert.Equal(0, Main("deletecommands", "/processId:0"));
			} finally {
				Trace.Listeners.Remove(listener);
			}
			Assert.Contains("Unknown command 'nosuchcommand'", log.ToString());
			Assert.Contains("Parameter '/title:' not specified.", log.ToString());
		}

		[Fact]
		public void CloseVisualStudioAsksUntilTheProcessesAreGoneOrTheUserCancels() {
			string name = TestProcess.NewName();
			string[] args = { "closevisualstudio", "/processId:0", "/processNames:" + name, "/title:Setup", "/message:Please close Visual Studio" };
			List<string> titles = new List<string>();
			Queue<DialogResult> answers = new Queue<DialogResult>();
			Process process = null;
			using (Timer timer = new Timer()) {
				timer.Interval = 100;
				// The Windows Forms timer ticks on this thread while MessageBox.Show runs its
				// modal loop. Each tick records the dialog's title and closes it by setting
				// DialogResult, using Cancel once the queue is empty.
				timer.Tick += delegate {
					if (Application.OpenForms.Count == 0)
						return;
					Form dialog = Application.OpenForms[0];
					titles.Add(dialog.Text);
					DialogResult answer = answers.Count > 0 ? answers.Dequeue() : DialogResult.Cancel;
					// the last Retry comes after the user has closed the process
					if (answers.Count == 0 && answer == DialogResult.Retry) {
						process.Kill();
						process.WaitForExit();
					}
					dialog.DialogResult = answer;
				};
				timer.Start();

				// No process has the new name yet, so no dialog may appear.
				Assert.Equal(0, Main(args));
				Assert.Empty(titles);

				process = TestProcess.Start(name);
				answers.Enqueue(DialogResult.Retry);
				answers.Enqueue(DialogResult.Cancel);
				Assert.Equal(0, Main(args));
				Assert.Equal(new string[] { "Setup", "Setup" }, titles);
				Assert.False(process.HasExited);

				answers.Enqueue(DialogResult.Retry);
				Assert.Equal(0, Main(args));
				Assert.Equal(3, titles.Count);
				Assert.True(process.HasExited);
			}
		}
	}
}
