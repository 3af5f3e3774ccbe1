// Stand-in for Rain World's own creatures and items that the plugin meets: the player (slugcat),
// lizards, flies, big spiders with their graphics, carryable items, spears and fly lures.
using System.Collections.Generic;
using RWCustom;
using UnityEngine;

/// <summary>
/// Declares only three members; the game's IPlayerEdible also has others, such as BitesLeft,
/// AutomaticPickUp and ThrowByPlayer, which nothing here can call.
/// </summary>
public interface IPlayerEdible
{
    int FoodPoints { get; }
    bool Edible { get; }
    void BitByPlayer(Creature.Grasp grasp, bool eu);
}

public class Player : Creature
{
    public struct InputPackage
    {
        public bool gamePad, jmp, thrw, pckp;
        public int x, y, downDiagonal;
    }

    /// <summary>
    /// Only two results exist in this stub; the game's ObjectGrabability also has BigOneHand,
    /// TwoHands and Drag, so hooks here can never see or return those.
    /// </summary>
    public enum ObjectGrabability { CantGrab, OneHand }

    public int foodInStomach;

    public Player(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, Vector2.zero, 9f, 0.35f), new BodyChunk(this, 1, Vector2.zero, 8f, 0.35f) };
        bodyChunkConnections = new[] { new BodyChunkConnection(bodyChunks[0], bodyChunks[1], 17f, BodyChunkConnection.Type.Normal, 1f, 0.5f) };
    }

    public ObjectGrabability Grabability(PhysicalObject obj)
    {
        return On.Player.GrababilityHooks.Wrap(GrababilityBody, (h, next) => (s, o) => h(next, s, o))(this, obj);
    }

    /// <summary>The game's rule: items and flies go in one hand, other creatures can't be grabbed.</summary>
    static ObjectGrabability GrababilityBody(Player self, PhysicalObject obj)
    {
        // This is a two-way choice in the stub; the game's own Grabability weighs many more cases
        // and can give the other grabability results.
        return obj is PlayerCarryableItem || obj is Fly ? ObjectGrabability.OneHand : ObjectGrabability.CantGrab;
    }

    /// <summary>Picks the object up with the first free hand if it can be grabbed.</summary>
    public bool PickUp(PhysicalObject obj)
    {
        if (Grabability(obj) == ObjectGrabability.CantGrab)
        {
            return false;
        }
        for (int i = 0; i < grasps.Length; i++)
        {
            if (grasps[i] == null)
            {
                return Grab(obj, i, 0);
            }
        }
        return false;
    }

    /// <summary>Takes a bite of the first edible thing held.</summary>
    public void BiteHeld(bool eu)
    {
        foreach (Grasp g in grasps)
        {
            if (g?.grabbed is IPlayerEdible edible && edible.Edible)
            {
                edible.BitByPlayer(g, eu);
                return;
            }
        }
    }

    /// <summary>
    /// Food is added here with no upper limit, whereas the game's ObjectEaten goes through AddFood,
    /// which caps the stomach at the slugcat's maximum.
    /// </summary>
    public void ObjectEaten(IPlayerEdible edible) => foodInStomach += edible.FoodPoints;
}

public class Lizard : Creature
{
    public Lizard(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, Vector2.zero, 8f, 0.4f), new BodyChunk(this, 1, Vector2.zero, 8f, 0.4f) };
        bodyChunkConnections = new[] { new BodyChunkConnection(bodyChunks[0], bodyChunks[1], 16f, BodyChunkConnection.Type.Normal, 1f, 0.5f) };
    }
}

public class Fly : Creature
{
    public Fly(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, Vector2.zero, 4f, 0.05f) };
        collisionLayer = 0;
    }
}

public class BigSpider : Creature
{
    public BigSpider(AbstractCreature abstractCreature, World world) : base(abstractCreature, world)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, Vector2.zero, 8f, 0.5f), new BodyChunk(this, 1, Vector2.zero, 7f, 0.4f) };
        bodyChunkConnections = new[] { new BodyChunkConnection(bodyChunks[0], bodyChunks[1], 14f, BodyChunkConnection.Type.Normal, 1f, 0.5f) };
    }

    public override void InitiateGraphicsModule()
    {
        graphicsModule ??= new BigSpiderGraphics(this);
    }
}

public class BigSpiderGraphics : GraphicsModule
{
    public BigSpider bug;
    public int totalScales = 8;

    public BigSpiderGraphics(PhysicalObject ow) : base(ow, false)
    {
        bug = (BigSpider)ow;
    }

    public int FirstScaleSprite => 2;

    public override void InitiateSprites(RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        On.BigSpiderGraphics.InitiateSpritesHooks.Wrap(InitiateSpritesBody, (h, next) => (s, l, c) => h(next, s, l, c))(this, sLeaser, rCam);
    }

