// Stand-in for tolua's LuaState, LuaFunction and LuaTable, over KeraLua (a real Lua 5.4).
using System;
using System.Collections.Generic;
using KeraLua;

namespace LuaInterface
{
    public delegate int LuaCSFunction(IntPtr L);

    public class LuaException : Exception
    {
        public LuaException(string message) : base(message)
        {
        }
    }

    public class LuaState : IDisposable
    {
        // tolua's classes: instance fields are read and written through the getters and setters
        // that RegVar gave, and the class's metamethods (names starting with __) go to the
        // metatable of its instances.
        const string ClassChunk = @"local cls, get, set, mt = ...
mt.__index = function(o, k) local g = get[k] if g then return g(o) end return cls[k] end
mt.__newindex = function(o, k, v) local s = set[k] if not s then error('field or property ' .. k .. ' does not exist') end s(o, v) end
for k, f in pairs(cls) do if k:sub(1, 2) == '__' then mt[k] = f end end";

        static readonly List<KeraLua.LuaFunction> _keep = new List<KeraLua.LuaFunction>();
        internal readonly Lua lua = new Lua(false);
        public readonly IntPtr L;
        int _target;
        string _className;

        public LuaState()
        {
            L = lua.Handle;
        }

        // A negative result from a LuaCSFunction raises the message on the stack as a Lua error,
        // once the function has returned.
        internal static KeraLua.LuaFunction Wrap(LuaCSFunction func)
        {
            KeraLua.LuaFunction wrapped = L =>
            {
                int n = func(L);
                return n < 0 ? Lua.FromIntPtr(L).Error() : n;
            };
            _keep.Add(wrapped);
            return wrapped;
        }

        public void BeginPreLoad()
        {
            lua.GetGlobal("package");
            lua.GetField(-1, "preload");
            _target = lua.GetTop();
        }

        public void EndPreLoad()
        {
            lua.Pop(2);
        }

        public void RegFunction(string name, LuaCSFunction func)
        {
            lua.PushCFunction(Wrap(func));
            lua.SetField(_target, name);
        }

        /// <summary>
        /// baseType is ignored here. tolua links the class to its base class so that inherited
        /// members resolve, and this code makes no such link.
        /// </summary>
        public void BeginClass(Type t, Type baseType, string name = null)
        {
            _className = name ?? t.Name;
            lua.NewMetaTable(t.FullName);
            lua.NewTable();
            lua.NewTable();
            lua.NewTable();
            _target = lua.GetTop();
        }

        public void RegVar(string name, LuaCSFunction get, LuaCSFunction set)
        {
            lua.PushCFunction(Wrap(get));
            lua.SetField(_target - 2, name);
            lua.PushCFunction(Wrap(set));
            lua.SetField(_target - 1, name);
        }

        public void EndClass()
        {
            lua.PushCopy(_target);
            lua.SetGlobal(_className);
            lua.LoadString(ClassChunk);
            foreach (int i in new[] { 0, -2, -1, -3 })
            {
                lua.PushCopy(_target + i);
            }
            Check(lua.PCall(4, 0, 0));
            lua.Pop(4);
        }

        public void LuaGetGlobal(string name)
        {
            lua.GetGlobal(name);
        }

        public void LuaGetField(int index, string name)
        {
            lua.GetField(index, name);
        }

        public void LuaPushString(string str)
        {
            lua.PushString(str);
        }

        public void LuaGetTable(int index)
        {
            lua.GetTable(index);
        }

        public bool LuaIsNil(int index)
        {
            return lua.IsNil(index);
        }

        public void LuaPushNil()
        {
            lua.PushNil();
        }

        public void LuaSetTable(int index)
        {
            lua.SetTable(index);
        }

        public void LuaPop(int amount)
        {
            lua.Pop(amount);
        }

        public LuaFunction GetFunction(string name, bool beLogMiss = true)
        {
            if (lua.GetGlobal(name) != LuaType.Function)
            {
                lua.Pop(1);
                return null;
            }
            return (LuaFunction)ToLua.ToObject(L, -1);
        }

        public T DoString<T>(string chunk)
        {
            int top = lua.GetTop();
            Check(lua.LoadString(chunk));
            Check(lua.PCall(0, 1, 0));
            T result = (T)ToLua.ToObject(L, -1);
            lua.SetTop(top);
            return result;
        }

        internal void DoFile(string fileName)
        {
            Check(lua.LoadBuffer(LuaFileUtils.Instance.ReadFile(fileName) ?? throw new LuaException("cannot open " + fileName), "@" + fileName));
            Check(lua.PCall(0, 0, 0));
        }

        internal void Check(LuaStatus status)
        {
            if (status != LuaStatus.OK)
            {
                string error = lua.ToString(-1);
                lua.Pop(1);
                throw new LuaException(error);
            }
        }

        public void Dispose()
        {
            lua.Close();
        }
    }

    public class LuaBaseRef : IDisposable
    {
        internal readonly Lua lua;
        int _ref;

        internal LuaBaseRef(Lua lua)
        {
            this.lua = lua;
            _ref = lua.Ref(LuaRegistry.Index);
        }

        internal void Push()
        {
            if (_ref == 0)
            {
                throw new LuaException("the " + GetType().Name + " has been disposed");
            }
            lua.RawGetInteger(LuaRegistry.Index, _ref);
        }

        public void Dispose()
        {
            lua.Unref(LuaRegistry.Index, _ref);
            _ref = 0;
        }
    }

    public class LuaFunction : LuaBaseRef
    {
        int _top;

        internal LuaFunction(Lua lua) : base(lua)
        {
        }

        public void BeginPCall()
        {
            _top = lua.GetTop();
            Push();
        }

        public void PCall()
        {
            LuaStatus status = lua.PCall(lua.GetTop() - _top - 1, -1, 0);
            if (status != LuaStatus.OK)
            {
                string error = lua.ToString(-1);
                lua.SetTop(_top);
                throw new LuaException(error);
            }
        }

        public void EndPCall()
        {
            lua.SetTop(_top);
        }

        public void Call(params object[] args)
        {
            BeginPCall();
            foreach (object arg in args)
            {
                ToLua.Push(lua.Handle, arg);
            }
            PCall();
            EndPCall();
        }

        public void Call<T1>(T1 arg1)
        {
            Call(new object[] { arg1 });
        }

        public void Call<T1, T2>(T1 arg1, T2 arg2)
        {
            Call(new object[] { arg1, arg2 });
        }
    }

    public class LuaTable : LuaBaseRef
    {
        internal LuaTable(Lua lua) : base(lua)
        {
        }

        /// <summary>
        /// This indexer is read-only here; tolua's LuaTable indexer also has a setter.
        /// </summary>
        public object this[string key]
        {
            get
            {
                Push();
                lua.GetField(-1, key);
                object value = ToLua.ToObject(lua.Handle, -1);
                lua.Pop(2);
                return value;
            }
        }
    }
}
