namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// 3D content: passes the application's pause and resume, and its target's reset, loss and
	/// tracking, to the hooks subclasses override. The handlers are named apart from the messages
	/// UnitySceneViewModel broadcasts into the content, which reach this object too.
	/// </summary>
	public abstract class ThreeDSceneViewModel : InteractableSceneViewModel
	{
		[EventSystem.EventCallback(ApplicationEvent.Paused)]
		protected void OnApplicationPaused()
		{
			OnPausedInternal();
		}

		[EventSystem.EventCallback(ApplicationEvent.Resumed)]
		protected void OnApplicationResumed()
		{
			OnResumedInternal();
		}

		[EventSystem.EventCallback(ApplicationCommand.ResetTarget)]
		protected void OnTargetReset()
		{
			if (IsCurrent) {
				OnResetInternal();
			}
		}

		[EventSystem.EventCallback(ApplicationEvent.TargetLost)]
		protected void OnTargetLost(EventSystem.EventArgs args)
		{
			if (ReferenceEquals(args.Sender, Owner)) {
				OnLostInternal();
			}
		}

		[EventSystem.EventCallback(ApplicationEvent.TargetTracked)]
		protected void OnTargetTracked(EventSystem.EventArgs args)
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
