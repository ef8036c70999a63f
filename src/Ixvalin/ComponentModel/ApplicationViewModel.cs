/*
 * Holds the application state and the signed-in user's data in static fields, so every view model
 * that derives from this class reads and writes the same values. Setting either property stores
 * the new value and queues an event through EventDispatcher. The event callbacks below then raise
 * property-changed notifications for bindings. Errors are queued the same way, wrapped in an
 * ErrorContext.
 */
using Ixvalin.ComponentModel.EventSystem;
using Ixvalin.WebApi;
using JetBrains.Annotations;

namespace Ixvalin.ComponentModel
{
    public abstract class ApplicationViewModel : ViewModel, IEventSource<ApplicationEvent>
    {
        /// <summary>
        /// Static, so shared by all instances. LastApplicationState keeps the value that the latest
        /// real change replaced.
        /// </summary>
        private static ApplicationState _applicationState;
        private static ApplicationState _lastApplicationState;
        private static PrivateUserData _userData;

        public static ApplicationState LastApplicationState
        {
            get { return _lastApplicationState; }
        }

        public ApplicationState ApplicationState
        {
            get { return _applicationState; }
            protected set
            {
                // Setting the same state again queues nothing and leaves LastApplicationState as
                // it was.
                if (_applicationState == value)
                {
                    return;
                }

                _lastApplicationState = _applicationState;
                _applicationState = value;
                EventDispatcher.QueueEvent(this, ApplicationEvent.ApplicationStateChanged, ApplicationState);
            }
        }

        public PrivateUserData UserData
        {
            get { return _userData; }
            protected set
            {
                // Compared by reference, so a new object with identical contents still counts as a
                // change and queues UserStateChanged. Assigning null clears the user.
                if (ReferenceEquals(_userData, value))
                {
                    return;
                }

                _userData = value;
                EventDispatcher.QueueEvent(this, ApplicationEvent.UserStateChanged, _userData);
            }
        }

        [EventCallback(ApplicationEvent.ApplicationStateChanged)]
        protected virtual void OnApplicationStateChanged(ApplicationState state)
        {
            // Runs when the queued event is delivered, not inside the setter, so bindings are
            // notified on the dispatcher's schedule.
            this.OnPropertyChanged("ApplicationState");
        }

        [EventCallback(ApplicationEvent.UserStateChanged)]
        protected virtual void OnUserStateChanged([CanBeNull] PrivateUserData user)
        {
            this.OnPropertyChanged("UserData");
        }

        protected void RaiseError(ApplicationError error, object data)
        {
            EventDispatcher.QueueEvent(this, ApplicationEvent.ApplicationErrorRaised, new ErrorContext(error, data));
        }

        protected void RaiseError(ApplicationError error)
        {
            EventDispatcher.QueueEvent(this, ApplicationEvent.ApplicationErrorRaised, new ErrorContext(error));
        }
    }
}
