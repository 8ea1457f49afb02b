/*
 * Page base that wraps the loading overlay, popups, fades and the success/failure animation in
 * methods that view models call through their Page reference. On appearing, every page except
 * VirtualCardPage restyles itself from the user's personal colour when one is set. It derives two
 * lighter shades for the status bar and a background gradient. The hardware back button is
 * swallowed.
 */
using System.Diagnostics.CodeAnalysis;
using VirtualCard.Helpers;
using VirtualCard.Services;
using VirtualCard.Services.Interfaces;
using VirtualCard.Resources.Texts;
using VirtualCard.Models;
using CommunityToolkit.Maui.Core.Extensions;

namespace VirtualCard.Pages.Views.Base;

public partial class BasePage : ContentPage
{
    #region Internal Fields ---------
    public IList<IView> Grid => Content.Children;

    /// <summary>
    /// Judges only the light shade. That shade stays #F3F1ED until Style replaces it, so the result
    /// depends on whether styling has already run.
    /// </summary>
    public bool IsDarkBackground => Color.FromArgb(BackgroundColorLightHex).IsDarkForTheEye();
    #endregion

    #region Public Fields -----------
    public string BackgroundColorLightHex = "#F3F1ED";
    public string BackgroundColorDarkHex = "#F3F1ED";
    #endregion

    #region Constructors ------------
    public BasePage()
    {
        InitializeComponent();
    }
    #endregion

    #region Public Methods ----------
    public async Task LoadingAsync(string message) => await Loading.StartLoadingAsync(message);
    public void UpdateLoadingText(string message) => Loading.UpdateLoadingText(message);
    public void StopLoading() => Loading.StopLoading();
    public void ShowError(string message) => Popup.ShowErrorSync(message);
    public async Task ShowPopup(string message) => await Popup.ShowPopupAsync(message);
    public async Task FadeOn() => await MainView.FadeTo(1.0, 400);
    public async Task FadeOff() => await MainView.FadeTo(0.0, 150);

    /// <summary>
    /// Runs on the main thread. It fades viewToHide and Content out together over 160 ms, plays the
    /// message animation for succes, then fades both back in.
    /// </summary>
    public async Task ShowMessage(bool succes, View viewToHide)
    {
        await MainThread.InvokeOnMainThreadAsync(async () =>
        {
            await Task.WhenAll(
                Task.Run(async () => await viewToHide.FadeTo(0.0, 160)),
                Task.Run(async () => await Content.FadeTo(0.0, 160))
                );

            await MessageView.StartAnimation(succes);

            await Task.WhenAll(
                Task.Run(async () => await viewToHide.FadeTo(1.0, 160)),
                Task.Run(async () => await Content.FadeTo(1.0, 160))
                );
        });
    }

    public void RefreshBaseStyle()
    {
        // Without a user model or a personal colour the page keeps its default background.
        if (Settings.UserModel is null)
            return;

        if (!Settings.UserModel.HasPersonalColor)
            return;

        // Style changes UI properties, so it is queued on the main thread.
        MainThread.BeginInvokeOnMainThread(Style);
    }
    #endregion

    #region Override Methods --------

    protected override void OnAppearing()
    {
        base.OnAppearing();

        if (this is not VirtualCardPage)
            RefreshBaseStyle();
    }

    /// <summary>
    /// Returning true marks the press as handled, so back does not pop the page.
    /// </summary>
    protected override bool OnBackButtonPressed() => true;
    #endregion

    #region Private Methods ---------
    void Style()
    {
        var color = Settings.UserModel.PersonalColor;
        // The darker shade is lightened by 0.6 and the lighter by 0.8. The lighter shade fills the
        // status bar and the top of the gradient.
        BackgroundColorDarkHex = ColorHelper.LightenHexColor(color, 0.6);
        BackgroundColorLightHex = ColorHelper.LightenHexColor(color, 0.8);

        StatusBar.StatusBarColor = Color.FromArgb(BackgroundColorLightHex);

        // The end point (0,2) lies at twice the page height. Offsets 0.1 and 0.4 therefore fall at
        // 0.2 and 0.8 of the visible height: solid light above, blending to dark below.
        Background = new LinearGradientBrush
        {
            EndPoint = new Point(0, 2),
            GradientStops = new GradientStopCollection {
                new GradientStop
                        {
                            Color = Color.FromArgb(BackgroundColorLightHex),
                            Offset = 0.1f,
                        },
                        new GradientStop
                        {
                            Color = Color.FromArgb(BackgroundColorDarkHex),
                            Offset = 0.4f,
                        }
            }
        };
    }
    #endregion
}
