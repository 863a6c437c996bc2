/*
 * Keeps one shared registry of Unity AssetBundles loaded from the persistent data folder and hands
 * out assets from them. The bundles sit in per-kind dictionaries keyed by the bundle name minus
 * its last three characters. A caller first runs a LoadAB* method for a bundle, then the matching
 * getter with that key and an asset name. ClearTmpRes unloads the Tmp, XLM and DAT groups together
 * and leaves the Com, atlas and Lua bundles as they are. Two bundle kinds are read as raw bytes
 * with one or two bytes cut out at offset 36 before being opened from memory. The class also
 * builds character models by merging part meshes onto a skeleton with one packed texture, loads
 * static zone scenery, shows a web view and probes the navmesh for a reachable height.
 */
using System.Collections.Generic;
using System;
using System.Text;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.AI;
using UnityEngine.U2D;

namespace MyBaseDll
{
    public class MyFunction {

        /// <summary>
        /// Created lazily by Instance on first access; every caller shares this one object and its
        /// dictionaries.
        /// </summary>
        private static MyFunction _mInstance;
        /// <summary>
        /// Each bundle registry maps the id taken from a bundle's name to the open bundle.
        /// ClearTmpRes empties the Tmp ones plus XLM and DAT, but not the Com or atlas ones.
        /// </summary>
        private Dictionary<string, AssetBundle> mABNavDictTmp = new Dictionary<string, AssetBundle>();
        private Dictionary<string, AssetBundle> mABPrefabDictTmp = new Dictionary<string, AssetBundle>();
        private Dictionary<string, AssetBundle> mABPrefabDictCom = new Dictionary<string, AssetBundle>();
        private Dictionary<string, AssetBundle> mABAudioDictCom = new Dictionary<string, AssetBundle>();
        private Dictionary<string, AssetBundle> mABAudioDictTmp = new Dictionary<string, AssetBundle>();
        private Dictionary<string, AssetBundle> mABAtlasDict = new Dictionary<string, AssetBundle>();
        /// <summary>
        /// The single bundle loaded by LoadABLua; GetLuaFile and ClearABLua need it set first.
        /// </summary>
        private AssetBundle mABLua = null;
        private Dictionary<string, AssetBundle> mABSpriteDictCom = new Dictionary<string, AssetBundle>();
        private Dictionary<string, AssetBundle> mABSpriteDictTmp = new Dictionary<string, AssetBundle>();
        private Dictionary<string, AssetBundle> mABXLMDict = new Dictionary<string, AssetBundle>();
        private Dictionary<string, AssetBundle> mABDATDict = new Dictionary<string, AssetBundle>();
        private Dictionary<string, AssetBundle> mABSkyBoxDictTmp = new Dictionary<string, AssetBundle>();
        /// <summary>
        /// Counter behind GetResSceneIndex; it stays within 0..2.
        /// </summary>
        private int mResSceneIndex = 0;
        /// <summary>
        /// Only stored and returned for callers; nothing in this class reads it.
        /// </summary>
        private int mDownResSceneIndex = 0;

        public static MyFunction Instance
        {
            get
            {
                if (_mInstance == null)
                {
                    _mInstance = new MyFunction();
                }
                return _mInstance;
            }
        }

        /// <summary>
        /// Alternates 1 and 2 on each call: from 0 it returns 1, then 2, then 3 is wrapped back to
        /// 1, and so on.
        /// </summary>
        public int GetResSceneIndex()
        {
            mResSceneIndex++;
            if (mResSceneIndex > 2) {
				mResSceneIndex = 1;
            }
            return mResSceneIndex;
        }

        public void SetDownResSceneIndex(int index)
        {
            mDownResSceneIndex = index;
        }

        public int GetDownResSceneIndex()
        {
            return mDownResSceneIndex;
        }

