/*
 * Drives Mario through HauntedClient.ReadLine input lines, with an admin profile pointed at the
 * Mario found in each small room. Mario's movement, animations and drawn sprite names are then
 * checked over game ticks. In these tests the input bits are read as 1 up, 2 down, 4 right, 8
 * left, 16 jump and 32 throw. Sprite 0 holds the current frame, and sprite 1 is a second sprite
 * that shows only while climbing a vertical beam.
 */
using System.Collections.Generic;
using UnityEngine;
using Xunit;

namespace Haunted.Tests
{
    /// <summary>Mario driven by an admin's buttons, as HauntedClient joins them, in rooms of the stand-in game.</summary>
    public class MarioTests
    {
        Room room;
        Mario mario;

        Mario Load(params string[] map)
        {
            room = Host.NewRoom(map);
            mario = Host.Find<Mario>(room);
            // The profile is added directly instead of through a join line, so "input m" lines
            // reach this Mario.
            HauntedClient.connectedAdmins.Add(new HauntedClient.AdminProfile { name = "m", netPlayer = mario.abstractCreature });
            // Ten ticks first, so Mario settles and is drawn before any button is pressed.
            Host.Run(room, 10);
            return mario;
        }

        /// <summary>
        /// Null until the camera has a leaser for Mario's graphics.
        /// </summary>
        FSprite Sprite(int i = 0) => room.game.cameras[0].LeaserOf(mario.graphicsModule)?.sprites[i];

        /// <summary>Holds the buttons for the ticks given and returns the sprites drawn.</summary>
        HashSet<string> Hold(int bits, int ticks)
        {
            HauntedClient.ReadLine("input m " + bits);
            HashSet<string> drawn = new HashSet<string>();
            // Records the frame name before each tick and once more after the last, so short-lived
            // frames are caught.
            Host.Run(room, ticks, () => drawn.Add(Sprite()?.element.name));
            drawn.Add(Sprite()?.element.name);
            return drawn;
        }

        static readonly string[] Floor = { "##############################", "#............................#", "#M...........................#", "##############################" };

        [Fact]
        public void R4_WalksRightDrawingTheRunFramesAndRunsFasterWithThrow()
        {
            Load(Floor);
            Assert.Equal("MarioIdle", Sprite().element.name);
            HashSet<string> drawn = Hold(4, 40);
            Assert.Subset(drawn, new HashSet<string> { "MarioRun0", "MarioRun1", "MarioRun2" });
            Assert.InRange(mario.vel.x, 4.5f, 6f);
            // Right alone ends up between 4.5 and 6; adding throw must reach 7.5 to 9.
            Hold(4 | 32, 30);
            Assert.InRange(mario.vel.x, 7.5f, 9f);
            // Pressing left while moving right must show the skid frame within five ticks.
            Assert.Contains("MarioTurnSkid", Hold(8, 5));
        }

        [Fact]
        public void R4_JumpLeavesTheGroundAndATappedJumpHopsLower()
        {
            // Each call loads a fresh room, so the tapped and held jumps start from the same
            // ground.
            float Peak(int heldTicks)
            {
                Load("#####", "#...#", "#...#", "#...#", "#...#", "#...#", "#...#", "#...#", "#.M.#", "#####");
                float ground = mario.firstChunk.pos.y, peak = ground;
                HashSet<string> drawn = Hold(16, heldTicks);
                HauntedClient.ReadLine("input m 0");
                Host.Run(room, 40, () => { peak = Mathf.Max(peak, mario.firstChunk.pos.y); drawn.Add(Sprite().element.name); });
                Assert.Contains("MarioJump", drawn);
                // A contact point y of -1 means Mario is back on the floor when the 40 ticks end.
                Assert.Equal(-1, mario.firstChunk.ContactPoint.y);
                return peak - ground;
            }
            // A one-tick jump must still rise over 5 units, and a 20-tick hold must rise more than
            // 20 units above that.
            float tapped = Peak(1), held = Peak(20);
            Assert.True(tapped > 5f);
            Assert.True(held > tapped + 20f);
        }

