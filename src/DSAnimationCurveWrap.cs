/// <summary>
/// Exposes DSAnimationCurve to Lua through ToLua. Register declares the class with ScriptableObject
/// as its base and binds a constructor, equality, string conversion and an animationCurve property
/// to the static callbacks below. Each callback reads its arguments from the Lua stack at L, pushes
/// any result and returns how many values it pushed. Any C# exception is turned into a Lua error
/// through toluaL_exception.
/// </summary>
public class DSAnimationCurveWrap
{
	public static void Register(LuaInterface.LuaState L)
	{
		// BeginClass opens the class; every registration up to EndClass attaches to it, so this
		// order is required.
		L.BeginClass(typeof(DSAnimationCurve), typeof(UnityEngine.ScriptableObject), null);
		L.RegFunction("New", new LuaInterface.LuaCSFunction(_CreateDSAnimationCurve));
		L.RegFunction("__eq", new LuaInterface.LuaCSFunction(op_Equality));
		L.RegFunction("__tostring", new LuaInterface.LuaCSFunction(LuaInterface.ToLua.op_ToString));
		L.RegVar("animationCurve", new LuaInterface.LuaCSFunction(get_animationCurve), new LuaInterface.LuaCSFunction(set_animationCurve));
		L.EndClass();
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int _CreateDSAnimationCurve(System.IntPtr L)
	{
		try
		{
			int count = LuaInterface.LuaDLL.lua_gettop(L);

			// Only a call with no arguments constructs; any other argument count raises a Lua
			// error.
			if (count == 0)
			{
				DSAnimationCurve obj = new DSAnimationCurve();
				LuaInterface.ToLua.Push(L, obj);
				return 1;
			}
			else
			{
				return LuaInterface.LuaDLL.luaL_throw(L, "invalid arguments to ctor method: DSAnimationCurve.New");
			}
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int op_Equality(System.IntPtr L)
	{
		try
		{
			LuaInterface.ToLua.CheckArgsCount(L, 2);
			UnityEngine.Object obj1 = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 1);
			UnityEngine.Object obj2 = (UnityEngine.Object)LuaInterface.ToLua.ToObject(L, 2);
			// Both values are cast to UnityEngine.Object, so this uses Unity's overloaded equality
			// rather than plain reference comparison.
			bool o = obj1 == obj2;
			LuaInterface.LuaDLL.lua_pushboolean(L, o);
			return 1;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e);
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int get_animationCurve(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			DSAnimationCurve obj = (DSAnimationCurve)o;
			UnityEngine.AnimationCurve ret = obj.animationCurve;
			LuaInterface.ToLua.PushObject(L, ret);
			return 1;
		}
		catch (System.Exception e)
		{
			// o is passed with the nil-receiver message; it stays null if reading index 1 threw.
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index animationCurve on a nil value");
		}
	}

	[LuaInterface.MonoPInvokeCallbackAttribute(typeof(LuaInterface.LuaCSFunction))]
	static int set_animationCurve(System.IntPtr L)
	{
		object o = null;

		try
		{
			o = LuaInterface.ToLua.ToObject(L, 1);
			DSAnimationCurve obj = (DSAnimationCurve)o;
			// CheckObject requires index 2 to be an AnimationCurve before the assignment.
			UnityEngine.AnimationCurve arg0 = (UnityEngine.AnimationCurve)LuaInterface.ToLua.CheckObject<UnityEngine.AnimationCurve>(L, 2);
			obj.animationCurve = arg0;
			// A setter pushes nothing, so zero results are returned.
			return 0;
		}
		catch (System.Exception e)
		{
			return LuaInterface.LuaDLL.toluaL_exception(L, e, o, "attempt to index animationCurve on a nil value");
		}
	}
}
