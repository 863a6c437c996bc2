/*
 * Drives a Unity loading screen that keeps asset bundles under persistentDataPath/AssetBundles in
 * step with a download server. InitLuanch and InitZone bind the slider, progress label and message
 * box under "Loading Canvas", pick the base URLs and version-file name, then start CompareVerInfo.
 * That coroutine fetches the remote version JSON and compares it with the saved copy. It downloads
 * each changed file in turn while updating the slider, saves the new JSON only after every
 * download succeeds, and then hands over to the virtual LoadScence. A negative remote version
 * switches to InstallApk instead, and any failure shows the message box, whose OnClickReset
 * retries.
 */
using System.IO;
using System.Text;
using System.Collections.Generic;
using UnityEngine;
using System.Collections;
using System;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace MyBaseDll
{
public class LoadingViewBase : MonoBehaviour
{
    protected Slider mSlider;
    protected Transform mMsgBox;
    protected Text mProgress;
    /// <summary>
    /// OnClickReset retries the APK download when this is 1 and the version check otherwise; both
    /// Init methods reset it to 0.
    /// </summary>
    protected int mMsgType;

    protected string mFixUrl="";
    protected string mApkUrl = "";
    protected string mVeFile = "";
    public void InitLuanch()
    {
        Transform root = GameObject.Find("Loading Canvas").GetComponent<Transform>();
        mSlider = root.Find("Load Slider").GetComponent<Slider>();
        mProgress = root.Find("Load Slider/Progress").GetComponent<Text>();
        mMsgBox = root.Find("MsgBox Image");
        mMsgType = 0;
        mFixUrl = "http://download.example/12sky2_android/hotfix/com_2/";
        mApkUrl = "http://download.example/12sky2_android/apk/";
        mVeFile = "SKY2Z000Ver.json";
        StartCoroutine(CompareVerInfo());
    }

    public void InitZone()
    {
        Transform root = GameObject.Find("Loading Canvas").GetComponent<Transform>();
        mSlider = root.Find("Load Slider").GetComponent<Slider>();
        mProgress = root.Find("Load Slider/Progress").GetComponent<Text>();
        mMsgBox = root.Find("MsgBox Image");
        mMsgType = 0;
        mFixUrl = "http://download.example/12sky2_android/hotfix/zone/";
        mApkUrl = "http://download.example/12sky2_android/apk/";
        // D3 zero-pads the scene index to three digits, so index 7 gives SKY2Z007Ver.json.
        mVeFile = string.Format("SKY2Z{0:D3}Ver.json", MyFunction.Instance.GetDownResSceneIndex());
        StartCoroutine(CompareVerInfo());
    }

    public IEnumerator CompareVerInfo()
    {
        mSlider.value = 0;
        string pathFolder = Application.persistentDataPath + "/AssetBundles/";

        if (!Directory.Exists(pathFolder))
        {
            Directory.CreateDirectory(pathFolder);
        }

        var requestVer = UnityWebRequest.Get(mFixUrl + mVeFile);
        yield return requestVer.SendWebRequest();
        if (requestVer.isNetworkError || requestVer.isHttpError)
        {
            requestVer.Dispose();
            mMsgBox.gameObject.SetActive(true);
            yield break;
        }

        List<string> updateList = new List<string>();
        VerInfo newVerInfo = JsonUtility.FromJson<VerInfo>(requestVer.downloadHandler.text);
        string localVerPath = Application.persistentDataPath + "/AssetBundles/" + mVeFile;
        if (File.Exists(localVerPath))
        {
            VerInfo localVerInfo = JsonUtility.FromJson<VerInfo>(File.ReadAllText(localVerPath, System.Text.Encoding.UTF8));
            // A negative remote version forces an APK install, but it is only checked when a local
            // version file exists; on a first run every listed file is downloaded.
            if (newVerInfo.ver < 0)
            {
                requestVer.Dispose();
                yield return InstallApk();
                yield break;
            }
            else if (newVerInfo.ver > localVerInfo.ver)
            {
                // Items are matched by position, not by name. For example, local [a:1, b:2] and
                // remote [a:1, b:3, c:1] give lCount 2, so this loop queues b and the tail loop
                // below queues c.
                int lCount = Math.Min(localVerInfo.item.Length, newVerInfo.item.Length);
                int i = 0;
                for (; i < lCount; i++)
                {
                    if (newVerInfo.item[i].ver > localVerInfo.item[i].ver)
                    {
                        updateList.Add(newVerInfo.item[i].name);
                    }
                }
                int nCount = newVerInfo.item.Length;
                if (i < nCount)
                {
                    for (; i < nCount; i++)
                    {
                        updateList.Add(newVerInfo.item[i].name);
                    }
                }
            }
            else
            {
                // An equal or lower remote version means there is nothing to fetch, so the scene
                // loads at once.
                requestVer.Dispose();
                LoadScence();
                yield break;
            }
        }
        else
        {
            foreach (var verInfoItem in newVerInfo.item)
            {
                updateList.Add(verInfoItem.name);
            }
        }
        int downCount = 0;
        int downAllCount = updateList.Count;
        for (int i = 0; i < downAllCount; i++)
        {
            mProgress.text = string.Format("正在下载资源{0}/{1}", downCount + 1, downAllCount);
            string path = Application.persistentDataPath + "/AssetBundles/" + updateList[i];
            // A name that resolves outside the bundle folder, such as one starting with ../,
            // aborts the whole update.
            if (!IsInFolder(pathFolder, path))
            {
                requestVer.Dispose();
                mMsgBox.gameObject.SetActive(true);
                yield break;
            }
            if (File.Exists(path))
                File.Delete(path);
            var requestAB = UnityWebRequest.Get(mFixUrl + updateList[i]);
            requestAB.downloadHandler = new DownloadHandlerFile(path);
            // The request is not yielded on; polling isDone once per frame lets the slider follow
            // downloadProgress.
            requestAB.SendWebRequest();
            while (!requestAB.isDone)
            {
                mSlider.value = requestAB.downloadProgress;
                yield return new WaitForEndOfFrame();
            }
            if (requestAB.isNetworkError || requestAB.isHttpError)
            {
                requestAB.Dispose();
                requestVer.Dispose();
                mMsgBox.gameObject.SetActive(true);
                yield break;
            }
            requestAB.Dispose();
            downCount++;
        }
        // The version file is saved last, so an interrupted update keeps the old one and the next
        // run compares and downloads again.
        File.WriteAllText(localVerPath, requestVer.downloadHandler.text);
        requestVer.Dispose();
        LoadScence();
    }

    public IEnumerator InstallApk()
    {
        mSlider.value = 0;
        // The APK always goes to this one file name, and any old copy is deleted first so
        // DownloadHandlerFile writes a fresh file.
        string filename = "sky2_android_1.apk";
        string filePath= Application.persistentDataPath + "/AssetBundles/" + filename;

        if (File.Exists(filePath))
            File.Delete(filePath);

        var requestAB = UnityWebRequest.Get(mApkUrl + filename);
        requestAB.downloadHandler = new DownloadHandlerFile(filePath);
        requestAB.SendWebRequest();
        while (!requestAB.isDone)
        {
            mSlider.value = requestAB.downloadProgress;
            yield return new WaitForEndOfFrame();
        }
        if (requestAB.isNetworkError || requestAB.isHttpError)
        {
            requestAB.Dispose();
            mMsgBox.gameObject.SetActive(true);
            yield break;
        }
        requestAB.Dispose();
        // Android only: the downloaded path goes to the Java class com.Unity.Tools.UTool, whose
        // singleton must receive the current activity through Init before InstallApk.
        AndroidJavaObject  currentActivity = new AndroidJavaClass("com.unity3d.player.UnityPlayer").GetStatic<AndroidJavaObject>("currentActivity");
        AndroidJavaClass uToolClass = new AndroidJavaClass("com.Unity.Tools.UTool");
        AndroidJavaObject uTool = uToolClass.CallStatic<AndroidJavaObject>("instance");
        uTool.Call("Init", currentActivity);
        uTool.Call("InstallApk", filePath);
    }

    /// <summary>
    /// Empty here; subclasses override it to continue once the bundles are current.
    /// </summary>
    public virtual void LoadScence()
    {

    }

    private static bool IsInFolder(string folder, string path)
    {
        string root = Path.GetFullPath(folder);
        // Ending root with a separator keeps a sibling such as AssetBundles2 from passing the
        // prefix test, and the length check rejects the folder itself.
        if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()) && !root.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            root += Path.DirectorySeparatorChar;
        string full = Path.GetFullPath(path);
        return full.Length > root.Length && full.StartsWith(root, StringComparison.Ordinal);
    }

    public void OnClickReset()
    {
        if (mMsgType == 1)
        {
            mMsgBox.gameObject.SetActive(false);
            StartCoroutine(InstallApk());
        }
        else
        {
            mMsgBox.gameObject.SetActive(false);
            StartCoroutine(CompareVerInfo());
        }
    }
}
}
