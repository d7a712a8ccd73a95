using System;
using System.Diagnostics;
using System.IO;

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
			File.Copy("/bin/sleep", path);
			return Process.Start(path, "300");
		}
	}
}
