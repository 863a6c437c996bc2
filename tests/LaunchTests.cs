/*
 * Covers the launch scene's per-frame work, NetBase's TCP connection and message framing, and the
 * registration done by a new LuaEnv. Each test owns a loopback TcpListener on a system-chosen
 * port; Connect points NetBase at it and returns the accepted peer socket. Listeners reads
 * EventDispatcher's private delegate fields by reflection to see who is subscribed. WaitFor polls,
 * because NetBase receives on its own, so results appear asynchronously.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using MyBaseDll;
using Tutorial;
using UnityEngine;
using XLua;
using XLua.CSObjectWrap;
using Xunit;

public class LaunchTests : SceneTest
{
    private readonly TcpListener mServer = new TcpListener(IPAddress.Loopback, 0);

    public LaunchTests()
    {
        // Started in the constructor, so that LocalEndpoint already holds the port Connect needs.
        mServer.Start();
    }

    public override void Dispose()
    {
        // Closes without the lost-connection notice before the listener stops, so leftover
        // connections do not reach the next test's counters.
        NetBase.Instance.Close(false);
        mServer.Stop();
        base.Dispose();
    }

    private TcpClient Connect()
    {
        NetBase.Instance.Connect("127.0.0.1", ((IPEndPoint)mServer.LocalEndpoint).Port);
        // Blocks until NetBase's connection is pending, then returns the server side that the test
        // writes to or closes.
        return mServer.AcceptTcpClient();
    }

    private static bool WaitFor(Func<bool> condition)
    {
        // Up to 500 checks 10 ms apart, about five seconds; the extra call after the loop gives
        // the final answer whether the loop ended early or timed out.
        for (int i = 0; i < 500 && !condition(); i++)
            Thread.Sleep(10);
        return condition();
    }

    private static object[] Listeners(string eventName)
    {
        // Reads the private field of the same name as the event, which holds the combined
        // delegate; null means no subscribers.
        Delegate d = (Delegate)typeof(EventDispatcher).GetField(eventName, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(EventDispatcher.Instance);
        return d == null ? new object[0] : d.GetInvocationList().Select(h => h.Target).ToArray();
    }

    [Fact]
    public void LuanchScene_HooksClicksPumpsMessagesTicksLuaAndLetsGo()
    {
        // A tmp set is loaded so the scene's teardown can be seen to clear it.
        Bundle("go_tmp", "tmpgo.ab", "Box", "{}");
        MyFunction.Instance.LoadABGameObjectTmp("go_tmp");
        int lost = 0;
        EventDispatcher.Instance.LostConnectServer += () => lost++;
        GameObject go = new GameObject("Launch");
        LuanchScene scene = go.AddComponent<LuanchScene>();
        using TcpClient peer = Connect();
        // Two queued messages plus the key-message flag give the scene's frames something to drain
        // and reset.
        NetMessageData.Instance.addMessage(new byte[] { 1 });
        NetMessageData.Instance.addMessage(new byte[] { 2 });
        NetBase.Instance.mIsKeyMsg = true;

        // Two frames, so the Lua tick count below must be exactly one per frame.
        Frames(2);

        Assert.Equal(new object[] { scene }, Listeners("UIOnClickS"));
        Assert.Equal(new object[] { scene }, Listeners("UIOnClickI"));
        Assert.False(NetBase.Instance.mIsKeyMsg);
        NetMessageData.Instance.getMessage(out ArrayList left);
        Assert.Empty(left);
        // The Lua environment is private to XluaManager and is read by reflection to get its tick
        // counter.
        LuaEnv lua = (LuaEnv)typeof(XluaManager).GetField("mLuaEnv", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(XluaManager.Instance);
        Assert.Equal(2, lua.TickCount);

        // Deactivating the scene object triggers its teardown: it disconnects without raising
        // LostConnectServer, unloads the tmp sets and unsubscribes from both click events.
        go.SetActive(false);

        Assert.False(NetBase.Instance.IsConnected);
        Assert.Equal(0, lost);
        Assert.Throws<KeyNotFoundException>(() => MyFunction.Instance.InstantiateABGameObjectTmp("tmpgo", "Box"));
        Assert.Empty(Listeners("UIOnClickS"));
        Assert.Empty(Listeners("UIOnClickI"));
    }

    [Fact]
    public void NetBase_ReceivesFramedMessagesInOrderAndTellsOfTheEnd()
    {
        int connected = 0, lost = 0;
        EventDispatcher.Instance.ConnectedServer += () => connected++;
        EventDispatcher.Instance.LostConnectServer += () => lost++;
        TcpClient peer = Connect();
        // ConnectedServer fires during Connect itself, without waiting.
        Assert.Equal(1, connected);

        // All three frames are written in one call, so the receiver must split a single stream
        // into the three payloads expected below, including an empty one, in order.
        peer.GetStream().Write(new byte[] { 3, 0, 0, 0, 1, 2, 3, 0, 0, 0, 0, 2, 0, 0, 0, 0, 9 });
        List<object> got = new List<object>();
        Assert.True(WaitFor(() =>
        {
            NetMessageData.Instance.getMessage(out ArrayList list);
            // Messages are collected over several polls because each getMessage hands over only
            // what has arrived so far.
            got.AddRange(list.Cast<object>());
            return got.Count == 3;
        }));
        Assert.Equal(new object[] { new byte[] { 1, 2, 3 }, new byte[0], new byte[] { 0, 9 } }, got);

        peer.Close();
        Assert.True(WaitFor(() => !NetBase.Instance.IsConnected));
        // After the peer closed the connection, Close(true) raises no lost notice; the count rises
        // only when Close(true) ends a live connection, as with the third peer.
        NetBase.Instance.Close(true);
        Assert.Equal(0, lost);

        using TcpClient second = Connect();
        NetBase.Instance.Close(false);
        Assert.Equal(0, lost);
        using TcpClient third = Connect();
        NetBase.Instance.Close(true);
        Assert.Equal(1, lost);
    }

    [Fact]
    public void LuaEnv_RegistersTheWrapsAndCallsThroughThem()
    {
        LuaEnv lua = new LuaEnv();

        // Keys are compared in order, so the wraps must be registered in this sequence.
        Assert.Equal(new[] { typeof(BaseClass), typeof(TestEnum), typeof(DerivedClass), typeof(ICalc), typeof(DerivedClassExtensions), typeof(DerivedClass.TestEnumInner) }, lua.translator.delayWrap.Keys);
        Assert.IsType<TutorialCSCallLuaItfDBridge>(lua.translator.interfaceBridgeCreators[typeof(CSCallLua.ItfD)](1, lua));
        // CallMethod returns every Lua result; add(2, 3) must give exactly one, 5.
        Assert.Equal(5, lua.CallMethod(new Calc(), "add", 2, 3).Single());
        LuaException e = Assert.Throws<LuaException>(() => lua.CallConstructor("Tutorial.ICalc"));
        Assert.Equal("Tutorial.ICalc does not have a constructor!", e.Message);
    }
}
