/*
 * Forwards analytics calls from Unity to a Java singleton through AndroidJavaClass, gated by a
 * configured enabled flag. Awake registers with the configured key and channel, turns debug mode
 * off, turns encryption on and sends a resume, in that order; OnDestroy sends a kill-process call.
 * Unity pause notifications after the first are turned into pause and resume calls. Each wrapper
 * returns at once when the flag is off; otherwise it calls the Java method of the same name on the
 * singleton. The two OnEvent overloads are also bound to event-system commands, so other code can
 * log events without holding a reference to this object.
 */
using System;
using System.Collections.Generic;
using Ixvalin.ComponentModel.Configuration;
using Ixvalin.ComponentModel.EventSystem;
using UnityEngine;

namespace Ixvalin.ComponentModel
{
    public abstract class AnalyticsViewModel : VuforiaViewModel
    {
        private const string Platform = "android";

        /// <summary>
        /// Filled from configuration; when false, every wrapper below returns before touching Java.
        /// </summary>
        [Configurable("social.umeng.android.enabled")]
        private bool _enabled;

        /// <summary>
        /// Passed with the channel to the Java register call in Awake.
        /// </summary>
        [Configurable("social.umeng.android.key")]
        private string _key;

        [Configurable("social.umeng.android.channel")]
        private string _channel;

        /// <summary>
        /// False until the first OnApplicationPause notification has been seen; see that method.
        /// </summary>
        private bool _initialized;

        protected override void Awake()
        {
            base.Awake();

            // Editor runs have no Android Java runtime, so the flag is forced off here, before
            // Register, which turns every later wrapper call into a no-op.
            if (Application.isEditor)
            {
                _enabled = false;
            }

            // Registration runs first, so the settings and the opening resume that follow reach an
            // instance that already has its key and channel.
            this.Register(_key, _channel);
            this.SetDebugMode(false);
            this.EnableEncrypt(true);

            // Opens the session at startup; the first OnApplicationPause is skipped so this resume
            // is not sent twice.
            this.OnResume();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();

            // Closes the analytics session after the base cleanup has run.
            this.OnKillProcess();
        }

        protected virtual void OnApplicationPause(bool paused)
        {
            // The first notification, whatever its value, only sets the flag, because Awake has
            // already sent the opening resume. Later notifications map true to OnPause and false
            // to OnResume.
            if (!_initialized)
            {
                _initialized = true;

                return;
            }

            if (paused)
            {
                this.OnPause();
            }
            else
            {
                this.OnResume();
            }
        }

        protected void Register(string key, string channel)
        {
            if (!_enabled)
            {
                return;
            }

            // Each wrapper builds a new AndroidJavaClass, reads its static "instance" field and
            // invokes the Java method by name with these arguments. The wrappers below follow the
            // same pattern.
            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("register", key, channel);
        }

        protected void OnResume()
        {
            if (!_enabled)
            {
                return;
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("onResume");
        }

        protected void OnPause()
        {
            if (!_enabled)
            {
                return;
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("onPause");
        }

        protected void SetSessionContinueMillis(long interval)
        {
            if (!_enabled)
            {
                return;
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("setSessionContinueMillis", interval);
        }

        protected void OnKillProcess()
        {
            if (!_enabled)
            {
                return;
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("onKillProcess");
        }

        protected void OnProfileSignIn(string id)
        {
            if (!_enabled)
            {
                return;
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("onProfileSignIn", id);
        }

        protected void OnProfileSignIn(string provider, string id)
        {
            if (!_enabled)
            {
                return;
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("onProfileSignIn", provider, id);
        }

        protected void OnProfileSignOff()
        {
            if (!_enabled)
            {
                return;
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("onProfileSignOff");
        }

        protected void OpenActivityDurationTrack(bool enabled)
        {
            if (!_enabled)
            {
                return;
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("openActivityDurationTrack", enabled);
        }

        protected void OnPageStart(string page)
        {
            if (!_enabled)
            {
                return;
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("onPageStart", page);
        }

        protected void OnPageEnd(string page)
        {
            if (!_enabled)
            {
                return;
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("onPageEnd", page);
        }

        protected void EnableEncrypt(bool enabled)
        {
            if (!_enabled)
            {
                return;
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("enableEncrypt", enabled);
        }

        /// <summary>
        /// Bound to the AddAnalyticsEvent command, so senders in the event system can log an event
        /// from its id alone.
        /// </summary>
        [EventCallback(ApplicationCommand.AddAnalyticsEvent)]
        protected void OnEvent(string id)
        {
            if (!_enabled)
            {
                return;
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("onEvent", id);
        }

        /// <summary>
        /// Bound to AddAnalyticsEventWithData. The dictionary must hold an "id" entry that names
        /// the event, and the other entries become its attributes.
        /// </summary>
        [EventCallback(ApplicationCommand.AddAnalyticsEventWithData)]
        protected void OnEvent(IDictionary<string, string> dict)
        {
            if (!_enabled)
            {
                return;
            }

            // A missing id throws only when analytics is enabled, because the disabled check
            // returns first.
            if (!dict.ContainsKey("id"))
            {
                throw new InvalidOperationException("No event key specified");
            }

            string key = dict["id"];
            // The caller's dictionary loses its "id" entry here. For example, {id: share, page:
            // home} is sent as onEvent("share", {page=home}) and leaves {page: home} behind.
            dict.Remove("id");

            // The Java side takes a java.util.HashMap, so each remaining entry is copied into one
            // with put, as string key and string value.
            AndroidJavaObject hashMap = new AndroidJavaObject("java.util.HashMap");
            foreach (KeyValuePair<string, string> keyValue in dict)
            {
                if (keyValue.Key == "id")
                {
                    continue;
                }

                hashMap.Call("put", keyValue.Key, keyValue.Value);
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("onEvent", key, hashMap);
        }

        protected void SetDebugMode(bool enabled)
        {
            if (!_enabled)
            {
                return;
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            analytics.GetStatic<AndroidJavaObject>("instance").Call("setDebugMode", enabled);
        }

        protected void SetBackgroundTask(bool enabled)
        {
            if (!_enabled)
            {
                return;
            }
        }

        [Obsolete]
        protected void OnSocialEvent(AnalyticsPlatform platform, string id)
        {
            if (!_enabled)
            {
                return;
            }

            AndroidJavaClass analytics = new AndroidJavaClass("com.ixvalin.libeyesar.UMeng");
            // The platform enum is sent as its integer value.
            analytics.GetStatic<AndroidJavaObject>("instance").Call("onSocialEvent", (int)platform, id);
        }
    }
}
