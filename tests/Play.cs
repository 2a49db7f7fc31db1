using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Starts the program as the start does, at the main menu, with PlayerPrefs in a file of the test's own.
public abstract class Play : IDisposable
{
    protected readonly string prefsPath = Path.Combine(Path.GetTempPath(), "prefs-" + Guid.NewGuid() + ".json");

    protected Play()
    {
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", prefsPath);
        Scenes.Register();
        Host.Start("MainMenu");
    }

    public void Dispose()
    {
        Host.Quit();
        File.Delete(prefsPath);
    }

    protected static void NewGame()
    {
        Assert.Null(Host.Click("НОВАЯ ИГРА"));
        Host.Wait(41f);
    }

    protected static Vector3 Position(string name) => GameObject.Find(name).transform.position;
}
