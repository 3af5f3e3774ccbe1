/*
 * Exercises the Ratrat creature through the Host helpers. Load builds a room from text rows, fixes
 * the Unity random seed, finds the rat and runs five frames. Each test then changes rat or player
 * state and advances frames with Host.Run before checking the result. The room and rat fields are
 * shared by every helper and are replaced whenever Load runs again. The colour test steers the
 * ID-based colouring by searching random seeds.
 */
using System.Linq;
using RWCustom;
using UnityEngine;
using Xunit;

namespace Haunted.Tests
{
    public class RatratTests
    {
        Room room;
        Ratrat rat;

        /// <summary>
        /// Pads the inside with dots to width minus two and wraps it in '#', so Row("..R") at width
        /// 30 is '#', "..R", 25 dots and '#', 30 characters in all. PadRight never shortens, so an
        /// inside longer than width minus two makes a row wider than the walls; this is why the
        /// long lure map passes width 48 to both rows and walls.
        /// </summary>
        static string Row(string inside, int width = 30) => "#" + inside.PadRight(width - 2, '.') + "#";
        static string Wall(int width = 30) => new string('#', width);

        void Load(params string[] map)
        {
            // The seed is set before the room is built, so every Load with the same map starts
            // from the same random state. The five frames after finding the rat let the room
            // settle before a test acts.
            UnityEngine.Random.seed = 11;
            room = Host.NewRoom(map);
            rat = Host.Find<Ratrat>(room);
            Host.Run(room, 5);
        }

        void LoadStill(string row = "..R.P.F", int width = 30)
        {
            Load(Wall(width), Row("", width), Row(row, width), Wall(width));
            // Assigned after Load's five frames, so those frames run with whatever control the rat
            // was created with.
            rat.netControl = new Ratrat.NetControl(new HauntedClient.AdminProfile());
        }

        /// <summary>
        /// Tests keep the returned array across later frames and read visibility and colour from it
        /// after Run or ApplyPalette.
        /// </summary>
        FSprite[] Sprites(PhysicalObject obj) => room.game.cameras[0].LeaserOf(obj.graphicsModule).sprites;

        [Fact]
        public void R7_ThePlayerPicksARatUpOneHandedAndEatsItInThreeBites()
        {
            LoadStill();
            Player player = Host.Find<Player>(room);
            Assert.Equal(Player.ObjectGrabability.OneHand, player.Grabability(rat));
            Assert.True(player.PickUp(rat));
            // The first bite kills the rat and the second adds no food. The third adds one food,
            // empties the grasp and plays the final-bite sound. Three more frames then remove the
            // rat from the first layer of physical objects.
            player.BiteHeld(true);
            Assert.True(rat.dead);
            player.BiteHeld(true);
            Assert.Equal(0, player.foodInStomach);
            player.BiteHeld(true);
            Assert.Equal(1, player.foodInStomach);
            Assert.Null(player.grasps[0]);
            Assert.Equal(SoundID.Slugcat_Final_Bite_Fly, room.soundsPlayed.Last());
            Host.Run(room, 3);
            Assert.DoesNotContain(rat, room.physicalObjects[0]);
        }

        [Fact]
        public void R7_ASpearPassingThroughARatImpalesIt()
        {
            Load(Wall(), Row(""), Row("J........R"), Wall());
            Spear spear = Host.Find<Spear>(room);
            rat.netControl = new Ratrat.NetControl(new HauntedClient.AdminProfile());
            // The spear starts at (50, 30) and is thrown along +x at 15 with no thrower, so within
            // 20 frames it crosses the row and must stick in the rat.
            spear.firstChunk.HardSetPosition(new Vector2(50f, 30f));
            spear.Thrown(null, new Vector2(1f, 0f), 15f);
            Host.Run(room, 20);
            Assert.Same(rat, spear.stuckInCreature);
            Assert.True(rat.dead);
        }

        [Fact]
        public void R7_ALureOutOfSightOrFartherThan800IsNotTaken()
        {
            // A '#' between rat and lure blocks sight. The second map keeps the lure on open floor
            // but far along a 48-wide room, and in both cases 150 frames pass without the AI
            // taking it.
            LoadStill(".R...#...F");
            Host.Run(room, 150);
            Assert.Null(rat.AI.lure);
            // This replaces room and rat, so the Run and assertion that follow concern only the
            // far lure.
            LoadStill(".R.........................................F", 48);
            Host.Run(room, 150);
            Assert.Null(rat.AI.lure);
        }

