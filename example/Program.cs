// The example: plays the part of BepInEx and of the game for the plug-in, in the game's order.
// dotnet run --project example -- BODY [--id ID] [--training N] [--load FILE] [--save FILE] [--host PORT | --join PORT] [FORM=LEVEL:EXP ...]
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using DbzProperSave;
using NS_KingModUtilities;
using ProperSave;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

// One message id serves both the client's join request and the host's answer. The host registers
// its handler on this id, and the client sends on it and listens for the reply.
const short JoinMessageId = 28530;
// With the invariant culture, the EXP values in FORM=LEVEL:EXP are parsed with a dot as the
// decimal separator, and printed numbers use one too.
CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
var options = new Dictionary<string, string>();
var forms = new List<string>();
string bodyName = null;
for (int index = 0; index < args.Length; ++index)
{
    // An argument starting with "--" takes the next argument as its value, but only if one
    // follows. The first other argument is the body, and later ones are forms. For example, "Body
    // --id 7 SSJ1=2:50" gives body "Body", id "7" and forms ["SSJ1=2:50"].
    if (args[index].StartsWith("--") && index + 1 < args.Length)
        options[args[index]] = args[++index];
    else if (bodyName == null)
        bodyName = args[index];
    else
        forms.Add(args[index]);
}
// Without a body name the program prints its usage and exits with code 2.
if (bodyName == null)
{
    Console.Error.WriteLine("usage: BODY [--id ID] [--training N] [--load FILE] [--save FILE] [--host PORT | --join PORT] [FORM=LEVEL:EXP ...]");
    return 2;
}
string Option(string name) => options.TryGetValue(name, out var value) ? value : null;
string id = Option("--id") ?? "1";
int training = int.Parse(Option("--training") ?? "0");

// BepInEx adds the plug-in to its game object.
var plugin = new GameObject("BepInEx_Manager").AddComponent<Plugin>();
// The King mods fill the bank.
TransformationBank.AddRuntimeTransformation(new MainTransformationState("SSJ1"));
TransformationBank.AddRuntimeTransformation(new MainTransformationState("SSJ2"));
// Unlike the two forms before it, Kaioken is added as a plain runtime form, not a main form.
TransformationBank.AddRuntimeTransformation(new RuntimeTransformationState("Kaioken"));
// The local player.
var local = Players.NewUser(id, true, null);
// ProperSave starts loading.
if (Option("--load") is string load)
    Loading.Begin(SaveFile.Read(load));
// A client joins the host, which answers with its run's id.
uint runId = 1;
NetworkClient client = null;
// A joining client gets the host's run netId before starting its own run, so both runs carry the
// same id.
if (Option("--join") is string joinPort)
{
    client = new NetworkClient();
    NetworkManager.singleton = new GameObject("NetworkManager").AddComponent<NetworkManager>();
    NetworkManager.singleton.client = client;
    uint? answer = null;
    // The handler only records the answer. Messages are handled inside Time.PlayFrame, so the
    // answer can only arrive while frames are played below.
    client.RegisterHandler(JoinMessageId, message => answer = message.ReadMessage<JoinMessage>().netId);
    // One stopwatch bounds both waits: connect retries stop after 10 seconds, and the answer wait
    // stops 20 seconds after the first connect attempt.
    var waited = Stopwatch.StartNew();
    while (true)
    {
        try
        {
            // A SocketException within the first 10 seconds is retried every 100 ms. After that
            // the filter fails and the exception leaves the program.
            client.Connect("127.0.0.1", int.Parse(joinPort));
            break;
        }
        catch (SocketException) when (waited.Elapsed.TotalSeconds < 10)
        {
            Thread.Sleep(100);
        }
    }
    client.Send(JoinMessageId, new JoinMessage { id = id, body = bodyName, training = (uint)training });
    while (answer == null && waited.Elapsed.TotalSeconds < 20)
        Frame(true);
    // If no answer arrives within the time limit, the program exits with code 1.
    if (answer == null)
    {
        Console.Error.WriteLine("The host did not answer.");
        return 1;
    }
    runId = answer.Value;
}
else
    NetworkServer.Listen(0);
// On a host, each join creates a remote user with its connection and spawns its master with the
// sent body and training. It then answers with Run.instance's netId.
NetworkServer.RegisterHandler(JoinMessageId, message =>
{
    var join = message.ReadMessage<JoinMessage>();
    Players.Spawn(Players.NewUser(join.id, false, message.conn), join.body, (int)join.training);
    message.conn.Send(JoinMessageId, new JoinMessage { netId = Run.instance.netId.Value });
});
// The run starts and the local master spawns with its forms.
var run = Run.Begin(runId);
// The local master is spawned after Run.Begin has raised onRunStartGlobal.
var master = Players.Spawn(local, bodyName, training);
foreach (var form in forms)
{
    // "SSJ1=2:50" splits into ["SSJ1", "2", "50"], giving level 2 and exp 50. The next-level
    // requirement then becomes 100 * (2 + 1) = 300.
    var parts = form.Split('=', ':');
    var values = TransformationBank.GetRuntimeTransformationState(TransformationBank.FindRuntimeTransformationIndex(parts[0])).RuntimeValues;
    values.SetCurrentLevel(int.Parse(parts[1]));
    values.SetCurrentExp(float.Parse(parts[2]));
    values.HasBeenUsed = values.IsAvailable = true;
    values.CalculateExpReqForNextLevel();
}
// Loading ends; a host now listens.
Loading.End();
if (Option("--host") is string hostPort)
    NetworkServer.Listen(int.Parse(hostPort));
