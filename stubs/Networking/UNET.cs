// Stand-in for Unity's LAN networking (UNET: UnityEngine.Networking) and the NetworkTransmitter
// component, inside one process. StartHost makes this phone the server with its own player object (the
// player prefab). Other phones are stand-in peers that the host's part connects: each gets a connection
// and a player object on the server, and what that phone would send arrives as commands on that object.
// A method marked [Command], [ClientRpc] or [TargetRpc] runs on the object it is called on. Discovery
// hands received broadcast strings to OnReceivedBroadcast; StartClient reports the connection.
// As UNET's weaver does, a [ClientRpc] or [TargetRpc] call becomes a message that reaches the object
// on the next frame (the host's own client receives it then); Harmony patches those methods for it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine.Events;

namespace UnityEngine.Networking
{
    [AttributeUsage(AttributeTargets.Method)] public class CommandAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class ClientRpcAttribute : Attribute { }
    [AttributeUsage(AttributeTargets.Method)] public class TargetRpcAttribute : Attribute { }

    /// <summary>The weaver's part: RPC calls are queued and delivered at the start of the next frame.</summary>
    internal static class Weaver
    {
        static bool woven;
        static MethodBase releasing;
        static readonly List<(MethodBase method, object target, object[] args)> queue = new List<(MethodBase, object, object[])>();

        internal static void Weave()
        {
            if (woven) return;
            woven = true;
            var harmony = new Harmony("stubs.unet.weaver");
            var prefix = new HarmonyMethod(typeof(Weaver).GetMethod(nameof(Prefix), BindingFlags.Static | BindingFlags.NonPublic));
            var rpcs = AppDomain.CurrentDomain.GetAssemblies().Where(a => !a.IsDynamic).SelectMany(a => a.GetTypes())
                .Where(t => typeof(NetworkBehaviour).IsAssignableFrom(t))
                .SelectMany(t => t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                .Where(m => m.IsDefined(typeof(ClientRpcAttribute)) || m.IsDefined(typeof(TargetRpcAttribute)));
            foreach (var rpc in rpcs) harmony.Patch(rpc, prefix);
            Engine.frameStart += Deliver;
            Engine.resetHooks += queue.Clear;
        }

        static bool Prefix(MethodBase __originalMethod, object __instance, object[] __args)
        {
            if (releasing == __originalMethod)
            {
                releasing = null;
                return true;
            }
            queue.Add((__originalMethod, __instance, (object[])__args.Clone()));
            return false;
        }

        static void Deliver()
        {
            var batch = queue.ToList();
            queue.Clear();
            foreach (var call in batch)
            {
                if (call.target is Object o && o == null) continue;
                releasing = call.method;
                Engine.Safe(() =>
                {
                    try
                    {
                        call.method.Invoke(call.target, call.args);
                    }
                    catch (TargetInvocationException e)
                    {
                        System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                    }
                });
            }
        }
    }

    public class NetworkConnection
    {
        public int connectionId;
        public string address;
        internal GameObject player;
    }

    public class NetworkClient
    {
        public NetworkConnection connection { get; internal set; }
    }

    public static class NetworkServer
    {
        internal static readonly List<NetworkConnection> list = new List<NetworkConnection>();

        public static List<NetworkConnection> connections => list;
        public static bool active { get; internal set; }
    }

    public class NetworkBehaviour : MonoBehaviour
    {
        public bool isLocalPlayer { get; internal set; }
        public NetworkConnection connectionToClient { get; internal set; }
    }

    public class NetworkManager : MonoBehaviour
    {
        public static NetworkManager singleton;

        public string networkAddress = "localhost";
        public bool isNetworkActive;

        /// <summary>Phones in one game, this one included (inspector value).</summary>
        public int maxConnections = 4;

        /// <summary>The player object spawned for each connection (inspector value).</summary>
        public GameObject playerPrefab;

        NetworkClient client;

        public virtual NetworkClient StartHost()
        {
            singleton = this;
            isNetworkActive = true;
            NetworkServer.active = true;
            NetworkServer.list.Clear();
            var local = new NetworkConnection { connectionId = 0, address = "localClient" };
            NetworkServer.list.Add(local);
            OnServerConnect(local);
            Spawn(local, true);
            client = new NetworkClient { connection = local };
            OnClientConnect(local);
            Debug.Log("[lan] hosting at " + networkAddress);
            return client;
        }

