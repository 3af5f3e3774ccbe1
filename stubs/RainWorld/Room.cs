// Stand-in for Rain World's world, rooms and game loop. Rooms come from text maps: one character
// a 20-unit tile, top line highest; '#' solid, '.' air, '|' '-' '+' beams, '~' water, '=' floor
// platform, a digit twice for the two ends of a shortcut (once for a den), and letters for what
// to place (see Room.Creatures and Room.Objects).
using System;
using System.Collections.Generic;
using System.Linq;
using RWCustom;
using UnityEngine;

/// <summary>
/// Builds rooms from text maps into tiles, shortcuts and a tile accessibility map, then runs them
/// tick by tick. RainWorldGame.Update advances the rain timer and updates each realized room: every
/// object's Update, then chunks of the same layer pushed apart, then deleted objects removed. It
/// then moves creatures through shortcuts and has the single camera draw. LoadRoom builds the Room
/// and moves the camera to it before PlaceMapContent, because AddObject gives new objects sprites
/// only when the camera shows their room.
/// </summary>
public class MainLoopProcess { }

public class ProcessManager
{
    public MainLoopProcess currentMainLoop;
}

/// <summary>The game's MonoBehaviour; plugins find the running game through it.</summary>
public class RainWorld : MonoBehaviour
{
    public ProcessManager processManager = new ProcessManager();
}

public enum SoundID { None, Slugcat_Bite_Fly, Slugcat_Final_Bite_Fly, Bat_Emerge_From_Grass, Big_Spider_Grab_Creature }

public struct RoomPalette
{
    public Color blackColor;
}

public struct ShortcutData
{
    public enum Type { Normal, CreatureHole, NPCTransportation, DeadEnd }
    public Type shortCutType;
    public IntVector2 StartTile, DestTile;
}

public class World
{
    public class RainCycle
    {
        public int timer, cycleLength = 40 * 60 * 10;
        public int TimeUntilRain => cycleLength - timer;
    }

    public RainCycle rainCycle = new RainCycle();
    public List<AbstractRoom> abstractRooms = new List<AbstractRoom>();

    public AbstractRoom GetAbstractRoom(int index) => abstractRooms.FirstOrDefault(r => r.index == index);
}

public class AbstractRoom
{
    public string name;
    public int index;
    public World world;
    public Room realizedRoom;
    public List<AbstractWorldEntity> entities = new List<AbstractWorldEntity>();

    public AbstractRoom(string name, int index, World world)
    {
        this.name = name;
        this.index = index;
        this.world = world;
    }

    public void AddEntity(AbstractWorldEntity entity)
    {
        entity.pos.room = index;
        entities.Add(entity);
    }
}

public class AImap
{
    readonly Room room;
    readonly AItile[,] tiles;

    public AImap(Room room)
    {
        this.room = room;
        tiles = new AItile[room.TileWidth, room.TileHeight];
        for (int x = 0; x < room.TileWidth; x++)
        {
            for (int y = 0; y < room.TileHeight; y++)
            {
                tiles[x, y] = new AItile(Accessibility(x, y));
            }
        }
    }

    AItile.Accessibility Accessibility(int x, int y)
    {
        Room.Tile t = room.GetTile(x, y);
        if (t.Solid)
        {
            return AItile.Accessibility.Solid;
        }
        bool below = room.GetTile(x, y - 1).Terrain != Room.Tile.TerrainType.Air;
        if ((room.GetTile(x - 1, y).Solid && room.GetTile(x + 1, y).Solid) || (room.GetTile(x, y + 1).Solid && room.GetTile(x, y - 1).Solid))
        {
            return AItile.Accessibility.Corridor;
        }
        if (below)
        {
            return AItile.Accessibility.Floor;
        }
        if (t.AnyBeam)
        {
            return AItile.Accessibility.Climb;
        }
        return room.GetTile(x - 1, y).Solid || room.GetTile(x + 1, y).Solid ? AItile.Accessibility.Wall : AItile.Accessibility.Air;
    }

