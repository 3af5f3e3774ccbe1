using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;

namespace soldavex.ValheimMods {
  // In a multiplayer game the server's settings count: when a peer connects, the server sends
  // every entry of its config file through ZRoutedRpc in a ZPackage, and a client takes them into
  // its own entries.
  public class ServerConfiguration {
    public static ServerConfiguration Instance = new ServerConfiguration();
    private const string RpcName = "Haunted_ServerConfiguration";
    private ConfigFile config;
    private ZRoutedRpc registeredOn;

    public void Setup(ConfigFile config, BaseUnityPlugin plugin)
    {
      this.config = config;
    }

    [HarmonyPatch(typeof(ZRoutedRpc), nameof(ZRoutedRpc.AddPeer))]
    static class ZRoutedRpc_AddPeer_Patch {
      static void Postfix(ZRoutedRpc __instance, ZNetPeer peer)
      {
        // The game takes a name once on each ZRoutedRpc, and AddPeer runs for every peer.
        if (Instance.registeredOn != __instance)
        {
          Instance.registeredOn = __instance;
          __instance.Register<ZPackage>(RpcName, Instance.RPC_ReceiveConfiguration);
        }
        if (ZNet.instance.IsServer() && Instance.config != null)
        {
          __instance.InvokeRoutedRPC(peer.m_uid, RpcName, Instance.Pack());
        }
      }
    }

    private ZPackage Pack()
    {
      ZPackage package = new ZPackage();
      package.Write(config.Keys.Count);
      foreach (ConfigDefinition definition in config.Keys)
      {
        package.Write(definition.Section);
        package.Write(definition.Key);
        package.Write(config[definition].GetSerializedValue());
      }
      return package;
    }

    private void RPC_ReceiveConfiguration(long sender, ZPackage package)
    {
      if (ZNet.instance.IsServer() || config == null)
      {
        return;
      }
      // The server's values are used, not written over the client's own file.
      bool save = config.SaveOnConfigSet;
      config.SaveOnConfigSet = false;
      int count = package.ReadInt();
      for (int i = 0; i < count; i++)
      {
        ConfigDefinition definition = new ConfigDefinition(package.ReadString(), package.ReadString());
        string value = package.ReadString();
        if (config.Keys.Contains(definition))
        {
          config[definition].SetSerializedValue(value);
          Haunted.Log.Debug("Server setting " + definition + " = " + value);
        }
      }
      config.SaveOnConfigSet = save;
    }
  }
}
