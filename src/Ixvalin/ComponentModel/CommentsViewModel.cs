/*
 * Shows the comments for the current remote trackable. Each time the trackable changes, the cover
 * is set and the comment list is fetched from the server. A posted comment is appended locally
 * after the server accepts it. CommentViewModel wraps a single CommentData and notifies when it is
 * replaced.
 */
using UnityEngine;
using System.Collections;
using System.Linq;
using System.Collections.Generic;
using Ixvalin.ComponentModel;
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.WebApi;
using Newtonsoft.Json.Linq;
using Ixvalin.Networking;
using Newtonsoft.Json;

namespace Ixvalin.ComponentModel
{
    public sealed class CommentViewModel : ViewModel
    {
        CommentData _item;

        public CommentViewModel ()
        {

        }

        public CommentData Item
        {
            get
            {
                return _item;
            }
            set
            {
                // The check compares references, so assigning the same object again sends no
                // notification.
                if (_item == value)
                {
                    return;
                }
                _item = value;
                OnPropertyChanged("Item");
            }
        }
    }

	public sealed class CommentsViewModel : TargetViewModel
	{
        string _cover;
        CommentData [] _items;

        public CommentsViewModel ()
        {

        }

        public CommentData [] Items
        {
            get
            {
                return _items;
            }
            private set
            {
                if (_items == value)
                {
                    return;
                }
                _items = value;
                OnPropertyChanged("Items");
            }
        }

        public string Cover
        {
            get
            {
                return _cover;
            }
            set
            {
                // Cover notifies on every assignment, even when the value is unchanged.
                _cover = value;
                OnPropertyChanged("Cover");
            }
        }

        [EventCallback (ApplicationCommand.SubmitComment)]
        IEnumerator OnSubmit (string comment)
        {
            // Submitting does nothing unless the current trackable is a RemoteTrackableViewModel.
            if (CurrentTrackable is RemoteTrackableViewModel)
            {
                if (string.IsNullOrEmpty (comment))
                {
                    RaiseError (ApplicationError.SignInFailed, "Comment cannot be empty");
                    yield break;
                }
                EventDispatcher.QueueEvent(this, ApplicationEvent.PostCommentBegin);

                string vuid = ((RemoteTrackableViewModel)CurrentTrackable).tid;
                using (PostComment request = new PostComment(comment, vuid))
                {
                    yield return request;
                    if (!request.Complete)
                    {
                        Debug.LogError(request.ErrorString);
                        RaiseError(ApplicationError.AddBookmarkFailed, request.ErrorString);
                        yield break;
                    }
                    if (request.Error != PostComment.ErrorCode.None)
                    {
                        Debug.LogError(request.Error);
                        Debug.LogError(request.ErrorString);
                        RaiseError(ApplicationError.AddBookmarkFailed, request.ErrorString);
                        yield break;
                    }
                    // The new comment is built from the server's reply date and id plus this
                    // device's identifier.
                    CommentData [] insert = new CommentData[]
                    {
                        new CommentData {content = comment, date = request.Date, cuid = request.ID, duid = SystemInfo.deviceUniqueIdentifier}
                    };
                    // A new array is always made, for example 3 comments become a 4-item array, so
                    // the reference changes and Items notifies.
                    Items = Items == null ? insert : Items.Concat(insert).ToArray();
                    EventDispatcher.QueueEvent(this, ApplicationEvent.PostCommentComplete);
                }
            }
        }

        protected override void OnCurrentTrackableChanged (TrackableViewModel trackable)
        {
            base.OnCurrentTrackableChanged (trackable);
            // Items is not cleared here, so the previous list stays shown until the new response
            // arrives.
            if (trackable is RemoteTrackableViewModel)
            {
                Cover = ((RemoteTrackableViewModel)trackable).cover;
                // Each trackable change starts a new fetch; the check after the request drops
                // replies for a trackable that is no longer current.
                StartCoroutine (GetComments (((RemoteTrackableViewModel)trackable).tid));
            }
        }

        IEnumerator GetComments (string vuid)
        {
            EventDispatcher.QueueEvent(this, ApplicationEvent.GetCommentsBegin);

            using (GetComments request = new GetComments(vuid))
            {
                yield return request;
                if (!request.Complete)
                {
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.AddBookmarkFailed, request.ErrorString);
                    yield break;
                }
                if (request.Error != WebApi.GetComments.ErrorCode.None)
                {
                    Debug.LogError(request.Error);
                    Debug.LogError(request.ErrorString);
                    RaiseError(ApplicationError.AddBookmarkFailed, request.ErrorString);
                    yield break;
                }
                // A reply for a trackable that is no longer current is dropped; otherwise Items is
                // replaced wholesale by the server list.
                var current = CurrentTrackable as RemoteTrackableViewModel;
                if (current == null || current.tid != vuid)
                {
                    yield break;
                }
                Items = request.Comments;
            }
            // GetCommentsComplete is queued only when Items was updated; failed or dropped replies
            // exit earlier.
            EventDispatcher.QueueEvent(this, ApplicationEvent.GetCommentsComplete);
        }
    }
}
