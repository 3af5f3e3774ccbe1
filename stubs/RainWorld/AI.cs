// Stand-in for Rain World's creature AI framework: modules added to an ArtificialIntelligence, a
// pather over the room's accessible tiles, a tracker of creatures in sight, relationship, threat,
// rain and den modules, and the utility comparer with its tweeners. Each asks the creature's AI
// (its overrides and IUseARelationshipTracker) where the game would.
using System;
using System.Collections.Generic;
using System.Linq;
using RWCustom;
using UnityEngine;

public struct MovementConnection
{
    public enum MovementType { Standard, OpenDiagonal, ReachOverGap, ReachUp, ReachDown, SemiDiagonalReach, DropToFloor, DropToWater, Slope, ShortCut, NPCTransportation }
    public MovementType type;
    public WorldCoordinate startCoord, destinationCoord;
    public int distance;

    public MovementConnection(MovementType type, WorldCoordinate startCoord, WorldCoordinate destinationCoord, int distance)
    {
        this.type = type;
        this.startCoord = startCoord;
        this.destinationCoord = destinationCoord;
        this.distance = distance;
    }

    public IntVector2 StartTile => startCoord.Tile;
    public IntVector2 DestTile => destinationCoord.Tile;
    public static bool operator ==(MovementConnection a, MovementConnection b) => a.type == b.type && a.startCoord == b.startCoord && a.destinationCoord == b.destinationCoord;
    public static bool operator !=(MovementConnection a, MovementConnection b) => !(a == b);
}

public interface IUseARelationshipTracker
{
    AIModule ModuleToTrackRelationship(CreatureTemplate.Relationship relationship);
    RelationshipTracker.TrackedCreatureState CreateTrackedCreatureState(RelationshipTracker.DynamicRelationship rel);
    CreatureTemplate.Relationship UpdateDynamicRelationship(RelationshipTracker.DynamicRelationship dRelation);
}

public abstract class AIModule
{
    public ArtificialIntelligence AI;
    protected AIModule(ArtificialIntelligence AI) { this.AI = AI; }
    public virtual void Update() { }
    public virtual float Utility() => 0f;
    protected Room Room => AI.creature.realizedCreature?.room;
}

public abstract class ArtificialIntelligence
{
    public AbstractCreature creature;
    public List<AIModule> modules = new List<AIModule>();
    public PathFinder pathFinder;
    public Tracker tracker;
    public ThreatTracker threatTracker;
    public RainTracker rainTracker;
    public DenFinder denFinder;
    public NoiseTracker noiseTracker;
    public UtilityComparer utilityComparer;
    public RelationshipTracker relationshipTracker;
    public PreyTracker preyTracker;

    protected ArtificialIntelligence(AbstractCreature creature, World world)
    {
        this.creature = creature;
    }

    public void AddModule(AIModule module)
    {
        modules.Add(module);
        switch (module)
        {
            case PathFinder m: pathFinder = m; break;
            case Tracker m: tracker = m; break;
            case ThreatTracker m: threatTracker = m; break;
            case RainTracker m: rainTracker = m; break;
            case DenFinder m: denFinder = m; break;
            case NoiseTracker m: noiseTracker = m; break;
            case UtilityComparer m: utilityComparer = m; break;
            case RelationshipTracker m: relationshipTracker = m; break;
            case PreyTracker m: preyTracker = m; break;
        }
    }

    public virtual void Update()
    {
        foreach (AIModule module in modules)
        {
            module.Update();
        }
    }

    public CreatureTemplate.Relationship StaticRelationship(AbstractCreature otherCreature) => creature.creatureTemplate.CreatureRelationship(otherCreature.creatureTemplate);
    public virtual bool WantToStayInDenUntilEndOfCycle() => false;
    public virtual Tracker.CreatureRepresentation CreateTrackerRepresentationForCreature(AbstractCreature otherCreature) => new Tracker.SimpleCreatureRepresentation(tracker, otherCreature, 0f, false);
    public virtual PathCost TravelPreference(MovementConnection coord, PathCost cost) => cost;
}

public abstract class PathFinder : AIModule
{
    public int stepsPerFrame = 10;
    public AbstractCreature creature;
    WorldCoordinate destination;

