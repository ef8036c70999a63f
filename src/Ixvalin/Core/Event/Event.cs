using System;
using System.Globalization;

namespace IxvaLin.Core.Event
{
    /// <summary>
    /// An event raised through <see cref="EventCenter"/>: its name, who raised it and the data it carries (null for
    /// events without data).
    /// </summary>
    public class Event
    {
        public Event(object sender, string name, object data)
        {
            Sender = sender;
            Name = name;
            Data = data;
        }

        public object Sender { get; private set; }

        public string Name { get; private set; }

        public object Data { get; private set; }

        /// <summary>
        /// Reads the data as <typeparamref name="TData"/>; missing data reads as the type's default, and a value of
        /// another simple type is converted (e.g. an int event read as float).
        /// </summary>
        public TData GetData<TData>()
        {
            if (Data is TData)
            {
                return (TData)Data;
            }

            if (Data == null)
            {
                return default(TData);
            }

            return (TData)Convert.ChangeType(Data, typeof(TData), CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return Data == null ? Name : string.Format("{0} ({1})", Name, Data);
        }
    }

    /// <summary>
    /// An event as its listeners of <see cref="IEventListener{T}"/> get it.
    /// </summary>
    public class Event<T> : Event
    {
        public Event(object sender, string name, object data) : base(sender, name, data)
        {
        }
    }
}
