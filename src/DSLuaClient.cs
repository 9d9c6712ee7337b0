/*
 * Customizes the Lua client: it picks the script loader from GameApplication.buildApp, turns on
 * the Lua socket option, and adds mime.core and cjson to the libraries. Reload drops a module from
 * package.loaded and package.preload so that a later require runs its file again. After scripts
 * load, the Lua globals OnApplicationPause and OnApplicationActive are cached, and the two relay
 * methods call them with no arguments when they were found.
 */
using UnityEngine;
using LuaInterface;

public class DSLuaClient : LuaClient
{
    protected override LuaFileUtils InitLoader()
    {
        if (GameApplication.Instance.buildApp)
        {
            return new LuaResLoader();
        }
        else
        {
            return base.InitLoader();
        }
    }

    protected override void OpenLibs()
    {
        LuaConst.openLuaSocket = true;
        base.OpenLibs();
		luaState.BeginPreLoad();
		// mime.core is registered as a preload entry, so require resolves it to LuaOpen_Mime_Core
		// without searching files.
		luaState.RegFunction("mime.core", LuaOpen_Mime_Core);
        luaState.EndPreLoad();
        OpenCJson();
    }

    public void Reload(string moduleFileName)
    {
        __ReLoad(moduleFileName, "loaded");
        __ReLoad(moduleFileName, "preload");
    }

    private void __ReLoad(string moduleFileName, string field)
    {
        // Stack: package, then package[field], then the value for the name. When that value is not
        // nil, name and nil are pushed and LuaSetTable(-4) targets the field table, clearing its
        // entry and popping those two. LuaPop(3) restores the stack on either branch.
        luaState.LuaGetGlobal("package");
        luaState.LuaGetField(-1, field);
        luaState.LuaPushString(moduleFileName);       /* arg name */
        luaState.LuaGetTable(-2);                                 /* package.loaded[name] or package.preload[name]*/
        if(!luaState.LuaIsNil(-1))
        {
            luaState.LuaPushString(moduleFileName);      /* arg name */
            luaState.LuaPushNil();
            luaState.LuaSetTable(-4);     
        }
        luaState.LuaPop(3);
    }

    LuaFunction _applicationPause;
    LuaFunction _applicationActive;
    protected override void OnLoadFinished()
    {
        base.OnLoadFinished();
        _applicationPause = luaState.GetFunction("OnApplicationPause", true);
        _applicationActive = luaState.GetFunction("OnApplicationActive", true);
    }

    public void OnApplicationPause1()
    {
        if (_applicationPause != null)
        {
            _applicationPause.BeginPCall();
            _applicationPause.PCall();
            _applicationPause.EndPCall();
        }
    }

    public void OnApplicationActive()
    {
        if (_applicationActive != null)
        {
            _applicationActive.BeginPCall();
            _applicationActive.PCall();
            _applicationActive.EndPCall();
        }
    }
}
