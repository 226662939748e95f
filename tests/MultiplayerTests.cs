/*
 * Plays a host and a client once, in a shared folder, to produce m.json, then checks that file and
 * starts new host-and-client pairs that load it. Each pair uses its own port (47101, 47102, 47103)
 * and writes its own save. Arguments give the survivor first, then flags, then forms as
 * Name=level:experience. The tests expect a returning client with the same survivor to get back
 * its saved forms and training, and a client with another survivor to get nothing while the host
 * keeps that client's saved entry unchanged.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using Xunit;

/// <summary>A host and a client that play and save a run, whose save the tests load.</summary>
public sealed class SavedMultiplayerRun
{
    public readonly ExampleProcess Game = new ExampleProcess();
    public readonly string HostOutput;

    /// <summary>
    /// The client joins with --id 2 and --training 4, which the tests below find saved under
    /// "steam:2:0"; the host is saved under "steam:1:0".
    /// </summary>
    public SavedMultiplayerRun()
        => HostOutput = Game.Host("CommandoBody --host 47101 --save m.json SSJ1=1:0", "HuntressBody --join 47101 --id 2 --training 4 SSJ2=3:7 Kaioken=2:1").host;
}

public class MultiplayerTests : IClassFixture<SavedMultiplayerRun>
{
    private readonly SavedMultiplayerRun saved;

    public MultiplayerTests(SavedMultiplayerRun saved) => this.saved = saved;

    /// <summary>
    /// Rebuilds each form as the argument text, so SSJ2 at level 3 with experience 7 gives
    /// "SSJ2=3:7", joined with spaces in array order.
    /// </summary>
    private static string Forms(JObject snapshot)
    {
        var forms = new List<string>();
        foreach (var form in snapshot["forms"])
            forms.Add(form["name"] + "=" + form["level"] + ":" + form["experience"]);
        return string.Join(" ", forms);
    }

    private static void AssertSavedClient(JObject client)
    {
        Assert.Equal("HuntressBody", (string)client["body"]);
        Assert.Equal(4, (int)client["training"]);
        Assert.Equal("SSJ2=3:7 Kaioken=2:1", Forms(client));
    }

    [Fact]
    public void HostSavesEveryPlayersProgress()
    {
        Assert.Contains("Saved DBZ progress for 2 player(s).", saved.HostOutput);
        var players = saved.Game.Players("m.json");
        Assert.Equal("CommandoBody", (string)players["steam:1:0"]["body"]);
        Assert.Equal("SSJ1=1:0", Forms(players["steam:1:0"]));
        AssertSavedClient(players["steam:2:0"]);
    }

    [Fact]
    public void JoiningClientRestoresItsSavedProgressAndTheHostSavesItsLiveProgress()
    {
        var (host, client) = saved.Game.Host("CommandoBody --host 47102 --load m.json --save m2.json", "HuntressBody --join 47102 --id 2 SSJ1=1:0");
        Assert.Contains("Restored 1 of 1 mastery entries.", host);
        Assert.Contains("form SSJ1 level 1", host);
        // The client restores its two saved forms, while its own SSJ1 from the command line stays;
        // the live entry in m2.json lists SSJ1 first, then the restored forms.
        Assert.Contains("Restored 2 of 2 mastery entries.", client);
        Assert.Contains("Restored Training Weight progress 4.", client);
        Assert.Contains("form SSJ2 level 3 exp 7", client);
        Assert.Contains("form Kaioken level 2 exp 1", client);
        // Training 4 with buff 10 matches the 2.5 per point that SoloTests shows for training 3
        // with buff 7.5.
        Assert.Contains("training 4 buff 10", client);
        var live = saved.Game.Players("m2.json")["steam:2:0"];
        Assert.Equal("SSJ1=1:0 SSJ2=3:7 Kaioken=2:1", Forms(live));
        Assert.Equal(4, (int)live["training"]);
    }

    [Fact]
    public void ClientWithAnotherSurvivorGetsNoRestoreAndTheHostKeepsTheSavedEntry()
    {
        var (_, client) = saved.Game.Host("CommandoBody --host 47103 --load m.json --save m3.json", "CommandoBody --join 47103 --id 2");
        Assert.DoesNotContain("Restored", client);
        // With a different survivor, the client prints neither a restore message nor the mismatch
        // message.
        Assert.DoesNotContain("survivor differs", client);
        Assert.Contains("training 0 buff 0", client);
        // Since this client's survivor differs, the host is expected to write the saved Huntress
        // entry from m.json into m3.json unchanged.
        AssertSavedClient(saved.Game.Players("m3.json")["steam:2:0"]);
    }
}
