// Stand-in for the phone itself: the state of its own services, which the host (example or tests) sets.
using Microsoft.Maui.Networking;

namespace MauiStubs;

public enum Finger { None, Match, NoMatch }

public record Alert(string Title, string Message, string Accept, string Cancel)
{
    internal TaskCompletionSource<bool> Answer { get; } = new();
}

public static class Phone
{
    /// <summary>File that keeps the stored preferences between runs; null keeps them in memory.</summary>
    public static string PreferencesFile { get; set; }

    public static NetworkAccess NetworkAccess { get; set; } = NetworkAccess.Internet;

    /// <summary>What the fingerprint reader answers.</summary>
    public static Finger Finger { get; set; } = Finger.None;

    /// <summary>Names of the permissions (e.g. "LocationWhenInUse") that the user denies.</summary>
    public static HashSet<string> DeniedPermissions { get; } = new();

    public static List<string> OpenedUrls { get; } = new();

    public static bool SettingsShown { get; set; }

    public static string AppVersion { get; set; } = "1.0";

    public static bool Closed { get; set; }

    /// <summary>How often the user refused each permission.</summary>
    internal static Dictionary<string, int> Refusals { get; } = new();

    /// <summary>The alert on screen, if any.</summary>
    public static Alert Alert { get; internal set; }

    /// <summary>A new phone: online, no finger reader, nothing denied, opened or shown.</summary>
    public static void Reset()
    {
        NetworkAccess = NetworkAccess.Internet;
        Finger = Finger.None;
        DeniedPermissions.Clear();
        Refusals.Clear();
        OpenedUrls.Clear();
        SettingsShown = false;
        Closed = false;
        AnswerAlert(false);
    }

    /// <summary>Presses a button of the alert on screen: true for accept, false for cancel.</summary>
    public static void AnswerAlert(bool accept)
    {
        var alert = Alert;
        Alert = null;
        alert?.Answer.TrySetResult(accept);
    }
}
