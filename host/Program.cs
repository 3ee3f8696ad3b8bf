using System;

/// <summary>
/// The start: plays Unity's part for the game's scripts (boots the frame loop, loads scenes, feeds input).
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Console.Error.WriteLine("host: the game does not compile yet");
        return 1;
    }
}