    /// <summary>
    /// In this stub the world argument is ignored and stepsPerFrame is never read, and FollowPath
    /// searches the whole room again on each call, unlike Rain World's pathfinder, which spreads
    /// its search over frames.
    /// </summary>
    protected PathFinder(ArtificialIntelligence AI, World world, AbstractCreature creature) : base(AI)
    {
        this.creature = creature;
        destination = creature.pos;
    }

    public WorldCoordinate GetDestination => destination;
    public virtual void SetDestination(WorldCoordinate dest) => destination = dest;
}

/// <summary>
/// Paths over the room's tiles that the template allows, each step costing the tile's resistance
/// as the AI's TravelPreference gives it; shortcuts join their two ends. A destination of a den
/// (x -1, its node) leads into that den's hole.
/// </summary>
public class StandardPather : PathFinder
{
    public StandardPather(ArtificialIntelligence AI, World world, AbstractCreature creature) : base(AI, world, creature) { }

    public MovementConnection FollowPath(WorldCoordinate originPos, bool actuallyFollowingThisPath)
    {
        Room room = Room;
        WorldCoordinate dest = GetDestination;
        // A destination in another room gives an empty connection in this stub, unlike Rain World,
        // whose pather also leads a creature toward other rooms.
        if (room == null || dest.room != room.abstractRoom.index)
        {
            return default;
        }
        bool den = dest.x < 0;
        IntVector2 goal = den ? room.DenEntrance(dest.abstractNode) : dest.Tile;
        if (originPos.Tile == goal)
        {
            return den ? new MovementConnection(MovementConnection.MovementType.ShortCut, originPos, dest, 1) : default;
        }
        Dictionary<IntVector2, float> cost = Costs(room, goal);
        MovementConnection best = default;
        float bestCost = float.MaxValue;
        foreach (MovementConnection step in Steps(room, originPos.Tile))
        {
            if (cost.TryGetValue(step.DestTile, out float c) && (c += StepCost(step)) < bestCost)
            {
                bestCost = c;
                best = step;
            }
        }
        return best;
    }

    float StepCost(MovementConnection step)
    {
        CreatureTemplate template = creature.creatureTemplate;
        PathCost cost = step.type == MovementConnection.MovementType.ShortCut
            ? template.ConnectionResistance(step.type)
            : template.AccessibilityResistance(Room.aimap.getAItile(step.destinationCoord).acc);
        return AI.TravelPreference(step, new PathCost(cost.resistance, cost.legality)).resistance;
    }

    IEnumerable<MovementConnection> Steps(Room room, IntVector2 from)
    {
        WorldCoordinate start = room.GetWorldCoordinate(from);
        foreach (IntVector2 d in new[] { new IntVector2(1, 0), new IntVector2(-1, 0), new IntVector2(0, 1), new IntVector2(0, -1) })
        {
            IntVector2 to = from + d;
            if (room.aimap.TileAccessibleToCreature(to, creature.creatureTemplate))
            {
                yield return new MovementConnection(MovementConnection.MovementType.Standard, start, room.GetWorldCoordinate(to), 1);
            }
        }
        ShortcutData shortcut = room.shortcutData(from);
        if (room.GetTile(from).Terrain == Room.Tile.TerrainType.ShortcutEntrance && shortcut.shortCutType == ShortcutData.Type.Normal && creature.creatureTemplate.ConnectionResistance(MovementConnection.MovementType.ShortCut).Allowed)
        {
            yield return new MovementConnection(MovementConnection.MovementType.ShortCut, start, room.GetWorldCoordinate(shortcut.DestTile), Custom.ManhattanDistance(from, shortcut.DestTile));
        }
    }

    /// <summary>Cost to the goal from every tile that reaches it (Dijkstra from the goal).</summary>
    Dictionary<IntVector2, float> Costs(Room room, IntVector2 goal)
    {
        Dictionary<IntVector2, float> cost = new Dictionary<IntVector2, float> { { goal, 0f } };
        PriorityQueue<IntVector2, float> open = new PriorityQueue<IntVector2, float>();
        open.Enqueue(goal, 0f);
        while (open.TryDequeue(out IntVector2 tile, out float c))
        {
            if (c > cost[tile])
            {
                continue;
            }
            for (int x = tile.x - 1; x <= tile.x + 1; x++)
            {
                for (int y = tile.y - 1; y <= tile.y + 1; y++)
                {
                    Relax(room, new IntVector2(x, y), tile, c, cost, open);
                }
            }
            foreach (ShortcutData s in room.Shortcuts.Where(s => s.DestTile == tile && s.shortCutType == ShortcutData.Type.Normal))
            {
                Relax(room, s.StartTile, tile, c, cost, open);
            }
        }
        return cost;
    }

