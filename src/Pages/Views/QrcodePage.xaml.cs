/*
 * Shows the signed-in user's card with a QR code that is regenerated on a fixed cycle while a
 * progress bar counts down to the next one. On appearing, the page applies the user's styling,
 * fills the labels from Settings.UserModel and fades in. On the main thread it then
 * re-authenticates if Settings asks for it, redirects to LoginPage when a password change is
 * pending, and otherwise starts the refresh loop. The loop runs while isPageFocused is set, and
 * OnDisappearing clears it. The refreshLoop counter lets a newer loop stop an older one.
 */
using CommunityToolkit.Maui.Core.Extensions;
using VirtualCard.Helpers;
using VirtualCard.Helpers.Extensions;
using VirtualCard.Pages.Views.Base;
using VirtualCard.Services;
using VirtualCard.Services.Interfaces;
using Texts = VirtualCard.Resources.Texts.Texts;

namespace VirtualCard.Pages.Views;

public partial class QrcodePage : BasePage
{
    /// <summary>
    /// Length of one QR cycle in milliseconds; with the 100 ms tick used by RefreshQrCode this
    /// gives 50 progress steps.
    /// </summary>
    readonly int totalTime = 5000;
    int elapsedTime;
    /// <summary>
    /// Set after the first code is generated and never reset, so a loop started on a later
    /// appearance begins counting against the code already shown.
    /// </summary>
    bool loaded;
    bool isPageFocused;
    /// <summary>
    /// Generation counter: each RefreshQrCode call increments it, and a running loop returns at its
    /// next tick once the value no longer matches its own.
    /// </summary>
    int refreshLoop;
    
    string colorDark = "#4B7FB3";
    string colorLight = "#277ED5";

    public string ColorDark
    {
        get => colorDark;
        set
        {
            colorDark = value;
            // Raising the change lets the page's bindings pick up the new color, since the page is
            // its own binding context.
            OnPropertyChanged(nameof(ColorDark));
        }
    }

    public string ColorLight
    {
        get => colorLight;
        set
        {
            colorLight = value;
            OnPropertyChanged(nameof(ColorLight));
        }
    }
    
    
    public QrcodePage()
	{
		InitializeComponent();
		BindingContext = this;
		
        
        // The first branch is for very short phones and the second for medium ones. For example, a
        // height of 560 takes the first branch, 650 the second, and 700 keeps the layout defaults;
        // non-phones only get a fixed border width.
        if(App.IsPhone)
        {
            if(App.ScreenHeight < 580)
            {
                HostTitle.FontSize = 16;
                HostLabel.FontSize = 14;
                BorderContainer.Padding = new Thickness(0, 5);
                NameLabel.FontSize = 16;
                IdLabel.FontSize = 12;

                ProgressBar.HeightRequest = 25;
                ProgressBar.WidthRequest = 25;
                ProgressBar.Margin = 30;

                BarcodeGenerator.HeightRequest = 150;
                BarcodeGenerator.WidthRequest = 150;
                DescriptionText.Margin = 5;
            }
            else if(App.ScreenHeight < 680)
            {
                HostLabel.FontSize = 16;
                BorderContainer.Padding = new Thickness(0, 10);
                NameLabel.FontSize = 16;
                IdLabel.FontSize = 12;

                ProgressBar.HeightRequest = 25;
                ProgressBar.WidthRequest = 25;

                BarcodeGenerator.HeightRequest = 175;
                BarcodeGenerator.WidthRequest = 175;
            }
        }
        else
        {
            MainBorder.WidthRequest = 350;
        }
    }

    async void Switch(object sender, TappedEventArgs e)
    {
        await (sender as View).ClickEffect(0.95);
        await FadeOff();
        // Read by Logout: after this switch, logging out pushes a new LoginPage instead of popping
        // back.
        Settings.NeedNavigateToLogin = true;
        await Navigation.PushAsync(new ClockTypePage(), false);
    }

    async void GoChangePassword(object sender, TappedEventArgs e)
    {
        await (sender as View).ClickEffect(0.95);
        await FadeOff();
        await Navigation.PushAsync(new ChangePasswordPage(), false);
    }

    async void GoInfos(object sender, TappedEventArgs e)
    {
        await (sender as View).ClickEffect(0.95);
        await Browser.OpenAsync("https://www.company.example/es/politica-de-privacidad", BrowserLaunchMode.SystemPreferred);
    }

    async void Logout(object sender, TappedEventArgs e)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await (sender as View).ClickEffect(0.95);
            await FadeOff();
            if(Settings.NeedNavigateToLogin)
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

