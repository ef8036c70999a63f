/*
 * A serializable description of one event: its name, a data type, and one stored value per type.
 * Send raises the event through EventCenter with the wrapper as sender, passing only the value
 * that matches _type.
 */
using System;
using IxvaLin.Core.Event;
using UnityEngine;

namespace IxvaLin.App.Event
{
    [Serializable]
    public class EventWrapper
    {
        [EventFiled,SerializeField]
        private string _event;
        [SerializeField]
        private EventType _type;
        [SerializeField]
        private string _string;
        [SerializeField]
        private bool _bool;
        [SerializeField]
        private int _int;
        [SerializeField]
        private float _float;
        
        public void Send()
        {
            // Example: _type Int with _int 3 raises the event name with data 3; _string, _bool and
            // _float are not sent.
            switch (_type)
            {
                case EventType.Void:
                    EventCenter.RaiseEvent(this, _event);
                    break;
                case EventType.String:
                    EventCenter.RaiseEvent(this, _event, _string);
                    break;
                case EventType.Boolean:
                    EventCenter.RaiseEvent(this, _event, _bool);
                    break;
                case EventType.Int:
                    EventCenter.RaiseEvent(this, _event, _int);
                    break;
                case EventType.Float:
                    EventCenter.RaiseEvent(this, _event, _float);
                    break;
                // Any _type outside these five cases throws instead of sending.
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
    }
}
