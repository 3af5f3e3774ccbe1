// The start of the Valheim plugin: loads it as BepInEx does and plays the game around it, one
// typed command a line. See the README for the commands.
using System;
using System.Linq;
using BepInEx;
using UnityEngine;
using soldavex.ValheimMods;

// The world is started before the plugin is added, and AddComponent runs the plugin's Awake at
// once, so OnSpawned is only called once the plugin has set itself up.
Player player = ValheimWorld.Start();
GameObject manager = new GameObject("BepInEx_Manager");
manager.AddComponent<Haunted>();
player.OnSpawned();
// The file name is written out here rather than read from the plugin, so it must be kept in step
// with the plugin's GUID, which names its .cfg file.
System.Console.WriteLine("Config file: " + System.IO.Path.Combine(Paths.ConfigPath, "soldavex.valheim_mod.haunted.cfg"));
System.Console.WriteLine("Night. Commands: key [Key ...], console <line>, morning, evening, spawned, reload, list, quit");

string line;
while ((line = System.Console.ReadLine()) != null)
{
    // Splitting into at most two parts keeps everything after the first space as one argument, so
    // "console spawn Troll 2" passes "spawn Troll 2" whole; an empty line gives the single word
    // "", which the empty case ignores.
    string[] words = line.Trim().Split(' ', 2);
    switch (words[0])
    {
        case "key":
            // Every key named is held together for one frame.
            string[] names = words.Length > 1 ? words[1].Split(' ', StringSplitOptions.RemoveEmptyEntries) : new[] { "H" };
            // Every name is checked before any key is pressed, so "key H Foo" prints "Unknown key
            // Foo" and presses nothing; a bare "key" holds H, the default summon key.
            string unknown = names.FirstOrDefault(n => !Enum.TryParse(n, true, out KeyCode _));
            if (unknown != null)
            {
                System.Console.WriteLine("Unknown key " + unknown);
                break;
            }
            KeyCode[] keys = names.Select(n => Enum.Parse<KeyCode>(n, true)).ToArray();
            foreach (KeyCode key in keys)
            {
                Input.Press(key);
            }
            // Pressing all keys, running one frame and only then releasing them lets a shortcut
            // such as "key LeftControl H" see its modifier held on the frame its main key goes
            // down.
            ValheimWorld.Frame();
            foreach (KeyCode key in keys)
            {
                Input.Release(key);
            }
            break;
        case "console":
            // global:: names the game's Console class, which is distinct from System.Console, the
            // one used for output.
            global::Console.instance.TryRunCommand(words.Length > 1 ? words[1] : "");
            break;
        case "morning":
            EnvMan.instance.OnMorning();
            break;
        case "evening":
            EnvMan.instance.OnEvening();
            break;
        case "spawned":
            player.OnSpawned();
            break;
        case "reload":
            ZNetScene.instance.ReloadObjects();
            break;
        case "list":
            List(player);
            break;
        case "quit":
            UnityEngine.Object.Destroy(manager);
            // Returning skips the destroy after the loop, so the manager is destroyed here on quit
            // and after the loop when input ends; each path destroys it once.
            return;
        case "":
            break;
        default:
            System.Console.WriteLine("Unknown command " + words[0]);
            break;
    }
}
UnityEngine.Object.Destroy(manager);

static void List(Player player)
{
    int count = 0;
    // ToList takes a snapshot of the instances, so the loop does not enumerate the scene's
    // dictionary directly.
    foreach (ZNetView view in ZNetScene.instance.m_instances.Values.ToList())
    {
        Character c = view.GetComponent<Character>();
        // Players and objects without a Character are skipped, so the total printed counts only
        // the other characters.
        if (c == null || c is Player)
        {
            continue;
        }
        count++;
        MonsterAI ai = view.GetComponent<MonsterAI>();
        Tameable tameable = view.GetComponent<Tameable>();
        CharacterDrop drops = view.GetComponent<CharacterDrop>();
        SkinnedMeshRenderer body = view.GetComponentInChildren<SkinnedMeshRenderer>();
        // Unity appends "(Clone)" to instantiated objects' names, and stripping it prints the
        // prefab name.
        System.Console.WriteLine($"{view.name.Replace("(Clone)", "")} at {view.transform.position}: tamed={c.m_tamed} active={view.gameObject.activeInHierarchy} scale={view.transform.localScale.x}"
            + $" commandable={(tameable != null ? tameable.m_commandable.ToString() : "no tameable")} idleSoundChance={ai.m_idleSoundChance}"
            + $" diet=[{string.Join(",", ai.m_consumeItems.Select(i => i.name))}] patrolRange={ai.m_randomMoveRange} fire={c.m_damageModifiers.m_fire}"
            + $" toleratesSmoke={c.m_tolerateSmoke} drops={(drops != null ? string.Join(",", drops.m_drops) : "none")}"
            + (body != null ? $" colour={body.material.color}" : "") + $" enemyOfPlayer={BaseAI.IsEnemy(c, player)}");
    }
    System.Console.WriteLine(count + " spirit(s)");
}
