// Stand-in for the native web view plug-in: nothing is shown; each call is kept where a run can
// read it, and a load is reported at once through the ld callback with the url.
using System;
using System.Collections.Generic;
using UnityEngine;

public class WebViewObject : MonoBehaviour
{
    private Action<string> mOnLoaded;

    public string Url { get; private set; }
    public int[] Margins { get; private set; }
    public bool Visibility { get; private set; }
    public List<string> EvaluatedJS { get; } = new List<string>();

    public void Init(Action<string> cb = null, bool transparent = false, string ua = "", Action<string> err = null, Action<string> httpErr = null, Action<string> ld = null, bool enableWKWebView = false, Action<string> started = null, Action<string> hooked = null)
    {
        mOnLoaded = ld;
    }

    public void LoadURL(string url)
    {
        Url = url;
        if (mOnLoaded != null)
            mOnLoaded(url);
    }

    public void EvaluateJS(string js)
    {
        EvaluatedJS.Add(js);
    }

    public void SetMargins(int left, int top, int right, int bottom, bool relative = false)
    {
        Margins = new[] { left, top, right, bottom };
    }

    public void SetVisibility(bool v)
    {
        Visibility = v;
    }
}
