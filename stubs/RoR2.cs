// Stand-in for the game's own classes: the run with its global start and destroy events, the
// players' NetworkUsers, their masters and their bodies. One game per process, as in the game.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2
{
    public class Run : NetworkBehaviour
    {
        public static Run instance { get; private set; }

        public static event Action<Run> onRunStartGlobal;
        public static event Action<Run> onRunDestroyGlobal;

        /// <summary>Starts a run with the host's network id; it ends when its game object is destroyed.</summary>
        public static Run Begin(uint netId)
        {
            var run = new GameObject("Run").AddComponent<Run>();
            run.netId = new NetworkInstanceId(netId);
            instance = run;
            onRunStartGlobal?.Invoke(run);
            return run;
        }

        private void OnDestroy()
        {
            if (instance == this)
                instance = null;
            onRunDestroyGlobal?.Invoke(this);
        }
    }

    public struct NetworkUserId
    {
        public ulong value;
        public string strValue;
        public byte subId;
    }

    public class NetworkUser : NetworkBehaviour
    {
        private static readonly List<NetworkUser> instances = new List<NetworkUser>();

        public static IReadOnlyList<NetworkUser> readOnlyInstancesList => instances;
        public static IReadOnlyList<NetworkUser> readOnlyLocalPlayersList => instances.Where(user => user.isLocalPlayer).ToList();

        public NetworkUserId id;
        public CharacterMaster master;

        private void Awake() => instances.Add(this);
        private void OnDestroy() => instances.Remove(this);
    }

    public class CharacterMaster : MonoBehaviour
    {
        private CharacterBody body;

        public GameObject bodyPrefab;

        public CharacterBody GetBody() => body;

        public CharacterBody SpawnBody() => body = new GameObject(bodyPrefab.name).AddComponent<CharacterBody>();
    }

    public class CharacterBody : MonoBehaviour
    {
    }
}
