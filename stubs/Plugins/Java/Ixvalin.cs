// Stand-in for the app's own Android plugin classes reached through JNI: com.ixvalin.broadcast.IxvalinReceiver (a
// broadcast receiver that hands intents to a Unity proxy's onReceive), IxvalinIntent (the category constant),
// com.ixvalin.util.Logger (native log lines → standard output), com.ixvalin.libeyesar.StatusBar and the analytics
// bridge com.ixvalin.libeyesar.UMeng (events appended to <STUB_DATA>/analytics/umeng.log).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using android.content;

namespace com.ixvalin.broadcast
{
    public class IxvalinIntent
    {
        /// <summary>The category the Unity side puts on the intents it broadcasts to the native side.</summary>
        public static readonly string CATEGORY_IXVALIN_DEFAULT = "com.ixvalin.intent.category.IXVALIN_DEFAULT";
    }

    /// <summary>
    /// Registers itself with the context. Its filter takes intents without categories (sent by the native side), so
    /// the Unity side's own broadcasts (category CATEGORY_IXVALIN_DEFAULT) do not come back. Each intent is handed to
    /// the proxy's onReceive(action) or onReceive(action, data) with the "data" extra (string, int, float or bool).
    /// </summary>
    public class IxvalinReceiver : BroadcastReceiver
    {
        private readonly UnityEngine.AndroidJavaProxy _proxy;

        public IxvalinReceiver(Context context, UnityEngine.AndroidJavaProxy proxy)
        {
            _proxy = proxy;
            context.registerReceiver(this);
        }

        internal override bool Matches(Intent intent) => intent.Action != null && intent.Categories.Count == 0;

        public override void onReceive(Context context, Intent intent)
        {
            if (intent.Extras.TryGetValue("data", out object data) && data != null)
                _proxy.Invoke("onReceive", new[] { intent.Action, data });
            else
                _proxy.Invoke("onReceive", new object[] { intent.Action });
        }
    }
}

namespace com.ixvalin.util
{
    public class Logger
    {
        public static void logError(string message) => Console.Out.WriteLine("[native] E/Unity: " + message);

        public static void logWarning(string message) => Console.Out.WriteLine("[native] W/Unity: " + message);
    }
}

namespace com.ixvalin.libeyesar
{
    public class StatusBar
    {
        /// <summary>Whether Android's status bar is shown over the app.</summary>
        public static bool Visible { get; private set; } = true;

        public static void hide() => Visible = false;

        public static void show() => Visible = true;

        internal static void Reset() => Visible = true;
    }

    /// <summary>The analytics bridge: keeps the session state and appends each reported item to the analytics log.</summary>
    public class UMeng
    {
        private static UMeng s_Instance;

        public static UMeng instance
        {
            get
            {
                UnityStub.PluginState.Check();
                return s_Instance ??= new UMeng();
            }
        }

        public static string LogPath => Path.Combine(UnityStub.Settings.Data, "analytics", "umeng.log");

        public string AppKey { get; private set; }
        public string Channel { get; private set; }
        public bool InSession { get; private set; }
        public string ProfileId { get; private set; }
        public bool DebugMode { get; private set; }
        public bool Encrypt { get; private set; }
        public bool ActivityDurationTrack { get; private set; } = true;
        public long SessionContinueMillis { get; private set; } = 30000;

        public void register(string key, string channel) { AppKey = key; Channel = channel; Write("register", key, channel); }
        public void onResume() { InSession = true; Write("resume"); }
        public void onPause() { InSession = false; Write("pause"); }
        public void setSessionContinueMillis(long interval) => SessionContinueMillis = interval;
        public void onKillProcess() { InSession = false; Write("kill"); }
        public void onProfileSignIn(string id) => onProfileSignIn("_adhoc", id);
        public void onProfileSignIn(string provider, string id) { ProfileId = id; Write("signin", provider, id); }
        public void onProfileSignOff() { ProfileId = null; Write("signoff"); }
        public void openActivityDurationTrack(bool enabled) => ActivityDurationTrack = enabled;
        public void onPageStart(string page) => Write("page-start", page);
        public void onPageEnd(string page) => Write("page-end", page);
        public void enableEncrypt(bool enabled) => Encrypt = enabled;
        public void onEvent(string id) => Write("event", id);
        public void onEvent(string id, java.util.HashMap map) => Write("event", id, map.ToString());
        public void setDebugMode(bool enabled) => DebugMode = enabled;
        public void onSocialEvent(int platform, string id) => Write("social", platform.ToString(), id);

        private void Write(string kind, params string[] args)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(LogPath));
            File.AppendAllText(LogPath, string.Join("\t", new[] { DateTime.Now.ToString("s"), AppKey ?? "-", kind }.Concat(args)) + "\n");
        }

        internal static void Reset() => s_Instance = null;
    }
}

namespace UnityStub.JavaSide
{
    internal static class JavaState
    {
        /// <summary>Registers each Java class stand-in under its Java name ('$' for a nested class).</summary>
        internal static void Register()
        {
            foreach (System.Type t in new[]
            {
                typeof(com.unity3d.player.UnityPlayer), typeof(android.content.Intent), typeof(android.app.Activity),
                typeof(android.graphics.BitmapFactory), typeof(java.util.HashMap),
                typeof(com.ixvalin.broadcast.IxvalinReceiver), typeof(com.ixvalin.broadcast.IxvalinIntent),
                typeof(com.ixvalin.util.Logger), typeof(com.ixvalin.libeyesar.StatusBar), typeof(com.ixvalin.libeyesar.UMeng),
                typeof(com.tencent.mm.sdk.openapi.WXAPIFactory), typeof(com.tencent.mm.sdk.modelmsg.WXMediaMessage),
                typeof(com.tencent.mm.sdk.modelmsg.SendMessageToWX.Req), typeof(com.tencent.mm.sdk.modelmsg.WXTextObject),
                typeof(com.tencent.mm.sdk.modelmsg.WXImageObject), typeof(com.tencent.mm.sdk.modelmsg.WXWebpageObject),
                typeof(com.tencent.mm.sdk.modelmsg.WXVideoObject), typeof(com.sina.weibo.sdk.api.share.WeiboShareSDK),
                typeof(com.sina.weibo.sdk.api.share.SendMultiMessageToWeiboRequest), typeof(com.sina.weibo.sdk.api.WeiboMultiMessage),
                typeof(com.sina.weibo.sdk.api.TextObject), typeof(com.sina.weibo.sdk.api.ImageObject)
            })
                Java.RegisterStatic(t.FullName.Replace('+', '$'), t);
            InputDevice.Register("broadcast", android.content.Context.BroadcastLine,
                "broadcast <action> [data]: an Android broadcast to the app's receiver (\"action with spaces\"; data true/false, a number or text)");
        }

        internal static void Reset()
        {
            com.unity3d.player.UnityPlayer.Reset();
            com.ixvalin.libeyesar.StatusBar.Reset();
            com.ixvalin.libeyesar.UMeng.Reset();
        }
    }
}
