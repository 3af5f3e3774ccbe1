/*
 * Checks what loading the Haunted plugin does to the game. The new creature types must be
 * registered and patched once, and must keep doing so when the static world is rebuilt. Ratrat,
 * Ancient and Mario must get their own state, body, AI and graphics when realized, while base-game
 * types stay as they were. The BigSpider drawing hook must hide the scales of a spider whose
 * random seed is 0.
 */
using System.Linq;
using UnityEngine;
using Xunit;

namespace Haunted.Tests
{
    public class LoadAndRealizeTests
    {
        /// <summary>
        /// R2 finds a Ratrat, an Ancient and a Mario in this room.
        /// </summary>
        static readonly string[] Map =
        {
            "##########",
            "#........#",
            "#.P.R.A.M#",
            "##########"
        };

        [Fact]
        public void R1_EveryBuildRegistersTheTypesAndPatchesTheTemplatesHooksOnce()
        {
            Host.NewGame();
            // The static world is built a second time on purpose, so the checks below prove a
            // rebuild adds no second Ratrat entry, template or hook.
            StaticWorld.InitStaticWorld();
            int count = ExtEnum<CreatureTemplate.Type>.values.Count;
            Assert.Equal(1, ExtEnum<CreatureTemplate.Type>.values.entries.Count(e => e == "Ratrat"));
            foreach ((CreatureTemplate.Type type, string name) in new[] { (EnumExt_Haunted.Ancient, "Ancient"), (EnumExt_Haunted.Mario, "Mario"), (EnumExt_Haunted.Ratrat, "Ratrat") })
            {
                CreatureTemplate template = StaticWorld.creatureTemplates[type.Index];
                Assert.Equal(type, template.type);
                Assert.Equal(name, template.name);
                Assert.Single(StaticWorld.creatureTemplates, t => t.type == type);
            }
            // Every template's relationships array has one slot per registered type, the new types
            // included.
            Assert.All(StaticWorld.creatureTemplates, t => Assert.Equal(count, t.relationships.Length));
            Assert.Equal(5f, StaticWorld.GetCreatureTemplate(EnumExt_Haunted.Ancient).baseDamageResistance);
            Assert.Equal(2, StaticWorld.GetCreatureTemplate(EnumExt_Haunted.Mario).shortcutSegments);
            Assert.Equal(450f, StaticWorld.GetCreatureTemplate(EnumExt_Haunted.Ratrat).visualRadius);
            Assert.True(StaticWorld.GetCreatureTemplate(EnumExt_Haunted.Ratrat).AccessibilityResistance(AItile.Accessibility.Climb).Allowed);
            Assert.False(StaticWorld.GetCreatureTemplate(EnumExt_Haunted.Mario).AI);

            CreatureTemplate green = StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.GreenLizard);
            CreatureTemplate mario = StaticWorld.GetCreatureTemplate(EnumExt_Haunted.Mario);
            // Green lizards eat Mario at intensity 0.5, and Mario paths like a green lizard.
            Assert.Equal(new CreatureTemplate.Relationship(CreatureTemplate.Relationship.Type.Eats, 0.5f), green.CreatureRelationship(mario));
            Assert.Same(green, mario.preBakedPathingAncestor);
            // Older templates treat the new types as they treat the type at index 0.
            CreatureTemplate spider = StaticWorld.GetCreatureTemplate(CreatureTemplate.Type.BigSpider);
            Assert.Equal(spider.relationships[0], spider.CreatureRelationship(StaticWorld.GetCreatureTemplate(EnumExt_Haunted.Ratrat)));

            // Each hook list holds exactly one entry after two builds of the static world.
            Assert.Equal(1, On.StaticWorld.InitStaticWorldHooks.Count);
            Assert.Equal(1, On.AbstractCreature.ctorHooks.Count);
            Assert.Equal(1, On.AbstractCreature.RealizeHooks.Count);
            Assert.Equal(1, On.AbstractCreature.InitiateAIHooks.Count);
            Assert.Equal(1, On.CreatureTemplate.ctor_Type_CreatureTemplate_List1_List1_RelationshipHooks.Count);
            Assert.Equal(1, On.Player.GrababilityHooks.Count);
            Assert.Equal(1, On.Spear.HitSomethingWithoutStoppingHooks.Count);
            Assert.Equal(1, On.FlyLure.UpdateHooks.Count);
            Assert.Equal(1, On.BigSpiderGraphics.InitiateSpritesHooks.Count);
            Assert.True(Futile.atlasManager.DoesContainElementWithName("HauntedSprites"));
            Assert.NotNull(Object.FindObjectOfType<HauntedClient>());
            Assert.True(HauntedClient.activateClient);
        }

