/*
 * Builds games and rooms for the tests. The Haunted plugin, the RainWorld object and the static
 * world are built once per process, because their hooks are static. After that, NewGame makes a
 * fresh RainWorldGame, makes it the current main loop and empties the static admin list. Tests run
 * one at a time because they share this state.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Haunted.Tests
{
    /// <summary>
    /// Plays the host as the example does: the plugin is loaded and the static world built once a
    /// process (its hooks are static), and each test gets a fresh game and room.
    /// </summary>
    public static class Host
    {
        static RainWorld rainWorld;

        public static RainWorldGame NewGame()
        {
            if (rainWorld == null)
            {
                // A new temporary config folder for each process keeps plugin config from earlier
                // runs out of the tests.
                Paths.ConfigPath = Path.Combine(Path.GetTempPath(), "haunted-rw-tests-" + Guid.NewGuid());
                new GameObject("BepInEx_Manager").AddComponent<Haunted>();
                rainWorld = new GameObject("Futile").AddComponent<RainWorld>();
                StaticWorld.InitStaticWorld();
            }
            RainWorldGame game = new RainWorldGame();
            // The new game becomes the current main loop, so code that reaches the game through
            // RainWorld finds this one.
            rainWorld.processManager.currentMainLoop = game;
            // connectedAdmins is static, so admins left over from an earlier test would still be
            // driving creatures.
            HauntedClient.connectedAdmins.Clear();
            return game;
        }

        public static Room NewRoom(params string[] map)
        {
            // The map rows are joined with newlines, one row per string, top row first.
            return NewGame().LoadRoom("TEST", string.Join("\n", map));
        }

        public static void Run(Room room, int ticks, Action eachTick = null)
        {
            for (int i = 0; i < ticks; i++)
            {
                // The callback runs before each update, so a value it sets is in place for that
                // tick.
                eachTick?.Invoke();
                room.game.Update();
            }
        }

        /// <summary>
        /// Searches every layer of physical objects and throws if none of type T exists.
        /// </summary>
        public static T Find<T>(Room room) where T : PhysicalObject => room.physicalObjects.SelectMany(l => l).OfType<T>().First();

        public static AbstractCreature Spawn(Room room, CreatureTemplate.Type type, int x, int y, EntityID? id = null)
        {
            // With no id given, the game hands out a new one; tests pass an EntityID to fix its
            // random seed.
            AbstractCreature creature = new AbstractCreature(room.world, StaticWorld.GetCreatureTemplate(type), null, new WorldCoordinate(room.abstractRoom.index, x, y, -1), id ?? room.game.GetNewID());
            room.abstractRoom.AddEntity(creature);
            creature.RealizeInRoom();
            return creature;
        }
    }
}