        /// <summary>
        /// The groups are unloaded with Unload(true), so assets already taken from them are
        /// destroyed too, including meshes and textures used by live instances. Com, atlas and Lua
        /// bundles are not touched.
        /// </summary>
        public void ClearTmpRes()
        {
            ClearNavTmp();
            ClearGameObjectTmp();
            ClearAudioTmp();
            ClearXLM();
            ClearDAT();
            ClearSkyBoxTmp();
            ClearSpriteTmp();
        }
        //GameObject TMP
        public void LoadABGameObjectTmp(string filePath) {
            AssetBundle ab = AssetBundle.LoadFromFile(Application.persistentDataPath + "/AssetBundles/" + filePath);
            // A null bundle (file missing or unreadable) is skipped silently, so a later getter
            // with its id fails on the dictionary lookup.
            if (ab == null)
				return;
            // The id is the bundle name without its last three characters: "hero.ab" becomes
            // "hero", and getters must be called with that id. A name shorter than three
            // characters makes Substring throw, and loading a bundle whose id is already present
            // makes Add throw until the group is cleared.
            string id = ab.name.Substring(0, ab.name.Length - 3);
            mABPrefabDictTmp.Add(id, ab);
        }

        public GameObject InstantiateABGameObjectTmp(string abName, string resName) {
            // Loads the prefab asset and returns a new scene instance of it; an unknown abName
            // throws KeyNotFoundException.
            GameObject item = UnityEngine.Object.Instantiate(mABPrefabDictTmp[abName].LoadAsset(resName, typeof(GameObject)) as GameObject);
            return item;
        }

        public void ClearGameObjectTmp()
        {
            // The dictionary is cleared only after the loop, since changing it while enumerating
            // Values would throw.
            foreach (AssetBundle ab in mABPrefabDictTmp.Values) {
                ab.Unload(true);
            }
            mABPrefabDictTmp.Clear();
        }

        //GameObject Com
        public void LoadABGameObjectCom(string filePath) {
            AssetBundle ab = AssetBundle.LoadFromFile(Application.persistentDataPath + "/AssetBundles/" + filePath);
            if (ab == null)
                return;
            // Same id rule as the Tmp loader. Nothing in this class removes Com entries, so
            // loading the same bundle twice throws on Add.
            string id = ab.name.Substring(0, ab.name.Length - 3);
            mABPrefabDictCom.Add(id, ab);
        }

        /// <summary>
        /// Returns the prefab asset itself, not an instance. An empty abName searches every Com
        /// bundle and takes the first one containing resName. Dictionary order is unspecified, so
        /// if a name exists in several bundles, which one wins is not fixed. Returns null when none
        /// has it.
        /// </summary>
        public GameObject GetABGameObjectCom(string abName, string resName) {
            if (abName.Length > 0)
            {
                GameObject item = mABPrefabDictCom[abName].LoadAsset(resName, typeof(GameObject)) as GameObject;
                return item;
            }
            else
            {
                foreach (AssetBundle ab in mABPrefabDictCom.Values) {
                    if (ab.Contains(resName))
                        return ab.LoadAsset(resName, typeof(GameObject)) as GameObject;
                }
                return null;
            }
        }

        /// <summary>
        /// Same lookup as GetABGameObjectCom, but it instantiates the prefab it finds; the search
        /// path returns null when no bundle has resName.
        /// </summary>
        public GameObject InstantiateABGameObjectCom(string abName, string resName) {
            if (abName.Length > 0)
            {
                GameObject item = UnityEngine.Object.Instantiate(mABPrefabDictCom[abName].LoadAsset(resName, typeof(GameObject)) as GameObject);
                return item;
            }
            else
            {
                foreach (AssetBundle ab in mABPrefabDictCom.Values) {
                    if (ab.Contains(resName))
                    {
                        GameObject item = UnityEngine.Object.Instantiate(ab.LoadAsset(resName, typeof(GameObject)) as GameObject);
                        return item;
                    }
                }
                return null;
            }
        }

        public AssetBundle LoadABLua(string filePath) {
            // The file is read whole instead of being opened with LoadFromFile, because bytes must
            // be removed before Unity can parse it.
            byte[] filedata = File.ReadAllBytes(Application.persistentDataPath + "/AssetBundles/" + filePath);
            byte[] target;
            // If byte 36 equals 67, only that byte is dropped; otherwise bytes 36 and 37 are. A
            // 100-byte file gives 99 bytes (0..35 then 37..99) or 98 bytes (0..35 then 38..99).
            // Files of 36 bytes or fewer throw IndexOutOfRangeException.
            if (filedata[36] == 67) {
                target = new byte[filedata.Length - 1];
                Array.Copy(filedata, 0, target, 0, 36);
                Array.Copy(filedata, 37, target, 36, filedata.Length - 37);
            } else {
                target = new byte[filedata.Length - 2];
                Array.Copy(filedata, 0, target, 0, 36);
                Array.Copy(filedata, 38, target, 36, filedata.Length - 38);
            }
            // A later call overwrites this field with the new bundle.
            mABLua = AssetBundle.LoadFromMemory(target);
            return mABLua;
        }

