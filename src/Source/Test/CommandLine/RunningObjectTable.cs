/*
 * Collects the objects in the COM running object table whose moniker display name starts with '!'
 * + progId + ':'; for 'VisualStudio.DTE.7.1' that prefix is '!VisualStudio.DTE.7.1:'. A failure on
 * one moniker is logged and skipped. A failure while getting the table or its enumerator ends the
 * search, and the list found so far is returned, possibly empty.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace TortaTec.ManagedAddIns.CommandLine
{
	internal class RunningObjectTable
	{
		[DllImport("ole32.dll")]
		private static extern int GetRunningObjectTable(int reserved, out UCOMIRunningObjectTable prot);

        [DllImport("ole32.dll")]
        private static extern int CreateBindCtx(int reserved, out UCOMIBindCtx ppbc);

		[STAThread]
		public static IList GetFromRunningObjectTable(string progId) {
			ArrayList list = new ArrayList();
			string prefix = "!"+progId+":";
			try 
			{
				// get running object table
				UCOMIRunningObjectTable runningObjectTable;
				GetRunningObjectTable(0, out runningObjectTable);
				UCOMIEnumMoniker monikerEnum;
				runningObjectTable.EnumRunning(out monikerEnum);
				monikerEnum.Reset();
	            
				int numFetched;
				UCOMIMoniker[] monikers = new UCOMIMoniker[1];
				// Next returns 0 only while it fetched the one moniker requested, so the loop ends
				// when the enumeration runs out.
				while (monikerEnum.Next(1, monikers, out numFetched) == 0) {
					try 
					{
					    UCOMIBindCtx ctx;
						// Each moniker gets a new bind context for its GetDisplayName call.
						CreateBindCtx(0, out ctx);
						
						string runningObjectName;
						monikers[0].GetDisplayName(ctx, null, out runningObjectName);
						if (runningObjectName.StartsWith(prefix)) {
							object runningObjectVal;
							runningObjectTable.GetObject(monikers[0], out runningObjectVal);
							list.Add(runningObjectVal);
						}
					} 
					catch (Exception ex)
					{ // unable to access this instance of dte
						Debug.WriteLine(ex);
					}
					
				}
			} 
			catch (Exception ex)
			{
				Debug.WriteLine(ex);
			}
			return list;
		}
	}
}
