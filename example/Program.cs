// The start: Unity's part for the launch scene. It builds the scene's objects, begins the update
// check as the launch view does, runs frames and prints what the player would see.
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Threading;
using MyBaseDll;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// The launch view: LoadScence is where the game would load its next scene.
/// </summary>
public class LaunchView : LoadingViewBase
{
    public bool mLoaded;

    public override void LoadScence()
    {
        mLoaded = true;
    }
}

public static class Program
{
    public static LaunchView BuildScene(string dataPath)
    {
        Application.persistentDataPath = dataPath;
        GameObject canvas = new GameObject("Loading Canvas");
        GameObject slider = new GameObject("Load Slider");
        slider.AddComponent<Slider>();
        slider.transform.SetParent(canvas.transform);
        GameObject progress = new GameObject("Progress");
        progress.AddComponent<Text>();
        progress.transform.SetParent(slider.transform);
        GameObject msgBox = new GameObject("MsgBox Image");
        msgBox.transform.SetParent(canvas.transform);
        msgBox.SetActive(false);
        GameObject launch = new GameObject("Launch");
        launch.AddComponent<LuanchScene>();
        return launch.AddComponent<LaunchView>();
    }

    /// <summary>
    /// Runs frames until the next scene would load, the message box shows, Android is asked to
    /// install, or the time is up.
    /// </summary>
    public static void RunUntilSettled(LaunchView view, float seconds)
    {
        GameObject msgBox = GameObject.Find("Loading Canvas").transform.Find("MsgBox Image").gameObject;
        DateTime end = DateTime.Now.AddSeconds(seconds);
        while (!view.mLoaded && !msgBox.activeSelf && AndroidJavaObject.Calls.Count == 0 && DateTime.Now < end)
        {
            Player.Frame(1 / 60f);
            Thread.Sleep(5);
        }
    }

    // Arguments: the data folder, then --proxy <url> for the download host, --zone <index> for
    // the zone update.
    public static void Main(string[] args)
    {
        string zone = null;
        for (int i = 1; i + 1 < args.Length; i += 2)
        {
            if (args[i] == "--proxy")
                HttpClient.DefaultProxy = new WebProxy(args[i + 1]);
            else if (args[i] == "--zone")
                zone = args[i + 1];
        }
        LaunchView view = BuildScene(Path.GetFullPath(args[0]));
        if (zone == null)
        {
            view.InitLuanch();
        }
        else
        {
            MyFunction.Instance.SetDownResSceneIndex(int.Parse(zone));
            view.InitZone();
        }
        RunUntilSettled(view, 60);

        Transform canvas = GameObject.Find("Loading Canvas").transform;
        Console.WriteLine("Progress: " + canvas.Find("Load Slider/Progress").GetComponent<Text>().text);
        Console.WriteLine("Message box: " + (canvas.Find("MsgBox Image").gameObject.activeSelf ? "shown" : "hidden"));
        Console.WriteLine("Next scene: " + (view.mLoaded ? "loading" : "not loading"));
        foreach (string file in Directory.GetFiles(Path.Combine(Application.persistentDataPath, "AssetBundles")))
            Console.WriteLine("AssetBundles/" + Path.GetFileName(file) + " (" + new FileInfo(file).Length + " bytes)");
        Player.EndScene();
    }
}
