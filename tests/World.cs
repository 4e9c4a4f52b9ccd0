using System;
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from the program's own scene (Play's MainScene) and the Resources shipped under 001_Relics/Resources, on a fresh data folder.</summary>
public abstract class World : IDisposable
{
    protected readonly string dataPath = Path.Combine(Path.GetTempPath(), "relics-test-" + Guid.NewGuid().ToString("N"));

    protected World()
    {
        StandInLoop.Clear();
        Resources.Clear();
        StandInLoop.RealTime = false;
        UnityEngine.Random.InitState(1);
        Application.persistentDataPath = dataPath;
    }

    public void Dispose()
    {
        StandInLoop.Clear();
        try { Directory.Delete(dataPath, true); } catch (IOException) { }
    }

    /// <summary>
    /// The program's start on a save the test writes (a returning player's unless save says otherwise): the start-up
    /// hooks, the scene MainScene builds, then a few frames.
    /// </summary>
    protected void Start(Action<GameFile> save = null, int frames = 2)
    {
        var file = new GameFile { showStory = true };
        save?.Invoke(file);
        Directory.CreateDirectory(dataPath);
        File.WriteAllText(Path.Combine(dataPath, "save3.json"), JsonUtility.ToJson(file));
        StandInLoop.RunInitializers(RuntimeInitializeLoadType.SubsystemRegistration);
        SceneManager.SceneBuilder = name => MainScene.Build();
        StandInLoop.LoadScene(MainScene.Build);
        Frames(frames);
    }

    protected static void Frames(int n) { for (int i = 0; i < n; i++) StandInLoop.Step(); }

    /// <summary>Frames run until done, at most frames of them.</summary>
    protected static void Until(Func<bool> done, int frames = 3000) { for (int i = 0; i < frames && !done(); i++) Frames(1); Assert.True(done()); }

    /// <summary>A key or mouse button pressed for one frame.</summary>
    protected static void Press(KeyCode key) { Input.Press(key); Frames(1); Input.Release(key); }
}
