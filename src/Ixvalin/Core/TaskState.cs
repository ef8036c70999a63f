namespace IxvaLin.Core
{
    /// <summary>
    /// The state of a <see cref="Task"/>; the order matters: below Running means not started, above it finished.
    /// </summary>
    public enum TaskState
    {
        Idle,
        Running,
        Complete,
        Cancelled,
        Error
    }

    public delegate void TaskDelegate(Task task);
}
