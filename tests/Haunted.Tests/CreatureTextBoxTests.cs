/*
 * Checks that a CreatureTextBox shows its text on the HUD above a body chunk, follows it unless
 * told not to, and is removed once its owner stops resetting destroyTime, calling the owner's
 * NextLine only when its own time runs out.
 */
using UnityEngine;
using Xunit;

namespace Haunted.Tests
{
    public class CreatureTextBoxTests
    {
        /// <summary>
        /// A carryable object that counts NextLine calls, so the tests can see when the box hands
        /// over to the next line.
        /// </summary>
        class Talker : PlayerCarryableItem, CreatureTextBox.IHasCreatureTextBox
        {
            public int lines;
            public Talker(Room room) : base(new AbstractPhysicalObject(room.world, AbstractPhysicalObject.AbstractObjectType.Rock, null, new WorldCoordinate(0, 2, 1, -1), room.game.GetNewID())) { }
            public void NextLine() => lines++;
        }

        static (Room, Talker) Setup()
        {
            Room room = Host.NewRoom("######", "#....#", "#....#", "######");
            Talker talker = new Talker(room);
            talker.PlaceInRoom(room);
            // Terrain collision and gravity are off so the chunk moves only by the velocity each
            // test gives it.
            talker.CollideWithTerrain = false;
            talker.gravity = 0f;
            return (room, talker);
        }

        [Fact]
        public void R9_ShowsTextAboveTheChunkFollowsItAndCallsNextLineAfterItsTime()
        {
            (Room room, Talker talker) = Setup();
            // With the camera at (10, 5), the label should sit at the chunk's x minus 10 and its y
            // minus 5 plus 54.
            CreatureTextBox box = new CreatureTextBox("Hello", talker.firstChunk, killTime: 4);
            room.AddObject(box);
            Assert.Same(room.game.cameras[0].ReturnFContainer("HUD"), box.label.container);
            room.game.cameras[0].pos = new Vector2(10f, 5f);
            talker.firstChunk.vel = new Vector2(1f, 2f);
            // The owner keeps its box alive each tick; every other tick is an even one, the first too.
            Host.Run(room, 6, () => box.destroyTime = 0);
            Assert.Equal(0, talker.lines);
            Assert.Equal(talker.firstChunk.pos.x - 10f, box.label.x, 3);
            Assert.Equal(talker.firstChunk.pos.y - 5f + 54f, box.label.y, 3);
            Assert.Equal("Hello", box.label.text);
            // The seventh tick is past killTime 4, so the box calls NextLine once, hides its label
            // and empties its text, even though destroyTime is still being reset.
            Host.Run(room, 1, () => box.destroyTime = 0);
            Assert.Equal(1, talker.lines);
            Assert.True(box.slatedForDeletetion);
            Assert.False(box.label.isVisible);
            Assert.Equal("", box.label.text);
        }

        [Fact]
        public void R9_StaysWhereItWasWithoutFollowAndGoesWhenNotKeptAlive()
        {
            (Room room, Talker talker) = Setup();
            Vector2 start = talker.firstChunk.pos;
            // The chunk moves 3 per tick, yet the label must keep its starting x, because the last
            // argument is false.
            CreatureTextBox box = new CreatureTextBox("Hi", talker.firstChunk, 40, 0.5f, false);
            room.AddObject(box);
            talker.firstChunk.vel = new Vector2(3f, 0f);
            Host.Run(room, 2);
            Assert.Equal(start.x, box.label.x, 3);
            Assert.False(box.slatedForDeletetion);
            // No one resets destroyTime here, so the box is slated for deletion on the third tick,
            // and NextLine is not called because it was removed rather than timed out.
            Host.Run(room, 1);
            Assert.True(box.slatedForDeletetion);
            Assert.Equal(0, talker.lines);
        }
    }
}
