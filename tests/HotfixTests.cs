/*
 * Drives the launch, zone and APK update flows of the launch view against a local HTTP server that
 * serves files from a temporary site folder. Each test lays out the server's files with Serve,
 * starts a check on the view, pumps it with Run and then inspects the view's flags, the loading UI
 * and the files written under AssetBundles. Ver builds the version JSON for both the server copy
 * and the local copy, and several tests require the saved version file to match the server's text
 * exactly. SceneTest supplies the fresh data folder and singletons.
 */
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using MyBaseDll;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class HotfixTests : SceneTest
{
    /// <summary>
    /// Server-side folder for the common update set; zone files and the APK are served from sibling
    /// folders under the same root.
    /// </summary>
    private const string Com = "12sky2_android/hotfix/com_2/";
    /// <summary>
    /// Root the server serves from; Serve writes relative paths under it.
    /// </summary>
    private readonly string mSite = Directory.CreateTempSubdirectory().FullName;
    private readonly WebApplication mServer;
    private readonly LaunchView mView;

    public HotfixTests()
    {
        // Port 0 lets the system pick a free port, and the chosen address is read back from Urls
        // on the next line.
        mServer = HotfixServer.Start(mSite, 0);
        // Every HttpClient in the process is sent through this server as a proxy, so the client's
        // requests for these paths are answered from mSite whatever host they name; it must be set
        // before the scene is built.
        HttpClient.DefaultProxy = new WebProxy(mServer.Urls.First());
        // The view is built after the server and proxy are in place, and on the data folder
        // SceneTest has already set up.
        mView = Program.BuildScene(mData);
    }

    public override void Dispose()
    {
        // Stops the server before its folder is deleted; the unreachable-server case has already
        // stopped it, and this call runs again.
        mServer.StopAsync().Wait();
        Directory.Delete(mSite, true);
        base.Dispose();
    }

    /// <summary>
    /// Takes path/content pairs, so the argument count must be even or files[i + 1] runs past the
    /// end.
    /// </summary>
    private void Serve(params string[] files)
    {
        for (int i = 0; i < files.Length; i += 2)
        {
            string path = Path.Combine(mSite, files[i]);
            // Creates missing folders, which allows deep paths such as the zone and APK folders.
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, files[i + 1]);
        }
    }

    /// <summary>
    /// Serializes to {"ver":…,"item":[{"name":…,"ver":…}]}, with the properties in declaration
    /// order, so equal inputs always give the same text to compare against.
    /// </summary>
    private static string Ver(int ver, params (string name, int ver)[] items)
    {
        return JsonSerializer.Serialize(new { ver, item = items.Select(i => new { i.name, i.ver }) });
    }

    private void Run()
    {
        Program.RunUntilSettled(mView, 20);
    }

    private bool MsgBoxShown
    {
        // The box object is looked up by name under the loading canvas; only its own active flag
        // is read, not whether its parents are active.
        get { return GameObject.Find("Loading Canvas").transform.Find("MsgBox Image").gameObject.activeSelf; }
    }

    [Fact]
    public void LaunchUpdate_DownloadsEveryListedFileAndWritesTheVersionFile()
    {
        // The same string goes to the server and is compared later, so the client must store the
        // fetched text unchanged.
        string ver = Ver(1, ("a.ab", 1), ("b.ab", 1));
        Serve(Com + "SKY2Z000Ver.json", ver, Com + "a.ab", "A", Com + "b.ab", "B");

        mView.InitLuanch();
        Run();

        Assert.True(mView.mLoaded);
        Assert.Equal("A", File.ReadAllText(InBundles("a.ab")));
        Assert.Equal("B", File.ReadAllText(InBundles("b.ab")));
        Assert.Equal(ver, File.ReadAllText(InBundles("SKY2Z000Ver.json")));
    }

    [Fact]
    public void LaunchUpdate_LaterRunDownloadsRaisedAndNewItemsOnly_AndTheSameVerNothing()
    {
        // Local state at version 1: both items at version 1, with only a.ab on disk.
        File.WriteAllText(InBundles("SKY2Z000Ver.json"), Ver(1, ("a.ab", 1), ("b.ab", 1)));
        File.WriteAllText(InBundles("a.ab"), "A1");
        // Against the local file, a.ab keeps version 1, b.ab rises to 2 and c.ab is new, so two
        // downloads are expected and a.ab keeps its local text A1.
        string ver = Ver(2, ("a.ab", 1), ("b.ab", 2), ("c.ab", 1));
        Serve(Com + "SKY2Z000Ver.json", ver, Com + "a.ab", "A2", Com + "b.ab", "B2", Com + "c.ab", "C2");

        mView.InitLuanch();
        Run();

        Assert.True(mView.mLoaded);
        // The progress label ends at 2/2, the two files chosen above.
        Assert.Equal("正在下载资源2/2", GameObject.Find("Loading Canvas").transform.Find("Load Slider/Progress").GetComponent<Text>().text);
        Assert.Equal("A1", File.ReadAllText(InBundles("a.ab")));
        Assert.Equal("B2", File.ReadAllText(InBundles("b.ab")));
        Assert.Equal("C2", File.ReadAllText(InBundles("c.ab")));
        Assert.Equal(ver, File.ReadAllText(InBundles("SKY2Z000Ver.json")));

        // b.ab is removed while the version file still says 2. The second run sees an equal
        // version and downloads nothing, so b.ab stays missing: the check goes by version numbers,
        // not by which files exist.
        File.Delete(InBundles("b.ab"));
        // The old scene is torn down before another view is built on the same data folder.
        Player.EndScene();
        LaunchView again = Program.BuildScene(mData);
        again.InitLuanch();
        Program.RunUntilSettled(again, 20);
        Assert.True(again.mLoaded);
        Assert.False(File.Exists(InBundles("b.ab")));

        // Version 3 lists only a.ab, now at 2, so only a.ab is fetched and the version file is
        // replaced with the new text.
        ver = Ver(3, ("a.ab", 2));
        Serve(Com + "SKY2Z000Ver.json", ver, Com + "a.ab", "A3");
        Player.EndScene();
        again = Program.BuildScene(mData);
        again.InitLuanch();
        Program.RunUntilSettled(again, 20);
        Assert.True(again.mLoaded);
        Assert.Equal("A3", File.ReadAllText(InBundles("a.ab")));
        Assert.Equal(ver, File.ReadAllText(InBundles("SKY2Z000Ver.json")));
    }

    [Theory]
    [InlineData("missing version file")]
    [InlineData("unreachable server")]
    [InlineData("item outside AssetBundles")]
    public async Task LaunchUpdate_FailureShowsTheMessageBoxAndWritesNoVersionFile(string fault)
    {
        if (fault == "unreachable server")
            await mServer.StopAsync();
        if (fault == "item outside AssetBundles")
            Serve(Com + "SKY2Z000Ver.json", Ver(1, ("../x", 1)), Com + "../x", "X");

        mView.InitLuanch();
        Run();

        Assert.True(MsgBoxShown);
        Assert.False(mView.mLoaded);
        // In every failure case no version file may be written, so the next launch checks again
        // rather than treating the update as done.
        Assert.False(File.Exists(InBundles("SKY2Z000Ver.json")));
        Assert.False(File.Exists(Path.Combine(mData, "x")));
    }

    [Fact]
    public void ZoneUpdate_AsksForTheZoneVersionFileOfTheIndex()
    {
        // Only the zone folder is served; a request for the common set's file would fail and the
        // view would not reach mLoaded.
        Serve("12sky2_android/hotfix/zone/SKY2Z003Ver.json", Ver(1, ("z3.ab", 1)), "12sky2_android/hotfix/zone/z3.ab", "Z3");

        // Index 3 must become the 003 in SKY2Z003Ver.json; the zone version file is stored under
        // that same name.
        MyFunction.Instance.SetDownResSceneIndex(3);
        mView.InitZone();
        Run();

        Assert.True(mView.mLoaded);
        Assert.Equal("Z3", File.ReadAllText(InBundles("z3.ab")));
        Assert.True(File.Exists(InBundles("SKY2Z003Ver.json")));
    }

    [Fact]
    public void ApkUpdate_DownloadsTheApkAndHandsItToAndroidsInstaller()
    {
        // Local version 1 against the server's -1 leads to the APK path instead of an item
        // download; the APK name carries the local version 1.
        File.WriteAllText(InBundles("SKY2Z000Ver.json"), Ver(1));
        Serve(Com + "SKY2Z000Ver.json", Ver(-1), "12sky2_android/apk/sky2_android_1.apk", "APK");

        mView.InitLuanch();
        Run();

        string apk = InBundles("sky2_android_1.apk");
        Assert.Equal("APK", File.ReadAllText(apk));
        string tool = "com.Unity.Tools.UTool.instance()";
        string activity = "com.unity3d.player.UnityPlayer.currentActivity";
        // AndroidJavaObject.Calls logs each Java call in order: the current activity, the tool
        // instance, Init with the activity, then InstallApk with the downloaded file's path.
        Assert.Equal(new[] { activity, tool, tool + ".Init(" + activity + ")", tool + ".InstallApk(" + apk + ")" }, AndroidJavaObject.Calls);
    }

    [Fact]
    public void Retry_HidesTheMessageBoxAndChecksAgain()
    {
        // The listed a.ab is not served yet, so the first check fails and shows the box.
        Serve(Com + "SKY2Z000Ver.json", Ver(1, ("a.ab", 1)));
        mView.InitLuanch();
        Run();
        Assert.True(MsgBoxShown);

        Serve(Com + "a.ab", "A");
        // The box must hide on click itself, before any further pumping, and the repeated check
        // then finds a.ab.
        mView.OnClickReset();
        Assert.False(MsgBoxShown);
        Run();

        Assert.True(mView.mLoaded);
        Assert.Equal("A", File.ReadAllText(InBundles("a.ab")));
    }
}
