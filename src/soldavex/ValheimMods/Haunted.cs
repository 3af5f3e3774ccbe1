using System;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using UnityEngine;

using HarmonyLib;
using BepInEx;
using BepInEx.Configuration;

namespace soldavex.ValheimMods {
  [BepInPlugin("soldavex.valheim_mod.haunted", "Haunted", "0.1.0")]
  [BepInProcess ("valheim.exe")]
  [BepInProcess("valheim_server.exe")] 

  public partial class Haunted : BaseUnityPlugin {
    private static string Mod = "Haunted";
    private static string LcMod = Mod.ToLower();
    public static Character.Faction tamedGhostFaction = (Character.Faction) StringExtensionMethods.GetStableHashCode("TamedGhost");
    public static int SPIRIT_FLAG = "Haunted_Spirit".GetStableHashCode();

    private static Haunted _modInstance;
    public static Logging Log;  // smarter logging system

    public static List<ZDO> HauntedZDOs = new List<ZDO>();

    public enum Spirit
    {
      Ghost,
      Wraith,
      Bat
    };
    static Dictionary<Spirit,int> prefabKeys = new Dictionary<Spirit, int>()
    {
      {Spirit.Wraith, "Wraith".GetStableHashCode()},
      {Spirit.Ghost,  "Ghost".GetStableHashCode()},
      {Spirit.Bat,  "Bat".GetStableHashCode()}
    };
    static Dictionary<int,string>  prefabNames = new Dictionary<int, string>()
    {
      {prefabKeys[Spirit.Wraith], "Wraith"},
      {prefabKeys[Spirit.Ghost], "Ghost"},
      {prefabKeys[Spirit.Bat], "Bat"}
    };
    static List<int> prefabHashes = new List<int>();
    static List<string> hauntNames = new List<string>(){"$enemy_ghost", "$enemy_wraith", "$enemy_bat"};

    static List<ItemDrop> foodList = new List<ItemDrop>();
    static Dictionary<string, ItemDrop> foodItems = new Dictionary<string, ItemDrop>();
    
    private static Harmony harmony = null;

    [HarmonyPatch(typeof(EnvMan), nameof(EnvMan.OnMorning))]
    static class EnvMan_OnMorning_Patch {
        [HarmonyPostfix]
        static void EnvMan_OnMorning_Postfix(EnvMan __instance)
        {
          Log.Debug("EnvMan_OnMorning_Patch_Postfix");
          if (Cfg.despawnInDay.Value)
          {
            DeactivateHaunts();
          }
        }
    }

    [HarmonyPatch(typeof(EnvMan), nameof(EnvMan.OnEvening))]
    static class EnvMan_OnEvening_Patch {
        [HarmonyPostfix]
        static void EnvMan_OnEvening_Postfix(EnvMan __instance)
        {
          Log.Debug("EnvMan_OnEvening_Patch_Postfix");
          ActivateHaunts();
        }
    }
    
    // This is a patch that turns off aggression to tamed ghosts
    [HarmonyPatch(typeof(BaseAI), nameof(BaseAI.IsEnemy), typeof(Character), typeof(Character))]
    static class BaseAI_IsEnemy_Patch
    {
      [HarmonyPostfix]
      static void BaseAI_IsEnemy_Postfix(BaseAI __instance, Character a, Character b, ref bool __result)
      {
        // Only a tamed creature whose name is in hauntNames counts, so wild spirits still fight.
        // The check runs both ways, so the spirit neither attacks nor is attacked.
        if (!Cfg.ghostAttacks.Value && ((a.m_tamed && hauntNames.Contains(a.m_name)) || (b.m_tamed && hauntNames.Contains(b.m_name))))
        {
          __result = false;
        }
      }
    }

    // This is a patch to capture key presses