        /// <summary>
        /// filePath is the asset name inside the Lua bundle and is only read. The asset's text is
        /// re-encoded as UTF-8 bytes. LoadABLua must have run first, and a name not in the bundle
        /// makes the cast yield null, so the .text access throws.
        /// </summary>
        public byte[] GetLuaFile(ref string filePath) {
            byte[] byteArray = Encoding.UTF8.GetBytes((mABLua.LoadAsset(filePath, typeof(TextAsset)) as TextAsset).text);
            return byteArray;
        }

        public void ClearABLua()
        {
            // Unload(true) also destroys TextAssets already loaded from the bundle; calling this
            // with no bundle loaded throws.
            mABLua.Unload(true);
            mABLua = null;
        }

        //Audio Com
        public void LoadABAudioCom(string filePath)
        {
            AssetBundle ab = AssetBundle.LoadFromFile(Application.persistentDataPath + "/AssetBundles/" + filePath);
            if (ab == null)
                return;
            string id = ab.name.Substring(0, ab.name.Length - 3);
            mABAudioDictCom.Add(id, ab);
        }

        /// <summary>
        /// Returns the clip asset straight from the bundle; nothing is instantiated.
        /// </summary>
        public AudioClip InstantiateABAudioCom(string abName, string resName)
        {
            AudioClip item = mABAudioDictCom[abName].LoadAsset(resName, typeof(AudioClip)) as AudioClip;
            return item;
        }

        //Audio Tmp
        public void LoadABAudioTmp(string filePath)
        {
            AssetBundle ab = AssetBundle.LoadFromFile(Application.persistentDataPath + "/AssetBundles/" + filePath);
            if (ab == null)
                return;
            string id = ab.name.Substring(0, ab.name.Length - 3);
            mABAudioDictTmp.Add(id, ab);
        }

        /// <summary>
        /// Reads from the Tmp audio group, so the clip is destroyed once ClearAudioTmp runs.
        /// </summary>
        public AudioClip InstantiateABAudioTmp(string abName, string resName)
        {
            AudioClip item = mABAudioDictTmp[abName].LoadAsset(resName, typeof(AudioClip)) as AudioClip;
            return item;
        }

        public void ClearAudioTmp()
        {
            foreach (AssetBundle ab in mABAudioDictTmp.Values)
            {
                ab.Unload(true);
            }
            mABAudioDictTmp.Clear();
        }

        //Atlas
        public void LoadABAtlas(string filePath)
        {
            AssetBundle ab = AssetBundle.LoadFromFile(Application.persistentDataPath + "/AssetBundles/" + filePath);
            if (ab == null)
                return;
            string id = ab.name.Substring(0, ab.name.Length - 3);
            mABAtlasDict.Add(id, ab);
        }

        /// <summary>
        /// Loads the SpriteAtlas asset resName and returns its sprite named spriteName. GetSprite
        /// hands back a clone of that sprite, or null if the atlas has no such name.
        /// </summary>
        public Sprite InstantiateABAtlasSprite(string abName, string resName, string spriteName)
        {
            SpriteAtlas atlas = mABAtlasDict[abName].LoadAsset(resName, typeof(SpriteAtlas)) as SpriteAtlas;
            return atlas.GetSprite(spriteName);
        }

        //XLM
        public void LoadABXLM(string filePath)
        {
            // Same byte cutting as LoadABLua. Unlike the Lua slot, each result goes into the XLM
            // dictionary under its trimmed name, so several can be held at once.
            byte[] filedata = File.ReadAllBytes(Application.persistentDataPath + "/AssetBundles/" + filePath);
            byte[] target;
            if (filedata[36] == 67)
            {
                target = new byte[filedata.Length - 1];
                Array.Copy(filedata, 0, target, 0, 36);
                Array.Copy(filedata, 37, target, 36, filedata.Length - 37);
            }
            else {
                target = new byte[filedata.Length - 2];
                Array.Copy(filedata, 0, target, 0, 36);
                Array.Copy(filedata, 38, target, 36, filedata.Length - 38);
            }
            AssetBundle ab = AssetBundle.LoadFromMemory(target);
            if (ab == null)
                return;
            string id = ab.name.Substring(0, ab.name.Length - 3);
            mABXLMDict.Add(id, ab);
        }

