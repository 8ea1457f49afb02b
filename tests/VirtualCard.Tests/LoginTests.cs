/*
 * Checks login end to end: a successful login lands on ClockTypePage and stores the user model,
 * card id and password, while each failure shows its own popup and leaves the login page with no
 * user model. The offline test chains online logins and offline restarts to show that an offline
 * login needs an earlier online login by the same user, an account that allows offline use, and
 * the matching password.
 */
using MauiStubs;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using VirtualCard.Helpers;
using VirtualCard.Pages.Views;
using VirtualCard.Services;
using Xunit;
using static VirtualCard.Tests.AppHost;
using Texts = VirtualCard.Resources.Texts.Texts;

namespace VirtualCard.Tests;

public class LoginTests
{
    [Fact]
    public void LoginReachesClockTypePageAndSavesTheUser()
    {
        NewPhone();
        Start();
        Assert.IsType<LoginPage>(Page);

        Login();

        Until(() => Page is ClockTypePage);
        Assert.Equal("Ana García", Settings.UserModel.Name);
        Assert.Equal("1001", Preferences.Get("CardId", ""));
        Assert.Equal("ana123", SecureStorage.GetAsync("UserPass").Result);
        Assert.Empty(Preferences.Get("UserPass", "")); // the password is kept in secure storage only
    }

    [Fact]
    public void LoginAfterAChosenTypeGoesToThatPage()
    {
        NewPhone();
        // This test has no asserts of its own beyond those inside LoginWithTypeChosen.
        LoginWithTypeChosen(qrCode: true);
    }

    [Fact]
    public void LoginErrorsShowInThePopupAndStayOnLoginPage()
    {
        NewPhone();
        Start();

        // Failures are tried in order on one page: empty password, wrong password, a user with no
        // card, then an endpoint the login cannot reach.
        Login(password: "");
        Until(() => Popup == Texts.LoginService_NoCredentials);
        Login(password: "wrong");
        // This message is matched as a literal string, while the other failure messages come from
        // Texts.
        Until(() => Popup == "Wrong company, user or password");
        Login("nocard", "nocard123");
        Until(() => Popup == Texts.Error_UserNotHaveIdCard);
        // The generic error text holds a {0} placeholder, so only the part before it is compared.
        NetworkService.BASE_ENDPOINT = "http://127.0.0.1:9";
        Login();
        Until(() => Popup?.StartsWith(Texts.Error_GenericError.Split("{0}")[0]) == true);

        Assert.IsType<LoginPage>(Page);
        Assert.Null(Settings.UserModel);
    }

    [Fact]
    public void OfflineLoginNeedsTheSameSavedUserWithOfflineAccess()
    {
        NewPhone();
        // With no network and nothing stored, the first login fails as never logged in online.
        Phone.NetworkAccess = NetworkAccess.None;
        Start();
        Login();
        Until(() => Popup == Texts.LoginService_NeverLoginOnline);

        // Logs the given user in online so the app stores that user, then restarts offline so that
        // the next Login is judged against what was stored.
        void LogInOnlineThenRestartOffline(string user, string password)
        {
            Phone.NetworkAccess = NetworkAccess.Internet;
            Start();
            Login(user, password);
            Until(() => Page is ClockTypePage);
            Phone.NetworkAccess = NetworkAccess.None;
            Start();
        }
        LogInOnlineThenRestartOffline("eva", "eva123");
        // This user logged in online, but the stored account lacks offline access, so the offline
        // login is refused.
        Login("eva", "eva123");
        Until(() => Popup == Texts.LoginService_OfflineDenied);
        LogInOnlineThenRestartOffline("ana", "ana123");
        // The stored user with a different password counts as not the same user; the stored
        // credentials then succeed offline.
        Login("ana", "other");
        Until(() => Popup == Texts.LoginService__NotSameUser);
        Login();
        Until(() => Page is ClockTypePage);
    }
}
