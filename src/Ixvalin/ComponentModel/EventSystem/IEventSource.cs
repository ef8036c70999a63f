namespace Ixvalin.ComponentModel.EventSystem
{
    /// <summary>
    /// Marks a class allowed to raise events of the enum T (EventDispatcher.QueueEvent,
    /// TriggerEvent, ScheduleEvent).
    /// </summary>
    public interface IEventSource<T>
    {
    }
}