    static void InitiateSpritesBody(BigSpiderGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
    {
        // The sprite array holds just two body circles and the scales, while the game's big spider
        // graphics also draw its legs and mandibles, so sprite indices here need not match the
        // game's.
        sLeaser.sprites = new FSprite[self.FirstScaleSprite + self.totalScales];
        sLeaser.sprites[0] = new FSprite("Circle20");
        sLeaser.sprites[1] = new FSprite("Circle20");
        for (int i = 0; i < self.totalScales; i++)
        {
            sLeaser.sprites[self.FirstScaleSprite + i] = new FSprite("LizardScaleA0");
        }
        self.AddToContainer(sLeaser, rCam, null);
    }
}

public class PlayerCarryableItem : PhysicalObject
{
    public PlayerCarryableItem(AbstractPhysicalObject abstractPhysicalObject) : base(abstractPhysicalObject)
    {
        bodyChunks = new[] { new BodyChunk(this, 0, Vector2.zero, 5f, 0.1f) };
        collisionLayer = 2;
    }
}

public abstract class Weapon : PlayerCarryableItem
{
    public enum Mode { Free, Thrown }
    public Mode mode;
    public Creature thrownBy;

    protected Weapon(AbstractPhysicalObject abstractPhysicalObject) : base(abstractPhysicalObject) { }

    public void Thrown(Creature thrownBy, Vector2 direction, float speed)
    {
        this.thrownBy = thrownBy;
        mode = Mode.Thrown;
        firstChunk.vel = direction.normalized * speed;
    }
}

public class Spear : Weapon
{
    public Creature stuckInCreature;
    readonly List<PhysicalObject> passedThrough = new List<PhysicalObject>();

    public Spear(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject) { }

    /// <summary>Flying, it passes through small creatures and stops in any other that can be hit.</summary>
    public override void Update(bool eu)
    {
        gravity = mode == Mode.Thrown ? 0f : 0.4f;
        base.Update(eu);
        if (stuckInCreature != null)
        {
            stuckInCreature.mainBodyChunk.pos = firstChunk.pos;
        }
        if (mode != Mode.Thrown)
        {
            return;
        }
        foreach (List<PhysicalObject> layer in room.physicalObjects)
        {
            foreach (PhysicalObject obj in layer.ToArray())
            {
                if (!(obj is Creature crit) || crit == thrownBy || !crit.canBeHitByWeapons || passedThrough.Contains(obj))
                {
                    continue;
                }
                foreach (BodyChunk chunk in crit.bodyChunks)
                {
                    if (!Custom.DistLess(chunk.pos, firstChunk.pos, chunk.rad + firstChunk.rad + 5f))
                    {
                        continue;
                    }
                    passedThrough.Add(obj);
                    if (crit.Template.smallCreature)
                    {
                        HitSomethingWithoutStopping(crit, chunk, null);
                    }
                    else
                    {
                        crit.Violence(firstChunk, firstChunk.vel * firstChunk.mass, chunk, null, Creature.DamageType.Stab, 1f, 20f);
                        mode = Mode.Free;
                        firstChunk.vel = Vector2.zero;
                    }
                    break;
                }
            }
        }
        if (firstChunk.contactPoint.x != 0 || firstChunk.contactPoint.y != 0)
        {
            mode = Mode.Free;
        }
    }

    public void HitSomethingWithoutStopping(PhysicalObject obj, BodyChunk chunk, Appendage appendage)
    {
        On.Spear.HitSomethingWithoutStoppingHooks.Wrap(HitSomethingWithoutStoppingBody, (h, next) => (s, o, c, a) => h(next, s, o, c, a))(this, obj, chunk, appendage);
    }

    static void HitSomethingWithoutStoppingBody(Spear self, PhysicalObject obj, BodyChunk chunk, Appendage appendage)
    {
        if (obj is Fly)
        {
            self.TryImpaleSmallCreature(obj as Creature);
        }
    }

    /// <summary>Runs the spear through a small creature it has none on yet: the creature dies and sticks to it.</summary>
    public void TryImpaleSmallCreature(Creature smallCrit)
    {
        if (stuckInCreature != null)
        {
            return;
        }
        stuckInCreature = smallCrit;
        smallCrit.Die();
        new AbstractPhysicalObject.AbstractObjectStick(abstractPhysicalObject, smallCrit.abstractPhysicalObject);
    }
}

public class FlyLure : PlayerCarryableItem
{
    public FlyLure(AbstractPhysicalObject abstractPhysicalObject, World world) : base(abstractPhysicalObject) { }

    public override void Update(bool eu)
    {
        On.FlyLure.UpdateHooks.Wrap(UpdateBody, (h, next) => (s, e) => h(next, s, e))(this, eu);
    }

    static void UpdateBody(FlyLure self, bool eu) => self.ItemUpdate(eu);

    void ItemUpdate(bool eu) => base.Update(eu);
}
