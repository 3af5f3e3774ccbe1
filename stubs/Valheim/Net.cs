// Stand-in for Valheim's network objects: ZDOs and their manager, ZNetView, ZNetScene, the routed
// RPCs with the game's "DestroyZDO" handler, ZPackage and ZNet. One process plays one peer;
// packages meant for other peers are handed to their ZRpc, where the host reads them.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;

public static class StringExtensionMethods
{
    /// <summary>The same number for the same text on every run (FNV-1a over the UTF-16 units).</summary>
    public static int GetStableHashCode(this string str)
    {
        unchecked
        {
            uint hash = 2166136261;
            foreach (char c in str)
            {
                hash = (hash ^ c) * 16777619;
            }
            return (int)hash;
        }
    }
}

public struct ZDOID : IEquatable<ZDOID>
{
    public ZDOID(long userID, uint id) { UserID = userID; ID = id; }
    public long UserID { get; }
    public uint ID { get; }
    public bool Equals(ZDOID other) => UserID == other.UserID && ID == other.ID;
    public override bool Equals(object obj) => obj is ZDOID other && Equals(other);
    public override int GetHashCode() => UserID.GetHashCode() ^ (int)ID;
}

public static class ZDOVars
{
    public static readonly int s_tamed = "tamed".GetStableHashCode();
}

public class ZDO
{
    public ZDOID m_uid;
    public int m_prefab;
    public Vector3 m_position;
    public Quaternion m_rotation = Quaternion.identity;
    long m_owner;
    readonly Dictionary<int, bool> bools = new Dictionary<int, bool>();
    internal bool valid = true;

    public int GetPrefab() => m_prefab;
    public long GetOwner() => m_owner;
    public void SetOwner(long owner) => m_owner = owner;
    public bool IsValid() => valid;
    public bool GetBool(int hash, bool defaultValue = false) => bools.TryGetValue(hash, out bool v) ? v : defaultValue;
    public void Set(int hash, bool value) => bools[hash] = value;
}

public class ZDOMan
{
    public static ZDOMan instance;
    public readonly long m_sessionID;
    uint nextId = 1;
    public Dictionary<ZDOID, ZDO> m_objectsByID = new Dictionary<ZDOID, ZDO>();

    public ZDOMan(long sessionID)
    {
        instance = this;
        m_sessionID = sessionID;
        ZRoutedRpc.instance?.Register<ZPackage>("DestroyZDO", RPC_DestroyZDO);
    }

    public static bool InvalidZDO(ZDO zdo) => zdo == null || !zdo.IsValid();

    public ZDO CreateNewZDO(Vector3 position, int prefabHash)
    {
        ZDO zdo = new ZDO { m_uid = new ZDOID(m_sessionID, nextId++), m_prefab = prefabHash, m_position = position };
        zdo.SetOwner(m_sessionID);
        m_objectsByID[zdo.m_uid] = zdo;
        return zdo;
    }

    public ZDO GetZDO(ZDOID id) => m_objectsByID.TryGetValue(id, out ZDO zdo) ? zdo : null;

    /// <summary>The game's handler: reads a count and that many IDs, and destroys each ZDO and its instance.</summary>
    void RPC_DestroyZDO(long sender, ZPackage pkg)
    {
        int count = pkg.ReadInt();
        for (int i = 0; i < count; i++)
        {
            ZDO zdo = GetZDO(pkg.ReadZDOID());
            if (zdo == null)
            {
                continue;
            }
            GameObject go = ZNetScene.instance.FindInstance(zdo.m_uid);
            if (go != null)
            {
                UnityEngine.Object.Destroy(go);
            }
            m_objectsByID.Remove(zdo.m_uid);
            zdo.valid = false;
        }
    }
}

public class ZNetView : MonoBehaviour
{
    /// <summary>Set by ZNetScene.CreateObject so the new instance takes an existing ZDO.</summary>
    internal static ZDO m_initZDO;
    public ZDO m_zdo;

    void Awake()
    {
        m_zdo = m_initZDO ?? ZDOMan.instance.CreateNewZDO(transform.position, ZNetScene.PrefabName(gameObject).GetStableHashCode());
        m_initZDO = null;
        ZNetScene.instance.m_instances[m_zdo] = this;
    }

    void OnDestroy()
    {
        if (ZNetScene.instance.m_instances.TryGetValue(m_zdo, out ZNetView view) && view == this)
        {
            ZNetScene.instance.m_instances.Remove(m_zdo);
        }
    }

    public ZDO GetZDO() => m_zdo;
}

