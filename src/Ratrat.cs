/*
 * A small two-chunk creature that a player eats in three bites, steered either by its RatratAI
 * pathfinding or by an admin's remote input through NetControl. Each Update first resolves a held
 * bite, pulling rat and victim to within 17 units and now and then stabbing. It then either pins
 * the body at a hiding point while hiden rises, or calls Act when conscious. Act follows the AI's
 * path through Run or reads NetControl input, and both paths end in MoveTowards, which applies the
 * velocities. Grabbing or dying pulls the rat out of hiding through Unhide, and a fully eaten rat
 * is destroyed three frames later through the eaten countdown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using RWCustom;

namespace Haunted
{
    public class Ratrat : AirBreatherCreature, IPlayerEdible
    {
        /// <summary>
        /// Assigned by the RatratAI constructor. Update calls it on every hidden frame, and Act
        /// calls it on every conscious frame without netControl.
        /// </summary>
        public RatratAI AI;
        /// <summary>
        /// Previous path step, compared in Run so the rat slows when its path turns off a straight
        /// axis. It is stored even for shortcut steps.
        /// </summary>
        private MovementConnection lastFollowedConnection;
        /// <summary>
        /// Last direction given to MoveTowards. The stuck check in Act uses it to shove the rat out
        /// of a tile.
        /// </summary>
        public Vector2 travelDir;
        /// <summary>
        /// While set, Update pins both chunks at or below this point and disables collision and
        /// weapon hits. Null means the rat is not hiding.
        /// </summary>
        public Vector2? hideHive;
        /// <summary>
        /// Once true, Grabbed releases any new grasp instead of letting the rat be held. With the
        /// 0.05 rise per frame this takes about 15 hidden frames.
        /// </summary>
        public bool hide
        {
            get
            {
                return hiden > 0.7f;
            }
        }
        /// <summary>
        /// Hiding progress from 0 to 1, capped at 1. It sinks the rat up to 20 units below hideHive
        /// and is reset to 0 by Unhide.
        /// </summary>
        public float hiden;
        /// <summary>
        /// Object held in a bite. Update clears it when it leaves the room, gets more than 30 units
        /// away, or the rat is not conscious.
        /// </summary>
        public PhysicalObject bitten;
        /// <summary>
        /// Frames of bite left. Update counts it down and drops bitten when it reaches 0.
        /// </summary>
        public int biteHold;
        /// <summary>
        /// Frames chunk 1 has stayed in stuckTile while the rat tries to move. It resets whenever
        /// the tile changes.
        /// </summary>
        public int stuckCounter;
        public IntVector2 stuckTile;
        /// <summary>
        /// Frames spent on ReachUp connections before Run triggers JumpUp.
        /// </summary>
        public int jumpTime;
        /// <summary>
        /// Thrust multiplier used by MoveTowards, from 0 to 1. It is 0.3 when a controlling admin
        /// gives no direction.
        /// </summary>
        public float runSpeed;
        /// <summary>
        /// Starts at 3. Each BitByPlayer call takes one, and at 0 the rat counts as eaten.
        /// </summary>
        public int bites;
        public int BitesLeft
        {
            get
            {
                return this.bites;
            }
        }
        public int FoodPoints
        {
            get
            {
                return 1;
            }
        }
        public bool Edible
        {
            get { return true; }
        }
        public bool AutomaticPickUp
        {
            get { return false; }
        }

        /// <summary>
        /// Chunk 0 is the small head (radius 3, mass 0.03) and chunk 1 the heavier body (radius 5,
        /// mass 0.05). The Pull connection keeps them about 8 units apart.
        /// </summary>
        public Ratrat(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
        {
            this.bodyChunks = new BodyChunk[2];
            // Scales both masses and the connection length; at 1 nothing changes.
            float scale = 1f;
            this.bodyChunks[0] = new BodyChunk(this, 0, new Vector2(0f, 0f), 3f, 0.03f * scale);
            this.bodyChunks[1] = new BodyChunk(this, 1, new Vector2(0f, 0f), 5f, 0.05f * scale);
            this.bodyChunkConnections = new PhysicalObject.BodyChunkConnection[1];
            this.bodyChunkConnections[0] = new PhysicalObject.BodyChunkConnection(this.bodyChunks[0], this.bodyChunks[1], 8f * scale, PhysicalObject.BodyChunkConnection.Type.Pull, 1f, 0.5f);
            this.Template.wormGrassImmune = true;
            this.airFriction = 0.999f;
            this.gravity = 0.9f;
            this.bounce = 0.1f;
            this.surfaceFriction = 0.4f;
            this.collisionLayer = 0;
            this.waterFriction = 0.96f;
            this.buoyancy = 0.95f;
            bites = 3;
        }

        public void ThrowByPlayer()
        {

        }

        public int eaten;
        /// <summary>
        /// The first bite already kills a living rat. The final-bite sound plays when bites reaches
        /// 0.
        /// </summary>
        public void BitByPlayer(Creature.Grasp grasp, bool eu)
        {
            this.bites--;
            if (!this.dead)
            {
                this.Die();
            }
            this.room.PlaySound((this.bites == 0) ? SoundID.Slugcat_Final_Bite_Fly : SoundID.Slugcat_Bite_Fly, this.mainBodyChunk.pos);
            // Drags the rat's main chunk to the biting player's main chunk.
            this.mainBodyChunk.MoveFromOutsideMyUpdate(eu, grasp.grabber.mainBodyChunk.pos);
            // On the last bite the player is credited once. Setting eaten to 3 makes Update
            // destroy the rat three frames later, and the eaten == 0 test stops a repeated credit
            // during that wait.
            if (this.bites < 1 && eaten == 0)
            {
                (grasp.grabber as Player).ObjectEaten(this);
                grasp.Release();
                eaten = 3;
            }
        }

        public override Color ShortCutColor()
        {
            return Color.white;
        }

        public override void InitiateGraphicsModule()
        {
            if (base.graphicsModule == null)
            {
                base.graphicsModule = new RatratGraphics(this);
            }
            base.graphicsModule.Reset();
        }


        /// <summary>
        /// A fully hidden rat (hide true) slips free at once. A rat that is only partly hidden pops
        /// out and stays held.
        /// </summary>
        public override void Grabbed(Grasp grasp)
        {
            base.Grabbed(grasp);
            if (hide)
            {
                grasp.Release();
            }
            else if (hideHive.HasValue)
            {
                Unhide();
            }
        }
        /// <summary>
        /// Does nothing when the rat is not hiding. Otherwise it restores collision and
        /// hittability, sets every chunk back on hideHive with zero velocity, and clears the hiding
        /// state.
        /// </summary>
        public void Unhide()
        {
            if (!hideHive.HasValue) return;
            this.CollideWithTerrain = true;
            this.canBeHitByWeapons = true;
            for (int i = 0; i < this.bodyChunks.Length; i++)
            {
                this.bodyChunks[i].pos = hideHive.GetValueOrDefault();
                this.bodyChunks[i].vel = Vector2.zero;
            }
            hideHive = null;
            hiden = 0;
            room.PlaySound(SoundID.Bat_Emerge_From_Grass, mainBodyChunk.pos);
        }

        public override void Update(bool eu)
        {
            // Dev tool: while B is held and the first camera shows this room, the head is flung
            // toward the mouse cursor in room coordinates (mouse plus camera position). The rat is
            // then stunned for 12 frames.
            if (this.room.game.devToolsActive && Input.GetKey("b") && this.room.game.cameras[0].room == this.room)
            {
                this.bodyChunks[0].vel += Custom.DirVec(this.bodyChunks[0].pos, new Vector2(Input.mousePosition.x, Input.mousePosition.y) + this.room.game.cameras[0].pos) * 14f;
                this.Stun(12);
            }
            base.Update(eu);
            if ((bitten == null || this.bitten.room != room || Vector2.Distance(firstChunk.pos, bitten.firstChunk.pos) > 30) || !Consious)
            {
                bitten = null;
                biteHold = 0;
            }
            if (biteHold > 0)
            {
                // The bite acts like a rope 17 units long.
                var dist = Vector2.Distance(firstChunk.pos, bitten.firstChunk.pos);
                var dir = (bitten.firstChunk.pos - firstChunk.pos).normalized;
                var cutoff = 17;
                // Any slack beyond 17 is split evenly: each side moves half the excess toward the
                // other and gains that much speed. For example, at a distance of 25 each side
                // moves 4 units.
                if (dist > cutoff)
                {
                    float balance = 0.5f;
                    firstChunk.pos += dir * ((dist - cutoff) * balance);
                    firstChunk.vel += dir * ((dist - cutoff) * balance);
                    bitten.firstChunk.pos -= dir * ((dist - cutoff) * (1f - balance));
                    bitten.firstChunk.vel -= dir * ((dist - cutoff) * (1f - balance));
                }
                // On about 2% of frames, while the body chunk rests on a solid tile and the rat is
                // conscious, the two are jerked apart (7 on the victim, 5 on the rat). A creature
                // victim also takes a 0.15 stab with 10 stun.
                if (UnityEngine.Random.value < 0.02 && IsTileSolid(1, 0, -1) && Consious)
                {
                    var power = 1;
                    bitten.firstChunk.vel -= dir * 7f * power;
                    firstChunk.vel -= dir * 5f * power;
                    if (bitten is Creature)
                    {
                        var crit = bitten as Creature;
                        crit.Violence(this.firstChunk, new Vector2?(firstChunk.vel * 2f),  crit.firstChunk, null, DamageType.Stab, 0.15f, 10f);
                        room.PlaySound(SoundID.Big_Spider_Grab_Creature, mainBodyChunk.pos);
                    }
                }
                biteHold--;
                if (biteHold == 0) bitten = null;
            }
            if (room == null)
            {
                return;
            }
            // While hiding, only the AI runs: Act is skipped, so the pathfinder's destination has
            // no effect on the body.
            if (hideHive.HasValue)
            {
                hiden += 0.05f;
                hiden = Mathf.Min(hiden, 1);
                // The body sinks 20 * hiden units below hideHive, reaching 20 when hiden reaches
                // 1.
                Vector2 set1 = this.hideHive.GetValueOrDefault() + new Vector2(0, -20 * hiden);
                this.CollideWithTerrain = false;
                this.canBeHitByWeapons = false;
                for (int i = 0; i < this.bodyChunks.Length; i++)
                {
                    this.bodyChunks[i].pos = set1;
                    this.bodyChunks[i].vel = Vector2.zero;
                }
                AI.Update();
            }
            else
            {
                if (Consious)
                {
                    Act();
                }
                else
                {
                    // An unconscious but living rat twitches its body on about 5.5% of frames.
                    if (!dead && UnityEngine.Random.value < 0.055)
                    {
                        this.bodyChunks[1].vel += UnityEngine.Random.insideUnitCircle * 4f;
                    }
                }
                // The eaten countdown runs only in this non-hiding branch.
                if (eaten > 0)
                {
                    eaten--;
                    if (eaten == 0)
                    {
                        Destroy();
                    }
                }
            }
        }

        /// <summary>
        /// When set, Act takes movement from this admin input instead of the AI's path.
        /// </summary>
        public Ratrat.NetControl netControl;

        /// <summary>
        /// Holds the last 10 input packages built from an admin profile's input bits. input[0] is
        /// the newest.
        /// </summary>
        public class NetControl
        {
            public NetControl(HauntedClient.AdminProfile admin)
            {
                this.admin = admin;
                input = new Player.InputPackage[10];
            }

            public HauntedClient.AdminProfile admin;

            /// <summary>
            /// Shifts the history one slot so input[1] holds the previous frame and the oldest
            /// entry drops off. It then builds the new frame from admin.adminInput: bit 3 is left,
            /// 2 right, 1 down, 0 up, 4 jump, 5 throw and 6 pickup. Opposite bits cancel to 0, and
            /// downDiagonal copies x while down is held.
            /// </summary>
            public void checkInput()
            {
                for (int i = input.Length - 1; i > 0; i--)
                {
                    input[i] = input[i - 1];
                }
                var h = default(Player.InputPackage);
                h.gamePad = false;
                if (HauntedClient.GetBoolBit(admin.adminInput, 3))
                {
                    h.x--;
                }
                if (HauntedClient.GetBoolBit(admin.adminInput, 2))
                {
                    h.x++;
                }
                if (HauntedClient.GetBoolBit(admin.adminInput, 1))
                {
                    h.y--;
                }
                if (HauntedClient.GetBoolBit(admin.adminInput, 0))
                {
                    h.y++;
                }
                if (h.y < 0)
                {
                    h.downDiagonal = h.x;
                }
                if (HauntedClient.GetBoolBit(admin.adminInput, 4))
                {
                    h.jmp = true;
                }
                if (HauntedClient.GetBoolBit(admin.adminInput, 5))
                {
                    h.thrw = true;
                }
                if (HauntedClient.GetBoolBit(admin.adminInput, 6))
                {
                    h.pckp = true;
                }
                input[0] = h;
            }

            public Player.InputPackage[] input { get; private set; }

        }


        private void Act()
        {
            if (netControl == null)
            {
                AI.Update();
                // Under its AI the rat runs at full speed, reached over a few frames.
                runSpeed = Custom.LerpAndTick(runSpeed, 1f, 0.1f, 0.05f);
                // A random jump (4% per frame) frees a rat whose head is over a slope while its
                // main chunk is off accessible tiles. It needs a wall left or right of the head to
                // fire.
                if (room.GetTile(bodyChunks[0].pos + new Vector2(0, -10)).Terrain == Room.Tile.TerrainType.Slope && !room.aimap.TileAccessibleToCreature(mainBodyChunk.pos, Template) && UnityEngine.Random.value < 0.04 && (IsTileSolid(0, -1, 0) || IsTileSolid(0, 1, 0)))
                {
                    JumpUp();
                    jumpTime = 0;
                }
                // At its destination and with threat utility below 0.5, the rat applies no
                // movement and stops dropping through floors.
                if (room.GetWorldCoordinate(mainBodyChunk.pos) == AI.pathFinder.GetDestination && AI.threatTracker.Utility() < 0.5f)
                {
                    GoThroughFloors = false;
                }
                else
                {
                    // Tries the path from the main chunk's tile first, then from the head's tile.
                    MovementConnection followingConnection = (AI.pathFinder as StandardPather).FollowPath(room.GetWorldCoordinate(mainBodyChunk.pos), true);
                    if (followingConnection == default(MovementConnection))
                    {
                        followingConnection = (AI.pathFinder as StandardPather).FollowPath(room.GetWorldCoordinate(bodyChunks[0].pos), true);
                    }if (followingConnection != default(MovementConnection))
                    {
                        Run(followingConnection);
                    }
                    else
                    {
                        // With no path and more than half submerged, the rat paddles at random.
                        if (Submersion > 0.5)
                        {
                            firstChunk.vel += new Vector2((UnityEngine.Random.value - 0.5f) * 0.5f, UnityEngine.Random.value * 0.5f);
                            if (UnityEngine.Random.value < 0.1)
                            {
                                bodyChunks[1].vel += new Vector2((UnityEngine.Random.value - 0.5f) * 2f, UnityEngine.Random.value * 1.5f);
                            }
                        }
                        GoThroughFloors = false;
                    }
                    // Stuck check: it runs when the rat moves with purpose (travelDir over 0.5,
                    // runSpeed over 0.3, utility over 0.2) or whenever the main chunk is off
                    // accessible tiles. After more than 50 frames in the same tile, the head jumps
                    // 7 units along travelDir and the body is stacked on it.
                    if (travelDir.magnitude > 0.5 && runSpeed > 0.3 && AI.currentUtility > 0.2 || !room.aimap.TileAccessibleToCreature(mainBodyChunk.pos, Template))
                    {
                        if (stuckTile != room.GetTilePosition(bodyChunks[1].pos))
                        {
                            stuckCounter = 0;
                        }
                        stuckTile = room.GetTilePosition(bodyChunks[1].pos);
                        stuckCounter++;
                        if (stuckCounter > 50)
                        {
                            stuckCounter = 0;
                            bodyChunks[0].pos += travelDir * 7f;
                            bodyChunks[1].pos = bodyChunks[0].pos;
                        }
                    }
                }
            }
            else
            {
                netControl.checkInput();
                // Jumps only on the frame jump is first pressed, and only while the body chunk
                // touches a floor (contactPoint.y == -1).
                if (netControl.input[0].jmp && !netControl.input[1].jmp && bodyChunks[1].contactPoint.y == -1)
                {
                    JumpUp();
                }
                runSpeed = (netControl.input[0].x != 0 || netControl.input[0].y != 0) ? 1 : 0.3f;
                Vector2 start = room.MiddleOfTile(mainBodyChunk.pos);
                // Target is the centre of the tile 20 units (one tile) away in the input
                // direction, or the current tile with no input.
                Vector2 target = room.MiddleOfTile(mainBodyChunk.pos + new Vector2(netControl.input[0].x, netControl.input[0].y) * 20);
                
                if (room.aimap.TileAccessibleToCreature(mainBodyChunk.pos, Template))
                {
                    var b = 0;
                    {
                        
                        // When the move is purely vertical, the head's x is nudged toward the tile
                        // centre, or its y for a horizontal move. The nudge is capped at 1.2 per
                        // frame; for example, 6 units off centre gives 0.75.
                        if (start.x == target.x)
                        {
                            bodyChunks[b].vel.x += Mathf.Min((target.x - bodyChunks[b].pos.x) / 8f, 1.2f);
                        }
                        else if (start.y == target.y)
                        {
                            bodyChunks[b].vel.y += Mathf.Min((target.y - bodyChunks[b].pos.y) / 8f, 1.2f);
                        }
                    }
                }
                AItile.Accessibility targetacc = room.aimap.getAItile(target).acc;
                // Moves only when the head's tile or the tile one step ahead is accessible. Climb
                // mode is used when the target is a climb or corridor tile, or the head has walls
                // on both sides.
                if (room.aimap.TileAccessibleToCreature(bodyChunks[0].pos, abstractCreature.creatureTemplate) || room.aimap.TileAccessibleToCreature(bodyChunks[0].pos + new Vector2(netControl.input[0].x, netControl.input[0].y) * 20, abstractCreature.creatureTemplate))
                {
                    var targetMid = room.MiddleOfTile(target);
                    MoveTowards(targetMid,(targetacc == AItile.Accessibility.Climb || targetacc == AItile.Accessibility.Corridor || (IsTileSolid(0, -1, 0) && IsTileSolid(0, 1, 0))));
                }
            }

        }

        /// <summary>
        /// When the head's tile has solid ground or a floor 20 units below, the main chunk's x
        /// velocity is cut by 1.3 toward the move's x direction and the head's is raised by 0.5.
        /// With open space above and no bite held, the main chunk also gets a 0.5 lift. In the air,
        /// climb mode damps both chunks instead.
        /// </summary>
        private void MoveTowards(Vector2 moveTo, bool climb)
        {
            Vector2 moveDir = Custom.DirVec(mainBodyChunk.pos, moveTo);
            if (IsTileSolid(0, 0, -1) || room.GetTile(bodyChunks[0].pos + new Vector2(0, -20)).Terrain == Room.Tile.TerrainType.Floor)
            {
                mainBodyChunk.vel.x -= ((moveDir.x >= 0f) ? 1f : -1f) * 1.3f;
                bodyChunks[0].vel.x += ((moveDir.x >= 0f) ? 1f : -1f) * 0.5f;
                if (IsTileSolid(0, 0, 1) == false && bitten == null)
                {
                    mainBodyChunk.vel.y += 0.5f;
                }
            }
            else
            {
                if (climb)
                {
                    mainBodyChunk.vel *= 0.8f;
                    bodyChunks[1].vel *= 0.7f;
                }
            }
            // lowmod is a constant 0.6^0.6, about 0.736.
            var lowmod = 0.6f; lowmod = Mathf.Pow(lowmod, 0.6f);
            // At full runSpeed the main chunk gains about 1.40 per frame and the body about 0.32.
            // Both drop to a tenth once submersion reaches 0.1.
            mainBodyChunk.vel += moveDir * 1.9f * runSpeed * lowmod * ((Submersion < 0.1) ? 1f : 0.1f);
            bodyChunks[1].vel += moveDir * 0.44f * runSpeed * lowmod * ((Submersion < 0.1) ? 1f : 0.1f);
            this.travelDir = moveDir;
            // The rat drops through floors only when the target is more than 5 units below its
            // main chunk.
            GoThroughFloors = moveTo.y < mainBodyChunk.pos.y - 5f;
            if (climb)
            {
                // Climb mode adds 0.9 upward in air, the gravity value set in the constructor, so
                // the rat can hold a wall. Fully submerged, it adds 0.9 - 0.95 = -0.05.
                bodyChunks[0].vel.y += Mathf.Lerp(base.gravity, gravity - buoyancy, bodyChunks[0].submersion);
                bodyChunks[1].vel.y += Mathf.Lerp(base.gravity, gravity - buoyancy, bodyChunks[1].submersion);
            }
        }

        /// <summary>
        /// Shortcut and NPC-transport steps only hand their start tile, and for transport the
        /// destination, to the base creature. Other steps snap the head to the path axis, damp on
        /// turns, jump on ReachUp, and call MoveTowards toward the destination tile centre.
        /// </summary>
        private void Run(MovementConnection followingConnection)
        {
            if (followingConnection.type == MovementConnection.MovementType.ShortCut || followingConnection.type == MovementConnection.MovementType.NPCTransportation)
            {
                enteringShortCut = new IntVector2?(followingConnection.StartTile);
                if (followingConnection.type == MovementConnection.MovementType.NPCTransportation)
                {
                    NPCTransportationDestination = followingConnection.destinationCoord;
                }
            }
            else
            {
                Vector2 vector2 = room.MiddleOfTile(followingConnection.DestTile);
                if (room.aimap.TileAccessibleToCreature(mainBodyChunk.pos, Template))
                {
                    var b = 0;
                    {
                        if (followingConnection.startCoord.x == followingConnection.destinationCoord.x)
                        {
                            bodyChunks[b].vel.x += Mathf.Min((vector2.x - bodyChunks[b].pos.x) / 8f, 1.2f);
                        }
                        else if (followingConnection.startCoord.y == followingConnection.destinationCoord.y)
                        {
                            bodyChunks[b].vel.y += Mathf.Min((vector2.y - bodyChunks[b].pos.y) / 8f, 1.2f);
                        }
                    }
                }

                if (lastFollowedConnection != default(MovementConnection))
                {
                    // Halves the main chunk's speed (0.55) when the path turns: the new step
                    // changes x after a step that kept x fixed, or changes y after a step that
                    // kept y fixed.
                    if (room.aimap.TileAccessibleToCreature(mainBodyChunk.pos, Template) && (followingConnection.startCoord.x != followingConnection.destinationCoord.x && lastFollowedConnection.startCoord.x == lastFollowedConnection.destinationCoord.x || followingConnection.startCoord.y != followingConnection.destinationCoord.y && lastFollowedConnection.startCoord.y == lastFollowedConnection.destinationCoord.y))
                    {
                        mainBodyChunk.vel *= 0.55f;
                    }
                }
                if (followingConnection.type == MovementConnection.MovementType.ReachUp)
                {
                    jumpTime++;
                    // The threshold is redrawn from 4 to 19 every frame, so how long the rat waits
                    // before jumping varies.
                    if (jumpTime > UnityEngine.Random.Range(4, 20))
                    {
                        jumpTime = 0;
                        JumpUp();
                    }
                }
                else
                {
                    jumpTime = 0;
                }
                AItile.Accessibility destacc = room.aimap.getAItile(followingConnection.destinationCoord).acc;
                var target = vector2;
                // Climb mode also covers ReachOverGap steps, so gap crossings get the gravity
                // offset.
                MoveTowards(target, destacc == AItile.Accessibility.Climb || destacc == AItile.Accessibility.Corridor || followingConnection.type == MovementConnection.MovementType.ReachOverGap || (IsTileSolid(0, -1, 0) && IsTileSolid(0, 1, 0)));
            }
            lastFollowedConnection = followingConnection;
        }

        public void JumpUp()
        {
            // A 20-unit upward kick on the body chunk only; the head follows through the
            // connection.
            bodyChunks[1].vel += new Vector2(0, 20);
        }

        public override void Collide(PhysicalObject otherObject, int myChunk, int otherChunk)
        {
            base.Collide(otherObject, myChunk, otherChunk);
            if (otherObject is Ratrat)
            {
                // Lets the AI decide whether to follow the other rat's destination.
                AI.CollideWithKin(otherObject as Ratrat);
            }
        }

        public override void Die()
        {
            base.Die();
            // A rat that dies while hiding is put back on hideHive.
            if (hideHive.HasValue)
            {
                Unhide();
            }
        }


        public override void Violence(BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, PhysicalObject.Appendage.Pos hitAppendage, Creature.DamageType type, float damage, float stunBonus)
        {
            // Hits to the head (firstChunk) deal 2.5 times the damage and 4 times the stun. For
            // example, a hit of 1 damage becomes 2.5.
            if (hitChunk == this.firstChunk)
            {
                damage *= 2.5f;
                stunBonus *= 4f;
            }
            base.Violence(source, directionAndMomentum, hitChunk, hitAppendage, type, damage, stunBonus);
        }

        public override void TerrainImpact(int chunk, IntVector2 direction, float speed, bool firstContact)
        {
            base.TerrainImpact(chunk, direction, speed, firstContact);
        }

        public override void SpitOutOfShortCut(IntVector2 pos, Room newRoom, bool spitOutAllSticks)
        {
            base.SpitOutOfShortCut(pos, newRoom, spitOutAllSticks);
            var vector = Custom.IntVector2ToVector2(newRoom.ShorcutEntranceHoleDirection(pos));
            for (int i = 0; i < base.bodyChunks.Length; i++)
            {
                // Lines the chunks up out of the entrance: the head 22.5 units and the body 7.5
                // units along the exit direction from the tile centre. Both move out at 2 per
                // frame.
                base.bodyChunks[i].pos = newRoom.MiddleOfTile(pos) - vector * (-1.5f + (float)i) * 15f;
                base.bodyChunks[i].lastPos = newRoom.MiddleOfTile(pos);
                base.bodyChunks[i].vel = vector * 2f;
            }
            if (graphicsModule != null)
            {
                // Resets the graphics module so it matches the moved chunks.
                graphicsModule.Reset();
            }
        }
    }
}
