// Stand-in for Rain World's physical objects: updatables, body chunks that fall, meet tiles and
// float, chunk connections, grasps, creatures with damage, stun and death, and shortcuts entered
// and left. Plain integration only; the plugin's creatures decide every move.
using System;
using System.Collections.Generic;
using RWCustom;
using UnityEngine;

public abstract class UpdatableAndDeletable
{
    public Room room;
    public bool slatedForDeletetion;
    public virtual void Update(bool eu) { }
    public virtual void Destroy() => slatedForDeletetion = true;
}

public interface IDrawable
{
    void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam);
    void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos);
    void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette);
}

public class BodyChunk
{
    public PhysicalObject owner;
    public int index;
    public Vector2 pos, lastPos, vel;
    public float rad, mass, submersion;
    public IntVector2 contactPoint;

    public BodyChunk(PhysicalObject owner, int index, Vector2 pos, float rad, float mass)
    {
        this.owner = owner;
        this.index = index;
        this.pos = lastPos = pos;
        this.rad = rad;
        this.mass = mass;
    }

    public IntVector2 ContactPoint => contactPoint;

    public void HardSetPosition(Vector2 p)
    {
        pos = lastPos = p;
        vel = Vector2.zero;
    }

    public void MoveFromOutsideMyUpdate(bool eu, Vector2 moveTo) => pos = moveTo;

    /// <summary>One tick: gravity and buoyancy by submersion, friction, then the move in steps against the tiles.</summary>
    internal void Update()
    {
        Room room = owner.room;
        lastPos = pos;
        submersion = room.Submersion(pos, rad);
        vel.y -= Mathf.Lerp(owner.gravity, owner.gravity - owner.buoyancy, submersion);
        vel *= Mathf.Lerp(owner.airFriction, owner.waterFriction, submersion);
        contactPoint = new IntVector2(0, 0);
        int steps = Math.Max(1, Mathf.CeilToInt(vel.magnitude / 8f));
        for (int i = 0; i < steps; i++)
        {
            Vector2 before = pos;
            pos += vel / steps;
            if (owner.CollideWithTerrain)
            {
                Collide(room, before);
            }
        }
    }

    void Collide(Room room, Vector2 before)
    {
        if (vel.y <= 0f)
        {
            IntVector2 below = room.GetTilePosition(new Vector2(pos.x, pos.y - rad));
            Room.Tile t = room.GetTile(below);
            float top = (below.y + 1) * 20f;
            bool floor = t.Terrain == Room.Tile.TerrainType.Floor && !owner.GoThroughFloors && before.y - rad >= top - 10f;
            if (t.Solid || floor)
            {
                pos.y = top + rad;
                Impact(new IntVector2(0, -1), ref vel.y);
                vel.x *= Mathf.Clamp(owner.surfaceFriction * 2f, 0f, 1f);
            }
        }
        else
        {
            IntVector2 above = room.GetTilePosition(new Vector2(pos.x, pos.y + rad));
            if (room.GetTile(above).Solid)
            {
                pos.y = above.y * 20f - rad;
                Impact(new IntVector2(0, 1), ref vel.y);
            }
        }
        int side = vel.x >= 0f ? 1 : -1;
        IntVector2 wall = room.GetTilePosition(new Vector2(pos.x + side * rad, pos.y));
        if (room.GetTile(wall).Solid)
        {
            pos.x = side > 0 ? wall.x * 20f - rad : (wall.x + 1) * 20f + rad;
            Impact(new IntVector2(side, 0), ref vel.x);
        }
    }

    void Impact(IntVector2 direction, ref float speed)
    {
        bool first = direction.x != 0 ? contactPoint.x != direction.x : contactPoint.y != direction.y;
        if (direction.x != 0)
        {
            contactPoint.x = direction.x;
        }
        else
        {
            contactPoint.y = direction.y;
        }
        float s = Math.Abs(speed);
        speed = s > 4f ? -speed * owner.bounce : 0f;
        owner.TerrainImpact(index, direction, s, first);
    }
}