    void Relax(Room room, IntVector2 from, IntVector2 to, float c, Dictionary<IntVector2, float> cost, PriorityQueue<IntVector2, float> open)
    {
        if (!room.aimap.TileAccessibleToCreature(from, creature.creatureTemplate))
        {
            return;
        }
        foreach (MovementConnection step in Steps(room, from).Where(s => s.DestTile == to))
        {
            float next = c + StepCost(step);
            if (!cost.TryGetValue(from, out float old) || next < old)
            {
                cost[from] = next;
                open.Enqueue(from, next);
            }
        }
    }
}

public class Tracker : AIModule
{
    public abstract class CreatureRepresentation
    {
        public Tracker tracker;
        public AbstractCreature representedCreature;
        public float priority;
        public bool VisualContact;
        public WorldCoordinate lastSeenCoord;
        public RelationshipTracker.DynamicRelationship dynamicRelationship;

        protected CreatureRepresentation(Tracker tracker, AbstractCreature representedCreature, float priority)
        {
            this.tracker = tracker;
            this.representedCreature = representedCreature;
            this.priority = priority;
            lastSeenCoord = representedCreature.pos;
        }

        public WorldCoordinate BestGuessForPosition() => lastSeenCoord;
    }

    public class SimpleCreatureRepresentation : CreatureRepresentation
    {
        public bool forgetWhenNotVisible;
        public SimpleCreatureRepresentation(Tracker tracker, AbstractCreature representedCreature, float priority, bool forgetWhenNotVisible) : base(tracker, representedCreature, priority)
        {
            this.forgetWhenNotVisible = forgetWhenNotVisible;
        }
    }

    public class ElaborateCreatureRepresentation : CreatureRepresentation
    {
        public int ghosts;
        public ElaborateCreatureRepresentation(Tracker tracker, AbstractCreature representedCreature, float priority, int ghosts) : base(tracker, representedCreature, priority)
        {
            this.ghosts = ghosts;
        }
    }

    public readonly List<CreatureRepresentation> creatures = new List<CreatureRepresentation>();
    readonly int maxTrackedCreatures;

    /// <summary>
    /// Only maxTrackedCreatures is used in this stub: every other argument is ignored and a
    /// creature once tracked is never dropped, unlike Rain World's tracker, which forgets creatures
    /// not seen for framesToRememberCreatures frames and limits how many of one type it keeps.
    /// </summary>
    public Tracker(ArtificialIntelligence AI, int maxTrackedCreatures, int maxTrackedOfOneType, int framesToRememberCreatures, float persistanceBias, int seeAroundCorners, int ghostSpeed, int maxGhosts) : base(AI)
    {
        this.maxTrackedCreatures = maxTrackedCreatures;
    }

    public CreatureRepresentation RepresentationForCreature(AbstractCreature crit) => creatures.FirstOrDefault(r => r.representedCreature == crit);

    /// <summary>Sees each creature in the room within the visual radius and in line of sight.</summary>
    public override void Update()
    {
        Room room = Room;
        Creature self = AI.creature.realizedCreature;
        if (room == null)
        {
            return;
        }
        foreach (CreatureRepresentation rep in creatures)
        {
            rep.VisualContact = false;
        }
        foreach (PhysicalObject obj in room.physicalObjects.SelectMany(l => l).ToArray())
        {
            if (!(obj is Creature other) || other == self || !Custom.DistLess(self.mainBodyChunk.pos, other.mainBodyChunk.pos, AI.creature.creatureTemplate.visualRadius) || !room.VisualContact(self.mainBodyChunk.pos, other.mainBodyChunk.pos))
            {
                continue;
            }
            CreatureRepresentation rep = RepresentationForCreature(other.abstractCreature);
            if (rep == null && creatures.Count < maxTrackedCreatures)
            {
                rep = AI.CreateTrackerRepresentationForCreature(other.abstractCreature);
                creatures.Add(rep);
            }
            if (rep != null)
            {
                rep.VisualContact = true;
                rep.lastSeenCoord = room.GetWorldCoordinate(other.mainBodyChunk.pos);
            }
        }
    }
}

public class RelationshipTracker : AIModule
{
    public class TrackedCreatureState
    {
        public bool alive = true;
    }

