/*
 * The MonoBehaviour form of the string event listener. Unity itself calls its lifecycle methods,
 * and a matching event invokes the single UnityEvent chosen by type, passing the event's data.
 * options picks registration from OnEnable to OnDisable for Self, or from Start to OnDestroy for
 * Global and OneTime. Unlike the embedded AREventListener, it has no owner and does not filter by
 * TargetHandler.
 */
using IxvaLin.Core.Event;
using UnityEngine;
using UnityEngine.Events;

namespace IxvaLin.App.Event
{
    public class AppEventListener : MonoBehaviour, IEventListener<string>
    {
        [SerializeField, EventFiled]
        protected string @event;
        [SerializeField]
        protected EventListenOptions options;
        [SerializeField]
        protected EventType type;
        [SerializeField]
        protected UnityEvent voidEvent;
        [SerializeField]
        protected StringUnityEvent stringEvent;
        [SerializeField]
        protected BoolUnityEvent boolEvent;
        [SerializeField]
        protected IntUnityEvent intEvent;
        [SerializeField]
        protected FloatUnityEvent floatEvent;
        
        public void Invoke(Event<string> @event)
        {
            // Events are matched by exact name; all others are ignored.
            if (@event.Name != this.@event) return;
            
            switch (type)
            {
                case EventType.Void:
                    voidEvent.Invoke();
                    break;
                case EventType.String:
                    stringEvent.Invoke(@event.GetData<string>());
                    break;
                case EventType.Boolean:
                    // Inverse flips the bool before it is passed on.
                    if (boolEvent.Inverse)
                    {
                        boolEvent.Invoke(!@event.GetData<bool>());
                    }
                    else
                    {
                        boolEvent.Invoke(@event.GetData<bool>());
                    }
                    break;
                case EventType.Int:
                    intEvent.Invoke(@event.GetData<int>());
                        break;
                case EventType.Float:
                    floatEvent.Invoke(@event.GetData<float>());
                    break;
            }

            if (options != EventListenOptions.OneTime) return;
            // A OneTime listener removes itself by destroying this component, and its OnDestroy
            // then unregisters it; Unity carries out Destroy at the end of the frame, not at once.
            Destroy(this);
        }

        public void ResetEvents()
        {
            voidEvent.RemoveAllListeners();
            stringEvent.RemoveAllListeners();
            boolEvent.RemoveAllListeners();
            intEvent.RemoveAllListeners();
            floatEvent.RemoveAllListeners();
        }

        #region Messeage Receiver
        
        /// <summary>
        /// Self listeners hear events only while this component is enabled.
        /// </summary>
        protected virtual void OnEnable()
        {
            if (options != EventListenOptions.Self) return;
            EventCenter.RegisterListener(this);
        }

        protected virtual void OnDisable()
        {
            if (options != EventListenOptions.Self) return;
            EventCenter.UnRegisterListener(this);
        }

        /// <summary>
        /// Global and OneTime listeners register once in Start and keep listening while disabled,
        /// until the component is destroyed.
        /// </summary>
        protected virtual void Start()
        {
            if (options != EventListenOptions.Global && options != EventListenOptions.OneTime) return;
            EventCenter.RegisterListener(this);
        }

        protected virtual void OnDestroy()
        {
            if (options != EventListenOptions.Global && options != EventListenOptions.OneTime) return;
            EventCenter.UnRegisterListener(this);
        }

        #endregion
    }
}
