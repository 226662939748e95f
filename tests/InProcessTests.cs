/*
 * Drives the host's plug-in inside the test process, so tests can act between its steps. Load
 * writes a save and hands it to Loading.Begin, a Run is begun, players are spawned and Loading.End
 * is called. Frames then advances game time so that work driven by frames runs. Dispose destroys
 * the users, the run and the plug-in's object after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DbzProperSave;
using NS_KingModUtilities;
using ProperSave;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;
using Xunit;

/// <summary>Plays the host's part in this process, where the tests reach between its steps.</summary>
public sealed class InProcessTests : IDisposable
{
    /// <summary>
    /// In these tests the same id carries the client's uploads and the host's answers.
    /// </summary>
    private const short ProgressMessageId = 28531;
    private readonly ExampleProcess files = new ExampleProcess();
    private readonly Plugin plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
    private readonly NetworkUser local = Players.NewUser("1", true, null);

    public void Dispose()
    {
        foreach (var user in NetworkUser.readOnlyInstancesList.ToList())
            UnityEngine.Object.Destroy(user);
        if (Run.instance)
            UnityEngine.Object.Destroy(Run.instance.gameObject);
        UnityEngine.Object.Destroy(plugin.gameObject);
    }

    private void Load(string key, string snapshots)
    {
        files.WriteSave("s.json", key, snapshots);
        // Listen(0) makes this process the host without opening a port; the second test opens a
        // real port later.
        NetworkServer.Listen(0);
        Loading.Begin(SaveFile.Read(Path.Combine(files.Folder, "s.json")));
    }

    private static void Frames(int count, Func<bool> until = null)
    {
        // The until check runs before each frame, so the loop stops after count frames or as soon
        // as until returns true, whichever comes first.
        for (int frame = 0; frame < count && (until == null || !until()); ++frame)
        {
            Time.PlayFrame(0.1f);
            // The pause gives the receive threads time to queue incoming data between frames.
            Thread.Sleep(20);
        }
    }

    private static int Training(CharacterMaster master) => master.GetComponent<CustomDataHandler>().Get("TrainingWeight_TrainingValue", 0);

    [Fact]
    public void EndingTheRunDropsTheQueuedRestoreAndDestroyingThePluginUnhooksSaves()
    {
        Load(ExampleProcess.SoloKey, "{\"body\":\"CommandoBody\",\"training\":3,\"forms\":[]}");
        // A first run is begun and destroyed at once, before a second run begins, so the save's
        // training 3 is expected never to reach the master spawned below.
        UnityEngine.Object.Destroy(Run.Begin(1).gameObject);
        Run.Begin(1);
        var master = Players.Spawn(local, "CommandoBody", 0);
        Loading.End();
        Frames(3);
        Assert.Equal(0, Training(master));

        master.GetComponent<CustomDataHandler>().SetIntValue("TrainingWeight_TrainingValue", 2);
        // Once the plug-in's object is destroyed, a save written afterwards is expected to hold no
        // modded key at all, even though training was just set to 2.
        UnityEngine.Object.Destroy(plugin.gameObject);
        SaveFile.Write(Path.Combine(files.Folder, "after.json"));
        Assert.Empty(files.Save("after.json"));
    }

    [Fact]
    public void HostAnswersOnlyUploadsForItsRunAndNoneOnceThePluginIsDestroyed()
    {
        // The save holds an entry only for "steam:2:0", the remote user created below; the local
        // user is "1".
        Load(ExampleProcess.PlayersKey, "[{\"Key\":\"steam:2:0\",\"Value\":{\"body\":\"HuntressBody\",\"training\":4,\"forms\":[]}}]");
        Run.Begin(7);
        Players.Spawn(local, "CommandoBody", 0);
        Loading.End();
        NetworkServer.Listen(47110);
        var client = new NetworkClient();
        int answers = 0;
        client.RegisterHandler(ProgressMessageId, message => ++answers);
        client.Connect("127.0.0.1", 47110);
        // Waits for up to 200 frames, until the server has accepted the client's connection, so
        // that Last() below is that client.
        Frames(200, () => NetworkServer.connections.Count > 0);
        var remote = Players.Spawn(Players.NewUser("2", false, NetworkServer.connections.Last()), "HuntressBody", 0);

        // Run id 8 does not match the run begun with 7, so no answer is expected and the remote's
        // training stays 0.
        client.Send(ProgressMessageId, new Plugin.ProgressMessage { runId = 8, payload = "{}" });
        Frames(10);
        Assert.Equal(0, answers);
        Assert.Equal(0, Training(remote));

        // With the matching run id, exactly one answer is expected, and the remote gets training 4
        // from the save.
        client.Send(ProgressMessageId, new Plugin.ProgressMessage { runId = 7, payload = "{}" });
        Frames(200, () => answers > 0);
        Assert.Equal(1, answers);
        Assert.Equal(4, Training(remote));

        UnityEngine.Object.Destroy(plugin.gameObject);
        // After the plug-in is destroyed, a third upload gets no answer, so the count stays 1.
        client.Send(ProgressMessageId, new Plugin.ProgressMessage { runId = 7, payload = "{}" });
        Frames(10);
        Assert.Equal(1, answers);
        client.Disconnect();
    }
}
