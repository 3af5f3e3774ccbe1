/*
 * Steering brain for Ratrat. The constructor builds the path, tracking, threat, rain, den, noise,
 * utility and relationship modules. Each Update turns the highest-utility module into a behaviour
 * and a pathfinder destination, which Ratrat.Act then follows. A dominant threat means Flee, rain
 * means EscapeRain, and an active lure means Lure; otherwise the rat idles toward random
 * accessible tiles or trails a rat met through CollideWithKin. TravelPreference makes paths into
 * more threatening tiles far more costly.
 */
using UnityEngine;
using RWCustom;

namespace Haunted
{
    public class RatratAI : ArtificialIntelligence, IUseARelationshipTracker
    {
        public Ratrat rat;
        /// <summary>
        /// Lure is chosen only while this is set and luredCounter is positive. Update counts
        /// luredCounter down by one each frame.
        /// </summary>
        public PhysicalObject lure;
        public bool runDirWithLure;
        public int luredCounter;
        /// <summary>
        /// Highest module utility this frame, read by Ratrat's stuck check.
        /// </summary>
        public float currentUtility;
        public enum Behavior
        {
            Idle,
            Flee,
            EscapeRain,
            ReturnPrey,
            Lure,
            Hunt
        }
        public Behavior behavior;
        public float fear;
        public int noiseRectionDelay;
        public int tiredOfHuntingCounter;
        /// <summary>
        /// A destination borrowed from another rat in CollideWithKin. Idle uses it over tempIdlePos
        /// until the rat is within 4 tiles of it.
        /// </summary>
        public WorldCoordinate? walkWithRat;
        public AbstractCreature tiredOfHuntingCreature;
        /// <summary>
        /// Frames before a new random idle tile may be chosen.
        /// </summary>
        private int idlePosCounter;
        public WorldCoordinate tempIdlePos;

        public RatratAI(AbstractCreature creature, World world) : base(creature, world)
        {
            this.rat = (creature.realizedCreature as Ratrat);
            this.rat.AI = this;
            base.AddModule(new StandardPather(this, world, creature));
            // The pathfinder advances 20 steps per frame.
            base.pathFinder.stepsPerFrame = 20;
            base.AddModule(new Tracker(this, 10, 10, 450, 0.5f, 5, 5, 10));
            base.AddModule(new ThreatTracker(this, 3));
            base.AddModule(new RainTracker(this));
            base.AddModule(new DenFinder(this, creature));
            base.AddModule(new NoiseTracker(this, base.tracker));
            base.AddModule(new UtilityComparer(this));
            base.AddModule(new RelationshipTracker(this, base.tracker));
            FloatTweener.FloatTween threatHighprio = new FloatTweener.FloatTweenUpAndDown(new FloatTweener.FloatTweenBasic(FloatTweener.TweenType.Lerp, 0.5f), new FloatTweener.FloatTweenBasic(FloatTweener.TweenType.Tick, 0.005f));
            base.utilityComparer.AddComparedModule(base.threatTracker, threatHighprio, 1f, 1.1f);
            base.utilityComparer.AddComparedModule(base.rainTracker, null, 1f, 1.1f);
            base.noiseTracker.hearingSkill = 0.5f;
            behavior = Behavior.Idle;
        }

        /// <summary>
        /// Eats and Attacks relationships go to the preyTracker slot and Afraid to the
        /// threatTracker. Every other type is left untracked (null).
        /// </summary>
        AIModule IUseARelationshipTracker.ModuleToTrackRelationship(CreatureTemplate.Relationship relationship)
        {
            CreatureTemplate.Relationship.Type type = relationship.type;
            if (!(type == CreatureTemplate.Relationship.Type.Eats))
            {
                if (!(type == CreatureTemplate.Relationship.Type.Afraid))
                {
                    if (!(type == CreatureTemplate.Relationship.Type.Attacks))
                    {
                        return null;
                    }
                }
                else
                {
                    return base.threatTracker;
                }
            }
            return base.preyTracker;
        }

        RelationshipTracker.TrackedCreatureState IUseARelationshipTracker.CreateTrackedCreatureState(RelationshipTracker.DynamicRelationship rel)
        {
            return new RelationshipTracker.TrackedCreatureState();
        }

        CreatureTemplate.Relationship IUseARelationshipTracker.UpdateDynamicRelationship(RelationshipTracker.DynamicRelationship dRelation)
        {
            // Starts from the static relationship. The alive flag is refreshed only while the
            // creature is seen, so a corpse out of sight keeps its last known state.
            CreatureTemplate.Relationship result = base.StaticRelationship(dRelation.trackerRep.representedCreature);
            if (dRelation.trackerRep.VisualContact)
            {
                dRelation.state.alive = dRelation.trackerRep.representedCreature.state.alive;
            }
            CreatureTemplate.Relationship.Type type = result.type;
            if (type == CreatureTemplate.Relationship.Type.Afraid)
            {
                if (!dRelation.state.alive)
                {
                    // A creature known to be dead loses all intensity as a threat or a target.
                    result.intensity = 0f;
                }
            }
            if (type == CreatureTemplate.Relationship.Type.Attacks || type == CreatureTemplate.Relationship.Type.Eats)
            {
                if (!dRelation.state.alive)
                {
                    result.intensity = 0f;
                }
            }
            return result;
        }

