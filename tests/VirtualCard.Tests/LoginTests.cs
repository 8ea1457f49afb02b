using MauiStubs;
using Microsoft.Maui.Networking;
using Microsoft.Maui.Storage;
using VirtualCard.Helpers;
using VirtualCard.Pages.Views;
using Xunit;
using static VirtualCard.Tests.AppHost;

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
        Assert.Equal("ana123", Preferences.Get("UserPass", ""));
    }
}
