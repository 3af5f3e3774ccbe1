// The start of the Rain World plugin: loads it as BepInEx does, builds the static world as the
// game does, loads a room from a text map and runs the game loop at 40 ticks a second.
// Arguments: [ticks, 0 for no end (default 400)] [map file (default room.txt beside the program)]
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;

int ticks = args.Length > 0 ? int.Parse(args[0]) : 400;
string map = args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "room.txt");

new GameObject("BepInEx_Manager").AddComponent<Haunted.Haunted>();
RainWorldGame game = new RainWorldGame();
new GameObject("Futile").AddComponent<RainWorld>().processManager.currentMainLoop = game;
StaticWorld.InitStaticWorld();
Room room = game.LoadRoom("HAUNTED_ROOM", File.ReadAllText(map));
Console.WriteLine($"Room {Path.GetFileName(map)}: {room.TileWidth}x{room.TileHeight} tiles; admins' server: {Haunted.HauntedClient.server.Value}");

Stopwatch clock = Stopwatch.StartNew();
for (int tick = 1; ticks == 0 || tick <= ticks; tick++)
{
    MonoBehaviour.RunUpdates();
    game.Update();
    if (tick % 40 == 0)
    {
        Print(room, tick);
    }
    int wait = (int)(tick * 25 - clock.ElapsedMilliseconds);
    if (wait > 0)
    {
        Thread.Sleep(wait);
    }
}

static void Print(Room room, int tick)
{
    Console.WriteLine($"-- tick {tick}");
    foreach (Creature c in room.physicalObjects.SelectMany(l => l).OfType<Creature>())
    {
        string line = $"{c.Template.type,-12} tile {room.GetTilePosition(c.mainBodyChunk.pos)}";
        line += c.dead ? " dead" : "";
        line += c.Stunned ? " stunned" : "";
        line += c is Haunted.Ratrat rat && rat.hide ? " hidden" : "";
        line += c.abstractCreature.abstractAI?.RealAI != null ? " ai " + c.abstractCreature.abstractAI.RealAI.GetType().Name : "";
        if (c is Haunted.Mario mario)
        {
            FSprite sprite = room.game.cameras[0].LeaserOf(mario.graphicsModule)?.sprites[0];
            line += $" animation {mario.animation} sprite {sprite?.element.name}";
        }
        Console.WriteLine(line);
    }
}