    [HarmonyPatch(typeof(Player), nameof(Player.Update))]
    public static class Player_Update_Patch
    {
      static void Prefix(Player __instance)
      {
        if (__instance == Player.m_localPlayer
         && OkToKey(__instance)
         && Cfg.summonGhostKey.IsKeyPressed())
        {
          SummonAndDispelHaunt();
        }
      }
    }

    // This is a patch to make tamed Haunts creatable

    [HarmonyPatch(typeof(ZNetScene), nameof(ZNetScene.CreateObject))]
    static class ZNetScene_CreateObject_Patch {
        [HarmonyPostfix]
        static void ZNetScene_AddInstance_Postfix(ZNetScene __instance, ZDO zdo, ref GameObject __result)
        {
          // Only tamed ZDOs of the three spirit prefabs are rebuilt here. Wild ghosts, wraiths and
          // bats are left as the game makes them.
          if (prefabHashes.Contains(zdo.m_prefab) && zdo.GetBool(ZDOVars.s_tamed, false)) {
            Log.Debug("Creating tamed Haunt");
            bool isBat = zdo.m_prefab == prefabKeys[Spirit.Bat];
            bool isGiant = zdo.GetBool(SPIRIT_FLAG, false);
            // Tameable is added only when the prefab lacks it. Extra bats, which have no
            // SPIRIT_FLAG, come back uncommandable, the same as when they were first spawned.
            if (__result.GetComponent<Tameable>() == null)
            {
              __result.AddComponent<Tameable>().m_commandable = (!isBat || isGiant);
            }
            if (isBat && isGiant)
            {
              SetUpGiantBat(__result);
            }
            SetUpHaunt(__result);
          }
        }
    }

    // On Spawning

    [HarmonyPatch(typeof(Player), nameof(Player.OnSpawned))]
    public static class Player_OnSpawned_Patch
    {
        public static void Postfix(Player __instance)
        {
        Log.Debug("Player_OnSpawned_Patch_Postfix");
          // populate haunted ZDOs
          TryGetHauntedZDOs(HauntedZDOs);
        }
    }

    // Console command to configure the mod

    [HarmonyPatch(typeof(Terminal), nameof(Terminal.TryRunCommand))]
    static class Try_Run_Command_Patch
    {
      static void Prefix(Terminal __instance, ref string text)
      {
        if(text != null)
        {
          string lctext = text.ToLower();
          if(lctext.StartsWith(LcMod))
          {
            // The command text is everything after the mod name and one separator character. For
            // example "haunted loglevel=Debug" gives "loglevel=debug".
            string command = lctext.Length > Haunted.LcMod.Length ? lctext.Substring(Haunted.LcMod.Length+1).Trim() : string.Empty;
            Log.Debug(Mod+" Configuration command: " + command);
            if(command.Equals("config"))
            {
              _modInstance.Config.Reload();
              _modInstance.ConfigureMod();
              __instance.AddString("Reset configuration");
            }
            else
            {
              // The split is capped at 2, so an '=' inside the value stays in the value. Empty
              // parts are removed, so "x=" gives only one piece and counts as not a valid command.
              string[] keyvalue = command.Split(new[] { "=" }, 2, StringSplitOptions.RemoveEmptyEntries);
              if(keyvalue.Length == 2)
              {
                string key   = keyvalue[0].Trim();
                string value = keyvalue[1].Trim();
                bool parsed = true;
                switch (key)
                {
                  case "loglevel" :   Logging.LogLevels level;
                                      if(Enum.TryParse(value, true, out level))
                                      {
                                        Cfg.debugLevel.Value     = level;
                                      }
                                      else
                                      {
                                        parsed = false;
                                      }
                                      break;
                  default         :   parsed = false;
                                      break;
                }
              if(parsed)
              {
                __instance.AddString("Reset " + key + "=" + value);
              }
              else
              {
                __instance.AddString("Not a valid setting");
              }
              }
              else
              {
                __instance.AddString("Not a valid command");
              }
            }
            // Clearing the text stops the game's own command parser from seeing a command meant
            // for this mod.
            text = "";
          }
        }
      }
    }


