namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// 3D content: passes the application's pause and resume, and its target's reset, loss and
	/// tracking, to the hooks subclasses override.
	/// </summary>
	public abstract class ThreeDSceneViewModel : InteractableSceneViewModel
	{
		[EventSystem.EventCallback(ApplicationEvent.Paused)]
		protected void OnPaused()
		{
			OnPausedInternal();
		}

		[EventSystem.EventCallback(ApplicationEvent.Resumed)]
		protected void OnResumed()
		{
			OnResumedInternal();
		}

		[EventSystem.EventCallback(ApplicationCommand.ResetTarget)]
		protected void OnReset()
		{
			if (IsCurrent) {
				OnResetInternal();
			}
		}

		[EventSystem.EventCallback(ApplicationEvent.TargetLost)]
		protected void OnLost(EventSystem.EventArgs args)
		{
			if (ReferenceEquals(args.Sender, Owner)) {
				OnLostInternal();
			}
		}

		[EventSystem.EventCallback(ApplicationEvent.TargetTracked)]
		protected void OnTracked(EventSystem.EventArgs args)
		{
			if (ReferenceEquals(args.Sender, Owner)) {
				OnTrackedInternal();
			}
		}

		protected virtual void OnPausedInternal() { }

		protected virtual void OnResumedInternal() { }

		protected virtual void OnResetInternal() { }

		protected virtual void OnLostInternal() { }

		protected virtual void OnTrackedInternal() { }
	}
}
