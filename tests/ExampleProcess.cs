// Runs the example as a user does, each game in a process of its own, in a folder of its own.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Xunit;

public sealed class ExampleProcess
{
    /// <summary>
    /// Save keys under ModdedData: the solo key holds one snapshot as JSON text, and the players
    /// key holds a JSON array of Key/Value entries, also as text.
    /// </summary>
    public const string SoloKey = "local.dbz.propersavecompat.v1";
    public const string PlayersKey = "local.dbz.propersavecompat.players.v1";

    /// <summary>
    /// Each instance gets a fresh temporary folder, and every game it starts runs with that folder
    /// as its working directory, so relative save names such as "a.json" land there and nowhere
    /// else.
    /// </summary>
    public readonly string Folder = Directory.CreateTempSubdirectory("dbz").FullName;

    public Task<string> Start(string arguments)
    {
        var process = Process.Start(new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll") + " " + arguments)
        {
            WorkingDirectory = Folder,
            RedirectStandardOutput = true,
            RedirectStandardError = true
        });
        // Standard error is drained asynchronously while standard output is read to the end, so a
        // full pipe cannot stall the game before it exits.
        return Task.Run(() =>
        {
            var error = process.StandardError.ReadToEndAsync();
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // A non-zero exit code fails the test, with both streams as the message.
            Assert.True(process.ExitCode == 0, output + error.Result);
            return output;
        });
    }

    public string Play(string arguments) => Start(arguments).Result;

    /// <summary>Plays a host and, once it has started, a client that joins it.</summary>
    public (string host, string client) Host(string hostArguments, string clientArguments)
    {
        var host = Start(hostArguments);
        // The only handshake is this half-second pause, which gives the host time to start
        // listening before the client connects.
        Thread.Sleep(500);
        string client = Play(clientArguments);
        return (host.Result, client);
    }

    public JObject Save(string file) => (JObject)JObject.Parse(File.ReadAllText(Path.Combine(Folder, file)))["ModdedData"];

    /// <summary>
    /// Entries are keyed by player id, such as "steam:2:0" for a client started with --id 2, and
    /// each value is that player's snapshot object.
    /// </summary>
    public Dictionary<string, JObject> Players(string file)
        => JArray.Parse((string)Save(file)[PlayersKey]).ToDictionary(entry => (string)entry["Key"], entry => (JObject)entry["Value"]);

    /// <summary>
    /// Writes a minimal save that holds a single modded key, whose value is the given text stored
    /// as a JSON string.
    /// </summary>
    public void WriteSave(string file, string key, string snapshots)
        => File.WriteAllText(Path.Combine(Folder, file), new JObject { ["ModdedData"] = new JObject { [key] = snapshots } }.ToString());
}
