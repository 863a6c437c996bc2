/*
 * Registers Tutorial.DerivedClass with a Lua state. The object registration adds no wrapped
 * members, and the class registration takes __CreateInstance, which builds a new instance and
 * pushes it to Lua through the state's ObjectTranslator.
 */
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;

using System;
using XLua;
namespace XLua.CSObjectWrap
{
    using Utils = XLua.Utils;
    public class TutorialDerivedClassWrap 
    {
        public static void __Register(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            System.Type type = typeof(Tutorial.DerivedClass);
            Utils.BeginObjectRegister(type, L, translator, 0, 0, 0, 0, -1);
            Utils.EndObjectRegister(type, L, translator, null, null, null, null, null);

            Utils.BeginClassRegister(type, L, __CreateInstance, 1, 0, 0);
            Utils.EndClassRegister(type, L, translator);
        }
		
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int __CreateInstance(RealStatePtr L)
        {
			try {
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
				// Only a call that leaves exactly one value on the Lua stack constructs an object.
				// Any other count falls through to the invalid-arguments error.
				if(LuaAPI.lua_gettop(L) == 1)
				{
					Tutorial.DerivedClass gen_ret = new Tutorial.DerivedClass();
					translator.Push(L, gen_ret);
					return 1;
				}
			}
			catch(System.Exception gen_e) {
				// If the constructor throws, its text is reported as a Lua error, and the function
				// returns that call's result.
				return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
			}
            return LuaAPI.luaL_error(L, "invalid arguments to Tutorial.DerivedClass constructor!");
        }
    }
}