        [Fact]
        public void R6_HidesInItsHiveUntilGrabbedWhileSinkingOrKilled()
        {
            LoadStill();
            Player player = Host.Find<Player>(room);
            Vector2 hive = rat.mainBodyChunk.pos;
            // With the hive at the rat's own position, five frames leave hide false but already
            // make the rat immune to weapons and free of terrain collision. A pickup at this stage
            // clears hideHive and makes it hittable again.
            rat.hideHive = hive;
            Host.Run(room, 5);
            Assert.False(rat.hide);
            Assert.False(rat.canBeHitByWeapons);
            Assert.False(rat.CollideWithTerrain);
            player.PickUp(rat);
            Assert.Null(rat.hideHive);
            Assert.True(rat.canBeHitByWeapons);
            player.grasps[0].Release();

            // After 25 frames the rat is hiding 20 below the hive, so a pickup fails and leaves
            // both grasp and grabbedBy empty. Dying clears the hive and puts the rat back exactly
            // on the hive point.
            rat.hideHive = hive;
            Host.Run(room, 25);
            Assert.True(rat.hide);
            Assert.Equal(hive.y - 20f, rat.mainBodyChunk.pos.y, 3);
            player.PickUp(rat);
            Assert.Null(player.grasps[0]);
            Assert.Empty(rat.grabbedBy);
            rat.Die();
            Assert.Null(rat.hideHive);
            Assert.Equal(hive, rat.mainBodyChunk.pos);
        }

        [Fact]
        public void R6_DragsWhatItBitUntilTheHoldEndsOrItIsTooFar()
        {
            LoadStill();
            FlyLure item = Host.Find<FlyLure>(room);
            rat.bitten = item;
            rat.biteHold = 10;
            // Starting 25 to the right, one frame must pull the item within 17.5 of the rat's
            // first chunk. After the remaining nine frames of the ten-frame hold, the bite ends by
            // itself.
            item.firstChunk.pos = rat.firstChunk.pos + new Vector2(25f, 0f);
            Host.Run(room, 1);
            Assert.True(Vector2.Distance(rat.firstChunk.pos, item.firstChunk.pos) <= 17.5f);
            Host.Run(room, 9);
            Assert.Null(rat.bitten);

            rat.bitten = item;
            rat.biteHold = 10;
            // At 60 away the bite is dropped on the very first frame, and biteHold is zeroed
            // rather than left to run out.
            item.firstChunk.HardSetPosition(rat.firstChunk.pos + new Vector2(60f, 0f));
            Host.Run(room, 1);
            Assert.Null(rat.bitten);
            Assert.Equal(0, rat.biteHold);
        }

        [Fact]
        public void R6_AHeadHitCountsMoreAndAnUnconsciousRatTwitches()
        {
            LoadStill();
            Ratrat other = (Ratrat)Host.Spawn(room, EnumExt_Haunted.Ratrat, 8, 1).realizedCreature;
            // Both rats take the same 0.1 blunt damage with 5 stun, one on bodyChunks[0] and the
            // other on bodyChunks[1]. The chunk-0 hit must give more than twice the damage and
            // more than twice the stun.
            rat.Violence(null, null, rat.firstChunk, null, Creature.DamageType.Blunt, 0.1f, 5f);
            other.Violence(null, null, other.bodyChunks[1], null, Creature.DamageType.Blunt, 0.1f, 5f);
            Assert.True(rat.State.damage > 2f * other.State.damage);
            Assert.True(rat.stun > 2 * other.stun);

            rat.Stun(200);
            // While the rat is stunned for 200 frames, the callback adds up its second chunk's
            // speed over 100 frames. A total above 20 shows it keeps moving while unconscious.
            float moved = 0f;
            Host.Run(room, 100, () => moved += rat.bodyChunks[1].vel.magnitude);
            Assert.True(moved > 20f);
        }

        [Fact]
        public void R6_ComesOutOfAShortcutWithItsChunksInLine()
        {
            LoadStill();
            // Replacing the row's leading '#' with '1' makes tile (0, 1) the shortcut opening. The
            // rat must come out with its chunks 15 apart along +x: the head at 22.5 and the rear
            // at 7.5 from the tile middle, with the rear chunk moving at 2.
            Room exitRoom = Host.NewRoom(Wall(), "1" + Row("").Substring(1), Wall());
            rat.SpitOutOfShortCut(new IntVector2(0, 1), exitRoom, true);
            Vector2 middle = exitRoom.MiddleOfTile(new IntVector2(0, 1));
            Assert.Equal(middle + new Vector2(22.5f, 0f), rat.bodyChunks[0].pos);
            Assert.Equal(middle + new Vector2(7.5f, 0f), rat.bodyChunks[1].pos);
            Assert.Equal(new Vector2(2f, 0f), rat.bodyChunks[1].vel);
        }