    /// <summary>
    /// Returns false only after LoginError has shown the alert and pushed LoginPage. On success it
    /// restyles the page and clears IsLoginRequired, so a later OnAppearing skips this step.
    /// </summary>
    public async Task<bool> LoginTask()
    {
        // If biometrics are enabled, a failed check stops the login before the service is called.
        if(Preferences.Get("BiometricsEnabled", false))
        {
            bool authenticated = await BiometricService.AuthenticateAsync();
            if(!authenticated)
            {
                await LoginError();
                return false;
            }
        }

        if(await ServicesHelper.GetService<ILoginService>().LoginUser(Settings.UserModel, false))
        {
            RefreshPageStyle();
            Settings.IsLoginRequired = false;
            return true;
        }
        else
        {
            await LoginError();
            return false;
        }
    }

    async Task LoginError()
    {
        await DisplayAlert("Error", Texts.LoginFast_Error, "Ok");
        await Navigation.PushAsync(new LoginPage());
    }

    async void RefreshQrCode()
    {
        int loop = ++refreshLoop;
        // The focus flag is checked only between cycles; a loop that loses focus mid-cycle
        // finishes its current cycle and generates one more code unless a newer loop replaces it
        // first.
        while(isPageFocused)
        {
            if(!loaded)
            {
                BarcodeGenerator.Value = QrcodeService.GenerateQrCode();
                loaded = true;
            }
            
            ProgressBar.Color = Color.FromRgba("#277ED5");
            elapsedTime = 0;
            int interval = 100;
            // 5000 / 100 = 50 ticks per cycle.
            int steps = totalTime / interval;

            for(int i = 0;i < steps;i++)
            {
                await Task.Delay(interval);
                if(loop != refreshLoop) return;
                elapsedTime += interval;
                var progress = (double)elapsedTime / totalTime;
                // The warning color begins at tick 43, since 4300 / 5000 = 0.86, while tick 42
                // gives 0.84.
                if(progress >= 0.85)
                {
                    ProgressBar.Color = Color.FromRgba("#F72701");
                }
                ProgressBar.Progress = progress;
            }

            ProgressBar.Progress = 1.0;
            // The new code appears at the end of each full cycle, and the next pass resets the bar
            // color and the elapsed time.
            BarcodeGenerator.Value = QrcodeService.GenerateQrCode();
        }
    }

    void RefreshPageStyle()
    {
        // Marshals the style changes to the main thread, so this can be called from LoginTask or
        // OnAppearing whichever thread they run on.
        MainThread.InvokeOnMainThreadAsync(() =>
        {
            RefreshBaseStyle();
            if(Settings.UserModel.HasPersonalLogo)
            {
                CardLogo.Source = Settings.UserModel.PersonalLogo;
            }

            if(Settings.UserModel.HasPersonalColor)
            {
                ColorDark = Settings.UserModel.PersonalColor;
                ColorLight = ColorHelper.LightenHexColor(ColorDark);
                // The indicator labels become white over a dark light-background and dark gray
                // otherwise, so they stay readable against the personal color.
                var indicatorColor = Color.FromArgb(BackgroundColorLightHex).IsDarkForTheEye() ? Colors.White : Color.FromArgb("#333333");
                PasswordIconLabel.TextColor = indicatorColor;
                CircleInfoLabel.TextColor = indicatorColor;
                LogoutCircleInfo.TextColor = indicatorColor;
                SwitchLabel.TextColor = indicatorColor;
                DescriptionText.TextColor = indicatorColor;
            }
        });
    }

    protected override async void OnAppearing()
	{
		base.OnAppearing();
        
        RefreshPageStyle();
        
        NameLabel.Text = Settings.UserModel.Name;
        HostLabel.Text = Settings.UserModel.Host;
        IdLabel.Text = Settings.UserModel.IdCard;
        isPageFocused = true;
        await FadeOn();
        // The login check, navigation and loop start all run back on the main thread because they
        // touch views and navigation.
        await Task.Run(async () =>
        {
            await MainThread.InvokeOnMainThreadAsync(async () =>
            {
                if(Settings.IsLoginRequired)
                {
                    // A failed login has already navigated to LoginPage, so the QR loop is not
                    // started.
                    if(!await LoginTask()) return;
                }

                if(Settings.UserModel.MustChangePassword)
                {
                    Settings.NeedShowNeedChangePasswordMessage = true;
                    await Navigation.PushAsync(new LoginPage(), false);
                    return;
                }
                RefreshQrCode();
            });
		});
	}

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        // Clearing the flag ends the QR loop after its current cycle.
        isPageFocused = false;
    }
}
