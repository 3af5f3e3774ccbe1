/*
 * Runs a two-chunk creature whose per-tick movement is driven by a packed input bitfield, not by
 * the usual player controls. Each tick, Update applies dev-tool overrides and ground friction,
 * then calls Act if the creature is conscious, and finally calls Joint. Act first records the
 * latest input with checkInput, then picks one of three modes: climbing a beam tile, walking or
 * falling, or swimming. Each mode sets the shared animation and frame fields that MarioGraphics
 * reads when it draws. Joint runs after every Update and every terrain impact so the two chunks
 * stay stacked.
 */
using RWCustom;
using UnityEngine;

namespace Haunted;

/// <summary>
/// Body chunk 0 is the lower chunk: ground contact is read from it, and Joint keeps it below chunk
/// 1. Chunk 1 is the one pinned to a beam while climbing.
/// </summary>
public class Mario : Creature
{
    public enum AnimationIndex
    {
        /// <summary>
        /// Act resets the state to Idle at the start of every tick, so a state only lasts while its
        /// branch keeps selecting it.
        /// </summary>
        Idle,
        Walk,
        InAir,
        Swim,
        Climb
    }

    public AnimationIndex animation;

    /// <summary>
    /// Cycles 0–2 while walking, 0–1 while climbing, and 0–4 or 1–2 while swimming. MarioGraphics
    /// appends it to sprite names.
    /// </summary>
    public int animationFrame;

    /// <summary>
    /// Despite the name, this accumulates distance travelled (speed summed per tick). A frame
    /// advances once it passes a per-mode threshold, so the animation speed follows movement speed.
    /// </summary>
    public float nextFrameTime;

    /// <summary>
    /// The beam tile being climbed, or null when not climbing. Climbing mode is chosen purely by
    /// this having a value.
    /// </summary>
    public IntVector2? climbPole;

    /// <summary>
    /// Offset of chunk 1 from the centre of the climbPole tile. Each axis wraps when its magnitude
    /// reaches 20, which moves the climb to the neighbouring tile.
    /// </summary>
    public Vector2 poleLocalPos;

    /// <summary>
    /// Input history with the newest entry at index 0. Index 1 is used to detect a jump press on
    /// the rising edge only.
    /// </summary>
    public Player.InputPackage[] input { get; private set; }

    /// <summary>
    /// Always 1 or -1. It is used as a sign for horizontal sprite mirroring and for the climbing
    /// offset.
    /// </summary>
    public int flipDirection { get; set; }

    /// <summary>
    /// Mean velocity of the two chunks. The animation accumulators use it.
    /// </summary>
    public Vector2 vel => (base.bodyChunks[0].vel * 0.5f) + (base.bodyChunks[1].vel * 0.5f);

    public Grasp dangerGrasp;

    /// <summary>
    /// Ticks since chunk 0 last touched the floor. Act increments it and Jump resets it; it limits
    /// how long a released jump is cut short.
    /// </summary>
    public int timeOffGround;

    public Mario(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        bodyChunks = new BodyChunk[2];
        bodyChunks[0] = new BodyChunk(this, 0, new Vector2(0f, 0f), 9.5f, 0.5f);
        bodyChunks[1] = new BodyChunk(this, 1, new Vector2(0f, 0f), 9.5f, 0.5f);
        // With no chunk connections, the two chunks are held together only by Joint.
        bodyChunkConnections = new BodyChunkConnection[0];
        airFriction = 0.999f;
        gravity = 0.9f;
        bounce = 0.1f;
        surfaceFriction = 0.48f;
        collisionLayer = 1;
        waterFriction = 0.985f;
        buoyancy = 0.7f;
        // Ten entries of history. Only indices 0 and 1 are read in this code.
        input = new Player.InputPackage[10];
        flipDirection = 1;
    }

    public override Color ShortCutColor()
    {
        return new Color(1f, 0.192f, 0.094f);
    }

