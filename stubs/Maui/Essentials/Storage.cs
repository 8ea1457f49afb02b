// Stand-in for MAUI Essentials' Preferences and SecureStorage: the phone's stored values, kept in the file the host
// names (MauiStubs.Phone), and its secure storage kept apart beside it (that name with the extension .secure.json).
using System.Globalization;
using System.Text.Json;
using MauiStubs;

namespace Microsoft.Maui.Storage;

public static class Preferences
{
    static readonly StoredValues values = new(() => Phone.PreferencesFile);

    public static T Get<T>(string key, T defaultValue) =>
        values.Values.TryGetValue(key, out var value) ? (T)Convert.ChangeType(value, typeof(T), CultureInfo.InvariantCulture) : defaultValue;

    public static void Set<T>(string key, T value)
    {
        values.Values[key] = Convert.ToString(value, CultureInfo.InvariantCulture);
        values.Save();
    }

    public static void Remove(string key)
    {
        values.Values.Remove(key);
        values.Save();
    }

    public static void Clear()
    {
        values.Values.Clear();
        values.Save();
    }
}

public static class SecureStorage
{
    static readonly StoredValues values = new(() => Phone.PreferencesFile == null ? null : Path.ChangeExtension(Phone.PreferencesFile, ".secure.json"));

    public static Task<string> GetAsync(string key) => Task.FromResult(values.Values.GetValueOrDefault(key));

    public static Task SetAsync(string key, string value)
    {
        values.Values[key] = value;
        values.Save();
        return Task.CompletedTask;
    }

    public static void RemoveAll()
    {
        values.Values.Clear();
        values.Save();
    }
}

/// <summary>Values kept in the file that the phone names now; null keeps them in memory.</summary>
sealed class StoredValues(Func<string> file)
{
    Dictionary<string, string> values = new();
    string loadedFrom;

    public Dictionary<string, string> Values
    {
        get
        {
            if (file() != loadedFrom)
            {
                loadedFrom = file();
                values = loadedFrom != null && File.Exists(loadedFrom)
                    ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(loadedFrom))
                    : new();
            }
            return values;
        }
    }

    public void Save()
    {
        // With no file named, Save writes nothing and the values last only for this process,
        // unlike MAUI, whose Preferences outlive the app.
        if (loadedFrom != null)
            File.WriteAllText(loadedFrom, JsonSerializer.Serialize(values));
    }
}
