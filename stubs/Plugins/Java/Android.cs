// Stand-in for the Android Java classes the app reaches through JNI: Unity's com.unity3d.player.UnityPlayer
// (currentActivity), the activity (context, broadcasts to registered receivers, the input line `broadcast`,
// startActivity), android.content.Intent, android.graphics.Bitmap/BitmapFactory and java.util.HashMap. Namespaces and
// names are the Java ones, so the JNI bridge finds a class by its Java name ('$' for nested classes).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace com.unity3d.player
{
    public class UnityPlayer
    {
        private static android.app.Activity s_Activity;

        public static android.app.Activity currentActivity
        {
            get
            {
                UnityStub.PluginState.Check();
                return s_Activity ??= new android.app.Activity();
            }
        }

        /// <summary>
        /// The activity and its receivers live as long as the process (the app registers its receiver once a
        /// process); a reset clears what the activity recorded.
        /// </summary>
        internal static void Reset()
        {
            if (s_Activity == null) return;
            s_Activity.Broadcasts.Clear();
            s_Activity.StartedActivities.Clear();
        }
    }
}

namespace android.content
{
    /// <summary>A receiver registered with the activity; <see cref="Matches"/> is its intent filter.</summary>
    public abstract class BroadcastReceiver
    {
        public abstract void onReceive(Context context, Intent intent);

        internal abstract bool Matches(Intent intent);
    }

    public class Context
    {
        private readonly List<BroadcastReceiver> _receivers = new List<BroadcastReceiver>();

        /// <summary>Every intent broadcast so far, in order (stand-in: what other Android apps/components would see).</summary>
        public List<Intent> Broadcasts { get; } = new List<Intent>();

        public string getPackageName() => UnityEngine.Application.bundleIdentifier;

        public void registerReceiver(BroadcastReceiver receiver)
        {
            if (!_receivers.Contains(receiver)) _receivers.Add(receiver);
        }

        /// <summary>Delivers the intent to each registered receiver whose filter matches it.</summary>
        public void sendBroadcast(Intent intent)
        {
            Broadcasts.Add(intent);
            foreach (BroadcastReceiver r in _receivers.ToArray())
                if (r.Matches(intent)) r.onReceive(this, intent);
        }

        /// <summary>
        /// The input line "broadcast &lt;action&gt; [data]" (an action with spaces in quotes): another app broadcasts an
        /// intent without categories to the activity's receivers; its "data" extra is a bool for true/false, an int
        /// for a whole number, a float for another number, else the text.
        /// </summary>
        internal static void BroadcastLine(string args)
        {
            bool quoted = args.StartsWith("\"");
            int end = quoted ? args.IndexOf('"', 1) : args.IndexOf(' ');
            string action = end < 0 ? (quoted ? "" : args) : args.Substring(quoted ? 1 : 0, end - (quoted ? 1 : 0));
            string data = end < 0 ? "" : args.Substring(end + 1).Trim();
            if (action.Length == 0)
                throw new UnityStub.InputDevice.InputException("usage: broadcast <action> [data]");
            Intent intent = new Intent(action);
            var c = System.Globalization.CultureInfo.InvariantCulture;
            if (data.Length > 1 && data.StartsWith("\"") && data.EndsWith("\"")) intent.putExtra("data", data.Substring(1, data.Length - 2));
            else if (bool.TryParse(data, out bool b)) intent.putExtra("data", b);
            else if (int.TryParse(data, System.Globalization.NumberStyles.Integer, c, out int i)) intent.putExtra("data", i);
            else if (float.TryParse(data, System.Globalization.NumberStyles.Float, c, out float f)) intent.putExtra("data", f);
            else if (data.Length > 0) intent.putExtra("data", data);
            com.unity3d.player.UnityPlayer.currentActivity.sendBroadcast(intent);
        }
    }

    public class Intent
    {
        public static readonly string ACTION_SEND = "android.intent.action.SEND";
        public static readonly string ACTION_CHOOSER = "android.intent.action.CHOOSER";
        public static readonly string EXTRA_SUBJECT = "android.intent.extra.SUBJECT";
        public static readonly string EXTRA_TEXT = "android.intent.extra.TEXT";
        public static readonly string EXTRA_INTENT = "android.intent.extra.INTENT";
        public static readonly string EXTRA_TITLE = "android.intent.extra.TITLE";
        public static readonly int FLAG_ACTIVITY_NEW_TASK = 0x10000000;

        public Intent() { }

        public Intent(string action)
        {
            Action = action;
        }

