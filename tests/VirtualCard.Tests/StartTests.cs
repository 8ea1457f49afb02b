/*
 * Checks what Start does with credentials saved for auto-login. With complete data it opens the
 * page of the stored type at once and then logs in again. With a missing card id, or a password
 * the server refuses, it ends on the login page. SaveAutoLogin writes the keys that a login and a
 * type choice store.
 */
using MauiStubs;
using Label = Microsoft.Maui.Controls.Label;
using Microsoft.Maui.Storage;
using VirtualCard.Helpers;
using VirtualCard.Pages.Views;
using Xunit;
using static VirtualCard.Tests.AppHost;
using Texts = VirtualCard.Resources.Texts.Texts;

namespace VirtualCard.Tests;

public class StartTests
{
    /// <summary>
    /// Writes the preferences and the secured password that an earlier auto-login leaves; pass and
    /// card can be overridden to build the failing cases.
    /// </summary>
    static void SaveAutoLogin(string pass = "ana123", string card = "1001")
    {
        foreach (var (key, value) in new[] { ("UserHost", "acme"), ("UserUser", "ana"), ("UserName", "Ana García"), ("CardId", card) })
            Preferences.Set(key, value);
        SecureStorage.SetAsync("UserPass", pass).Wait();
        Preferences.Set("Saved", true);
        Preferences.Set("IsUserChoise", true);
        Preferences.Set("IsQrCodeSelected", true);
    }

    [Fact]
    public void AutoLoginStartShowsTheChosenPageAndLogsInAgain()
    {
        NewPhone();
        SaveAutoLogin();
        Start();

        // The chosen page is already shown before the login finishes, which the Until on the next
        // line waits for.
        Assert.IsType<QrcodePage>(Page);
        Until(() => !Settings.IsLoginRequired);
        Assert.True(Preferences.Get("HasOffline", false)); // saved from the server's answer
        Assert.Equal("1001", Find<Label>("IdLabel").Text);

        NewPhone();
        SaveAutoLogin();
        // With only the QR flag cleared and the user-choice flag still set, Start opens the
        // virtual card page.
        Preferences.Set("IsQrCodeSelected", false);
        Start();
        Assert.IsType<VirtualCardPage>(Page);
        Until(() => !Settings.IsLoginRequired);
    }

    [Fact]
    public void StartWithIncompleteUserOrRefusedLoginEndsOnLoginPage()
    {
        NewPhone();
        SaveAutoLogin(card: "");
        Start();
        Assert.IsType<LoginPage>(Page);

        NewPhone();
        // A wrong saved password lets Start try the login, which is refused; the error alert must
        // be accepted before the login page shows.
        SaveAutoLogin(pass: "wrong");
        Start();
        Until(() => Phone.Alert != null);
        Assert.Equal(Texts.LoginFast_Error, Phone.Alert.Message);
        Phone.AnswerAlert(true);
        Until(() => Page is LoginPage);
    }
}
