/*
 * Drives the launch scene by polling queued network messages each frame, ticking Lua, and relaying
 * UI click events. Every Unity callback calls an empty Fix method that an xLua hotfix can replace
 * at run time. Click handlers are subscribed in Start and removed in OnDisable, which also closes
 * the network connection and clears temporary resources.
 */
using MyBaseDll;
using System.Collections;
using UnityEngine;

/// <summary>
/// Stateless hotfixing lets Lua replace these methods without keeping any per-instance Lua state.
/// </summary>
[XLua.Hotfix(XLua.HotfixFlag.Stateless)]
public class LuanchScene : MonoBehaviour
{
    void Awake()
    {
        FixAwake();
    }

    void FixAwake()
    {

    }

    void OnEnable()
    {
        FixOnEnable();
    }

    void FixOnEnable()
    {

    }

    void Start()
    {
        EventDispatcher.Instance.UIOnClickS += OnClickS;
        EventDispatcher.Instance.UIOnClickI += OnClickI;
        FixStart();
    }

    void FixStart()
    {

    }

    void FixedUpdate()
    {
        FixFixedUpdate();
    }

    void FixFixedUpdate()
    {

    }

    void Update()
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            bool keyDown = Input.GetKeyDown(KeyCode.Escape);
        }

        // Network messages are handled before the Lua update, so Lua sees the results of this
        // frame's messages.
        OnMessageRecv();

        XluaManager.Instance.UpdateLua();
        FixUpdate();
    }

    void FixUpdate()
    {

    }

    void LateUpdate()
    {
        FixLateUpdate();
    }

    void FixLateUpdate()
    {

    }

    void OnGUI()
    {
        FixOnGUI();
    }

    void FixOnGUI()
    {

    }

    void Reset()
    {
        FixReset();
    }

    void FixReset()
    {

    }

    void OnDisable()
    {

        // The network is closed and temporary resources are freed before the hotfix hook runs.
        NetBase.Instance.Close(false);
        MyFunction.Instance.ClearTmpRes();

        EventDispatcher.Instance.UIOnClickS -= OnClickS;
        EventDispatcher.Instance.UIOnClickI -= OnClickI;
        FixOnDisable();
    }

    void FixOnDisable()
    {

    }

    void OnDestroy()
    {
        FixOnDestroy();
    }

    void FixOnDestroy()
    {

    }

    /// <summary>
    /// 网络消息
    /// </summary>
    public void OnMessageRecv()
    {
        if (NetBase.Instance.IsConnected)
        {
            // Nothing is read while disconnected, so messages stay queued until a connection
            // exists.
            ArrayList list = null;
            NetMessageData.Instance.getMessage(out list);
            if (null != list && list.Count > 0)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    byte[] msg = (byte[])list[i];

                    // mIsKeyMsg marks the next message as the key message. It is cleared when that
                    // message is taken, so only one message goes to FixOnMessageKeyRecv, for
                    // example the first message in a batch of three, and the rest go to
                    // FixOnMessageRecv.
                    if (NetBase.Instance.mIsKeyMsg)
                    {
                        NetBase.Instance.mIsKeyMsg = false;
                        FixOnMessageKeyRecv(msg);

                    }
                    else
                    {
                        FixOnMessageRecv(msg);
                    }
                }

                // Clearing the list after the loop keeps the same messages from being handled
                // again on the next frame.
                list.Clear();
            }
        }
    }

    public void FixOnMessageKeyRecv(byte[] bytesData)
    {

    }

    public void FixOnMessageRecv(byte[] bytesData)
    {

    }

    public void OnClickS(string type)
    {
        FixOnClickS(type);
    }

    public void FixOnClickS(string type)
    {

    }

    public void OnClickI(int type)
    {
        FixOnClickI(type);
    }

    public void FixOnClickI(int type)
    {

    }


}
