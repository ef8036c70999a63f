// The AR part of the scene (namespace IxvaLin): AppLauncher, the Vuforia camera, the command and preference
// buttons with their persistent calls, and the prefab that Resources.Load asks for. Plain data.
using IxvaLin.App;
using UnityEngine;
using UnityEngine.UI;
using UnityStub;

public static partial class AppScene
{
    private static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.SetParent(parent.transform, false);
        return go;
    }

    private static void CommandButton(GameObject parent, string name, Object target, string method, object argument = null)
    {
        Child(parent, name).AddComponent<Button>().onClick.AddPersistentListener(target, method, argument);
    }

    private static void BuildAr()
    {
        GameObject progress = Prefabs.New("ProgressCanvas");
        progress.AddComponent<Canvas>();
        Prefabs.Register("ProgressCanvas", progress);

        GameObject arCamera = new GameObject("ARCamera");
        arCamera.AddComponent<Vuforia.VuforiaBehaviour>();
        Child(arCamera, "Camera").AddComponent<Camera>();
        GameObject mainCamera = new GameObject("Main Camera") { tag = "MainCamera" };
        mainCamera.AddComponent<Camera>();
        mainCamera.AddComponent<ProjectionController>();

        GameObject canvas = new GameObject("ARCanvas");
        canvas.AddComponent<Canvas>();
        GameObject commands = Child(canvas, "Commands");
        UserCommandSender sender = commands.AddComponent<UserCommandSender>();
        CommandButton(commands, "Restart", sender, "RestartApp");
        CommandButton(commands, "AllowUpdate", sender, "AllowUpdate");
        CommandButton(commands, "PauseTrack", sender, "PauseTrack");
        CommandButton(commands, "ResumeTrack", sender, "ResumeTrack");
        CommandButton(commands, "PauseCamera", sender, "PauseCamera");
        CommandButton(commands, "ResumeCamera", sender, "ResumeCamera");
        CommandButton(commands, "FrontCamera", sender, "ToggleCamera", true);
        CommandButton(commands, "BackCamera", sender, "ToggleCamera", false);
        CommandButton(commands, "CloseTarget", sender, "CloseTarget");
        CommandButton(commands, "Favorite", sender, "ToggleCollection", true);
        CommandButton(commands, "TakeShot", sender, "TakeScreenShot");
        CommandButton(commands, "SaveShot", sender, "SaveScreenShot");
        CommandButton(commands, "ShareFriend", sender, "ShareScreenShot", "friend");
        CommandButton(commands, "ShareTimeline", sender, "ShareScreenShot", "timeline");
        CommandButton(commands, "ShareWeibo", sender, "ShareScreenShot", "weibo");

        GameObject shot = Child(canvas, "ScreenShot");
        shot.SetActive(false);
        ScreenShotPanel shotPanel = shot.AddComponent<ScreenShotPanel>();
        Set(shotPanel, "_image", Child(shot, "Image").AddComponent<RawImage>());
        Set(shotPanel, "_hint", Child(shot, "Hint").AddComponent<Animator>());
        shot.SetActive(true);

        GameObject preferences = Child(canvas, "Preferences");
        preferences.SetActive(false);
        PreferencePanel panel = preferences.AddComponent<PreferencePanel>();
        foreach ((string field, string name, string method) in new[]
                 {
                     ("_autoUpdateData", "AutoUpdate", "ToggleAutoUpdateData"), ("_autoDispose", "AutoDispose", "ToggleAutoDisposeLost"),
                     ("_sound", "Sound", "ToggleSound"), ("_helpImprove", "HelpImprove", "ToggleHelpImprove")
                 })
        {
            GameObject toggle = Child(preferences, name);
            toggle.AddComponent<Animator>();
            Toggle t = toggle.AddComponent<Toggle>();
            t.onValueChanged.AddPersistentListener(panel, method);
            Set(panel, field, t);
        }
        CommandButton(preferences, "UpdateData", panel, "UpdateData", true);
        CommandButton(preferences, "CheckData", panel, "CheckDataUpdate");
        CommandButton(preferences, "DeleteCollections", panel, "DeleteCollections");
        preferences.SetActive(true);

        new GameObject("AppLauncher").AddComponent<AppLauncher>();
    }
}
