/*
 * Adds three creature types, Ancient, Mario and Ratrat, to the game and gives Ratrat a few special
 * behaviours. Apply subscribes the On hooks. StartPatch builds the templates, rebuilds
 * StaticWorld.creatureTemplates indexed by each type's Index, and widens every template's
 * relationship array. At runtime a creature passes through CtorPatch, which sets its state and
 * abstract AI, then RealizePatch, which makes the concrete creature. RealizePatch then calls
 * InitiateAI, so InitiateAIPatch can attach the matching AI before the original runs. The hooks
 * pick creatures only by template type, so they act only on creatures built from the templates
 * StartPatch registers.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using RWCustom;
using UnityEngine;

namespace Haunted
{
    static class HauntedCreatures
    {
        #region On Hooks
        /// <summary>
        /// Each line adds one handler to a hook event. Calling Apply twice would register every
        /// handler twice, so each patch would then run twice per call.
        /// </summary>
        public static void Apply()
        {
            On.AbstractCreature.ctor += CtorPatch;
            On.AbstractCreature.Realize += RealizePatch;
            On.AbstractCreature.InitiateAI += InitiateAIPatch;
            On.CreatureTemplate.ctor_Type_CreatureTemplate_List1_List1_Relationship += CreatureTemplateCtorPatch;
            On.Player.Grabability += Player_Grabability;
            On.Spear.HitSomethingWithoutStopping += HitSomethingWithoutStoppingPatch;
            On.FlyLure.Update += FlyLureUpdatePatch;
        }

        /// <summary>
        /// Ratrat objects can be held in one hand. Every other object falls through to the game's
        /// own grabability rule.
        /// </summary>
        private static Player.ObjectGrabability Player_Grabability(On.Player.orig_Grabability orig, Player self, PhysicalObject obj)
        {
            if(obj is Ratrat)
            {
                return Player.ObjectGrabability.OneHand;
            }
            return orig(self, obj);
        }

        /// <summary>
        /// The original hit logic runs first. A Ratrat hit then also tries to impale it as a small
        /// creature. The cast cannot yield null, because RealizePatch stores Ratrat instances as
        /// the realized Creature.
        /// </summary>
        public static void HitSomethingWithoutStoppingPatch(On.Spear.orig_HitSomethingWithoutStopping orig, Spear instance, PhysicalObject obj, BodyChunk chunk, PhysicalObject.Appendage appendage)
        {
            orig(instance, obj, chunk, appendage);
            if (obj is Ratrat)
            {
                instance.TryImpaleSmallCreature(obj as Creature);
            }
        }

        /// <summary>
        /// After the normal lure update, each frame may point at most one Ratrat in the room at
        /// this lure.
        /// </summary>
        public static void FlyLureUpdatePatch(On.FlyLure.orig_Update orig, FlyLure instance, bool eu)
        {
            orig(instance, eu);
            List<Ratrat> ratrats = new List<Ratrat>();
            // Only layer 0 of the room's physical objects is scanned. A Ratrat held in another
            // layer is never a candidate.
            for (int i = 0; i < instance.room.physicalObjects[0].Count; i++)
            {
                if (instance.room.physicalObjects[0][i] is Ratrat)
                {
                    ratrats.Add(instance.room.physicalObjects[0][i] as Ratrat);
                }
            }
            // The chance is 1 in 5 per update when nobody holds the lure and 1 in 21 while it is
            // grabbed. For example, a held lure fires about 4.8% of updates. The random roll
            // happens before the empty-list check, so it is consumed even with no Ratrat present.
            if (UnityEngine.Random.value < 1f / (instance.grabbedBy.Count != 0 ? 21f : 5f) && ratrats.Count > 0)
            {
                Ratrat ratrat = ratrats[UnityEngine.Random.Range(0, ratrats.Count)];
                // The short-circuit order matters. The distance to the current lure is read only
                // when luredCounter is nonzero and lure is non-null, so it never dereferences a
                // null lure. A busy Ratrat switches only if this lure is closer than its current
                // one. In every case it must also be within 800 units and in line of sight.
                if ((ratrat.AI.luredCounter == 0 || ratrat.AI.lure == null || Custom.DistLess(ratrat.firstChunk.pos, instance.firstChunk.pos, Vector2.Distance(ratrat.firstChunk.pos, ratrat.AI.lure.firstChunk.pos))) && Custom.DistLess(ratrat.firstChunk.pos, instance.firstChunk.pos, 800f) && instance.room.VisualContact(ratrat.firstChunk.pos, instance.firstChunk.pos))
                {
                    ratrat.AI.lure = instance;
                    // Math.Max keeps a longer remaining lure time. Range(5, 80) gives 5 to 79. For
                    // example, a counter of 50 with a roll of 20 stays 50, and a counter of 3 with
                    // a roll of 40 becomes 40.
                    ratrat.AI.luredCounter = Math.Max(ratrat.AI.luredCounter, UnityEngine.Random.Range(5, 80));
                }
            }
        }

        /// <summary>
        /// Each custom type is named after the original constructor runs, so every template built
        /// for it carries the name. StartPatch sets the name again for Ancient and Ratrat, but
        /// Mario's name comes only from this hook.
        /// </summary>
        public static void CreatureTemplateCtorPatch(On.CreatureTemplate.orig_ctor_Type_CreatureTemplate_List1_List1_Relationship orig, CreatureTemplate self, CreatureTemplate.Type type, CreatureTemplate ancestor, List<TileTypeResistance> tileResistances, List<TileConnectionResistance> connectionResistances, CreatureTemplate.Relationship defaultRelationship)
        {
            orig(self, type, ancestor, tileResistances, connectionResistances, defaultRelationship);

            if(type == EnumExt_Haunted.Ancient)
            {
                self.name = "Ancient";
            }

            if (type == EnumExt_Haunted.Mario)
            {
                self.name = "Mario";
            }

            if (type == EnumExt_Haunted.Ratrat)
            {
                self.name = "Ratrat";
            }
        }

        /// <summary>
        /// This hook matches on TopAncestor().type, so a template descended from these types is
        /// also caught. RealizePatch and InitiateAIPatch match the exact type instead.
        /// </summary>
        public static void CtorPatch(On.AbstractCreature.orig_ctor orig, AbstractCreature self, World world, CreatureTemplate creatureTemplate, Creature realizedCreature, WorldCoordinate pos, EntityID ID)
        {
            orig(self, world, creatureTemplate, realizedCreature, pos, ID);
            CreatureTemplate.Type creatureTemplateType = creatureTemplate.TopAncestor().type;
            if (creatureTemplateType == EnumExt_Haunted.Ancient)
            {
                // Ancient gets a plain AbstractCreatureAI, replacing whatever the original
                // constructor assigned. InitiateAIPatch later hangs AncientAI on this object as
                // RealAI.
                self.abstractAI = new AbstractCreatureAI(world, self);
                self.state = new NoHealthState(self);
            }
            else if (creatureTemplateType == EnumExt_Haunted.Mario)
            {
                // Mario gets a NoHealthState and no abstract AI here. InitiateAIPatch has no Mario
                // branch either.
                self.state = new NoHealthState(self);
            }
            else if (creatureTemplateType == EnumExt_Haunted.Ratrat)
            {
                self.state = new NoHealthState(self);
            }
        }

        /// <summary>
        /// A creature that is already realized returns at once, without calling the original
        /// method.
        /// </summary>
        public static void RealizePatch(On.AbstractCreature.orig_Realize orig, AbstractCreature self)
        {
            if (self.realizedCreature != null)
            {
                return;
            }
            CreatureTemplate.Type creatureTemplateType = self.creatureTemplate.type;
            if (creatureTemplateType == EnumExt_Haunted.Ancient)
            {
                self.realizedCreature = new Ancient(self, self.world);
            }
            else if (creatureTemplateType == EnumExt_Haunted.Mario)
            {
                self.realizedCreature = new Mario(self, self.world);
            }
            else if (creatureTemplateType == EnumExt_Haunted.Ratrat)
            {
                self.realizedCreature = new Ratrat(self, self.world);
            }
            else
            {
                // Types not handled here go to the original realization. The early return stops
                // InitiateAI and the stuck-object loop from running a second time.
                orig(self);
                return;
            }
            // This call goes through the hook chain, so InitiateAIPatch attaches the custom AI for
            // Ancient and Ratrat.
            self.InitiateAI();
            // Both ends of each stuck connection are realized, so objects attached to the creature
            // exist in the room alongside it.
            for (int i = 0; i < self.stuckObjects.Count; i++)
            {
                if (self.stuckObjects[i].A.realizedObject == null)
                {
                    self.stuckObjects[i].A.Realize();
                }
                if (self.stuckObjects[i].B.realizedObject == null)
                {
                    self.stuckObjects[i].B.Realize();
                }
            }
        }

        /// <summary>
        /// The custom AI is set before orig runs, so the original initialisation sees RealAI
        /// already in place.
        /// </summary>
        public static void InitiateAIPatch(On.AbstractCreature.orig_InitiateAI orig, AbstractCreature self)
        {
            CreatureTemplate.Type type = self.creatureTemplate.type;
            if (type == EnumExt_Haunted.Ancient)
            {
                self.abstractAI.RealAI = new AncientAI(self, self.world);
            }
            else if (type == EnumExt_Haunted.Ratrat)
            {
                self.abstractAI.RealAI = new RatratAI(self, self.world);
            }
            orig(self);
        }

        #endregion

        #region Hooks

        /// <summary>
        /// The existing templates are copied, the three new ones are appended, and the result is
        /// redistributed by type index.
        /// </summary>
        public static void StartPatch()
        {
            //Adds a creatureType
            List<CreatureTemplate> list = new List<CreatureTemplate>();
            list.AddRange(StaticWorld.creatureTemplates);

            //Building the resistances
            List<TileTypeResistance> tileTypeResistance = new List<TileTypeResistance>();
            List<TileConnectionResistance> tileConnectionResistance = new List<TileConnectionResistance>();

            tileTypeResistance.Clear();
            tileConnectionResistance.Clear();
            // Ancient walks floors and corridors. Climbing is only Unwanted, so pathing avoids it
            // but may still use it. A higher cost makes a move less preferred, for example
            // OpenDiagonal at 10 against Standard at 1.
            tileTypeResistance.Add(new TileTypeResistance(AItile.Accessibility.Floor, 1f, PathCost.Legality.Allowed));
            tileTypeResistance.Add(new TileTypeResistance(AItile.Accessibility.Corridor, 1.5f, PathCost.Legality.Allowed));
            tileTypeResistance.Add(new TileTypeResistance(AItile.Accessibility.Climb, 1.5f, PathCost.Legality.Unwanted));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.Standard, 1f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.OpenDiagonal, 10f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.ReachOverGap, 5f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.ReachUp, 10f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.ReachDown, 10f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.SemiDiagonalReach, 10f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.DropToFloor, 2f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.DropToWater, 2f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.ShortCut, 1.5f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.NPCTransportation, 3f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.Slope, 1.5f, PathCost.Legality.Allowed));
            // The new template has no ancestor. Its default relationship toward other creatures is
            // Ignores with weight 0.
            list.Add(new CreatureTemplate
                (EnumExt_Haunted.Ancient,
                null,
                tileTypeResistance,
                tileConnectionResistance,
                new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 0f)));

            // list[list.Count - 1] is always the template appended just above, here Ancient.
            list[list.Count - 1].AI = true;
            list[list.Count - 1].name = "Ancient";
            list[list.Count - 1].baseDamageResistance = 5f;
            list[list.Count - 1].baseStunResistance = 2f;
            list[list.Count - 1].instantDeathDamageLimit = 0.7f;
            list[list.Count - 1].offScreenSpeed = 0.5f;
            list[list.Count - 1].abstractedLaziness = 50;
            list[list.Count - 1].AI = true;
            list[list.Count - 1].requireAImap = true;
            list[list.Count - 1].bodySize = 1f;
            list[list.Count - 1].shortcutSegments = 4;
            list[list.Count - 1].doPreBakedPathing = true;
            list[list.Count - 1].grasps = 1;
            list[list.Count - 1].visualRadius = 800f;
            list[list.Count - 1].communityInfluence = 0.05f;
            list[list.Count - 1].waterRelationship = CreatureTemplate.WaterRelationship.Amphibious;
            list[list.Count - 1].canSwim = true;
            // saveCreature is false, so Ancient is not kept in saves, unlike Ratrat further down.
            list[list.Count - 1].saveCreature = false;
            list[list.Count - 1].roamBetweenRoomsChance = 0.01f;
            list[list.Count - 1].meatPoints = 2;
            list[list.Count - 1].smallCreature = true;
            list[list.Count - 1].stowFoodInDen = true;

            // Mario is built from the emptied lists, so it gets no resistances of its own.
            tileTypeResistance.Clear();
            tileConnectionResistance.Clear();

            list.Add(new CreatureTemplate
                (EnumExt_Haunted.Mario, 
                null, 
                tileTypeResistance, 
                tileConnectionResistance,
                new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 0f)));

            list[list.Count - 1].baseDamageResistance = 1f;
            list[list.Count - 1].baseStunResistance = 1f;
            list[list.Count - 1].instantDeathDamageLimit = 1f;
            list[list.Count - 1].bodySize = 1f;            
            list[list.Count - 1].shortcutSegments = 2;
            // Mario has no AI, no AI map, no senses and no grasps, and it does not count as a
            // kill.
            list[list.Count - 1].AI = false;
            list[list.Count - 1].requireAImap = false;
            list[list.Count - 1].doPreBakedPathing = false;
            
            list[list.Count - 1].offScreenSpeed = 0f;            
            list[list.Count - 1].grasps = 0;
            list[list.Count - 1].visualRadius = 0f;
            list[list.Count - 1].communityInfluence = 0f;
            list[list.Count - 1].countsAsAKill = 0;

            // The last template at this point is Mario. If a GreenLizard template exists, Mario
            // takes it as its pre-baked pathing ancestor; otherwise the field stays unset.
            for(int i = 0; i < list.Count; i++)
            {
                if (list[i].type == CreatureTemplate.Type.GreenLizard)
                {
                    list[list.Count - 1].preBakedPathingAncestor = list[i];
                    break;
                }
            }

            tileTypeResistance.Clear();
            tileConnectionResistance.Clear();
            // Ratrat moves on floors and corridors at cost 1 and climbs at cost 2, all allowed.
            // Water drops cost 10, which discourages them.
            tileTypeResistance.Add(new TileTypeResistance(AItile.Accessibility.Floor, 1f, PathCost.Legality.Allowed));
            tileTypeResistance.Add(new TileTypeResistance(AItile.Accessibility.Corridor, 1f, PathCost.Legality.Allowed));
            tileTypeResistance.Add(new TileTypeResistance(AItile.Accessibility.Climb, 2f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.Standard, 1f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.OpenDiagonal, 10f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.ReachOverGap, 5f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.ReachUp, 10f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.DropToFloor, 2f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.DropToWater, 10f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.ShortCut, 2f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.NPCTransportation, 3f, PathCost.Legality.Allowed));
            tileConnectionResistance.Add(new TileConnectionResistance(MovementConnection.MovementType.Slope, 1.5f, PathCost.Legality.Allowed));

            // Ratrat's default relationship toward other creatures is Uncomfortable rather than
            // Ignores.
            CreatureTemplate ratrat = new CreatureTemplate
                (EnumExt_Haunted.Ratrat,
                null,
                tileTypeResistance,
                tileConnectionResistance,
                new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Uncomfortable, 0f));
            list.Add(ratrat);
            list[list.Count - 1].baseDamageResistance = 0.3f;
            list[list.Count - 1].baseStunResistance = 0.4f;
            list[list.Count - 1].instantDeathDamageLimit = 1f;
            list[list.Count - 1].abstractedLaziness = 100;
            list[list.Count - 1].AI = true;
            list[list.Count - 1].name = "Ratrat";
            list[list.Count - 1].requireAImap = true;
            list[list.Count - 1].canFly = false;
            list[list.Count - 1].canSwim = true;
            list[list.Count - 1].doPreBakedPathing = true;
            list[list.Count - 1].offScreenSpeed = 0.1f;
            list[list.Count - 1].bodySize = 0.3f;
            // lungCapacity and AirAndSurface set how Ratrat behaves in water, alongside canSwim.
            list[list.Count - 1].lungCapacity = 180f;
            list[list.Count - 1].grasps = 0;
            list[list.Count - 1].smallCreature = true;
            list[list.Count - 1].saveCreature = true;
            list[list.Count - 1].visualRadius = 450f;
            list[list.Count - 1].communityID = CreatureCommunities.CommunityID.None;
            list[list.Count - 1].waterRelationship = CreatureTemplate.WaterRelationship.AirAndSurface;

            // count is the number of registered creature type values. It sizes both the template
            // array and every relationship array.
            int count = ExtEnum<CreatureTemplate.Type>.values.Count;

            // The array is rebuilt so that each template sits at its own type's Index slot.
            StaticWorld.creatureTemplates = new CreatureTemplate[count];
            for (int i = 0; i < list.Count; i++)
            {
                int index = list[i].type.Index;
                // A type whose Index is -1 is not registered, so its template is left out of the
                // array.
                if (index != -1)
                {
                    // If an Index lies past the current end, the array grows just enough to hold
                    // that slot.
                    if (!(StaticWorld.creatureTemplates.Length > index))
                        Array.Resize(ref StaticWorld.creatureTemplates, index + 1);

                    StaticWorld.creatureTemplates[index] = list[i];
                }
            }
            // Empty slots get a placeholder template with no resistances. It is typed from the
            // enum entry name at that position and ignores everything by default.
            for (int i = 0; i < StaticWorld.creatureTemplates.Length; i++)
            {
                CreatureTemplate template = StaticWorld.creatureTemplates[i];
                if (template == null)
                    template = StaticWorld.creatureTemplates[i] = new CreatureTemplate(new CreatureTemplate.Type(ExtEnum<CreatureTemplate.Type>.values.entries[i]), null, new List<TileTypeResistance>(), new List<TileConnectionResistance>(), new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Ignores, 0));
                // Each relationship array is widened to count, and the new slots copy slot 0. For
                // example, a length of 40 with count 43 fills slots 40 to 42 from slot 0, so
                // lookups on new types stay in range.
                int length = template.relationships.Length;
                if (length < count)
                {
                    Array.Resize(ref template.relationships, count);
                    for (int j = length; j < count; j++)
                        template.relationships[j] = template.relationships[0];
                }
            }
            // This runs after the arrays are widened, so the Mario slot exists. It makes
            // LizardTemplate eat Mario with intensity 0.5.
            StaticWorld.EstablishRelationship(CreatureTemplate.Type.LizardTemplate, EnumExt_Haunted.Mario, new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Eats, 0.5f));
        }
        #endregion
    }
}