    // This is what BepInEx has you call to "GetInstance()" from your patches
    public static Haunted GetInstance() {
      return _modInstance;
    }

    void Awake() {
      _modInstance = this;
      
      // If we want to use Harmony patches, we need to initialize it
      // We give it an ID, which should be the mod GUID
      // You can also just pass in a string, but the GUID is already available in the base plugin so let's use that.
      harmony = new Harmony(Info.Metadata.GUID);
      
      // The current Harmony instance patches all the [HarmonyPatch] classes for you
      // It munges the IL of all methods that have patches and makes it call your patch methods at the appropriate times.
      // This is the magic that lets this modding framework call your code with no additional effort from you.
      harmony.PatchAll(Assembly.GetExecutingAssembly());

      // Prep list of Haunt prefab hashes

      foreach (Spirit key in prefabKeys.Keys)
      {
        // prefabHashes is filled before ConfigureMod. The CreateObject patch reads it as soon as
        // objects start to spawn.
        prefabHashes.Add(prefabKeys[key]);
      }
      
      // Configure
      ConfigureMod();
      
      Log.Info("Awake");
    }
    
    private void ConfigureMod()
    {
      // Log is set here, so any use of Log before ConfigureMod runs would fail. This is also why
      // the "config" command can rebuild the logger.
      Log = Logging.GetLogger(Logging.LogLevels.Info, Mod);
      ServerConfiguration.Instance.Setup(Config, _modInstance);
      Cfg.BepInExConfig(_modInstance);
    }
    

    void OnDestroy()
    {
      // This goes through all Harmony patches and removes the ones that this mod added.
      // Since it unpatches everything that's safe to do this in OnDestroy.
      harmony.UnpatchAll(harmony.Id);
    }
    
    // A simple method to test Player state to ensure there's no camera or chat issues and they are alive.
    static bool OkToKey(Player player)
    {
      // only allow the device to be toggled if the player is not typing in chat, menus aren't open, is not dead, etc
      return !Chat.instance.HasFocus() && // check if the chat box is open and focused (chatting)
            !Console.IsVisible() && // check if the in-game console is open
            TextViewer.instance != null &&
            !TextViewer.instance.IsVisible() &&
            !GameCamera.InFreeFly() && // check if player is in freecam mode (to protect from unexpected inputs)
            !Minimap.IsOpen() && // check if the minimap is open
            !TextInput.IsVisible() &&
            !StoreGui.IsVisible() && // another one of the don't-do-anything-while-this-is-open behaviours to ensure we don't have conflicts
            !player.InCutscene() && // just extra protection
            !player.InBed() && // ''
            !player.IsTeleporting() && // ''
            !player.IsDead() && // the player's health is zero
            !player.InPlaceMode(); // the player has a structure selected in build mode
    }

    public static bool GetAllTamedZDOsWithPrefab(List<int> prefabHashes, List<ZDO> zdos)
    {
      // This gets all the TAMED Haunt ZDOs in the world, regardless of ownership
      foreach (ZDO zdo in ZDOMan.instance.m_objectsByID.Values)
      { 
        if (prefabHashes.Contains(zdo.GetPrefab()) && zdo.GetBool(ZDOVars.s_tamed, false))
        {
          zdos.Add(zdo);
        }
      }
      // Entries that fail ZDOMan.InvalidZDO are dropped after the scan, so callers only see usable
      // ZDOs. The list passed in is appended to, not cleared, so callers pass a fresh or already
      // cleared list.
      zdos.RemoveAll(ZDOMan.InvalidZDO);
      return true;
    }

