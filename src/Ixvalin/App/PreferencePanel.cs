/*
 * Binds four toggles to Preference flags. OnEnable copies the stored values into the toggles and
 * their animators, the Toggle* handlers write changes back, and OnDisable saves them when the
 * panel closes. The other buttons raise named events through EventCenter or clear the favorites.
 */
using IxvaLin.Core;
using IxvaLin.Core.Data;
using IxvaLin.Core.Event;
using UnityEngine;
using UnityEngine.UI;

namespace IxvaLin.App
{
	public class PreferencePanel : MonoBehaviour
	{
		[SerializeField]
		private Toggle _autoUpdateData;
		[SerializeField]
		private Toggle _autoDispose;
		[SerializeField]
		private Toggle _sound;
		[SerializeField]
		private Toggle _helpImprove;

		private void OnEnable ()
		{
			_autoUpdateData.isOn = Preference.EnableAutoUpdate;
			_autoDispose.isOn = Preference.EnableAutoDispose;
			_sound.isOn = Preference.EnableSound;
			_helpImprove.isOn = Preference.EnableHelpImprove;

			// Each toggle's animator reads the "isOn" bool, so it is set directly to match the
			// loaded value.
			_autoUpdateData.GetComponent<Animator>().SetBool("isOn", _autoUpdateData.isOn);
			_autoDispose.GetComponent<Animator>().SetBool("isOn", _autoDispose.isOn);
			_sound.GetComponent<Animator>().SetBool("isOn", _sound.isOn);
			_helpImprove.GetComponent<Animator>().SetBool("isOn", _helpImprove.isOn);
		}

		private void OnDisable ()
		{
			Preference.Save();
		}

		public void ToggleAutoUpdateData (bool value) {
			// This changes only the in-memory value; it is persisted by Preference.Save in
			// OnDisable.
			Preference.EnableAutoUpdate = value;
			_autoUpdateData.GetComponent<Animator>().SetBool("isOn", value);
		}

		public void ToggleAutoDisposeLost (bool value) {
			Preference.EnableAutoDispose = value;
			_autoDispose.GetComponent<Animator>().SetBool("isOn", value);
		}

		public void ToggleSound (bool value) {
			Preference.EnableSound = value;
			_sound.GetComponent<Animator>().SetBool("isOn", value);
		}

		public void ToggleHelpImprove (bool value) {
			Preference.EnableHelpImprove = value;
			_helpImprove.GetComponent<Animator>().SetBool("isOn", value);
		}

		public void CheckDataUpdate () {
			EventCenter.RaiseEvent(this, "Preference/Data Check Started");
		}

		public void UpdateData (bool update) {
			// True starts the data updater; false reports that no update was found.
			if (update)
				EventCenter.RaiseEvent(this, "UserActions/Start DataUpdater");
			else
				EventCenter.RaiseEvent(this, "Preference/No Data Update Found");
		}

		public void DeleteCollections () {
			// Favorites are saved right away because Preference.Save in OnDisable does not cover
			// CollectionManager.
			SingleInstance<CollectionManager>.Instance.Clear();
			SingleInstance<CollectionManager>.Instance.Save();
			EventCenter.RaiseEvent(this, "Preference/Collections Cleared");
		}
	}
}
