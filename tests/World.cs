using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Each test starts from an empty scene and a fresh persistent data folder.</summary>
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

    /// <summary>A scene object with the component, as the scene or a prefab would hold it.</summary>
    protected static T Make<T>(string name = null) where T : Component => new GameObject(name ?? typeof(T).Name).AddComponent<T>();

    protected static void Frames(int n) { for (int i = 0; i < n; i++) StandInLoop.Step(); }
}
