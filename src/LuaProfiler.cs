/*
 * Records sample names in a list whose indexes serve as ids; BeginSample only checks an id by
 * indexing it.
 */
using System.Collections.Generic;

public static class LuaProfiler
{
	public static void Clear()
	{
		// Clears every id issued so far; using an old one afterwards throws unless it has been
		// issued again.
		list.Clear();
	}

	public static int GetID(string name)
	{
		int result = list.Count;
		list.Add(name);
		return result;
	}

	public static void BeginSample(int id)
	{
		_ = list[id];
	}

	public static void EndSample()
	{
	}

	public static List<string> list = new List<string>();
}
