using System;
using System.IO;
using UnityEngine;
using Xunit;

// The engine's state is static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts the program afresh through the example, with its own data folder, and reads
/// what it prints.
/// </summary>
public abstract class Game : IDisposable {
    protected readonly string data = Directory.CreateTempSubdirectory().FullName;
    protected readonly StringWriter log = new StringWriter();

    protected Game() {
        Environment.SetEnvironmentVariable("PERSISTENT_DATA_PATH", data);
        Console.SetOut(log);
        Host.Begin();
    }

    public void Dispose() => Directory.Delete(data, true);

    protected static string Run(params string[] commands) {
        foreach (string command in commands) Assert.True(Host.Command(command), command);
        return Host.Screen();
    }

    protected static void StartMain() => Run("wait 3.1");

    protected static T Find<T>(string name) => GameObject.Find(name).GetComponent<T>();

    protected static float Head() => GameObject.Find("Pupu").transform.localEulerAngles.y;

    protected static void RecordAndStop() => Run("click ButtonRecord", "wait 4", "click ButtonRecord");

    protected static void RecordAndSave(string name) {
        RecordAndStop();
        Run("type " + name, "click ButtonSave");
    }
}
