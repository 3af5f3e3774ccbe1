// Stand-in for Futile, Rain World's 2D sprite layer: nodes, sprites, labels, containers, triangle
// meshes and the atlas manager. Nothing is rendered; each node only carries what is set on it.
using System;
using System.Collections.Generic;
using UnityEngine;

public class FNode
{
    public float x, y, rotation, scaleX = 1f, scaleY = 1f;
    public bool isVisible = true;
    public FContainer container { get; internal set; }

    public float scale
    {
        get { return scaleX; }
        set { scaleX = scaleY = value; }
    }

    public void RemoveFromContainer() => container?.RemoveChild(this);
}

public class FContainer : FNode
{
    readonly List<FNode> children = new List<FNode>();

    public void AddChild(FNode node)
    {
        node.RemoveFromContainer();
        children.Add(node);
        node.container = this;
    }

    public void RemoveChild(FNode node)
    {
        if (children.Remove(node))
        {
            node.container = null;
        }
    }
}

public class FSprite : FNode
{
    public FAtlasElement element;
    public Color color = Color.white;
    public float anchorY = 0.5f;

    /// <summary>
    /// quadType is ignored in this stub, while in Futile it chooses how the sprite is rendered;
    /// here the element lookup is the constructor's only work.
    /// </summary>
    public FSprite(string elementName, bool quadType = true)
    {
        element = Futile.atlasManager.GetElementWithName(elementName);
    }
}

public class FLabel : FNode
{
    public string fontName, text;
    public float anchorX = 0.5f;

    public FLabel(string fontName, string text)
    {
        this.fontName = fontName;
        this.text = text;
    }
}

public class TriangleMesh : FSprite
{
    public struct Triangle
    {
        public int a, b, c;
        public Triangle(int a, int b, int c) { this.a = a; this.b = b; this.c = c; }
    }

    public Triangle[] triangles;
    public Vector2[] vertices;

    /// <summary>
    /// customColor and atlasedImage are ignored here, so no per-vertex colour array exists; in the
    /// game, customColor gives the mesh its own vertex colours.
    /// </summary>
    public TriangleMesh(string elementName, Triangle[] triangles, bool customColor, bool atlasedImage = false) : base(elementName)
    {
        this.triangles = triangles;
        int count = 0;
        foreach (Triangle t in triangles)
        {
            count = Math.Max(count, Math.Max(t.a, Math.Max(t.b, t.c)) + 1);
        }
        vertices = new Vector2[count];
    }

    public void MoveVertice(int index, Vector2 pos) => vertices[index] = pos;
}

public class FAtlasElement
{
    public string name;
    public FAtlas atlas;
    public Rect uvRect;
}

public struct Rect
{
    public float x, y, width, height;
    public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
}

public class FAtlas
{
    public readonly string name;
    public readonly Texture2D texture;
    public readonly List<FAtlasElement> elements = new List<FAtlasElement>();

    public FAtlas(string name, Texture2D texture)
    {
        this.name = name;
        this.texture = texture;
    }

    public void AddElement(string elementName, Rect rect) => elements.Add(new FAtlasElement { name = elementName, atlas = this, uvRect = rect });
}

public class FAtlasManager
{
    readonly List<FAtlas> atlases = new List<FAtlas>();
    readonly Dictionary<string, FAtlasElement> elements = new Dictionary<string, FAtlasElement>();

    /// <summary>The game's own elements, loaded before any mod runs.</summary>
    public FAtlasManager()
    {
        // The manager starts out holding a fixed set of game elements, each with the same 20 by 20
        // rectangle on a blank 64 by 64 texture, unlike the game, where atlases are loaded from
        // the game's files.
        FAtlas game = new FAtlas("rainWorld", new Texture2D(64, 64));
        foreach (string name in new[] { "Circle20", "FlyBody", "FlyEyes", "Futile_White", "pixel", "LizardScaleA0" })
        {
            game.AddElement(name, new Rect(0, 0, 20, 20));
        }
        AddAtlas(game);
    }

    public void AddAtlas(FAtlas atlas)
    {
        atlases.Add(atlas);
        foreach (FAtlasElement e in atlas.elements)
        {
            elements[e.name] = e;
        }
    }

    public bool DoesContainAtlas(string name) => atlases.Exists(a => a.name == name);
    public bool DoesContainElementWithName(string name) => elements.ContainsKey(name);
    public FAtlas GetAtlasWithName(string name) => atlases.Find(a => a.name == name);

    public FAtlasElement GetElementWithName(string name)
    {
        if (elements.TryGetValue(name, out FAtlasElement e))
        {
            return e;
        }
        throw new FutileException("Couldn't find element named '" + name + "'");
    }
}

public class FutileException : Exception
{
    public FutileException(string message) : base(message) { }
}

public static class Futile
{
    public static FAtlasManager atlasManager = new FAtlasManager();
}