    public override void InitiateGraphicsModule()
    {
        if (base.graphicsModule == null)
        {
            base.graphicsModule = new MarioGraphics(this);
        }
        base.graphicsModule.Reset();
    }

    /// <summary>
    /// Shifts the history down by one, dropping the oldest entry, then builds the new input from
    /// the first connected admin whose netPlayer is this creature. If no admin matches, the input
    /// is the default package with no movement and no buttons. Bits 0–3 give up, down, right and
    /// left; opposite bits cancel out to 0. Bits 4–6 give jump, throw and pickup.
    /// </summary>
    public void checkInput()
    {
        for (int i = input.Length - 1; i > 0; i--)
        {
            input[i] = input[i - 1];
        }
        Player.InputPackage inputPackage = default;
        inputPackage.gamePad = false;
        for (int i = 0; i < HauntedClient.connectedAdmins.Count; i++)
        {
            if (HauntedClient.connectedAdmins[i].netPlayer == abstractCreature)
            {
                if (HauntedClient.GetBoolBit(HauntedClient.connectedAdmins[i].adminInput, 3))
                {
                    inputPackage.x--;
                }
                if (HauntedClient.GetBoolBit(HauntedClient.connectedAdmins[i].adminInput, 2))
                {
                    inputPackage.x++;
                }
                if (HauntedClient.GetBoolBit(HauntedClient.connectedAdmins[i].adminInput, 1))
                {
                    inputPackage.y--;
                }
                if (HauntedClient.GetBoolBit(HauntedClient.connectedAdmins[i].adminInput, 0))
                {
                    inputPackage.y++;
                }
                // downDiagonal copies x only while down is held. For example, down-left gives -1
                // and down alone gives 0.
                if (inputPackage.y < 0)
                {
                    inputPackage.downDiagonal = inputPackage.x;
                }
                if (HauntedClient.GetBoolBit(HauntedClient.connectedAdmins[i].adminInput, 4))
                {
                    inputPackage.jmp = true;
                }
                if (HauntedClient.GetBoolBit(HauntedClient.connectedAdmins[i].adminInput, 5))
                {
                    inputPackage.thrw = true;
                }
                if (HauntedClient.GetBoolBit(HauntedClient.connectedAdmins[i].adminInput, 6))
                {
                    inputPackage.pckp = true;
                }

                break;
            }
        }
        input[0] = inputPackage;
    }

    public override void Update(bool eu)
    {
        base.Update(eu);
        if (room == null)
        {
            return;
        }

        // Dev-tool shortcut: holding B flings chunk 0 toward the mouse at 14 units per tick and
        // stuns for 12 ticks. It only applies when the first camera shows this room.
        if (room.game.devToolsActive && Input.GetKey("b") && room.game.cameras[0].room == room)
        {
            bodyChunks[0].vel += Custom.DirVec(bodyChunks[0].pos, new Vector2(Input.mousePosition.x, Input.mousePosition.y) + room.game.cameras[0].pos) * 14f;
            Stun(12);
        }

        // Dev-tool shortcut: holding V pins both chunks to the mouse position with zero velocity.
        if (room.game.devToolsActive && Input.GetKey("v"))
        {
            for (int i = 0; i < 2; i++)
            {
                bodyChunks[i].vel = Vector2.zero;
                bodyChunks[i].pos = new Vector2(Input.mousePosition.x, Input.mousePosition.y) + room.game.cameras[0].pos;
            }
        }

        // Applies extra horizontal damping to chunk 1 while chunk 0 is on the floor. With the
        // default 0.48 this multiplies by 0.96 each tick.
        if (bodyChunks[0].ContactPoint.y == -1)
        {
            bodyChunks[1].vel.x *= surfaceFriction * 2f;
        }


        if (Consious)
        {
            Act();
        }

        // Runs even when unconscious, so the body stays stacked while stunned or dead.
        Joint();
    }

