// Stand-in for the Unity engine (added by the plugin stand-ins): before the first JNI object is made, the plugin
// stand-ins (stubs/Plugins, assembly "Plugins") are loaded so their Java classes are registered, as the Java classes
// of an Android build are there from the start.
namespace UnityEngine
{
    public partial class AndroidJavaObject
    {
        static AndroidJavaObject()
        {
            System.Type.GetType("UnityStub.PluginState, Plugins")?.GetMethod("Init")?.Invoke(null, null);
        }
    }
}
