// Stand-in for tolua's ToLua, LuaDLL and binding attributes, over KeraLua: a C# object reaches Lua
// as a userdata holding its index, with the metatable of its class where one is registered.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using KeraLua;

namespace LuaInterface
{
    public class MonoPInvokeCallbackAttribute : Attribute
    {
        public MonoPInvokeCallbackAttribute(Type type)
        {
        }
    }

    public class NoToLuaAttribute : Attribute
    {
    }

    public static class LuaDLL
    {
        public static int lua_gettop(IntPtr L)
        {
            return Lua.FromIntPtr(L).GetTop();
        }

        public static void lua_pushboolean(IntPtr L, bool value)
        {
            Lua.FromIntPtr(L).PushBoolean(value);
        }

        public static int luaL_throw(IntPtr L, string message)
        {
            Lua.FromIntPtr(L).PushString(message);
            return -1;
        }

        public static int toluaL_exception(IntPtr L, Exception e)
        {
            return luaL_throw(L, e.Message);
        }

        public static int toluaL_exception(IntPtr L, Exception e, object o, string msg)
        {
            return luaL_throw(L, o == null ? msg : e.Message);
        }
    }

    public static class ToLua
    {
        static readonly List<object> _objects = new List<object>();

        public static void Push(IntPtr L, object o)
        {
            Lua lua = Lua.FromIntPtr(L);
            switch (o)
            {
                case null:
                    lua.PushNil();
                    break;
                case bool b:
                    lua.PushBoolean(b);
                    break;
                case string s:
                    lua.PushString(s);
                    break;
                // Only int and long become Lua integers, and only float and double become Lua
                // numbers. Other numeric types such as short or uint fall to the userdata branch,
                // unlike tolua, which pushes them as numbers.
                case int or long:
                    lua.PushInteger(Convert.ToInt64(o));
                    break;
                case float or double:
                    lua.PushNumber(Convert.ToDouble(o));
                    break;
                case LuaBaseRef r:
                    r.Push();
                    break;
                default:
                    // Every push adds a new slot and a new userdata, and nothing frees them. The
                    // same object pushed twice therefore gives two userdata that are not equal in
                    // Lua, while tolua reuses one userdata per live object and releases it on
                    // collection.
                    Marshal.WriteInt32(lua.NewUserData(sizeof(int)), _objects.Count);
                    _objects.Add(o);
                    for (Type t = o.GetType(); t != null; t = t.BaseType)
                    {
                        if (lua.GetMetaTable(t.FullName) == LuaType.Table)
                        {
                            lua.SetMetaTable(-2);
                            break;
                        }
                        lua.Pop(1);
                    }
                    break;
            }
        }

        public static void PushObject(IntPtr L, object o)
        {
            Push(L, o);
        }

        public static object ToObject(IntPtr L, int stackPos)
        {
            Lua lua = Lua.FromIntPtr(L);
            switch (lua.Type(stackPos))
            {
                case LuaType.Boolean:
                    return lua.ToBoolean(stackPos);
                case LuaType.Number:
                    return lua.ToNumber(stackPos);
                case LuaType.String:
                    return lua.ToString(stackPos, false);
                case LuaType.UserData:
                    return _objects[Marshal.ReadInt32(lua.ToUserData(stackPos))];
                case LuaType.Function:
                    lua.PushCopy(stackPos);
                    return new LuaFunction(lua);
                case LuaType.Table:
                    lua.PushCopy(stackPos);
                    return new LuaTable(lua);
                default:
                    return null;
            }
        }

        public static T CheckObject<T>(IntPtr L, int stackPos)
        {
            object o = ToObject(L, stackPos);
            if (o != null && !(o is T))
            {
                throw new LuaException(string.Format("bad argument #{0} ({1} expected, got {2})", stackPos, typeof(T).FullName, o.GetType().FullName));
            }
            return (T)o;
        }

        public static void CheckArgsCount(IntPtr L, int count)
        {
            int n = LuaDLL.lua_gettop(L);
            if (n != count)
            {
                throw new LuaException(string.Format("no overload for method takes '{0}' arguments", n));
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        public static int op_ToString(IntPtr L)
        {
            Lua.FromIntPtr(L).PushString(ToObject(L, 1)?.ToString());
            return 1;
        }
    }
}
