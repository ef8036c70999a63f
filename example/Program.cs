// The start: does Unity's part (creates the scene, runs the player loop, reads the user's actions).
public static class Program
{
    public static void Main(string[] args)
    {
    }
}