    public static void ActivateHaunts()
    { 
      // This gets all the TAMED Haunt ZDOs in the world, regardless of ownership
      List<ZDO> zdos = new List<ZDO>();
      GetAllTamedZDOsWithPrefab(prefabKeys.Values.ToList(), zdos);
      foreach (ZDO zdo in zdos)
      { 
        if (ZNetScene.instance.HaveInstance(zdo))
        {
          GameObject go = ZNetScene.instance.FindInstance(zdo.m_uid);
          // Only inactive objects are touched, so calling this twice does nothing more. The idle
          // sound comes back together with the spirit.
          if(!go.activeInHierarchy)
          {
            go.SetActive(true);
            MonsterAI monsterAI;
            if (go.TryGetComponent(out monsterAI))
            {
              monsterAI.m_idleSoundChance = 0.5f;
            }
          }
        }
      }
    }
    
    public static void DeactivateHaunts()
    { 
      // This gets all the TAMED Haunt ZDOs in the world, regardless of ownership
      List<ZDO> zdos = new List<ZDO>();
      GetAllTamedZDOsWithPrefab(prefabKeys.Values.ToList(), zdos);
      foreach (ZDO zdo in zdos)
      { 
        if (ZNetScene.instance.HaveInstance(zdo))
        {
          GameObject go = ZNetScene.instance.FindInstance(zdo.m_uid);
          if(go.activeInHierarchy)
          {
            MonsterAI monsterAI;
            if (go.TryGetComponent(out monsterAI))
            {
              // The idle sound is turned off before the object is hidden, so a hidden spirit makes
              // no sound.
              monsterAI.m_idleSoundChance = 0.0f;
            }
            go.SetActive(false);
          }
        }
      }
    }
    


    static void SetUpHaunt(GameObject haunt)
    {
      Log.Debug("SetUpHaunt");
      Character character = haunt.GetComponent<Character>();
      MonsterAI monsterAI = haunt.GetComponent<MonsterAI>();

      if (haunt.TryGetComponent<Tameable>(out Tameable tameable))
      {
        // Tameable Settings
        character.m_tameable = tameable;
        character.m_tameableMonsterAI = monsterAI;
        // Taming Diet
        foodList.Clear();

        ItemDrop item = null;
        // Bats are fed blood items and every other spirit is fed Wisp. Items that cannot be found
        // are skipped, so the diet may end up empty.
        if (character.m_name == "$enemy_bat")
        {
          if (TryGetFoodItems("Bloodbag", out item))
          {
            foodList.Add(item);
          }
          if (TryGetFoodItems("GiantBloodSack", out item))
          {
            foodList.Add(item);
          }
        }
        else
        {
          if (TryGetFoodItems("Wisp", out item))
          {
            foodList.Add(item);
          }
        }

        monsterAI.m_consumeItems = new List<ItemDrop>(foodList);
      }

      // Allegiance isn't enough to immobilize them

      character.SetTamed(true);

      // Pacify the apparition

      monsterAI.m_randomMoveRange = Cfg.patrolRadius.Value;
      // Patrol points are reset around where the spirit stands right now, so it wanders within
      // patrolRadius of the spot where it was summoned or loaded.
      monsterAI.m_randomMoveInterval = 3f;
      monsterAI.SetPatrolPoint();
      character.m_damageModifiers.m_fire = HitData.DamageModifier.Immune;
      
      // Threats fear the smoke...

      character.m_tolerateSmoke = true;

      // No drops after death

      if (haunt.TryGetComponent<CharacterDrop>(out CharacterDrop drops))
      {
        // Removing CharacterDrop means the spirit leaves no loot when it dies.
        UnityEngine.Object.Destroy(drops);
      }

      // despawn at day

      if(Cfg.despawnInDay.Value && EnvMan.instance.IsDaylight())
      {
        // When a spirit loads by day it is hidden at once. EnvMan_OnEvening_Patch shows it again.
        haunt.SetActive(false);
      }
    }

    public static bool TryGetHauntInScene(ZDO zdo, out GameObject haunt)
    {
      Log.Debug("TryGetHauntInScene");
      haunt = null;
      if (ZNetScene.instance.HaveInstance(zdo))
      {
      Log.Debug("Haunt has an instance");
        haunt = ZNetScene.instance.FindInstance(zdo.m_uid);
        if (haunt != null)
        {
          Log.Debug("Found Haunt instance in scene");
          return true;
        }
      }
      return false;
    }

