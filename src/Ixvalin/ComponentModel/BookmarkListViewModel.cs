/*
 * Keeps the signed-in user's bookmarks in an observable collection and reports, through
 * CheckBookmarkStateComplete, which bookmark belongs to the current image. A change of user either
 * clears the list or starts a coroutine that fetches bookmarks from the web API. That result comes
 * back as a GetBookmarksComplete event and is merged into the list by buid. Events for completed
 * adds and removes change the list in place, so bindings see item changes and not a new
 * collection, except when the list is first created.
 */
using System.Collections;
using System.Linq;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.ComponentModel.Observable;
using Ixvalin.WebApi;
using UnityEngine;

namespace Ixvalin.ComponentModel
{
    public sealed class BookmarkListViewModel : VuforiaViewModel
    {
        private ObservableCollection<BookmarkData> _bookmarks;

        public ObservableCollection<BookmarkData> Bookmarks
        {
            get { return _bookmarks; }
            set
            {
                if (ReferenceEquals(_bookmarks, value))
                {
                    return;
                }

                _bookmarks = value;
                OnPropertyChanged("Bookmarks");
            }
        }

        [EventCallback(ApplicationCommand.GetBookmarks)]
        private IEnumerator OnGetBookmarks()
        {
            // With no signed-in user there is no token to send, so nothing is fetched.
            if (UserData == null)
            {
                yield break;
            }

            using (GetBookmarks request = new GetBookmarks(UserData.token))
            {
                EventDispatcher.QueueEvent(this, ApplicationEvent.GetBookmarksBegin);

                yield return request;

                // A request that did not finish logs its error text and raises GetBookmarksFailed.
                if (!request.Complete)
                {
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.GetBookmarksFailed, request.ErrorString);

                    yield break;
                }

                if (request.Error != GetBookmarks.ErrorCode.None)
                {
                    Debug.LogError(request.Error);
                    Debug.LogError(request.ErrorString);

                    // BadRequest signs the user out instead of raising an error. Clearing UserData
                    // queues UserStateChanged, and the handler at the end of this class then
                    // empties Bookmarks.
                    if (request.Error == GetBookmarks.ErrorCode.BadRequest)
                    {
                        this.UserData = null;
                    }
                    else
                    {
                        RaiseError(ApplicationError.GetBookmarksFailed, request.ErrorString);
                    }

                    yield break;
                }

                // The result is not applied here; it is queued and then merged by
                // OnGetBookmarksComplete.
                EventDispatcher.QueueEvent(this, ApplicationEvent.GetBookmarksComplete, request.Datas);
            }
        }

        [EventCallback(ApplicationEvent.AddBookmarkComplete)]
        private void OnAddBookmarkComplete(BookmarkData bookmark)
        {
            // A null list is created holding only this bookmark; otherwise the bookmark is
            // appended only if no entry shares its buid. In both cases the added bookmark is then
            // reported as the current image's state.
            if (Bookmarks == null)
            {
                Bookmarks = new ObservableCollection<BookmarkData>(new[] { bookmark });
            }
            else if (Bookmarks.All(b => b.buid != bookmark.buid))
            {
                Bookmarks.Add(bookmark);
            }

            EventDispatcher.QueueEvent(this, ApplicationEvent.CheckBookmarkStateComplete, bookmark);
        }

        [EventCallback(ApplicationEvent.RemoveBookmarkComplete)]
        private void OnRemoveBookmarkComplete(int id)
        {
            if (Bookmarks != null)
            {
                // The loop runs backwards so that RemoveAt does not shift items not yet visited,
                // and every entry with the matching buid is removed.
                for (int i = Bookmarks.Count - 1; i >= 0; --i)
                {
                    if (Bookmarks[i].buid == id)
                    {
                        Bookmarks.RemoveAt(i);
                    }
                }

                // Null tells listeners the current image is no longer bookmarked. Nothing is
                // queued when the list was never loaded.
                EventDispatcher.QueueEvent(this, ApplicationEvent.CheckBookmarkStateComplete, default(BookmarkData));
            }
        }

        [EventCallback(ApplicationEvent.GetBookmarksComplete)]
        private void OnGetBookmarksComplete(BookmarkData[] bookmarks)
        {
            // A null or empty result leaves the existing list unchanged.
            if (bookmarks == null || bookmarks.Length == 0)
            {
                Debug.LogWarning("No bookmarks");

                return;
            }

            if (Bookmarks == null)
            {
                Bookmarks = new ObservableCollection<BookmarkData>(bookmarks);
            }
            else
            {
                foreach (BookmarkData item in bookmarks)
                {
                    // Copied to a local so the lambda captures this iteration's value.
                    BookmarkData bookmark = item;
                    if (Bookmarks.Any(b => b.buid == bookmark.buid))
                    {
                        continue;
                    }

                    Bookmarks.Add(bookmark);
                }
            }
        }

        [EventCallback(ApplicationEvent.CurrentImageChanged)]
        private void OnCurrentImageChanged(PublicImageData image)
        {
            // Sends the first bookmark whose iuid matches the new image, or null when none matches
            // or no list is loaded.
            EventDispatcher.QueueEvent(
                this, ApplicationEvent.CheckBookmarkStateComplete, Bookmarks == null ? null :
                Bookmarks.FirstOrDefault(bookmark => bookmark.iuid == image.iuid));
        }

        protected override void OnUserStateChanged(PrivateUserData user)
        {
            base.OnUserStateChanged(user);

            if (user == null)
            {
                Bookmarks = null;
            }
            else
            {
                // Any non-null user, including a new object for the same user, starts a fresh
                // fetch that merges into the current list.
                StartCoroutine(OnGetBookmarks());
            }
        }
    }
}