    /// <summary>
    /// Targets a point 0.8 × chunk 0's radius below chunk 1, which is 7.6 units with the radius of
    /// 9.5. Each chunk moves half the distance, in opposite directions, so afterwards chunk 0 sits
    /// exactly on that point. The same correction is also added to the velocities, so the pull
    /// carries into the next tick.
    /// </summary>
    public void Joint()
    {
        Vector2 joint = bodyChunks[1].pos - new Vector2(0f, bodyChunks[0].rad * 0.8f);
        float dist = Vector2.Distance(bodyChunks[0].pos, joint);
        Vector2 dir = (joint - bodyChunks[0].pos).normalized;
        bodyChunks[0].pos += dir * dist * 0.5f;
        bodyChunks[0].vel += dir * dist * 0.5f;

        bodyChunks[1].pos -= dir * dist * 0.5f;
        bodyChunks[1].vel -= dir * dist * 0.5f;
    }

    public override void Grabbed(Grasp grasp)
    {
        base.Grabbed(grasp);
    }

    /// <summary>
    /// After the normal jump, vertical speed is scaled by 0.8 (17 becomes 13.6 from rest), and
    /// horizontal speed is set to 5 in the held direction, or 0.
    /// </summary>
    public void JumpFromBeam()
    {
        Jump();
        bodyChunks[0].vel *= 0.8f;
        bodyChunks[0].vel.x = input[0].x * 5;
        bodyChunks[1].vel *= 0.8f;
        bodyChunks[1].vel.x = input[0].x * 5;
    }

    /// <summary>
    /// Adds 17 upward, then blends halfway toward a vertical speed of 17. From rest this gives 17;
    /// if falling at -5, it gives (12 + 17) / 2 = 14.5.
    /// </summary>
    public void Jump()
    {
        bodyChunks[0].vel += new Vector2(0f, 17f);
        bodyChunks[0].vel = Vector2.Lerp(bodyChunks[0].vel, new Vector2(bodyChunks[0].vel.x, 17f), 0.5f);

        bodyChunks[1].vel += new Vector2(0f, 17f);
        bodyChunks[1].vel = Vector2.Lerp(bodyChunks[1].vel, new Vector2(bodyChunks[1].vel.x, 17f), 0.5f);
        timeOffGround = 0;
    }

