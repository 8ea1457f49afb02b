/*
 * Login screen code-behind that creates a LoginViewModel seeded with the stored "Saved" flag,
 * tightens the layout for small phone screens and keeps the auto-login flag and endpoint choice in
 * Preferences. The endpoint switch updates both the stored preference and
 * NetworkService.BASE_ENDPOINT, while construction only restores the switch and label from the
 * preference. Each time the page appears it recolors controls to contrast with the background,
 * clears Settings.IsLoginRequired, notifies the view model, fades in and may show a one-time
 * password message.
 */
using CommunityToolkit.Maui.Core.Extensions;
using CommunityToolkit.Maui.Core;
using VirtualCard.Pages.Views.Base;
using VirtualCard.Pages.ViewModels;
using static System.Net.WebRequestMethods;
using System.Net.Http;
using VirtualCard.Services;
using VirtualCard.Resources.Texts;
using CommunityToolkit.Maui.Converters;
using System;
using VirtualCard.Pages;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Storage;
using Microsoft.Maui.Devices;
using VirtualCard.Helpers;

namespace VirtualCard.Pages.Views;

public partial class LoginPage : BasePage
{
    private readonly LoginViewModel viewModel;

    public LoginPage()
    {
        InitializeComponent();

        var saved = Preferences.Get("Saved", false);
        // One instance serves both as binding context and as the field the event handlers update.
        BindingContext = viewModel = new LoginViewModel(this, saved);

        VersionLabel.Text = $"App v. {VersionTracking.CurrentVersion}";

        // Restores only the switch position and label; BASE_ENDPOINT is not assigned here.
        SetCurrentEndpoints();

        if (App.IsPhone)
        {
            if (App.ScreenWidth > 440)
            {
                LoginBorder.Margin = new Thickness(85, 0);
            }
            // Heights below 600 get the tightest layout, 600 to 749 a medium one, and 750 or more
            // keep the XAML values.
            if (App.ScreenHeight < 600)
            {
                LoginBorder.Padding = 10;
                LoginTitleLabel.FontSize = 22;
                LoginTitleLabel.Margin = new Thickness(5, 5);
                BiometricsGrid.Margin = new Thickness(0, 0);
                VersionLabel.Margin = new Thickness(10, 5);
                ImageLogo.HeightRequest = 60;
            }
            else if (App.ScreenHeight < 750)
            {
                LoginBorder.Padding = 15;
                LoginTitleLabel.Margin = new Thickness(5, 10);
                BiometricsGrid.Margin = new Thickness(0, 10);
                VersionLabel.Margin = 10;
                ImageLogo.HeightRequest = 60;
            }
        }
        else
        {
            // Non-phone devices get a fixed 350-wide login box instead of the margin and padding
            // changes.
            LoginBorder.WidthRequest = 350;
        }
    }

    private void CheckboxAutoLogin_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        viewModel.Saved = e.Value;
        Preferences.Set("Saved", e.Value);
    }

    private void UnfocusEntries(object sender, TappedEventArgs e)
    {
        // Disabling and then re-enabling each entry takes focus from whichever one held it, so
        // tapping outside dismisses input.
        HostEntry.IsEnabled = false;
        UserEntry.IsEnabled = false;
        PassEntry.IsEnabled = false;

        HostEntry.IsEnabled = true;
        UserEntry.IsEnabled = true;
        PassEntry.IsEnabled = true;
    }

    private void ShowPasswordIcon_Tapped(object sender, TappedEventArgs e)
    {
        PassEntry.IsPassword = !PassEntry.IsPassword;
        // The glyph is chosen from the new IsPassword value, so it always matches the current
        // masking state.
        ShowPassIcon.Text = PassEntry.IsPassword ? "\uf06e" : "\uf070";
    }

    private void LoginEndpoint_Tapped(object sender, TappedEventArgs e)
    {
        // Switch position encodes the endpoint: Start means netTime 6 and End means netTime one,
        // so Start here means the tap moves to End and selects NET_ONE_ENDPOINT.
        var isActual = SwitchFrame.HorizontalOptions == LayoutOptions.Start;
        SwitchFrame.HorizontalOptions = isActual ? LayoutOptions.End : LayoutOptions.Start;
        // Stored so SetCurrentEndpoints shows the same position the next time the page is built.
        Preferences.Set("IsNetOne", isActual);
        NetworkService.BASE_ENDPOINT = isActual
            ? NetworkService.NET_ONE_ENDPOINT
            : NetworkService.NET_SIX_ENDPOINT;
        EndPointLabel.Text = isActual
            ? "netTime one\n"
            : "netTime 6\nWelviNix";
    }

    private void SetCurrentEndpoints()
    {
        var isActual = Preferences.Get("IsNetOne", false);
        SwitchFrame.HorizontalOptions = isActual ? LayoutOptions.End : LayoutOptions.Start;
        EndPointLabel.Text = isActual
            ? "netTime one\n"
            : "netTime 6\nWelviNix";

    }

    private void RefreshPageStyle()
    {        
        // Not awaited, so OnAppearing continues while the recoloring runs on the main thread.
        MainThread.InvokeOnMainThreadAsync(() =>
        {
            // The brightness of the page background chooses white controls and logo on dark
            // backgrounds, and dark grey on light ones.
            var isDarkForTheEye = Color.FromArgb(BackgroundColorLightHex).IsDarkForTheEye();

            var imageSource = isDarkForTheEye ? "logowhite.png" : "logoblack.png";
            var color = isDarkForTheEye ? Colors.White : Color.FromArgb("#333333");

            ImageLogo.Source = imageSource;

            LoginBorder.Stroke = isDarkForTheEye
                    ? Colors.White
                    : Colors.DimGray;

            LoginTitleLabel.TextColor = color;

            HostIcon.TextColor = color;
            HostEntry.TextColor = color;
            HostX.TextColor = color;

            UserIcon.TextColor = color;
            UserEntry.TextColor = color;
            UserX.TextColor = color;

            PassIcon.TextColor = color;
            PassEntry.TextColor = color;
            ShowPassIcon.TextColor = color;

            AutoLoginLabel.TextColor = color;
            CheckboxAutoLogin.Color = color;

            LoginButton.BorderColor = color;
            LoginButton.TextColor = color;

            SwitchFrame.BackgroundColor = color;
            EndPointLabel.TextColor = color;

            VersionLabel.TextColor = color;
        });
    }

    private async void CloseApp()
    {
        if (DeviceInfo.Platform == DevicePlatform.iOS)
        {
            // Apple guidelines do not recommend proactively or programmatically exiting iOS apps
            return;
        }

        var code = await DisplayAlert("Close", Texts.Exit, "Ok", "Cancel");

        if (code)
            Application.Current.Quit();
    }

    #region Events

    protected override async void OnAppearing()
    {
        base.OnAppearing();

        RefreshPageStyle();

        Settings.IsLoginRequired = false;
        viewModel.OnAppearing();
        await FadeOn();
        // The flag is reset before the alert so the message appears only once.
        if (Settings.NeedShowNeedChangePasswordMessage)
        {
            Settings.NeedShowNeedChangePasswordMessage = false;
            await DisplayAlert("Message", Texts.ChangePass_Message, "Ok");
        }
    }

    protected override bool OnBackButtonPressed()
    {
        CloseApp();
        // Returning true consumes the back press, so the page never pops; on iOS nothing else
        // happens.
        return true;
    }   

    #endregion
}