        /// <summary>
        /// The TextAsset is destroyed when ClearXLM unloads its bundle.
        /// </summary>
        public TextAsset InstantiateABXLM(string abName, string resName)
        {
            TextAsset item = mABXLMDict[abName].LoadAsset(resName, typeof(TextAsset)) as TextAsset;
            return item;
        }

        public void ClearXLM()
        {
            foreach (AssetBundle ab in mABXLMDict.Values)
            {
                ab.Unload(true);
            }
            mABXLMDict.Clear();
        }

        //Data
        public void LoadABDAT(string filePath)
        {
            AssetBundle ab = AssetBundle.LoadFromFile(Application.persistentDataPath + "/AssetBundles/" + filePath);
            if (ab == null)
                return;
            string id = ab.name.Substring(0, ab.name.Length - 3);
            mABDATDict.Add(id, ab);
        }

        /// <summary>
        /// Same as the XLM getter but for the DAT group, which ClearDAT empties.
        /// </summary>
        public TextAsset InstantiateABDAT(string abName, string resName)
        {
            TextAsset item = mABDATDict[abName].LoadAsset(resName, typeof(TextAsset)) as TextAsset;
            return item;
        }

        public void ClearDAT()
        {
            foreach (AssetBundle ab in mABDATDict.Values)
            {
                ab.Unload(true);
            }
            mABDATDict.Clear();
        }

        //Sprite Com
        public void LoadABSpriteCom(string filePath)
        {
            AssetBundle ab = AssetBundle.LoadFromFile(Application.persistentDataPath + "/AssetBundles/" + filePath);
            if (ab == null)
                return;
            string id = ab.name.Substring(0, ab.name.Length - 3);
            mABSpriteDictCom.Add(id, ab);
        }

        /// <summary>
        /// Com sprites survive ClearTmpRes, unlike those from InstantiateABSpriteTmp.
        /// </summary>
        public Sprite InstantiateABSpriteCom(string abName, string resName)
        {
            Sprite item = mABSpriteDictCom[abName].LoadAsset(resName, typeof(Sprite)) as Sprite;
            return item;
        }

        //Sprite Tmp
        public void LoadABSpriteTmp(string filePath)
        {
            AssetBundle ab = AssetBundle.LoadFromFile(Application.persistentDataPath + "/AssetBundles/" + filePath);
            if (ab == null)
                return;
            string id = ab.name.Substring(0, ab.name.Length - 3);
            mABSpriteDictTmp.Add(id, ab);
        }

        /// <summary>
        /// Valid only until ClearSpriteTmp unloads the bundle with Unload(true).
        /// </summary>
        public Sprite InstantiateABSpriteTmp(string abName, string resName)
        {
            Sprite item = mABSpriteDictTmp[abName].LoadAsset(resName, typeof(Sprite)) as Sprite;
            return item;
        }

        public void ClearSpriteTmp()
        {
            foreach (AssetBundle ab in mABSpriteDictTmp.Values)
            {
                ab.Unload(true);
            }
            mABSpriteDictTmp.Clear();
        }

        // Navigation Tmp
        public void LoadABNavTmp(string filePath) {
            AssetBundle ab = AssetBundle.LoadFromFile(Application.persistentDataPath + "/AssetBundles/" + filePath);
            if (ab == null)
				return;
            string id = ab.name.Substring(0, ab.name.Length - 3);
            mABNavDictTmp.Add(id, ab);
        }

        /// <summary>
        /// Loads NavMeshData from a nav bundle and adds it to the global NavMesh. The returned
        /// instance is the handle needed later for NavMesh.RemoveNavMeshData.
        /// </summary>
        public NavMeshDataInstance InstantiateABNav(string abName, string resName) {
            NavMeshDataInstance item = UnityEngine.AI.NavMesh.AddNavMeshData(mABNavDictTmp[abName].LoadAsset(resName, typeof(NavMeshData)) as NavMeshData);
            return item;
        }

        /// <summary>
        /// The same nav bundle also holds a Sprite, fetched here by name.
        /// </summary>
        public Sprite InstantiateABNavMinMap(string abName, string resName)
        {
            Sprite item = mABNavDictTmp[abName].LoadAsset(resName, typeof(Sprite)) as Sprite;
            return item;
        }

        public void ClearNavTmp()
        {
            foreach (AssetBundle ab in mABNavDictTmp.Values)
            {
                ab.Unload(true);
            }
            mABNavDictTmp.Clear();
        }

