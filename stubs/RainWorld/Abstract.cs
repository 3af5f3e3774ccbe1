// Stand-in for Rain World's abstract world: coordinates, IDs, creature templates and the static
// world, abstract objects and creatures with their states. Constructors and methods that the
// plugin hooks run their bodies through the On hook chains (see On.cs).
using System;
using System.Collections.Generic;
using RWCustom;
using UnityEngine;

public struct WorldCoordinate : IEquatable<WorldCoordinate>
{
    public int room, x, y, abstractNode;
    public WorldCoordinate(int room, int x, int y, int abstractNode) { this.room = room; this.x = x; this.y = y; this.abstractNode = abstractNode; }
    public IntVector2 Tile => new IntVector2(x, y);
    public bool Equals(WorldCoordinate o) => room == o.room && x == o.x && y == o.y;
    public override bool Equals(object o) => o is WorldCoordinate c && Equals(c);
    public override int GetHashCode() => (room * 1000 + x) * 1000 + y;
    public static bool operator ==(WorldCoordinate a, WorldCoordinate b) => a.Equals(b);
    public static bool operator !=(WorldCoordinate a, WorldCoordinate b) => !a.Equals(b);
}

public struct EntityID
{
    public int spawner, number;
    public EntityID(int spawner, int number) { this.spawner = spawner; this.number = number; }
    public int RandomSeed => number;
}

public class PathCost
{
    public enum Legality { Allowed, Unwanted, IllegalConnection, IllegalTile }
    public float resistance;
    public Legality legality;
    public PathCost(float resistance, Legality legality) { this.resistance = resistance; this.legality = legality; }
    public bool Allowed => legality <= Legality.Unwanted;
}

public class AItile
{
    public enum Accessibility { Floor, Corridor, Climb, Wall, Air, Solid }
    public Accessibility acc;
    public AItile(Accessibility acc) { this.acc = acc; }
}

public class TileTypeResistance
{
    public AItile.Accessibility accessibility;
    public float resistance;
    public PathCost.Legality legality;
    public TileTypeResistance(AItile.Accessibility accessibility, float resistance, PathCost.Legality legality) { this.accessibility = accessibility; this.resistance = resistance; this.legality = legality; }
}

public class TileConnectionResistance
{
    public MovementConnection.MovementType movementType;
    public float resistance;
    public PathCost.Legality legality;
    public TileConnectionResistance(MovementConnection.MovementType movementType, float resistance, PathCost.Legality legality) { this.movementType = movementType; this.resistance = resistance; this.legality = legality; }
}

public class CreatureCommunities
{
    public enum CommunityID { None }
}

public class CreatureTemplate
{
    public class Type : ExtEnum<Type>
    {
        public Type(string value, bool register = false) : base(value, register) { }
        public static readonly Type Slugcat = new Type("Slugcat", true);
        public static readonly Type Fly = new Type("Fly", true);
        public static readonly Type LizardTemplate = new Type("LizardTemplate", true);
        public static readonly Type GreenLizard = new Type("GreenLizard", true);
        public static readonly Type BigSpider = new Type("BigSpider", true);
    }

    public struct Relationship
    {
        public enum Type { DoesntTrack, Ignores, Eats, Afraid, Attacks, Uncomfortable }
        public Type type;
        public float intensity;
        public Relationship(Type type, float intensity) { this.type = type; this.intensity = intensity; }
    }

    public enum WaterRelationship { AirAndSurface, Amphibious }

    public Type type;
    public string name;
    public CreatureTemplate ancestor;
    public CreatureTemplate preBakedPathingAncestor;
    public Relationship[] relationships;
    public PathCost[] pathingPreferencesTiles;
    public PathCost[] pathingPreferencesConnections;
    public bool AI, requireAImap, doPreBakedPathing, canFly, canSwim, saveCreature, smallCreature, stowFoodInDen, wormGrassImmune;
    public float baseDamageResistance = 1f, baseStunResistance = 1f, instantDeathDamageLimit = float.MaxValue;
    public float offScreenSpeed, bodySize = 1f, visualRadius, communityInfluence, roamBetweenRoomsChance, lungCapacity = 520f;
    public int abstractedLaziness, shortcutSegments = 1, grasps, meatPoints, countsAsAKill = 1;
    public WaterRelationship waterRelationship;
    public CreatureCommunities.CommunityID communityID;