    public static bool TryGetHauntedZDOs(List<ZDO> haunts)
    {
      Log.Debug("TryGetHauntedZDOs");
      haunts.Clear();
      List<ZDO> zdos = new List<ZDO>();
      Log.Debug("Searching for tamed Haunt ZDOs");
      GetAllTamedZDOsWithPrefab(prefabKeys.Values.ToList(), zdos);
      foreach (ZDO zdo in zdos)
      {
        // Only spirits owned by the same peer as the local player count as this player's haunts.
        // Spirits owned by someone else are left out, so they are never dispelled from here.
        if (zdo.GetOwner() == Player.m_localPlayer.GetOwner())
        {
          Log.Debug("Found bound Haunt ZDO");
          haunts.Add(zdo);
        }
      }
      return haunts.Count > 0;
    }
    
    static void SummonAndDispelHaunt()
    {
      // Prep

      Player player = Player.m_localPlayer;
      Log.Debug("SummonAndDispelHaunt");

      // If there are any Haunts:
      if (TryGetHauntedZDOs(HauntedZDOs))
      {
        string haunt_name = string.Empty;
        foreach(ZDO zdo in HauntedZDOs)
        {
          // Only the main spirit carries SPIRIT_FLAG, and only its name goes into the message.
          // Extra bats are still destroyed below but stay unnamed. If no ZDO has the flag, the
          // message names nothing.
          if (zdo.GetBool(SPIRIT_FLAG, false))
          {
            Vector3 originalPos = zdo.m_position;
            GameObject haunt;
            if (TryGetHauntInScene(zdo, out haunt) && haunt.TryGetComponent<Tameable>(out Tameable tameable))
            {
              haunt_name = tameable.GetHoverName();
              UnityEngine.Object.Instantiate(Utils.GetPrefab("fx_Immobilize"), originalPos + new Vector3(0.0f, 1.0f, 0.0f), Quaternion.identity);
            }
            else
            {
              // When the spirit has no loaded instance nearby, the name falls back to the prefab
              // name looked up by hash, and no effect is played at its spot.
              haunt_name = prefabNames[zdo.m_prefab];
            }
          }
        }
        UnityEngine.Object.Instantiate(Utils.GetPrefab("sfx_dverger_heal_finish"), Player.m_localPlayer.transform.position, Quaternion.identity);
        player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("Dispelled " + haunt_name), 0, null);

        // Every owned haunt is destroyed in one broadcast, then the cache is cleared so the next
        // press summons again.
        SendAllDestroyed(HauntedZDOs);
        HauntedZDOs.Clear();
      }

