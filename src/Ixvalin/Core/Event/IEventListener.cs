namespace IxvaLin.Core.Event
{
    /// <summary>
    /// Receives the events raised through <see cref="EventCenter"/> while it is registered there.
    /// </summary>
    public interface IEventListener<T>
    {
        void Invoke(Event<T> @event);
    }
}
