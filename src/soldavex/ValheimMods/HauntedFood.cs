using UnityEngine;

namespace soldavex.ValheimMods {
  public partial class Haunted {
    // Finds a food item by prefab name, once; later calls take it from foodItems.
    static bool TryGetFoodItems(string name, out ItemDrop item)
    {
      if (!foodItems.TryGetValue(name, out item))
      {
        GameObject prefab = Utils.GetPrefab(name);
        item = prefab != null ? prefab.GetComponent<ItemDrop>() : null;
        if (item != null)
        {
          foodItems[name] = item;
        }
      }
      return item != null;
    }
  }
}