// The game plays its frames.
var played = Stopwatch.StartNew();
// A client plays 60 networked frames, then disconnects. A host plays until 60 seconds pass, or
// until it has had a connection and none is still connected. Without networking, 20 frames are
// played.
if (client != null)
{
    for (int frame = 0; frame < 60; ++frame)
        Frame(true);
    client.Disconnect();
}
else if (Option("--host") != null)
{
    while (played.Elapsed.TotalSeconds < 60 && (NetworkServer.connections.Count == 0 || NetworkServer.connections.Any(connection => connection.isConnected)))
        Frame(true);
}
else
{
    // These frames do not sleep, so 20 frames add 2 seconds to unscaledTime at once.
    for (int frame = 0; frame < 20; ++frame)
        Frame(false);
}
// ProperSave saves.
if (Option("--save") is string save)
    SaveFile.Write(save);
// The local player's state.
for (int index = 0; index < TransformationBank.GetRuntimeTransformationsCount(); ++index)
{
    var state = TransformationBank.GetRuntimeTransformationState(index);
    var values = state.RuntimeValues;
    // Only forms at level 1 or higher are printed.
    if (values.GetCurrentLevel() >= 1)
        Console.WriteLine($"form {state.GetName()} level {values.GetCurrentLevel()} exp {values.GetCurrentExp()} next {values.ExpReqForNextLevel} used {values.HasBeenUsed} available {values.IsAvailable}");
}
// If the master has no stored value, the training count is printed as 0.
Console.WriteLine($"training {master.GetComponent<CustomDataHandler>().Get("TrainingWeight_TrainingValue", 0)} buff {BonusStatHandler.GetForBody(master.GetBody()).trainingDamageBonus} ki-regen-bonus {KiHandler.BonusKiRegen}");
// The run ends and the plug-in is destroyed.
UnityEngine.Object.Destroy(run.gameObject);
// Destroying the run's object raises onRunDestroyGlobal before the plug-in's object is destroyed.
UnityEngine.Object.Destroy(plugin.gameObject);
return 0;

// Each frame adds 0.1 s to the game clock. Networked frames also sleep 20 ms of real time so that
// socket traffic can arrive between frames.
static void Frame(bool networked)
{
    Time.PlayFrame(0.1f);
    if (networked)
        Thread.Sleep(20);
}

/// <summary>What the game does for each player: its NetworkUser, and its master spawned with its body.</summary>
public static class Players
{
    public static NetworkUser NewUser(string id, bool isLocal, NetworkConnection connection)
    {
        var user = new GameObject("NetworkUser").AddComponent<NetworkUser>();
        // A numeric id fills value, and any other id fills strValue. For example, "1" gives value
        // 1, while "abc" gives strValue "abc".
        user.id = ulong.TryParse(id, out var steamId) ? new NetworkUserId { value = steamId } : new NetworkUserId { strValue = id };
        user.isLocalPlayer = isLocal;
        user.connectionToClient = connection;
        return user;
    }

    /// <summary>
    /// Stores the training count in the master's data, spawns a body named after the body argument,
    /// gives that body a BonusStatHandler and links the master to the user.
    /// </summary>
    public static CharacterMaster Spawn(NetworkUser user, string body, int training)
    {
        var master = new GameObject("CharacterMaster").AddComponent<CharacterMaster>();
        master.bodyPrefab = new GameObject(body);
        master.gameObject.AddComponent<CustomDataHandler>().SetIntValue("TrainingWeight_TrainingValue", training);
        master.SpawnBody().gameObject.AddComponent<BonusStatHandler>();
        return user.master = master;
    }
}

/// <summary>A client's join, and the host's answer with its run's id.</summary>
sealed class JoinMessage : MessageBase
{
    public string id;
    public string body;
    public uint training;
    public uint netId;

    /// <summary>
    /// Deserialize reads the fields in this same order. All four fields are always sent, so unused
    /// ones travel as null or 0.
    /// </summary>
    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(id);
        writer.Write(body);
        writer.Write(training);
        writer.Write(netId);
    }

    public override void Deserialize(NetworkReader reader)
    {
        id = reader.ReadString();
        body = reader.ReadString();
        training = reader.ReadUInt32();
        netId = reader.ReadUInt32();
    }
}
