/*
 * Tests the smaller scripts: the RC4 helper, the event hub, UI and item-box input forwarding,
 * floating damage numbers, timed effects and the look-at aim. Most tests subscribe to
 * EventDispatcher with handlers that append to mLog and then compare the log's order and contents.
 * Time-based behaviour is driven by SceneTest.Frames, whose default step is 0.1 s, so frame counts
 * translate directly into seconds.
 */
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Text;
using MyBaseDll;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

public class ScriptTests : SceneTest
{
    private EventDispatcher mHub { get { return EventDispatcher.Instance; } }
    private readonly List<object> mLog = new List<object>();

    [Fact]
    public void CryptRC4_CryptTwiceGivesTheInputBack_AndSavePrivateKeyIgnoresAnEmptyKey()
    {
        CryptRC4 rc4 = new CryptRC4();
        CryptRC4.RC4_STATE state = new CryptRC4.RC4_STATE();
        rc4.Setup(state, Enumerable.Range(1, 16).Select(i => (byte)i).ToArray(), 16);
        byte[] input = Encoding.UTF8.GetBytes("login:player1");
        byte[] data = (byte[])input.Clone();

        // Both passes reuse one state object, so getting the input back requires the second pass
        // to apply the same keystream as the first.
        rc4.Crypt(state, data, data.Length);
        Assert.NotEqual(input, data);
        rc4.Crypt(state, data, data.Length);
        Assert.Equal(input, data);

        byte[] key = { 7, 8 };
        rc4.SavePrivateKey(key);
        rc4.SavePrivateKey(new byte[0]);
        // The empty key is ignored, and the earlier array is kept by reference.
        Assert.Same(key, rc4.m_PrivateKey);
    }

    [Fact]
    public void EventDispatcher_EveryEventReachesItsListenersInOrder()
    {
        foreach (EventInfo e in typeof(EventDispatcher).GetEvents())
        {
            // Each event must have a public raise method named On plus the event name.
            MethodInfo raise = typeof(EventDispatcher).GetMethod("On" + e.Name);
            ParameterExpression[] ps = raise.GetParameters().Select(p => Expression.Parameter(p.ParameterType)).ToArray();
            // Arguments by parameter type: 7 for int, "s" for string, a new GameObject, and a
            // PointerEventData for any other type.
            object[] args = ps.Select(p => p.Type == typeof(int) ? 7 : p.Type == typeof(string) ? "s" : p.Type == typeof(GameObject) ? new GameObject("g") : (object)new PointerEventData()).ToArray();
            // Raising with no listeners must not throw.
            raise.Invoke(mHub, args);
            for (int k = 0; k < 2; k++)
            {
                Expression entry = Expression.NewArrayInit(typeof(object), ps.Select(p => (Expression)Expression.Convert(p, typeof(object))).Prepend(Expression.Constant(e.Name + k)));
                // Compiles a handler of the event's exact delegate type that logs the tag (event
                // name plus k) followed by its arguments, so events with different signatures can
                // be tested in one loop.
                e.AddEventHandler(mHub, Expression.Lambda(e.EventHandlerType, Expression.Call(Expression.Constant(mLog), "Add", null, entry), ps).Compile());
            }
            mLog.Clear();
            raise.Invoke(mHub, args);
            // The handler added first must run first.
            Assert.Equal(new object[] { new object[] { e.Name + 0 }.Concat(args), new object[] { e.Name + 1 }.Concat(args) }, mLog);
        }
    }

    [Fact]
    public void UIEvent_HandsEachCallbackToTheMatchingEvent()
    {
        UIEvent ui = new GameObject("Button").AddComponent<UIEvent>();
        PointerEventData[] e = Enumerable.Range(0, 5).Select(i => new PointerEventData()).ToArray();
        mHub.UIOnClickS += s => mLog.Add(("ClickS", s));
        mHub.UIOnClickI += i => mLog.Add(("ClickI", i));
        mHub.UIOnDragBegin += d => mLog.Add(("DragBegin", d));
        mHub.UIOnDrag += d => mLog.Add(("Drag", d));
        mHub.UIOnDragEnd += d => mLog.Add(("DragEnd", d));
        mHub.PointerUp += d => mLog.Add(("Up", d));
        mHub.PointerDown += d => mLog.Add(("Down", d));

        ui.OnClickS("bag");
        ui.OnClickI(3);
        ui.OnDragBegin(e[0]);
        ui.OnDrag(e[1]);
        ui.OnDragEnd(e[2]);
        ui.OnPointerUp(e[3]);
        ui.OnPointerDown(e[4]);

        Assert.Equal(new object[] { ("ClickS", "bag"), ("ClickI", 3), ("DragBegin", e[0]), ("Drag", e[1]), ("DragEnd", e[2]), ("Up", e[3]), ("Down", e[4]) }, mLog);
    }