public class ZNetScene
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    public Dictionary<ZDO, ZNetView> m_instances = new Dictionary<ZDO, ZNetView>();

    public ZNetScene() { instance = this; }

    internal static string PrefabName(GameObject go) => go.name.Replace("(Clone)", "");

    public GameObject GetPrefab(string name) => m_prefabs.FirstOrDefault(p => p.name == name);
    public GameObject GetPrefab(int hash) => m_prefabs.FirstOrDefault(p => p.name.GetStableHashCode() == hash);

    public bool HaveInstance(ZDO zdo) => m_instances.ContainsKey(zdo);

    public GameObject FindInstance(ZDOID id)
    {
        ZDO zdo = ZDOMan.instance.GetZDO(id);
        return zdo != null && m_instances.TryGetValue(zdo, out ZNetView view) ? view.gameObject : null;
    }

    /// <summary>Makes the instance of an existing ZDO from its prefab, as when it comes into range.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public GameObject CreateObject(ZDO zdo)
    {
        GameObject prefab = GetPrefab(zdo.m_prefab);
        if (prefab == null)
        {
            return null;
        }
        ZNetView.m_initZDO = zdo;
        return UnityEngine.Object.Instantiate(prefab, zdo.m_position, zdo.m_rotation);
    }

    /// <summary>
    /// The world going out of range and back: every instance but the players' is destroyed, its
    /// ZDO kept with the last position, and made again through CreateObject.
    /// </summary>
    public void ReloadObjects()
    {
        foreach (KeyValuePair<ZDO, ZNetView> pair in m_instances.ToArray())
        {
            if (pair.Value.GetComponent<Player>() == null)
            {
                pair.Key.m_position = pair.Value.transform.position;
                pair.Key.m_rotation = pair.Value.transform.rotation;
                UnityEngine.Object.Destroy(pair.Value.gameObject);
            }
        }
        foreach (ZDO zdo in ZDOMan.instance.m_objectsByID.Values.ToArray())
        {
            if (!HaveInstance(zdo))
            {
                CreateObject(zdo);
            }
        }
    }
}

public class ZPackage
{
    readonly MemoryStream stream = new MemoryStream();
    readonly BinaryWriter writer;
    readonly BinaryReader reader;

    public ZPackage()
    {
        writer = new BinaryWriter(stream);
        reader = new BinaryReader(stream);
    }

    public ZPackage(byte[] data) : this()
    {
        writer.Write(data);
        stream.Position = 0;
    }

    public byte[] GetArray() => stream.ToArray();
    public void Write(int value) => writer.Write(value);
    public void Write(long value) => writer.Write(value);
    public void Write(string value) => writer.Write(value);
    public void Write(ZDOID id)
    {
        writer.Write(id.UserID);
        writer.Write(id.ID);
    }
    public int ReadInt() => reader.ReadInt32();
    public long ReadLong() => reader.ReadInt64();
    public string ReadString() => reader.ReadString();
    public ZDOID ReadZDOID() => new ZDOID(reader.ReadInt64(), reader.ReadUInt32());
}

/// <summary>A connection to one other peer; what is sent on it waits in m_sent for the host.</summary>
public class ZRpc
{
    public readonly List<ZPackage> m_sent = new List<ZPackage>();

    public void Invoke(string method, params object[] parameters)
    {
        m_sent.Add((ZPackage)parameters[0]);
    }
}

public class ZNetPeer
{
    public ZNetPeer(ZRpc rpc, long uid) { m_rpc = rpc; m_uid = uid; }
    public ZRpc m_rpc;
    public long m_uid;
}

public class ZNet
{
    public static ZNet instance;
    readonly bool isServer;
    public ZNet(bool server) { instance = this; isServer = server; }
    public bool IsServer() => isServer;
}

public class ZRoutedRpc
{
    public static ZRoutedRpc instance;
    public static long Everybody = 0;
    public readonly long m_id;
    readonly List<ZNetPeer> peers = new List<ZNetPeer>();
    readonly Dictionary<int, Action<long, object>> functions = new Dictionary<int, Action<long, object>>();

    public ZRoutedRpc(long id) { instance = this; m_id = id; }

    /// <summary>Takes a name once; a second registration of it throws, as in the game.</summary>
    public void Register<T>(string name, Action<long, T> f) => functions.Add(name.GetStableHashCode(), (sender, p) => f(sender, (T)p));

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddPeer(ZNetPeer peer) => peers.Add(peer);

    /// <summary>Runs the call here when it is for this peer or everybody, and sends it on to the peers it is for.</summary>
    public void InvokeRoutedRPC(long targetPeerID, string methodName, params object[] parameters)
    {
        ZPackage arg = (ZPackage)parameters[0];
        foreach (ZNetPeer peer in peers.Where(p => targetPeerID == Everybody || targetPeerID == p.m_uid))
        {
            ZPackage routed = new ZPackage();
            routed.Write(m_id);
            routed.Write(methodName.GetStableHashCode());
            routed.Write(Convert.ToBase64String(arg.GetArray()));
            peer.m_rpc.Invoke("RoutedRPC", routed);
        }
        if (targetPeerID == Everybody || targetPeerID == m_id)
        {
            Handle(m_id, methodName.GetStableHashCode(), new ZPackage(arg.GetArray()));
        }
    }

    /// <summary>A routed call arriving from another peer.</summary>
    public void RPC_RoutedRPC(ZRpc rpc, ZPackage pkg)
    {
        ZPackage routed = new ZPackage(pkg.GetArray());
        long sender = routed.ReadLong();
        int method = routed.ReadInt();
        Handle(sender, method, new ZPackage(Convert.FromBase64String(routed.ReadString())));
    }

    void Handle(long sender, int method, ZPackage arg)
    {
        if (functions.TryGetValue(method, out Action<long, object> f))
        {
            f(sender, arg);
        }
    }
}
