/*
 * Lets a Lua table stand in for the C# interface Tutorial.CSCallLua.ItfD; __Create wraps a Lua
 * reference and its LuaEnv in this bridge.
 */
using XLua;
namespace XLua.CSObjectWrap
{
    public class TutorialCSCallLuaItfDBridge : LuaBase, Tutorial.CSCallLua.ItfD
    {
        public static LuaBase __Create(int reference, LuaEnv luaenv)
        {
            return new TutorialCSCallLuaItfDBridge(reference, luaenv);
        }

        public TutorialCSCallLuaItfDBridge(int reference, LuaEnv luaenv) : base(reference, luaenv)
        {
        }
    }
}
