namespace Ixvalin.ComponentModel.EventSystem
{
    /// <summary>
    /// One sent command or event: who sent it, the enum value and the optional payload.
    /// </summary>
    public sealed class EventArgs : System.EventArgs
    {
        public EventArgs(object sender, object @event, object data)
        {
            Sender = sender;
            Event = @event;
            Data = data;
        }

        public object Sender { get; private set; }

        public object Event { get; private set; }

        public object Data { get; private set; }

        public T GetUnderlyingEvent<T>()
        {
            return (T)Event;
        }

        public override string ToString()
        {
            return string.Format("{0}.{1}", Event.GetType().Name, Event);
        }
    }
}
