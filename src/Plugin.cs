/*
 * Saves each player's transformation mastery and Training Weight count into ProperSave data, and
 * puts them back when a save is loaded. When a save is written, Gather builds one Snapshot per
 * player: the local player's comes from live transformation state, and other players' come from
 * the progress their clients uploaded. When a save is loaded, QueueRestore parses the data,
 * StartRun hands the host its own entry, and LateUpdate calls TryRestore each frame until both
 * mastery and training are applied. In multiplayer, clients upload progress to the host every half
 * second. The host replies to a client whose saved entry is still waiting by sending that entry,
 * and the client confirms it was applied through the restored flag.
 */
using BepInEx;
using ProperSave;
using NS_KingItems;
using NS_KingModUtilities;
using RoR2;
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Json;
using System.Text;
using UnityEngine;
using UnityEngine.Networking;

namespace DbzProperSave
{
    /// <summary>
    /// BepInEx loads this plugin only after these three plugins, each at least at the given
    /// version.
    /// </summary>
    [BepInDependency("com.Kingpinush.KingModUtilities", "1.9.5")]
    [BepInDependency("com.Kingpinush.KingItems", "1.5.2")]
    [BepInDependency("com.KingEnderBrine.ProperSave", "3.1.4")]
    [BepInPlugin(PluginId, "DBZ ProperSave Compatibility", "1.1.0")]
    public sealed class Plugin : BaseUnityPlugin
    {
        /// <summary>
        /// Used as the prefix of both save keys.
        /// </summary>
        private const string PluginId = "local.dbz.propersavecompat";
        /// <summary>
        /// Holds a single Snapshot. It is written only when the local user is the only NetworkUser,
        /// and is read back as the fallback for the host's own progress.
        /// </summary>
        private const string SaveKey = PluginId + ".v1";
        /// <summary>
        /// Holds a dictionary of Snapshots keyed by PlayerKey, covering every player who has
        /// progress.
        /// </summary>
        private const string MultiplayerKey = PluginId + ".players.v1";
        /// <summary>
        /// Both directions use this one id: client uploads to the host, and host restore replies to
        /// the client.
        /// </summary>
        private const short ProgressMessageId = 28531;
        /// <summary>
        /// Longer payloads make ProgressMessage.Deserialize throw, and both receive handlers catch
        /// that.
        /// </summary>
        private const int MaxPayloadLength = 12000;
        /// <summary>
        /// Key under which CustomDataHandler stores the Training Weight count.
        /// </summary>
        private const string TrainingKey = "TrainingWeight_TrainingValue";
        /// <summary>
        /// The client that currently has ReceiveFromHost registered. UpdateNetworkHandlers swaps it
        /// whenever NetworkManager's client changes.
        /// </summary>
        private NetworkClient registeredClient;
        private bool serverRegistered;
        /// <summary>
        /// Set once a client accepts a restore from the host for this run, so later repeats of it
        /// are ignored.
        /// </summary>
        private bool receivedRestore;
        /// <summary>
        /// Sent with every upload. After it turns true, the host stops resending the saved entry
        /// and starts storing this client's uploads.
        /// </summary>
        private bool restoreAcknowledged;
        /// <summary>
        /// Unscaled time before which LateUpdate sends no further upload.
        /// </summary>
        private float nextUpload;

        /// <summary>
        /// Mastery state of one transformation. Only forms at level 1 or higher are captured.
        /// </summary>
        [DataContract]
        private sealed class Form
        {
            [DataMember]
            public string name;
            [DataMember]
            public int level;
            [DataMember]
            public float experience;
            [DataMember]
            public bool used;
            [DataMember]
            public bool available;
        }

        /// <summary>
        /// One player's saved progress. body is the bodyPrefab name, and a restore proceeds only
        /// when it matches the current body exactly.
        /// </summary>
        [DataContract]
        private sealed class Snapshot
        {
            [DataMember]
            public string body;
            [DataMember]
            public int training;
            [DataMember]
            public List<Form> forms = new List<Form>();
        }

        /// <summary>
        /// runId carries the Run's netId so that messages from another run are dropped. payload is
        /// a JSON Snapshot.
        /// </summary>
        public sealed class ProgressMessage : MessageBase
        {
            public uint runId;
            public bool restored;
            public string payload;

