using System;
using System.Runtime.InteropServices;

namespace TortaTec.ManagedAddIns.CommandLine {
    /// <summary>
    /// Registers itself as the thread's COM message filter when constructed and puts the previous
    /// filter back on Dispose, so it belongs in a using block around outgoing COM calls. A rejected
    /// call flagged retry-later is retried; any other rejection cancels the call.
    /// </summary>
    internal class MessageFilter : IOleMessageFilter, IDisposable {
        IOleMessageFilter oldfilter;
        
        [DllImport("Ole32.dll")]private static extern int 
            CoRegisterMessageFilter(IOleMessageFilter newfilter, out IOleMessageFilter oldfilter);

        public MessageFilter() {
            CoRegisterMessageFilter(this, out oldfilter);
        }

        public void Dispose() {
            CoRegisterMessageFilter(oldfilter, out oldfilter);
        }

        int IOleMessageFilter.HandleInComingCall(int dwCallType, 
                                                 IntPtr hTaskCaller, int dwTickCount, 
                                                 IntPtr lpInterfaceInfo)
        {
            System.Diagnostics.Debug.WriteLine("IOleMessageFilter::HandleInComingCall");
            // 0 is SERVERCALL_ISHANDLED, so every incoming call is accepted.
            return 0;
        }
        int IOleMessageFilter.RetryRejectedCall(IntPtr hTaskCallee, int dwTickCount, 
                                                int dwRejectType) 
        {
            System.Diagnostics.Debug.WriteLine("IOleMessageFilter::RetryRejectedCall");
            // A return value from 0 to 99 makes COM retry the call at once, and -1 cancels it.
            if (dwRejectType == 2) {
                // flag = SERVERCALL_RETRYLATER
                System.Diagnostics.Debug.WriteLine("Retry call later");
                return 99;
            }
            return -1;
        }

        int IOleMessageFilter.MessagePending(IntPtr hTaskCallee, int dwTickCount, int dwPendingType) {
            System.Diagnostics.Debug.WriteLine("IOleMessageFilter::MessagePending");
            // Return the flag PENDINGMSG_WAITDEFPROCESS.
            return 2;
        }
    }
}
