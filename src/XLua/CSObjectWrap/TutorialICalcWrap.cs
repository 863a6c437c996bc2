/*
 * Exposes Tutorial.ICalc to Lua through xLua. __Register gives instances an add method and gives
 * the class a constructor hook that only raises a Lua error, since an interface cannot be built
 * from Lua. _m_add reads the target object and two integers off the Lua stack, calls add and
 * pushes the result.
 */
using LuaAPI = XLua.LuaDLL.Lua;
using RealStatePtr = System.IntPtr;
using LuaCSFunction = XLua.LuaDLL.lua_CSFunction;

using System;
using XLua;
namespace XLua.CSObjectWrap
{
    using Utils = XLua.Utils;
    public class TutorialICalcWrap 
    {
        public static void __Register(RealStatePtr L)
        {
            ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            System.Type type = typeof(Tutorial.ICalc);
            Utils.BeginObjectRegister(type, L, translator, 0, 1, 0, 0, -1);
            
			
			Utils.RegisterFunc(L, Utils.METHOD_IDX, "add", _m_add);
            
			
            
			
			
			
			
            Utils.EndObjectRegister(type, L, translator, null, null, null, null, null);

            Utils.BeginClassRegister(type, L, __CreateInstance, 1, 0, 0);
			
			
            
            
            
			
			
			
            
            Utils.EndClassRegister(type, L, translator);
        }
		
		
        /// <summary>
        /// MonoPInvokeCallback lets native Lua call this static method in AOT builds such as
        /// IL2CPP.
        /// </summary>
        [MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int __CreateInstance(RealStatePtr L)
        {
            return LuaAPI.luaL_error(L, "Tutorial.ICalc does not have a constructor!");
            
        }
        
		
		
		
		
		
        
		
        
        
        
        
        
        
		
		
		
		[MonoPInvokeCallback(typeof(LuaDLL.lua_CSFunction))]
        static int _m_add(RealStatePtr L)
        {
		    try {
            
                ObjectTranslator translator = ObjectTranslatorPool.Instance.Find(L);
            
            
			    // Stack slot 1 holds the receiver, the self of a colon call, and slots 2 and 3
			    // hold the arguments.
			    Tutorial.ICalc gen_to_be_invoked = (Tutorial.ICalc)translator.FastGetCSObj(L, 1);
            
            
            
                int gen_arg1 = LuaAPI.xlua_tointeger(L, 2);
                int gen_arg2 = LuaAPI.xlua_tointeger(L, 3);
                
                    int gen_ret = gen_to_be_invoked.add( gen_arg1, gen_arg2 );
                    LuaAPI.xlua_pushinteger(L, gen_ret);
                
                
                
                
                // The return value is the number of results pushed for Lua.
                return 1;
            } catch(System.Exception gen_e) {
                // Any C# exception becomes a Lua error carrying the exception text instead of
                // unwinding through native code.
                return LuaAPI.luaL_error(L, "c# exception:" + gen_e);
            }
        }
        
		
        
		
        
		
        
        
        
        
        
        
        
        
        
		
		
		
        
    }
}