            /// <summary>
            /// The write order must match the read order in Deserialize.
            /// </summary>
            public override void Serialize(NetworkWriter writer)
            {
                writer.Write(runId);
                writer.Write(restored);
                writer.Write(payload);
            }

            /// <summary>
            /// Throws on a null or oversized payload. The callers of ReadMessage catch the
            /// exception and drop the message.
            /// </summary>
            public override void Deserialize(NetworkReader reader)
            {
                runId = reader.ReadUInt32();
                restored = reader.ReadBoolean();
                payload = reader.ReadString();
                if (payload == null || payload.Length > MaxPayloadLength)
                    throw new InvalidDataException("Invalid DBZ progress payload length.");
            }
        }

        private MethodInfo recalculateExperience;
        private MethodInfo applyTrainingBuffs;
        /// <summary>
        /// The snapshot waiting to be applied to the local player. It belongs to restoringRun.
        /// </summary>
        private Snapshot pending;
        private Run restoringRun;
        /// <summary>
        /// Mastery and training are tracked separately because each can wait for different game
        /// objects. A half that is already done is not applied a second time.
        /// </summary>
        private bool masteryRestored;
        private bool trainingRestored;
        /// <summary>
        /// True only after Awake has attached the event handlers, so OnDestroy detaches only what
        /// was attached.
        /// </summary>
        private bool subscribed;