    void Act()
    {
        checkInput();
        animation = AnimationIndex.Idle;
        // Holding down lets the creature drop through platforms.
        GoThroughFloors = input[0].y == -1;

        if (bodyChunks[0].ContactPoint.y == -1)
            timeOffGround = 0;
        else
            timeOffGround++;


        // A chunk starts a shortcut only when it stands on an entrance tile that is not a dead
        // end, creature hole or NPC transport, and the held direction points into the hole (the
        // opposite of the entrance direction).
        if (shortcutDelay < 1)
        {
            for (int i = 0; i < 2; i++)
            {
                if (!enteringShortCut.HasValue && room.GetTile(bodyChunks[i].pos).Terrain == Room.Tile.TerrainType.ShortcutEntrance && room.shortcutData(room.GetTilePosition(bodyChunks[i].pos)).shortCutType != ShortcutData.Type.DeadEnd && room.shortcutData(room.GetTilePosition(bodyChunks[i].pos)).shortCutType != ShortcutData.Type.CreatureHole && room.shortcutData(room.GetTilePosition(bodyChunks[i].pos)).shortCutType != ShortcutData.Type.NPCTransportation)
                {
                    IntVector2 vector = room.ShorcutEntranceHoleDirection(room.GetTilePosition(bodyChunks[i].pos));
                    if ((int)input[0].x == -vector.x && (int)input[0].y == -vector.y)
                    {
                        enteringShortCut = new IntVector2?(room.GetTilePosition(bodyChunks[i].pos));
                    }
                }
            }
        }

        // Below half submersion the creature climbs or walks; otherwise it swims.
        if (Submersion < 0.5f)
        {
            if (climbPole.HasValue)
            {
                animation = AnimationIndex.Climb;

                // The facing direction is inverted on beams, so the body hangs on the side away
                // from the movement.
                if (input[0].x != 0)
                {
                    flipDirection = -input[0].x;
                }
                // Set when the climb animation should cycle. Moving along a horizontal beam or up
                // a vertical beam cycles it. Moving down a vertical beam adds 3 more units (5.5
                // per tick in total) and keeps frame 0.
                bool dingle = false;
                if (input[0].y != 0)
                {
                    poleLocalPos.y += input[0].y * 2.5f;
                    if (room.GetTile(climbPole.Value).verticalBeam)
                    {
                        dingle = true;
                        if (input[0].y == -1)
                        {
                            poleLocalPos.y -= 3f;
                            dingle = false;
                        }
                    }
                }

                if (input[0].x != 0)
                {
                    poleLocalPos.x += input[0].x * 2.5f;
                    if (room.GetTile(climbPole.Value).horizontalBeam)
                    {
                        dingle = true;
                    }
                }

                if (dingle)
                {
                    nextFrameTime += Mathf.Abs(vel.x) + Mathf.Abs(vel.y);

                    if (nextFrameTime > 7f)
                    {
                        nextFrameTime = 0f;

                        animationFrame++;
                        if (animationFrame > 1)
                        {
                            animationFrame = 0;
                        }
                    }
                }
                else
                {
                    animationFrame = 0;
                }

                // Zeroes any offset along an axis the tile has no beam for. This keeps chunk 1 on
                // the beam line.
                if (!room.GetTile(climbPole.Value).horizontalBeam)
                {
                    poleLocalPos.x = 0f;
                }

                if (!room.GetTile(climbPole.Value).verticalBeam)
                {
                    poleLocalPos.y = 0f;
                }

                // Crossing a tile edge wraps the offset to the opposite side. For example, y = 21
                // becomes -1, and the climb moves one tile in the held direction. If that tile has
                // no beam, the climb ends.
                if (Mathf.Abs(poleLocalPos.y) >= 20f)
                {
                    poleLocalPos.y = -poleLocalPos.y % 20f;
                    if (room.GetTile(new IntVector2(climbPole.Value.x, climbPole.Value.y + input[0].y)).AnyBeam)
                    {
                        climbPole = new IntVector2(climbPole.Value.x, climbPole.Value.y + input[0].y);
                    }
                    else
                    {
                        climbPole = null;
                    }
                }

                // Same wrap for the horizontal axis. It is skipped if the vertical wrap has
                // already ended the climb.
                if (climbPole.HasValue && Mathf.Abs(poleLocalPos.x) >= 20f)
                {
                    poleLocalPos.x = -poleLocalPos.x % 20f;
                    if (room.GetTile(new IntVector2(climbPole.Value.x + input[0].x, climbPole.Value.y)).AnyBeam)
                    {
                        climbPole = new IntVector2(climbPole.Value.x + input[0].x, climbPole.Value.y);
                    }
                    else
                    {
                        climbPole = null;
                    }
                }

                if (climbPole.HasValue)
                {
                    // Chunk 1 is placed directly on the beam. It is shifted 11 units sideways on
                    // vertical beams, or raised 3 units when hanging from a horizontal beam.
                    bodyChunks[1].pos = room.MiddleOfTile(climbPole.Value) + poleLocalPos;
                    if (!room.GetTile(new IntVector2(climbPole.Value.x, climbPole.Value.y)).horizontalBeam)
                    {
                        bodyChunks[1].pos += new Vector2(-11 * flipDirection, 0f);
                    }
                    else
                    {
                        bodyChunks[1].pos += new Vector2(0f, 3f);
                    }
                }

                // Both chunks stay still while climbing, so gravity does not drag the body off the
                // beam. Velocity only returns through JumpFromBeam or after the climb ends.
                bodyChunks[0].vel = Vector2.zero;
                bodyChunks[1].vel = Vector2.zero;

                // Pressing down on a horizontal-only beam lets go.
                if (input[0].y == -1 && climbPole.HasValue && room.GetTile(new IntVector2(climbPole.Value.x, climbPole.Value.y)).horizontalBeam && !room.GetTile(new IntVector2(climbPole.Value.x, climbPole.Value.y)).verticalBeam)
                {
                    climbPole = null;
                }
                if (input[0].jmp)
                {
                    climbPole = null;
                    JumpFromBeam();
                }

            }
            else
            {
                bodyChunks[0].vel += new Vector2(input[0].x * 0.044f, 0f);
                bodyChunks[1].vel += new Vector2(input[0].x * 0.044f, 0f);

                // Walk state starts above a horizontal speed of 0.4. With no direction held, speed
                // decays by 10% per tick until it drops under the threshold.
                if (Mathf.Abs(bodyChunks[0].vel.x) > 0.4)
                {
                    animation = AnimationIndex.Walk;
                    if (input[0].x != 0)

                    {
                        flipDirection = (int)input[0].x;
                    }
                    else
                    {
                        bodyChunks[0].vel.x *= 0.9f;
                        bodyChunks[1].vel.x *= 0.9f;
                    }

                    // A run frame advances every 20 units of horizontal travel, cycling through
                    // frames 0, 1 and 2.
                    nextFrameTime += Mathf.Abs(vel.x);

                    if (nextFrameTime > 20f)
                    {
                        nextFrameTime = 0f;

                        animationFrame++;
                        if (animationFrame > 2)
                        {
                            animationFrame = 0;
                        }
                    }
                }
                else
                {
                    nextFrameTime = 0f;
                    animationFrame = 0;
                    bodyChunks[0].vel.x *= 0.9f;
                    bodyChunks[1].vel.x *= 0.9f;
                }
                // Gives a variable jump height: if jump is not held within 15 ticks of leaving the
                // floor, upward speed is capped at 4.
                if (!input[0].jmp && timeOffGround < 15 && bodyChunks[0].vel.y > 4f)
                {
                    bodyChunks[0].vel.y = 4f;
                }

                if (bodyChunks[0].ContactPoint.y == -1)
                {
                    // On the floor, each tick adds 0.5 in the held direction until the average
                    // speed reaches 5, or 8 while throw is held.
                    if (Mathf.Abs(vel.x) < (input[0].thrw ? 8 : 5))
                    {
                        bodyChunks[0].vel += new Vector2(input[0].x * 0.5f, 0f);
                        bodyChunks[1].vel += new Vector2(input[0].x * 0.5f, 0f);

                    }
                    // Jumps only on the tick the button goes down, so holding jump does not
                    // repeat.
                    if (input[0].jmp && !input[1].jmp)
                    {
                        Jump();
                    }
                }
                else
                {
                    animation = AnimationIndex.InAir;
                }
                // Holding up (without jump) grabs a beam at chunk 1's tile. Failing that, it tries
                // the tile halfway between chunk 1's last and current position, which catches
                // beams passed over in one fast tick.
                if (input[0].y == 1 && !input[0].jmp)
                {
                    Vector2 pos = Vector2.Lerp(bodyChunks[1].lastPos, bodyChunks[1].pos, 0.5f);
                    if (room.GetTile(bodyChunks[1].pos).AnyBeam)
                    {
                        climbPole = new IntVector2(room.GetTile(bodyChunks[1].pos).X, room.GetTile(bodyChunks[1].pos).Y);
                        poleLocalPos = bodyChunks[1].pos - room.MiddleOfTile(climbPole.Value);
                    }
                    else if (room.GetTile(pos).AnyBeam)
                    {
                        climbPole = new IntVector2(room.GetTile(pos).X, room.GetTile(pos).Y);
                        poleLocalPos = bodyChunks[1].pos - room.MiddleOfTile(climbPole.Value);
                    }
                }
            }
        }
        else
        {
            climbPole = null;
            animation = AnimationIndex.Swim;
            // Swimming moves chunk 0 directly by 1.4 units per tick as well as adding velocity, so
            // horizontal swimming responds immediately.
            bodyChunks[0].pos += new Vector2(input[0].x * 1.4f, 0f);
            bodyChunks[0].vel += new Vector2(input[0].x * 0.1f, 0f);
            bodyChunks[1].vel += new Vector2(input[0].x * 0.1f, 0f);
            // Each new jump press gives both chunks a 10-unit upward stroke.
            if (input[0].jmp && !input[1].jmp)
            {
                bodyChunks[0].vel += new Vector2(0f, 10f);
                bodyChunks[1].vel += new Vector2(0f, 10f);
            }
            if (input[0].x != 0)

            {
                flipDirection = (int)input[0].x;
            }

            nextFrameTime += Mathf.Abs(vel.y);

            if (nextFrameTime > 5f)
            {
                nextFrameTime = 0f;

                animationFrame++;
                // Rising cycles swim frames 0–4. Sinking keeps the frame in 1–2 and skips frame 0.
                if (bodyChunks[0].vel.y > 0)
                {
                    if (animationFrame > 4)
                    {
                        animationFrame = 0;
                    }
                }
                else
                {
                    if (animationFrame == 0)
                    {
                        animationFrame = 1;
                    }
                    if (animationFrame > 2)
                    {
                        animationFrame = 1;
                    }
                }
            }
        }
    }

