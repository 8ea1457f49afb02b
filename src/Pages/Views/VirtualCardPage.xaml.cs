/*
 * Shows a virtual card page that draws pulsing concentric rings on a Skia canvas and drives a
 * Bluetooth service's scanning and "boost" modes. While the page is visible, a 33 ms dispatcher
 * timer turns stopwatch time into a phase value in timeSpan and invalidates the canvas; the paint
 * handler reads that phase and the boost flags to size and tint the rings. After permissions are
 * granted, OnAppearing subscribes to the service's events, re-runs login if required and starts
 * scanning; OnDisappearing stops the timer loop and the scan and unsubscribes. A double tap or a
 * 2-second press on the Bluetooth button enters a boosted mode that changes service values, ring
 * speed and colors, and UnBoost reverts it after 15 seconds or after a send result.
 */
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui.Controls.Xaml;
using Microsoft.Maui.Dispatching;
using Microsoft.Maui.Graphics;
using SkiaSharp;
using SkiaSharp.Views.Maui;
using System.Diagnostics;
using VirtualCard.Helpers;
using VirtualCard.Helpers.Extensions;
using VirtualCard.Pages.Views.Base;
using VirtualCard.Resources.Texts;
using VirtualCard.Services;
using VirtualCard.Services.Interfaces;

namespace VirtualCard.Pages.Views;

public partial class VirtualCardPage : BasePage
{
    #region Fields
    /// <summary>
    /// Each setter raises change notification so XAML bindings refresh; the bindings resolve
    /// against the page itself because the constructor sets BindingContext to this.
    /// </summary>
    public string ColorDark { get => colorDark; set { colorDark = value; OnPropertyChanged(nameof(ColorDark)); } }
    public string ColorLight { get => colorLight; set { colorLight = value; OnPropertyChanged(nameof(ColorLight)); } }
    public string CardTitle { get => cardTitle; set {  cardTitle = value; OnPropertyChanged(nameof(CardTitle)); } }

    /// <summary>
    /// Set on the first OnSizeAllocated call so the Android card height is fixed only once.
    /// </summary>
    private bool allocated;
    /// <summary>
    /// Animation phase in the range 0 to 1, written by the OnAppearing timer and read by the paint
    /// handler.
    /// </summary>
    private float timeSpan;
    /// <summary>
    /// Counts taps on the Bluetooth button; each tap schedules a reset to zero one second later.
    /// </summary>
    private int tapCounter;
    /// <summary>
    /// Boost flags choose the ring color; the super-boost color wins when both are set.
    /// </summary>
    private bool isBoosted;
    private bool isSuperBoosted;
    /// <summary>
    /// True from a press until release, or until a super boost expires; it blocks a second
    /// long-press timer.
    /// </summary>
    private bool isPressed;
    /// <summary>
    /// The animation timer keeps repeating only while this is true.
    /// </summary>
    private bool isPageFocused;
    /// <summary>
    /// One-shot long-press timer; System.Timers.Timer raises Elapsed on a thread-pool thread.
    /// </summary>
    System.Timers.Timer boostTimer;

    /// <summary>
    /// Started in the constructor and never reset, so the phase is total elapsed time modulo
    /// CYCLETIME.
    /// </summary>
    readonly Stopwatch stopWatch = new();
    /// <summary>
    /// Время в одном обороте круга. Полный оборот анимации закончится за 2500 миллисекунд.
    /// </summary>
    double CYCLETIME = 2500;
    /// <summary>
    /// A single stroke paint shared by every circle; its width and color are overwritten before
    /// each draw.
    /// </summary>
    readonly SKPaint paint = new()
    {
        Style = SKPaintStyle.Stroke
    };
    private readonly IBluetoothService bleService;
    private string colorDark = "#4B7FB3";
    private string colorLight = "#277ED5";

    private string cardTitle;
    #endregion


