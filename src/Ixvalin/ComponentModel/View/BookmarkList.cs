using Ixvalin.ComponentModel.Observable;
using Ixvalin.WebApi;
using UnityEngine;
using UnityEngine.UI;

namespace Ixvalin.ComponentModel.View
{
    /// <summary>
    /// The signed-in user's bookmarks: one Bookmark item (prefab Views/Bookmark) per entry, rebuilt when the list
    /// or its entries change. It leaves the content area when swiped away at the edge or when a preview starts.
    /// </summary>
    [RequireComponent(typeof(BookmarkListViewModel))]
    public sealed class BookmarkList : UISwipeView<BookmarkListViewModel>
    {
        [SerializeField] private LayoutGroup _list = null;
        [SerializeField] private Content _content = null;

        private GameObject _prefab = null;
        private ObservableCollection<BookmarkData> _bookmarks = null;

        [PropertyChangedCallback("Bookmarks")]
        private void OnBookmarksChanged()
        {
            if (_bookmarks != null)
                _bookmarks.CollectionChanged -= OnCollectionChanged;
            _bookmarks = Context.Bookmarks;
            if (_bookmarks != null)
                _bookmarks.CollectionChanged += OnCollectionChanged;
            Rebuild();
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            Rebuild();
        }

        private void Rebuild()
        {
            foreach (Transform child in _list.transform)
            {
                Destroy(child.gameObject);
            }

            if (_bookmarks == null || _bookmarks.Count == 0)
                return;

            if (!_prefab)
                _prefab = Resources.Load<GameObject>("Views/Bookmark");

            foreach (var bookmark in _bookmarks)
            {
                var go = Instantiate(_prefab);
                // Named by the bookmark's id, so each item has a path of its own.
                go.name = "Bookmark" + bookmark.buid;
                go.transform.SetParent(_list.transform, false);
                go.GetComponent<BookmarkViewModel>().Bookmark = bookmark;
            }
        }

        [PropertyChangedCallback("IsPreview")]
        private void OnPreviewStateChanged()
        {
            if (Context.IsPreview)
            {
                Hide();
                _content.Hide();
            }
        }

        protected override void OnSwipe(bool inBoundary, bool right)
        {
            if (inBoundary && right)
            {
                _content.Hide();
            }
        }
    }
}
