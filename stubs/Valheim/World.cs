// Stand-in for the running game Valheim: the game content the Haunted plugin uses (the Ghost,
// Wraith and Bat prefabs, the effects, the food items, the names) and a world with the local
// player. The host (the example or a test) starts it and calls Frame once a frame.
using UnityEngine;

public static class ValheimWorld
{
    /// <summary>Builds the world's managers, its prefabs and the local player at the origin, facing +z.</summary>
    public static Player Start(bool server = true, long sessionID = 1)
    {
        new ZNet(server);
        new ZRoutedRpc(sessionID);
        new ZDOMan(sessionID);
        ZNetScene scene = new ZNetScene();
        new EnvMan();
        new MessageHud();
        new Console();
        new Chat();
        new TextViewer();
        Localization words = new Localization();
        words.AddWord("enemy_ghost", "Ghost");
        words.AddWord("enemy_wraith", "Wraith");
        words.AddWord("enemy_bat", "Bat");

        scene.m_prefabs.Add(Creature("Ghost", "$enemy_ghost", false));
        scene.m_prefabs.Add(Creature("Wraith", "$enemy_wraith", false));
        scene.m_prefabs.Add(Creature("Bat", "$enemy_bat", true));
        foreach (string effect in new[] { "fx_Immobilize", "sfx_dverger_heal_start", "sfx_dverger_heal_finish" })
        {
            scene.m_prefabs.Add(new GameObject(effect));
        }
        foreach (string item in new[] { "Wisp", "Bloodbag", "GiantBloodSack" })
        {
            GameObject prefab = Prefab(item);
            prefab.AddComponent<ItemDrop>();
            scene.m_prefabs.Add(Ready(prefab));
        }

        GameObject go = new GameObject("Player");
        go.AddComponent<ZNetView>();
        Player.m_localPlayer = go.AddComponent<Player>();
        return Player.m_localPlayer;
    }

    /// <summary>One frame of the game: the local player's Update, then the pressed keys are cleared.</summary>
    public static void Frame()
    {
        Player.m_localPlayer.Update();
        Input.EndFrame();
    }

    // Prefabs are built inactive so that their components do not wake; their copies do.
    static GameObject Prefab(string name)
    {
        GameObject prefab = new GameObject(name);
        prefab.SetActive(false);
        return prefab;
    }

    static GameObject Ready(GameObject prefab)
    {
        prefab.SetActive(true);
        return prefab;
    }

    static GameObject Creature(string name, string displayName, bool bat)
    {
        GameObject prefab = Prefab(name);
        prefab.AddComponent<ZNetView>();
        Character character = prefab.AddComponent<Character>();
        character.m_name = displayName;
        character.m_faction = Character.Faction.Undead;
        prefab.AddComponent<MonsterAI>();
        prefab.AddComponent<CharacterDrop>().m_drops.Add(bat ? "Bloodbag" : "Ectoplasm");
        if (bat)
        {
            GameObject body = new GameObject("Body");
            body.transform.parent = prefab.transform;
            body.AddComponent<SkinnedMeshRenderer>().sharedMaterial.color = new Color(0.5f, 0.4f, 0.3f);
        }
        return Ready(prefab);
    }
}