    public VirtualCardPage()
    {

        InitializeComponent();
        // Hooks the paint handler before any InvalidateSurface call from the animation timer.
        CanvasView.PaintSurface += OnCanvasViewPaintSurface;
        stopWatch.Start();

        if (App.IsAndroid)
        {
            // Android screens under 580 units high get tighter rows, a smaller canvas and a
            // smaller button.
            if (App.ScreenHeight < 580)
            {
                GridMain.RowDefinitions = new()
                {
                    new() { Height = new GridLength(1, GridUnitType.Star) },
                    new() { Height = new GridLength(3, GridUnitType.Star) },
                    new() { Height = new GridLength(4, GridUnitType.Star) },
                };
                CanvasView.HeightRequest = 200;
                PancakeContainer.HeightRequest = 55;
                PancakeContainer.WidthRequest = 55;
                DescriptionLabel.FontSize = 16;
                BleMainGrid.RowDefinitions = new()
                {
                    new () {Height = new GridLength(2, GridUnitType.Star)},
                    new () {Height = new GridLength(10, GridUnitType.Star)}
                };
            }

            if (App.ScreenWidth > 430)
            {
                GridMain.Margin = new Thickness(30, 10);
                CardView.Shadow.Radius = 4;
                CardView.Shadow.Offset = new Point(4, 4);
            }


        }
        else if (App.IsPhone)
        {
            // Card height follows width / 1.58; a 390-wide phone gives width 370 and height about
            // 234.2.
            var widthRequest = App.ScreenWidth - 20;
            CardView.WidthRequest = widthRequest;
            CardView.HeightRequest = CardView.WidthRequest / 1.58;
        }
        else
        {
            // Wide screens keep a 200-unit margin: 1024 gives 824, while 800 gives 680.
            double widthRequest = App.ScreenWidth > 950 ? App.ScreenWidth - 200 : (App.ScreenWidth - 120) ;
            CardView.WidthRequest = widthRequest;
            CardView.HeightRequest = CardView.WidthRequest / 1.58;
        }

        bleService = ServicesHelper.GetService<IBluetoothService>();
        BindingContext = this;
    }

    #region Bluetooth Events
    /// <summary>
    /// Bluetooth turning on makes the rings visible and starts scanning after a 500 ms delay;
    /// turning off hides them; other states change nothing.
    /// </summary>
    async private void Ble_StateChanged(object sender, Plugin.BLE.Abstractions.EventArgs.BluetoothStateChangedArgs e)
    {
        switch (e.NewState)
        {
            case Plugin.BLE.Abstractions.Contracts.BluetoothState.On:
                CanvasView.Opacity = 1;
                await Task.Delay(500);
                await bleService.StartScan();
                break;
            case Plugin.BLE.Abstractions.Contracts.BluetoothState.Off:
                CanvasView.Opacity = 0;
                break;
        }
    }

    async private void BleService_ConnectionStarted(object sender, EventArgs e)
    {
        await LoadingAsync(Texts.BLE_LoadingText);
    }


    /// <summary>
    /// Success and failure both clear the loading state and revert any boost without the
    /// base-distance popup, then show the result message over HeaderGrid.
    /// </summary>
    async private void BleService_FailureSend(object sender, EventArgs e)
    {
        StopLoading();
        UnBoost(false);
        await ShowMessage(false, HeaderGrid);
    }

    async private void BleService_SuccesSend(object sender, EventArgs e)
    {
        StopLoading();
        UnBoost(false);
        await ShowMessage(true, HeaderGrid);
    }

    /// <summary>
    /// Only the loading state is cleared here; an active boost stays until its timer ends.
    /// </summary>
    private void BleService_ErrorEvent(object sender, EventArgs e)
    {
        StopLoading();
    }
    #endregion

    void OnCanvasViewPaintSurface(object sender, SKPaintSurfaceEventArgs args)
    {

        SKImageInfo info = args.Info;
        SKCanvas canvas = args.Surface.Canvas;

        canvas.Clear();

        // Math.Min works on ints here, so the division by 15 truncates: a 300x200 surface gives
        // radius 13.
        SKPoint center = new(info.Width / 2, info.Height / 2);
        float radius = Math.Min(info.Width, info.Height) / 15;

        // Ring i has radius radius*(i+timeSpan), so all five rings move outward by one step per
        // cycle; with radius 13 and phase 0.5 the radii are 6.5, 19.5, 32.5, 45.5 and 58.5.
        for (int i = 0; i < 5; i++)
        {
            float increment = (i + timeSpan);
            float localRadius = radius * increment;

            // Inner rings keep a stroke of radius/4; only the outermost ring's stroke grows with
            // the phase, up to radius/2.
            paint.StrokeWidth = radius / 2 * ((i > 3) ? timeSpan : 0.5f);

            // This value is inverted below, so rings 0 and 1 get alpha 0 and draw transparent,
            // while the others fade from 50 to 0 as the phase rises.
            float alpha = i switch
            {
                0 or 1 => 255f,
                2 or 3 => 205f + 50f * timeSpan,
                _ => 205f + 50f * timeSpan,
            };

            SKColor strokeColor = isSuperBoosted ? new(252, 159, 0, (byte)(255 - alpha)) : isBoosted ? new(133, 225, 143, (byte)(255 - alpha)) : new(8, 134, 252, (byte)(255 - alpha));
            paint.Color = strokeColor;

            canvas.DrawCircle(center.X, center.Y, localRadius, paint);
        }
    }



