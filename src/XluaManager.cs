using MyBaseDll;
using XLua;

/// <summary>
/// Owns the program's one LuaEnv, created on first use with the Lua bundle as its script loader.
/// </summary>
public class XluaManager
{
    private static XluaManager _mInstance;
    private LuaEnv mLuaEnv;

    public static XluaManager Instance
    {
        get
        {
            if (_mInstance == null)
            {
                _mInstance = new XluaManager();
            }
            return _mInstance;
        }
    }

    private LuaEnv LuaEnv
    {
        get
        {
            if (mLuaEnv == null)
            {
                mLuaEnv = new LuaEnv();
                mLuaEnv.AddLoader(MyFunction.Instance.GetLuaFile);
            }
            return mLuaEnv;
        }
    }

    /// <summary>
    /// Called once a frame, after the network messages.
    /// </summary>
    public void UpdateLua()
    {
        LuaEnv.Tick();
    }
}
