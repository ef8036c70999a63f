/*
 * Marks anything that has a settable DebugMode flag.
 */
namespace TouchScript
{
	public interface IDebuggable
	{
		bool DebugMode { get; set; }
	}
}
