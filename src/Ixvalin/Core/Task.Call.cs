namespace IxvaLin.Core
{
    using System;

    public abstract partial class Task
    {
        /// <summary>
        /// A task that calls <paramref name="action"/> when it is started, e.g. as a step of a <see cref="TaskManager"/>.
        /// </summary>
        public static Task Call(Action action)
        {
            return new CallTask(() =>
            {
                action();
                return null;
            });
        }

        /// <summary>
        /// Runs a function on start instead of a request; its result is handed on to the next steps of a
        /// <see cref="TaskManager"/>.
        /// </summary>
        internal sealed class CallTask : Task
        {
            private readonly Func<object> _function;

            internal CallTask(Func<object> function) : base(function.Method.Name)
            {
                _function = function;
            }

            internal object Result { get; private set; }

            protected override void OnStart()
            {
                State = TaskState.Running;
                try
                {
                    Result = _function();
                }
                catch (Exception e)
                {
                    OnException(e);
                    return;
                }

                OnComplete();
            }
        }
    }
}
