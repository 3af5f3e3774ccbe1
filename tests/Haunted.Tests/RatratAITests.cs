/*
 * Checks RatratAI's behaviors in small rooms with a fixed random seed: wandering, going to a lure,
 * walking with a more dominant rat, heading to its den near the end of the rain cycle, fleeing a
 * feared player, and how its tracker represents creatures.
 */
using RWCustom;
using UnityEngine;
using Xunit;

namespace Haunted.Tests
{
    public class RatratAITests
    {
        Room room;
        Ratrat rat;

        void Load(params string[] map)
        {
            // A fixed seed makes the wandering and path choices the same on every run.
            UnityEngine.Random.seed = 7;
            room = Host.NewRoom(map);
            rat = Host.Find<Ratrat>(room);
        }

        /// <summary>
        /// Pads each row to 28 tiles between two walls, so it matches the 30-tile Wall.
        /// </summary>
        static string Row(string inside) => "#" + inside.PadRight(28, '.') + "#";
        static readonly string Wall = new string('#', 30);

        [Fact]
        public void R5_WandersByItselfOnOpenFloor()
        {
            Load(Wall, Row(""), Row("..R"), Wall);
            float start = rat.mainBodyChunk.pos.x, farthest = 0f;
            // Keeps the farthest distance reached, because the rat may wander back toward where it
            // started.
            Host.Run(room, 600, () => farthest = Mathf.Max(farthest, Mathf.Abs(rat.mainBodyChunk.pos.x - start)));
            Assert.Equal(RatratAI.Behavior.Idle, rat.AI.behavior);
            Assert.True(farthest > 60f);
        }

        [Fact]
        public void R5_GoesToALureInSightAndLosesInterestWhenItsTimeRunsOut()
        {
            Load(Wall, Row(""), Row("..R..........F"), Wall);
            FlyLure lure = Host.Find<FlyLure>(room);
            Host.Run(room, 150);
            Assert.Same(lure, rat.AI.lure);
            Assert.Equal(RatratAI.Behavior.Lure, rat.AI.behavior);
            Assert.True(Vector2.Distance(rat.mainBodyChunk.pos, lure.firstChunk.pos) < 40f);
            // Once the lure is gone, 80 ticks are enough for luredCounter to reach 0 and the rat
            // to go back to Idle.
            lure.Destroy();
            Host.Run(room, 80);
            Assert.Equal(0, rat.AI.luredCounter);
            Assert.Equal(RatratAI.Behavior.Idle, rat.AI.behavior);
        }

        [Fact]
        public void R5_WalksWithAMoreDominantRatItTouches()
        {
            Load(Wall, Row(""), Row("..R"), Wall);
            Ratrat leader = (Ratrat)Host.Spawn(room, EnumExt_Haunted.Ratrat, 20, 1).realizedCreature;
            // With dominance 1 against 0, the spawned rat leads and the first rat follows.
            leader.abstractCreature.personality.dominance = 1f;
            rat.abstractCreature.personality.dominance = 0f;
            Host.Run(room, 50);
            foreach (BodyChunk c in leader.bodyChunks)
            {
                // Moving every chunk of the leader onto the rat makes the two touch.
                c.HardSetPosition(rat.mainBodyChunk.pos);
            }
            Host.Run(room, 1);
            // After one tick the follower takes the leader's destination as walkWithRat, and the
            // leader follows no one; on the next tick that spot becomes the follower's path
            // destination.
            Assert.Equal(leader.AI.pathFinder.GetDestination, rat.AI.walkWithRat);
            Assert.Null(leader.AI.walkWithRat);
            Host.Run(room, 1);
            Assert.Equal(rat.AI.walkWithRat, rat.AI.pathFinder.GetDestination);
            WorldCoordinate spot = rat.AI.walkWithRat.Value;
            leader.Destroy();
            // With the leader destroyed, 300 ticks later the rat has dropped walkWithRat and
            // chosen a new destination.
            Host.Run(room, 300);
            Assert.Null(rat.AI.walkWithRat);
            Assert.NotEqual(spot, rat.AI.pathFinder.GetDestination);
        }

        [Fact]
        public void R5_HeadsForItsDenAsRainComes()
        {
            Load(Wall, Row(""), Row("..R"), "#########################2####");
            Host.Run(room, 20);
            Assert.False(rat.AI.WantToStayInDenUntilEndOfCycle());
            // Sets the timer 300 ticks before the cycle ends; after 250 more ticks the rat wants
            // to stay in its den and is already in it.
            room.world.rainCycle.timer = room.world.rainCycle.cycleLength - 300;
            Host.Run(room, 250);
            Assert.True(rat.AI.WantToStayInDenUntilEndOfCycle());
            Assert.True(rat.abstractCreature.InDen);
        }

        [Fact]
        public void R5_FleesFromAFearedPlayerWhileItLives()
        {
            Load(Wall, Row(""), Row("........P..R"), Wall);
            Player player = Host.Find<Player>(room);
            // This changes the shared static world, so the finally block rebuilds it and later
            // tests get the normal relationships.
            StaticWorld.EstablishRelationship(EnumExt_Haunted.Ratrat, CreatureTemplate.Type.Slugcat, new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Afraid, 1f));
            try
            {
                Host.Run(room, 100);
                Assert.Equal(RatratAI.Behavior.Flee, rat.AI.behavior);
                Assert.True(rat.AI.fear > 0.3f);
                Assert.True(rat.mainBodyChunk.pos.x - player.mainBodyChunk.pos.x > 200f);
                WorldCoordinate here = rat.abstractCreature.pos;
                // Travel cost of one step along row 1 to column x; a step to column 10, next to
                // the player, must cost more than 1 over a step to column 26.
                PathCost Cost(int x) => rat.AI.TravelPreference(new MovementConnection(MovementConnection.MovementType.Standard, here, new WorldCoordinate(0, x, 1, -1), 1), new PathCost(1f, PathCost.Legality.Allowed));
                Assert.True(Cost(10).resistance > Cost(26).resistance + 1f);

                // Once the player is dead, two ticks later both the threat and the fear intensity
                // are zero.
                player.Die();
                Host.Run(room, 2);
                Assert.Equal(0f, rat.AI.threatTracker.Utility());
                Assert.Equal(0f, rat.AI.relationshipTracker.relationships[0].currentRelationship.intensity);
            }
            finally
            {
                StaticWorld.InitStaticWorld();
            }
        }

        [Fact]
        public void R5_SmallCreaturesGetSimpleTrackerRepresentations()
        {
            Load(Wall, Row(""), Row("..R..f..P"), Wall);
            Host.Run(room, 2);
            // The fly gets a simple representation, and the player gets an elaborate one.
            Assert.IsType<Tracker.SimpleCreatureRepresentation>(rat.AI.tracker.RepresentationForCreature(Host.Find<Fly>(room).abstractCreature));
            Assert.IsType<Tracker.ElaborateCreatureRepresentation>(rat.AI.tracker.RepresentationForCreature(Host.Find<Player>(room).abstractCreature));
        }
    }
}
