/*
 * Covers what follows login. The choice between QR code and virtual card on ClockTypePage is
 * stored as three preference flags. The QR page shows the user and a code that starts with the
 * card id and is replaced about every 5 s, while a circular progress bar fills and turns from blue
 * to red near the end of each cycle. The last test checks the QR page's privacy link, the
 * change-password round trip and logout.
 */
using System.Diagnostics;
using MauiStubs;
using Label = Microsoft.Maui.Controls.Label;
using Microsoft.Maui.Graphics;
using Microsoft.Maui.Storage;
using VirtualCard.Pages.ContentViews;
using VirtualCard.Pages.Views;
using Xunit;
using ZXing.Net.Maui.Controls;
using static VirtualCard.Tests.AppHost;

namespace VirtualCard.Tests;

public class QrAndClockTypeTests
{
    /// <summary>
    /// Reads the flags in the order QR, card, user-choice; each defaults to false, so an unset key
    /// reads the same as a cleared one.
    /// </summary>
    static (bool, bool, bool) Choice() => (Preferences.Get("IsQrCodeSelected", false),
        Preferences.Get("IsVirtualCardSelected", false), Preferences.Get("IsUserChoise", false));

    [Fact]
    public void ChosenTypeIsRememberedAndSwitchedFromItsPage()
    {
        NewPhone();
        Start();
        Login();
        Choose("QrCodeLabel");
        Assert.IsType<QrcodePage>(Page);
        Assert.Equal((true, false, true), Choice());

        // SwitchLabel returns from the chosen page to the type picker, and the new choice replaces
        // both type flags.
        Tap("SwitchLabel");
        Choose("VirtualCardLabel");
        Assert.IsType<VirtualCardPage>(Page);
        Assert.Equal((false, true, true), Choice());
    }

    [Fact]
    public void QrPageShowsTheUserAndACodeRenewedEvery5s()
    {
        NewPhone();
        Start();
        Login();
        Choose("QrCodeLabel");
        Assert.Equal(("Ana García", "acme", "1001"), (Find<Label>("NameLabel").Text, Find<Label>("HostLabel").Text, Find<Label>("IdLabel").Text));
        var qr = Find<BarcodeGeneratorView>("BarcodeGenerator");
        var bar = Find<CircularProgressBar>("ProgressBar");
        Until(() => qr.Value != null);
        var first = qr.Value;
        // Timing starts when the first code appears, so the renewal interval is measured from
        // then.
        var shown = Stopwatch.StartNew();
        Assert.StartsWith("1001;", first);
        Assert.NotNull(qr.Matrix);

        // After 1.5 s of a 5 s cycle the progress should be near 0.3; the range from 0.15 to 0.5
        // leaves slack for timing.
        Run(1500);
        Assert.InRange(bar.Progress, 0.15, 0.5);
        Assert.Equal(Color.FromArgb("#277ED5"), bar.Color);
        Until(() => bar.Progress >= 0.85);
        Assert.Equal(Color.FromArgb("#F72701"), bar.Color);

        // 4.5 to 7 s brackets the 5 s renewal with room for delay; progress then restarts, so 1 s
        // later it sits near 0.2 and is blue again.
        Until(() => qr.Value != first);
        Assert.InRange(shown.ElapsedMilliseconds, 4500, 7000);
        Assert.StartsWith("1001;", qr.Value);
        Run(1000);
        Assert.InRange(bar.Progress, 0.1, 0.3);
        Assert.Equal(Color.FromArgb("#277ED5"), bar.Color);
    }

    [Fact]
    public void QrPageLinksOpenPrivacyAndChangePasswordAndLogOut()
    {
        NewPhone();
        LoginWithTypeChosen(qrCode: true);
        Tap("CircleInfoLabel");
        Until(() => Phone.OpenedUrls.Contains("https://www.company.example/es/politica-de-privacidad"));

        Tap("PasswordIconLabel");
        Until(() => Page is ChangePasswordPage);
        Tap("BackButton");
        Until(() => Page is QrcodePage);
        Tap("LogoutCircleInfo");
        Until(() => Page is LoginPage);
    }
}
