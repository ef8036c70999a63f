/*
 * Follows scene download progress: it resets to zero when downloads begin, copies each delivered
 * progress value, and raises a Progress change for bound views.
 */
namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// Loading indicator placed on a target: follows the scene download progress.
	/// </summary>
	public sealed class ProgressPieViewModel : SceneViewModel
	{
		private float _progress;

		public float Progress {
			get { return _progress; }
			private set {
				// An equal value raises nothing; for example, a reset while Progress is already 0
				// notifies no one.
				if (_progress == value) {
					return;
				}

				_progress = value;
				OnPropertyChanged("Progress");
			}
		}

		[EventSystem.EventCallback(ApplicationEvent.DownloadScenesBegin)]
		private void OnDownloadBegin()
		{
			Progress = 0;
		}

		[EventSystem.EventCallback(ApplicationEvent.DownloadSceneProgressChanged)]
		private void OnDownloadProgressChanged(float progress)
		{
			Progress = progress;
		}
	}
}