    public CreatureTemplate(Type type, CreatureTemplate ancestor, List<TileTypeResistance> tileResistances, List<TileConnectionResistance> connectionResistances, Relationship defaultRelationship)
    {
        On.CreatureTemplate.ctor_Type_CreatureTemplate_List1_List1_RelationshipHooks.Wrap(Ctor, (h, next) => (s, t, a, tr, cr, r) => h(next, s, t, a, tr, cr, r))(this, type, ancestor, tileResistances, connectionResistances, defaultRelationship);
    }

    static void Ctor(CreatureTemplate self, Type type, CreatureTemplate ancestor, List<TileTypeResistance> tileResistances, List<TileConnectionResistance> connectionResistances, Relationship defaultRelationship)
    {
        self.type = type;
        self.name = type.value;
        self.ancestor = ancestor;
        self.relationships = new Relationship[ExtEnum<Type>.values.Count];
        for (int i = 0; i < self.relationships.Length; i++)
        {
            self.relationships[i] = defaultRelationship;
        }
        self.pathingPreferencesTiles = new PathCost[Enum.GetValues(typeof(AItile.Accessibility)).Length];
        self.pathingPreferencesConnections = new PathCost[Enum.GetValues(typeof(MovementConnection.MovementType)).Length];
        for (int i = 0; i < self.pathingPreferencesTiles.Length; i++)
        {
            self.pathingPreferencesTiles[i] = ancestor?.pathingPreferencesTiles[i] ?? new PathCost(100f, PathCost.Legality.IllegalTile);
        }
        for (int i = 0; i < self.pathingPreferencesConnections.Length; i++)
        {
            self.pathingPreferencesConnections[i] = ancestor?.pathingPreferencesConnections[i] ?? new PathCost(100f, PathCost.Legality.IllegalConnection);
        }
        foreach (TileTypeResistance r in tileResistances)
        {
            self.pathingPreferencesTiles[(int)r.accessibility] = new PathCost(r.resistance, r.legality);
        }
        foreach (TileConnectionResistance r in connectionResistances)
        {
            self.pathingPreferencesConnections[(int)r.movementType] = new PathCost(r.resistance, r.legality);
        }
        // Only these four values come from the ancestor in this stub, unlike Rain World's
        // constructor, which copies many more of the ancestor's settings.
        if (ancestor != null)
        {
            self.AI = ancestor.AI;
            self.bodySize = ancestor.bodySize;
            self.visualRadius = ancestor.visualRadius;
            self.smallCreature = ancestor.smallCreature;
        }
    }

    public CreatureTemplate TopAncestor() => ancestor == null ? this : ancestor.TopAncestor();
    public Relationship CreatureRelationship(CreatureTemplate other) => relationships[other.type.Index];
    public PathCost AccessibilityResistance(AItile.Accessibility acc) => pathingPreferencesTiles[(int)acc];
    public PathCost ConnectionResistance(MovementConnection.MovementType type) => pathingPreferencesConnections[(int)type];
}

public static class StaticWorld
{
    public static CreatureTemplate[] creatureTemplates = new CreatureTemplate[0];

    public static void InitStaticWorld()
    {
        On.StaticWorld.InitStaticWorldHooks.Wrap(Init, (h, next) => () => h(next))();
    }

