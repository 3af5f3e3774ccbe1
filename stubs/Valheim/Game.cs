// Stand-in for the game Valheim: characters, AI, taming, day and night, the console and the
// message HUD, played plainly. What a method would show on screen is printed.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class HitData
{
    public enum DamageModifier { Normal, Immune }

    public struct DamageModifiers
    {
        public DamageModifier m_fire;
    }
}

public class Character : MonoBehaviour
{
    public enum Faction { Players, Undead }

    public string m_name = "";
    public Faction m_faction;
    public bool m_tamed;
    public bool m_tolerateSmoke;
    public HitData.DamageModifiers m_damageModifiers;
    public Tameable m_tameable;
    public MonsterAI m_tameableMonsterAI;
    protected ZNetView m_nview;

    protected virtual void Awake()
    {
        m_nview = GetComponent<ZNetView>();
        m_tamed = m_nview.GetZDO().GetBool(ZDOVars.s_tamed, m_tamed);
    }

    public void SetTamed(bool tamed)
    {
        m_tamed = tamed;
        m_nview.GetZDO().Set(ZDOVars.s_tamed, tamed);
    }

    public long GetOwner() => m_nview.GetZDO().GetOwner();
    public string GetHoverName() => Localization.instance.Localize(m_name);
}

public class Player : Character
{
    public static Player m_localPlayer;
    public bool m_dead, m_inBed, m_inCutscene, m_teleporting, m_placeMode;

    protected override void Awake()
    {
        base.Awake();
        m_faction = Faction.Players;
        m_name = "Player";
    }

    /// <summary>The game calls this every frame.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void Update() { }

    /// <summary>The game calls this when the player has spawned into the world.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnSpawned() { }

    /// <summary>
    /// amount and icon are dropped here, while the game passes them on to the HUD with the message.
    /// </summary>
    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null) => MessageHud.instance.ShowMessage(type, msg);
    public bool InCutscene() => m_inCutscene;
    public bool InBed() => m_inBed;
    public bool IsTeleporting() => m_teleporting;
    public bool IsDead() => m_dead;
    public bool InPlaceMode() => m_placeMode;
}

/// <summary>
/// IsEnemy here compares factions only. The game's version also weighs taming, so a tamed creature
/// is a friend of players there but counts as their enemy here.
/// </summary>
public class BaseAI : MonoBehaviour
{
    public float m_randomMoveRange = 20f;
    public float m_randomMoveInterval = 5f;
    public float m_idleSoundChance = 0.5f;
    public Vector3 m_patrolPoint;
    public bool m_patrol;

    /// <summary>Characters of different factions are enemies.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsEnemy(Character a, Character b) => a != b && a.m_faction != b.m_faction;

    public void SetPatrolPoint()
    {
        m_patrol = true;
        m_patrolPoint = transform.position;
    }
}

public class MonsterAI : BaseAI
{
    public List<ItemDrop> m_consumeItems = new List<ItemDrop>();
}

public class Tameable : MonoBehaviour
{
    public bool m_commandable;
    Character m_character;

    void Awake() => m_character = GetComponent<Character>();

    public string GetHoverName() => m_character.GetHoverName();
}

public class CharacterDrop : MonoBehaviour
{
    public List<string> m_drops = new List<string>();
}

public class ItemDrop : MonoBehaviour
{
}

public class EnvMan
{
    public static EnvMan instance;
    public bool m_daylight;

    public EnvMan() { instance = this; }

    /// <summary>
    /// Daylight here is only the flag set by OnMorning and OnEvening. The game works it out from
    /// the time of day and the current environment.
    /// </summary>
    public bool IsDaylight() => m_daylight;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnMorning() { m_daylight = true; }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnEvening() { m_daylight = false; }
}

public class MessageHud
{
    public enum MessageType { Center }
    public static MessageHud instance;
    public readonly List<string> m_shown = new List<string>();

    public MessageHud() { instance = this; }

    public void ShowMessage(MessageType type, string text)
    {
        m_shown.Add(text);
        System.Console.WriteLine($"[{type}] {text}");
    }
}

public class Terminal
{
    public readonly List<string> m_lines = new List<string>();

    public void AddString(string text)
    {
        m_lines.Add(text);
        System.Console.WriteLine("> " + text);
    }

    /// <summary>The game's own command parser: this stand-in knows no game commands.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void TryRunCommand(string text, bool silentFail = false, bool skipAllowedCheck = false)
    {
        if (!string.IsNullOrWhiteSpace(text) && !silentFail)
        {
            AddString("Unknown command " + text);
        }
    }
}

public class Console : Terminal
{
    public static Console instance;
    public bool m_visible;
    public Console() { instance = this; }
    public static bool IsVisible() => instance != null && instance.m_visible;
}

public class Chat : Terminal
{
    public static Chat instance;
    public bool m_focus;
    public Chat() { instance = this; }
    public bool HasFocus() => m_focus;
}

public class TextViewer
{
    public static TextViewer instance;
    public bool m_visible;
    public TextViewer() { instance = this; }
    public bool IsVisible() => m_visible;
}

public static class GameCamera { public static bool m_freeFly; public static bool InFreeFly() => m_freeFly; }
public static class Minimap { public static bool m_open; public static bool IsOpen() => m_open; }
public static class TextInput { public static bool m_visible; public static bool IsVisible() => m_visible; }
public static class StoreGui { public static bool m_visible; public static bool IsVisible() => m_visible; }

public class Localization
{
    public static Localization instance;
    readonly Dictionary<string, string> words = new Dictionary<string, string>();

    public Localization() { instance = this; }

    public void AddWord(string key, string text) => words[key] = text;

    /// <summary>Replaces each $token that has a word with that word.</summary>
    public string Localize(string text)
    {
        foreach (KeyValuePair<string, string> w in words)
        {
            text = text.Replace("$" + w.Key, w.Value);
        }
        return text;
    }
}
