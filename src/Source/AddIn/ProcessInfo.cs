/*
 * Mutable record that the process info helpers fill with a process's name, id, main window handle
 * and title.
 */
using System;

namespace TortaTec.ManagedAddIns.CommandLine.Processes 
{
    public class ProcessInfo
    {
        public string ProcessName;
        public int ProcessId;
        public IntPtr MainWindowHandle;
        public string MainWindowTitle;
    }
}