    /// <summary>The game's own templates, one at each type's index, and their relationships.</summary>
    static void Init()
    {
        CreatureTemplate.Relationship ignores = new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 0f);
        List<TileTypeResistance> walker = new List<TileTypeResistance>
        {
            new TileTypeResistance(AItile.Accessibility.Floor, 1f, PathCost.Legality.Allowed),
            new TileTypeResistance(AItile.Accessibility.Corridor, 1f, PathCost.Legality.Allowed),
            new TileTypeResistance(AItile.Accessibility.Climb, 1f, PathCost.Legality.Allowed)
        };
        List<TileConnectionResistance> standard = new List<TileConnectionResistance>
        {
            new TileConnectionResistance(MovementConnection.MovementType.Standard, 1f, PathCost.Legality.Allowed),
            new TileConnectionResistance(MovementConnection.MovementType.ShortCut, 1f, PathCost.Legality.Allowed)
        };
        // Only five templates are built in this stub, so every other type keeps a null entry and
        // every pair not set below keeps Ignores, unlike Rain World, which builds a template for
        // each creature type.
        creatureTemplates = new CreatureTemplate[ExtEnum<CreatureTemplate.Type>.values.Count];
        CreatureTemplate slugcat = Add(new CreatureTemplate(CreatureTemplate.Type.Slugcat, null, walker, standard, ignores));
        slugcat.bodySize = 1f;
        slugcat.grasps = 2;
        CreatureTemplate fly = Add(new CreatureTemplate(CreatureTemplate.Type.Fly, null, new List<TileTypeResistance> { new TileTypeResistance(AItile.Accessibility.Air, 1f, PathCost.Legality.Allowed) }, standard, ignores));
        fly.smallCreature = true;
        fly.bodySize = 0.1f;
        CreatureTemplate lizard = Add(new CreatureTemplate(CreatureTemplate.Type.LizardTemplate, null, walker, standard, ignores));
        lizard.AI = true;
        lizard.bodySize = 2f;
        lizard.visualRadius = 900f;
        lizard.baseDamageResistance = 2f;
        Add(new CreatureTemplate(CreatureTemplate.Type.GreenLizard, lizard, new List<TileTypeResistance>(), new List<TileConnectionResistance>(), ignores));
        CreatureTemplate spider = Add(new CreatureTemplate(CreatureTemplate.Type.BigSpider, null, walker, standard, ignores));
        spider.bodySize = 1.4f;
        EstablishRelationship(CreatureTemplate.Type.LizardTemplate, CreatureTemplate.Type.Slugcat, new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Eats, 1f));
        EstablishRelationship(CreatureTemplate.Type.Slugcat, CreatureTemplate.Type.LizardTemplate, new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Afraid, 1f));
    }

    static CreatureTemplate Add(CreatureTemplate template)
    {
        creatureTemplates[template.type.Index] = template;
        return template;
    }

    public static CreatureTemplate GetCreatureTemplate(CreatureTemplate.Type type) => creatureTemplates[type.Index];

    /// <summary>Sets how a and every type descending from it treat b and every type descending from b.</summary>
    public static void EstablishRelationship(CreatureTemplate.Type a, CreatureTemplate.Type b, CreatureTemplate.Relationship relationship)
    {
        foreach (CreatureTemplate from in creatureTemplates)
        {
            if (from == null || !DescendsFrom(from, a))
            {
                continue;
            }
            foreach (CreatureTemplate to in creatureTemplates)
            {
                if (to != null && DescendsFrom(to, b))
                {
                    from.relationships[to.type.Index] = relationship;
                }
            }
        }
    }

    static bool DescendsFrom(CreatureTemplate template, CreatureTemplate.Type type)
    {
        for (CreatureTemplate t = template; t != null; t = t.ancestor)
        {
            if (t.type == type)
            {
                return true;
            }
        }
        return false;
    }
}

public class AbstractWorldEntity
{
    public World world;
    public WorldCoordinate pos;
    public EntityID ID;
    public AbstractRoom Room => world.GetAbstractRoom(pos.room);
}

public class AbstractPhysicalObject : AbstractWorldEntity
{
    public enum AbstractObjectType { Creature, Rock, Spear, FlyLure }

    public class AbstractObjectStick
    {
        public AbstractPhysicalObject A, B;
        public AbstractObjectStick(AbstractPhysicalObject A, AbstractPhysicalObject B)
        {
            this.A = A;
            this.B = B;
            A.stuckObjects.Add(this);
            B.stuckObjects.Add(this);
        }
    }

    public AbstractObjectType type;
    public PhysicalObject realizedObject;
    public List<AbstractObjectStick> stuckObjects = new List<AbstractObjectStick>();

    public AbstractPhysicalObject(World world, AbstractObjectType type, PhysicalObject realizedObject, WorldCoordinate pos, EntityID ID)
    {
        this.world = world;
        this.type = type;
        this.realizedObject = realizedObject;
        this.pos = pos;
        this.ID = ID;
    }

    /// <summary>Gives the object its body, as the game does for its own item types.</summary>
    public virtual void Realize()
    {
        if (realizedObject != null)
        {
            return;
        }
        // In this stub only spears and fly lures get their own classes and every other type, rocks
        // included, becomes a plain PlayerCarryableItem, unlike Rain World, which makes the
        // matching item class.
        if (type == AbstractObjectType.Spear)
        {
            realizedObject = new Spear(this, world);
        }
        else if (type == AbstractObjectType.FlyLure)
        {
            realizedObject = new FlyLure(this, world);
        }
        else
        {
            realizedObject = new PlayerCarryableItem(this);
        }
    }