    public class DynamicRelationship
    {
        public Tracker.CreatureRepresentation trackerRep;
        public TrackedCreatureState state;
        public CreatureTemplate.Relationship currentRelationship;
        public AIModule trackedByModule;
    }

    public readonly List<DynamicRelationship> relationships = new List<DynamicRelationship>();
    readonly Tracker tracker;

    public RelationshipTracker(ArtificialIntelligence AI, Tracker tracker) : base(AI)
    {
        this.tracker = tracker;
    }

    /// <summary>Asks the AI for each tracked creature's relationship and hands it to the module the AI names.</summary>
    public override void Update()
    {
        IUseARelationshipTracker user = (IUseARelationshipTracker)AI;
        foreach (Tracker.CreatureRepresentation rep in tracker.creatures.Where(r => r.dynamicRelationship == null))
        {
            DynamicRelationship rel = new DynamicRelationship { trackerRep = rep };
            rel.state = user.CreateTrackedCreatureState(rel);
            rep.dynamicRelationship = rel;
            relationships.Add(rel);
        }
        foreach (DynamicRelationship rel in relationships)
        {
            rel.currentRelationship = user.UpdateDynamicRelationship(rel);
            AIModule module = user.ModuleToTrackRelationship(rel.currentRelationship);
            if (module != rel.trackedByModule)
            {
                (rel.trackedByModule as ThreatTracker)?.threatCreatures.Remove(rel.trackerRep);
                (module as ThreatTracker)?.threatCreatures.Add(rel.trackerRep);
                rel.trackedByModule = module;
            }
        }
    }
}

/// <summary>Threats are the tracked creatures the AI fears; each counts by its relationship's intensity and nearness.</summary>
public class ThreatTracker : AIModule
{
    public readonly List<Tracker.CreatureRepresentation> threatCreatures = new List<Tracker.CreatureRepresentation>();
    public float Panic;

    /// <summary>
    /// maxThreats is ignored in this stub, so every creature handed over by the relationship
    /// tracker counts as a threat with no cap.
    /// </summary>
    public ThreatTracker(ArtificialIntelligence AI, int maxThreats) : base(AI) { }

    static float Severity(Tracker.CreatureRepresentation rep) => rep.dynamicRelationship?.currentRelationship.intensity ?? 0f;

    float Nearness(Tracker.CreatureRepresentation rep, WorldCoordinate coord, float range) => Mathf.InverseLerp(range, 0f, Custom.ManhattanDistance(rep.BestGuessForPosition(), coord));

    public override void Update()
    {
        float target = 0f;
        foreach (Tracker.CreatureRepresentation rep in threatCreatures)
        {
            if (rep.VisualContact)
            {
                target = Mathf.Max(target, Severity(rep) * Nearness(rep, AI.creature.pos, 8f));
            }
        }
        Panic = Custom.LerpAndTick(Panic, target, 0.1f, 0.02f);
    }

    public override float Utility()
    {
        float u = 0f;
        foreach (Tracker.CreatureRepresentation rep in threatCreatures)
        {
            u = Mathf.Max(u, Severity(rep) * Nearness(rep, AI.creature.pos, 25f));
        }
        return u;
    }

    public float ThreatOfTile(WorldCoordinate coord, bool accountThreatCreatureAccessibility)
    {
        float threat = 0f;
        foreach (Tracker.CreatureRepresentation rep in threatCreatures)
        {
            threat += Severity(rep) * Nearness(rep, coord, 10f);
        }
        return threat;
    }

    /// <summary>The accessible tile of the room within maximumDistance that is least threatened, the farthest from the threats among equals.</summary>
    public WorldCoordinate FleeTo(WorldCoordinate occupyTile, int reevalAfter, int maximumDistance, bool considerLeavingRoom)
    {
        Room room = Room;
        WorldCoordinate best = occupyTile;
        float bestScore = float.MaxValue;
        for (int x = 0; x < room.TileWidth; x++)
        {
            for (int y = 0; y < room.TileHeight; y++)
            {
                WorldCoordinate c = room.GetWorldCoordinate(new IntVector2(x, y));
                if (Custom.ManhattanDistance(c, occupyTile) > maximumDistance || !room.aimap.TileAccessibleToCreature(c, AI.creature.creatureTemplate))
                {
                    continue;
                }
                float score = ThreatOfTile(c, false) * 1000f - threatCreatures.Sum(r => Custom.ManhattanDistance(r.BestGuessForPosition(), c));
                if (score < bestScore)
                {
                    bestScore = score;
                    best = c;
                }
            }
        }
        return best;
    }
}

