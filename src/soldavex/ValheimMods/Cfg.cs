/*
 * Keeps the plugin's settings as static entries, which stay null until BepInExConfig binds them,
 * so BepInExConfig must run before any entry is read; Logging checks debugLevel for null for this
 * reason. Each Bind takes its value from the plugin's config file when present and its default
 * otherwise. IsKeyPressed lets callers write Cfg.summonGhostKey.IsKeyPressed().
 */
using BepInEx;
using BepInEx.Configuration;
using UnityEngine;

namespace soldavex.ValheimMods {
  // The plugin's settings, bound from its BepInEx config file.
  public static class Cfg {
    public static ConfigEntry<bool> despawnInDay;
    public static ConfigEntry<bool> ghostAttacks;
    public static ConfigEntry<KeyboardShortcut> summonGhostKey;
    public static ConfigEntry<float> patrolRadius;
    public static ConfigEntry<Haunted.Spirit> typeOfSpirit;
    public static ConfigEntry<int> numberOfBats;
    public static ConfigEntry<Logging.LogLevels> debugLevel;

    public static void BepInExConfig(BaseUnityPlugin plugin)
    {
      despawnInDay = plugin.Config.Bind("General", "despawnInDay", true, "Spirits hide by day and can't be summoned then");
      ghostAttacks = plugin.Config.Bind("General", "ghostAttacks", false, "Tamed spirits fight and are fought");
      // The default H matches the key the Valheim example presses for a bare "key" command.
      summonGhostKey = plugin.Config.Bind("General", "summonGhostKey", new KeyboardShortcut(KeyCode.H), "Key that summons and dispels the spirit");
      patrolRadius = plugin.Config.Bind("General", "patrolRadius", 5f, "How far a spirit wanders from where it stands");
      typeOfSpirit = plugin.Config.Bind("General", "typeOfSpirit", Haunted.Spirit.Ghost, "Ghost, Wraith or Bat");
      numberOfBats = plugin.Config.Bind("General", "numberOfBats", 0, "Extra bats summoned with the spirit");
      debugLevel = plugin.Config.Bind("General", "debugLevel", Logging.LogLevels.Info, "Debug, Info, Warning or Error");
    }

    // True on the frame the key (with its modifiers) goes down.
    public static bool IsKeyPressed(this ConfigEntry<KeyboardShortcut> key)
    {
      return key.Value.IsDown();
    }
  }
}
