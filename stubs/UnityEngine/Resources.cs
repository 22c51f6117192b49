// Stands in for UnityEngine.Resources: assets read from StandIn.Settings.ResourcesFolder
// (src/Resources). A .png or .jpg file loads as a Texture2D or Sprite, any other file as a
// TextAsset; each takes its file name without the extension as its name. Missing gives null.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StandIn;

namespace UnityEngine
{
    public static class Resources
    {
        // Load and Load<T> are for the app's own classes that read single assets (icons).
        public static T Load<T>(string path) where T : Object
        {
            return Load(path, typeof(T)) as T;
        }

        public static Object Load(string path)
        {
            return Load(path, typeof(Object));
        }

        // Every asset of the type in the folder and its subfolders.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            List<T> found = new List<T>();
            string folder = Path.Combine(Settings.ResourcesFolder, path);
            if (!Directory.Exists(folder))
                return found.ToArray();
            foreach (string file in Directory.GetFiles(folder, "*", SearchOption.AllDirectories).OrderBy(f => f, StringComparer.Ordinal))
            {
                if (FromFile(file, typeof(T)) is T asset)
                    found.Add(asset);
            }
            return found.ToArray();
        }

        static Object Load(string path, Type type)
        {
            string folder = Path.GetDirectoryName(Path.Combine(Settings.ResourcesFolder, path));
            if (!Directory.Exists(folder))
                return null;
            foreach (string file in Directory.GetFiles(folder, Path.GetFileName(path) + ".*").OrderBy(f => f, StringComparer.Ordinal))
            {
                if (FromFile(file, type) is Object asset)
                    return asset;
            }
            return null;
        }

        static Object FromFile(string file, Type type)
        {
            string extension = Path.GetExtension(file).ToLowerInvariant();
            string name = Path.GetFileNameWithoutExtension(file);
            if (extension == ".meta")
                return null;
            if (extension == ".png" || extension == ".jpg" || extension == ".jpeg")
            {
                if (type != typeof(Sprite) && !type.IsAssignableFrom(typeof(Texture2D)))
                    return null;
                Texture2D texture = new Texture2D(2, 2);
                texture.LoadImage(File.ReadAllBytes(file));
                texture.name = name;
                if (type != typeof(Sprite))
                    return texture;
                Sprite sprite = Sprite.Create(texture, new Rect(0, 0, texture.width, texture.height), new Vector2(0.5f, 0.5f));
                sprite.name = name;
                return sprite;
            }
            if (!type.IsAssignableFrom(typeof(TextAsset)))
                return null;
            TextAsset text = new TextAsset(File.ReadAllText(file));
            text.name = name;
            return text;
        }
    }
}
