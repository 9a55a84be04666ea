using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts the game through the example's scenes, as the start command does.</summary>
public abstract class GameTest : IDisposable
{
    protected readonly string DataFolder = Path.Combine(Path.GetTempPath(), "racing-test-" + Guid.NewGuid().ToString("N"));

    protected GameTest()
    {
        Debug.Out = TextWriter.Null;
    }

    /// <summary>Starts (or restarts) the game on the same save folder and runs it to the Home screen.</summary>
    protected void StartToHome()
    {
        Game.Start(DataFolder);
        EngineHost.Run(10);
        Assert.Equal(UIManager.UIScreen.HomeScreen, Game.Screen);
    }

    protected string Run(string command) => Game.Command(command);

    public void Dispose()
    {
        EngineHost.Reset();
        try { Directory.Delete(DataFolder, true); } catch (IOException) { }
    }
}

public class StartTests : GameTest
{
    [Fact]
    public void LoadingScreenLeadsToHomeWithTemporaryName()
    {
        Game.Start(DataFolder);
        EngineHost.Run(1);
        var shown = Game.Show();
        Assert.Contains("%", shown);
        Assert.Equal(UIManager.UIScreen.None, Game.Screen);

        EngineHost.Run(9);
        Assert.Equal(UIManager.UIScreen.HomeScreen, Game.Screen);
        string name = PlayerPreferencesManager.Instance.Prefs.Settings.PlayerName;
        Assert.StartsWith("Player", name);
        Assert.Equal(0, EngineHost.ExceptionCount);
    }
}
