// Stand-in for HookGen's On events over Rain World: each event adds a hook to a chain, and the
// stand-in's method or constructor runs its own body through that chain, each hook getting the
// next as orig (the hook added last runs first).
using System;
using System.Collections.Generic;

namespace On
{
    /// <summary>
    /// Hooks run only when a stub method passes its own body through Wrap; with HookGen the hook
    /// detours the game method itself, so every call to that method, by any caller, goes through
    /// the chain.
    /// </summary>
    public class HookList<THook, TOrig> where THook : Delegate where TOrig : Delegate
    {
        readonly List<THook> hooks = new List<THook>();
        public int Count => hooks.Count;
        public void Add(THook hook) => hooks.Add(hook);
        public void Remove(THook hook) => hooks.Remove(hook);

        public TOrig Wrap(TOrig body, Func<THook, TOrig, TOrig> bind)
        {
            TOrig f = body;
            foreach (THook hook in hooks.ToArray())
            {
                f = bind(hook, f);
            }
            return f;
        }
    }

    public static class StaticWorld
    {
        public delegate void orig_InitStaticWorld();
        public delegate void hook_InitStaticWorld(orig_InitStaticWorld orig);
        public static readonly HookList<hook_InitStaticWorld, orig_InitStaticWorld> InitStaticWorldHooks = new();
        public static event hook_InitStaticWorld InitStaticWorld { add => InitStaticWorldHooks.Add(value); remove => InitStaticWorldHooks.Remove(value); }
    }

    public static class AbstractCreature
    {
        public delegate void orig_ctor(global::AbstractCreature self, global::World world, global::CreatureTemplate creatureTemplate, global::Creature realizedCreature, global::WorldCoordinate pos, global::EntityID ID);
        public delegate void hook_ctor(orig_ctor orig, global::AbstractCreature self, global::World world, global::CreatureTemplate creatureTemplate, global::Creature realizedCreature, global::WorldCoordinate pos, global::EntityID ID);
        public static readonly HookList<hook_ctor, orig_ctor> ctorHooks = new();
        public static event hook_ctor ctor { add => ctorHooks.Add(value); remove => ctorHooks.Remove(value); }

        public delegate void orig_Realize(global::AbstractCreature self);
        public delegate void hook_Realize(orig_Realize orig, global::AbstractCreature self);
        public static readonly HookList<hook_Realize, orig_Realize> RealizeHooks = new();
        public static event hook_Realize Realize { add => RealizeHooks.Add(value); remove => RealizeHooks.Remove(value); }

        public delegate void orig_InitiateAI(global::AbstractCreature self);
        public delegate void hook_InitiateAI(orig_InitiateAI orig, global::AbstractCreature self);
        public static readonly HookList<hook_InitiateAI, orig_InitiateAI> InitiateAIHooks = new();
        public static event hook_InitiateAI InitiateAI { add => InitiateAIHooks.Add(value); remove => InitiateAIHooks.Remove(value); }
    }

    public static class CreatureTemplate
    {
        public delegate void orig_ctor_Type_CreatureTemplate_List1_List1_Relationship(global::CreatureTemplate self, global::CreatureTemplate.Type type, global::CreatureTemplate ancestor, List<global::TileTypeResistance> tileResistances, List<global::TileConnectionResistance> connectionResistances, global::CreatureTemplate.Relationship defaultRelationship);
        public delegate void hook_ctor_Type_CreatureTemplate_List1_List1_Relationship(orig_ctor_Type_CreatureTemplate_List1_List1_Relationship orig, global::CreatureTemplate self, global::CreatureTemplate.Type type, global::CreatureTemplate ancestor, List<global::TileTypeResistance> tileResistances, List<global::TileConnectionResistance> connectionResistances, global::CreatureTemplate.Relationship defaultRelationship);
        public static readonly HookList<hook_ctor_Type_CreatureTemplate_List1_List1_Relationship, orig_ctor_Type_CreatureTemplate_List1_List1_Relationship> ctor_Type_CreatureTemplate_List1_List1_RelationshipHooks = new();
        public static event hook_ctor_Type_CreatureTemplate_List1_List1_Relationship ctor_Type_CreatureTemplate_List1_List1_Relationship { add => ctor_Type_CreatureTemplate_List1_List1_RelationshipHooks.Add(value); remove => ctor_Type_CreatureTemplate_List1_List1_RelationshipHooks.Remove(value); }
    }

    public static class Player
    {
        public delegate global::Player.ObjectGrabability orig_Grabability(global::Player self, global::PhysicalObject obj);
        public delegate global::Player.ObjectGrabability hook_Grabability(orig_Grabability orig, global::Player self, global::PhysicalObject obj);
        public static readonly HookList<hook_Grabability, orig_Grabability> GrababilityHooks = new();
        public static event hook_Grabability Grabability { add => GrababilityHooks.Add(value); remove => GrababilityHooks.Remove(value); }
    }

    public static class Spear
    {
        public delegate void orig_HitSomethingWithoutStopping(global::Spear self, global::PhysicalObject obj, global::BodyChunk chunk, global::PhysicalObject.Appendage appendage);
        public delegate void hook_HitSomethingWithoutStopping(orig_HitSomethingWithoutStopping orig, global::Spear self, global::PhysicalObject obj, global::BodyChunk chunk, global::PhysicalObject.Appendage appendage);
        public static readonly HookList<hook_HitSomethingWithoutStopping, orig_HitSomethingWithoutStopping> HitSomethingWithoutStoppingHooks = new();
        public static event hook_HitSomethingWithoutStopping HitSomethingWithoutStopping { add => HitSomethingWithoutStoppingHooks.Add(value); remove => HitSomethingWithoutStoppingHooks.Remove(value); }
    }

    public static class FlyLure
    {
        public delegate void orig_Update(global::FlyLure self, bool eu);
        public delegate void hook_Update(orig_Update orig, global::FlyLure self, bool eu);
        public static readonly HookList<hook_Update, orig_Update> UpdateHooks = new();
        public static event hook_Update Update { add => UpdateHooks.Add(value); remove => UpdateHooks.Remove(value); }
    }

    public static class BigSpiderGraphics
    {
        public delegate void orig_InitiateSprites(global::BigSpiderGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam);
        public delegate void hook_InitiateSprites(orig_InitiateSprites orig, global::BigSpiderGraphics self, global::RoomCamera.SpriteLeaser sLeaser, global::RoomCamera rCam);
        public static readonly HookList<hook_InitiateSprites, orig_InitiateSprites> InitiateSpritesHooks = new();
        public static event hook_InitiateSprites InitiateSprites { add => InitiateSpritesHooks.Add(value); remove => InitiateSpritesHooks.Remove(value); }
    }
}
