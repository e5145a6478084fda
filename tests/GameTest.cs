using System;
using System.IO;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

// Each test starts the game afresh through the host, with its own PlayerPrefs file, and fails on any script error.
public abstract class GameTest : IDisposable
{
    protected readonly StringWriter output = new StringWriter();
    /// <summary>
    /// The real console is kept here so Dispose can restore it; until then the game's console lines
    /// go to output.
    /// </summary>
    readonly TextWriter console = Console.Out;

    protected GameTest()
    {
        // Each test gets a new file, so no saved value leaks from one test into the next.
        PlayerPrefs.path = Path.Combine(Path.GetTempPath(), "conga-test-" + Guid.NewGuid().ToString("N"));
        // A fixed seed makes random picks, such as the AI competitor and crate costumes, repeat
        // from run to run.
        UnityEngine.Random.InitState(7);
        Console.SetOut(output);
        Host.Start();
    }

    /// <summary>Runs the start's commands, unpaced.</summary>
    protected void Do(params string[] commands)
    {
        foreach (var command in commands) Host.Run(command);
    }

    protected static string Screen => Host.Show();

    /// <summary>Starts the game again on the same PlayerPrefs file, as a second run does.</summary>
    protected void Restart() => Host.Start();

    public void Dispose()
    {
        Console.SetOut(console);
        File.Delete(PlayerPrefs.path);
        // Script errors are checked last, so the console and the file are restored even when this
        // assert fails.
        Assert.Empty(Engine.errors);
    }
}