      //If there are not, summon one in
      else
      {
        Log.Debug("Summoning Haunt");
        string creatureName = string.Empty;
        
        // While despawnInDay is set, summoning by day is refused. A spirit made now would be
        // hidden at once by SetUpHaunt.
        if (Cfg.despawnInDay.Value && EnvMan.instance.IsDaylight())
        {
          Log.Debug("Summon failed due to daylight configuration");
          player.Message(MessageHud.MessageType.Center, "You can't do that right now", 0, null);
          return;
        }

        Vector3 spawnPoint = player.transform.position + player.transform.forward * 2f;
        GameObject creature = UnityEngine.Object.Instantiate(Utils.GetPrefabByHash(prefabKeys[Cfg.typeOfSpirit.Value]), spawnPoint, Quaternion.identity);
        // The spirit is turned 180 degrees so that it faces the player.
        creature.transform.rotation *= Quaternion.Euler(0f, 180f, 0f);

        creature.TryGetComponent(out Character c);
        if (c) { creatureName = c.m_name; }
        if (!creature.TryGetComponent<Tameable>(out Tameable t))
        {
          Log.Debug("Adding Tameable to Haunt");
          t = creature.AddComponent<Tameable>();
        }
        t.m_commandable = true;

        ZDO zdo = creature.GetComponent<ZNetView>().m_zdo;
        // The flag is stored on the ZDO, so it survives reloads. ZNetScene_CreateObject_Patch
        // reads it to rebuild a giant bat and to tell the main spirit from extra bats.
        zdo.Set(SPIRIT_FLAG, true);
        HauntedZDOs.Add(zdo);
        // A bat summoned as the main spirit is always a giant bat. Extra bats from AddExtraBats
        // are never scaled.
        if (Cfg.typeOfSpirit.Value == Haunted.Spirit.Bat)
        {
          SetUpGiantBat(creature);
        }
        SetUpHaunt(creature);


        Instantiate(Utils.GetPrefab("fx_Immobilize"), spawnPoint + new Vector3(0.0f, 1.0f, 0.0f), Quaternion.identity);
        Instantiate(Utils.GetPrefab("sfx_dverger_heal_start"), spawnPoint, Quaternion.identity);
        player.Message(MessageHud.MessageType.Center, Localization.instance.Localize("Summoned " + creatureName), 0, null);

        // Extra bats get no SPIRIT_FLAG and cannot be commanded, which keeps them apart from the
        // main spirit when the world reloads.
        AddExtraBats(Cfg.numberOfBats.Value);
      }
    }

    static void SetUpGiantBat(GameObject haunt)
    {
      // The bat's size grows by 1.5 on each axis on top of its current scale, so a scale of 1
      // becomes 2.5. Calling this twice on the same object would make it grow again.
      haunt.transform.localScale += new Vector3(1.5f, 1.5f, 1.5f);
      SkinnedMeshRenderer smr = haunt.GetComponentInChildren<SkinnedMeshRenderer>();
      if (smr != null)
      {
        smr.material.color = new Color(0.1f,0.0f,0.1f);
      }
    }

    static void AddExtraBats(int number)
    {
      Player player = Player.m_localPlayer;

      Log.Debug("AddExtraBats");
      // Zero or a negative number spawns no extra bats.
      if (number <= 0) { return; }
      GameObject creature = null;
      Vector3 spawnPoint = player.transform.position + player.transform.forward * 2f;
      GameObject batprefab = Utils.GetPrefabByHash(prefabKeys[Spirit.Bat]);
      for (int i = 0; i < number; i++)
      {
        // All extra bats spawn at the same point, 2 units in front of the player.
        creature = UnityEngine.Object.Instantiate(batprefab, spawnPoint, Quaternion.identity);
        creature.transform.rotation *= Quaternion.Euler(0f, 180f, 0f);

        if (!creature.TryGetComponent<Tameable>(out Tameable t))
        {
          Log.Debug("Adding Tameable to Haunt");
          t = creature.AddComponent<Tameable>();
        }
        t.m_commandable = false;
        HauntedZDOs.Add(creature.GetComponent<ZNetView>().m_zdo);
        Log.Debug("Adding Bat");

        if (creature.TryGetComponent<Character>(out Character c))
        {
          SetUpHaunt(creature);
        }
      }
    }

    static void SendOneDestroyed(ZDOID zdoid)
    {
      ZPackage zpackage = new ZPackage();
      // The count comes first and the IDs follow, in the same layout as SendAllDestroyed.
      zpackage.Write(1);
      zpackage.Write(zdoid); 
      ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "DestroyZDO", new object[]
      {
        zpackage
      });
    }

    static void SendAllDestroyed(List<ZDO> zdos)
    {
      ZPackage zpackage = new ZPackage();
      zpackage.Write(zdos.Count);
      foreach (ZDO zdo in zdos)
      {
        zpackage.Write(zdo.m_uid); 
      }
      ZRoutedRpc.instance.InvokeRoutedRPC(ZRoutedRpc.Everybody, "DestroyZDO", new object[]
      {
        zpackage
      });
    }

    static void RandomFollowStay()
    {
    }
  }
}