    [Fact]
    public void ItemBoxEx_TellsClicksHoldsAndDrags()
    {
        ItemBoxEx box = new GameObject("Item").AddComponent<ItemBoxEx>();
        PointerEventData e = new PointerEventData();
        mHub.ImageSingleClick += o => mLog.Add("single");
        mHub.ImageDoubleClick += o => mLog.Add("double");
        mHub.PointerEnter += o => mLog.Add("enter");
        mHub.PointerExit += o => mLog.Add("exit");
        mHub.UIOnDragBegin += d => mLog.Add("drag begin");
        mHub.UIOnDrag += d => mLog.Add("drag");
        mHub.UIOnDragEnd += d => mLog.Add("drag end");

        box.OnPointerDown(e);
        box.OnPointerUp(e);
        // Four frames (0.4 s) after a single press and release give a single click.
        Frames(4);
        box.OnPointerDown(e);
        box.OnPointerUp(e);
        // A second press and release soon after the first makes a double click, with no single
        // click before it.
        box.OnPointerDown(e);
        box.OnPointerUp(e);
        Frames(4);
        box.OnPointerDown(e);
        // Holding for 0.4 s raises PointerEnter, and the release afterwards raises PointerExit.
        Frames(4);
        box.OnPointerUp(e);
        box.OnPointerDown(e);
        box.OnBeginDrag(e);
        box.OnDrag(e);
        box.OnEndDrag(e);
        // The press that turns into a drag gives only the drag events, with no click afterwards.
        Frames(4);
        Assert.Equal(new object[] { "single", "double", "enter", "exit", "drag begin", "drag", "drag end" }, mLog);

        mLog.Clear();
        // With both flags set, none of the same calls may raise anything.
        box.mNoDrag = true;
        box.mNoClick = true;
        box.OnPointerDown(e);
        box.OnBeginDrag(e);
        box.OnDrag(e);
        box.OnEndDrag(e);
        box.OnPointerUp(e);
        Frames(4);
        Assert.Empty(mLog);
    }

    [Fact]
    public void HurtNumUI_ShowsDigitsSignAndMiss_ThenRisesAndGoes()
    {
        // The atlas holds an n and a c sprite for each digit and for T.
        Bundle("atlas", "com_atlas.ab", "HurtNumAtlas", "{\"sprites\":[" + string.Join(",", "0123456789T".SelectMany(c => new[] { "\"n" + c + "\"", "\"c" + c + "\"" })) + "]}");
        MyFunction.Instance.LoadABAtlas("atlas");
        GameObject root = new GameObject("HurtNum");
        HurtNumUI hurt = root.AddComponent<HurtNumUI>();
        GameObject p = Child("P", root);
        // Slot 0 is t; d1 to d10 hold the digits from the left.
        Image[] slots = new[] { "t" }.Concat(Enumerable.Range(1, 10).Select(i => "d" + i)).Select(n => Child(n, p).AddComponent<Image>()).ToArray();
        string[] Shown() => slots.Select(s => s.gameObject.activeSelf ? s.overrideSprite.name : "-").ToArray();

        hurt.SetNNum(12345);
        // A shorter number after a longer one must hide the leftover slots: 305 fills d1 to d3 and
        // clears d4 and d5 from 12345.
        hurt.SetNNum(305);
        Assert.Equal(new[] { "-", "n3", "n0", "n5", "-", "-", "-", "-", "-", "-", "-" }, Shown());
        hurt.SetCNum(42);
        // SetCNum switches to the c sprites and turns on the T slot before the digits.
        Assert.Equal(new[] { "cT", "c4", "c2", "-", "-", "-", "-", "-", "-", "-", "-" }, Shown());
        hurt.SetMiss();
        // Miss uses only the T slot, with the n sprite.
        Assert.Equal(new[] { "nT", "-", "-", "-", "-", "-", "-", "-", "-", "-", "-" }, Shown());

        new GameObject("Camera").AddComponent<Camera>();
        // A camera is needed for this step; the call also sets the starting height of 12 and scale
        // of -0.05.
        hurt.SetAniInfo(0.5f, new Vector3(1, 2, 3));
        Assert.Equal(12, root.transform.localPosition.y);
        Assert.Equal(-0.05f, root.transform.localScale.x);
        Frames(4);
        Assert.False(root == null);
        Frames(1);
        // Five frames are 0.5 s, the given duration, and the object is gone after the fifth; by
        // then it has risen to 27 and its scale is ±0.1.
        Assert.True(root == null);
        Assert.Equal(27, root.transform.position.y, 4);
        Assert.Equal(new[] { -0.1f, 0.1f, 1 }, new[] { root.transform.localScale.x, root.transform.localScale.y, root.transform.localScale.z });
    }

