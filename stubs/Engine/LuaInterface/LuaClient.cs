// Stand-in for tolua's LuaClient, LuaFileUtils, LuaResLoader and LuaConst: a MonoBehaviour that
// makes the Lua state on Awake, finds modules through its loader, binds, runs Main.lua and its Main,
// and closes the state on OnDestroy. LuaSocket's socket.core is not stood in for (no game server).
using System;
using System.IO;
using System.Text;
using System.Text.Json;
using KeraLua;
using UnityEngine;

namespace LuaInterface
{
    public static class LuaConst
    {
        public static string luaDir = Path.Combine(AppContext.BaseDirectory, "Lua");
        public static string luaResDir = Application.persistentDataPath + "/res";
        public static bool openLuaSocket = false;
    }

    public class LuaFileUtils
    {
        public static LuaFileUtils Instance { get; private set; }

        public LuaFileUtils()
        {
            Instance = this;
        }

        public virtual byte[] ReadFile(string fileName)
        {
            return ReadFile(LuaConst.luaDir, fileName);
        }

        protected static byte[] ReadFile(string dir, string fileName)
        {
            string path = Path.Combine(dir, fileName.Replace('.', '/') + ".lua");
            return File.Exists(path) ? File.ReadAllBytes(path) : null;
        }
    }

    public class LuaResLoader : LuaFileUtils
    {
        public override byte[] ReadFile(string fileName)
        {
            return ReadFile(LuaConst.luaResDir, fileName) ?? base.ReadFile(fileName);
        }
    }

    public class LuaClient : MonoBehaviour
    {
        public static LuaClient Instance { get; private set; }
        protected LuaState luaState;

        public static LuaState GetMainState()
        {
            return Instance.luaState;
        }

        protected virtual LuaFileUtils InitLoader()
        {
            return new LuaFileUtils();
        }

        protected virtual void OpenLibs()
        {
            luaState.lua.OpenLibs();
        }

        protected void OpenCJson()
        {
            luaState.lua.RequireF("cjson", LuaState.Wrap(L =>
            {
                Lua lua = Lua.FromIntPtr(L);
                lua.NewTable();
                lua.PushCFunction(LuaState.Wrap(l => Guard(l, s => s.PushString(Encode(s, 1)))));
                lua.SetField(-2, "encode");
                lua.PushCFunction(LuaState.Wrap(l => Guard(l, s => Decode(s, JsonDocument.Parse(s.ToString(1)).RootElement))));
                lua.SetField(-2, "decode");
                return 1;
            }), false);
            luaState.lua.Pop(1);
        }

        static int Guard(IntPtr L, Action<Lua> push)
        {
            try
            {
                push(Lua.FromIntPtr(L));
                return 1;
            }
            catch (Exception e)
            {
                return LuaDLL.toluaL_exception(L, e);
            }
        }

        static string Encode(Lua lua, int index)
        {
            switch (lua.Type(index))
            {
                case LuaType.Nil:
                    return "null";
                case LuaType.Boolean:
                    return lua.ToBoolean(index) ? "true" : "false";
                case LuaType.Number:
                    return lua.IsInteger(index) ? lua.ToInteger(index).ToString() : lua.ToNumber(index).ToString("R");
                case LuaType.String:
                    return JsonSerializer.Serialize(lua.ToString(index, false));
                case LuaType.Table:
                    index = lua.AbsIndex(index);
                    long length = lua.RawLen(index);
                    StringBuilder json = new StringBuilder();
                    lua.PushNil();
                    while (lua.Next(index))
                    {
                        json.Append(json.Length == 0 ? "" : ",");
                        json.Append(length > 0 ? "" : JsonSerializer.Serialize(lua.ToString(-2, false)) + ":").Append(Encode(lua, -1));
                        lua.Pop(1);
                    }
                    return length > 0 ? "[" + json + "]" : "{" + json + "}";
                default:
                    throw new LuaException("Cannot serialise " + lua.TypeName(index));
            }
        }

        static void Decode(Lua lua, JsonElement e)
        {
            switch (e.ValueKind)
            {
                case JsonValueKind.Object:
                    lua.NewTable();
                    foreach (JsonProperty p in e.EnumerateObject())
                    {
                        Decode(lua, p.Value);
                        lua.SetField(-2, p.Name);
                    }
                    break;
                case JsonValueKind.Array:
                    lua.NewTable();
                    int i = 0;
                    foreach (JsonElement item in e.EnumerateArray())
                    {
                        Decode(lua, item);
                        lua.RawSetInteger(-2, ++i);
                    }
                    break;
                case JsonValueKind.String:
                    lua.PushString(e.GetString());
                    break;
                case JsonValueKind.Number:
                    if (e.TryGetInt64(out long n))
                    {
                        lua.PushInteger(n);
                    }
                    else
                    {
                        lua.PushNumber(e.GetDouble());
                    }
                    break;
                case JsonValueKind.True:
                case JsonValueKind.False:
                    lua.PushBoolean(e.GetBoolean());
                    break;
                default:
                    // JSON null, like any other unhandled kind, pushes nil here. An object key
                    // whose value is null therefore disappears and an array keeps a hole, whereas
                    // lua-cjson decodes null to its cjson.null value.
                    lua.PushNil();
                    break;
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int LuaOpen_Mime_Core(IntPtr L)
        {
            Lua lua = Lua.FromIntPtr(L);
            lua.NewTable();
            // Here b64 encodes only its first argument and returns one value. LuaSocket's mime.b64
            // also takes a second chunk and returns a second value holding the unencoded
            // remainder.
            lua.PushCFunction(LuaState.Wrap(l => Guard(l, s => s.PushString(Convert.ToBase64String(s.ToBuffer(1))))));
            lua.SetField(-2, "b64");
            lua.PushCFunction(LuaState.Wrap(l => Guard(l, s => s.PushBuffer(Convert.FromBase64String(s.ToString(1))))));
            lua.SetField(-2, "unb64");
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int Loader(IntPtr L)
        {
            Lua lua = Lua.FromIntPtr(L);
            string name = lua.ToString(1);
            byte[] chunk = LuaFileUtils.Instance.ReadFile(name);
            if (chunk == null)
            {
                lua.PushString("\n\tno file '" + name + "' in LuaFileUtils");
                return 1;
            }
            return lua.LoadBuffer(chunk, "@" + name) == LuaStatus.OK ? 1 : -1;
        }

        /// <summary>
        /// Only Main is called here. tolua's LuaClient also starts its looper, which forwards
        /// Unity's update events to Lua, so no per-frame Lua events occur with this class.
        /// </summary>
        protected virtual void OnLoadFinished()
        {
            LuaFunction main = luaState.GetFunction("Main");
            main.Call();
            main.Dispose();
        }

        protected virtual void Awake()
        {
            Instance = this;
            InitLoader();
            luaState = new LuaState();
            OpenLibs();
            luaState.lua.GetGlobal("package");
            luaState.lua.GetField(-1, "searchers");
            luaState.lua.PushCFunction(LuaState.Wrap(Loader));
            luaState.lua.RawSetInteger(-2, 2);
            luaState.lua.Pop(2);
            LuaBinder.Bind(luaState);
            luaState.DoFile("Main");
            OnLoadFinished();
        }

        protected virtual void OnDestroy()
        {
            luaState.Dispose();
            if (Instance == this)
            {
                Instance = null;
            }
        }
    }
}
