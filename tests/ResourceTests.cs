/*
 * Checks MyFunction's bundle sets: loading by file id, looking assets up by bundle name and asset
 * name, clearing the tmp sets while keeping the com sets, and the special readers for Lua, XLM,
 * zone and nav bundles. The model tests build skinned parts from JSON prefabs and inspect the
 * merged mesh, its atlas material and its bone bindings. Bundles are written with SceneTest.Bundle
 * under a file id and opened through that id, while lookups use the bundle's own name without
 * ".ab".
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MyBaseDll;
using UnityEngine;
using Xunit;

public class ResourceTests : SceneTest
{
    private MyFunction mFunction { get { return MyFunction.Instance; } }

    /// <summary>
    /// A prefab with a bone child and a skinned Mesh child; the Mesh has one UV at (0.5, 0.5),
    /// bound to that bone, with subMeshes materials whose main texture is tex by tex.
    /// </summary>
    private static string Part(string bone, int tex, int subMeshes = 1)
    {
        string material = "{\"name\":\"m\",\"mainTex\":[" + tex + "," + tex + "]}";
        return "{\"children\":[{\"name\":\"" + bone + "\"},{\"name\":\"Mesh\",\"skin\":{\"uv\":[0.5,0.5],\"subMeshCount\":" + subMeshes + ",\"bones\":[\"" + bone + "\"],\"materials\":[" + string.Join(",", Enumerable.Repeat(material, subMeshes)) + "]}}]}";
    }

    /// <summary>
    /// Loads one bundle into every set, so that each lookup and the tmp/com split can be tested.
    /// </summary>
    private void LoadEverySet()
    {
        Bundle("go_tmp", "tmpgo.ab", "Box", "{}");
        Bundle("go_com1", "comgo.ab", "Tree", "{}");
        Bundle("go_com2", "comgo2.ab", "Rock", "{}");
        Bundle("snd_com", "comsnd.ab", "Hit", "");
        Bundle("snd_tmp", "tmpsnd.ab", "Step", "");
        Bundle("atlas", "com_atlas.ab", "HurtNumAtlas", "{\"sprites\":[\"n1\"]}");
        Bundle("spr_com", "comspr.ab", "Icon", "");
        Bundle("spr_tmp", "tmpspr.ab", "Bg", "");
        Bundle("dat", "data.ab", "Items", "x=1");
        // The nav bundle's area covers x and z 1000 to 1010 at height 5, and the bundle also
        // carries a minimap asset.
        Bundle("nav", "nav01.ab", "Nav", "{\"areas\":[[1000,1000,1010,1010,5]]}", "Map", "");
        Bundle("sky", "sky01.ab", "Sky", "");
        mFunction.LoadABGameObjectTmp("go_tmp");
        mFunction.LoadABGameObjectCom("go_com1");
        mFunction.LoadABGameObjectCom("go_com2");
        mFunction.LoadABAudioCom("snd_com");
        mFunction.LoadABAudioTmp("snd_tmp");
        mFunction.LoadABAtlas("atlas");
        mFunction.LoadABSpriteCom("spr_com");
        mFunction.LoadABSpriteTmp("spr_tmp");
        mFunction.LoadABDAT("dat");
        mFunction.LoadABNavTmp("nav");
        mFunction.LoadABSkyBoxTmp("sky");
    }

    [Fact]
    public void BundleSets_LoadByIdAndLookUp()
    {
        LoadEverySet();
        // An unknown file id loads without throwing; only a later lookup by that name fails.
        mFunction.LoadABGameObjectCom("missing");

        GameObject box = mFunction.InstantiateABGameObjectTmp("tmpgo", "Box");
        Assert.Same(box, GameObject.Find("Box(Clone)"));
        GameObject tree = mFunction.InstantiateABGameObjectCom("comgo", "Tree");
        Assert.Same(tree, GameObject.Find("Tree(Clone)"));
        Assert.Equal("Rock", mFunction.GetABGameObjectCom("", "Rock").name);
        Assert.Equal("Rock(Clone)", mFunction.InstantiateABGameObjectCom("", "Rock").name);
        // An asset missing from a known set gives null, while an unknown bundle name throws, as
        // the last assertion shows.
        Assert.Null(mFunction.InstantiateABGameObjectCom("", "None"));
        Assert.Equal("Hit", mFunction.InstantiateABAudioCom("comsnd", "Hit").name);
        Assert.Equal("Step", mFunction.InstantiateABAudioTmp("tmpsnd", "Step").name);
        Assert.Equal("n1", mFunction.InstantiateABAtlasSprite("com_atlas", "HurtNumAtlas", "n1").name);
        Assert.Null(mFunction.InstantiateABAtlasSprite("com_atlas", "HurtNumAtlas", "n2"));
        Assert.Equal("Icon", mFunction.InstantiateABSpriteCom("comspr", "Icon").name);
        Assert.Equal("Bg", mFunction.InstantiateABSpriteTmp("tmpspr", "Bg").name);
        Assert.Equal("x=1", mFunction.InstantiateABDAT("data", "Items").text);
        mFunction.InstantiateABNav("nav01", "Nav");
        // Both points lie in the area at height 5, and the expected result is 4.
        Assert.Equal(4, mFunction.CheckNavAutoRun(new Vector3(1001, 5, 1001), new Vector3(1009, 0, 1009)));
        Assert.Equal("Map", mFunction.InstantiateABNavMinMap("nav01", "Map").name);
        mFunction.InstantiateABSkyBoxTmp("sky01", "Sky");
        Assert.Equal("Sky", RenderSettings.skybox.name);
        Assert.Throws<KeyNotFoundException>(() => mFunction.GetABGameObjectCom("missing", "Tree"));
    }

    [Fact]
    public void ClearTmpRes_UnloadsTheTmpSetsAndKeepsTheComSets()
    {
        LoadEverySet();
        GameObject tree = mFunction.InstantiateABGameObjectCom("comgo", "Tree");
        Sprite tmpSprite = mFunction.InstantiateABSpriteTmp("tmpspr", "Bg");
        mFunction.InstantiateABSkyBoxTmp("sky01", "Sky");

        // Tmp objects already handed out are destroyed along with their sets, while com instances
        // such as tree survive.
        mFunction.ClearTmpRes();

        Assert.True(tmpSprite == null);
        Assert.True(RenderSettings.skybox == null);
        Assert.Throws<KeyNotFoundException>(() => mFunction.InstantiateABGameObjectTmp("tmpgo", "Box"));
        Assert.Throws<KeyNotFoundException>(() => mFunction.InstantiateABAudioTmp("tmpsnd", "Step"));
        Assert.Throws<KeyNotFoundException>(() => mFunction.InstantiateABSpriteTmp("tmpspr", "Bg"));
        Assert.Throws<KeyNotFoundException>(() => mFunction.InstantiateABDAT("data", "Items"));
        Assert.Throws<KeyNotFoundException>(() => mFunction.InstantiateABNavMinMap("nav01", "Map"));
        Assert.Throws<KeyNotFoundException>(() => mFunction.InstantiateABSkyBoxTmp("sky01", "Sky"));
        Assert.False(tree == null);
        Assert.NotNull(mFunction.GetABGameObjectCom("comgo", "Tree"));
        Assert.NotNull(mFunction.InstantiateABAudioCom("comsnd", "Hit"));
        Assert.NotNull(mFunction.InstantiateABSpriteCom("comspr", "Icon"));
        Assert.NotNull(mFunction.InstantiateABAtlasSprite("com_atlas", "HurtNumAtlas", "n1"));
    }

    [Fact]
    public void LuaAndXlmBundles_DropTheHeaderBytesAt36()
    {
        List<byte> bundle = BundleBytes("lua.ab", "main", "print('hi')").ToList();
        List<byte> one = new List<byte>(bundle);
        // One inserted byte at offset 36; the second copy inserts two, and both must still load to
        // the same script.
        one.Insert(36, 67);
        File.WriteAllBytes(InBundles("lua_one"), one.ToArray());
        List<byte> two = new List<byte>(bundle);
        two.InsertRange(36, new byte[] { 1, 2 });
        File.WriteAllBytes(InBundles("lua_two"), two.ToArray());
        string script = "main";

        AssetBundle lua = mFunction.LoadABLua("lua_one");
        // GetLuaFile is given the script name by ref and returns the asset's raw UTF-8 bytes.
        Assert.Equal(Encoding.UTF8.GetBytes("print('hi')"), mFunction.GetLuaFile(ref script));
        mFunction.ClearABLua();
        // ClearABLua unloads the bundle, so the handle compares equal to null under Unity's rules.
        Assert.True(lua == null);
        mFunction.LoadABLua("lua_two");
        Assert.Equal(Encoding.UTF8.GetBytes("print('hi')"), mFunction.GetLuaFile(ref script));

        // The two-byte file is read again as an XLM bundle and found by the bundle name lua.
        mFunction.LoadABXLM("lua_two");
        Assert.Equal("print('hi')", mFunction.InstantiateABXLM("lua", "main").text);
    }

    [Fact]
    public void LoadABZone_InstantiatesAStaticZ000FromTheOffset()
    {
        byte[] zone = BundleBytes("zone.ab", "Zone", "{\"children\":[{\"name\":\"Tree\",\"children\":[{\"name\":\"Leaf\"}]}]}");
        // The bundle starts after 100 zero bytes, and LoadABZone is given that offset.
        File.WriteAllBytes(InBundles("zone_pack"), new byte[100].Concat(zone).ToArray());

        mFunction.LoadABZone("zone_pack", "Zone", 100);

        Transform[] all = GameObject.Find("Z000").GetComponentsInChildren<Transform>();
        // The instantiated root is named Z000 rather than Zone(Clone), and every level of its
        // hierarchy is marked static.
        Assert.Equal(new[] { "Z000", "Tree", "Leaf" }, all.Select(t => t.name));
        Assert.All(all, t => Assert.True(t.gameObject.isStatic));
    }

    [Fact]
    public void CreatePlayerModel_CombinesThePartsOnOneAtlasAndBindsTheWing()
    {
        Bundle("model", "model.ab",
            "skel", "{\"children\":[{\"name\":\"Root\",\"children\":[{\"name\":\"Spine\"},{\"name\":\"Head\"}]}]}",
            "head", Part("Head", 256), "face", Part("Head", 256), "body", Part("Spine", 256), "foot", Part("Root", 256),
            "cape", Part("Spine", 256, 2), "mask", Part("Head", 256),
            "wing", "{\"children\":[{\"name\":\"Spine\"},{\"name\":\"Wing\",\"skin\":{\"uv\":[0,0],\"bones\":[\"Spine\"],\"materials\":[]}}]}");
        mFunction.LoadABGameObjectCom("model");

        // Head, face, body, foot, cape and mask are given; all of them share the single Body
        // renderer checked below.
        GameObject player = mFunction.CreatePlayerModel("model", "skel", "head", "face", "body", "foot", "cape", "", "wing", "mask", "", "", "");

        SkinnedMeshRenderer body = player.transform.Find("Body").GetComponent<SkinnedMeshRenderer>();
        Material material = Assert.Single(body.sharedMaterials);
        Assert.Equal("Legacy Shaders/Transparent/Cutout/Diffuse", material.shader.name);
        // The parts' 256-pixel textures are packed into a 2048 atlas, eight cells per row with
        // cell width 256/2048 = 0.125.
        Assert.Equal(2048, material.mainTexture.width);
        Vector2[] uv = body.sharedMesh.uv;
        Assert.Equal(7, uv.Length);
        for (int i = 0; i < uv.Length; i++)
        {
            // Each source UV of 0.5 lands in the middle of its cell: cell i gives 0.125 * i + 0.5
            // * 0.125, so 0.0625, 0.1875 and so on, all in the first row.
            Assert.Equal(0.0625f + 0.125f * i, uv[i].x, 4);
            Assert.Equal(0.0625f, uv[i].y, 4);
        }
        // The prefabs in the bundle keep their UV of 0.5, so merging works on copies, including
        // the cape's two-material part.
        Assert.All(new[] { "head", "cape" }, part => Assert.Equal(0.5f, mFunction.GetABGameObjectCom("model", part).GetComponentsInChildren<SkinnedMeshRenderer>()[0].sharedMesh.uv[0].x));
        Transform spine = player.transform.Find("Root/Spine");
        Transform head = player.transform.Find("Root/Head");
        // Bones are mapped by name onto the new skeleton, in the order the parts' bones are
        // merged.
        Assert.Equal(new[] { head, head, spine, player.transform.Find("Root"), spine, head }, body.bones);
        Assert.Same(spine, player.transform.Find("Wing").GetComponent<SkinnedMeshRenderer>().bones.Single());
        // The wing's renderer is moved onto the player and the wing copy is left out of the scene.
        Assert.Null(GameObject.Find("wing(Clone)"));
    }

    [Fact]
    public void CreateMonsterModel_BuildsFromTheIdsParts_AndCreateComModelCopies()
    {
        // The monster's parts are named from the id: 007base for the skeleton, and the M007… names
        // for the parts.
        Bundle("mob", "mob.ab", "007base", "{\"children\":[{\"name\":\"Root\"}]}", "M007001001", Part("Root", 128), "M007002001", Part("Root", 128));
        mFunction.LoadABGameObjectCom("mob");

        GameObject monster = mFunction.CreateMonsterModel("mob", 7);

        SkinnedMeshRenderer skin = monster.GetComponent<SkinnedMeshRenderer>();
        Assert.Equal("Mobile/Diffuse", skin.sharedMaterial.shader.name);
        // Two 128-pixel parts go into a 1024 atlas, with one UV each.
        Assert.Equal(1024, skin.sharedMaterial.mainTexture.width);
        Assert.Equal(2, skin.sharedMesh.uv.Length);
        Assert.All(skin.bones, b => Assert.Same(monster.transform.Find("Root"), b));
        Assert.Same(monster, GameObject.Find("007base(Clone)"));
        // CreateComModel only instantiates the named prefab, so the copy has no merged skin.
        GameObject copy = mFunction.CreateComModel("mob", "007base");
        Assert.Equal("007base(Clone)", copy.name);
        Assert.Null(copy.GetComponent<SkinnedMeshRenderer>());
    }

    [Fact]
    public void CheckNavAutoRun_FindsTheEndHeightOrGivesMinus1000()
    {
        Bundle("nav", "nav02.ab", "Nav", "{\"areas\":[[-50,-50,-40,-40,37.3]]}");
        mFunction.LoadABNavTmp("nav");
        mFunction.InstantiateABNav("nav02", "Nav");
        Vector3 start = new Vector3(-45, 37.3f, -45);

        // The start sits inside the area, whose height is 37.3, and the expected answer is 36; a
        // point outside every area gives -1000.
        Assert.Equal(36, mFunction.CheckNavAutoRun(start, new Vector3(-42, 0, -42)));
        Assert.Equal(-1000, mFunction.CheckNavAutoRun(start, new Vector3(500, 0, 500)));
    }

    [Fact]
    public void SceneIndexes_CycleAndKeepTheDownIndex()
    {
        // Each call moves to the other of two indexes, starting at 1.
        Assert.Equal(new[] { 1, 2, 1, 2 }, Enumerable.Range(0, 4).Select(i => mFunction.GetResSceneIndex()));
        mFunction.SetDownResSceneIndex(5);
        // The down index is kept separately and is not changed by the cycling.
        Assert.Equal(5, mFunction.GetDownResSceneIndex());
    }

    [Fact]
    public void WebView_StartsLoadedWithTheMarginsAndEnds()
    {
        // WebViewEnd with no view open must not fail.
        mFunction.WebViewEnd();
        mFunction.WebViewStart("http://page.example/", 10, 20, 30, 40);

        WebViewObject view = GameObject.Find("WebViewObject").GetComponent<WebViewObject>();
        Assert.Equal(new[] { 10, 20, 30, 40 }, view.Margins);
        Assert.True(view.Visibility);
        Assert.Equal("http://page.example/", view.Url);
        // The view evaluates one script after loading, which reports the user agent back through
        // Unity.call.
        Assert.Equal("Unity.call('ua=' + navigator.userAgent)", Assert.Single(view.EvaluatedJS));

        mFunction.WebViewEnd();
        // The view is destroyed at the end of the frame, so one frame must pass before it compares
        // equal to null.
        Frames(1);
        Assert.True(view == null);
    }
}