        public string Action { get; private set; }
        public string Type { get; private set; }
        public int Flags { get; private set; }
        public HashSet<string> Categories { get; } = new HashSet<string>();
        public Dictionary<string, object> Extras { get; } = new Dictionary<string, object>();

        public Intent setAction(string action) { Action = action; return this; }
        public string getAction() => Action;
        public Intent setType(string type) { Type = type; return this; }
        public Intent setFlags(int flags) { Flags = flags; return this; }
        public Intent addCategory(string category) { Categories.Add(category); return this; }
        public Intent putExtra(string name, string value) { Extras[name] = value; return this; }
        public Intent putExtra(string name, int value) { Extras[name] = value; return this; }
        public Intent putExtra(string name, float value) { Extras[name] = value; return this; }
        public Intent putExtra(string name, bool value) { Extras[name] = value; return this; }
        public Intent putExtra(string name, Intent value) { Extras[name] = value; return this; }
        public Intent putExtra(string name, object value) { Extras[name] = value; return this; }

        public static Intent createChooser(Intent target, string title) =>
            new Intent(ACTION_CHOOSER).putExtra(EXTRA_INTENT, target).putExtra(EXTRA_TITLE, title);
    }
}

namespace android.app
{
    /// <summary>Unity's player activity.</summary>
    public class Activity : android.content.Context
    {
        /// <summary>Activities started from this one (stand-in: the share sheet and other apps opened).</summary>
        public List<android.content.Intent> StartedActivities { get; } = new List<android.content.Intent>();

        /// <summary>The activity's label; without one Android shows the package name.</summary>
        public string getTitle() => getPackageName();

        /// <summary>
        /// Starts an activity. A text share (ACTION_SEND, also inside a chooser) goes to the app the user picks: the
        /// stand-in's outbox.
        /// </summary>
        public void startActivity(android.content.Intent intent)
        {
            StartedActivities.Add(intent);
            android.content.Intent send = intent.Action == android.content.Intent.ACTION_CHOOSER
                ? intent.Extras.GetValueOrDefault(android.content.Intent.EXTRA_INTENT) as android.content.Intent : intent;
            if (send?.Action == android.content.Intent.ACTION_SEND)
                UnityStub.Outbox.Write("share", null, send.Extras.Where(e => !(e.Value is android.content.Intent))
                    .Select(e => (e.Key, Convert.ToString(e.Value, System.Globalization.CultureInfo.InvariantCulture))).Append(("type", send.Type)));
        }
    }
}

namespace android.graphics
{
    /// <summary>A decoded picture: the encoded bytes it came from (no pixels are decoded).</summary>
    public class Bitmap
    {
        internal Bitmap(byte[] data)
        {
            Data = data;
        }

        internal byte[] Data { get; }
    }

    public class BitmapFactory
    {
        public static Bitmap decodeByteArray(byte[] data, int offset, int length) =>
            data == null || length <= 0 ? null : new Bitmap(data.Skip(offset).Take(length).ToArray());
    }
}

namespace java.util
{
    public class HashMap
    {
        internal readonly Dictionary<object, object> Map = new Dictionary<object, object>();

        public object put(object key, object value)
        {
            Map.TryGetValue(key, out object old);
            Map[key] = value;
            return old;
        }

        public override string ToString() => "{" + string.Join(", ", Map.Select(p => p.Key + "=" + p.Value)) + "}";
    }
}

namespace UnityStub
{
    /// <summary>
    /// The share outbox: messages handed to the chat apps (WeChat, Weibo) and the share sheet are written to
    /// <c>&lt;STUB_DATA&gt;/outbox/</c>: one text file per message (key: value lines) plus its image as a .jpg file.
    /// </summary>
    public static class Outbox
    {
        private static int s_Count;

        public static string Folder => Path.Combine(Settings.Data, "outbox");

        /// <summary>Writes one message; answers the path of its text file.</summary>
        internal static string Write(string app, byte[] image, IEnumerable<(string Key, string Value)> fields)
        {
            Directory.CreateDirectory(Folder);
            string name = string.Format("{0}-{1:yyyyMMdd-HHmmss-fff}-{2}", app, DateTime.Now, ++s_Count);
            var lines = fields.Where(f => f.Value != null).Select(f => f.Key + ": " + f.Value.Replace("\n", "\\n")).ToList();
            if (image != null)
            {
                File.WriteAllBytes(Path.Combine(Folder, name + ".jpg"), image);
                lines.Add("image: " + name + ".jpg");
            }
            string path = Path.Combine(Folder, name + ".txt");
            File.WriteAllLines(path, lines);
            UnityEngine.Debug.Log(app + " message written to " + path);
            return path;
        }
    }
}