    public AItile getAItile(IntVector2 pos) => pos.x >= 0 && pos.y >= 0 && pos.x < room.TileWidth && pos.y < room.TileHeight ? tiles[pos.x, pos.y] : new AItile(AItile.Accessibility.Solid);
    public AItile getAItile(Vector2 pos) => getAItile(room.GetTilePosition(pos));
    public AItile getAItile(WorldCoordinate pos) => getAItile(pos.Tile);
    public bool TileAccessibleToCreature(IntVector2 pos, CreatureTemplate template) => template.AccessibilityResistance(getAItile(pos).acc).Allowed;
    public bool TileAccessibleToCreature(Vector2 pos, CreatureTemplate template) => TileAccessibleToCreature(room.GetTilePosition(pos), template);
    public bool TileAccessibleToCreature(WorldCoordinate pos, CreatureTemplate template) => TileAccessibleToCreature(pos.Tile, template);
}

public class Room
{
    public class Tile
    {
        public enum TerrainType { Air, Solid, Slope, Floor, ShortcutEntrance }
        public int X, Y;
        public TerrainType Terrain;
        public bool verticalBeam, horizontalBeam, water;
        public bool AnyBeam => verticalBeam || horizontalBeam;
        public bool Solid => Terrain == TerrainType.Solid;
    }

    /// <summary>Map letters for creatures, by template type name.</summary>
    public static readonly Dictionary<char, string> Creatures = new Dictionary<char, string>
    {
        { 'P', "Slugcat" }, { 'R', "Ratrat" }, { 'A', "Ancient" }, { 'M', "Mario" }, { 'L', "GreenLizard" }, { 'S', "BigSpider" }, { 'f', "Fly" }
    };

    /// <summary>Map letters for objects.</summary>
    public static readonly Dictionary<char, AbstractPhysicalObject.AbstractObjectType> Objects = new Dictionary<char, AbstractPhysicalObject.AbstractObjectType>
    {
        { 'F', AbstractPhysicalObject.AbstractObjectType.FlyLure }, { 'J', AbstractPhysicalObject.AbstractObjectType.Spear }
    };

    public RainWorldGame game;
    public World world;
    public AbstractRoom abstractRoom;
    public AImap aimap;
    public readonly int TileWidth, TileHeight;
    readonly Tile[,] tiles;
    readonly Dictionary<IntVector2, ShortcutData> shortcuts = new Dictionary<IntVector2, ShortcutData>();
    public float floatWaterLevel = float.MinValue;
    public List<UpdatableAndDeletable> updateList = new List<UpdatableAndDeletable>();
    public List<PhysicalObject>[] physicalObjects = { new List<PhysicalObject>(), new List<PhysicalObject>(), new List<PhysicalObject>() };
    public readonly List<SoundID> soundsPlayed = new List<SoundID>();

    public Room(RainWorldGame game, AbstractRoom abstractRoom, string[] map)
    {
        this.game = game;
        world = game.world;
        this.abstractRoom = abstractRoom;
        abstractRoom.realizedRoom = this;
        TileHeight = map.Length;
        TileWidth = map.Max(l => l.Length);
        tiles = new Tile[TileWidth, TileHeight];
        Dictionary<char, List<IntVector2>> ends = new Dictionary<char, List<IntVector2>>();
        for (int y = 0; y < TileHeight; y++)
        {
            string line = map[TileHeight - 1 - y];
            for (int x = 0; x < TileWidth; x++)
            {
                char c = x < line.Length ? line[x] : '#';
                Tile t = tiles[x, y] = new Tile { X = x, Y = y };
                t.Terrain = c == '#' ? Tile.TerrainType.Solid : c == '=' ? Tile.TerrainType.Floor : Tile.TerrainType.Air;
                t.verticalBeam = c == '|' || c == '+';
                t.horizontalBeam = c == '-' || c == '+';
                t.water = c == '~';
                if (t.water)
                {
                    floatWaterLevel = Math.Max(floatWaterLevel, (y + 1) * 20f);
                }
                if (char.IsDigit(c))
                {
                    t.Terrain = Tile.TerrainType.ShortcutEntrance;
                    if (!ends.ContainsKey(c))
                    {
                        ends[c] = new List<IntVector2>();
                    }
                    ends[c].Add(new IntVector2(x, y));
                }
            }
        }
        foreach (List<IntVector2> pair in ends.Values)
        {
            for (int i = 0; i < pair.Count; i++)
            {
                shortcuts[pair[i]] = new ShortcutData
                {
                    shortCutType = pair.Count == 1 ? ShortcutData.Type.CreatureHole : ShortcutData.Type.Normal,
                    StartTile = pair[i],
                    DestTile = pair[(i + 1) % pair.Count]
                };
            }
        }
        aimap = new AImap(this);
    }

