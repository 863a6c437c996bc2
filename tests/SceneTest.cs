/*
 * Base for every scene test: it clears the singletons MyFunction and the network, event and Lua
 * managers rely on, points persistentDataPath at a new temporary folder holding an empty
 * AssetBundles subfolder, and clears the Android call log. Dispose ends the scene and deletes the
 * folder. Helpers advance frames, write zipped bundles into AssetBundles and create child objects.
 * Test parallelization is switched off for the whole assembly, since all tests share these static
 * singletons, the scene, and in the hotfix tests the process-wide HTTP proxy.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using MyBaseDll;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Each test starts with an empty scene, new singletons and an empty data folder.
/// </summary>
public abstract class SceneTest : IDisposable
{
    protected readonly string mData = Directory.CreateTempSubdirectory().FullName;

    protected SceneTest()
    {
        // Each listed type keeps its instance in a private static _mInstance; setting it to null
        // makes the next Instance call create a new one.
        foreach (Type t in new[] { typeof(MyFunction), typeof(EventDispatcher), typeof(NetBase), typeof(NetMessageData), typeof(XluaManager) })
            t.GetField("_mInstance", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
        AndroidJavaObject.Calls.Clear();
        // Set before any test code runs, so each singleton created later works in this test's
        // folder.
        Application.persistentDataPath = mData;
        Directory.CreateDirectory(Path.Combine(mData, "AssetBundles"));
    }

    public virtual void Dispose()
    {
        Player.EndScene();
        Directory.Delete(mData, true);
    }

    protected static void Frames(int count, float deltaTime = 0.1f)
    {
        // Each frame advances by deltaTime, 0.1 s by default, so Frames(4) is 0.4 s of game time.
        for (int i = 0; i < count; i++)
            Player.Frame(deltaTime);
    }

    /// <summary>
    /// A bundle in the stand-in's format: its name, then each asset's name and text.
    /// </summary>
    protected static byte[] BundleBytes(string name, params string[] assets)
    {
        // The archive is left open on dispose, so the stream can still be read after the using
        // block.
        MemoryStream m = new MemoryStream();
        using (ZipArchive zip = new ZipArchive(m, ZipArchiveMode.Create, true))
        {
            // The archive comment holds the bundle name that lookups use, which is separate from
            // the file name on disk.
            zip.Comment = name;
            for (int i = 0; i < assets.Length; i += 2)
            {
                using StreamWriter w = new StreamWriter(zip.CreateEntry(assets[i]).Open());
                w.Write(assets[i + 1]);
            }
        }
        // Read after the archive is disposed, because the zip's directory is written on dispose.
        return m.ToArray();
    }

    protected void Bundle(string file, string name, params string[] assets)
    {
        File.WriteAllBytes(InBundles(file), BundleBytes(name, assets));
    }

    protected string InBundles(string file)
    {
        return Path.Combine(mData, "AssetBundles", file);
    }

    protected static GameObject Child(string name, GameObject parent)
    {
        GameObject go = new GameObject(name);
        // Parenting happens after creation, so the child keeps its default local transform.
        go.transform.SetParent(parent.transform);
        return go;
    }
}