        public void LoadABZone(string filePath, string resName, ulong offset) {
            // Opens the bundle starting offset bytes into the file; the CRC argument of 0 means no
            // CRC check.
            AssetBundle ab = AssetBundle.LoadFromFile(Application.persistentDataPath + "/AssetBundles/" + filePath, 0, offset);
            if (ab == null)
				return;
            // isStatic is set on the loaded prefab asset before instantiating, so the clone copies
            // the flag on every transform. If resName is not in the bundle, zone is null and
            // GetComponentsInChildren throws.
            GameObject zone = ab.LoadAsset(resName, typeof(GameObject)) as GameObject;
            Transform[] ts = zone.GetComponentsInChildren<Transform>();
            foreach (Transform t in ts) t.gameObject.isStatic = true;

            GameObject go = UnityEngine.Object.Instantiate(zone);
			// Every zone instance gets this same name, so a lookup by name finds whichever one
			// Unity returns first.
			go.name = "Z000";
            // Unload(false) frees the bundle but keeps already loaded assets, so the instance
            // keeps its meshes and materials.
            ab.Unload(false);
		}

		//SkyBox Tmp
		public void LoadABSkyBoxTmp(string filePath)
		{
			AssetBundle ab = AssetBundle.LoadFromFile(Application.persistentDataPath + "/AssetBundles/" + filePath);
            if (ab == null)
				return;
            string id = ab.name.Substring(0, ab.name.Length - 3);
            mABSkyBoxDictTmp.Add(id, ab);
		}

        public void InstantiateABSkyBoxTmp(string abName, string resName)
		{
            // Sets the scene-wide skybox. ClearSkyBoxTmp later unloads the bundle with
            // Unload(true), which destroys this material.
            RenderSettings.skybox = mABSkyBoxDictTmp[abName].LoadAsset(resName, typeof(Material)) as Material;
		}

		public void ClearSkyBoxTmp()
		{
			foreach (AssetBundle ab in mABSkyBoxDictTmp.Values)
			{
				ab.Unload(true);
			}
			mABSkyBoxDictTmp.Clear();
		}

        /// <summary>
        /// Each call creates a new GameObject named "WebViewObject", the exact name WebViewEnd
        /// looks for. Margins and visibility are set before the URL is loaded.
        /// </summary>
        public void WebViewStart(string url, int left, int top, int right, int bottom) {
            GameObject item = new GameObject("WebViewObject");
            WebViewObject webViewObject = item.AddComponent<WebViewObject>();
            webViewObject.Init(
                (msg) => {
                },
                false,
                "",
                (msg) => {
                },
                null,
                (msg) => {
                    // This callback runs a script in the page that passes "ua=" plus
                    // navigator.userAgent to Unity.call.
                    webViewObject.EvaluateJS("Unity.call('ua=' + navigator.userAgent)");
                },
                true,
                (msg) => {
                },
                (msg) => {
                }
                );
            webViewObject.SetMargins(left, top, right, bottom, false);
            webViewObject.SetVisibility(true);
            webViewObject.LoadURL(url);
        }

        /// <summary>
        /// GameObject.Find only sees active objects and returns one match; Destroy takes effect at
        /// the end of the frame.
        /// </summary>
        public void WebViewEnd() {
            GameObject item = GameObject.Find("WebViewObject");
            if (item != null) {
                GameObject.Destroy(item);
            }
        }