        [Fact]
        public void R6_GraphicsKeepTheFeetUnderAWalkingRatAndShowWhatIsLeftOfIt()
        {
            Load(Wall(), Row(""), Row("..R"), Wall());
            RatratGraphics g = (RatratGraphics)rat.graphicsModule;
            float bob = 0f;
            // The callback keeps the largest stride seen over 100 walking frames, which must
            // exceed 0.5. Each foot must then rest at height 19 to one decimal, within 20
            // horizontally of the head chunk.
            Host.Run(room, 100, () => bob = Mathf.Max(bob, g.stride));
            Assert.True(bob > 0.5f);
            for (int i = 0; i < 2; i++)
            {
                Assert.Equal(20f - 1f, g.feet[i, 0].y, 1);
                Assert.True(Mathf.Abs(g.feet[i, 0].x - rat.bodyChunks[0].pos.x) < 20f);
            }
            FSprite[] sprites = Sprites(rat);
            Assert.True(sprites[3].isVisible);
            // Lowering bites hides sprites in stages, each shown after one frame. At 2, sprite 3
            // goes while sprite 1 stays; at 1, sprites 1 and 4 are hidden too.
            rat.bites = 2;
            Host.Run(room, 1);
            Assert.False(sprites[3].isVisible);
            Assert.True(sprites[1].isVisible);
            rat.bites = 1;
            Host.Run(room, 1);
            Assert.False(sprites[1].isVisible);
            Assert.False(sprites[4].isVisible);
        }

        [Fact]
        public void R6_SomeRatsAreWhiteOrRareColoursTheSameEveryTimeAndRandomIsLeftAlone()
        {
            // Tries seeds 1, 2, 3 and upward, and returns the first whose first two Random.value
            // draws satisfy the predicate; it loops forever if none does. The seed becomes the
            // EntityID number, so the test expects the colour rolls to follow from that number.
            int Seed(System.Func<float, float, bool> rolls)
            {
                for (int s = 1; ; s++)
                {
                    UnityEngine.Random.seed = s;
                    if (rolls(UnityEngine.Random.value, UnityEngine.Random.value))
                    {
                        return s;
                    }
                }
            }
            LoadStill();
            RoomCamera camera = room.game.cameras[0];
            // Under these thresholds, a first roll below 0.044 gives a white rat with sprite 5 at
            // (1, 0.2, 0.2). A first roll at or above 0.044 with a second below 0.015 gives a rare
            // colour, and anything else gives the palette's black.
            Ratrat white = (Ratrat)Host.Spawn(room, EnumExt_Haunted.Ratrat, 6, 1, new EntityID(-1, Seed((a, b) => a < 0.044f))).realizedCreature;
            Ratrat rare = (Ratrat)Host.Spawn(room, EnumExt_Haunted.Ratrat, 8, 1, new EntityID(-1, Seed((a, b) => a >= 0.044f && b < 0.015f))).realizedCreature;
            Assert.Equal(Color.white, Sprites(white)[0].color);
            Assert.Equal(new Color(1f, 0.2f, 0.2f), Sprites(white)[5].color);
            Ratrat plain = (Ratrat)Host.Spawn(room, EnumExt_Haunted.Ratrat, 10, 1, new EntityID(-1, Seed((a, b) => a >= 0.044f && b >= 0.015f))).realizedCreature;
            Assert.Equal(camera.currentPalette.blackColor, Sprites(plain)[0].color);
            Color rareColour = Sprites(rare)[0].color;
            Assert.NotEqual(camera.currentPalette.blackColor, rareColour);
            Assert.NotEqual(Color.white, rareColour);

            // Seeds 12345 and draws one value, then reseeds and repaints. The rare colour must
            // come out the same and the next global draw must be unchanged, so ApplyPalette does
            // not consume the shared Random stream.
            UnityEngine.Random.seed = 12345;
            float next = UnityEngine.Random.value;
            UnityEngine.Random.seed = 12345;
            rare.graphicsModule.ApplyPalette(camera.LeaserOf(rare.graphicsModule), camera, camera.currentPalette);
            Assert.Equal(rareColour, Sprites(rare)[0].color);
            Assert.Equal(next, UnityEngine.Random.value);

            // Over IDs 1 to 1000, the thresholds predict about 44 whites (0.044 × 1000) and about
            // 14 rares (0.956 × 0.015 × 1000), which the ranges 30–60 and 5–25 bracket.
            int whites = 0, rares = 0;
            for (int id = 1; id <= 1000; id++)
            {
                plain.abstractCreature.ID = new EntityID(-1, id);
                plain.graphicsModule.ApplyPalette(camera.LeaserOf(plain.graphicsModule), camera, camera.currentPalette);
                Color c = Sprites(plain)[0].color;
                whites += c == Color.white ? 1 : 0;
                rares += c != Color.white && c != camera.currentPalette.blackColor ? 1 : 0;
            }
            Assert.InRange(whites, 30, 60);
            Assert.InRange(rares, 5, 25);
        }
    }
}
