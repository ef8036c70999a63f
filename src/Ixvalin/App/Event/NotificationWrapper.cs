/*
 * Connects EventCenter to Android broadcasts in both directions. Notify turns an event into a
 * broadcast Intent whose action is the event name, with the event's data as the "data" extra and a
 * fixed category. Register creates a Java receiver object once, and that object calls back into
 * the nested proxy. The proxy queues a closure for each message instead of raising the event at
 * once. Update then drains the shared queue each frame on Unity's main thread, raising each
 * message as an EventCenter event with the proxy as sender.
 */
using System;
using System.Collections.Generic;
using IxvaLin.Core;
using IxvaLin.Core.Event;

namespace IxvaLin.App.Event
{
    public class NotificationWrapper : MonoMessenger<NotificationWrapper>
    {
        
        /// <summary>
        /// Static, so the proxy and the component share one queue; both enqueue and dequeue lock on
        /// it.
        /// </summary>
        private static Queue<Action> queue = new Queue<Action>();
        
        /// <summary>
        /// Runs every queued action in arrival order, so messages received since the last frame are
        /// raised together on the main thread.
        /// </summary>
        private void Update()
        {
            while (queue.Count > 0)
            {
                lock (queue)
                {
                    queue.Dequeue()();
                }
            }
        }

        /// <summary>
        /// Every message passed here is ignored; Android messages arrive through the proxy and the
        /// queue instead.
        /// </summary>
        protected override void OnReceive(string msg)
        {
            
        }

        public void Register()
        {
            Android.Register();
        }

        /// <summary>
        /// 发送广播
        /// </summary>
        public void Notify(Core.Event.Event @event)
        {
            Android.Broadcast(@event);
        }

        private static class Android
        {
            /// <summary>
            /// Kept in a static field so the Java receiver stays referenced and Register builds it
            /// only once.
            /// </summary>
            private static UnityEngine.AndroidJavaObject _broadcaster;

            public static void Register()
            {
                if (_broadcaster != null) return;

                // UnityPlayer.currentActivity supplies the Android context that the receiver and
                // the broadcast need.
                var activityClass = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
                var context = activityClass.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
                _broadcaster = new UnityEngine.AndroidJavaObject("com.ixvalin.broadcast.IxvalinReceiver", context, new IxvalinReceiver());
            }

            public static void Broadcast(Core.Event.Event @event)
            {
                var activityClass = new UnityEngine.AndroidJavaClass("com.unity3d.player.UnityPlayer");
                var context = activityClass.GetStatic<UnityEngine.AndroidJavaObject>("currentActivity");
                var intent = new UnityEngine.AndroidJavaObject("android.content.Intent");

                var ixvalinClass = new UnityEngine.AndroidJavaClass("com.ixvalin.broadcast.IxvalinIntent");
                // Each Call passes the Java method's arguments in order; the Intent returned by
                // these builder methods is not used.
                intent.Call<UnityEngine.AndroidJavaObject>("setAction", @event.Name);
                intent.Call<UnityEngine.AndroidJavaObject>("putExtra", "data", @event.Data);
                intent.Call<UnityEngine.AndroidJavaObject>("addCategory", ixvalinClass.GetStatic<string>("CATEGORY_IXVALIN_DEFAULT"));
                context.Call("sendBroadcast", intent);
            }

            /// <summary>
            /// AndroidJavaProxy finds these methods by name and argument types when Java calls the
            /// IReceiver interface, so the lowercase onReceive names and their signatures must
            /// match that interface.
            /// </summary>
            private class IxvalinReceiver : UnityEngine.AndroidJavaProxy
            {
                public IxvalinReceiver() : base("com.ixvalin.broadcast.IReceiver")
                {
                }

                /// <summary>
                /// The event is enqueued rather than raised here, so EventCenter runs in Update on
                /// Unity's main thread; inside the closure, this is the proxy, which becomes the
                /// event's sender.
                /// </summary>
                private void onReceive(string action)
                {
                    lock (queue)
                    {
                        queue.Enqueue(() =>
                        {
                            Debug.LogFormat("Received Intent: {0}", action);
                            EventCenter.RaiseEvent(this, action);
                        });
                    }
                }
                
                private void onReceive(string action, string data)
                {
                    lock (queue)
                    {
                        queue.Enqueue(() =>
                        {
                            Debug.LogFormat("Received Intent: {0}, data: {1}", action, data);
                            EventCenter.RaiseEvent(this, action, data);
                        });
                    }
                }
                
                /// <summary>
                /// The overload is picked by the argument types Java passes, which gives the event
                /// data of that type.
                /// </summary>
                private void onReceive(string action, int data)
                {
                    lock (queue)
                    {
                        queue.Enqueue(() =>
                        {
                            Debug.LogFormat("Received Intent: {0}, data: {1}", action, data);
                            EventCenter.RaiseEvent(this, action, data);
                        });
                    }
                }
                
                private void onReceive(string action, float data)
                {
                    lock (queue)
                    {
                        queue.Enqueue(() =>
                        {
                            Debug.LogFormat("Received Intent: {0}, data: {1}", action, data);
                            EventCenter.RaiseEvent(this, action, data);
                        });
                    }
                }
                
                private void onReceive(string action, bool data)
                {
                    lock (queue)
                    {
                        queue.Enqueue(() =>
                        {
                            Debug.LogFormat("Received Intent: {0}, data: {1}", action, data);
                            EventCenter.RaiseEvent(this, action, data);
                        });
                    }
                }
            }
        }
    }
}
