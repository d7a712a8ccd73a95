/*
 * Command-line tool whose first argument picks an action. It either asks processes to close, or it
 * creates each listed automation object and removes an add-in's toolbar controls or commands from
 * it before quitting. Switches are '/name:value' and are found by prefix, ignoring case; a missing
 * switch throws ApplicationException, which Main logs. Main returns 0 in every case. An assembly
 * resolve handler redirects two fixed references to whatever version is installed, and DTE work
 * runs inside a MessageFilter so calls rejected as retry-later are retried.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Runtime.InteropServices;
using EnvDTE;
using Microsoft.Office.Core;
using Microsoft.VisualStudio.CommandBars;

namespace TortaTec.ManagedAddIns.CommandLine
{
	class Program
	{
        /// <summary>
        /// Runs deletecontrols through Main with a sample argument list.
        /// </summary>
        private static void test_deletecontrols() {
            string[] args = new string[] {
                "deletecontrols",
                "/processId:0",
                "/dteProgIds:VisualStudio.DTE.7;VisualStudio.DTE.7.1;VisualStudio.DTE.8.0;VCExpress.DTE.8.0;VCSExpress.8.0;VWDExpress.DTE.8.0;VBExpress.DTE.8.0;Rascal.DTE.8.0",
                "/addInProgIds:TestDriven.NET",
                "/title:[ProductName]",
                "/message:[CloseApplicationsMessage]"
            };
            Main(args);
        }
        /// <summary>
        /// Runs closevisualstudio through Main with a sample argument list.
        /// </summary>
        private static void test_closevisualstudio() {
            string[] args = new string[] {
                "closevisualstudio",
                "/processId:0",
                "/processNames:devenv",
                "/title:[ProductName]",
                "/message:[CloseApplicationsMessage]"
            };
            Main(args);
        }

		[STAThread]
		public static int Main(string[] args) {
			try {
                // The handler is attached before any command runs, so the EnvDTE and
                // CustomMarshalers loads that happen later can be redirected.
                AppDomain.CurrentDomain.AssemblyResolve += new ResolveEventHandler(CurrentDomain_AssemblyResolve);
				// An empty args array makes args[0] throw; the catch below logs it and returns 0.
				string command = args[0].ToLower();
				switch (command) {
				    case "closevisualstudio":
						return CloseVisualStudio(args);
					case "deletecontrols":
						return DeleteControls(args);
					case "deletecommands":
						return DeleteCommands(args);
					default:
						Trace.WriteLine("Unknown command '"+command+"'");
						return 0;
				}
			} catch (Exception ex) {
				Trace.WriteLine(ex);
				return 0;
			}
		}

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
            
            // Only two exact full names are redirected. Each is loaded by partial name, so any
            // installed version with the same public key token can satisfy it. Any other request
            // returns null, and resolution proceeds as it would without the handler.
            if (args.Name == "EnvDTE, Version=7.0.3300.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a") {
                Assembly assembly = Assembly.LoadWithPartialName(
                    "EnvDTE, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"
                );
                if (assembly==null) {
                    Trace.WriteLine("Couldn't resolve assembly '"+args.Name);
                    return null;
                } else {
				    Trace.WriteLine("Resolving assembly '"+args.Name+"' to '"+assembly.FullName);
                    return assembly;
                }

            } else if (args.Name == "CustomMarshalers, Version=2.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a") {
                Assembly assembly = Assembly.LoadWithPartialName(
                    "CustomMarshalers, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a"
                );
                if (assembly==null) {
                    Trace.WriteLine("Couldn't resolve assembly '"+args.Name);
                    return null;
                } else {
				    Trace.WriteLine("Resolving assembly '"+args.Name+"' to '"+assembly.FullName);
                    return assembly;
                }
            } else { 
                return null;
            }
        }

  		public static int CloseVisualStudio(string[] args) {
			// processId must be present and numeric, and title and message must be present, or
			// parsing throws before any work starts.
			int processId = Int32.Parse(getParam(args, "/processId:"), NumberFormatInfo.InvariantInfo);
			// Names are separated by ';', so 'devenv' gives one entry; an empty value gives a
			// single empty name.
			string[] processNames = getParam(args, "/processNames:").Split(';');
			string title          = getParam(args, "/title:");
			string message        = getParam(args, "/message:");
			VisualStudioProcessUtils.RequestCloseProcesses(processId, processNames, title, message);
			return 0;
		}
  		
  		public static int DeleteCommands(string[] args) {
			// The same switches are required here as for closing, so a missing one throws before
			// any command is touched.
			int processId = Int32.Parse(getParam(args, "/processId:"), NumberFormatInfo.InvariantInfo);
			string title = getParam(args, "/title:");
			string message = getParam(args, "/message:");
			string[] dteProgIds = getParam(args, "/dteProgIds:").Split(';');
			string[] addInProgIds = getParam(args, "/addInProgIds:").Split(';');
			// Only FileNotFoundException is logged here; any other exception reaches Main's catch.
			try {
				deleteCommands(dteProgIds, addInProgIds);
			} catch (FileNotFoundException ex) {
				Trace.WriteLine(ex.Message);
			}
			return 0;
		}

		public static int DeleteControls(string[] args) {
			int processId = Int32.Parse(getParam(args, "/processId:"), NumberFormatInfo.InvariantInfo);
			string title = getParam(args, "/title:");
			string message = getParam(args, "/message:");
			string[] dteProgIds = getParam(args, "/dteProgIds:").Split(';');
			string[] addInProgIds = getParam(args, "/addInProgIds:").Split(';');
			try {
				deleteControls(dteProgIds, addInProgIds);
			} catch (FileNotFoundException ex) {
				Trace.WriteLine(ex.Message);
			}
			return 0;
		}
		
		static void deleteCommands(string[] dteProgIds, string[] addInProgIds) {
			// The filter stays registered while every progId is tried and is restored when the
			// block ends.
			using(new MessageFilter()) {
				foreach (string dteProgId in dteProgIds) {
					try {
						// A null DTE means this progId could not be created and is skipped. A
						// failure with one instance is logged and the loop moves on to the next
						// progId.
						EnvDTE.DTE dte = findDTE(dteProgId);
						if (dte!=null) {
							deleteCommands(dte, addInProgIds);
							dte.Quit();
						}
					} catch (Exception ex) { // unable to access this instance of dte
						Trace.WriteLine(ex);
					}
				}
			}
		}

		static void deleteCommands(EnvDTE.DTE dte, string[] addInProgIds) {
			foreach (EnvDTE.Command command in dte.Commands) {
				string commandName = command.Name;
				if (commandName==null)
					continue;
				foreach (string addInProgId in addInProgIds) {
					try {
						// Matches commands whose name starts with the progId plus a dot, such as
						// 'TestDriven.NET.RunTests' for 'TestDriven.NET'. Each progId is tried in
						// its own try, so a failing Delete does not stop the other checks.
						if (commandName.StartsWith(addInProgId+"."))
							command.Delete();
					} catch (Exception ex) {
						Trace.WriteLine(ex);
					}
				}
			}
		}

		static void deleteControls(string[] dteProgIds, string[] addInProgIds) {
			using(new MessageFilter()) {
				foreach (string dteProgId in dteProgIds) {
					try {
						EnvDTE.DTE dte = findDTE(dteProgId);
						if (dte!=null) {
							deleteControls(dte, addInProgIds);
							dte.Quit();
						}
					} catch (Exception ex) { // unable to access this instance of dte
						Trace.WriteLine(ex);
					}
				}
			}
		}
		
		static void deleteControls(EnvDTE.DTE dte, string[] addInProgIds) {
			foreach (string addInProgId in addInProgIds) {
				try {
					deleteControls(dte, addInProgId);
				} catch (Exception ex) {
					Trace.WriteLine(ex);
				}
			}			
		}

		static void deleteControls(EnvDTE.DTE dte, string addInProgId) {
			Trace.WriteLine("Delete Controls for "+addInProgId+" in "+dte.Name+" "+dte.Version);
			// The result may be either the Office or the Visual Studio CommandBars type. Both
			// deleters are tried, and each does nothing unless the type matches.
			object commandBars = getCommandBars(dte);
			tryDeleteOControls(addInProgId, commandBars);
		 	tryDeleteVControls(addInProgId, commandBars);
		}
		
		/// <summary>
		/// Every exception is swallowed, so a failure here cannot stop the other attempt or the
		/// loop over progIds.
		/// </summary>
		static void tryDeleteVControls(string addInProgId, object commandBars) {
			try {
				deleteVControls(addInProgId, commandBars);
			} catch { }
		}
		
		static void deleteVControls(string addInProgId, object commandBars) {
			if (commandBars is Microsoft.VisualStudio.CommandBars.CommandBars) {
				Microsoft.VisualStudio.CommandBars.CommandBars vCommandBars = 
					(Microsoft.VisualStudio.CommandBars.CommandBars)commandBars;
				// Finds button controls whose Tag equals the progId; Type.Missing leaves Id and
				// Visible unconstrained.
				Microsoft.VisualStudio.CommandBars.CommandBarControls commandBarControls = vCommandBars.FindControls(
					Microsoft.VisualStudio.CommandBars.MsoControlType.msoControlButton,
					Id:                   Type.Missing, 
					Tag:                  addInProgId, 
					Visible:              Type.Missing
				);
				if (commandBarControls!=null) {
					int count = commandBarControls.Count;
					for (int i = 0; i < count; i++) {
						// The collection index is 1-based, hence i+1, and count is read once
						// before deleting. Delete(false) removes the control permanently, not only
						// for the session.
						Microsoft.VisualStudio.CommandBars.CommandBarControl commandBarControl = commandBarControls[i+1];
						try {
							Trace.WriteLine(commandBarControl.Caption, "Delete");
							commandBarControl.Delete(false);
						} catch (Exception ex) {
							Trace.WriteLine(ex);
						}
					}
				}
			}
		}

		static void tryDeleteOControls(string addInProgId, object commandBars) {
			try {
				deleteOControls(addInProgId, commandBars);
			} catch { }
		}
		
		static void deleteOControls(string addInProgId, object commandBars) {
			if (commandBars is Microsoft.Office.Core.CommandBars) {
				Microsoft.Office.Core.CommandBars oCommandBars = 
					(Microsoft.Office.Core.CommandBars)commandBars;
				Microsoft.Office.Core.CommandBarControls commandBarControls = 
					oCommandBars.FindControls(
						Microsoft.Office.Core.MsoControlType.msoControlButton,
						Id:                   Type.Missing, 
						Tag:                  addInProgId, 
						Visible:              Type.Missing
					);
				if (commandBarControls!=null) {
					int count = commandBarControls.Count;
					for (int i = 0; i < count; i++) {
						// Same 1-based walk and permanent delete as the Visual Studio variant, but
						// against the Office interop types.
						Microsoft.Office.Core.CommandBarControl commandBarControl = commandBarControls[i+1];
						try {
							Trace.WriteLine(commandBarControl.Caption, "Delete");
							commandBarControl.Delete(false);
						} catch (Exception ex) {
							Trace.WriteLine(ex);
						}
					}
				}
			}
		}
		
		static object getCommandBars(EnvDTE.DTE dte) {
			// Reads the CommandBars property through InvokeMember with GetProperty, so no
			// compile-time CommandBars type is needed.
			return dte.GetType().InvokeMember("CommandBars", BindingFlags.InvokeMethod | BindingFlags.GetProperty, null, dte, null);
		}

		private static EnvDTE.DTE findDTE(string progId) {
			try 
			{
				// This progId is created directly through the EnvDTE.DTEClass coclass; a
				// COMException there gives null, just as an unavailable progId does.
				if (progId=="VisualStudio.DTE.7") {
					try 
					{
						return (EnvDTE.DTE)new EnvDTE.DTEClass();
					} 
					catch (COMException) 
					{
						return null;
					} 
				}
				
				// Any other progId is looked up as a registered COM class: an unregistered one
				// gives a null type and so null, and any creation error is logged and also gives
				// null.
				Type type = Type.GetTypeFromProgID(progId);
				if (type==null) return null;
				return (EnvDTE.DTE)Activator.CreateInstance(type);
			} catch (Exception ex) {
				Trace.WriteLine(ex);
				return null;
			}
		}


		private static string getParam(string[] args, string prefix) {
			string value = tryGetParam(args, prefix);
			if (value!=null) return value;
			string message = String.Format("Parameter '{0}' not specified.", prefix);
			throw new ApplicationException(message);
		}

		private static string tryGetParam(string[] args, string prefix) {
			// Returns the rest of the first argument whose prefix matches, ignoring case;
			// '/ProcessId:0' with '/processId:' gives '0'. Returns null when nothing matches.
			foreach (string arg in args) 
				if (arg.ToLower().StartsWith(prefix.ToLower()))
					return arg.Substring(prefix.Length);
			return null;
		}
	}
}
