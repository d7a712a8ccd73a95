/*
 * Calls Program's non-public static deleteCommands and deleteControls by reflection, passing
 * NSubstitute fakes of the DTE, its commands and its command bars. Each test then checks which
 * fakes received Delete. The controls tests cover command bars of both the Visual Studio and the
 * Office types.
 */
using System;
using System.Reflection;
using System.Runtime.InteropServices;
using NSubstitute;
using Xunit;
using VisualStudio = Microsoft.VisualStudio.CommandBars;
using Office = Microsoft.Office.Core;

namespace TortaTec.ManagedAddIns.CommandLine.Tests
{
	/// <summary>
	/// Program's DTE-level methods, with substitutes for Visual Studio's objects.
	/// </summary>
	public class VisualStudioTests
	{
		/// <summary>
		/// The overload is looked up by the runtime types of the given arguments, so each argument
		/// must fit the parameter it is meant for.
		/// </summary>
		static void InvokeProgram(string methodName, params object[] args) {
			Type program = typeof(VisualStudioProcess).Assembly.GetType("TortaTec.ManagedAddIns.CommandLine.Program");
			MethodInfo method = program.GetMethod(methodName, BindingFlags.Static | BindingFlags.NonPublic, null,
			                                      Type.GetTypeArray(args), null);
			method.Invoke(null, args);
		}

		/// <summary>
		/// Only Name is configured; every other member returns NSubstitute's default.
		/// </summary>
		static EnvDTE.Command Command(string name) {
			EnvDTE.Command command = Substitute.For<EnvDTE.Command>();
			command.Name.Returns(name);
			return command;
		}

		[Fact]
		public void DeleteCommandsDeletesOnlyTheCommandsOfTheAddIns() {
			EnvDTE.Command failing = Command("MyAddIn.Connect.Failing");
			// This command's Delete throws COMException and is enumerated first, yet the commands
			// after it must still be deleted.
			failing.When(command => command.Delete()).Do(call => { throw new COMException(); });
			EnvDTE.Command mine = Command("MyAddIn.Connect.Run");
			EnvDTE.Command other = Command("Other.AddIn.Run");
			// This name starts with the same text but must stay, so the add-in name has to match a
			// whole dotted segment rather than a bare text prefix.
			EnvDTE.Command samePrefix = Command("MyAddInX.Run");
			EnvDTE.Command foreign = Command("Foreign.Run");
			// A command with a null name must be skipped without error.
			EnvDTE.Command unnamed = Command(null);
			EnvDTE.Command[] all = { failing, mine, other, samePrefix, foreign, unnamed };
			EnvDTE.DTE dte = Substitute.For<EnvDTE.DTE>();
			// The lambda builds a fresh enumerator for each call, so every pass over Commands sees
			// all six commands.
			dte.Commands.GetEnumerator().Returns(call => all.GetEnumerator());

			InvokeProgram("deleteCommands", dte, new string[] { "MyAddIn", "Other.AddIn" });

			failing.Received().Delete();
			mine.Received().Delete();
			other.Received().Delete();
			samePrefix.DidNotReceive().Delete();
			foreign.DidNotReceive().Delete();
			unnamed.DidNotReceive().Delete();
		}

		[Fact]
		public void DeleteControlsDeletesTheAddInsButtonsFromVisualStudioCommandBars() {
			VisualStudio.CommandBarControl first = Substitute.For<VisualStudio.CommandBarControl>();
			VisualStudio.CommandBarControl second = Substitute.For<VisualStudio.CommandBarControl>();
			VisualStudio.CommandBarControls controls = Substitute.For<VisualStudio.CommandBarControls>();
			controls.Count.Returns(2);
			// The indexer counts from 1, so a Count of 2 covers items 1 and 2.
			controls[1].Returns(first);
			controls[2].Returns(second);
			VisualStudio.CommandBars commandBars = Substitute.For<VisualStudio.CommandBars>();
			// Only a call with exactly these arguments returns the prepared controls.
			commandBars.FindControls(VisualStudio.MsoControlType.msoControlButton, Type.Missing, "MyAddIn", Type.Missing).Returns(controls);
			EnvDTE.DTE dte = Substitute.For<EnvDTE.DTE>();
			dte.CommandBars.Returns(commandBars);

			InvokeProgram("deleteControls", dte, "MyAddIn");

			first.Received().Delete(false);
			second.Received().Delete(false);
		}

		[Fact]
		public void DeleteControlsDeletesTheAddInsButtonsFromOfficeCommandBars() {
			Office.CommandBarControl first = Substitute.For<Office.CommandBarControl>();
			Office.CommandBarControl second = Substitute.For<Office.CommandBarControl>();
			Office.CommandBarControls controls = Substitute.For<Office.CommandBarControls>();
			controls.Count.Returns(2);
			controls[1].Returns(first);
			controls[2].Returns(second);
			Office.CommandBars commandBars = Substitute.For<Office.CommandBars>();
			commandBars.FindControls(Office.MsoControlType.msoControlButton, Type.Missing, "MyAddIn", Type.Missing).Returns(controls);
			EnvDTE.DTE dte = Substitute.For<EnvDTE.DTE>();
			dte.CommandBars.Returns(commandBars);

			InvokeProgram("deleteControls", dte, "MyAddIn");

			first.Received().Delete(false);
			second.Received().Delete(false);
		}
	}
}