        public NetworkClient StartClient()
        {
            singleton = this;
            isNetworkActive = true;
            client = new NetworkClient { connection = new NetworkConnection { connectionId = 0, address = networkAddress } };
            Debug.Log("[lan] connecting to " + networkAddress);
            StartCoroutine(ReportConnection(client.connection));
            return client;
        }

        IEnumerator ReportConnection(NetworkConnection conn)
        {
            yield return null;
            if (isNetworkActive && client != null && client.connection == conn)
            {
                Debug.Log("[lan] connected to " + conn.address);
                OnClientConnect(conn);
            }
        }

        public void StopClient()
        {
            isNetworkActive = false;
            client = null;
            Debug.Log("[lan] client stopped");
        }

        public void StopHost()
        {
            foreach (var conn in NetworkServer.list.ToList())
                if (conn.player != null) Destroy(conn.player);
            NetworkServer.list.Clear();
            NetworkServer.active = false;
            isNetworkActive = false;
            client = null;
            Debug.Log("[lan] host stopped");
        }

        /// <summary>Host's part: a stand-in peer phone joins this host; returns its connection.</summary>
        public NetworkConnection ConnectPeer(string address)
        {
            if (!NetworkServer.active)
            {
                Debug.Log("[lan] " + address + " finds no game hosted");
                return null;
            }
            if (NetworkServer.list.Count >= maxConnections)
            {
                Debug.Log("[lan] " + address + " refused: the game is full");
                return null;
            }
            int id = 1;
            while (NetworkServer.list.Any(c => c.connectionId == id)) id++;
            var conn = new NetworkConnection { connectionId = id, address = address };
            NetworkServer.list.Add(conn);
            OnServerConnect(conn);
            Spawn(conn, false);
            return conn;
        }

        /// <summary>Host's part: a stand-in peer phone leaves.</summary>
        public void DisconnectPeer(NetworkConnection conn)
        {
            if (!NetworkServer.list.Remove(conn)) return;
            if (conn.player != null) Destroy(conn.player);
            OnServerDisconnect(conn);
        }

        void Spawn(NetworkConnection conn, bool local)
        {
            Weaver.Weave();
            GameObject player = Instantiate(playerPrefab, (Transform)null);
            foreach (var b in player.components.OfType<NetworkBehaviour>())
            {
                b.isLocalPlayer = local;
                b.connectionToClient = conn;
            }
            conn.player = player;
        }

        public virtual void OnServerConnect(NetworkConnection conn) { }
        public virtual void OnServerDisconnect(NetworkConnection conn) { }
        public virtual void OnClientConnect(NetworkConnection conn) { }
        public virtual void OnClientDisconnect(NetworkConnection conn) { }
    }

    public class NetworkDiscovery : MonoBehaviour
    {
        public string broadcastData { get; set; } = "HELLO";
        public bool isClient { get; private set; }

        public bool Initialize() => true;

        public bool StartAsServer()
        {
            Debug.Log("[lan] broadcasting " + broadcastData);
            return true;
        }

        public bool StartAsClient()
        {
            isClient = true;
            Debug.Log("[lan] listening for broadcasts");
            return true;
        }

        public void StopBroadcast()
        {
            isClient = false;
        }

        public virtual void OnReceivedBroadcast(string fromAddress, string data) { }
    }
}

/// <summary>Sends a byte array in fragments; the receiving side (every client's copy of this object,
/// which on the host is this object) gets a fragment event per piece and a completion event.</summary>
public class NetworkTransmitter : UnityEngine.Networking.NetworkBehaviour
{
    public const int FragmentSize = 16;

    public event UnityAction<int, byte[]> OnDataCompletelyReceived;
    public event UnityAction<int, byte[]> OnDataFragmentReceived;

    public IEnumerator SendBytesToClientsRoutine(int transmissionId, byte[] data)
    {
        for (int i = 0; i < data.Length; i += FragmentSize)
        {
            byte[] fragment = data.Skip(i).Take(FragmentSize).ToArray();
            OnDataFragmentReceived?.Invoke(transmissionId, fragment);
            yield return null;
        }
        OnDataCompletelyReceived?.Invoke(transmissionId, data);
    }
}
