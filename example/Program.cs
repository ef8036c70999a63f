// The start: does Unity's part — loads the scene, runs the player loop and reads the user's actions from standard
// input (see README.md for the lines it takes). The argument "collections" loads the scene of downloaded collections.
public static class Program
{
    public static void Main(string[] args)
    {
        UnityStub.PluginState.Init();
        if (args.Length > 0 && args[0] == "collections")
            AppScene.BuildCollections();
        else
            AppScene.Build();
        UnityStub.Player.Run();
    }
}
