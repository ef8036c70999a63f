/*
 * Wraps one WWW request as an IEnumerator that a coroutine can yield, or that callers can step
 * with ++ and test as a bool. Start opens the request, and each MoveNext then checks it, retrying
 * failed requests up to RetryTimes before it reports an error. Complete, cancel and error all
 * raise OnTaskComplete, so listeners read State and Exception to tell them apart. Subclasses
 * override OnComplete to take their result from www before calling base.
 */
namespace IxvaLin.Core
{
	using System;
	using System.Text.RegularExpressions;
    using System.Collections;
    using System.Net;
    using UnityEngine;

    /// <summary>
    /// Generic task.
    /// </summary>
	public abstract partial class Task : IEnumerator , IDisposable
    {
        /// <summary>
        /// Holds the last value returned by MoveNext; the bool conversion reads it.
        /// </summary>
        protected bool waiting;
        /// <summary>
        /// Set by Start; when true, MoveNext disposes www after success or after the final error.
        /// </summary>
        protected bool autoDispose;
        protected WWW www;
        /// <summary>
        /// Counts the retries left; OnStart resets it to RetryTimes and MoveNext spends it.
        /// </summary>
        protected int retry;

        public event TaskDelegate OnTaskStarted;
        public event TaskDelegate OnTaskUpdated;
        public event TaskDelegate OnTaskComplete;

		/// <summary>
		/// Initializes a new instance of the <see cref="IxvaLin.Core.Task"/> class.
		/// </summary>
		/// <param name="url">URL.</param>
		protected Task(string url)
		{
		    URL = url;
            RetryTimes = 3;
		}

        bool IEnumerator.MoveNext()
        {
            // States ordered after Running end the enumeration, and states before it keep it
            // waiting until Start is called.
            if (State > TaskState.Running)
            {
                waiting = false;
            }
            else if (State < TaskState.Running)
            {
                waiting = true;
            }

            else if (!www.isDone)
            {
                OnRunning();
                waiting = true;
            }

            else if (!string.IsNullOrEmpty(www.error))
            {
                // This is a post-decrement. With RetryTimes 3, retry goes 3, 2, 1 through three
                // new requests, and the fourth failure sees 0 and reports the error. waiting is
                // not set in this branch and keeps its last value.
                if (retry-- > 0)
                {
                    www.Dispose();
                    www = new WWW(URL);
                    OnRetry();
                }
                else
                {
                    OnWebError();
                    waiting = false;

                    if (autoDispose)
                    {
                        www.Dispose();
                    }
                }
            }
            else
            {
                // OnComplete runs before disposal because subclasses read www there.
                OnComplete();
                waiting = false;

                if (autoDispose)
                {
                    www.Dispose();
                }
            }

            return waiting;
        }

        void IEnumerator.Reset()
        {
        }

        object IEnumerator.Current
        {
            get
            {
                return null;
            }
        }

        void IDisposable.Dispose()
        {
            if (www != null)
            {
                www.Dispose();
            }
        }

        /// <summary>
        /// Gets the URL.
        /// </summary>
        public string URL { get; private set; }

        /// <summary>
        /// Running reports the request's own progress, and every finished state reports 1.
        /// </summary>
        public float Progress
        {
            get
            {
                switch (State)
                {
                    case TaskState.Idle: return 0;
                    case TaskState.Running: return www.progress;
                    case TaskState.Complete:
                    case TaskState.Cancelled:
                    case TaskState.Error: return 1;
                    default: return 0;
                }
            }
        }

        /// <summary>
        /// Gets the state.
        /// </summary>
        public TaskState State { get; protected set; }

        public Exception Exception { get; protected set; }

        public int RetryTimes { get; set; }

	    /// <summary>
        /// Start this task.
	    /// </summary>
	    /// <param name="autoDispose">If set to <c>true</c> auto dispose.</param>
	    public IDisposable Start(bool autoDispose = false)
        {
            if (State < TaskState.Running && !string.IsNullOrEmpty(URL))
            {
                this.autoDispose = autoDispose;
                OnStart();
            }

            return this;
        }

        /// <summary>
        /// Stop this instance.
        /// </summary>
        public void Stop()
        {
            // Only states before Complete can be cancelled; later states are kept as they are.
            if (State < TaskState.Complete)
            {
                OnStop();
            }
        }

        protected virtual void OnStop()
        {
            State = TaskState.Cancelled;
            
            if (www != null)
            {
                www.Dispose();
            }
            
            // Cancellation raises OnTaskComplete too, with State set to Cancelled.
            if (OnTaskComplete != null)
            {
                OnTaskComplete(this);
            }
        }

        protected virtual void OnStart()
        {
            www = new WWW(URL);
            retry = RetryTimes;
            State = TaskState.Running;

            if (OnTaskStarted != null)
            {
                OnTaskStarted(this);
            }
        }

        protected virtual void OnComplete()
        {
            State = TaskState.Complete;

            if (OnTaskComplete != null)
            {
                OnTaskComplete(this);
            }
        }

        protected virtual void OnWebError()
        {
            State = TaskState.Error;

            string status;
            if (www.responseHeaders.TryGetValue("STATUS", out status))
            {
                // Pulls the three-digit code from a status line, e.g. "HTTP/1.1 404 Not Found"
                // gives "404". A whitespace or the end of the line must follow the code. A status
                // line with a code is a protocol error; the code itself is in www.error.
                var match = Regex.Match(status, @"(?<=^HTTP/\d+\.\d+\s+)\d{3}(?=\s|$)");
                if (match.Success)
                {
                    Exception = new WebException(www.error, WebExceptionStatus.ProtocolError);
                }
            }
            else
            {
                // Without a STATUS header, only the error text is kept.
                Exception = new WebException(www.error);
            }
            
            if (OnTaskComplete != null)
            {
                OnTaskComplete(this);
            }
        }

        protected virtual void OnException(Exception exception)
        {
            State = TaskState.Error;
            Exception = exception;

            if (OnTaskComplete != null)
            {
                OnTaskComplete(this);
            }
        }

        protected virtual void OnRunning()
        {
            if (OnTaskUpdated != null)
            {
                OnTaskUpdated(this);
            }
        }

        protected virtual void OnRetry()
        {
            // This only logs. retry has already been decremented, so the first retry logs 2 when
            // RetryTimes is 3.
            Debug.Log("retry: " + retry);
        }

        /// <summary>
        /// Lets a loop such as while (task++) step the task and test whether it is still waiting;
        /// postfix ++ yields the same object that MoveNext just updated.
        /// </summary>
        public static implicit operator bool(Task task)
        {
            return task.waiting;
        }

        public static Task operator ++(Task task)
        {
            ((IEnumerator)task).MoveNext();
            return task;
        }

        /// <summary>
        /// Builds a new TaskManager holding both tasks, so task + other groups them.
        /// </summary>
        public static TaskManager operator +( Task task, Task other )
        {
            return new TaskManager().Add( task ).Add( other );
        }
	}
}
