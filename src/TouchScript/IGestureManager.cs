/*
 * Exposes a settable GlobalGestureDelegate of type IGestureDelegate.
 */
namespace TouchScript
{
	public interface IGestureManager
	{
		IGestureDelegate GlobalGestureDelegate { get; set; }
	}
}
