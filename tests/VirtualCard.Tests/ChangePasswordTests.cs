/*
 * Tests the change-password page against the company server. A user who must change his password
 * changes it and can then log in only with the new one. Each invalid form is refused with its own
 * popup while the stored password stays the same. Each test drives the page through Change and
 * waits on popup texts or page types run by AppHost's loop.
 */
using MauiStubs;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using VirtualCard.Pages.Views;
using Xunit;
using Texts = VirtualCard.Resources.Texts.Texts;

namespace VirtualCard.Tests;

using static AppHost;

public class ChangePasswordTests
{
    static void Change(string current, string password, string repeat)
    {
        Type("CurrentPassEntry", current);
        Type("NewPasswordEntry", password);
        Type("RepeatNewPassEntry", repeat);
        Find<Button>("ChangePassButton").SendClicked();
    }

    // Uses up luis on the server: his password becomes luis456 and he no longer must change it.
    [Fact]
    public void UserWhoMustChangeThePasswordChangesItOnTheServer()
    {
        NewPhone();
        Start();
        Login("luis", "luis123");
        Until(() => Page is ChangePasswordPage);

        Change("luis123", "luis456", "luis456");
        // A successful change stores the new password in SecureStorage and returns the app to the
        // login page.
        Until(() => Popup == Texts.ChangedPassword);
        Until(() => Page is LoginPage);
        Assert.Equal("luis456", SecureStorage.GetAsync("UserPass").Result);

        Login("luis", "luis123");
        // The old password now fails with the server's own login message, not a text from the
        // app's resources.
        Until(() => Popup == "Wrong company, user or password");
        Login("luis", "luis456");
        Until(() => Page is ClockTypePage);
    }

    [Fact]
    public void ChangeIsRefusedBeforeTheServerWhenAFieldIsWrong()
    {
        NewPhone();
        LoginWithTypeChosen(qrCode: true);
        Tap("PasswordIconLabel");
        Until(() => Page is ChangePasswordPage);

        Phone.NetworkAccess = NetworkAccess.None;
        // Offline, the change stops with the device-offline popup; each later call breaks a single
        // rule to reach one specific check.
        Change("ana123", "new1", "new1");
        Until(() => Popup == Texts.Error_DeviceOffline);
        Phone.NetworkAccess = NetworkAccess.Internet;
        Change("ana123", "", "new1");
        Until(() => Popup == Texts.Error_AllFieldsNotFilled);
        Change("wrong", "new1", "new1");
        Until(() => Popup == Texts.Error_OldPasswordNotCorrect);
        Change("ana123", "ana123", "ana123");
        Until(() => Popup == Texts.Error_SameOldAndNew);
        Change("ana123", "new1", "new2");
        Until(() => Popup == Texts.Error_NewAndRepeatAreDifferent);

        // Extra loop time lets any late request or navigation happen before checking that the page
        // and stored password did not change.
        Run(300);
        Assert.IsType<ChangePasswordPage>(Page);
        Assert.Equal("ana123", SecureStorage.GetAsync("UserPass").Result);
    }
}
