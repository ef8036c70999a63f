// The start: does Unity's part — loads the scene, runs the player loop and reads the user's actions from standard
// input (see README.md for the lines it takes).
public static class Program
{
    public static void Main(string[] args)
    {
        UnityStub.PluginState.Init();
        AppScene.Build();
        UnityStub.Player.Run();
    }
}