public abstract class PhysicalObject : UpdatableAndDeletable
{
    public class BodyChunkConnection
    {
        public enum Type { Normal, Pull, Push }
        public BodyChunk chunk1, chunk2;
        public float distance, elasticity, weightSymmetry;
        public Type type;
        public bool active = true;

        public BodyChunkConnection(BodyChunk chunk1, BodyChunk chunk2, float distance, Type type, float elasticity, float weightSymmetry)
        {
            this.chunk1 = chunk1;
            this.chunk2 = chunk2;
            this.distance = distance;
            this.type = type;
            this.elasticity = elasticity;
            this.weightSymmetry = weightSymmetry;
        }

        internal void Update()
        {
            float dist = Vector2.Distance(chunk1.pos, chunk2.pos);
            if (!active || (type == Type.Pull && dist <= distance) || (type == Type.Push && dist >= distance))
            {
                return;
            }
            Vector2 dir = Custom.DirVec(chunk1.pos, chunk2.pos);
            float share = weightSymmetry < 0f ? chunk2.mass / (chunk1.mass + chunk2.mass) : weightSymmetry;
            Vector2 move = dir * (dist - distance) * elasticity;
            chunk1.pos += move * share;
            chunk1.vel += move * share;
            chunk2.pos -= move * (1f - share);
            chunk2.vel -= move * (1f - share);
        }
    }

    public class Appendage
    {
        public class Pos { }
    }

    public AbstractPhysicalObject abstractPhysicalObject;
    public BodyChunk[] bodyChunks = new BodyChunk[0];
    public BodyChunkConnection[] bodyChunkConnections = new BodyChunkConnection[0];
    public GraphicsModule graphicsModule;
    public List<Creature.Grasp> grabbedBy = new List<Creature.Grasp>();
    public int collisionLayer;
    public float airFriction = 0.999f, waterFriction = 0.96f, gravity = 0.9f, bounce = 0.1f, surfaceFriction = 0.5f, buoyancy = 0.5f;
    public bool CollideWithTerrain = true, CollideWithObjects = true, canBeHitByWeapons = true, GoThroughFloors;

    protected PhysicalObject(AbstractPhysicalObject abstractPhysicalObject)
    {
        this.abstractPhysicalObject = abstractPhysicalObject;
    }

    public BodyChunk firstChunk => bodyChunks[0];

    /// <summary>The heaviest chunk (the first among equals).</summary>
    public BodyChunk mainBodyChunk
    {
        get
        {
            BodyChunk main = bodyChunks[0];
            foreach (BodyChunk c in bodyChunks)
            {
                main = c.mass > main.mass ? c : main;
            }
            return main;
        }
    }

    public float Submersion
    {
        get
        {
            float s = 0f;
            foreach (BodyChunk c in bodyChunks)
            {
                s += c.submersion;
            }
            return bodyChunks.Length > 0 ? s / bodyChunks.Length : 0f;
        }
    }

    public override void Update(bool eu)
    {
        foreach (BodyChunk c in bodyChunks)
        {
            c.Update();
        }
        foreach (BodyChunkConnection c in bodyChunkConnections)
        {
            c.Update();
        }
        graphicsModule?.Update();
    }

    public bool IsTileSolid(int bChunk, int relativeX, int relativeY)
    {
        IntVector2 tile = room.GetTilePosition(bodyChunks[bChunk].pos);
        return room.GetTile(tile.x + relativeX, tile.y + relativeY).Solid;
    }

    public virtual void PlaceInRoom(Room placeRoom)
    {
        Vector2 middle = placeRoom.MiddleOfTile(abstractPhysicalObject.pos.Tile);
        foreach (BodyChunk c in bodyChunks)
        {
            c.HardSetPosition(middle + new Vector2(0f, c.index * -2f));
        }
        placeRoom.AddObject(this);
    }

