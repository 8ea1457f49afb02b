/*
 * Drives the login page on a fresh phone state and checks its controls: the clear buttons and the
 * password reveal, the auto-login checkbox that carries credentials into the next Start, the
 * biometrics toggle whose outcome follows the finger set on Phone, the server switch that rewrites
 * a preference and NetworkService.BASE_ENDPOINT together, and the exit prompt on back. Each test
 * calls NewPhone before Start. Later Start calls within a test are how persistence is checked: the
 * asserts after them read what the page restored from storage.
 */
using MauiStubs;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Storage;
using VirtualCard.Pages.Views;
using VirtualCard.Services;
using Xunit;
using Texts = VirtualCard.Resources.Texts.Texts;

namespace VirtualCard.Tests;

using static AppHost;

public class LoginPageTests
{
    [Fact]
    public void ClearButtonsShowPasswordAndVersion()
    {
        NewPhone();
        Start();
        Type("HostEntry", "acme");
        Type("UserEntry", "ana");
        Type("PassEntry", "ana123");

        // HostX and UserX are the clear buttons beside the host and user entries.
        Tap("HostX");
        Tap("UserX");
        Assert.Equal("", Find<Entry>("HostEntry").Text);
        Assert.Equal("", Find<Entry>("UserEntry").Text);
        // The reveal icon toggles IsPassword, so a second tap must return the entry to masked.
        Tap("ShowPassIcon");
        Assert.False(Find<Entry>("PassEntry").IsPassword);
        Tap("ShowPassIcon");
        Assert.True(Find<Entry>("PassEntry").IsPassword);
        Assert.Equal("App v. " + Phone.AppVersion, Find<Label>("VersionLabel").Text);
    }

    [Fact]
    public void AutoLoginKeepsTheUserForTheNextStart()
    {
        NewPhone();
        Start();
        // Checking the box alone stores the Saved flag, before any login happens.
        Find<CheckBox>("CheckboxAutoLogin").IsChecked = true;
        Assert.True(Preferences.Get("Saved", false));
        // Login with no arguments uses the default credentials, which the asserts after the next
        // Start expect back in the entries.
        Login();
        Until(() => Page is ClockTypePage);

        Start();
        Assert.Equal("ana", Find<Entry>("UserEntry").Text);
        Assert.Equal("ana123", Find<Entry>("PassEntry").Text);

        // Unchecking drops the saved password for the next Start, while the host is still
        // restored.
        Find<CheckBox>("CheckboxAutoLogin").IsChecked = false;
        Start();
        Assert.Equal("acme", Find<Entry>("HostEntry").Text);
        Assert.Equal("", Find<Entry>("PassEntry").Text);
    }

    [Fact]
    public void BiometricsTurnOnWithTheFingerAndAreAskedBeforeLogin()
    {
        NewPhone();
        Start();
        // The toggle is the first child of BiometricsGrid and is driven through its tap gesture,
        // not by a Tap on a name.
        var toggle = (View)Find<Grid>("BiometricsGrid").Children[0];
        toggle.SendTapped();
        // With no finger outcome set, the first tap reports biometrics as unavailable and leaves
        // the preference off.
        Until(() => Popup == Texts.BiometricService_BiometricNotAvaible);
        Assert.False(Preferences.Get("BiometricsEnabled", false));

        Phone.Finger = Finger.Match;
        toggle.SendTapped();
        Until(() => Preferences.Get("BiometricsEnabled", false));

        // Once enabled, biometrics are asked before login: a non-matching finger shows the
        // not-recognized popup, and 300 ms later the login page is still shown.
        Phone.Finger = Finger.NoMatch;
        Login();
        Until(() => Popup == Texts.BiometricService_UserNotRecognized);
        Run(300);
        Assert.IsType<LoginPage>(Page);
        Phone.Finger = Finger.Match;
        Login();
        Until(() => Page is ClockTypePage);
    }

    [Fact]
    public void ServerSwitchChangesTheServerAndIsRemembered()
    {
        NewPhone();
        Start();
        Assert.Equal("netTime 6\nWelviNix", Find<Label>("EndPointLabel").Text);

        // Each tap flips the IsNetOne preference, the label and the static BASE_ENDPOINT together,
        // and a fresh Start must show the flipped label.
        Tap("SwitchFrameContainer");
        Assert.Equal("netTime one\n", Find<Label>("EndPointLabel").Text);
        Assert.True(Preferences.Get("IsNetOne", false));
        Assert.Equal("https://one.backend.example:8092", NetworkService.BASE_ENDPOINT);
        Start();
        Assert.Equal("netTime one\n", Find<Label>("EndPointLabel").Text);

        Tap("SwitchFrameContainer");
        // Reading with a default of true proves the key was written as false, not just removed.
        Assert.False(Preferences.Get("IsNetOne", true));
        Assert.Equal("https://six.backend.example:81", NetworkService.BASE_ENDPOINT);
    }

    [Fact]
    public void BackAsksAndClosesTheApp()
    {
        NewPhone();
        Start();
        // Answering no to the Exit alert leaves the app open after 100 ms; answering yes to the
        // next one closes it.
        Application.Current.MainPage.SendBackButtonPressed();
        Until(() => Phone.Alert?.Message == Texts.Exit);
        Phone.AnswerAlert(false);
        Run(100);
        Assert.False(Phone.Closed);

        Application.Current.MainPage.SendBackButtonPressed();
        Until(() => Phone.Alert != null);
        Phone.AnswerAlert(true);
        Until(() => Phone.Closed);
    }
}
