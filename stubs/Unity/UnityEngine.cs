// Stand-in for the Unity engine's scene, objects and player loop: a plain replacement that lets
// the game's scripts run outside Unity, with Unity's own semantics where the scripts rely on them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool mDestroyed;
        private string mName = "";

        public virtual string name { get { return mName; } set { mName = value; } }

        public static void Destroy(Object obj)
        {
            Destroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            Player.sDestroys.Add((obj, Player.sTime + t));
        }

        public static void DestroyImmediate(Object obj)
        {
            if (obj != null)
                obj.DestroyNow();
        }

        public static GameObject Instantiate(GameObject original)
        {
            return original.Copy();
        }

        public static Mesh Instantiate(Mesh original)
        {
            return new Mesh { name = original.name + "(Clone)", uv = original.uv, subMeshCount = original.subMeshCount };
        }

        internal virtual void DestroyNow()
        {
            mDestroyed = true;
        }

        public static bool operator ==(Object a, Object b)
        {
            bool aNull = (object)a == null || a.mDestroyed;
            bool bNull = (object)b == null || b.mDestroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b)
        {
            return !(a == b);
        }
    }

    public class GameObject : Object
    {
        internal readonly List<Component> mComponents = new List<Component>();
        internal readonly bool mInScene;
        private bool mActive = true;
        public bool isStatic;

        public GameObject(string name) : this(name, true)
        {
        }

        internal GameObject(string name, bool inScene)
        {
            this.name = name;
            mInScene = inScene;
            transform = new Transform();
            transform.gameObject = this;
            mComponents.Add(transform);
            if (inScene)
                Player.sObjects.Add(this);
        }

        public Transform transform { get; private set; }

        public bool activeSelf { get { return mActive; } }

        public bool activeInHierarchy { get { return mActive && (transform.parent == null || transform.parent.gameObject.activeInHierarchy); } }

        public void SetActive(bool value)
        {
            bool was = activeInHierarchy;
            mActive = value;
            if (mInScene && was != activeInHierarchy)
                Enable(this, value);
        }

        private static void Enable(GameObject go, bool on)
        {
            foreach (Component c in go.mComponents.ToArray())
            {
                if (c is MonoBehaviour b)
                    b.Enable(on);
            }
            foreach (Transform child in go.transform.mChildren.ToArray())
            {
                if (child.gameObject.mActive)
                    Enable(child.gameObject, on);
            }
        }

        public T AddComponent<T>() where T : Component
        {
            T c = (T)Activator.CreateInstance(typeof(T));
            c.gameObject = this;
            mComponents.Add(c);
            if (mInScene && activeInHierarchy && c is MonoBehaviour b)
                b.Enable(true);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in mComponents)
            {
                if (c is T t)
                    return t;
            }
            return default(T);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            List<T> list = new List<T>();
            Collect(list, includeInactive);
            return list.ToArray();
        }

        private void Collect<T>(List<T> list, bool includeInactive)
        {
            if (!mActive && !includeInactive)
                return;
            foreach (Component c in mComponents)
            {
                if (c is T t)
                    list.Add(t);
            }
            foreach (Transform child in transform.mChildren)
                child.gameObject.Collect(list, includeInactive);
        }

        /// <summary>
        /// A name containing '/' is compared whole here, while Unity reads such a name as a path
        /// down the hierarchy.
        /// </summary>
        public static GameObject Find(string name)
        {
            return Player.sObjects.Find(go => go.name == name && go.activeInHierarchy);
        }

        internal GameObject Copy()
        {
            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject copy = CopyTree(map, null);
            copy.name = name + "(Clone)";
            foreach (Object o in map.Values)
            {
                if (o is Component c && !(c is Transform))
                    Remap(c, map);
            }
            if (copy.mActive)
                Enable(copy, true);
            return copy;
        }

        private GameObject CopyTree(Dictionary<Object, Object> map, Transform parent)
        {
            GameObject go = new GameObject(name);
            go.mActive = mActive;
            go.isStatic = isStatic;
            go.transform.localPosition = transform.localPosition;
            go.transform.localScale = transform.localScale;
            go.transform.forward = transform.forward;
            go.transform.mParent = parent;
            if (parent != null)
                parent.mChildren.Add(go.transform);
            map[this] = go;
            map[transform] = go.transform;
            foreach (Component c in mComponents)
            {
                if (c is Transform)
                    continue;
                // MemberwiseClone copies every field, private and unserialized ones too, whereas
                // Unity's Instantiate copies only serialized fields and leaves the rest at their
                // defaults.
                Component k = c.Clone();
                k.gameObject = go;
                go.mComponents.Add(k);
                map[c] = k;
            }
            foreach (Transform child in transform.mChildren)
                child.gameObject.CopyTree(map, go.transform);
            return go;
        }

        // References to objects inside the copied hierarchy point at their copies, as in Unity.
        private static void Remap(Component c, Dictionary<Object, Object> map)
        {
            // Only fields holding an Object or an Object array are remapped; Unity also remaps
            // references held in serialized lists.
            for (Type t = c.GetType(); t != typeof(Component); t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    object v = f.GetValue(c);
                    if (v is Object o && map.TryGetValue(o, out Object n))
                    {
                        f.SetValue(c, n);
                    }
                    else if (v is Object[] array)
                    {
                        Array copy = Array.CreateInstance(array.GetType().GetElementType(), array.Length);
                        for (int i = 0; i < array.Length; i++)
                            copy.SetValue(array[i] != null && map.TryGetValue(array[i], out Object e) ? e : array[i], i);
                        f.SetValue(c, copy);
                    }
                }
            }
        }

        internal override void DestroyNow()
        {
            if (mDestroyed)
                return;
            if (mInScene && activeInHierarchy)
                Enable(this, false);
            if (transform.mParent != null)
                transform.mParent.mChildren.Remove(transform);
            Kill();
        }

        private void Kill()
        {
            foreach (Transform child in transform.mChildren.ToArray())
                child.gameObject.Kill();
            foreach (Component c in mComponents)
            {
                if (mInScene && c is MonoBehaviour b && b.mAwake)
                    b.Send("OnDestroy");
                c.mDestroyed = true;
            }
            mDestroyed = true;
            Player.sObjects.Remove(this);
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }

        public Transform transform { get { return gameObject.transform; } }

        public override string name { get { return gameObject.name; } set { gameObject.name = value; } }

        public T GetComponent<T>()
        {
            return gameObject.GetComponent<T>();
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive = false)
        {
            return gameObject.GetComponentsInChildren<T>(includeInactive);
        }

        internal virtual Component Clone()
        {
            return (Component)MemberwiseClone();
        }

        /// <summary>
        /// Destroying a single component here sends it neither OnDisable nor OnDestroy, which Unity
        /// does send to a MonoBehaviour.
        /// </summary>
        internal override void DestroyNow()
        {
            mDestroyed = true;
            gameObject.mComponents.Remove(this);
        }
    }

    public class Transform : Component
    {
        internal Transform mParent;
        internal readonly List<Transform> mChildren = new List<Transform>();

        public Vector3 localPosition { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;
        public Vector3 forward { get; set; } = new Vector3(0, 0, 1);

        public Transform parent { get { return mParent; } set { SetParent(value); } }

        public int childCount { get { return mChildren.Count; } }

        public Vector3 position
        {
            // World position is the parents' positions added up; parent scale and rotation are
            // ignored, unlike Unity.
            get { return mParent == null ? localPosition : mParent.position + localPosition; }
            set { localPosition = mParent == null ? value : value - mParent.position; }
        }

        public void SetParent(Transform p)
        {
            Vector3 keep = position;
            if (mParent != null)
                mParent.mChildren.Remove(this);
            mParent = p;
            if (p != null)
                p.mChildren.Add(this);
            position = keep;
        }

        public Transform GetChild(int index)
        {
            return mChildren[index];
        }

        public Transform Find(string path)
        {
            Transform t = this;
            foreach (string part in path.Split('/'))
            {
                t = t.mChildren.Find(c => c.name == part);
                if (t == null)
                    return null;
            }
            return t;
        }

        public void LookAt(Vector3 worldPosition)
        {
            Vector3 d = worldPosition - position;
            if (d.magnitude > 0)
                forward = d.normalized;
        }
    }

    public class MonoBehaviour : Component
    {
        private static readonly Dictionary<(Type, string), MethodInfo> sMethods = new Dictionary<(Type, string), MethodInfo>();
        internal bool mAwake;
        internal bool mStarted;

        public void Invoke(string methodName, float time)
        {
            Player.sInvokes.Add((this, methodName, Player.sTime + time));
        }

        public void StartCoroutine(IEnumerator routine)
        {
            // This runs even on an inactive object, where Unity refuses to start a coroutine.
            new Routine(this, routine).Step();
        }

        internal void Enable(bool on)
        {
            if (on && !mAwake)
            {
                mAwake = true;
                Send("Awake");
            }
            Send(on ? "OnEnable" : "OnDisable");
        }

        // Unity calls its messages by name, whether the method is private or not.
        internal void Send(string message)
        {
            Type type = GetType();
            if (!sMethods.TryGetValue((type, message), out MethodInfo m))
            {
                for (Type t = type; m == null && t != typeof(MonoBehaviour); t = t.BaseType)
                    m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, Type.EmptyTypes, null);
                sMethods[(type, message)] = m;
            }
            // The return value is dropped, so an IEnumerator Start or other message does not run
            // as a coroutine as it would in Unity, and exceptions reach the caller instead of
            // being logged.
            if (m != null)
                m.Invoke(this, BindingFlags.DoNotWrapExceptions, null, null, null);
        }

        internal override Component Clone()
        {
            MonoBehaviour b = (MonoBehaviour)base.Clone();
            b.mAwake = false;
            b.mStarted = false;
            return b;
        }
    }

    public class WaitForEndOfFrame
    {
    }

    public class AsyncOperation
    {
        private readonly System.Threading.Tasks.Task mTask;

        internal AsyncOperation(System.Threading.Tasks.Task task)
        {
            mTask = task;
        }

        public bool isDone { get { return mTask.IsCompleted; } }
    }

    internal class Routine
    {
        internal readonly MonoBehaviour mOwner;
        private readonly Stack<IEnumerator> mStack = new Stack<IEnumerator>();
        private object mWait;
        private int mFrame;

        internal Routine(MonoBehaviour owner, IEnumerator routine)
        {
            mOwner = owner;
            mStack.Push(routine);
        }

        internal void Step()
        {
            while (mStack.Count > 0)
            {
                IEnumerator top = mStack.Peek();
                if (!top.MoveNext())
                {
                    mStack.Pop();
                }
                else if (top.Current is IEnumerator inner)
                {
                    mStack.Push(inner);
                }
                else
                {
                    mWait = top.Current;
                    mFrame = Player.sFrame;
                    Player.sRoutines.Add(this);
                    return;
                }
            }
        }

        internal bool Due(bool endOfFrame)
        {
            if (mWait is WaitForEndOfFrame)
                return endOfFrame;
            return !endOfFrame && mFrame < Player.sFrame && (!(mWait is AsyncOperation op) || op.isDone);
        }
    }

    /// <summary>
    /// The host's part, outside Unity's API: runs the player loop one frame at a time over the
    /// active objects of the scene, and ends the scene.
    /// </summary>
    public static class Player
    {
        internal static readonly List<GameObject> sObjects = new List<GameObject>();
        internal static readonly List<Routine> sRoutines = new List<Routine>();
        internal static readonly List<(MonoBehaviour, string, double)> sInvokes = new List<(MonoBehaviour, string, double)>();
        internal static readonly List<(Object, double)> sDestroys = new List<(Object, double)>();
        internal static double sTime;
        internal static int sFrame;

        internal static bool Due(double time)
        {
            return time <= sTime + 1e-4;
        }

        public static void Frame(float deltaTime)
        {
            sFrame++;
            sTime += deltaTime;
            Time.deltaTime = deltaTime;
            foreach (MonoBehaviour b in Active())
            {
                if (!b.mStarted && !b.mDestroyed)
                {
                    b.mStarted = true;
                    b.Send("Start");
                }
            }
            // FixedUpdate runs exactly once per frame here, whatever deltaTime is; Unity runs it
            // as many times as fixed steps fit, possibly none.
            Send("FixedUpdate");
            Send("Update");
            foreach ((MonoBehaviour, string, double) call in sInvokes.ToArray())
            {
                if (Due(call.Item3))
                {
                    sInvokes.Remove(call);
                    if (!call.Item1.mDestroyed)
                        call.Item1.Send(call.Item2);
                }
            }
            RunRoutines(false);
            Send("LateUpdate");
            // OnGUI is sent once per frame; Unity sends it once per GUI event, often several times
            // a frame.
            Send("OnGUI");
            RunRoutines(true);
            foreach ((Object, double) d in sDestroys.ToArray())
            {
                if (Due(d.Item2))
                {
                    sDestroys.Remove(d);
                    Object.DestroyImmediate(d.Item1);
                }
            }
        }

        /// <summary>
        /// Destroys every object of the scene, as Unity does when another scene is loaded.
        /// </summary>
        public static void EndScene()
        {
            foreach (GameObject go in sObjects.ToArray())
            {
                if (go.transform.parent == null)
                    Object.DestroyImmediate(go);
            }
            sRoutines.Clear();
            sInvokes.Clear();
            sDestroys.Clear();
        }

        private static List<MonoBehaviour> Active()
        {
            List<MonoBehaviour> list = new List<MonoBehaviour>();
            foreach (GameObject go in sObjects)
            {
                if (!go.activeInHierarchy)
                    continue;
                foreach (Component c in go.mComponents)
                {
                    if (c is MonoBehaviour b)
                        list.Add(b);
                }
            }
            return list;
        }

        private static void Send(string message)
        {
            foreach (MonoBehaviour b in Active())
            {
                if (b.mStarted && !b.mDestroyed && b.gameObject.activeInHierarchy)
                    b.Send(message);
            }
        }

        private static void RunRoutines(bool endOfFrame)
        {
            foreach (Routine r in sRoutines.ToArray())
            {
                // Only a destroyed owner drops a routine; Unity also stops coroutines when their
                // object is deactivated.
                if (r.mOwner.mDestroyed)
                {
                    sRoutines.Remove(r);
                }
                else if (r.Due(endOfFrame))
                {
                    sRoutines.Remove(r);
                    r.Step();
                }
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public enum RuntimePlatform
    {
        LinuxPlayer,
        Android
    }

    public static class Application
    {
        /// <summary>
        /// Always LinuxPlayer here, whatever machine runs the code.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }

        // Set by the host's part to a folder of this machine.
        public static string persistentDataPath { get; set; }
    }

    public enum KeyCode
    {
        Escape
    }

    public static class Input
    {
        public static bool GetKeyDown(KeyCode key)
        {
            // Always false: this stub has no input, so no key press is ever seen.
            return false;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute
    {
    }

    public class Camera : MonoBehaviour
    {
        public static Camera main
        {
            get
            {
                // The first camera on an active object is taken without looking at the MainCamera
                // tag, which Unity requires.
                foreach (GameObject go in Player.sObjects)
                {
                    Camera c = go.GetComponent<Camera>();
                    if (c != null && go.activeInHierarchy)
                        return c;
                }
                return null;
            }
        }
    }

    public class Animation : MonoBehaviour
    {
        private string mPlaying;

        /// <summary>
        /// Only the name is recorded and true is returned even for an unknown clip; IsPlaying stays
        /// true until Stop or another Play, as nothing ever finishes.
        /// </summary>
        public bool Play(string animation)
        {
            mPlaying = animation;
            return true;
        }

        public void Stop()
        {
            mPlaying = null;
        }

        public bool IsPlaying(string name)
        {
            return name == mPlaying;
        }
    }
}
