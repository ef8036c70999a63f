namespace IxvaLin.Core
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using IxvaLin.Core.Data;

    /// <summary>
    /// Tasks run one after another. A manager is run by yielding it from a coroutine (or by stepping it as an
    /// enumerator); a task that ends in error stops the run, and the manager's state becomes Error, unless the
    /// manager was subscribed to it (<see cref="Subscribe"/>: the subscriber takes its end, error included, and the
    /// run goes on). Combining with + gives a new manager: the left tasks, then the right ones.
    /// </summary>
    public class TaskManager : IEnumerator
    {
        /// <summary>
        /// A step that makes its tasks, when the run reaches it, from the resources the previous step handed on.
        /// </summary>
        private sealed class SelectTask : Task
        {
            internal readonly Func<IEnumerable<Resource>, TaskManager> selector;

            internal SelectTask(Func<IEnumerable<Resource>, TaskManager> selector) : base(selector.Method.Name)
            {
                this.selector = selector;
            }
        }

        private readonly List<Task> _tasks = new List<Task>();
        private readonly HashSet<Task> _subscribed = new HashSet<Task>();
        private IEnumerator _run;

        /// <summary>
        /// A new manager without tasks.
        /// </summary>
        public static TaskManager Empty
        {
            get { return new TaskManager(); }
        }

        public TaskState State { get; private set; }

        public Exception Exception { get; private set; }

        public TaskManager Add(Task task)
        {
            _tasks.Add(task);
            return this;
        }

        /// <summary>
        /// Calls <paramref name="action"/> as each task now held finishes.
        /// </summary>
        public TaskManager Subscribe(Action<Task> action)
        {
            foreach (Task task in _tasks)
            {
                task.OnTaskComplete += t => action(t);
                _subscribed.Add(task);
            }

            return this;
        }

        /// <summary>
        /// A step whose tasks <paramref name="selector"/> makes from the resources handed on by the step before it
        /// (e.g. the missing resources of <see cref="HttpUtility.DownloadResourceList"/>).
        /// </summary>
        public static TaskManager Select(Func<IEnumerable<Resource>, TaskManager> selector)
        {
            return new TaskManager().Add(new SelectTask(selector));
        }

        /// <summary>
        /// A step that hands the result of <paramref name="function"/> on to the next step.
        /// </summary>
        internal TaskManager Then(Func<object> function)
        {
            return Add(new Task.CallTask(function));
        }

        public static TaskManager operator +(TaskManager manager, Task task)
        {
            TaskManager result = new TaskManager();
            result._tasks.AddRange(manager._tasks);
            result._subscribed.UnionWith(manager._subscribed);
            return result.Add(task);
        }

        public static TaskManager operator +(TaskManager manager, TaskManager other)
        {
            TaskManager result = new TaskManager();
            result._tasks.AddRange(manager._tasks);
            result._tasks.AddRange(other._tasks);
            result._subscribed.UnionWith(manager._subscribed);
            result._subscribed.UnionWith(other._subscribed);
            return result;
        }

        private IEnumerator Run()
        {
            State = TaskState.Running;
            List<Task> queue = new List<Task>(_tasks);
            HashSet<Task> subscribed = new HashSet<Task>(_subscribed);
            object handedOn = null;

            for (int i = 0; i < queue.Count; i++)
            {
                Task task = queue[i];
                SelectTask select = task as SelectTask;
                if (select != null)
                {
                    TaskManager selected = select.selector((IEnumerable<Resource>)handedOn ?? new Resource[0]);
                    queue.InsertRange(i + 1, selected._tasks);
                    subscribed.UnionWith(selected._subscribed);
                    continue;
                }

                task.Start();
                while (((IEnumerator)task).MoveNext())
                {
                    yield return null;
                }

                if (task.State == TaskState.Error && !subscribed.Contains(task))
                {
                    State = TaskState.Error;
                    Exception = task.Exception;
                    yield break;
                }

                Task.CallTask call = task as Task.CallTask;
                if (call != null && call.Result != null)
                {
                    handedOn = call.Result;
                }
            }

            State = TaskState.Complete;
        }

        bool IEnumerator.MoveNext()
        {
            if (_run == null)
            {
                _run = Run();
            }

            return _run.MoveNext();
        }

        object IEnumerator.Current
        {
            get { return _run == null ? null : _run.Current; }
        }

        void IEnumerator.Reset()
        {
            _run = null;
        }
    }
}
