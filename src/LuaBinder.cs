/*
 * Registers DSAnimationCurveWrap's bindings with the given Lua state.
 */
using LuaInterface;

public static class LuaBinder
{
	public static void Bind(LuaState L)
	{
		DSAnimationCurveWrap.Register(L);
	}
}