    #region GestureRecognizers
    /// <summary>
    /// A second tap within one second of the previous one starts a boost unless one is active, then
    /// schedules UnBoost with a popup after 15 seconds.
    /// </summary>
    private void BLEButton_Clicked(object sender, EventArgs e)
    {
        tapCounter++;
        Dispatcher.StartTimer(TimeSpan.FromSeconds(1), () =>
        {
            tapCounter = 0;
            return false;
        });
        // The first tap only counts and returns.
        if (isBoosted || tapCounter <= 1) return;
        Boost(-70, -61, "#11C222", "#1011C222", Texts.Ble_MediumDistance);
        Dispatcher.StartTimer(TimeSpan.FromSeconds(15), () =>
        {
            UnBoost(true);
            return false;
        });
    }
    /// <summary>
    /// Starts a 2-second one-shot timer; releasing before it fires cancels the super boost.
    /// </summary>
    private void BLEButton_Pressed(object sender, EventArgs e)
    {
        if (isPressed) return;
        isPressed = true;
        boostTimer = new(2000);
        boostTimer.Elapsed += OnBoostTimerElapsed;
        boostTimer.AutoReset = false;
        boostTimer.Start();
    }
    private void BLEButton_Released(object sender, EventArgs e)
    {
        isPressed = false;
        boostTimer?.Stop();
    }
    /// <summary>
    /// The release check is repeated because the button may have been let go just as the timer
    /// fired; SuperBoost moves its UI work to the main thread itself.
    /// </summary>
    void OnBoostTimerElapsed(object sender, System.Timers.ElapsedEventArgs e)
    {
        if (!isPressed) return;
        SuperBoost(-94, -90, "#FDCA00", "#10FDCA00", Texts.Ble_LargeDistance);
        // Clearing isPressed after the revert lets a new long press start a new timer.
        Dispatcher.StartTimer(TimeSpan.FromSeconds(15), () =>
        {
            UnBoost(true);
            isPressed = false;
            return false;
        });


    }
    /// <summary>
    /// Setting NeedNavigateToLogin makes a later Logout push LoginPage instead of popping back.
    /// </summary>
    async private void Switch(object sender, TappedEventArgs e)
    {
        await (sender as View).ClickEffect(0.95);
        await FadeOff();
        Settings.NeedNavigateToLogin = true;
        await Navigation.PushAsync(new ClockTypePage(), false);
    }

    async private void GoChangePassword(object sender, TappedEventArgs e)
    {
        await (sender as View).ClickEffect(0.95);
        await FadeOff();
        await Navigation.PushAsync(new ChangePasswordPage(), false);
    }
    async private void GoInfos(object sender, TappedEventArgs e)
    {
        await (sender as View).ClickEffect(0.95);
        await Browser.OpenAsync("https://www.vendor.example/es/politica-de-privacidad", BrowserLaunchMode.SystemPreferred);
    }

