/*
 * Callbacks that decide whether a gesture takes a touch, may begin, or may run alongside another
 * gesture.
 */
using TouchScript.Gestures;

namespace TouchScript
{
	public interface IGestureDelegate
	{
		bool ShouldReceiveTouch(Gesture gesture, TouchPoint touch);
		bool ShouldBegin(Gesture gesture);
		bool ShouldRecognizeSimultaneously(Gesture first, Gesture second);
	}
}
