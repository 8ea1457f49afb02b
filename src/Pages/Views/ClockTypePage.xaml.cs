using CommunityToolkit.Maui.Core.Extensions;
using VirtualCard.Helpers.Extensions;
using static VirtualCard.Helpers.Settings;

namespace VirtualCard.Pages.Views;

public partial class ClockTypePage
{
    public ClockTypePage()
    {
        InitializeComponent();

        // On devices other than phones the grid is fixed at 400 wide instead of filling the
        // screen.
        if (!App.IsPhone)
            GridContainer.WidthRequest = 400;
    }

    async void VirtualCard(object sender, TappedEventArgs e)
    {
        await (sender as View).ClickEffect();
        // The chosen mode is set true and the other false, so only one selection flag stays on,
        // and IsUserChoise records that the user picked.
        Preferences.Set(nameof(IsVirtualCardSelected), true);
        Preferences.Set(nameof(IsUserChoise), true);
        Preferences.Set(nameof(IsQrCodeSelected), false);
        // The page fades out first; the push is unanimated, so the fade is the only visible
        // transition.
        await FadeOff();
        await Navigation.PushAsync(new VirtualCardPage(), false);
    }

    async void QrCode(object sender, TappedEventArgs e)
    {
        await (sender as View).ClickEffect();
        Preferences.Set(nameof(IsQrCodeSelected), true);
        Preferences.Set(nameof(IsUserChoise), true);
        Preferences.Set(nameof(IsVirtualCardSelected), false);
        await FadeOff();
        await Navigation.PushAsync(new QrcodePage(), false);
    }

    void RefreshPageStyle()
    {
        // Label colors are changed on the main thread, but the call is not awaited, so FadeOn can
        // start before they update.
        MainThread.InvokeOnMainThreadAsync(() =>
        {
            // A dark background gets white text; otherwise the text is #333333.
            var titleColor = Color.FromArgb(BackgroundColorLightHex).IsDarkForTheEye() ? Colors.White : Color.FromArgb("#333333");
            TitleLabel.TextColor = titleColor;
            VirtualCardLabel.TextColor = titleColor;
            QrCodeLabel.TextColor = titleColor;
        });
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // The colors are recalculated each time the page appears.
        RefreshPageStyle();
        await FadeOn();
    }
}
