/*
 * Shows a text label above a creature's body chunk as a room cosmetic. The constructor takes its
 * start position from the chunk and builds an FLabel. Update keeps the position in step with the
 * chunk and counts down. DrawSprites turns the interpolated position into screen coordinates, and
 * AddToContainer puts the label in the HUD container. When the timer reaches zero, an owner that
 * implements IHasCreatureTextBox is told to go to its next line, and then the box is destroyed.
 */
using System;
using UnityEngine;
using RWCustom;
using Random = UnityEngine.Random;
namespace Haunted
{
    public class CreatureTextBox : CosmeticSprite
    {
        public IHasCreatureTextBox textBoxOwner;
        public BodyChunk chunk;
        public FLabel label;
        public int killTimer;
        public int destroyTime;
        public bool followChunk;
        public CreatureTextBox(string text,BodyChunk chunk,int killTime=40, float size=0.5f, bool followChunk = true)
        {
            // The cast gives null when the chunk's owner does not implement the interface. The
            // chunk itself must not be null, because its owner and positions are read here.
            this.textBoxOwner = chunk.owner as CreatureTextBox.IHasCreatureTextBox;
            this.chunk = chunk;
            this.followChunk = followChunk;
            this.pos = this.chunk.pos;
            this.lastPos = this.chunk.lastPos;
            this.killTimer = killTime;
            label = new FLabel("DisplayFont", text);
            label.anchorX = 0.5f;
            label.scale = size;
            destroyTime = 0;
        }
        public override void Update(bool eu)
        {
            destroyTime += 1;
            // destroyTime starts at 0 and goes up by one on each call, so the third Update sees 3
            // and destroys the box before any other step runs.
            if (this.chunk == null || this.destroyTime > 2)
            {
                this.Destroy();
                return;
            }
            if (followChunk)
            {
                this.pos = this.chunk.pos;
                this.lastPos = this.chunk.lastPos;
            }
            base.Update(eu);
            if (eu)
            {
                // killTimer only goes down on eu calls. A killTime of 0 or less goes negative and
                // never matches the zero check.
                this.killTimer--;
                if (this.killTimer == 0)
                {
                    if (this.textBoxOwner != null)
                    {
                        this.textBoxOwner.NextLine();
                    }
                    Destroy();
                }
            }
        }
        public override void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
        {
        }
        public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            // One hidden pixel sprite gives the leaser something to hold; the visible text is the
            // label, which the AddToContainer override attaches.
            sLeaser.sprites = new FSprite[1];
            sLeaser.sprites[0] = new FSprite("pixel", true);
            sLeaser.sprites[0].isVisible = false;
            this.AddToContainer(sLeaser, rCam, null);
        }
        public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            if (chunk != null)
            {
                // With lastPos (100,200), pos (110,200), timeStacker 0.5 and camPos (0,0), the
                // label is placed at (105,254), which is 54 units above the chunk.
                Vector2 vector = Vector2.Lerp(this.lastPos, this.pos, timeStacker);
                vector -= camPos;
                label.x = vector.x;
                label.y = vector.y + 54f;
            }
            base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
        }
        public override void Destroy()
        {
            // The label is not one of sLeaser's sprites, so it is hidden, emptied and taken out of
            // its container here rather than removed with the leaser.
            label.isVisible = false;
            label.text = string.Empty;
            label.RemoveFromContainer();
            base.Destroy();
        }
        public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            if (newContatiner == null)
            {
                // When no container is given, as in the call from InitiateSprites, the box draws
                // in the HUD layer.
                newContatiner = rCam.ReturnFContainer("HUD");
            }
            for (int i = sLeaser.sprites.Length - 1; i >= 0; i--)
            {
                sLeaser.sprites[i].RemoveFromContainer();
                // The label is added once for each leaser sprite, which is once here because
                // InitiateSprites makes one sprite.
                newContatiner.AddChild(label);
            }
        }
        public interface IHasCreatureTextBox
        {
            void NextLine();
        }
    }
}
