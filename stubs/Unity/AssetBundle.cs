// Stand-in for Unity's asset bundles. A bundle file is a zip archive: its comment is the bundle's
// name and each entry is one asset, named as the asset. A TextAsset is the entry's UTF-8 text; a
// GameObject, SpriteAtlas or NavMeshData is read from a little JSON in the entry (see PrefabNode);
// Sprite, AudioClip and Material assets need only their name.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;
using UnityEngine.AI;
using UnityEngine.U2D;

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        private readonly Dictionary<string, byte[]> mEntries = new Dictionary<string, byte[]>();
        private readonly Dictionary<string, Object> mLoaded = new Dictionary<string, Object>();

        public static AssetBundle LoadFromFile(string path)
        {
            return LoadFromFile(path, 0, 0);
        }

        /// <summary>
        /// The crc argument is ignored in this stub, whereas Unity checks a non-zero crc against
        /// the content and fails the load on a mismatch.
        /// </summary>
        public static AssetBundle LoadFromFile(string path, uint crc, ulong offset)
        {
            if (!File.Exists(path))
                return null;
            byte[] data = File.ReadAllBytes(path);
            return offset > (ulong)data.Length ? null : LoadFromMemory(data[(int)offset..]);
        }

        public static AssetBundle LoadFromMemory(byte[] binary)
        {
            try
            {
                using ZipArchive zip = new ZipArchive(new MemoryStream(binary), ZipArchiveMode.Read);
                AssetBundle ab = new AssetBundle();
                ab.name = zip.Comment;
                foreach (ZipArchiveEntry entry in zip.Entries)
                {
                    using Stream s = entry.Open();
                    MemoryStream m = new MemoryStream();
                    s.CopyTo(m);
                    ab.mEntries[entry.FullName] = m.ToArray();
                }
                return ab;
            }
            catch (Exception e) when (e is InvalidDataException || e is IOException)
            {
                return null;
            }
        }

        public bool Contains(string name)
        {
            return mEntries.ContainsKey(name);
        }

        public Object LoadAsset(string name, Type type)
        {
            if (!mLoaded.TryGetValue(name, out Object asset))
            {
                if (!mEntries.TryGetValue(name, out byte[] data))
                    return null;
                string text = Encoding.UTF8.GetString(data);
                if (type == typeof(TextAsset))
                    asset = new TextAsset(text);
                else if (type == typeof(GameObject))
                    asset = JsonUtility.FromJson<PrefabNode>(text).Build();
                else if (type == typeof(SpriteAtlas) || type == typeof(NavMeshData))
                    asset = (Object)JsonUtility.FromJson(text, type);
                else
                    asset = (Object)Activator.CreateInstance(type, true);
                asset.name = name;
                mLoaded[name] = asset;
            }
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        public void Unload(bool unloadAllLoadedObjects)
        {
            if (unloadAllLoadedObjects)
            {
                foreach (Object asset in mLoaded.Values)
                    DestroyImmediate(asset);
            }
            mLoaded.Clear();
            mDestroyed = true;
        }
    }

    public class TextAsset : Object
    {
        public TextAsset(string text)
        {
            this.text = text;
        }

        public string text { get; private set; }
    }

    public class Sprite : Object
    {
    }

    public class AudioClip : Object
    {
    }

    /// <summary>
    /// A prefab in a bundle: {"children": [nodes], "skin": {...}}, each child a node with a name.
    /// A skin gives its SkinnedMeshRenderer: uv as x, y pairs, subMeshCount, bone names (found in
    /// the prefab by name) and materials, each with a name and the width and height of its
    /// _MainTex.
    /// </summary>
    internal class PrefabNode
    {
        public string name;
        public PrefabNode[] children;
        public SkinData skin;

        internal class SkinData
        {
            public float[] uv;
            public int subMeshCount = 1;
            public string[] bones;
            public MaterialData[] materials;
        }

        internal class MaterialData
        {
            public string name;
            public int[] mainTex;
        }

        internal GameObject Build()
        {
            GameObject root = Build(null);
            Transform[] all = root.GetComponentsInChildren<Transform>(true);
            foreach (SkinnedMeshRenderer smr in root.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                SkinData skin = smr.mSkin;
                Vector2[] uv = new Vector2[skin.uv.Length / 2];
                for (int i = 0; i < uv.Length; i++)
                    uv[i] = new Vector2(skin.uv[2 * i], skin.uv[2 * i + 1]);
                smr.sharedMesh = new Mesh { uv = uv, subMeshCount = skin.subMeshCount };
                smr.bones = Array.ConvertAll(skin.bones, b => Array.Find(all, t => t.name == b));
                smr.sharedMaterials = Array.ConvertAll(skin.materials, m => new Material(null) { name = m.name, mainTexture = new Texture2D(m.mainTex[0], m.mainTex[1]) });
            }
            return root;
        }

        private GameObject Build(Transform parent)
        {
            GameObject go = new GameObject(name ?? "", false);
            go.transform.SetParent(parent);
            if (skin != null)
                go.AddComponent<SkinnedMeshRenderer>().mSkin = skin;
            if (children != null)
            {
                foreach (PrefabNode child in children)
                    child.Build(go.transform);
            }
            return go;
        }
    }

    public static class JsonUtility
    {
        private static readonly System.Text.Json.JsonSerializerOptions sOptions = new System.Text.Json.JsonSerializerOptions { IncludeFields = true };

        public static T FromJson<T>(string json)
        {
            return (T)FromJson(json, typeof(T));
        }

        public static object FromJson(string json, Type type)
        {
            return System.Text.Json.JsonSerializer.Deserialize(json, type, sOptions);
        }
    }
}

namespace UnityEngine.U2D
{
    /// <summary>
    /// In a bundle: {"sprites": [sprite names]}.
    /// </summary>
    public class SpriteAtlas : Object
    {
        public string[] sprites;

        public Sprite GetSprite(string name)
        {
            return Array.IndexOf(sprites, name) < 0 ? null : new Sprite { name = name };
        }
    }
}

namespace UnityEngine.AI
{
    /// <summary>
    /// In a bundle: {"areas": [[x0, z0, x1, z1, height], ...]}, walkable rectangles each at one height.
    /// </summary>
    public class NavMeshData : Object
    {
        public float[][] areas;
    }

    public struct NavMeshDataInstance
    {
    }

    public class NavMeshPath
    {
    }

    public static class NavMesh
    {
        public const int AllAreas = -1;
        private static readonly List<NavMeshData> sData = new List<NavMeshData>();

        /// <summary>
        /// The returned instance carries nothing, so data added here stays for the rest of the run,
        /// whereas Unity's instance can later be removed.
        /// </summary>
        public static NavMeshDataInstance AddNavMeshData(NavMeshData navMeshData)
        {
            sData.Add(navMeshData);
            return new NavMeshDataInstance();
        }

        /// <summary>
        /// areaMask is ignored and path is never filled in, whereas Unity writes the route's
        /// corners into path. Here the result is true only when each point falls within the x and z
        /// bounds of some added area and within 2 units of that area's height, with no check that
        /// the two points are connected.
        /// </summary>
        public static bool CalculatePath(Vector3 sourcePosition, Vector3 targetPosition, int areaMask, NavMeshPath path)
        {
            return OnMesh(sourcePosition) && OnMesh(targetPosition);
        }

        private static bool OnMesh(Vector3 p)
        {
            return sData.Exists(d => Array.Exists(d.areas, a => p.x >= a[0] && p.x <= a[2] && p.z >= a[1] && p.z <= a[3] && Math.Abs(p.y - a[4]) <= 2));
        }
    }
}
