/*
 * Hooks the generated wrappers into LuaEnv. The static constructor adds Init to LuaEnv's
 * initializer list. Init hands each Tutorial type to DelayWrapLoader, then adds a bridge creator
 * so Lua tables can stand in for the CSCallLua.ItfD interface.
 */
using XLua;
using XLua.LuaDLL;

namespace XLua.CSObjectWrap
{
    public class XLua_Gen_Initer_Register__
	{
	    
	    static void wrapInit0(LuaEnv luaenv, ObjectTranslator translator)
	    {
	    
	        // Each wrapper's __Register runs only when its type is first needed from Lua, not
	        // here.
	        translator.DelayWrapLoader(typeof(Tutorial.BaseClass), TutorialBaseClassWrap.__Register);
	    
	        translator.DelayWrapLoader(typeof(Tutorial.TestEnum), TutorialTestEnumWrap.__Register);
	    
	        translator.DelayWrapLoader(typeof(Tutorial.DerivedClass), TutorialDerivedClassWrap.__Register);
	    
	        translator.DelayWrapLoader(typeof(Tutorial.ICalc), TutorialICalcWrap.__Register);
	    
	        translator.DelayWrapLoader(typeof(Tutorial.DerivedClassExtensions), TutorialDerivedClassExtensionsWrap.__Register);
	    
	        translator.DelayWrapLoader(typeof(Tutorial.DerivedClass.TestEnumInner), TutorialDerivedClassTestEnumInnerWrap.__Register);
	    
	    }
	    
		
	    static void Init(LuaEnv luaenv, ObjectTranslator translator)
		{
            
			wrapInit0(luaenv, translator);
			
            translator.AddInterfaceBridgeCreator(typeof(Tutorial.CSCallLua.ItfD), TutorialCSCallLuaItfDBridge.__Create);
		}
		
		static XLua_Gen_Initer_Register__()
		{
		    XLua.LuaEnv.AddIniter(Init);
		}
		
		
	}
	
}