    public void RealizeInRoom()
    {
        Realize();
        realizedObject?.PlaceInRoom(Room.realizedRoom);
    }
}

public class CreatureState
{
    public AbstractCreature creature;
    public bool alive = true;
    public float damage;
    public CreatureState(AbstractCreature creature) { this.creature = creature; }
    public bool dead => !alive;
    public virtual void Die() => alive = false;
}

public class HealthState : CreatureState
{
    public HealthState(AbstractCreature creature) : base(creature) { }
}

public class NoHealthState : CreatureState
{
    public NoHealthState(AbstractCreature creature) : base(creature) { }
}

public class AbstractCreatureAI
{
    public World world;
    public AbstractCreature parent;
    public ArtificialIntelligence RealAI;
    public AbstractCreatureAI(World world, AbstractCreature parent) { this.world = world; this.parent = parent; }
}

public class AbstractCreature : AbstractPhysicalObject
{
    public struct Personality
    {
        public float dominance;

        public Personality(EntityID ID)
        {
            int seed = UnityEngine.Random.seed;
            UnityEngine.Random.seed = ID.RandomSeed;
            // Only dominance is drawn in this stub, unlike Rain World's personality, which also
            // draws traits such as sympathy, energy, bravery, nervousness and aggression from the
            // same seed.
            dominance = UnityEngine.Random.value;
            UnityEngine.Random.seed = seed;
        }
    }

    public CreatureTemplate creatureTemplate;
    public CreatureState state;
    public AbstractCreatureAI abstractAI;
    public Personality personality;
    public bool InDen;

    public Creature realizedCreature
    {
        get { return realizedObject as Creature; }
        set { realizedObject = value; }
    }

    public AbstractCreature(World world, CreatureTemplate creatureTemplate, Creature realizedCreature, WorldCoordinate pos, EntityID ID)
        : base(world, AbstractObjectType.Creature, realizedCreature, pos, ID)
    {
        On.AbstractCreature.ctorHooks.Wrap(Ctor, (h, next) => (s, w, t, r, p, i) => h(next, s, w, t, r, p, i))(this, world, creatureTemplate, realizedCreature, pos, ID);
    }

    static void Ctor(AbstractCreature self, World world, CreatureTemplate creatureTemplate, Creature realizedCreature, WorldCoordinate pos, EntityID ID)
    {
        self.creatureTemplate = creatureTemplate;
        self.personality = new Personality(ID);
        self.state = new HealthState(self);
        if (creatureTemplate.AI)
        {
            self.abstractAI = new AbstractCreatureAI(world, self);
        }
    }

    public override void Realize()
    {
        On.AbstractCreature.RealizeHooks.Wrap(RealizeBody, (h, next) => s => h(next, s))(this);
    }

    /// <summary>The game's own creature types get their bodies; their AI starts, and what sticks to them is realized.</summary>
    static void RealizeBody(AbstractCreature self)
    {
        if (self.realizedCreature != null)
        {
            return;
        }
        CreatureTemplate.Type type = self.creatureTemplate.TopAncestor().type;
        if (type == CreatureTemplate.Type.Slugcat)
        {
            self.realizedCreature = new Player(self, self.world);
        }
        else if (type == CreatureTemplate.Type.LizardTemplate)
        {
            self.realizedCreature = new Lizard(self, self.world);
        }
        else if (type == CreatureTemplate.Type.BigSpider)
        {
            self.realizedCreature = new BigSpider(self, self.world);
        }
        else
        {
            // Every type whose top ancestor is not listed above becomes a Fly body in this stub,
            // unlike Rain World, which builds each creature type's own class.
            self.realizedCreature = new Fly(self, self.world);
        }
        self.InitiateAI();
        foreach (AbstractObjectStick stick in self.stuckObjects)
        {
            stick.A.Realize();
            stick.B.Realize();
        }
    }

    public void InitiateAI()
    {
        On.AbstractCreature.InitiateAIHooks.Wrap(InitiateAIBody, (h, next) => s => h(next, s))(this);
    }

    /// <summary>
    /// Empty in this stub, so no AI is built and abstractAI.RealAI stays null unless a hook sets
    /// it, unlike Rain World, whose InitiateAI creates the AI that belongs to the creature's type.
    /// </summary>
    static void InitiateAIBody(AbstractCreature self)
    {
    }
}
