/*
 * Raises events from the inspector in one of three ways: a configured EventWrapper by list index,
 * all wrappers in order, or an event named by the caller, sent with no data and with this
 * component as sender.
 */
using System.Collections.Generic;
using UnityEngine;

namespace IxvaLin.App.Event
{
    public class AppEventSender : MonoBehaviour
    {
        [SerializeField]
        private List<EventWrapper> _eventWrappers = new List<EventWrapper>();

        /// <summary>
        /// An index outside the list throws ArgumentOutOfRangeException.
        /// </summary>
        public void Send(int index)
        {
            _eventWrappers[index].Send();
        }

        public void Send(string @event)
        {
            Core.Event.EventCenter.RaiseEvent(this, @event);
        }

        public void SendAll()
        {
            foreach (EventWrapper e in _eventWrappers)
            {
                e.Send();
            }
        }
    }
}
