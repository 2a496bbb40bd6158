// Stand-in for the PlayerPrefsX asset-store script (ArrayPrefs): bool arrays kept in PlayerPrefs
// under the same key, as a string of '0' and '1'.
using UnityEngine;

public static class PlayerPrefsX
{
    public static bool SetBoolArray(string key, bool[] boolArray)
    {
        var chars = new char[boolArray.Length];
        for (int i = 0; i < chars.Length; i++) chars[i] = boolArray[i] ? '1' : '0';
        PlayerPrefs.SetString(key, new string(chars));
        return true;
    }

    /// <summary>The stored array; an empty array when the key is missing.</summary>
    public static bool[] GetBoolArray(string key)
    {
        string s = PlayerPrefs.GetString(key);
        var result = new bool[s.Length];
        for (int i = 0; i < s.Length; i++) result[i] = s[i] == '1';
        return result;
    }
}