        /// <summary>
        /// Looks up two King mod methods by reflection. If either is missing, it logs an error and
        /// returns before any save or run event is subscribed.
        /// </summary>
        private void Awake()
        {
            // Parameterless instance method, public or not, that recalculates a form's experience
            // requirement after its level changes.
            recalculateExperience = typeof(RuntimeTransformationValues).GetMethod("CalculateExpReqForNextLevel",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            // Static non-public method taking the stat handler and a training count. It is used to
            // reapply Training Weight buffs.
            applyTrainingBuffs = typeof(TrainingWeight).GetMethod("UpdateTrainingBuffs",
                BindingFlags.Static | BindingFlags.NonPublic, null, new[] { typeof(BonusStatHandler), typeof(int) }, null);
            if (recalculateExperience == null || applyTrainingBuffs == null)
            {
                Logger.LogError("The installed King mods do not have the expected mastery and Training Weight methods.");
                return;
            }

            SaveFile.OnGatherSaveData += Gather;
            Loading.OnLoadingStarted += QueueRestore;
            Run.onRunStartGlobal += StartRun;
            Run.onRunDestroyGlobal += EndRun;
            subscribed = true;
            Logger.LogInfo("Registered ProperSave support for DBZ runs.");
        }

        private void OnDestroy()
        {
            if (!subscribed)
                return;
            SaveFile.OnGatherSaveData -= Gather;
            Loading.OnLoadingStarted -= QueueRestore;
            Run.onRunStartGlobal -= StartRun;
            Run.onRunDestroyGlobal -= EndRun;
            if (registeredClient != null)
                registeredClient.UnregisterHandler(ProgressMessageId);
            // The server handler is removed only while the server is still active.
            if (serverRegistered && NetworkServer.active)
                NetworkServer.UnregisterHandler(ProgressMessageId);
        }

        /// <summary>
        /// Host side: the latest valid upload for each player in the current run. Gather reuses its
        /// forms only when the body still matches.
        /// </summary>
        private readonly Dictionary<string, Snapshot> remoteProgress = new Dictionary<string, Snapshot>();
        /// <summary>
        /// Saved entries not yet handed to their players. The host's own entry is moved out in
        /// StartRun, and a client's entry is removed once that client acknowledges it.
        /// </summary>
        private readonly Dictionary<string, Snapshot> remoteRestore = new Dictionary<string, Snapshot>();

        /// <summary>
        /// Returns null unless there is exactly one local player. With zero local players, or
        /// several on one machine, nothing local is captured or restored.
        /// </summary>
        private static NetworkUser LocalPlayer()
        {
            var users = NetworkUser.readOnlyLocalPlayersList;
            return users.Count == 1 ? users[0] : null;
        }

        /// <summary>
        /// The prefix depends on whether the string id is empty. For example, an empty strValue
        /// with value 42 and subId 0 gives the numeric-id prefix followed by "42:0".
        /// </summary>
        private static string PlayerKey(NetworkUser user)
        {
            var id = user.id;
            string platform = string.IsNullOrEmpty(id.strValue) ? "steam:" + id.value : "egs:" + id.strValue;
            return platform + ":" + id.subId;
        }

        private static CharacterMaster LocalMaster()
        {
            var user = LocalPlayer();
            return user ? user.master : null;
        }

        /// <summary>
        /// Players without a master or body prefab are skipped. A remote player whose saved entry
        /// is still waiting keeps that entry unchanged, so a save made before the client applies it
        /// does not lose it. Other remote players get their training from the host's
        /// CustomDataHandler and their forms from their last upload.
        /// </summary>
        private void Gather(Dictionary<string, object> data)
        {
            var snapshots = new Dictionary<string, Snapshot>();
            var local = LocalPlayer();
            foreach (var user in NetworkUser.readOnlyInstancesList)
            {
                var master = user.master;
                if (!master || !master.bodyPrefab)
                    continue;
                string key = PlayerKey(user);
                Snapshot snapshot;
                if (user == local)
                {
                    snapshot = CaptureLocal(master, true);
                }
                else if (remoteRestore.TryGetValue(key, out snapshot))
                {
                    snapshots[key] = snapshot;
                    continue;
                }
                else
                {
                    // previous stays null when this player has not uploaded yet. Its forms are
                    // discarded if the player has since switched body.
                    remoteProgress.TryGetValue(key, out var previous);
                    var trainingComponent = master.GetComponent<CustomDataHandler>();
                    snapshot = new Snapshot
                    {
                        body = master.bodyPrefab.name,
                        training = trainingComponent ? trainingComponent.Get(TrainingKey, 0) : 0,
                        forms = previous != null && previous.body == master.bodyPrefab.name ? previous.forms : new List<Form>()
                    };
                }
                // Players with no forms and no training are left out of the save.
                if (snapshot.forms.Count != 0 || snapshot.training > 0)
                    snapshots[key] = snapshot;
            }
            // When no one has progress, no keys are added at all.
            if (snapshots.Count == 0)
                return;
            data[MultiplayerKey] = Serialize(snapshots);
            if (NetworkUser.readOnlyInstancesList.Count == 1 && local && snapshots.ContainsKey(PlayerKey(local)))
                data[SaveKey] = Serialize(snapshots[PlayerKey(local)]);
            Logger.LogInfo("Saved DBZ progress for " + snapshots.Count + " player(s).");
        }

        /// <summary>
        /// While a matching restore for the current run is still unapplied, returns the pending
        /// values instead of the live ones, so a save made during loading records the saved
        /// progress rather than a fresh state. Uploads pass includeTraining false.
        /// </summary>
        private Snapshot CaptureLocal(CharacterMaster master, bool includeTraining)
        {
            var snapshot = new Snapshot();
            snapshot.body = master.bodyPrefab.name;
            // Example: with pending for the same body and the current run, mastery not yet
            // restored and training restored, the forms come from pending and training comes from
            // the component.
            bool restoring = pending != null && restoringRun == Run.instance && pending.body == snapshot.body;
            var component = master.GetComponent<CustomDataHandler>();
            snapshot.training = includeTraining ? (restoring && !trainingRestored
                ? pending.training : (component ? component.Get(TrainingKey, 0) : 0)) : 0;
            if (restoring && !masteryRestored)
            {
                snapshot.forms = pending.forms;
            }
            else
            {
                // Walks every runtime transformation and keeps only those at level 1 or higher.
                for (int index = 0; index < TransformationBank.GetRuntimeTransformationsCount(); ++index)
                {
                    var state = TransformationBank.GetRuntimeTransformationState(index);
                    if (state == null || state.RuntimeValues.GetCurrentLevel() < 1)
                        continue;
                    snapshot.forms.Add(new Form
                    {
                        name = state.GetName(),
                        level = state.RuntimeValues.GetCurrentLevel(),
                        experience = state.RuntimeValues.GetCurrentExp(),
                        used = state.RuntimeValues.HasBeenUsed,
                        available = state.RuntimeValues.IsAvailable
                    });
                }
            }
            return snapshot;
        }

        /// <summary>
        /// Clears any previous restore first, so one load never inherits another load's pending
        /// data. Invalid entries are dropped. If an exception occurs, reading stops and a warning
        /// is logged, but entries already copied into remoteRestore stay.
        /// </summary>
        private void QueueRestore(SaveFile save)
        {
            ClearRestore();
            if (save == null)
                return;
            try
            {
                string remote = save.TryGetModdedData<string>(MultiplayerKey);
                if (!string.IsNullOrEmpty(remote))
                {
                    var snapshots = Deserialize<Dictionary<string, Snapshot>>(remote);
                    foreach (var snapshot in snapshots)
                        if (ValidSnapshot(snapshot.Value))
                            remoteRestore[snapshot.Key] = snapshot.Value;
                }
                // The single-player key fills pending directly. On the host, StartRun may later
                // replace pending with the host's entry from the multiplayer key.
                string legacy = save.TryGetModdedData<string>(SaveKey);
                if (!string.IsNullOrEmpty(legacy))
                    pending = Deserialize<Snapshot>(legacy);
                if (pending != null && !ValidSnapshot(pending))
                    pending = null;
            }
            catch (Exception exception)
            {
                Logger.LogWarning("Couldn't read DBZ progress from this save. " + exception.Message);
            }
        }

        /// <summary>
        /// A snapshot is rejected if body is empty, forms is null, forms holds more than 128
        /// entries, or training is negative. For example, 129 forms fail the check.
        /// </summary>
        private static bool ValidSnapshot(Snapshot snapshot)
            => snapshot != null && !string.IsNullOrEmpty(snapshot.body)
            && snapshot.forms != null && snapshot.forms.Count <= 128
            && snapshot.training >= 0;

        /// <summary>
        /// Resets per-run network state. Queued save data survives only on the host of a run
        /// started while ProperSave is loading; clients receive their data later through
        /// ReceiveFromHost.
        /// </summary>
        private void StartRun(Run run)
        {
            remoteProgress.Clear();
            receivedRestore = false;
            restoreAcknowledged = false;
            nextUpload = 0f;
            if (!NetworkServer.active || !Loading.IsLoading)
            {
                remoteRestore.Clear();
                ClearRestore();
                return;
            }
            var local = LocalPlayer();
            // Takes the host's own entry out of remoteRestore so it is never sent to a client.
            // That entry replaces any pending value taken from the single-player key.
            if (local && remoteRestore.TryGetValue(PlayerKey(local), out var restore))
            {
                pending = restore;
                remoteRestore.Remove(PlayerKey(local));
            }
            // Set even when pending is null. LateUpdate acts only when both pending and
            // restoringRun are set.
            restoringRun = run;
        }

        private void EndRun(Run run)
        {
            ClearRestore();
            remoteRestore.Clear();
            remoteProgress.Clear();
            receivedRestore = false;
            restoreAcknowledged = false;
        }

        /// <summary>
        /// Handlers are refreshed every frame. A restore is attempted only after loading has
        /// finished and while the same run is active. After that, a connected client that is not
        /// the host uploads its progress.
        /// </summary>
        private void LateUpdate()
        {
            UpdateNetworkHandlers();
            if (pending != null && restoringRun && restoringRun == Run.instance && !Loading.IsLoading)
                TryRestore();
            if (NetworkServer.active || registeredClient == null || !registeredClient.isConnected || !Run.instance || Time.unscaledTime < nextUpload)
                return;
            var master = LocalMaster();
            if (!master || !master.bodyPrefab)
                return;
            // Limits uploads to at most two per second of real time.
            nextUpload = Time.unscaledTime + 0.5f;
            // Training is left at 0 because Gather reads a remote player's training from the
            // host's own CustomDataHandler instead.
            registeredClient.Send(ProgressMessageId, new ProgressMessage
            {
                runId = Run.instance.netId.Value,
                restored = restoreAcknowledged,
                payload = Serialize(CaptureLocal(master, false))
            });
        }

        /// <summary>
        /// serverRegistered follows NetworkServer.active each frame, so the handler is registered
        /// again if a server stops and starts again. The client handler follows NetworkManager's
        /// current client.
        /// </summary>
        private void UpdateNetworkHandlers()
        {
            if (NetworkServer.active && !serverRegistered)
                NetworkServer.RegisterHandler(ProgressMessageId, ReceiveFromClient);
            serverRegistered = NetworkServer.active;
            var manager = NetworkManager.singleton;
            var current = manager ? manager.client : null;
            if (current == registeredClient)
                return;
            if (registeredClient != null)
                registeredClient.UnregisterHandler(ProgressMessageId);
            registeredClient = current;
            if (current != null)
                current.RegisterHandler(ProgressMessageId, ReceiveFromHost);
        }

        /// <summary>
        /// Finds the sender as the only non-local NetworkUser on the message's connection. If two
        /// users share that connection, the message is ignored. Messages sent during loading or
        /// tagged for another run are dropped.
        /// </summary>
        private void ReceiveFromClient(NetworkMessage message)
        {
            if (!NetworkServer.active || !Run.instance || Loading.IsLoading)
                return;
            NetworkUser user = null;
            foreach (var candidate in NetworkUser.readOnlyInstancesList)
                if (!candidate.isLocalPlayer && candidate.connectionToClient == message.conn)
                {
                    if (user)
                    {
                        user = null;
                        break;
                    }
                    user = candidate;
                }
            if (!user || !user.master || !user.master.bodyPrefab)
                return;
            try
            {
                var progress = message.ReadMessage<ProgressMessage>();
                if (progress.runId != Run.instance.netId.Value)
                    return;
                string key = PlayerKey(user);
                // Until the client reports restored, every upload is answered with the saved
                // entry. That repeats the reply every half second until the client applies it.
                if (remoteRestore.TryGetValue(key, out var restore) && !progress.restored)
                {
                    if (restore.body != user.master.bodyPrefab.name)
                        return;
                    var trainingComponent = user.master.GetComponent<CustomDataHandler>();
                    // Writes training into the host's copy of the player's data, where Gather
                    // later reads it.
                    if (trainingComponent && trainingComponent.Get(TrainingKey, 0) != restore.training)
                        trainingComponent.SetIntValue(TrainingKey, restore.training);
                    message.conn.Send(ProgressMessageId, new ProgressMessage
                    {
                        runId = progress.runId,
                        payload = Serialize(restore)
                    });
                    return;
                }
                // Stored only when the body matches. Removing the waiting entry here also ends the
                // resends for a client that had one.
                var snapshot = Deserialize<Snapshot>(progress.payload);
                if (ValidSnapshot(snapshot) && snapshot.body == user.master.bodyPrefab.name)
                {
                    remoteRestore.Remove(key);
                    remoteProgress[key] = snapshot;
                }
            }
            catch (Exception exception)
            {
                Logger.LogDebug("Ignored invalid DBZ progress message. " + exception.Message);
            }
        }

        /// <summary>
        /// Client only. The first valid snapshot for the current run is accepted, and
        /// receivedRestore blocks later copies.
        /// </summary>
        private void ReceiveFromHost(NetworkMessage message)
        {
            if (NetworkServer.active || !Run.instance || receivedRestore)
                return;
            try
            {
                var progress = message.ReadMessage<ProgressMessage>();
                if (progress.runId != Run.instance.netId.Value)
                    return;
                var snapshot = Deserialize<Snapshot>(progress.payload);
                if (!ValidSnapshot(snapshot))
                    return;
                // LateUpdate applies this snapshot through TryRestore once loading has finished.
                pending = snapshot;
                restoringRun = Run.instance;
                receivedRestore = true;
            }
            catch (Exception exception)
            {
                Logger.LogDebug("Ignored invalid DBZ restore message. " + exception.Message);
            }
        }

        /// <summary>
        /// Runs each frame until both halves are done. A body mismatch or an exception drops the
        /// whole restore.
        /// </summary>
        private void TryRestore()
        {
            try
            {
                var master = LocalMaster();
                if (!master || !master.bodyPrefab)
                    return;
                if (!string.Equals(pending.body, master.bodyPrefab.name, StringComparison.Ordinal))
                {
                    Logger.LogWarning("The loaded survivor differs from the DBZ progress in the save.");
                    ClearRestore();
                    return;
                }
                if (!masteryRestored)
                    RestoreMastery();
                if (!trainingRestored)
                    RestoreTraining(master);
                if (masteryRestored && trainingRestored)
                {
                    // True only when the snapshot came from the host, so the next upload tells the
                    // host the entry was applied.
                    restoreAcknowledged = receivedRestore;
                    ClearRestore();
                }
            }
            catch (Exception exception)
            {
                Logger.LogError("Couldn't restore DBZ progress. " + exception);
                ClearRestore();
            }
        }

        /// <summary>
        /// An empty form list counts as done at once. An empty transformation bank returns without
        /// setting the flag, so the next frame tries again. Invalid forms and unknown names are
        /// skipped.
        /// </summary>
        private void RestoreMastery()
        {
            if (pending.forms == null || pending.forms.Count == 0)
            {
                masteryRestored = true;
                return;
            }
            if (TransformationBank.GetRuntimeTransformationsCount() == 0)
                return;
            int restored = 0;
            long mainLevels = 0;
            foreach (var form in pending.forms)
            {
                if (form == null || string.IsNullOrEmpty(form.name) || form.level < 1 || form.experience < 0f || float.IsNaN(form.experience) || float.IsInfinity(form.experience))
                    continue;
                int index = TransformationBank.FindRuntimeTransformationIndex(form.name);
                if (index < 0)
                    continue;
                var state = TransformationBank.GetRuntimeTransformationState(index);
                var values = state.RuntimeValues;
                // Only levels gained on main transformations count. For example, saved level 5
                // over a current level of 1 adds 4; a lower saved level adds 0.
                if (state is MainTransformationState)
                    mainLevels += Math.Max(0, form.level - values.GetCurrentLevel());
                values.SetCurrentLevel(form.level);
                values.SetCurrentExp(form.experience);
                values.HasBeenUsed = form.used;
                values.IsAvailable = form.available;
                // Calling the method on a boxed object and writing the box back keeps the
                // recalculated values even if RuntimeTransformationValues is a value type, where a
                // call on a copy would be lost.
                object boxed = values;
                recalculateExperience.Invoke(boxed, null);
                state.RuntimeValues = (RuntimeTransformationValues)boxed;
                ++restored;
            }
            // Called once with the total, including when the total is zero.
            KiHandler.AddBonusKiRegen(mainLevels * MainPlugin.Config_KiRegenGainPerMasteryLevel.Value);
            Logger.LogInfo("Restored " + restored + " of " + pending.forms.Count + " mastery entries.");
            masteryRestored = true;
        }

        /// <summary>
        /// Zero training counts as done. A missing data component, body or stat handler returns
        /// without setting the flag, so the next frame retries.
        /// </summary>
        private void RestoreTraining(CharacterMaster master)
        {
            if (pending.training <= 0)
            {
                trainingRestored = true;
                return;
            }
            var data = master.GetComponent<CustomDataHandler>();
            var body = master.GetBody();
            if (!data || !body)
                return;
            var stats = BonusStatHandler.GetForBody(body);
            if (!stats)
                return;
            // The host always writes the value. A client writes it only when it differs from the
            // saved count.
            if (NetworkServer.active || data.Get(TrainingKey, 0) != pending.training)
                data.SetIntValue(TrainingKey, pending.training);
            applyTrainingBuffs.Invoke(null, new object[] { stats, pending.training });
            trainingRestored = true;
            Logger.LogInfo("Restored Training Weight progress " + pending.training + ".");
        }

        /// <summary>
        /// Leaves remoteRestore and the network flags untouched. StartRun and EndRun clear those
        /// separately.
        /// </summary>
        private void ClearRestore()
        {
            pending = null;
            restoringRun = null;
            masteryRestored = false;
            trainingRestored = false;
        }

        /// <summary>
        /// Produces the UTF-8 JSON used both for save data and for message payloads.
        /// </summary>
        private static string Serialize<T>(T value)
        {
            using (var stream = new MemoryStream())
            {
                new DataContractJsonSerializer(typeof(T)).WriteObject(stream, value);
                return Encoding.UTF8.GetString(stream.ToArray());
            }
        }

        /// <summary>
        /// Throws on malformed JSON. Every caller catches the exception.
        /// </summary>
        private static T Deserialize<T>(string json)
        {
            using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(json)))
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(stream);
        }
    }
}
