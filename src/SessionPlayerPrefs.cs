/*
 * In-memory set of flag keys that lasts only while the static dictionary lives, since nothing is
 * persisted. SetKey marks a key, HasKey tests it and DeleteAll clears all keys.
 */
using System.Collections.Generic;

public static class SessionPlayerPrefs
{
	private static readonly Dictionary<string, bool> boolDic = new Dictionary<string, bool>();

	public static void SetKey(string key)
	{
		SetBool(key, true);
	}

	private static void SetBool(string key, bool value)
	{
		if (HasKey(key))
			boolDic[key] = value;
		else
			boolDic.Add(key, value);
	}

	public static bool HasKey(string key) => boolDic.ContainsKey(key);

	internal static void DeleteAll()
	{
		boolDic.Clear();
	}
}
