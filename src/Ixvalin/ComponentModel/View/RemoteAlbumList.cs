/*
 * Fills a layout group with one RemoteAlbum tile per entry of Items. The tile prefab is loaded
 * asynchronously the first time, and each tile gets its item through RemoteAlbumViewModel.
 * Choosing an item or entering preview hides the list.
 */
using System.Collections;
using Ixvalin.ComponentModel.Observable;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.ComponentModel.View
{
    [RequireComponent(typeof(RemoteAlbumListViewModel))]
    public sealed class RemoteAlbumList : UIView<RemoteAlbumListViewModel>
    {
        [SerializeField] private LayoutGroup _list = null;

        private GameObject _prefab = null;

        [PropertyChangedCallback("Items")]
        private IEnumerator OnItemsChanged()
        {
            // Rows from the previous Items are removed even when the new value is null or empty.
            foreach (Transform child in _list.transform)
            {
                Destroy(child.gameObject);
            }

            if (Context.Items != null && Context.Items.Length > 0)
            {
                if (!_prefab)
                {
                    // The array reference is kept so the check after the load can tell whether
                    // Items was replaced in the meantime.
                    var items = Context.Items;
                    var request = Resources.LoadAsync<GameObject>("Views/RemoteAlbum");
                    yield return request;
                    // A later change of the items adds the rows itself.
                    if (items != Context.Items)
                    {
                        yield break;
                    }
                    _prefab = request.asset as GameObject;
                }

                // A failed load leaves _prefab empty, so no rows are made and the next change
                // tries the load again.
                if (_prefab)
                {
                    foreach (var item in Context.Items)
                    {
                        var go = Instantiate(_prefab);
                        go.transform.SetParent(_list.transform, false);
                        go.GetComponent<RemoteAlbumViewModel>().Item = item;
                    }
                }
            }
        }

        [PropertyChangedCallback("SelectedItem")]
        private void OnSelectedItemChanged()
        {
            Hide();
        }

        [PropertyChangedCallback("IsPreview")]
        private void OnPreviewStateChanged()
        {
            if (Context.IsPreview)
            {
                Hide();
            }
        }
    }
}
