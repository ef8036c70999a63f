/*
 * Fills a scroll list with one tile per favorite each time the panel is enabled. When the
 * collection is empty it shows a hint instead. OnDisable restores the default visibility, so each
 * enable starts from the same state.
 */
using System.Collections;
using IxvaLin.Core;
using IxvaLin.Core.Data;
using UnityEngine;
using UnityEngine.UI;

namespace IxvaLin.App
{
	public class CollectionPanel : MonoBehaviour
	{
		[SerializeField]
		private CollectionItem _collectionItem;
		[SerializeField]
		private ScrollRect _collection;
		[SerializeField]
		private GameObject _emptyHint;

		private void OnEnable ()
		{
			if (SingleInstance<CollectionManager>.Instance.Count == 0) {
				_emptyHint.SetActive (true);
				_collection.gameObject.SetActive (false);
			} else {
				// Old tiles are removed before rebuilding so that favorites are not listed twice.
				foreach (CollectionItem cItem in _collection.content.GetComponentsInChildren<CollectionItem>())
					Destroy (cItem.gameObject);
				StartCoroutine (LoadItemsCoroutine ());
			}
		}

		private IEnumerator LoadItemsCoroutine ()
		{
			yield return new WaitForSeconds (0.3f);

			foreach (FavoriteItem item in SingleInstance<CollectionManager>.Instance) {		// 将 item 传递到子物体
				// Tiles are cloned from a template. Activating each clone lets an inactive
				// template still produce visible tiles.
				CollectionItem tile = Instantiate(_collectionItem.gameObject).GetComponent<CollectionItem>();
				tile.item = item;
				// Passing false keeps the clone's local layout values under the content.
				tile.transform.SetParent (_collection.content, false);
				tile.gameObject.SetActive (true);
			}
		}

		private void OnDisable ()
		{
			_emptyHint.SetActive (false);
			_collection.gameObject.SetActive (true);
		}
	}
}