    /// <summary>Places what the map's letters name: creatures realized in the room, the player first among the game's players.</summary>
    public void PlaceMapContent(string[] map)
    {
        for (int y = 0; y < TileHeight; y++)
        {
            string line = map[TileHeight - 1 - y];
            for (int x = 0; x < line.Length; x++)
            {
                WorldCoordinate pos = new WorldCoordinate(abstractRoom.index, x, y, -1);
                AbstractPhysicalObject obj = null;
                if (Creatures.TryGetValue(line[x], out string typeName))
                {
                    obj = new AbstractCreature(world, StaticWorld.GetCreatureTemplate(new CreatureTemplate.Type(typeName)), null, pos, game.GetNewID());
                    if (line[x] == 'P')
                    {
                        game.Players.Add((AbstractCreature)obj);
                    }
                }
                else if (Objects.TryGetValue(line[x], out AbstractPhysicalObject.AbstractObjectType type))
                {
                    obj = new AbstractPhysicalObject(world, type, null, pos, game.GetNewID());
                }
                if (obj != null)
                {
                    abstractRoom.AddEntity(obj);
                    obj.RealizeInRoom();
                }
            }
        }
    }

    public Tile GetTile(int x, int y) => x >= 0 && y >= 0 && x < TileWidth && y < TileHeight ? tiles[x, y] : new Tile { X = x, Y = y, Terrain = Tile.TerrainType.Solid };
    public Tile GetTile(IntVector2 pos) => GetTile(pos.x, pos.y);
    public Tile GetTile(Vector2 pos) => GetTile(GetTilePosition(pos));
    public Tile GetTile(WorldCoordinate pos) => GetTile(pos.x, pos.y);
    public IntVector2 GetTilePosition(Vector2 pos) => new IntVector2(Mathf.FloorToInt(pos.x / 20f), Mathf.FloorToInt(pos.y / 20f));
    public WorldCoordinate GetWorldCoordinate(Vector2 pos) => new WorldCoordinate(abstractRoom.index, GetTilePosition(pos).x, GetTilePosition(pos).y, -1);
    public WorldCoordinate GetWorldCoordinate(IntVector2 pos) => new WorldCoordinate(abstractRoom.index, pos.x, pos.y, -1);
    public Vector2 MiddleOfTile(int x, int y) => new Vector2(x * 20f + 10f, y * 20f + 10f);
    public Vector2 MiddleOfTile(IntVector2 pos) => MiddleOfTile(pos.x, pos.y);
    public Vector2 MiddleOfTile(Vector2 pos) => MiddleOfTile(GetTilePosition(pos));
    public ShortcutData shortcutData(IntVector2 pos) => shortcuts.TryGetValue(pos, out ShortcutData data) ? data : default;
    public IEnumerable<ShortcutData> Shortcuts => shortcuts.Values;
    public int DenNode() => shortcuts.Values.ToList().FindIndex(s => s.shortCutType == ShortcutData.Type.CreatureHole);
    public IntVector2 DenEntrance(int node) => shortcuts.Values.ElementAt(node).StartTile;

    /// <summary>Out of the hole: toward the open side whose opposite side is solid.</summary>
    public IntVector2 ShorcutEntranceHoleDirection(IntVector2 pos)
    {
        foreach (IntVector2 d in new[] { new IntVector2(1, 0), new IntVector2(-1, 0), new IntVector2(0, 1), new IntVector2(0, -1) })
        {
            if (GetTile(pos.x - d.x, pos.y - d.y).Solid && !GetTile(pos.x + d.x, pos.y + d.y).Solid)
            {
                return d;
            }
        }
        return new IntVector2(0, 0);
    }

    public float Submersion(Vector2 pos, float rad) => Mathf.Clamp01((floatWaterLevel - (pos.y - rad)) / Math.Max(1f, 2f * rad));

