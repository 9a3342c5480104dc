// The start: builds the scene, runs the splash screen, then reads the player's commands from
// standard input, one a line (see README.md).
using System;
using UnityEngine;

public static class Program
{
    public static void Main(string[] args)
    {
        int seed = Array.IndexOf(args, "--seed");
        if (seed >= 0 && seed + 1 < args.Length) UnityEngine.Random.InitState(int.Parse(args[seed + 1]));
        Scene.Build();
        Engine.Run(3f);
        Player.Show();
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            if (!Player.Run(line)) break;
        }
    }
}
