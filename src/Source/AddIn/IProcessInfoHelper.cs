/*
 * Contract for listing the running processes as ProcessInfo records.
 */
namespace TortaTec.ManagedAddIns.CommandLine.Processes 
{
	public interface IProcessInfoHelper
	{
		ProcessInfo[] GetProcessInfos();
	}
}
