/*
 * Draws the creature from two sprites whose images are picked by name from the animation state and
 * frame that Mario sets during its update. Each draw places both sprites at the interpolated
 * position of body chunk 0 and mirrors them by the facing direction. The second sprite sits in the
 * Foreground container and is shown only while climbing, when it gets the same image as the first.
 */
using RWCustom;
using UnityEngine;

namespace Haunted
{
    public class MarioGraphics : GraphicsModule
    {
        public MarioGraphics(PhysicalObject ow) : base(ow, internalContainers: false)
        {
            player = ow as Mario;
        }

        public override void Reset()
        {
            base.Reset();
        }

        public override void Update()
        {
            base.Update();
            if (culled)
            {
                return;
            }
        }

        /// <summary>
        /// Loads the sprite atlas before creating sprites, since the sprites are built from its
        /// element names. Both sprites are drawn at double size.
        /// </summary>
        public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            CustomAtlases.FetchAtlas("MarioSprites");
            sLeaser.sprites = new FSprite[2];
            sLeaser.sprites[0] = new FSprite("MarioIdle");
            sLeaser.sprites[0].scale = 2f;
            sLeaser.sprites[1] = new FSprite("MarioClimb0");
            sLeaser.sprites[1].scale = 2f;
            AddToContainer(sLeaser, rCam, null);
            base.InitiateSprites(sLeaser, rCam);
        }

        public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            // A null container means the default Midground. Sprite 1 always goes to Foreground
            // whatever container is passed.
            if (newContatiner == null)
            {
                newContatiner = rCam.ReturnFContainer("Midground");
            }

            for (int i = 0; i < sLeaser.sprites.Length; i++)
            {
                if (i == 1)
                {
                    rCam.ReturnFContainer("Foreground").AddChild(sLeaser.sprites[i]);
                    continue;
                }
                newContatiner.AddChild(sLeaser.sprites[i]);
            }
        }

        public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            if (culled)
            {
                return;
            }
            Vector2 vector = Vector2.Lerp(player.bodyChunks[0].lastPos, player.bodyChunks[0].pos, timeStacker);
            // Hidden every frame and only re-shown by the climb branch, so the overlay disappears
            // as soon as climbing stops.
            sLeaser.sprites[1].isVisible = false;
            for (int i = 0; i < sLeaser.sprites.Length; i++)
            {
                sLeaser.sprites[i].x = vector.x - camPos.x;
                sLeaser.sprites[i].y = vector.y - camPos.y;
                // Doubles the scale and takes its sign from flipDirection, so -1 mirrors the
                // sprite.
                sLeaser.sprites[i].scaleX = player.flipDirection * 2f;
                // Anchored low so the image extends mostly above chunk 0, the lower chunk.
                sLeaser.sprites[i].anchorY = 0.27f;
            }
            string spriteName = "MarioIdle";
            if (player.dead)
            {
                spriteName = "MarioDead";
            }
            else if (player.animation == Mario.AnimationIndex.Walk)
            {
                spriteName = "MarioRun" + player.animationFrame;
                // A negative product means the velocity and the held direction have opposite
                // signs. For example, moving right at +3 while holding left (-1) gives -3, which
                // selects the skid image.
                if (player.bodyChunks[0].vel.x * player.input[0].x < 0)
                {
                    spriteName = "MarioTurnSkid";
                }
            }
            else if (player.animation == Mario.AnimationIndex.InAir)
            {
                spriteName = "MarioJump";
            }
            else if (player.animation == Mario.AnimationIndex.Swim)
            {
                spriteName = "MarioSwim" + player.animationFrame;
            }
            else if (player.animation == Mario.AnimationIndex.Climb)
            {
                // Clamps the frame back to 0 on the player itself, because climb images exist only
                // for frames 0 and 1.
                if (player.animationFrame > 1)
                {
                    player.animationFrame = 0;
                }
                // Adds a "B" to the name when the current climb tile has a horizontal beam, then
                // appends the frame. For example, frame 1 on a horizontal beam gives
                // "MarioClimbB1".
                spriteName = "MarioClimb" + (player.climbPole.HasValue && player.room.GetTile(new IntVector2(player.climbPole.Value.x, player.climbPole.Value.y)).horizontalBeam ? "B" : "") + player.animationFrame;
                sLeaser.sprites[1].element = Futile.atlasManager.GetElementWithName(spriteName);
                sLeaser.sprites[1].isVisible = true;
            }
            sLeaser.sprites[0].element = Futile.atlasManager.GetElementWithName(spriteName);

            base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
        }

        public override void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
        {
        }

        /// <summary>
        /// Set from the constructor's owner through an `as` cast, so it is null if the owner is not
        /// a Mario.
        /// </summary>
        public Mario player;
    }
}
