/*
 * Checks Bluetooth sending from the virtual card page. A clock placed at a signal strength
 * receives the card id once when it is near enough, and again only after it has left range and
 * come back. A double tap on the icon widens the range to medium, and a 2 s press widens it
 * further. The tests also check that Bluetooth being off is reported, that denied location
 * permission blocks sending and sends the user to settings, and that the page's links work, with
 * the scanning animation stopping once the page is left.
 */
using System.Diagnostics;
using MauiStubs;
using SkiaSharp.Views.Maui.Controls;
using VirtualCard.Pages.Views;
using VirtualCard.Resources.Texts;
using VirtualCard.Services;
using Xunit;
using static VirtualCard.Tests.AppHost;
using Controls = Microsoft.Maui.Controls;

namespace VirtualCard.Tests;

public class VirtualCardTests
{
    /// <summary>
    /// Places a clock offering the app's service and characteristic at the given strength in dBm; a
    /// less negative value means nearer.
    /// </summary>
    static Clock PutClock(int rssi) => Radio.PutClock("clock", rssi, BluetoothService.ServiceUuid, BluetoothService.CharacteristicUuid);

    static Controls.ImageButton Icon => Find<Controls.ImageButton>("BleImageIcon");

    static void DoubleTap()
    {
        Icon.SendClicked();
        Icon.SendClicked();
    }

    /// <summary>The text of the success/failure message while it shows, else null.</summary>
    static string Message()
    {
        var view = Find<Controls.View>("MessageView");
        // The message counts as showing only while its layout is fully opaque, so a message that
        // is fading reads as null.
        return ((Controls.View)view.FindByName("MessageStackLayout")).Opacity == 1 ? ((Controls.Span)view.FindByName("FirstSpan")).Text : null;
    }

    static void OpenCard()
    {
        Start();
        Login();
        Choose("VirtualCardLabel");
    }

    [Fact]
    public void CardGoesToAClockInRangeOnceUntilThePhoneLeavesIt()
    {
        NewPhone();
        OpenCard();
        Assert.Equal(("acme", "Ana García", "1001"), (Find<Controls.Label>("CardHost").Text, Find<Controls.Label>("CardUserName").Text, Find<Controls.Label>("CardId").Text));

        var clock = PutClock(-50);
        // At -50 the clock is in base range: it receives the card id once, and the success message
        // hides within 3 s without a second send.
        Until(() => Message() == Texts.SendBLEData1);
        Assert.Equal(["1001"], clock.Received);
        Run(3000);
        Assert.Null(Message());
        Assert.Single(clock.Received);

        // At -90 for 1.5 s the clock is out of range, which re-arms sending, so back at -50 it
        // receives a second copy.
        clock.Rssi = -90;
        Run(1500);
        clock.Rssi = -50;
        Until(() => clock.Received.Count == 2);
    }

    [Fact]
    public void FailedWriteShowsTheFailureMessage()
    {
        NewPhone();
        OpenCard();
        var clock = PutClock(-50);
        clock.FailWrites = true;
        Until(() => Message() == Texts.NotSendBLEData1);
        Assert.Empty(clock.Received);
    }

    [Fact]
    public void DoubleTapWidensTheRangeUntilASendOr15s()
    {
        NewPhone();
        OpenCard();
        // -65 is outside the base range, as the empty list after 1.5 s shows, but inside the
        // medium range that the double tap gives.
        var near = PutClock(-65);
        Run(1500);
        Assert.Empty(near.Received);

        DoubleTap();
        var boosted = Stopwatch.StartNew();
        Until(() => near.Received.Count == 1);
        Assert.Equal(Texts.Ble_MediumDistance, Popup);

        // A new clock at -65 receives nothing while the test waits up to 17 s for the base-range
        // popup, which must not come sooner than 14 s after the double tap.
        var far = PutClock(-65);
        Until(() => Popup == Texts.Ble_BaseDistance, 17000);
        Assert.True(boosted.ElapsedMilliseconds > 14000, $"back to base after {boosted.ElapsedMilliseconds} ms");
        Assert.Empty(far.Received);
    }

    [Fact]
    public void PressOf2sWidensTheRangeMore()
    {
        NewPhone();
        OpenCard();
        // -90 is beyond the medium range: with the icon held, nothing is sent in the first 1.5 s,
        // and within 2 s more the large range reaches the clock.
        var clock = PutClock(-90);
        Icon.SendPressed();
        Run(1500);
        Assert.Empty(clock.Received);

        Until(() => clock.Received.Count == 1, 2000);
        Assert.Equal(Texts.Ble_LargeDistance, Popup);
        Icon.SendReleased();
    }

    [Fact]
    public void BluetoothOffIsToldAndScanningStartsWhenItIsOn()
    {
        NewPhone();
        Radio.Off();
        OpenCard();
        Until(() => Phone.Alert != null);
        Assert.Equal(("Bluetooth", Texts.BLE_Disabled), (Phone.Alert.Title, Phone.Alert.Message));
        Phone.AnswerAlert(true);

        var clock = PutClock(-50);
        // Scanning starts once the radio comes on, even though the alert was answered while it was
        // off.
        Radio.On();
        Until(() => clock.Received.Count == 1);
    }

    [Fact]
    public void DeniedLocationIsExplainedThenSentToSettings()
    {
        NewPhone();
        // A denied location permission first brings an explanation alert and no sending; reopening
        // the page brings a second alert whose accept opens the settings.
        Phone.DeniedPermissions.Add("LocationWhenInUse");
        OpenCard();
        Until(() => Phone.Alert != null);
        Assert.Equal((Texts.Permissions_Denied_Title, Texts.Permissions_LocationDenied_GoSettingsText), (Phone.Alert.Title, Phone.Alert.Message));
        Phone.AnswerAlert(true);
        var clock = PutClock(-50);
        Run(1000);
        Assert.Empty(clock.Received);

        Tap("SwitchLabel");
        Choose("VirtualCardLabel");
        Until(() => Phone.Alert != null);
        Assert.Equal((Texts.Permissions_LocationDenied_BLE, Texts.Permissions_Denied_GoSettingsButton), (Phone.Alert.Message, Phone.Alert.Accept));
        Phone.AnswerAlert(true);
        Assert.True(Phone.SettingsShown);

        // Once the permission is granted, reopening the page sends to the clock placed earlier.
        Phone.DeniedPermissions.Clear();
        Tap("SwitchLabel");
        Choose("VirtualCardLabel");
        Until(() => clock.Received.Count == 1);
    }

    [Fact]
    public void CardPageLinksOpenPrivacyAndChangePasswordAndLogOut()
    {
        NewPhone();
        LoginWithTypeChosen(qrCode: false);
        Tap("CircleInfoLabel");
        Until(() => Phone.OpenedUrls.Any(u => u.EndsWith("/es/politica-de-privacidad")));

        Tap("PasswordIconLabel");
        Until(() => Page is ChangePasswordPage);
        Run(1000);
        Tap("BackButton");
        Until(() => Page is VirtualCardPage);
        var paints = 0;
        // Paints of the canvas are counted to tell whether the scanning animation is running.
        Find<SKCanvasView>("CanvasView").PaintSurface += (_, _) => paints++;
        Until(() => paints > 0); // the scanning animation runs again
        var clock = PutClock(-50);
        Until(() => clock.Received.Count == 1);

        Tap("LogoutCircleInfo");
        Until(() => Page is LoginPage);
        // The count restarts after 100 ms, and the next 500 ms must have no paint.
        Run(100);
        paints = 0;
        Run(500);
        Assert.Equal(0, paints); // the page that was left draws no more
    }
}
