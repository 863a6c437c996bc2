// Stand-in for the xLua runtime. The native Lua VM is not here: a state is a stack of values
// (index 1 at the bottom), the registration calls of the generated wraps record per type the
// methods Lua can call and its constructor, and two calls of LuaEnv do what Lua itself would do
// with them. Hotfix attributes only mark: no IL injection happens here.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using XLua.LuaDLL;

namespace XLua
{
    public enum HotfixFlag
    {
        Stateless,
        Stateful
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class HotfixAttribute : Attribute
    {
        public HotfixAttribute(HotfixFlag flag = HotfixFlag.Stateless)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }

    public class LuaException : Exception
    {
        public LuaException(string message) : base(message)
        {
        }
    }

    public abstract class LuaBase
    {
        protected int luaReference;
        protected LuaEnv luaEnv;

        protected LuaBase(int reference, LuaEnv luaenv)
        {
            luaReference = reference;
            luaEnv = luaenv;
        }
    }

    public class LuaEnv
    {
        public delegate byte[] CustomLoader(ref string filepath);

        private static readonly List<Action<LuaEnv, ObjectTranslator>> sIniters = new List<Action<LuaEnv, ObjectTranslator>>();
        private static int sStates;
        private readonly List<CustomLoader> mLoaders = new List<CustomLoader>();
        public readonly ObjectTranslator translator;

        public LuaEnv()
        {
            translator = new ObjectTranslator((IntPtr)(++sStates));
            Type initer = Type.GetType("XLua.CSObjectWrap.XLua_Gen_Initer_Register__, Assembly-CSharp", false);
            if (initer != null)
                RuntimeHelpers.RunClassConstructor(initer.TypeHandle);
            foreach (Action<LuaEnv, ObjectTranslator> init in sIniters)
                init(this, translator);
        }

        public int TickCount { get; private set; }

        public static void AddIniter(Action<LuaEnv, ObjectTranslator> initer)
        {
            sIniters.Add(initer);
        }

        public void AddLoader(CustomLoader loader)
        {
            // Loaders are only stored; nothing here runs require, which in xLua tries them in
            // turn.
            mLoaders.Add(loader);
        }

        public void Tick()
        {
            // Only counts calls; the cleanup xLua's Tick does for released references does not
            // happen here.
            TickCount++;
        }

        /// <summary>
        /// What Lua does for self:method(args): the results the method pushed.
        /// </summary>
        public object[] CallMethod(object self, string method, params object[] args)
        {
            List<Type> types = new List<Type>();
            for (Type t = self.GetType(); t != null; t = t.BaseType)
                types.Add(t);
            types.AddRange(self.GetType().GetInterfaces());
            foreach (Type t in types)
            {
                if (translator.Touch(t) && translator.methods[t].TryGetValue(method, out lua_CSFunction f))
                    return translator.Call(f, self, args);
            }
            throw new LuaException("attempt to call a nil value (method '" + method + "')");
        }

        /// <summary>
        /// What Lua does for CS.Full.Name(args): the results the constructor pushed.
        /// </summary>
        public object[] CallConstructor(string typeName, params object[] args)
        {
            foreach (Type t in translator.delayWrap.Keys)
            {
                if (t.FullName.Replace('+', '.') == typeName && translator.Touch(t) && translator.creators[t] != null)
                    return translator.Call(translator.creators[t], t, args);
            }
            throw new LuaException("attempt to call a nil value (field '" + typeName + "')");
        }
    }

    public class ObjectTranslator
    {
        private readonly IntPtr L;
        internal readonly List<object> stack = new List<object>();
        public readonly Dictionary<Type, Action<IntPtr>> delayWrap = new Dictionary<Type, Action<IntPtr>>();
        public readonly Dictionary<Type, Func<int, LuaEnv, LuaBase>> interfaceBridgeCreators = new Dictionary<Type, Func<int, LuaEnv, LuaBase>>();
        internal readonly Dictionary<Type, Dictionary<string, lua_CSFunction>> methods = new Dictionary<Type, Dictionary<string, lua_CSFunction>>();
        internal readonly Dictionary<Type, lua_CSFunction> creators = new Dictionary<Type, lua_CSFunction>();
        internal Type registering;

