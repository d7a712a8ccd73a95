using System;
using System.Text;
using System.Windows.Forms;

namespace TortaTec.ManagedAddIns.CommandLine 
{
	public class VisualStudioProcessUtils 
	{
		/// <summary>
		/// Asks the user to close the running processes until none remain or the user cancels.
		/// </summary>
		public static void RequestCloseProcesses(int processId, string[] processNames, string title, string message) {
			VisualStudioProcesses visualStudioProcesses = new VisualStudioProcesses(processNames);
			while (true) {
				// The processes are listed afresh on every pass, so any closed after a Retry drop
				// out. With none left, it returns without showing a dialog.
				VisualStudioProcess[] processes = visualStudioProcesses.FindVisualStudioProcesses();
				if (processes.Length == 0)
					return;
				StringBuilder text = new StringBuilder(message);
				foreach (VisualStudioProcess process in processes)
					text.Append(Environment.NewLine).Append(process.Caption);
				// Any answer but Retry gives up and leaves the processes running.
				if (MessageBox.Show(text.ToString(), title, MessageBoxButtons.RetryCancel) != DialogResult.Retry)
					return;
			}
		}
	}
}
