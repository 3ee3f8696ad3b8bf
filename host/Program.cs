using System;
using UnityEngine;

/// <summary>
/// The start: boots the game to the main menu (or the scene index given as argument), prints it, then
/// runs one command per line of standard input until its end or until the game quits.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        bool quit = false;
        Application.quitting += () => quit = true;
        Host.Boot(args.Length > 0 && int.TryParse(args[0], out int scene) ? scene : 2);
        Console.WriteLine(Host.Execute("show"));
        string line;
        while (!quit && (line = Console.ReadLine()) != null)
        {
            if (Console.IsInputRedirected && line.Trim().Length > 0)
                Console.WriteLine("> " + line.Trim());
            string output;
            try
            {
                output = Host.Execute(line);
            }
            catch (Exception e)
            {
                // As Unity does with an exception thrown by a handler: it is logged, the game goes on.
                output = "[Exception] " + e.GetType().Name + ": " + e.Message;
            }
            if (output.Length > 0)
                Console.WriteLine(output);
        }
        return 0;
    }
}
