using System;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Builds the example's scene in a fresh data folder and drives it with the example's commands,
/// reading what the game printed.</summary>
public abstract class GameTest : IDisposable
{
    readonly StringWriter output = new StringWriter();
    readonly TextWriter console = Console.Out;
    protected readonly string dataFolder = Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Application.persistentDataPath = dataFolder;
        Console.SetOut(output);
        Start();
    }

    /// <summary>Starts the game as the example does: a fresh scene, then the splash screen's time.</summary>
    protected void Start()
    {
        Engine.Reset();
        foreach (var field in typeof(ARGameManager).Assembly.GetTypes().Select(t => t.GetField("instance", BindingFlags.Static | BindingFlags.Public)).Where(f => f != null))
            field.SetValue(null, null);
        Player.Reset();
        Scene.Build();
        Engine.Run(3f);
    }

    /// <summary>Runs the commands and returns what was printed meanwhile.</summary>
    protected string Run(params string[] commands)
    {
        output.GetStringBuilder().Clear();
        foreach (string command in commands) Player.Run(command);
        return output.ToString();
    }

    protected string Screen() => Run("show");

    /// <summary>What was printed since the last Run.</summary>
    protected string Printed => output.ToString();

    public void Dispose()
    {
        Console.SetOut(console);
        Assert.Empty(Engine.exceptions);
        if (Directory.Exists(dataFolder)) Directory.Delete(dataFolder, true);
    }
}

/// <summary>A single-player game set up as a player does it: the mode, the floor, the clock, tile 6 and START.</summary>
public abstract class PlayTest : GameTest
{
    protected static ARGameManager Game => ARGameManager.instance;

    protected void PlaceClock(int mode)
    {
        Run("tap ContinueButton", "wait 3", "tap StartButton", "wait 1");
        for (int i = 0; i < mode; i++) Run("swipe left");
        PlaceOnFloor();
    }

    /// <summary>From mode selection: PLAY, find the floor, place the clock and confirm the instruction.</summary>
    protected void PlaceOnFloor() => Run("tap PlayButton", "wait 1", "tap OkButton", "wait 2", "tap OkButton", "tap PlaceButton", "wait 3", "tap OkButton");

    protected void StartGame(int mode)
    {
        PlaceClock(mode);
        Run("walk 6", "tap TapButton", "wait 4");
    }

    /// <summary>Runs to the number shown (picking it up first in PICK KWIK).</summary>
    protected string Hit()
    {
        string digit = Game.nextDigit;
        if (Game.ARGameMode == ARGameManager.GameMode.PICK_QUICK) Run("walk center");
        return Run("walk " + digit);
    }

    protected static void Unlock(int best = 25)
    {
        foreach (string key in new[] { "speedRunHighScore", "pickQuickHighScore", "defuseRunHighScore", "tickTockHighScore", "turningDialHighScore" })
            PlayerPrefs.SetInt(key, best);
        PlayerPrefs.SetFloat("restoreTimeMinDuration", 30);
        PlayerPrefs.SetString("ShowInstructionPanel", "False");
    }
}
