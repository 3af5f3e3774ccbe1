/*
 * Draws a small two-chunk creature from the Ratrat it belongs to. Each tick, Update moves two foot
 * points and a vertical bob called stride. DrawSprites then interpolates these, together with the
 * chunk positions, to place six sprites. Each of feet and stride keeps the current value and the
 * previous tick's value, so drawing can blend between ticks by timeStacker. InitiateSprites fixes
 * the sprite index order that DrawSprites and ApplyPalette rely on. ApplyPalette takes its colors
 * from a seed tied to the creature's ID, so a given creature always gets the same colors.
 */
using System;
using BepInEx;
using UnityEngine;
using System.Collections.Generic;

namespace Haunted
{
    public class RatratGraphics : GraphicsModule
    {
        public Ratrat rat;
        /// <summary>
        /// feet[i, 0] is foot i's current position and feet[i, 1] is its position on the previous
        /// tick. Reset and SuckedIntoShortCut set all four entries to the rear chunk.
        /// </summary>
        public Vector2[,] feet;
        /// <summary>
        /// Vertical offset added to the rear chunk when drawing; lastStride holds the previous
        /// tick's value for interpolation.
        /// </summary>
        public float stride;
        public float lastStride;
        public RatratGraphics(PhysicalObject ow) : base(ow, false)
        {
            this.rat = ow as Ratrat;
            this.feet = new Vector2[2, 2];
            List<BodyPart> list = new List<BodyPart>();
            // No body parts are registered, so bodyParts is an empty array.
            this.bodyParts = list.ToArray();
        }
        public override void Reset()
        {
            for (int i = 0; i < 2; i++)
            {
                // Snapping both current and previous entries stops DrawSprites from lerping legs
                // from a stale spot.
                this.feet[0, i] = this.rat.bodyChunks[1].pos;
                this.feet[1, i] = this.rat.bodyChunks[1].pos;
            }
        }
        public override void SuckedIntoShortCut(Vector2 shortCutPosition)
        {
            for (int i = 0; i < 2; i++)
            {
                this.feet[0, i] = this.rat.bodyChunks[1].pos;
                this.feet[1, i] = this.rat.bodyChunks[1].pos;
            }
        }
        public override void Update()
        {
            base.Update();
            if (!base.culled)
            {
                float num = 1f;
                this.lastStride = this.stride;
                // The current positions are copied into the history column before any foot moves,
                // so DrawSprites blends last tick into this tick.
                this.feet[0, 1] = this.feet[0, 0];
                this.feet[1, 1] = this.feet[1, 0];
                for (int i = 0; i < 2; i++)
                {
                    // A foot stays planted only while the rat is conscious and the IsTileSolid(1,
                    // 0, -1) check holds; otherwise it follows the rear chunk.
                    if (this.rat.Consious && this.rat.IsTileSolid(1, 0, -1))
                    {
                        // A foot is replanted when it is more than 18 units from both chunks, or
                        // when it sits above the front chunk. A foot 20 from the rear and 25 from
                        // the front moves, but one 20 from the rear and 10 from the front stays.
                        if ((Vector2.Distance(this.feet[i, 0], this.rat.bodyChunks[1].pos) > 18f * num && Vector2.Distance(this.feet[i, 0], this.rat.bodyChunks[0].pos) > 18f * num) || this.feet[i, 0].y > this.rat.firstChunk.pos.y)
                        {
                            // The new y is 11 below the middle of the rear chunk's tile. The new x
                            // leads the front chunk by half the rear-to-front x gap, with up to 6
                            // units of jitter either way. For example, front x 100 and rear x 90
                            // give 105 ± 6.
                            Vector2 a = this.rat.room.MiddleOfTile(this.rat.bodyChunks[1].pos) + new Vector2(0f, -11f);
                            a.x = this.rat.bodyChunks[0].pos.x + (this.rat.bodyChunks[0].pos.x - this.rat.bodyChunks[1].pos.x) * 0.5f + (UnityEngine.Random.value - 0.5f) * 12f * num;
                            this.feet[i, 0] = a;
                        }
                    }
                    else
                    {
                        this.feet[i, 0] = this.rat.bodyChunks[1].pos;
                    }
                }
                // Stride halves toward zero every tick unless the block below sets it again.
                this.stride = Mathf.Lerp(this.stride, 0f, 0.5f);
                if (this.rat.IsTileSolid(1, 0, -1) && this.rat.Consious && (this.feet[0, 0].y < this.rat.bodyChunks[1].pos.y + 2f || this.feet[1, 0].y < this.rat.bodyChunks[1].pos.y + 2f))
                {
                    float num2 = 18f * num;
                    // Stride is (18 − min(average horizontal foot distance from the rear chunk,
                    // 18)) × 0.17. Feet directly under the chunk give 3.06, and an average of 18
                    // or more gives 0.
                    this.stride = (num2 - Mathf.Min((Mathf.Abs(this.feet[0, 0].x - this.rat.bodyChunks[1].pos.x) + Mathf.Abs(this.feet[1, 0].x - this.rat.bodyChunks[1].pos.x)) * 0.5f, num2)) * 0.17f;
                }
            }
        }
        public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            float num = 1f;
            // Sprite indices: 0 is the front circle, 1 the rear circle, 2 a four-vertex body quad,
            // 3 FlyBody, 4 a five-vertex leg mesh and 5 FlyEyes.
            sLeaser.sprites = new FSprite[6];
            sLeaser.sprites[0] = new FSprite("Circle20", true);
            sLeaser.sprites[0].scale = this.rat.bodyChunks[0].rad * 0.1f;
            sLeaser.sprites[1] = new FSprite("Circle20", true);
            sLeaser.sprites[1].scale = this.rat.bodyChunks[1].rad * 0.1f;
            TriangleMesh.Triangle[] array = new TriangleMesh.Triangle[]
            {
            new TriangleMesh.Triangle(0, 1, 2),
            new TriangleMesh.Triangle(1, 2, 3)
            };
            TriangleMesh triangleMesh = new TriangleMesh("Futile_White", array, false, false);
            sLeaser.sprites[2] = triangleMesh;
            sLeaser.sprites[3] = new FSprite("FlyBody", true);
            sLeaser.sprites[3].scaleX = 0.9f;
            array = new TriangleMesh.Triangle[]
            {
            new TriangleMesh.Triangle(0, 1, 2),
            new TriangleMesh.Triangle(0, 2, 3),
            new TriangleMesh.Triangle(1, 2, 4)
            };
            triangleMesh = new TriangleMesh("Futile_White", array, false, false);
            sLeaser.sprites[4] = triangleMesh;
            sLeaser.sprites[5] = new FSprite("FlyEyes", true);
            sLeaser.sprites[5].anchorY = 0.7f;
            this.AddToContainer(sLeaser, rCam, null);
            base.InitiateSprites(sLeaser, rCam);
        }
        public override void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
        {
            base.AddToContainer(sLeaser, rCam, newContatiner);
        }
        public override void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
        {
            if (!base.culled)
            {
                float num = 1f;
                // v is the front chunk and a is the rear chunk, both interpolated by timeStacker;
                // a is then lifted by the interpolated stride.
                Vector2 v = Vector2.Lerp(this.rat.bodyChunks[0].lastPos, this.rat.bodyChunks[0].pos, timeStacker);
                Vector2 a = Vector2.Lerp(this.rat.bodyChunks[1].lastPos, this.rat.bodyChunks[1].pos, timeStacker);
                a += new Vector2(0f, Mathf.Lerp(this.lastStride, this.stride, timeStacker));
                Vector2 normalized = (v - a).normalized;
                Vector2 vector = RWCustom.Custom.PerpendicularVector(normalized);
                sLeaser.sprites[0].x = v.x - camPos.x;
                sLeaser.sprites[0].y = v.y - camPos.y;
                sLeaser.sprites[1].x = a.x - camPos.x;
                sLeaser.sprites[1].y = a.y - camPos.y;
                (sLeaser.sprites[2] as TriangleMesh).MoveVertice(0, v + vector * this.rat.bodyChunks[0].rad);
                (sLeaser.sprites[2] as TriangleMesh).MoveVertice(1, v - vector * this.rat.bodyChunks[0].rad);
                // Below two bites, the quad's rear end is narrowed to 70% width and pulled 30% of
                // the way toward the front chunk.
                if (this.rat.bites < 2)
                {
                    vector *= 0.7f;
                    a = Vector2.Lerp(a, v, 0.3f);
                }
                (sLeaser.sprites[2] as TriangleMesh).MoveVertice(2, a + vector * this.rat.bodyChunks[1].rad);
                (sLeaser.sprites[2] as TriangleMesh).MoveVertice(3, a - vector * this.rat.bodyChunks[1].rad);
                // The mesh vertices are in room coordinates, so the whole mesh is shifted by the
                // camera instead.
                sLeaser.sprites[2].x = -camPos.x;
                sLeaser.sprites[2].y = -camPos.y;
                sLeaser.sprites[3].x = a.x - camPos.x;
                sLeaser.sprites[3].y = a.y + 2f * num - camPos.y;
                sLeaser.sprites[3].rotation = RWCustom.Custom.AimFromOneVectorToAnother(a, v);
                // Length is the chunk gap capped at 9, times 0.28.
                sLeaser.sprites[3].scaleY = Mathf.Min(9f * num, Vector2.Distance(v, a)) * 0.28f;
                // The hip point lies 70% of the way from front to rear. Triangle 0-1-2 forms a
                // small hip, and triangles 0-2-3 and 1-2-4 run down to each interpolated foot.
                Vector2 a2 = Vector2.Lerp(v, a, 0.7f);
                (sLeaser.sprites[4] as TriangleMesh).MoveVertice(0, a2 + new Vector2(-3.5f * num, 0f));
                (sLeaser.sprites[4] as TriangleMesh).MoveVertice(1, a2 + new Vector2(3.5f * num, 0f));
                (sLeaser.sprites[4] as TriangleMesh).MoveVertice(2, a2 + new Vector2(0f, -3.5f * num));
                (sLeaser.sprites[4] as TriangleMesh).MoveVertice(3, Vector2.Lerp(this.feet[0, 1], this.feet[0, 0], timeStacker));
                (sLeaser.sprites[4] as TriangleMesh).MoveVertice(4, Vector2.Lerp(this.feet[1, 1], this.feet[1, 0], timeStacker));
                sLeaser.sprites[4].x = -camPos.x;
                sLeaser.sprites[4].y = -camPos.y;
                sLeaser.sprites[5].x = v.x - camPos.x;
                sLeaser.sprites[5].y = v.y - camPos.y;
                // At three bites every sprite shows. At two, FlyBody hides. Below two, only the
                // front circle, quad and eyes remain.
                sLeaser.sprites[3].isVisible = this.rat.bites == 3;
                sLeaser.sprites[1].isVisible = this.rat.bites >= 2;
                sLeaser.sprites[4].isVisible = this.rat.bites >= 2;
                base.DrawSprites(sLeaser, rCam, timeStacker, camPos);
            }
        }
        public override void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette)
        {
            Color color = palette.blackColor;
            Color eyeColor = Color.white;
            // The global Random seed is saved here and restored after the color draws, so other
            // random use is unaffected.
            int seed = UnityEngine.Random.seed;
            UnityEngine.Random.seed = this.rat.abstractCreature.ID.RandomSeed;
            // Roughly 4.4% of IDs are white with red eyes. Otherwise a fresh draw under 0.015
            // gives a random HSL color, and every other ID keeps the palette black.
            if (UnityEngine.Random.value < 0.044)
            {
                color = Color.white;
                eyeColor = new Color(1f, 0.2f, 0.2f);
            }
            else if (UnityEngine.Random.value < 0.015)
            {
                HSLColor hslcolor;
                hslcolor.hue = UnityEngine.Random.value;
                hslcolor.saturation = 0.4f + UnityEngine.Random.value * 0.5f;
                hslcolor.lightness = 0.05f + UnityEngine.Random.value * 0.95f;
                color = hslcolor.rgb;
                // Dark body colors get pale eyes mixed 30% toward the body; light ones get black
                // eyes.
                if (color.grayscale < 0.5f)
                {
                    eyeColor = Color.Lerp(new Color(1f, 1f, 1f), color, 0.3f);
                }
                else
                {
                    eyeColor = palette.blackColor;
                }
            }
            UnityEngine.Random.seed = seed;
            for (int i = 0; i < sLeaser.sprites.Length; i++)
            {
                sLeaser.sprites[i].color = color;
            }
            // The eye sprite is recolored after the loop, overriding the body color set on it.
            sLeaser.sprites[5].color = eyeColor;
        }
    }
}
