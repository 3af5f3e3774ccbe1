/*
 * A BepInEx plugin that hooks static world setup to register the custom creature types and install
 * its modules. Each InitStaticWorld call unregisters the types, runs the game's own setup, then
 * registers them again, so they are new after every rebuild. ApplyModules runs only on the first
 * call, guarded by init, while HauntedCreatures.StartPatch runs on every call. ApplyModules loads
 * the sprite atlas, creates a GameObject carrying HauntedClient, and hooks big spider sprite
 * setup.
 */
using System.Security;
using System.Security.Permissions;
using BepInEx;
using UnityEngine;

using System.Runtime;

namespace Haunted
{
    [BepInPlugin("com.rainworldgame.haunted.plugin", "Haunted", "1.0.0.3")]
    [BepInProcess("RainWorld.exe")]
    public class Haunted : BaseUnityPlugin
    {
        private static bool init;
        public static Haunted instance;
        public void Awake()
        {
            instance = this;


            On.StaticWorld.InitStaticWorld += InitSW;
        }
        static void InitSW(On.StaticWorld.orig_InitStaticWorld orig)
        {
            EnumExt_Haunted.UnregisterValues();
            orig();
            EnumExt_Haunted.RegisterValues();

            if (!init)
            {
                init = true;

                ApplyModules();

            }
            HauntedCreatures.StartPatch();
        }
        public static void ApplyModules()
        {
            CustomAtlases.FetchAtlas("HauntedSprites");
            GameObject gameobject = new GameObject();
            gameobject.AddComponent<HauntedClient>();
            HauntedClient.activateClient = true;

            HauntedCreatures.Apply();

            On.BigSpiderGraphics.InitiateSprites += BigSpiderGraphics_InitiateSprites;
        }

        private static void BigSpiderGraphics_InitiateSprites(On.BigSpiderGraphics.orig_InitiateSprites orig, BigSpiderGraphics self, RoomCamera.SpriteLeaser sLeaser, RoomCamera rCam)
        {
            orig(self, sLeaser, rCam);
            // After the original method builds every sprite, a spider whose ID has random seed 0
            // has its scale sprites hidden, from FirstScaleSprite through FirstScaleSprite +
            // totalScales - 1.
            bool isClone = self.bug.abstractCreature.ID.RandomSeed == 0;
            if (isClone)
            {
                for (int i = 0; i < self.totalScales; i++)
                {
                    sLeaser.sprites[self.FirstScaleSprite + i].isVisible = false;
                }
            }
        }
    }
}