        public override void Update()
        {
            base.Update();
            if (rat.room == null) return;
            // Fear eases toward the larger of smoothed threat utility and Panic^0.7, by lerp 0.07
            // plus a step of 1/30. For example, a Panic of 0.5 gives a target of about 0.62.
            fear = Custom.LerpAndTick(fear, Mathf.Max(base.utilityComparer.GetUtilityTracker(base.threatTracker).SmoothedUtility(), Mathf.Pow(base.threatTracker.Panic, 0.7f)), 0.07f, 0.033333335f);
            if (noiseRectionDelay > 0)
            {
                noiseRectionDelay--;
            }
            AIModule urgent = base.utilityComparer.HighestUtilityModule();
            currentUtility = base.utilityComparer.HighestUtility();
            if (luredCounter > 0)
            {
                luredCounter--;
            }
            // Priority order is threat, then rain, then lure, then idle.
            behavior = urgent == base.threatTracker ? Behavior.Flee : urgent == base.rainTracker ? Behavior.EscapeRain : lure != null && luredCounter > 0 ? Behavior.Lure : Behavior.Idle;
            if (behavior == Behavior.Flee)
            {
                base.pathFinder.SetDestination(base.threatTracker.FleeTo(this.creature.pos, 1, 30, false));
            }
            else if (behavior == Behavior.EscapeRain)
            {
                WorldCoordinate? den = base.denFinder.GetDenPosition();
                // Without a den, the previous destination stays.
                if (den.HasValue)
                {
                    base.pathFinder.SetDestination(den.Value);
                }
            }
            else if (behavior == Behavior.Lure)
            {
                base.pathFinder.SetDestination(rat.room.GetWorldCoordinate(lure.firstChunk.pos));
            }
            else if (behavior == Behavior.Idle)
            {
                // A new idle spot now and then, on a tile the rat can stand on; a more dominant
                // rat it touched leads it instead, until the rat has got to where they went.
                if (walkWithRat.HasValue && Custom.ManhattanDistance(this.creature.pos, walkWithRat.Value) < 4)
                {
                    walkWithRat = null;
                }
                // One random tile is tested each frame. Because the counter stays below 1 once it
                // runs out, a miss just retries next frame; a hit is kept for 100 to 399 frames.
                WorldCoordinate testPos = rat.room.GetWorldCoordinate(new IntVector2(Random.Range(0, rat.room.TileWidth), Random.Range(0, rat.room.TileHeight)));
                if (--idlePosCounter < 1 && rat.room.aimap.TileAccessibleToCreature(testPos, rat.Template))
                {
                    tempIdlePos = testPos;
                    idlePosCounter = Random.Range(100, 400);
                }
                base.pathFinder.SetDestination(walkWithRat ?? tempIdlePos);
            }
        }

        public override bool WantToStayInDenUntilEndOfCycle()
        {
            // Any rain utility above 0.01 keeps the rat in its den.
            return base.rainTracker.Utility() > 0.01f;
        }

        public void CollideWithKin(Ratrat otherRat)
        {
            // Ignored when this rat is already within 4 tiles of the other rat's goal.
            if(Custom.ManhattanDistance(this.creature.pos, otherRat.AI.pathFinder.GetDestination) < 4)
            {
                return;
            }
            // Follows when the other rat is more dominant, or when its goal lies in another room.
            if (otherRat.abstractCreature.personality.dominance > rat.abstractCreature.personality.dominance || otherRat.AI.pathFinder.GetDestination.room != otherRat.room.abstractRoom.index)
            {
                this.walkWithRat = new WorldCoordinate?(otherRat.AI.pathFinder.GetDestination);
            }
        }

        public override Tracker.CreatureRepresentation CreateTrackerRepresentationForCreature(AbstractCreature otherCreature)
        {
            Tracker.CreatureRepresentation result;
            // Small creatures get a simple representation; all others get an elaborate one.
            if (otherCreature.creatureTemplate.smallCreature)
            {
                result = new Tracker.SimpleCreatureRepresentation(base.tracker, otherCreature, 0f, false);
            }
            else
            {
                result = new Tracker.ElaborateCreatureRepresentation(base.tracker, otherCreature, 1f, 3);
            }
            return result;
        }

        public override PathCost TravelPreference(MovementConnection coord, PathCost cost)
        {
            // Only a rise in threat counts: tiles no worse than the current one add nothing.
            float num = Mathf.Max(0f, base.threatTracker.ThreatOfTile(coord.destinationCoord, false) - base.threatTracker.ThreatOfTile(this.creature.pos, false));
            // The rise maps from 0 to 1.5 onto an extra resistance of 0 to 10000 with exponent 5.
            // For example, a rise of 0.75 adds 0.5^5 × 10000 = 312.5, and a rise of 1.5 or more
            // adds the full 10000.
            return new PathCost(cost.resistance + Custom.LerpMap(num, 0f, 1.5f, 0f, 10000f, 5f), cost.legality);
        }
    }
}
