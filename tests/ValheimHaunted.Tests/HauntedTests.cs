/*
 * Tests the Haunted plugin end to end. Load points BepInEx's config path at a new temporary folder
 * and may write a [General] section. It then starts ValheimWorld as server or client, adds the
 * Haunted component to a manager object and spawns the player. Tests press the summon key, run
 * console commands, change time of day or reload objects, then check the spawned characters, their
 * ZDOs, HUD messages, console lines and Cfg values. Parallel runs are disabled because tests share
 * static state such as Paths.ConfigPath, the Cfg entries, Haunted.HauntedZDOs and the game
 * singletons.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using soldavex.ValheimMods;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ValheimHaunted.Tests
{
    /// <summary>Each test starts the stand-in world and loads the plugin as BepInEx does; Dispose unloads it.</summary>
    public class HauntedTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test, so each test gets its own folder; V10 reuses
        /// it across two Loads in one test.
        /// </summary>
        readonly string configDir = Path.Combine(Path.GetTempPath(), "haunted-tests-" + Guid.NewGuid());
        Player player;
        GameObject manager;

        string ConfigPath => Path.Combine(configDir, "soldavex.valheim_mod.haunted.cfg");

        /// <summary>
        /// The config path and file must be in place before the component is added, since V1
        /// expects the file's values and the written defaults as soon as Load returns. OnSpawned
        /// comes last, so the plugin is present when the player spawns. A null config writes no
        /// file, and the plugin then creates one with defaults, which V9 later edits.
        /// </summary>
        void Load(string config = null, bool server = true)
        {
            Paths.ConfigPath = configDir;
            Directory.CreateDirectory(configDir);
            if (config != null)
            {
                // Overwrites the whole file, so a second Load in the same test starts from only
                // the given lines.
                File.WriteAllText(ConfigPath, "[General]\n" + config);
            }
            player = ValheimWorld.Start(server);
            manager = new GameObject("BepInEx_Manager");
            manager.AddComponent<Haunted>();
            player.OnSpawned();
        }

        public void Dispose()
        {
            // Destroying the manager unloads the plugin before the folder and its config file are
            // deleted recursively.
            UnityEngine.Object.Destroy(manager);
            Directory.Delete(configDir, true);
        }

        /// <summary>
        /// Press, one frame, release gives exactly one key-down for the plugin to see. Calling it
        /// again alternates between summon and dispel.
        /// </summary>
        static void PressKey(KeyCode key = KeyCode.H)
        {
            Input.Press(key);
            ValheimWorld.Frame();
            Input.Release(key);
        }

        /// <summary>
        /// Takes every non-player networked Character, including wild spirits and those of other
        /// owners, so the counts in the tests include them.
        /// </summary>
        static List<Character> Spirits() => ZNetScene.instance.m_instances.Values
            .Select(v => v.GetComponent<Character>()).Where(c => c != null && !(c is Player)).ToList();

        string LastMessage => MessageHud.instance.m_shown.LastOrDefault();
        string LastConsoleLine => global::Console.instance.m_lines.LastOrDefault();

        /// <summary>
        /// Places the prefab at (5, 0, 5) and sets its ZDO owner. Tests pass owner 77 for the tamed
        /// spirits that V3 and V8 must leave out.
        /// </summary>
        GameObject WildOrOtherSpirit(string prefab, bool tamed, long owner)
        {
            GameObject go = UnityEngine.Object.Instantiate(ZNetScene.instance.GetPrefab(prefab), new Vector3(5, 0, 5), Quaternion.identity);
            ZDO zdo = go.GetComponent<ZNetView>().GetZDO();
            zdo.SetOwner(owner);
            if (tamed)
            {
                go.GetComponent<Character>().SetTamed(true);
            }
            return go;
        }

        [Fact]
        public void V1_LoadReadsTheConfigFileAndWritesMissingDefaults()
        {
            // Only two keys are given, so the other keys, with their defaults, must have been
            // added to the file by the plugin.
            Load("numberOfBats = 3\ntypeOfSpirit = Wraith\n");
            Assert.Equal(3, Cfg.numberOfBats.Value);
            Assert.Equal(Haunted.Spirit.Wraith, Cfg.typeOfSpirit.Value);
            string file = File.ReadAllText(ConfigPath);
            Assert.Contains("despawnInDay = true", file);
            Assert.Contains("ghostAttacks = false", file);
            Assert.Contains("summonGhostKey = H", file);
            Assert.Contains("patrolRadius = 5", file);
            Assert.Contains("debugLevel = Info", file);
        }

        [Fact]
        public void V2_KeySummonsATamedCommandableGhostTwoUnitsAhead()
        {
            Load();
            PressKey();
            Character ghost = Assert.Single(Spirits());
            Assert.Equal("Ghost(Clone)", ghost.gameObject.name);
            // The ghost must stand at (0, 0, 2) facing yaw 180, and its ZDO must carry
            // SPIRIT_FLAG, the mark that later tests use to pick out the summoned spirit.
            Assert.Equal(new Vector3(0, 0, 2), ghost.transform.position);
            Assert.Equal(180f, ghost.transform.rotation.YawDegrees, 2);
            Assert.True(ghost.m_tamed);
            Assert.True(ghost.GetComponent<Tameable>().m_commandable);
            Assert.Equal("Summoned Ghost", LastMessage);
            Assert.True(ghost.GetComponent<ZNetView>().GetZDO().GetBool(Haunted.SPIRIT_FLAG));
            // Holding the key without a new press does nothing more.
            Input.Press(KeyCode.H);
            Input.EndFrame();
            ValheimWorld.Frame();
            Assert.Single(Spirits());
        }

        [Fact]
        public void V2_BatSpiritIsAGiantDarkBatWithUncommandableExtraBats()
        {
            Load("typeOfSpirit = Bat\nnumberOfBats = 2\n");
            PressKey();
            List<Character> bats = Spirits();
            // numberOfBats = 2 gives three bats. One is a giant carrying SPIRIT_FLAG, scaled 2.5
            // and tinted (0.1, 0, 0.1); the other two are ordinary-size extras that are tamed but
            // not commandable.
            Assert.Equal(3, bats.Count);
            Character giant = Assert.Single(bats, b => b.GetComponent<ZNetView>().GetZDO().GetBool(Haunted.SPIRIT_FLAG));
            Assert.Equal(2.5f, giant.transform.localScale.x);
            Assert.Equal(new Color(0.1f, 0f, 0.1f), giant.GetComponentInChildren<SkinnedMeshRenderer>().material.color);
            Assert.True(giant.GetComponent<Tameable>().m_commandable);
            foreach (Character extra in bats.Where(b => b != giant))
            {
                Assert.Equal(1f, extra.transform.localScale.x);
                Assert.False(extra.GetComponent<Tameable>().m_commandable);
                Assert.True(extra.m_tamed);
            }
            Assert.Equal("Summoned Bat", LastMessage);
        }

        [Fact]
        public void V2_SummonIsRefusedByDayOnlyWhileDespawnInDayIsOn()
        {
            Load();
            // With despawnInDay at its default of true, a press by day only shows the refusal
            // message. Turning the option off lets the next press summon without reloading
            // anything.
            EnvMan.instance.OnMorning();
            PressKey();
            Assert.Empty(Spirits());
            Assert.Equal("You can't do that right now", LastMessage);

            Cfg.despawnInDay.Value = false;
            PressKey();
            Assert.Single(Spirits());
        }

        [Fact]
        public void V2_KeyDoesNothingWhileTheChatHasFocusOrThePlayerIsDead()
        {
            Load();
            // Focus is cleared before the second press, so chat focus and a dead player are each
            // shown to block the key on their own.
            Chat.instance.m_focus = true;
            PressKey();
            Chat.instance.m_focus = false;
            player.m_dead = true;
            PressKey();
            Assert.Empty(Spirits());
        }

        [Fact]
        public void V3_KeyAgainDispelsAllOfThePlayersHauntsButNoOthers()
        {
            Load("typeOfSpirit = Bat\nnumberOfBats = 2\n");
            // A tamed ghost owned by 77 is present first, so after the summon there are four
            // characters: the giant, two extras and that ghost.
            GameObject others = WildOrOtherSpirit("Ghost", true, 77);
            PressKey();
            Assert.Equal(4, Spirits().Count);
            // The second press removes all three bats and their ZDOs while the other ghost and its
            // ZDO stay. The third press summons again.
            PressKey();
            Assert.Equal("Dispelled Bat", LastMessage);
            Assert.Equal(others.GetComponent<Character>(), Assert.Single(Spirits()));
            Assert.Single(ZDOMan.instance.m_objectsByID.Values, z => z.m_prefab == "Ghost".GetStableHashCode());
            Assert.DoesNotContain(ZDOMan.instance.m_objectsByID.Values, z => z.m_prefab == "Bat".GetStableHashCode());
            PressKey();
            Assert.Equal("Summoned Bat", LastMessage);
        }

        [Fact]
        public void V3_ASpiritWithoutAnInstanceIsNamedByItsPrefab()
        {
            Load("typeOfSpirit = Wraith\n");
            PressKey();
            ZDO zdo = Spirits()[0].GetComponent<ZNetView>().GetZDO();
            // Destroying the GameObject leaves its ZDO behind. The dispel must still delete that
            // ZDO and name the spirit by its prefab.
            UnityEngine.Object.Destroy(Spirits()[0].gameObject);
            PressKey();
            Assert.Equal("Dispelled Wraith", LastMessage);
            Assert.Null(ZDOMan.instance.GetZDO(zdo.m_uid));
        }

        [Fact]
        public void V4_SpiritIsSetUpTamedFedPatrollingFireproofAndWithoutDrops()
        {
            // patrolRadius feeds the random move range directly, with a move interval of 3, and
            // the patrol point is wherever the spirit was placed.
            Load("patrolRadius = 7.5\n");
            PressKey();
            Character ghost = Spirits()[0];
            MonsterAI ai = ghost.GetComponent<MonsterAI>();
            Assert.Same(ghost.GetComponent<Tameable>(), ghost.m_tameable);
            Assert.Same(ai, ghost.m_tameableMonsterAI);
            Assert.Equal(new[] { "Wisp" }, ai.m_consumeItems.Select(i => i.name));
            Assert.Equal(7.5f, ai.m_randomMoveRange);
            Assert.Equal(3f, ai.m_randomMoveInterval);
            Assert.True(ai.m_patrol);
            Assert.Equal(ghost.transform.position, ai.m_patrolPoint);
            Assert.Equal(HitData.DamageModifier.Immune, ghost.m_damageModifiers.m_fire);
            Assert.True(ghost.m_tolerateSmoke);
            Assert.Null(ghost.GetComponent<CharacterDrop>());
        }

        [Fact]
        public void V4_BatsAreFedBlood()
        {
            // Bats get these two items in this order instead of the ghost's single Wisp.
            Load("typeOfSpirit = Bat\n");
            PressKey();
            Assert.Equal(new[] { "Bloodbag", "GiantBloodSack" }, Spirits()[0].GetComponent<MonsterAI>().m_consumeItems.Select(i => i.name));
        }

        [Fact]
        public void V5_MorningHidesAndMutesEveningShowsAgain()
        {
            Load();
            PressKey();
            Character ghost = Spirits()[0];
            MonsterAI ai = ghost.GetComponent<MonsterAI>();
            // Morning deactivates the spirit and silences its idle sound; evening reactivates it
            // and restores an idle chance of 0.5. Once despawnInDay is off, morning leaves the
            // spirit active.
            EnvMan.instance.OnMorning();
            Assert.False(ghost.gameObject.activeInHierarchy);
            Assert.Equal(0f, ai.m_idleSoundChance);
            EnvMan.instance.OnEvening();
            Assert.True(ghost.gameObject.activeInHierarchy);
            Assert.Equal(0.5f, ai.m_idleSoundChance);

            Cfg.despawnInDay.Value = false;
            EnvMan.instance.OnMorning();
            Assert.True(ghost.gameObject.activeInHierarchy);
        }

        [Fact]
        public void V6_TamedSpiritsAreNobodysEnemyUnlessGhostAttacks()
        {
            Load();
            PressKey();
            Character tamed = Spirits()[0];
            Character wild = WildOrOtherSpirit("Ghost", false, 1).GetComponent<Character>();
            // The check runs in both directions, and the wild ghost stays an enemy. Turning
            // ghostAttacks on makes the tamed spirit hostile at once, with no new summon.
            Assert.False(BaseAI.IsEnemy(tamed, player));
            Assert.False(BaseAI.IsEnemy(player, tamed));
            Assert.True(BaseAI.IsEnemy(wild, player));

            Cfg.ghostAttacks.Value = true;
            Assert.True(BaseAI.IsEnemy(tamed, player));
        }

        [Fact]
        public void V7_ReloadBringsTamedSpiritsBackSetUpAndLeavesWildOnesAlone()
        {
            // The giant, one extra bat and a wild ghost give three characters after ReloadObjects
            // rebuilds them from their ZDOs. The giant and the extra must come back with their
            // setup, while the wild ghost keeps its drops and has no Tameable.
            Load("typeOfSpirit = Bat\nnumberOfBats = 1\n");
            PressKey();
            WildOrOtherSpirit("Ghost", false, 1);
            ZNetScene.instance.ReloadObjects();
            List<Character> all = Spirits();
            Assert.Equal(3, all.Count);
            Character giant = all.Single(c => c.GetComponent<ZNetView>().GetZDO().GetBool(Haunted.SPIRIT_FLAG));
            Character extra = all.Single(c => c.m_name == "$enemy_bat" && c != giant);
            Character wild = all.Single(c => c.m_name == "$enemy_ghost");
            Assert.True(giant.m_tamed);
            Assert.True(giant.GetComponent<Tameable>().m_commandable);
            Assert.Equal(2.5f, giant.transform.localScale.x);
            Assert.Equal(new Color(0.1f, 0f, 0.1f), giant.GetComponentInChildren<SkinnedMeshRenderer>().material.color);
            Assert.Null(giant.GetComponent<CharacterDrop>());
            Assert.False(extra.GetComponent<Tameable>().m_commandable);
            Assert.Equal(1f, extra.transform.localScale.x);
            Assert.Null(wild.GetComponent<Tameable>());
            Assert.NotNull(wild.GetComponent<CharacterDrop>());
        }

        [Fact]
        public void V7_ASpiritLoadedByDayIsHidden()
        {
            Load();
            PressKey();
            // Daylight is set directly rather than through OnMorning, so the spirit must be hidden
            // as part of the reload without the morning event.
            EnvMan.instance.m_daylight = true;
            ZNetScene.instance.ReloadObjects();
            Assert.False(Spirits()[0].gameObject.activeInHierarchy);
        }

        [Fact]
        public void V8_PlayerSpawnRebuildsTheListOfOwnHaunts()
        {
            Load();
            PressKey();
            WildOrOtherSpirit("Wraith", true, 77);
            // After the list is cleared, OnSpawned must refill it with the player's own ghost
            // alone, leaving out the tamed wraith owned by 77.
            Haunted.HauntedZDOs.Clear();
            player.OnSpawned();
            ZDO own = Assert.Single(Haunted.HauntedZDOs);
            Assert.Equal("Ghost".GetStableHashCode(), own.m_prefab);
        }

        [Fact]
        public void V9_ConsoleCommandsAnswerAndHideTheirTextFromTheGame()
        {
            Load();
            global::Console console = global::Console.instance;
            // LogLevel here and loglevel below both reach the handler, so setting names are
            // matched regardless of case. A valid setting answers on the console, updates Cfg and
            // saves the value to the file.
            console.TryRunCommand("haunted LogLevel=Debug");
            Assert.Equal("Reset loglevel=debug", LastConsoleLine);
            Assert.Equal(Logging.LogLevels.Debug, Cfg.debugLevel.Value);
            Assert.Contains("debugLevel = Debug", File.ReadAllText(ConfigPath));

            // An unknown value or key answers "Not a valid setting", and a command without a value
            // answers "Not a valid command". None of these falls through to the game's
            // unknown-command reply, which only a command like help receives.
            console.TryRunCommand("haunted loglevel=Loud");
            Assert.Equal("Not a valid setting", LastConsoleLine);
            console.TryRunCommand("haunted foo=1");
            Assert.Equal("Not a valid setting", LastConsoleLine);
            console.TryRunCommand("haunted nonsense");
            Assert.Equal("Not a valid command", LastConsoleLine);
            console.TryRunCommand("haunted loglevel=");
            Assert.Equal("Not a valid command", LastConsoleLine);
            Assert.DoesNotContain(console.m_lines, l => l.StartsWith("Unknown command"));

            console.TryRunCommand("help");
            Assert.Equal("Unknown command help", LastConsoleLine);
        }

        [Fact]
        public void V9_ConfigCommandReloadsTheFile()
        {
            Load();
            // The file is edited on disk after load, and "haunted config" must re-read it for the
            // next summon to be a bat.
            File.WriteAllText(ConfigPath, File.ReadAllText(ConfigPath).Replace("typeOfSpirit = Ghost", "typeOfSpirit = Bat"));
            global::Console.instance.TryRunCommand("haunted config");
            Assert.Equal("Reset configuration", LastConsoleLine);
            PressKey();
            Assert.Equal("Summoned Bat", LastMessage);
        }

        [Fact]
        public void V9_DebugLinesShowOnlyAtDebugLevel()
        {
            Load();
            List<string> lines = new List<string>();
            Action<string> listen = lines.Add;
            // At the default Info level no log line mentions SummonAndDispelHaunt. After switching
            // to Debug, the second press, which dispels, must write one.
            BepInEx.Logging.ManualLogSource.LineWritten += listen;
            PressKey();
            Assert.DoesNotContain(lines, l => l.Contains("SummonAndDispelHaunt"));
            global::Console.instance.TryRunCommand("haunted loglevel=Debug");
            PressKey();
            BepInEx.Logging.ManualLogSource.LineWritten -= listen;
            Assert.Contains(lines, l => l.Contains("SummonAndDispelHaunt"));
        }

        [Fact]
        public void V10_TheServersSettingsReachEachClient()
        {
            // As server, each peer added gets exactly one package, and both packages carry the
            // same bytes. The manager is then destroyed, so the client Load below runs a single
            // plugin in the same folder.
            Load("numberOfBats = 4\nghostAttacks = true\n", server: true);
            ZNetPeer client = new ZNetPeer(new ZRpc(), 2), second = new ZNetPeer(new ZRpc(), 3);
            ZRoutedRpc.instance.AddPeer(client);
            ZRoutedRpc.instance.AddPeer(second);
            ZPackage sent = Assert.Single(client.m_rpc.m_sent);
            Assert.Equal(sent.GetArray(), Assert.Single(second.m_rpc.m_sent).GetArray());
            UnityEngine.Object.Destroy(manager);

            Load("numberOfBats = 0\n", server: false);
            // As client, nothing is sent to the server when it is added. Routing the server's
            // package in sets numberOfBats to 4 and ghostAttacks on in memory, while the file
            // keeps the client's own value of 0.
            ZNetPeer server = new ZNetPeer(new ZRpc(), 1);
            ZRoutedRpc.instance.AddPeer(server);
            Assert.Empty(server.m_rpc.m_sent);
            ZRoutedRpc.instance.RPC_RoutedRPC(server.m_rpc, sent);
            Assert.Equal(4, Cfg.numberOfBats.Value);
            Assert.True(Cfg.ghostAttacks.Value);
            Assert.Contains("numberOfBats = 0", File.ReadAllText(ConfigPath));
        }
    }
}