    public override void Collide(PhysicalObject otherObject, int myChunk, int otherChunk)
    {
        // Stomp: when the creature is in the air and falling, and lands on a creature whose
        // touching chunk is lower, it deals stab damage 1 with stun bonus 20. The impact direction
        // is chunk 0's velocity × mass × 8, and the creature then bounces with Jump.
        if (animation == AnimationIndex.InAir && bodyChunks[0].vel.y < -0.1 && otherObject is Creature && otherObject.bodyChunks[otherChunk].pos.y < bodyChunks[myChunk].pos.y)
        {
            (otherObject as Creature).Violence(bodyChunks[myChunk], firstChunk.vel * firstChunk.mass * 8f, otherObject.bodyChunks[otherChunk], null, Creature.DamageType.Stab, 1f, 20f);
            Jump();
        }
        base.Collide(otherObject, myChunk, otherChunk);
    }

    public override void Die()
    {
        base.Die();
    }

    public override void Violence(global::BodyChunk source, Vector2? directionAndMomentum, global::BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, Creature.DamageType type, float damage, float stunBonus)
    {
        base.Violence(source, directionAndMomentum, hitChunk, hitAppendage, type, damage, stunBonus);
    }

    public override void TerrainImpact(int chunk, IntVector2 direction, float speed, bool firstContact)
    {
        base.TerrainImpact(chunk, direction, speed, firstContact);
        // Re-stacks the chunks after the base class resolves terrain collision, so a collision
        // cannot leave them apart.
        Joint();
    }

    public override void SpitOutOfShortCut(IntVector2 pos, Room newRoom, bool spitOutAllSticks)
    {
        base.SpitOutOfShortCut(pos, newRoom, spitOutAllSticks);
        // The unit direction of the exit hole, as a float vector.
        Vector2 vector = Custom.IntVector2ToVector2(newRoom.ShorcutEntranceHoleDirection(pos));

        for (int i = 0; i < 1; i++)
        {
            // Only chunk 0 is repositioned. For i = 0 the offset is vector × 1.5 × 15, which
            // places it 22.5 units out along the hole direction, moving at 2 units per tick.
            bodyChunks[i].pos = newRoom.MiddleOfTile(pos) - vector * (-1.5f + i) * 15f;
            bodyChunks[i].lastPos = newRoom.MiddleOfTile(pos);
            bodyChunks[i].vel = vector * 2f;
        }
        if (base.graphicsModule != null)
        {
            base.graphicsModule.Reset();
        }
    }
}
