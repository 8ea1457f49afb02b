// Stand-in for MAUI Essentials' application model: main thread, browser, app info, permissions, theme.
using MauiStubs;

namespace Microsoft.Maui.ApplicationModel;

public enum AppTheme { Unspecified, Light, Dark }

public enum BrowserLaunchMode { SystemPreferred, External }

public enum PermissionStatus { Unknown, Denied, Disabled, Granted, Restricted, Limited }

public static class MainThread
{
    public static bool IsMainThread => MainLoop.Current?.Thread == Thread.CurrentThread;

    public static void BeginInvokeOnMainThread(Action action)
    {
        if (IsMainThread)
            action();
        else
            MainLoop.Current.Post(_ => action(), null);
    }

    public static Task InvokeOnMainThreadAsync(Action action) => InvokeOnMainThreadAsync(() =>
    {
        action();
        return Task.CompletedTask;
    });

    public static Task InvokeOnMainThreadAsync(Func<Task> action)
    {
        if (IsMainThread)
            return action();
        var done = new TaskCompletionSource();
        MainLoop.Current.Post(async _ =>
        {
            try
            {
                await action();
                done.SetResult();
            }
            catch (Exception ex)
            {
                done.SetException(ex);
            }
        }, null);
        return done.Task;
    }
}

public static class Browser
{
    /// <summary>
    /// Only records the uri for the host and reports true; no browser opens and the launch mode is
    /// ignored.
    /// </summary>
    public static Task<bool> OpenAsync(string uri, BrowserLaunchMode launchMode)
    {
        Phone.OpenedUrls.Add(uri);
        return Task.FromResult(true);
    }
}

public static class AppInfo
{
    public static void ShowSettingsUI() => Phone.SettingsShown = true;
}

public static class VersionTracking
{
    public static string CurrentVersion => Phone.AppVersion;
}

public static class Platform
{
    public static global::Android.App.Activity CurrentActivity { get; internal set; }
}

public static class Permissions
{
    public abstract class BasePermission
    {
        public virtual Task<PermissionStatus> CheckStatusAsync() => Task.FromResult(
            Phone.Refusals.ContainsKey(Name) ? PermissionStatus.Denied
            : Phone.DeniedPermissions.Contains(Name) ? PermissionStatus.Unknown
            : PermissionStatus.Granted);

        public virtual Task<PermissionStatus> RequestAsync()
        {
            if (!Phone.DeniedPermissions.Contains(Name))
            {
                Phone.Refusals.Remove(Name);
                return Task.FromResult(PermissionStatus.Granted);
            }
            Phone.Refusals[Name] = Phone.Refusals.GetValueOrDefault(Name) + 1;
            return Task.FromResult(PermissionStatus.Denied);
        }

        /// <summary>Android asks for a rationale after the first refusal, and no more once the user refused again.</summary>
        public virtual bool ShouldShowRationale() => Phone.Refusals.GetValueOrDefault(Name) == 1;

        string Name => GetType().Name;
    }

    public abstract class BasePlatformPermission : BasePermission
    {
        public virtual (string androidPermission, bool isRuntime)[] RequiredPermissions => [];
    }

    public class LocationWhenInUse : BasePlatformPermission
    {
    }

    public static Task<PermissionStatus> CheckStatusAsync<TPermission>() where TPermission : BasePermission, new() =>
        new TPermission().CheckStatusAsync();

    public static Task<PermissionStatus> RequestAsync<TPermission>() where TPermission : BasePermission, new() =>
        new TPermission().RequestAsync();

    public static bool ShouldShowRationale<TPermission>() where TPermission : BasePermission, new() =>
        new TPermission().ShouldShowRationale();
}