        internal ObjectTranslator(IntPtr L)
        {
            this.L = L;
            ObjectTranslatorPool.Instance.Add(L, this);
        }

        public void DelayWrapLoader(Type type, Action<IntPtr> loader)
        {
            delayWrap[type] = loader;
        }

        public void AddInterfaceBridgeCreator(Type type, Func<int, LuaEnv, LuaBase> creator)
        {
            interfaceBridgeCreators[type] = creator;
        }

        public object FastGetCSObj(IntPtr L, int index)
        {
            return stack[index - 1];
        }

        public void Push(IntPtr L, object o)
        {
            stack.Add(o);
        }

        // The wrap of a type is loaded the first time Lua touches the type.
        internal bool Touch(Type type)
        {
            if (!methods.ContainsKey(type) && delayWrap.TryGetValue(type, out Action<IntPtr> loader))
                loader(L);
            return methods.ContainsKey(type);
        }

        internal object[] Call(lua_CSFunction f, object first, object[] args)
        {
            stack.Clear();
            stack.Add(first);
            stack.AddRange(args);
            int n = f(L);
            return stack.GetRange(stack.Count - n, n).ToArray();
        }
    }

    public class ObjectTranslatorPool
    {
        private static ObjectTranslatorPool _mInstance;
        private readonly Dictionary<IntPtr, ObjectTranslator> mTranslators = new Dictionary<IntPtr, ObjectTranslator>();

        public static ObjectTranslatorPool Instance
        {
            get
            {
                if (_mInstance == null)
                {
                    _mInstance = new ObjectTranslatorPool();
                }
                return _mInstance;
            }
        }

        internal void Add(IntPtr L, ObjectTranslator translator)
        {
            mTranslators[L] = translator;
        }

        public ObjectTranslator Find(IntPtr L)
        {
            return mTranslators[L];
        }
    }

    public static class Utils
    {
        public const int METHOD_IDX = -3;

        public static void BeginObjectRegister(Type type, IntPtr L, ObjectTranslator translator, int meta_count, int method_count, int getter_count, int setter_count, int type_id = -1)
        {
            translator.registering = type;
            translator.methods[type] = new Dictionary<string, lua_CSFunction>();
        }

        public static void RegisterFunc(IntPtr L, int idx, string name, lua_CSFunction func)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            translator.methods[translator.registering][name] = func;
        }

        /// <summary>
        /// Empty here: getters, setters, indexers and the base type are dropped, so only functions
        /// given to RegisterFunc reach Lua, and CallMethod walks base types itself.
        /// </summary>
        public static void EndObjectRegister(Type type, IntPtr L, ObjectTranslator translator, lua_CSFunction csIndexer, lua_CSFunction csNewIndexer, Type base_type, lua_CSFunction arrayIndexer, lua_CSFunction arrayNewIndexer)
        {
        }

        public static void BeginClassRegister(Type type, IntPtr L, lua_CSFunction creator, int class_field_count, int static_getter_count, int static_setter_count)
        {
            ObjectTranslatorPool.Instance.Find(L).creators[type] = creator;
        }

        public static void EndClassRegister(Type type, IntPtr L, ObjectTranslator translator)
        {
        }
    }
}

namespace XLua.LuaDLL
{
    public delegate int lua_CSFunction(IntPtr L);

    public static class Lua
    {
        public static int lua_gettop(IntPtr L)
        {
            return ObjectTranslatorPool.Instance.Find(L).stack.Count;
        }

        public static int xlua_tointeger(IntPtr L, int index)
        {
            return Convert.ToInt32(ObjectTranslatorPool.Instance.Find(L).stack[index - 1]);
        }

        public static void xlua_pushinteger(IntPtr L, int n)
        {
            ObjectTranslatorPool.Instance.Find(L).stack.Add(n);
        }

        // In Lua the caller's call fails with the message; here that is a LuaException.
        public static int luaL_error(IntPtr L, string message)
        {
            throw new LuaException(message);
        }
    }
}
