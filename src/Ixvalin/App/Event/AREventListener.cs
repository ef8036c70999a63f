/*
 * An inspector-configured listener embedded in a component such as ARObject, which sets owner and
 * passes it Unity's lifecycle calls. When EventCenter delivers a string event whose name matches,
 * it invokes the one typed UnityEvent chosen by type, passing the event's data. options sets how
 * long it stays registered: Self while the owner is enabled, Global and OneTime from Start to
 * OnDestroy. A OneTime listener also unregisters after its first match.
 */
using System;
using IxvaLin.Core.Event;
using UnityEngine;
using UnityEngine.Events;

namespace IxvaLin.App.Event
{
    [Serializable]
    public class AREventListener : IEventListener<string>
    {
        [EventFiled, SerializeField]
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

        /// <summary>The component whose listener this is (set by it, e.g. ARObject).</summary>
        internal Component owner;
        
        public void Invoke(Event<string> @event)
        {
            if (@event.Name != this.@event)
            {
                return;
            }

            // A target's found or lost reaches only the content under it, if any.
            TargetHandler target = @event.Sender as TargetHandler, own = owner ? owner.GetComponentInParent<TargetHandler>() : null;
            // Example: a found event sent by target A reaches a listener under A or under no
            // TargetHandler, but not one under target B; events whose sender is not a
            // TargetHandler always pass.
            if (target && own && own != target)
            {
                return;
            }
            
            switch (type)
            {
                case EventType.Void:
                    voidEvent.Invoke();
                    break;
                case EventType.String:
                    stringEvent.Invoke(@event.GetData<string>());
                    break;
                case EventType.Boolean:
                    // With Inverse set, the bool is flipped before invoking, so true arrives as
                    // false.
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
            // The listener unregisters after the callbacks run, so a OneTime listener acts on only
            // its first matching event, although the object itself lives on.
            EventCenter.UnRegisterListener(this);
        }

        /// <summary>
        /// RemoveAllListeners drops only listeners added from code; persistent listeners set in the
        /// inspector stay.
        /// </summary>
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
        /// These are not Unity messages, because this class is not a MonoBehaviour; the owning
        /// component must call all four methods itself.
        /// </summary>
        protected internal virtual void OnEnable()
        {
            if (options != EventListenOptions.Self) return;
            EventCenter.RegisterListener(this);
        }

        protected internal virtual void OnDisable()
        {
            if (options != EventListenOptions.Self) return;
            EventCenter.UnRegisterListener(this);
        }

        protected internal virtual void Start()
        {
            if (options != EventListenOptions.Global && options != EventListenOptions.OneTime) return;
            EventCenter.RegisterListener(this);
        }

        protected internal virtual void OnDestroy()
        {
            if (options != EventListenOptions.Global && options != EventListenOptions.OneTime) return;
            EventCenter.UnRegisterListener(this);
        }

        #endregion
    }
}