        [Fact]
        public void R2_NewTypesGetTheirStateBodyAndAI()
        {
            Room room = Host.NewRoom(Map);
            Ratrat rat = Host.Find<Ratrat>(room);
            Ancient ancient = Host.Find<Ancient>(room);
            Mario mario = Host.Find<Mario>(room);
            Assert.IsType<NoHealthState>(rat.State);
            Assert.IsType<NoHealthState>(ancient.State);
            Assert.IsType<NoHealthState>(mario.State);
            Assert.IsType<RatratAI>(rat.abstractCreature.abstractAI.RealAI);
            Assert.Same(rat.AI, rat.abstractCreature.abstractAI.RealAI);
            Assert.IsType<AncientAI>(ancient.abstractCreature.abstractAI.RealAI);
            // Mario has no abstract AI, which matches its template's AI flag being false.
            Assert.Null(mario.abstractCreature.abstractAI);
            Assert.Equal(2, ancient.bodyChunks.Length);
            Assert.Equal(2, mario.bodyChunks.Length);
            Assert.IsType<MarioGraphics>(mario.graphicsModule);
            Assert.IsType<RatratGraphics>(rat.graphicsModule);
        }

        [Fact]
        public void R2_StuckObjectsAreRealizedWithTheCreatureAndOtherTypesByTheGame()
        {
            Room room = Host.NewRoom(Map);
            // The rat is built but not added to the room, so Realize is called directly; the spear
            // stuck to it must be realized along with it.
            AbstractCreature rat = new AbstractCreature(room.world, StaticWorld.GetCreatureTemplate(EnumExt_Haunted.Ratrat), null, new WorldCoordinate(0, 3, 1, -1), room.game.GetNewID());
            AbstractPhysicalObject spear = new AbstractPhysicalObject(room.world, AbstractPhysicalObject.AbstractObjectType.Spear, null, rat.pos, room.game.GetNewID());
            new AbstractPhysicalObject.AbstractObjectStick(spear, rat);
            rat.Realize();
            Assert.IsType<Spear>(spear.realizedObject);
            Creature body = rat.realizedCreature;
            // Calling Realize a second time keeps the body that already exists.
            rat.Realize();
            Assert.Same(body, rat.realizedCreature);

            // A base-game BigSpider still gets the game's own body and HealthState and no abstract
            // AI.
            AbstractCreature spider = Host.Spawn(room, CreatureTemplate.Type.BigSpider, 3, 1);
            Assert.IsType<BigSpider>(spider.realizedCreature);
            Assert.IsType<HealthState>(spider.state);
            Assert.Null(spider.abstractAI);
        }

        [Fact]
        public void R8_ABigSpiderWithRandomSeedZeroIsDrawnWithoutScales()
        {
            Room room = Host.NewRoom(Map);
            // EntityID(-1, 0) gives random seed 0, and seed 7 is the control case.
            BigSpider clone = (BigSpider)Host.Spawn(room, CreatureTemplate.Type.BigSpider, 2, 1, new EntityID(-1, 0)).realizedCreature;
            BigSpider other = (BigSpider)Host.Spawn(room, CreatureTemplate.Type.BigSpider, 4, 1, new EntityID(-1, 7)).realizedCreature;
            RoomCamera camera = room.game.cameras[0];
            BigSpiderGraphics g = (BigSpiderGraphics)clone.graphicsModule;
            FSprite[] cloneSprites = camera.LeaserOf(clone.graphicsModule).sprites;
            FSprite[] otherSprites = camera.LeaserOf(other.graphicsModule).sprites;
            // For the seed-0 spider, the totalScales sprites from FirstScaleSprite on are hidden
            // while its first sprite stays visible; the seed-7 spider shows every sprite.
            Assert.All(cloneSprites.Skip(g.FirstScaleSprite).Take(g.totalScales), s => Assert.False(s.isVisible));
            Assert.True(cloneSprites[0].isVisible);
            Assert.All(otherSprites, s => Assert.True(s.isVisible));
        }
    }
}
