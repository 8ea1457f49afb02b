/*
 * Checks how the company's colour, logo and name dress the pages after login, and that holding an
 * NFC tag changes nothing. A hex colour in ColorBackgroundTest becomes a page gradient of that
 * colour lightened by 0.8 and 0.6, and it fills the card and the QR border. A colour not in hex
 * form is not applied: the server's colour is used if it sends one, otherwise there is no gradient
 * and the card keeps its defaults.
 */
using Android.Nfc;
using MauiStubs;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using VirtualCard.Helpers;
using VirtualCard.Pages.Views;
using Xunit;
using static VirtualCard.Tests.AppHost;
using Controls = Microsoft.Maui.Controls;

namespace VirtualCard.Tests;

public class StyleAndNfcTests
{
    static Color ColorOf(string name) => Find<Controls.View>(name).BackgroundColor;

    static string Logo(string name) => Find<Controls.Image>(name).Source?.ToString();

    /// <summary>
    /// Null while the page background is not a linear gradient, which is how the tests tell that
    /// the colour has not been applied.
    /// </summary>
    static Color[] Gradient() => (Page.Background as Controls.LinearGradientBrush)?.GradientStops.Select(s => s.Color).ToArray();

    [Fact]
    public void CompanyColourLogoAndNameDressEveryPage()
    {
        NewPhone();
        Preferences.Set("ColorBackgroundTest", "#2E7D32");
        Preferences.Set("LogoCompany", "acme_logo.png");
        Preferences.Set("CompanyName", "Acme");
        Start();
        Login();
        Until(() => Page is ClockTypePage);
        // The expected stops come from the same ColorHelper the app uses, so the test checks which
        // colour and factors are chosen, not the lightening arithmetic.
        Color[] light = [Color.FromArgb(ColorHelper.LightenHexColor("#2E7D32", 0.8)), Color.FromArgb(ColorHelper.LightenHexColor("#2E7D32", 0.6))];
        // Each check waits for the gradient before comparing, since it may not be set yet when the
        // page first shows.
        Until(() => Gradient() != null);
        Assert.Equal(light, Gradient());

        Choose("VirtualCardLabel");
        Until(() => Gradient() != null);
        Assert.Equal(light, Gradient());
        Assert.Equal(Color.FromArgb("#2E7D32"), ColorOf("CardView"));
        Assert.Equal("acme_logo.png", Logo("CardLogo"));
        // The company name is put before "Virtual Card" in the card's title.
        Assert.Equal("Acme Virtual Card", Find<Controls.Label>("CardCompanyText").Text);

        Tap("SwitchLabel");
        Choose("QrCodeLabel");
        Until(() => Gradient() != null);
        Assert.Equal(light, Gradient());
        Assert.Equal(Color.FromArgb("#2E7D32"), ColorOf("BorderContainer"));
        Assert.Equal("acme_logo.png", Logo("CardLogo"));
    }

    [Fact]
    public void ColourNotInHexFormAndNoLogoLeaveTheServersColourOrTheDefaults()
    {
        NewPhone();
        // This value has no '#' and seven digits; the asserts below show that it is not applied.
        Preferences.Set("ColorBackgroundTest", "2E7D32A");
        Start();
        Login();
        Choose("VirtualCardLabel");
        // With no usable colour and none from this user's server, no gradient appears within 500
        // ms, and the card keeps its default colour, logo and title.
        Run(500);
        Assert.Null(Gradient());
        Assert.Equal(Color.FromArgb("#4B7FB3"), ColorOf("CardView"));
        Assert.Equal("logowhite.png", Logo("CardLogo"));
        Assert.Equal("Virtual Card", Find<Controls.Label>("CardCompanyText").Text);

        NewPhone();
        Preferences.Set("ColorBackgroundTest", "2E7D32A");
        Start();
        Login("eva", "eva123"); // her company's server sends #8E24AA
        Choose("VirtualCardLabel");
        // The server's colour replaces the unusable preference.
        Until(() => Gradient() != null);
        Assert.Equal(Color.FromArgb("#8E24AA"), ColorOf("CardView"));
    }

    [Fact]
    public void NfcTagHeldIsIgnored()
    {
        NewPhone();
        Start();
        Login();
        Choose("QrCodeLabel");
        var page = Page;
        // Holding a tag while the QR page is up must leave the same page instance and raise no
        // alert or popup.
        NfcAdapter.Default.HoldTag();
        Run(500);
        Assert.Same(page, Page);
        Assert.Null(Phone.Alert);
        Assert.Null(Popup);
    }
}