    /// <summary>
    /// Logout either pushes LoginPage, clearing the flag set by Switch, or pops this page.
    /// </summary>
    async private void Logout(object sender, TappedEventArgs e)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await (sender as View).ClickEffect(0.95);
            await FadeOff();
            if (Settings.NeedNavigateToLogin)
            {
                Settings.NeedNavigateToLogin = false;
                await Navigation.PushAsync(new LoginPage(), false);
            }
            else
            {
                await Navigation.PopAsync(false);
            }


        });
    }
    #endregion

    /// <summary>
    /// Returns true only when the optional biometric check passes and the service accepts the
    /// stored user; every failure path, including an exception, shows an alert and pushes LoginPage
    /// before returning false.
    /// </summary>
    async public Task<bool> LoginTask()
    {
        try
        {
            bool needFingerLogin = Preferences.Get("BiometricsEnabled", false);
            if (needFingerLogin)
                needFingerLogin = !await BiometricService.AuthenticateAsync();
            if (needFingerLogin)
            {
                await LoginError();
                return false;
            }

            var loginServices = ServicesHelper.GetService<ILoginService>();
            var result = await loginServices.LoginUser(Settings.UserModel, false);

            if (result)
            {
                RefreshPageStyle();
                Settings.IsLoginRequired = false;
                return true;
            }

            await LoginError();
            return false;
        }
        catch
        {
            await LoginError();
            return false;
        }

    }
    private async Task LoginError()
    {
        await DisplayAlert("Error", Texts.LoginFast_Error, "Ok");
        await Navigation.PushAsync(new LoginPage());
    }
    /// <summary>
    /// Scanning starts only if Bluetooth is already on; otherwise the rings are hidden and an alert
    /// is shown, and Ble_StateChanged starts the scan later.
    /// </summary>
    public async void InitializeScanning()
    {
        if (bleService.State == Plugin.BLE.Abstractions.Contracts.BluetoothState.On)
        {
            CanvasView.Opacity = 1;
            await bleService.StartScan();
            return;
        }

        CanvasView.Opacity = 0;
        await DisplayAlert("Bluetooth", Texts.BLE_Disabled, "Ok");
    }
    /// <summary>
    /// Runs on the main thread because it is also reached from timer callbacks; a 1500 ms cycle
    /// speeds the rings, and since the phase is elapsed time modulo CYCLETIME, 4000 ms jumps from
    /// phase 0.6 to about 0.667.
    /// </summary>
    public async void Boost(int androidValue, int iosValue, string color, string backGroundColor, string messageText)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            bleService.Boost(androidValue, iosValue);
            CYCLETIME = 1500;
            isBoosted = true;
            BleImageIcon.Source = "bleicon_green.png";
            PancakeContainer.BackgroundColor = Color.FromArgb(backGroundColor);
            PancakeContainer.Stroke = Color.FromArgb(color);
            DescriptionLabel.Opacity = 0;
            await ShowPopup(messageText);
        });
    }
    /// <summary>
    /// Sets only isSuperBoosted, which takes priority in the paint handler, and uses a 1000 ms
    /// cycle.
    /// </summary>
    public async void SuperBoost(int androidValue, int iosValue, string color, string backGroundColor, string messageText)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            bleService.Boost(androidValue, iosValue);
            CYCLETIME = 1000;
            isSuperBoosted = true;
            BleImageIcon.Source = "bleicon_orange.png";
            PancakeContainer.BackgroundColor = Color.FromArgb(backGroundColor);
            PancakeContainer.Stroke = Color.FromArgb(color);
            DescriptionLabel.Opacity = 0;
            await ShowPopup(messageText);
        });
    }
    /// <summary>
    /// Clears both boost flags and restores the default colors, icon, 2500 ms cycle and description
    /// label.
    /// </summary>
    public async void UnBoost(bool needShowMessage)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            CYCLETIME = 2500;
            isBoosted = false;
            isSuperBoosted = false;
            bleService.UnBoost();
            PancakeContainer.BackgroundColor = Color.FromArgb("#10277ED5");
            PancakeContainer.Stroke = Color.FromArgb("#277ED5");
            BleImageIcon.Source = "bleicon.png";
            DescriptionLabel.Opacity = 1;
            if (needShowMessage)
                await ShowPopup(Texts.Ble_BaseDistance);
        });
    }
    /// <summary>
    /// When the user has a personal color, the light shade is derived from it and the secondary
    /// labels become white or dark gray depending on how dark BackgroundColorLightHex is.
    /// </summary>
    void RefreshPageStyle()
    {
        MainThread.InvokeOnMainThreadAsync(() =>
        {
            RefreshBaseStyle();

            if (Settings.UserModel.HasPersonalLogo)
            {
                CardLogo.Source = Settings.UserModel.PersonalLogo;
            }

            if (Settings.UserModel.HasPersonalColor)
            {
                SpecBackgroundLogo.IsVisible = false;
                ColorDark = Settings.UserModel.PersonalColor;
                ColorLight = ColorHelper.LightenHexColor(ColorDark);

                var secondaryLabelColor = Color.FromArgb(BackgroundColorLightHex).IsDarkForTheEye() ? Colors.White : Color.FromArgb("#333333");
                DescriptionLabel.TextColor = secondaryLabelColor;
                PasswordIconLabel.TextColor = secondaryLabelColor;
                CircleInfoLabel.TextColor = secondaryLabelColor;
                LogoutCircleInfo.TextColor = secondaryLabelColor;
                SwitchLabel.TextColor = secondaryLabelColor;
            }

            if (!string.IsNullOrEmpty(Settings.UserModel.CompanyName))
            {
                CardCompanyText.Text = $"{Settings.UserModel.CompanyName} Virtual Card";
            }
        });
    }

    #region Lifecycle
    protected override async void OnAppearing()
    {
        base.OnAppearing();
        isPageFocused = true;
        // About 30 ticks per second; returning isPageFocused lets the timer stop itself after the
        // page disappears.
        Dispatcher.StartTimer(TimeSpan.FromMilliseconds(33), () =>
        {
            // The test reads the previous phase: a tick that finds 0.99 or more stores 0.5 without
            // redrawing, and the next tick recomputes from the stopwatch.
            if (timeSpan < 0.99)
            {
                timeSpan = (float)(stopWatch.Elapsed.TotalMilliseconds % CYCLETIME / CYCLETIME);
                CanvasView.InvalidateSurface();
            }
            else
            {
                timeSpan = 0.5f;
            }

            return isPageFocused;
        });
        CardHost.Text = Settings.UserModel.Host;
        CardUserName.Text = Settings.UserModel.Name;
        CardId.Text = Settings.UserModel.IdCard;

        RefreshPageStyle();

        await FadeOn();

        // If permissions are refused, no events are wired, no login runs and no scan starts.
        if (!await PermissionsHelper.RequestPermissions())
            return;

        // These subscriptions are undone in the same order in OnDisappearing.
        bleService.Bluetooth.StateChanged += Ble_StateChanged;
        bleService.ConnectingStarted += BleService_ConnectionStarted;
        bleService.SuccesSend += BleService_SuccesSend;
        bleService.FailureSend += BleService_FailureSend;
        bleService.ErrorEvent += BleService_ErrorEvent;
        bleService.AddEvents();

        await Task.Run(async () =>
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if (Settings.IsLoginRequired)
                {
                    var loginResult = await LoginTask();
                    // A failed login has already shown the alert and navigated to LoginPage.
                    if (!loginResult)
                        return;
                }
                // A required password change goes to LoginPage with the message flag set instead
                // of scanning.
                if (Settings.UserModel.MustChangePassword)
                {
                    Settings.NeedShowNeedChangePasswordMessage = true;
                    await Navigation.PushAsync(new LoginPage(), false);
                }
                else
                {
                    InitializeScanning();
                }

            });
        });

    }
    /// <summary>
    /// Clearing isPageFocused stops the animation timer at its next tick; scanning stops after a
    /// 500 ms delay, before the events are unsubscribed.
    /// </summary>
    protected override async void OnDisappearing()
    {
        base.OnDisappearing();
        isPageFocused = false;
        await Task.Delay(500);
        await bleService.StopScan();
        bleService.Bluetooth.StateChanged -= Ble_StateChanged;
        bleService.ConnectingStarted -= BleService_ConnectionStarted;
        bleService.SuccesSend -= BleService_SuccesSend;
        bleService.FailureSend -= BleService_FailureSend;
        bleService.ErrorEvent -= BleService_ErrorEvent;
        bleService.RemoveEvents();

    }

    protected override void OnSizeAllocated(double width, double height)
    {
        base.OnSizeAllocated(width, height);
        if (allocated)
            return;
        allocated = true;
        if (App.IsAndroid)
        {
            // On Android the height is recomputed from the width after the first layout.
            CardView.HeightRequest = CardView.Width / 1.58;
        }

    }
    #endregion
}
