// Stand-in for Everyplay (screen recording SDK, static API): Initialize reports ready, StartRecording/StopRecording
// record the session's length on the player loop's time and write the recording as an MP4 file (header only: no frames
// are captured) under Application.temporaryCachePath/everyplay/, with the started/stopped events.
using System;
using System.IO;
using UnityEngine;
using UnityStub;

public partial class Everyplay : MonoBehaviour
{
    public delegate void ReadyForRecordingDelegate(bool enabled);
    public delegate void RecordingStartedDelegate();
    public delegate void RecordingStoppedDelegate();

    public static event ReadyForRecordingDelegate ReadyForRecording;
    public static event RecordingStartedDelegate RecordingStarted;
    public static event RecordingStoppedDelegate RecordingStopped;

    private static bool s_Recording;
    private static float s_Start;
    private static int s_Count;

    /// <summary>The file of the last finished recording (null before the first).</summary>
    public static string LastRecordingPath { get; private set; }
    public static bool LowMemoryDevice { get; private set; }
    public static int MotionFactor { get; private set; } = 1;
    public static int TargetFPS { get; private set; } = 30;

    public static bool IsSupported() => true;

    public static void Initialize()
    {
        PluginState.Check();
        ReadyForRecording?.Invoke(true);
    }

    public static void SetLowMemoryDevice(bool state) => LowMemoryDevice = state;

    public static void SetMotionFactor(int factor) => MotionFactor = factor;

    public static void SetTargetFPS(int fps) => TargetFPS = fps;

    public static bool IsRecording()
    {
        PluginState.Check();
        return s_Recording;
    }

    public static void StartRecording()
    {
        if (IsRecording()) return;
        s_Recording = true;
        s_Start = Time.time;
        RecordingStarted?.Invoke();
    }

    public static void StopRecording()
    {
        if (!IsRecording()) return;
        s_Recording = false;
        string path = Path.Combine(Application.temporaryCachePath, "everyplay",
            string.Format("recording-{0:yyyyMMdd-HHmmss}-{1}.mp4", DateTime.Now, ++s_Count));
        MediaFile.WriteHeader(path, Time.time - s_Start, Screen.width, Screen.height);
        LastRecordingPath = path;
        RecordingStopped?.Invoke();
    }

    internal static void Reset()
    {
        s_Recording = false;
        LastRecordingPath = null;
        ReadyForRecording = null;
        RecordingStarted = null;
        RecordingStopped = null;
    }
}