    /// <summary>Whether a straight line between the two points passes no solid tile.</summary>
    public bool VisualContact(Vector2 a, Vector2 b)
    {
        int steps = Mathf.CeilToInt(Vector2.Distance(a, b) / 10f);
        for (int i = 0; i <= steps; i++)
        {
            if (GetTile(Vector2.Lerp(a, b, steps == 0 ? 0f : (float)i / steps)).Solid)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Only records the ID, ignoring the position, and plays nothing; the game's Room plays the
    /// sound at that position.
    /// </summary>
    public void PlaySound(SoundID soundId, Vector2 pos) => soundsPlayed.Add(soundId);

    public void AddObject(UpdatableAndDeletable obj)
    {
        if (updateList.Contains(obj))
        {
            return;
        }
        obj.room = this;
        obj.slatedForDeletetion = false;
        updateList.Add(obj);
        RoomCamera camera = game.cameras[0];
        if (obj is PhysicalObject physical)
        {
            physicalObjects[physical.collisionLayer].Add(physical);
            physical.InitiateGraphicsModule();
            if (physical.graphicsModule != null && camera.room == this)
            {
                camera.NewObjectInRoom(physical.graphicsModule);
            }
        }
        else if (obj is IDrawable drawable && camera.room == this)
        {
            camera.NewObjectInRoom(drawable);
        }
    }

    public void RemoveObject(UpdatableAndDeletable obj)
    {
        updateList.Remove(obj);
        foreach (List<PhysicalObject> layer in physicalObjects)
        {
            layer.Remove(obj as PhysicalObject);
        }
        obj.room = null;
    }

    /// <summary>One tick: each object's Update, then contact between objects of a layer, then the deleted ones go.</summary>
    public void Update(bool eu)
    {
        foreach (UpdatableAndDeletable obj in updateList.ToArray())
        {
            if (!obj.slatedForDeletetion && obj.room == this)
            {
                obj.Update(eu);
            }
        }
        foreach (List<PhysicalObject> layer in physicalObjects)
        {
            for (int i = 0; i < layer.Count; i++)
            {
                for (int j = i + 1; j < layer.Count; j++)
                {
                    Contact(layer[i], layer[j]);
                }
            }
        }
        foreach (UpdatableAndDeletable obj in updateList.Where(o => o.slatedForDeletetion).ToArray())
        {
            RemoveObject(obj);
            if (obj is PhysicalObject p)
            {
                abstractRoom.entities.Remove(p.abstractPhysicalObject);
            }
        }
    }

    static void Contact(PhysicalObject a, PhysicalObject b)
    {
        if (!a.CollideWithObjects || !b.CollideWithObjects)
        {
            return;
        }
        foreach (BodyChunk ca in a.bodyChunks)
        {
            foreach (BodyChunk cb in b.bodyChunks)
            {
                float dist = Vector2.Distance(ca.pos, cb.pos);
                if (dist >= ca.rad + cb.rad)
                {
                    continue;
                }
                a.Collide(b, ca.index, cb.index);
                b.Collide(a, cb.index, ca.index);
                Vector2 dir = dist > 0.01f ? (cb.pos - ca.pos) / dist : new Vector2(0f, 1f);
                float push = ca.rad + cb.rad - dist;
                float share = cb.mass / (ca.mass + cb.mass);
                ca.pos -= dir * push * share;
                cb.pos += dir * push * (1f - share);
            }
        }
    }
}

/// <summary>Carries creatures through shortcuts: out at the other end after a tick a tile of pipe, or into a den.</summary>
public class ShortcutHandler
{
    class Transport
    {
        public Creature creature;
        public Room room;
        public IntVector2 exit;
        public int wait;
    }

    readonly List<Transport> transports = new List<Transport>();

    public void SuckInCreature(Creature creature, Room room, IntVector2 entrance)
    {
        ShortcutData data = room.shortcutData(entrance);
        creature.graphicsModule?.SuckedIntoShortCut(room.MiddleOfTile(entrance));
        room.RemoveObject(creature);
        if (data.shortCutType == ShortcutData.Type.CreatureHole)
        {
            creature.abstractCreature.InDen = true;
            return;
        }
        // The wait in ticks is the Manhattan distance between the two ends, at least one; the game
        // instead carries the creature along the pipe's own path of tiles.
        transports.Add(new Transport { creature = creature, room = room, exit = data.DestTile, wait = Math.Max(1, Custom.ManhattanDistance(entrance, data.DestTile)) });
    }

    public void Update()
    {
        foreach (Transport t in transports.ToArray())
        {
            if (--t.wait <= 0)
            {
                transports.Remove(t);
                t.room.AddObject(t.creature);
                t.creature.SpitOutOfShortCut(t.exit, t.room, true);
            }
        }
    }
}

public class RainWorldGame : MainLoopProcess
{
    public World world;
    public RoomCamera[] cameras;
    public ShortcutHandler shortcuts = new ShortcutHandler();
    public List<AbstractCreature> Players = new List<AbstractCreature>();
    public bool devToolsActive, evenUpdate;
    int nextID;

    public RainWorldGame()
    {
        world = new World();
        cameras = new[] { new RoomCamera() };
    }

    public EntityID GetNewID() => new EntityID(-1, ++nextID);

    /// <summary>Makes a room from a text map, shows it on the camera and places what its letters name.</summary>
    public Room LoadRoom(string name, string mapText)
    {
        string[] map = mapText.Replace("\r", "").Split('\n').Where(l => l.Length > 0).ToArray();
        AbstractRoom abstractRoom = new AbstractRoom(name, world.abstractRooms.Count, world);
        world.abstractRooms.Add(abstractRoom);
        Room room = new Room(this, abstractRoom, map);
        cameras[0].MoveCamera(room);
        room.PlaceMapContent(map);
        return room;
    }

    /// <summary>One tick of the game: the rain timer, each realized room, the shortcuts, then the camera draws.</summary>
    public void Update()
    {
        evenUpdate = !evenUpdate;
        world.rainCycle.timer++;
        foreach (AbstractRoom r in world.abstractRooms.ToArray())
        {
            r.realizedRoom?.Update(evenUpdate);
        }
        shortcuts.Update();
        cameras[0].DrawUpdate(1f);
    }
}

public class RoomCamera
{
    public class SpriteLeaser
    {
        public IDrawable drawableObject;
        public FSprite[] sprites;
        public bool deleteMeNextFrame;

        public SpriteLeaser(IDrawable obj, RoomCamera rCam)
        {
            drawableObject = obj;
            obj.InitiateSprites(this, rCam);
            obj.ApplyPalette(this, rCam, rCam.currentPalette);
        }

        public void CleanSpritesAndRemove()
        {
            deleteMeNextFrame = true;
            foreach (FSprite sprite in sprites)
            {
                sprite.RemoveFromContainer();
            }
        }
    }

    public Room room;
    public Vector2 pos;
    public RoomPalette currentPalette = new RoomPalette { blackColor = new Color(0.01f, 0.01f, 0.01f) };
    public readonly List<SpriteLeaser> spriteLeasers = new List<SpriteLeaser>();
    readonly Dictionary<string, FContainer> containers = new Dictionary<string, FContainer>();

    public RoomCamera()
    {
        foreach (string name in new[] { "Background", "Midground", "Foreground", "HUD" })
        {
            containers[name] = new FContainer();
        }
    }

    public FContainer ReturnFContainer(string layerName) => containers[layerName];

    /// <summary>
    /// Only points the camera at the room; unlike the game's camera, this one takes no camera
    /// position and loads no room image.
    /// </summary>
    public void MoveCamera(Room newRoom) => room = newRoom;

    /// <summary>A graphics module that gets a leaser again, as after a shortcut, is no longer culled.</summary>
    public void NewObjectInRoom(IDrawable obj)
    {
        if (obj is GraphicsModule module)
        {
            module.culled = false;
        }
        spriteLeasers.Add(new SpriteLeaser(obj, this));
    }

    public SpriteLeaser LeaserOf(IDrawable obj) => spriteLeasers.FirstOrDefault(l => l.drawableObject == obj);

    public void DrawUpdate(float timeStacker)
    {
        foreach (SpriteLeaser leaser in spriteLeasers.ToArray())
        {
            if (leaser.drawableObject is GraphicsModule module && module.owner.room != room)
            {
                module.culled = true;
                leaser.CleanSpritesAndRemove();
            }
            else
            {
                leaser.drawableObject.DrawSprites(leaser, this, timeStacker, pos);
            }
            if (leaser.deleteMeNextFrame)
            {
                spriteLeasers.Remove(leaser);
            }
        }
    }
}