        /// <summary>
        /// Instantiates the skeleton prefab, then merges the skinned meshes of four required and up
        /// to six optional part prefabs into one renderer with one packed texture. That renderer
        /// sits on a child named "Body". An empty string skips an optional part. A wing, if named,
        /// stays as separate renderers rebound to the skeleton's bones.
        /// </summary>
        public GameObject CreatePlayerModel(string abName, string skeleton, string head, string face, string body, string foot, string cape, string weapon, string wing, string faceMask, string breastMask, string shoulderMask, string stomachMask) {
            GameObject player = InstantiateABGameObjectCom(abName, skeleton);
            List<Transform> partPlayers = new List<Transform>();
            // Includes inactive children, so bones on disabled objects can still be matched by
            // name.
            partPlayers.AddRange(player.GetComponentsInChildren<Transform>(true));

            // Ten slots: four fixed parts plus up to six optional ones.
            SkinnedMeshRenderer[][] meshParts = new SkinnedMeshRenderer[10][];
            GameObject[] goParts = new GameObject[10];
            int partCnt = 4;
            // These are prefab assets, not instances; only their renderers' meshes, materials and
            // bone names are read.
            goParts[0] = GetABGameObjectCom(abName, head);
            meshParts[0] = goParts[0].GetComponentsInChildren<SkinnedMeshRenderer>();
            goParts[1] = GetABGameObjectCom(abName, face);
            meshParts[1] = goParts[1].GetComponentsInChildren<SkinnedMeshRenderer>();
            goParts[2] = GetABGameObjectCom(abName, body);
            meshParts[2] = goParts[2].GetComponentsInChildren<SkinnedMeshRenderer>();
            goParts[3] = GetABGameObjectCom(abName, foot);
            meshParts[3] = goParts[3].GetComponentsInChildren<SkinnedMeshRenderer>();
            // partCnt starts at 4 and grows by one for each non-empty optional name, so the used
            // slots stay packed with no gaps.
            if (cape.Length > 0)
            {
                goParts[partCnt] = GetABGameObjectCom(abName, cape);
                meshParts[partCnt] = goParts[partCnt].GetComponentsInChildren<SkinnedMeshRenderer>();
                partCnt++;
            }
            if (weapon.Length > 0)
            {
                goParts[partCnt] = GetABGameObjectCom(abName, weapon);
                meshParts[partCnt] = goParts[partCnt].GetComponentsInChildren<SkinnedMeshRenderer>();
                partCnt++;
            }
            if (faceMask.Length > 0) {
                goParts[partCnt] = GetABGameObjectCom(abName, faceMask);
                meshParts[partCnt] = goParts[partCnt].GetComponentsInChildren<SkinnedMeshRenderer>();
                partCnt++;
            }
            if (breastMask.Length > 0) {
                goParts[partCnt] = GetABGameObjectCom(abName, breastMask);
                meshParts[partCnt] = goParts[partCnt].GetComponentsInChildren<SkinnedMeshRenderer>();
                partCnt++;
            }
            if (shoulderMask.Length > 0) {
                goParts[partCnt] = GetABGameObjectCom(abName, shoulderMask);
                meshParts[partCnt] = goParts[partCnt].GetComponentsInChildren<SkinnedMeshRenderer>();
                partCnt++;
            }
            if (stomachMask.Length > 0) {
                goParts[partCnt] = GetABGameObjectCom(abName, stomachMask);
                meshParts[partCnt] = goParts[partCnt].GetComponentsInChildren<SkinnedMeshRenderer>();
                partCnt++;
            }

            List<Material> materials = new List<Material>();
            List<CombineInstance> combine = new List<CombineInstance>();
            List<Transform> combineBones = new List<Transform>();
            List<Vector2[]> packUVs = null;
            Material material = null;
            Texture2D mainTex = null;
            for (int i = 0; i < partCnt; i++)
            {
                for (int k = 0; k < meshParts[i].Length; k++)
                {
                    SkinnedMeshRenderer smr = meshParts[i][k];
                    // Materials and combine entries are appended side by side. The UV loop below
                    // uses uvs[i] for combine[i], which only lines up when each renderer has one
                    // material per sub-mesh.
                    materials.AddRange(smr.sharedMaterials);
                    for (int j = 0; j < smr.sharedMesh.subMeshCount; j++)
                    {
                        CombineInstance ci = new CombineInstance();
                        // Each further sub-mesh gets its own copy of the mesh, so that its uv
                        // can take its own atlas rect.
                        ci.mesh = j == 0 ? smr.sharedMesh : UnityEngine.Object.Instantiate(smr.sharedMesh);
                        ci.subMeshIndex = j;
                        combine.Add(ci);
                    }
                    // Each bone is mapped by name to the first skeleton transform with that name;
                    // a bone with no match is left out, which shortens the list.
                    for (int j = 0; j < smr.bones.Length; j++)
                    {
                        for (int m = 0; m < partPlayers.Count; m++)
                        {
                            if (smr.bones[j].name.Equals(partPlayers[m].name))
                            {
                                combineBones.Add(partPlayers[m]);
                                break;
                            }
                        }
                    }
                }
            }
            // Shader.Find returns null if this shader is not included in the build.
            material = new Material(Shader.Find("Legacy Shaders/Transparent/Cutout/Diffuse"));
            packUVs = new List<Vector2[]>();
            List<Texture2D> packTexture = new List<Texture2D>();
            for (int i = 0; i < materials.Count; i++)
            {
                packTexture.Add(materials[i].GetTexture("_MainTex") as Texture2D);
            }
            // PackTextures may shrink the atlas to fit. It returns rects in 0..1 UV space, in the
            // same order as packTexture. Every material needs a readable _MainTex Texture2D.
            mainTex = new Texture2D(2048, 2048, TextureFormat.RGBA4444, true);
            Rect[] uvs = mainTex.PackTextures(packTexture.ToArray(), 0);
            material.mainTexture = mainTex;
            for (int i = 0; i < combine.Count; i++)
            {
                Vector2[] originalUVs = combine[i].mesh.uv;
                Vector2[] modifyUVs = new Vector2[originalUVs.Length];
                for (int j = 0; j < originalUVs.Length; j++)
                {
                    // Maps each UV into the part's atlas rect. With rect x=0.25, y=0, width=0.25,
                    // height=0.5, UV (0.5, 0.5) becomes (0.375, 0.25).
                    modifyUVs[j] = new Vector2((originalUVs[j].x * uvs[i].width) + uvs[i].x, (originalUVs[j].y * uvs[i].height) + uvs[i].y);
                }
                // The original UVs are kept so they can be restored after combining.
                packUVs.Add(combine[i].mesh.uv);
                combine[i].mesh.uv = modifyUVs;
            }
            GameObject avatar = new GameObject("Body");
            avatar.name = "Body";
            avatar.transform.SetParent(player.transform);
            SkinnedMeshRenderer avatarRender = avatar.AddComponent<SkinnedMeshRenderer>();
            avatarRender.sharedMesh = new Mesh();
            // mergeSubMeshes true gives one sub-mesh for the single material; useMatrices false
            // leaves vertices as stored in each mesh.
            avatarRender.sharedMesh.CombineMeshes(combine.ToArray(), true, false);
            avatarRender.sharedMaterial = material;
            avatarRender.bones = combineBones.ToArray();
            // Restores the old UVs. The first entry for each renderer is the prefab's shared mesh
            // and would otherwise keep atlas UVs in the loaded asset.
            for (int i = 0; i < combine.Count; i++)
            {
                combine[i].mesh.uv = packUVs[i];
            }
            // Without a wing the player is complete here.
            if (wing.Length == 0)
                return player;
            // Instantiated rather than only loaded, because its "Wing" child is moved onto the
            // player and kept.
            GameObject wingGo = InstantiateABGameObjectCom(abName, wing);
            // Find returns null if there is no direct child named "Wing".
            Transform wingTran = wingGo.transform.Find("Wing");
            wingTran.SetParent(player.transform);
            foreach (SkinnedMeshRenderer s in wingTran.GetComponentsInChildren<SkinnedMeshRenderer>())
            {
                List<Transform> bones = new List<Transform>();
                for (int j = 0; j < s.bones.Length; j++)
                {
                    for (int m = 0; m < partPlayers.Count; m++)
                    {
                        if (s.bones[j].name.Equals(partPlayers[m].name))
                        {
                            bones.Add(partPlayers[m]);
                            break;
                        }
                    }
                }
                // Swaps the wing's bones for the matching skeleton transforms so it follows the
                // player's animation.
                s.bones = bones.ToArray();
            }
            // Destroys the rest of the wing instance at once; the Wing child survives because it
            // was already reparented.
            UnityEngine.Object.DestroyImmediate(wingGo);
            return player;
        }

