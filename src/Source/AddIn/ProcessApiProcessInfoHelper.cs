/*
 * Lists processes through a Toolhelp32 snapshot and turns each entry into a ProcessInfo. The name
 * loses a trailing .exe, and the main window and its title come from MainWindowFinder and
 * WindowHelper. If no snapshot is obtained, an ApplicationException is thrown. The finally block
 * closes the handle whether enumeration ends normally or fails.
 */
using System;
using System.Collections;
using System.Runtime.InteropServices;
using System.Text;

namespace TortaTec.ManagedAddIns.CommandLine.Processes 
{
	public class ProcessApiProcessInfoHelper : IProcessInfoHelper
	{
		private const int MAX_PATH = 260;
		private static readonly IntPtr INVALID_HANDLE_VALUE = new IntPtr(-1);

		[DllImport("kernel32.dll", SetLastError=true)]
		private static extern IntPtr CreateToolhelp32Snapshot(Toolhelp32Flags flags, IntPtr processId);

		[DllImport("kernel32.dll", SetLastError=true)]
		private static extern int CloseHandle(IntPtr handle);

		[DllImport("kernel32.dll", SetLastError=true)]
		private static extern int Process32First(IntPtr snapshotHandle, ref ProcessEntry pe);

		[DllImport("kernel32.dll", SetLastError=true)]
		private static extern int Process32Next(IntPtr snapshotHandle, ref ProcessEntry pe);

		public ProcessInfo[] GetProcessInfos() {
			ArrayList infos = new ArrayList();
			IntPtr snapshotHandle = IntPtr.Zero;
			ProcessEntry entry = new ProcessEntry();
			try {
				snapshotHandle = CreateToolhelp32Snapshot(Toolhelp32Flags.SnapAll, IntPtr.Zero);
				// Both zero and INVALID_HANDLE_VALUE (-1) count as failure, and the finally block
				// tests the same two values before closing the handle.
				if (snapshotHandle == IntPtr.Zero || snapshotHandle == INVALID_HANDLE_VALUE)
					throw new ApplicationException("Didn't get handle from CreateToolhelp32Snapshot");
				// Process32First needs Size set to the marshalled struct size before the call.
				entry.Size = (uint)Marshal.SizeOf(typeof(ProcessEntry));
				int result = Process32First(snapshotHandle, ref entry);
				while (result != 0) {
					ProcessInfo info = new ProcessInfo();
					info.ProcessId = (int)entry.ProcessId;
					// exeFile is a fixed 260-byte buffer read as ASCII, and the name ends at its
					// first null.
					string exeFile = TrimNulls(Encoding.ASCII.GetString(entry.exeFile));
					string exeExtension = ".exe";
					string processName = exeFile;
					// The test ignores case, so 'NOTEPAD.EXE' becomes 'NOTEPAD' while the rest of
					// the name keeps its casing.
					if (processName.ToLower().EndsWith(exeExtension))
						processName = processName.Substring(0, processName.Length-exeExtension.Length);
					info.ProcessName = processName;

					MainWindowFinder windowFinder = new MainWindowFinder(info.ProcessId);
					info.MainWindowHandle = windowFinder.FindMainWindow();
					WindowHelper windowHelper = new WindowHelper(info.MainWindowHandle);
					info.MainWindowTitle = windowHelper.FindWindowTitle();

					infos.Add(info);
					// Each Process32Next call gets a fresh struct with Size set, instead of the
					// one already filled.
					entry = ProcessEntry.NewStruct();
					result = Process32Next(snapshotHandle, ref entry);
				}
			} finally {
				if (snapshotHandle != IntPtr.Zero && snapshotHandle != INVALID_HANDLE_VALUE)
					CloseHandle(snapshotHandle);
			}
			return (ProcessInfo[])infos.ToArray(typeof(ProcessInfo));
		}

		private static string TrimNulls(string value) {
			int index = value.IndexOf('\0');
			// A missing null (-1) or a null in the first position (0) both give an empty string;
			// 'a\0\0' gives 'a'.
			if (index < 1)
				return String.Empty;
			return value.Substring(0, index);
		}

		private struct ProcessEntry {
			public uint Size;
			public uint Usage;
			public uint ProcessId;
			public UIntPtr DefaultHeapId;
			public uint ModuleId;
			public uint Threads;
			public uint ParentProcessId;
			public int ThreadPriority;
			public uint Flags;
			/// <summary>
			/// ByValArray with SizeConst MAX_PATH marshals the name inline as 260 bytes inside the
			/// struct.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValArray, SizeConst=MAX_PATH)]
			public byte[] exeFile;

			public static ProcessEntry NewStruct() {
				ProcessEntry entry = new ProcessEntry();
				entry.Size = (uint)Marshal.SizeOf(typeof(ProcessEntry));
				return entry;
			}
		}

		private enum Toolhelp32Flags : uint {
			None = 0,
			SnapHeapList = 1,
			SnapProcess = 2,
			SnapThread = 4,
			SnapModule = 8,
			/// <summary>
			/// SnapAll is the OR of the four snapshot flags: 1|2|4|8 = 15.
			/// </summary>
			SnapAll = 15,
			Inherit = 0x80000000
		}
	}
}