    [Fact]
    public void Effects_ShowLaterRemoveTwinsFollowAndGo()
    {
        EffectDelayThisTimed delay = new GameObject("Delay").AddComponent<EffectDelayThisTimed>();
        delay.delayTime = 0.2f;
        GameObject parent = new GameObject("Fx");
        GameObject oldSpark = Child("Spark", parent);
        EffectDestroyThisTimed spark = Child("Spark", parent).AddComponent<EffectDestroyThisTimed>();
        spark.destroyTime = 0.1f;
        GameObject smoke = Child("Smoke", parent);
        // This Smoke copy has CanRepeat set, so its older twin survives, unlike the Spark and Hit
        // twins.
        Child("Smoke", parent).AddComponent<EffectDestroyThisTimed>().CanRepeat = true;
        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(1, 2, 3);
        Animation anim = target.AddComponent<Animation>();
        anim.Play("attack");
        GameObject oldHit = Child("Hit", parent);
        EffectDestroyEx hit = Child("Hit", parent).AddComponent<EffectDestroyEx>();
        hit.SetFollowInfo(target.transform);
        hit.SetAniName(target.transform, "attack");
        EffectDestroyEx timed = new GameObject("Timed").AddComponent<EffectDestroyEx>();
        // Lasts 0.3 s, three frames.
        timed.SetDestroyTime(0.3f);

        Frames(1);
        Assert.False(delay.gameObject.activeSelf);
        // After one frame, older siblings with the same name are removed.
        Assert.True(oldSpark == null);
        Assert.False(smoke == null);
        Assert.True(oldHit == null);
        // Following starts at once: the effect takes the target's y of 2.
        Assert.Equal(2, hit.transform.position.y);
        target.transform.position = new Vector3(4, 5, 6);
        Frames(1);
        Assert.Equal(5, hit.transform.position.y);
        // Spark's 0.1 s has passed by the second frame; timed, at 0.3 s, is still there.
        Assert.True(spark == null);
        Assert.False(timed == null);
        Frames(1);
        Assert.True(timed == null);
        // After three frames (0.3 s) the delay of 0.2 s has also passed and the object is shown.
        Assert.True(delay.gameObject.activeSelf);
        Assert.False(hit == null);
        anim.Stop();
        Frames(1);
        // The effect bound to attack stays while the animation plays and is removed the frame
        // after it stops.
        Assert.True(hit == null);
    }

    [Fact]
    public void LookAtTarget_EasesItsAimTowardTheTarget()
    {
        GameObject target = new GameObject("Target");
        target.transform.position = new Vector3(10, 0, 0);
        LookAtTarget look = new GameObject("Looker").AddComponent<LookAtTarget>();
        look.transform.position = new Vector3(0, 0, -10);
        // The target is a private field and is set by reflection.
        typeof(LookAtTarget).GetField("_target", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(look, target.transform);

        Frames(1, 0.5f);
        // The looker stands at z = -10, so its aim point lies on z = 0. Each half-second frame
        // moves it a quarter of the remaining way toward x = 10: 0 to 2.5, then 2.5 + 0.25 × 7.5 =
        // 4.375.
        Assert.Equal(new Vector3(2.5f, 0, 10).normalized.x, look.transform.forward.x, 4);
        Frames(1, 0.5f);
        Assert.Equal(new Vector3(4.375f, 0, 10).normalized.x, look.transform.forward.x, 4);
    }
}
