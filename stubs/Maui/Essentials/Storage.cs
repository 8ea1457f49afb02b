// Stand-in for MAUI Essentials' Preferences: the phone's stored values, kept in the file the host names (MauiStubs.Phone).
using System.Globalization;
using System.Text.Json;
using MauiStubs;

namespace Microsoft.Maui.Storage;

public static class Preferences
{
    static Dictionary<string, string> values = new();
    static string loadedFrom;

    static Dictionary<string, string> Values
    {
        get
        {
            if (Phone.PreferencesFile != loadedFrom)
            {
                loadedFrom = Phone.PreferencesFile;
                values = loadedFrom != null && File.Exists(loadedFrom)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(loadedFrom))
                    : new();
            }
            return values;
        }
    }

    public static T Get<T>(string key, T defaultValue) =>
        Values.TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

    public static void Set<T>(string key, T value)
    {
        Values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        Save();
    }

    public static void Clear()
    {
        Values.Clear();
        Save();
    }

    static void Save()
    {
        if (loadedFrom != null)
            File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
    }
}
