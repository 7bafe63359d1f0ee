/*
 * Wraps one boolean remote setting. Update reads it with its default value and caches the result,
 * which Value and TestSummary report. For example, desc "x" with a cached true gives "x-1".
 */
using UnityEngine;

internal class UnityABTestData
{
    public UnityABTestData(string key, string desc, bool def)
    {
        this.key = key;
        this.desc = desc;
        this.def = def;
    }

    public bool Update()
    {
        value = UnityEngine.RemoteSettings.GetBool(key, def);
        return value;
    }

    public string TestSummary => desc + "-" + (value ? "1" : "0");
    public bool Value => value;
    public bool IsLoaded => UnityEngine.RemoteSettings.HasKey(key);

    private string key;
    private bool value;
    private string desc;
    private bool def;
}