    public virtual void InitiateGraphicsModule() { }
    public virtual void Collide(PhysicalObject otherObject, int myChunk, int otherChunk) { }
    public virtual void TerrainImpact(int chunk, IntVector2 direction, float speed, bool firstContact) { }
    public virtual void Grabbed(Creature.Grasp grasp) => grabbedBy.Add(grasp);
}

public abstract class Creature : PhysicalObject
{
    /// <summary>
    /// Only two damage types exist here; in the game DamageType is an extensible enum that also has
    /// values such as Bite, Explosion, Electric and Water.
    /// </summary>
    public enum DamageType { Blunt, Stab }

    public class Grasp
    {
        public Creature grabber;
        public PhysicalObject grabbed;
        public int graspUsed, chunkGrabbed;

        public Grasp(Creature grabber, PhysicalObject grabbed, int graspUsed, int chunkGrabbed)
        {
            this.grabber = grabber;
            this.grabbed = grabbed;
            this.graspUsed = graspUsed;
            this.chunkGrabbed = chunkGrabbed;
        }

        public BodyChunk grabbedChunk => grabbed.bodyChunks[chunkGrabbed];

        public void Release()
        {
            grabbed.grabbedBy.Remove(this);
            if (grabber.grasps[graspUsed] == this)
            {
                grabber.grasps[graspUsed] = null;
            }
        }
    }

    public Grasp[] grasps;
    public int stun, shortcutDelay;
    public IntVector2? enteringShortCut;
    public WorldCoordinate NPCTransportationDestination;

    protected Creature(AbstractCreature abstractCreature, World world) : base(abstractCreature)
    {
        grasps = new Grasp[abstractCreature.creatureTemplate.grasps];
        collisionLayer = 1;
    }

    public AbstractCreature abstractCreature => (AbstractCreature)abstractPhysicalObject;
    public CreatureTemplate Template => abstractCreature.creatureTemplate;
    public CreatureState State => abstractCreature.state;
    public bool dead => abstractCreature.state.dead;
    public bool Consious => !dead && stun == 0;
    public bool Stunned => stun > 0;

    public override void Update(bool eu)
    {
        if (stun > 0)
        {
            stun--;
        }
        if (shortcutDelay > 0)
        {
            shortcutDelay--;
        }
        base.Update(eu);
        if (room != null)
        {
            abstractCreature.pos = room.GetWorldCoordinate(mainBodyChunk.pos);
        }
        foreach (Grasp g in grasps)
        {
            if (g != null)
            {
                g.grabbedChunk.pos = mainBodyChunk.pos;
                g.grabbedChunk.vel = mainBodyChunk.vel;
            }
        }
        if (enteringShortCut.HasValue && room != null)
        {
            IntVector2 entrance = enteringShortCut.Value;
            enteringShortCut = null;
            room.game.shortcuts.SuckInCreature(this, room, entrance);
        }
    }

    public virtual Color ShortCutColor() => Color.white;

    /// <summary>
    /// Takes none of the shareability, dominance or pacifying arguments of the game's Grab, so no
    /// contest between grabbers is decided here.
    /// </summary>
    public bool Grab(PhysicalObject obj, int graspUsed, int chunkGrabbed)
    {
        if (grasps[graspUsed] != null)
        {
            return false;
        }
        Grasp grasp = new Grasp(this, obj, graspUsed, chunkGrabbed);
        grasps[graspUsed] = grasp;
        obj.Grabbed(grasp);
        return true;
    }

    public void Stun(int st) => stun = Math.Max(stun, st);

    public virtual void Die()
    {
        if (!dead)
        {
            abstractCreature.state.Die();
        }
    }

