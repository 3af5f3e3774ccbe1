/*
 * Turns a PNG and its optional frame data, both embedded as manifest resources in the plugin's
 * assembly, into a Futile atlas and registers it with Futile's atlas manager. FetchAtlas first
 * asks the manager for an atlas of that name and only builds one when none is found; Read returns
 * null for a resource the assembly lacks, which is how a missing .txt is told apart from one that
 * exists.
 */
using System.IO;
using System.Text.Json;
using UnityEngine;

namespace Haunted
{
    /// <summary>
    /// Loads the atlases shipped inside the plugin (name.png, with name.txt giving its elements in
    /// Futile's JSON layout) into Futile's atlas manager, each once. An image without data is one
    /// element named as the atlas.
    /// </summary>
    public static class CustomAtlases
    {
        public static FAtlas FetchAtlas(string name)
        {
            if (Futile.atlasManager.DoesContainAtlas(name))
            {
                return Futile.atlasManager.GetAtlasWithName(name);
            }
            // The 1x1 size is only a placeholder: LoadImage resizes the texture to the PNG's
            // dimensions.
            Texture2D texture = new Texture2D(1, 1);
            texture.LoadImage(Read(name + ".png"));
            FAtlas atlas = new FAtlas(name, texture);
            byte[] data = Read(name + ".txt");
            if (data == null)
            {
                atlas.AddElement(name, new Rect(0f, 0f, texture.width, texture.height));
            }
            else
            {
                using (JsonDocument json = JsonDocument.Parse(data))
                {
                    // Each key under "frames" names one element with its extension dropped, so
                    // "walk1.png" becomes "walk1"; its "frame" object gives x, y, w and h in
                    // pixels.
                    foreach (JsonProperty frame in json.RootElement.GetProperty("frames").EnumerateObject())
                    {
                        JsonElement r = frame.Value.GetProperty("frame");
                        atlas.AddElement(Path.GetFileNameWithoutExtension(frame.Name), new Rect(r.GetProperty("x").GetSingle(), r.GetProperty("y").GetSingle(), r.GetProperty("w").GetSingle(), r.GetProperty("h").GetSingle()));
                    }
                }
            }
            Futile.atlasManager.AddAtlas(atlas);
            return atlas;
        }

        private static byte[] Read(string resource)
        {
            // The resource name must match exactly, so FetchAtlas("mario") looks for "mario.png"
            // and "mario.txt".
            using (Stream stream = typeof(CustomAtlases).Assembly.GetManifestResourceStream(resource))
            {
                if (stream == null)
                {
                    return null;
                }
                using (MemoryStream memory = new MemoryStream())
                {
                    stream.CopyTo(memory);
                    return memory.ToArray();
                }
            }
        }
    }
}
