using Android.Runtime;
using MauiStubs;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using VirtualCard.Helpers;
using VirtualCard.Pages.Views;
using VirtualCard.Services;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace VirtualCard.Tests;

/// <summary>Starts the company server stand-in once, and the app on the test's thread as Android does.</summary>
public static class AppHost
{
    /// <summary>
    /// Port 0 lets the system pick a free port. Task.Run keeps the server's blocking start off the
    /// test thread's MainLoop context, which nothing drains yet. Every test in the run shares this
    /// one server and its changed users.
    /// </summary>
    static readonly Lazy<string> server = new(() => Task.Run(() =>
        CompanyServer.Start("http://127.0.0.1:0", Path.Combine(AppContext.BaseDirectory, "users.json")).Urls.First()).Result);

    public static MainLoop Loop { get; private set; }

    public static string Server => server.Value;

    /// <summary>A phone with nothing saved, online, Bluetooth on, no finger reader; the app not started.</summary>
    public static void NewPhone()
    {
        // Each test gets a new loop, so work queued by an earlier test never runs.
        Loop = MainLoop.Install();
        // Clears whichever file Phone.PreferencesFile names now, or the values in memory when it
        // names none.
        Preferences.Clear();
        SecureStorage.RemoveAll();
        Phone.Reset();
        Radio.Reset();
        // Settings is static and outlives a test, so the previous app's login state is undone
        // here.
        Settings.UserModel = null;
        Settings.IsLoginRequired = false;
        Settings.NeedNavigateToLogin = false;
        Settings.IsShowingMessage = false;
        NetworkService.BASE_ENDPOINT = Server;
    }

    /// <summary>Android's start: the application, then the activity created and resumed.</summary>
    public static void Start()
    {
        // Calling Start again acts as a restart of the app that reads what the earlier run saved.
        new MainApplication(IntPtr.Zero, JniHandleOwnership.DoNotTransfer).OnCreate();
        var activity = new MainActivity();
        activity.PerformCreate(null);
        activity.PerformResume();
        // Gives the startup's posted and async work time to settle on the first page.
        Run(300);
    }

    public static void Run(int milliseconds) => Loop.RunFor(TimeSpan.FromMilliseconds(milliseconds));

    /// <summary>
    /// Fails the test once the time runs out. The loop keeps running queued work while it waits.
    /// </summary>
    public static void Until(Func<bool> condition, int milliseconds = 5000) =>
        Xunit.Assert.True(Loop.RunUntil(condition, TimeSpan.FromMilliseconds(milliseconds)), "timed out");

    public static Page Page => ((NavigationPage)Application.Current.MainPage).CurrentPage;

    public static T Find<T>(string name) => (T)Page.FindByName(name);

    /// <summary>The text of the error or message popup of the current page, while it shows.</summary>
    public static string Popup => Find<View>("Popup").TranslationY == 0 ? Find<View>("Popup").FindByName<Label>("DescriptionLabel")?.Text : null;

    public static void Type(string entry, string text) => Find<Entry>(entry).Text = text;

    public static void Tap(string name) => Find<View>(name).SendTapped();

    /// <summary>Logs in ana through the login page's own button.</summary>
    public static void Login(string user = "ana", string password = "ana123")
    {
        Type("HostEntry", "acme");
        Type("UserEntry", user);
        Type("PassEntry", password);
        Find<Button>("LoginButton").SendClicked();
    }

    /// <summary>Starts with the type chosen before, logs ana in and waits for that page.</summary>
    public static void LoginWithTypeChosen(bool qrCode)
    {
        // Both keys make the app skip ClockTypePage after login.
        Preferences.Set("IsUserChoise", true);
        Preferences.Set("IsQrCodeSelected", qrCode);
        Start();
        Login();
        Until(() => qrCode ? Page is QrcodePage : Page is VirtualCardPage);
    }

    /// <summary>On ClockTypePage (waited for), taps the tile around a label (VirtualCardLabel, QrCodeLabel); waits for the next page.</summary>
    public static void Choose(string label)
    {
        // The tile is the label's grandparent.
        Until(() => Page is ClockTypePage);
        ((View)Find<Label>(label).Parent.Parent).SendTapped();
        Until(() => Page is not ClockTypePage);
    }
}