    /// <summary>
    /// Damage and stun divided by the template's resistances: the damage adds to the state's, and
    /// a creature dies when it reaches 1 or one hit passes instantDeathDamageLimit.
    /// </summary>
    public virtual void Violence(BodyChunk source, Vector2? directionAndMomentum, BodyChunk hitChunk, Appendage.Pos hitAppendage, DamageType type, float damage, float stunBonus)
    {
        if (directionAndMomentum.HasValue && hitChunk != null)
        {
            hitChunk.vel += directionAndMomentum.Value / Math.Max(hitChunk.mass, 0.1f) * 0.1f;
        }
        // Only the template's base resistances divide damage and stun here; the game's Violence
        // also divides by the template's resistances for each damage type.
        float dmg = damage / Template.baseDamageResistance;
        State.damage += dmg;
        Stun((int)((dmg * 30f + stunBonus) / Template.baseStunResistance));
        if (State.damage >= 1f || dmg >= Template.instantDeathDamageLimit)
        {
            Die();
        }
    }

    /// <summary>Out of a shortcut at its room end: every chunk at the tile's middle, moving out of the hole.</summary>
    public virtual void SpitOutOfShortCut(IntVector2 pos, Room newRoom, bool spitOutAllSticks)
    {
        Vector2 dir = Custom.IntVector2ToVector2(newRoom.ShorcutEntranceHoleDirection(pos));
        foreach (BodyChunk c in bodyChunks)
        {
            c.HardSetPosition(newRoom.MiddleOfTile(pos));
            c.vel = dir * 2f;
        }
        shortcutDelay = 20;
    }
}

public abstract class AirBreatherCreature : Creature
{
    public float lungs = 1f;

    protected AirBreatherCreature(AbstractCreature abstractCreature, World world) : base(abstractCreature, world) { }

    /// <summary>Air runs out while the head is under water and comes back above; at none the creature drowns.</summary>
    public override void Update(bool eu)
    {
        base.Update(eu);
        if (room == null || dead)
        {
            return;
        }
        lungs = firstChunk.submersion > 0.9f ? lungs - 1f / Template.lungCapacity : Mathf.Min(1f, lungs + 0.02f);
        if (lungs <= 0f)
        {
            Die();
        }
    }
}

public class GraphicsModule : IDrawable
{
    public class BodyPart { }

    public PhysicalObject owner;
    public BodyPart[] bodyParts = new BodyPart[0];
    public bool culled;
    public bool internalContainers;

    public GraphicsModule(PhysicalObject ow, bool internalContainers)
    {
        owner = ow;
        this.internalContainers = internalContainers;
    }

    public virtual void Reset() { }
    public virtual void Update() { }
    public virtual void SuckedIntoShortCut(Vector2 shortCutPosition) { }
    public virtual void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) { }
    public virtual void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette) { }

    public virtual void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        if (owner.slatedForDeletetion || owner.room != rCam.room)
        {
            sLeaser.CleanSpritesAndRemove();
        }
    }

    public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner)
    {
        newContatiner ??= rCam.ReturnFContainer("Midground");
        foreach (FSprite sprite in sLeaser.sprites)
        {
            newContatiner.AddChild(sprite);
        }
    }
}

public abstract class CosmeticSprite : UpdatableAndDeletable, IDrawable
{
    public Vector2 pos, lastPos, vel;

    public override void Update(bool eu)
    {
        lastPos = pos;
        pos += vel;
    }

    public virtual void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam) { }
    public virtual void ApplyPalette(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, RoomPalette palette) { }

    public virtual void DrawSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, float timeStacker, Vector2 camPos)
    {
        if (slatedForDeletetion || room != rCam.room)
        {
            sLeaser.CleanSpritesAndRemove();
        }
    }

    /// <summary>
    /// Empty in this stub, so a cosmetic sprite's sprites are never put into any container, whereas
    /// the game's CosmeticSprite adds them to one of the camera's containers by default.
    /// </summary>
    public virtual void AddToContainer(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam, FContainer newContatiner) { }
}
