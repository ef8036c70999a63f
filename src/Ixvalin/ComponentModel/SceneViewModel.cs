using UnityEngine;

namespace Ixvalin.ComponentModel
{
	/// <summary>
	/// Base for content shown on a target. Owner is the trackable the content was placed under,
	/// kept once found so it stays known while the content is moved elsewhere.
	/// </summary>
	public abstract class SceneViewModel : TargetViewModel
	{
		private TrackableViewModel _owner;

		public TrackableViewModel Owner {
			get {
				if (!_owner) {
					_owner = GetComponentInParent<TrackableViewModel>();
				}
				return _owner;
			}
		}

		/// <summary>
		/// True while the owner is the current target.
		/// </summary>
		protected bool IsCurrent {
			get {
				var owner = Owner;
				return owner && ReferenceEquals(owner, CurrentTrackable);
			}
		}
	}
}