        [Fact]
        public void R4_ClimbsAVerticalBeamShowingTheForegroundSpriteAndJumpsOff()
        {
            Load("#######", "#.....#", "#..|..#", "#..|..#", "#..|..#", "#.M|..#", "#######");
            Assert.False(Sprite(1).isVisible);
            float start = mario.firstChunk.pos.y;
            // Up with right for ten ticks gets Mario onto the beam, then up alone climbs it more
            // than 30 units.
            Hold(1 | 4, 10);
            HashSet<string> drawn = Hold(1, 15);
            Assert.NotNull(mario.climbPole);
            Assert.Subset(drawn, new HashSet<string> { "MarioClimb0", "MarioClimb1" });
            Assert.True(mario.bodyChunks[1].pos.y > start + 30f);
            Assert.True(Sprite(1).isVisible);
            // While climbing, sprite 1 is shown in the Foreground container.
            Assert.Same(room.game.cameras[0].ReturnFContainer("Foreground"), Sprite(1).container);
            // A single tick of jump lets go of the beam, and 20 idle ticks later sprite 1 is
            // hidden again.
            Hold(16, 1);
            Assert.Null(mario.climbPole);
            Hold(0, 20);
            Assert.False(Sprite(1).isVisible);
        }

        [Fact]
        public void R4_HangsFromAHorizontalBeamAndDownLetsGo()
        {
            Load("########", "#......#", "#M-----#", "########");
            Hold(1 | 4, 10);
            Assert.NotNull(mario.climbPole);
            float start = mario.bodyChunks[1].pos.x;
            Assert.Subset(Hold(4, 30), new HashSet<string> { "MarioClimbB0", "MarioClimbB1" });
            Assert.True(mario.bodyChunks[1].pos.x > start + 30f);
            // One tick of down drops Mario from the horizontal beam.
            Hold(2, 1);
            Assert.Null(mario.climbPole);
        }

        [Fact]
        public void R4_SwimsInWater()
        {
            Load("#######", "#.....#", "#~~M~~#", "#~~~~~#", "#######");
            HashSet<string> drawn = Hold(4, 30);
            Assert.Equal(Mario.AnimationIndex.Swim, mario.animation);
            Assert.Contains(drawn, s => s.StartsWith("MarioSwim"));
        }

        [Fact]
        public void R4_GoesThroughAShortcutToItsOtherEnd()
        {
            // Walking left takes Mario into the shortcut on the left wall, and the checks expect
            // him out near its other end, tiles 8 to 10, in the same room.
            Load("############", "#..........#", "1M........1#", "############");
            Hold(8, 18);
            Assert.InRange(room.GetTilePosition(mario.firstChunk.pos).x, 8, 10);
            Assert.Same(room, mario.room);
            // After coming out he runs normally, and sprite 1 stays hidden.
            Assert.Contains(Hold(8, 10), s => s.StartsWith("MarioRun"));
            Assert.False(Sprite(1).isVisible);
        }

        [Fact]
        public void R4_StompsACreatureBelowAndBounces()
        {
            Load("#####", "#.M.#", "#...#", "#...#", "#...#", "#...#", "#.L.#", "#####");
            Lizard lizard = Host.Find<Lizard>(room);
            // Waits up to 40 ticks for Mario to fall onto the lizard, stopping at the first tick
            // that does damage.
            for (int i = 0; i < 40 && lizard.State.damage == 0f; i++)
            {
                Host.Run(room, 1);
            }
            Assert.True(lizard.State.damage > 0f);
            Assert.True(lizard.Stunned);
            // An upward speed above 5 after the stomp is the bounce.
            Assert.True(mario.firstChunk.vel.y > 5f);
        }

        [Fact]
        public void R4_ADeadMarioDrawsMarioDead()
        {
            Load(Floor);
            mario.Die();
            Assert.Contains("MarioDead", Hold(4, 2));
        }
    }
}
