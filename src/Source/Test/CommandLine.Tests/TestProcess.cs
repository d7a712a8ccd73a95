using System;
using System.Diagnostics;
using System.IO;

// The tests start and kill processes while others list them. Under Mono, DiagnosticsProcessInfoHelper throws when a
// process exits during the listing, so they run one at a time.
[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace TortaTec.ManagedAddIns.CommandLine.Tests
{
	/// <summary>
	/// Starts a copy of a system program under a file name of its own, so that it is found by that name alone.
	/// </summary>
	static class TestProcess
	{
		public static string NewName() {
			return "VsC" + Guid.NewGuid().ToString("N").Substring(0, 8);
		}

		public static Process Start(string name) {
			string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, name);
			// File.Copy throws if the file already exists, so every process needs a fresh name.
			File.Copy("/bin/sleep", path);
			// The argument 300 keeps it alive for five minutes, well past any test.
			return Process.Start(path, "300");
		}
	}
}
