using System.Diagnostics;
using UnityEngine;

/// <summary>
/// Runs the player loop inside the test process, for the parts that no host command reaches; the
/// web stand-in and a data folder are set up first, with a main camera as the scene has one.
/// </summary>
static class Engine
{
    static Engine()
    {
        Environment.SetEnvironmentVariable("WEB_STANDIN", Host.WebBase);
        Environment.SetEnvironmentVariable("APP_DATA_DIR", Host.NewDataDir());
        new GameObject("Camera", typeof(Camera)).tag = "MainCamera";
    }

    /// <summary>Sets the engine up, before a test makes its objects.</summary>
    public static void Start() { }

    public static void Run(float seconds)
    {
        for (float t = 0; t < seconds; t += 1 / 30f) PlayerLoop.Frame(1 / 30f);
    }

    /// <summary>Runs frames until the condition holds, at most for a few seconds of real time.</summary>
    public static void RunUntil(Func<bool> condition, double seconds = 10)
    {
        var clock = Stopwatch.StartNew();
        while (!condition() && clock.Elapsed.TotalSeconds < seconds)
        {
            PlayerLoop.Frame(1 / 30f);
            Thread.Sleep(2);
        }
        Assert.True(condition());
    }
}
