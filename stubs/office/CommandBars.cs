// Stand-in for Office's interop assembly (office.dll, Microsoft.Office.Core), which no registry here serves.
// It holds only what Program.deleteOControls calls; Office itself implements these on Windows.
namespace Microsoft.Office.Core
{
	/// <summary>
	/// Office's enum has many more members.
	/// </summary>
	public enum MsoControlType {
		msoControlButton = 1
	}

	public interface CommandBars
	{
		CommandBarControls FindControls(object Type, object Id, object Tag, object Visible);
	}

	public interface CommandBarControls
	{
		int Count { get; }
		CommandBarControl this[object Index] { get; }
	}

	public interface CommandBarControl
	{
		string Caption { get; }
		void Delete(object Temporary);
	}
}
