// Stand-in for Unity's rendering data, as far as the scripts build models with it: meshes hold
// only their uv and sub-mesh count, textures only their size. Nothing is drawn.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public class Mesh : Object
    {
        public Vector2[] uv { get; set; } = new Vector2[0];
        public int subMeshCount { get; set; } = 1;

        public void CombineMeshes(CombineInstance[] combine, bool mergeSubMeshes, bool useMatrices)
        {
            List<Vector2> all = new List<Vector2>();
            foreach (CombineInstance c in combine)
                all.AddRange(c.mesh.uv);
            uv = all.ToArray();
            subMeshCount = mergeSubMeshes ? 1 : combine.Length;
        }
    }

    public struct CombineInstance
    {
        public Mesh mesh;
        public int subMeshIndex;
    }

    public class SkinnedMeshRenderer : Component
    {
        internal PrefabNode.SkinData mSkin;

        public Mesh sharedMesh { get; set; }
        public Material[] sharedMaterials { get; set; } = new Material[0];
        public Transform[] bones { get; set; } = new Transform[0];

        public Material sharedMaterial
        {
            get { return sharedMaterials.Length > 0 ? sharedMaterials[0] : null; }
            set { sharedMaterials = new[] { value }; }
        }
    }

    public class Shader : Object
    {
        /// <summary>
        /// Shader.Find never gives null in this stub, whereas Unity returns null for a shader name
        /// it cannot find.
        /// </summary>
        public static Shader Find(string name)
        {
            return new Shader { name = name };
        }
    }

    public class Material : Object
    {
        private readonly Dictionary<string, Texture> mTextures = new Dictionary<string, Texture>();

        private Material()
        {
        }

        public Material(Shader shader)
        {
            this.shader = shader;
        }

        public Shader shader { get; private set; }

        public Texture mainTexture { get { return GetTexture("_MainTex"); } set { mTextures["_MainTex"] = value; } }

        public Texture GetTexture(string name)
        {
            return mTextures.TryGetValue(name, out Texture t) ? t : null;
        }
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public enum TextureFormat
    {
        RGBA4444
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        /// <summary>
        /// Packs the textures in rows, in order, and gives each its rect in uv units of this
        /// texture. Where they don't fit, all are scaled down alike until they do.
        /// </summary>
        public Rect[] PackTextures(Texture2D[] textures, int padding)
        {
            // This atlas keeps its own width and height and no pixels are copied, whereas Unity
            // resizes the atlas as needed, up to a maximum size, and copies the textures in. The
            // scale halves on each retry, so rects are only ever reported at 1, 1/2, 1/4 and so
            // on.
            for (float scale = 1f; ; scale /= 2)
            {
                Rect[] rects = new Rect[textures.Length];
                float x = 0, y = 0, rowHeight = 0;
                bool fits = true;
                for (int i = 0; i < textures.Length && fits; i++)
                {
                    float w = textures[i].width * scale, h = textures[i].height * scale;
                    if (x + w > width)
                    {
                        x = 0;
                        y += rowHeight + padding;
                        rowHeight = 0;
                    }
                    fits = x + w <= width && y + h <= height;
                    rects[i] = new Rect(x / width, y / height, w / width, h / height);
                    x += w + padding;
                    rowHeight = Math.Max(rowHeight, h);
                }
                if (fits)
                    return rects;
            }
        }
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
    }
}
