using UnityEngine;

namespace soldavex.ValheimMods {
  // The game's prefabs by name and by hash.
  public static class Utils {
    public static GameObject GetPrefab(string name)
    {
      return ZNetScene.instance.GetPrefab(name);
    }

    public static GameObject GetPrefabByHash(int hash)
    {
      return ZNetScene.instance.GetPrefab(hash);
    }
  }
}
