// The host example: does the engine's part of starting the game (the engine is not here).
// It builds the scene's root objects in code, runs the start-up hooks, then the frame loop.
using System;
using System.Globalization;
using UnityEngine;
using UnityEngine.SceneManagement;
using L = UnityEngine.RuntimeInitializeLoadType;

static class Program
{
    static int Main(string[] args)
    {
        int at = Array.IndexOf(args, "--seconds");
        float seconds = at >= 0 ? float.Parse(args[at + 1], CultureInfo.InvariantCulture) : 0;
        Console.CancelKeyPress += (s, e) => { e.Cancel = true; Application.Quit(); };
        StandInLoop.RealTime = true;
        StandInLoop.RunInitializers(L.SubsystemRegistration, L.AfterAssembliesLoaded, L.BeforeSplashScreen, L.BeforeSceneLoad);
        SceneManager.SceneBuilder = name => MainScene.Build();
        StandInLoop.LoadScene(MainScene.Build);
        StandInLoop.RunInitializers(L.AfterSceneLoad);
        StandInLoop.Run(seconds);
        StandInLoop.Quit();
        Debug.Log("Stopped: GameState " + GameManager.instance.thisGameState + ", language " + LocalizationManager.Instance.CurrentLang + ", title screen " +
                  (TitleCanvas.instance && TitleCanvas.instance.gameObject.activeInHierarchy ? "shown" : "hidden") +
                  (UnityEngine.Object.FindObjectOfType<StoryCanvas>() ? ", story shown" : ""));
        return 0;
    }
}