        /// <summary>
        /// Same mesh merging as CreatePlayerModel, but with a fixed head and body and the renderer
        /// added to the monster root itself. Names come from id padded to three digits: id 7 gives
        /// "007base", "M007001001" and "M007002001".
        /// </summary>
        public GameObject CreateMonsterModel(string abName, int id) {
            GameObject monster = InstantiateABGameObjectCom(abName, string.Format("{0:D3}base", id));
            string bodyFile, headFile;
            headFile = string.Format("M{0:D3}" + "001001", id);
            bodyFile = string.Format("M{0:D3}" + "002001", id);
            SkinnedMeshRenderer[][] meshParts = new SkinnedMeshRenderer[2][];
            GameObject[] goParts = new GameObject[2];
            goParts[0] = GetABGameObjectCom(abName, headFile);
            meshParts[0] = goParts[0].GetComponentsInChildren<SkinnedMeshRenderer>();
            goParts[1] = GetABGameObjectCom(abName, bodyFile);
            meshParts[1] = goParts[1].GetComponentsInChildren<SkinnedMeshRenderer>();

            List<Transform> partPlayers = new List<Transform>();
            partPlayers.AddRange(monster.GetComponentsInChildren<Transform>(true));

            List<Material> materials = new List<Material>();
            List<CombineInstance> combine = new List<CombineInstance>();
            List<Transform> combineBones = new List<Transform>();
            List<Vector2[]> packUVs = null;
            Material material = null;
            Texture2D mainTex = null;
            for (int i = 0; i < 2; i++)
            {
                for (int k = 0; k < meshParts[i].Length; k++)
                {
                    SkinnedMeshRenderer smr = meshParts[i][k];
                    materials.AddRange(smr.sharedMaterials);
                    for (int j = 0; j < smr.sharedMesh.subMeshCount; j++)
                    {
                        CombineInstance ci = new CombineInstance();
                        ci.mesh = j == 0 ? smr.sharedMesh : UnityEngine.Object.Instantiate(smr.sharedMesh);
                        ci.subMeshIndex = j;
                        combine.Add(ci);
                    }
                    for (int j = 0; j < smr.bones.Length; j++)
                    {
                        for (int m = 0; m < partPlayers.Count; m++)
                        {
                            if (smr.bones[j].name.Equals(partPlayers[m].name))
                            {
                                combineBones.Add(partPlayers[m]);
                                break;
                            }
                        }
                    }
                }
            }
            // Uses a different shader and a smaller 1024 atlas than the player model.
            material = new Material(Shader.Find("Mobile/Diffuse"));
            packUVs = new List<Vector2[]>();
            List<Texture2D> packTexture = new List<Texture2D>();
            for (int i = 0; i < materials.Count; i++)
            {
                packTexture.Add(materials[i].GetTexture("_MainTex") as Texture2D);
            }
            mainTex = new Texture2D(1024, 1024, TextureFormat.RGBA4444, true);
            Rect[] uvs = mainTex.PackTextures(packTexture.ToArray(), 0);
            material.mainTexture = mainTex;
            for (int i = 0; i < combine.Count; i++)
            {
                Vector2[] originalUVs = combine[i].mesh.uv;
                Vector2[] modifyUVs = new Vector2[originalUVs.Length];
                for (int j = 0; j < originalUVs.Length; j++)
                {
                    modifyUVs[j] = new Vector2((originalUVs[j].x * uvs[i].width) + uvs[i].x, (originalUVs[j].y * uvs[i].height) + uvs[i].y);
                }
                packUVs.Add(combine[i].mesh.uv);
                combine[i].mesh.uv = modifyUVs;
            }
            SkinnedMeshRenderer avatarRender = monster.AddComponent<SkinnedMeshRenderer>();
            avatarRender.sharedMesh = new Mesh();
            avatarRender.sharedMesh.CombineMeshes(combine.ToArray(), true, false);
            avatarRender.sharedMaterial = material;
            avatarRender.bones = combineBones.ToArray();
            for (int i = 0; i < combine.Count; i++)
            {
                combine[i].mesh.uv = packUVs[i];
            }
            return monster;
        }

        /// <summary>
        /// Only instantiates a prefab from the Com group; an empty abName searches all Com bundles.
        /// </summary>
        public GameObject CreateComModel(string abName, string skeleton) {
            GameObject com = InstantiateABGameObjectCom(abName, skeleton);
            return com;
        }

        /// <summary>
        /// Keeps endPos x and z and tries heights from -196 up to 200 in steps of 4, 100 tries in
        /// all. Returns the first height for which CalculatePath succeeds from startPos, or -1000,
        /// outside that range, when none does.
        /// </summary>
        public int CheckNavAutoRun(Vector3 startPos, Vector3 endPos) {
            int offsetY = -200;
            NavMeshPath path = new NavMeshPath();
            do {
                // Incremented before the first test, so -200 itself is never tried.
                offsetY += 4;
                endPos.y = offsetY;
                if (UnityEngine.AI.NavMesh.CalculatePath(startPos, endPos, UnityEngine.AI.NavMesh.AllAreas, path)) {
                    return offsetY;
                }
            } while (offsetY < 200);
            return -1000;
        }

	}

}