public class PreyTracker : AIModule
{
    /// <summary>
    /// Empty in this stub, so its Utility stays 0, unlike Rain World's prey tracker, which follows
    /// prey and rates it.
    /// </summary>
    public PreyTracker(ArtificialIntelligence AI) : base(AI) { }
}

/// <summary>Rises from 0 to 1 over the last minute before the rain.</summary>
public class RainTracker : AIModule
{
    public RainTracker(ArtificialIntelligence AI) : base(AI) { }
    public override float Utility() => Mathf.InverseLerp(40f * 60f, 0f, AI.creature.world.rainCycle.TimeUntilRain);
}

public class DenFinder : AIModule
{
    public DenFinder(ArtificialIntelligence AI, AbstractCreature creature) : base(AI) { }

    /// <summary>The first den of the creature's room, as a coordinate of its node.</summary>
    public WorldCoordinate? GetDenPosition()
    {
        // The creature argument of the constructor is ignored and only the creature's current room
        // is searched in this stub, unlike Rain World, whose den finder can also find dens in
        // other rooms.
        Room room = Room;
        int node = room == null ? -1 : room.DenNode();
        return node < 0 ? (WorldCoordinate?)null : new WorldCoordinate(room.abstractRoom.index, -1, -1, node);
    }
}

public class NoiseTracker : AIModule
{
    public float hearingSkill = 1f;
    /// <summary>
    /// Both hearingSkill and the tracker argument go unused in this stub, so the module hears
    /// nothing, unlike Rain World's noise tracker, which reacts to noises in the room.
    /// </summary>
    public NoiseTracker(ArtificialIntelligence AI, Tracker tracker) : base(AI) { }
}

public static class FloatTweener
{
    public enum TweenType { Lerp, Tick }

    public abstract class FloatTween
    {
        public abstract float Tween(float current, float target);
    }

    public class FloatTweenBasic : FloatTween
    {
        readonly TweenType type;
        readonly float speed;
        public FloatTweenBasic(TweenType type, float speed) { this.type = type; this.speed = speed; }
        public override float Tween(float current, float target) => type == TweenType.Lerp ? Mathf.Lerp(current, target, speed) : (current < target ? Mathf.Min(current + speed, target) : Mathf.Max(current - speed, target));
    }

    public class FloatTweenUpAndDown : FloatTween
    {
        readonly FloatTween up, down;
        public FloatTweenUpAndDown(FloatTween up, FloatTween down) { this.up = up; this.down = down; }
        public override float Tween(float current, float target) => target > current ? up.Tween(current, target) : down.Tween(current, target);
    }
}

public class UtilityComparer : AIModule
{
    public class UtilityTracker
    {
        public AIModule module;
        public FloatTweener.FloatTween smoother;
        public float weight, exponent, smoothedUtility;
        public float SmoothedUtility() => smoothedUtility;
    }

    public readonly List<UtilityTracker> uTrackers = new List<UtilityTracker>();

    public UtilityComparer(ArtificialIntelligence AI) : base(AI) { }

    public void AddComparedModule(AIModule module, FloatTweener.FloatTween smoother, float weight, float exponent)
    {
        uTrackers.Add(new UtilityTracker { module = module, smoother = smoother, weight = weight, exponent = exponent });
    }

    public UtilityTracker GetUtilityTracker(AIModule module) => uTrackers.FirstOrDefault(u => u.module == module);

    public override void Update()
    {
        foreach (UtilityTracker u in uTrackers)
        {
            float target = Mathf.Pow(u.module.Utility(), u.exponent) * u.weight;
            u.smoothedUtility = u.smoother == null ? target : u.smoother.Tween(u.smoothedUtility, target);
        }
    }

    /// <summary>The compared module with the highest smoothed utility, or null when none is above 0.</summary>
    public AIModule HighestUtilityModule()
    {
        UtilityTracker best = uTrackers.OrderByDescending(u => u.smoothedUtility).FirstOrDefault();
        return best != null && best.smoothedUtility > 0f ? best.module : null;
    }

    public float HighestUtility() => uTrackers.Count == 0 ? 0f : uTrackers.Max(u => u.smoothedUtility);
}
