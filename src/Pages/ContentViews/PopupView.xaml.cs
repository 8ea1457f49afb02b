/*
 * Slides a coloured message banner into place, holds it for three seconds, fades it out, then
 * resets it for the next showing. Error banners are red with smaller text, and other messages are
 * green.
 */
using VirtualCard.Helpers;

namespace VirtualCard.Pages.ContentViews;

public partial class PopupView : ContentView
{
    public PopupView()
    {
        this.InitializeComponent();
    }

    /// <summary>
    /// This is async void, so callers can't await it. It shows nothing while
    /// Settings.IsShowingMessage is true.
    /// </summary>
    public async void ShowErrorSync(string message)
    {
        if (Settings.IsShowingMessage)
        {
            return;
        }

        this.BorderContainer.BackgroundColor = Color.FromArgb("#E16161");
        this.DescriptionLabel.Text = message;
        this.DescriptionLabel.FontSize = 12;

        await this.Show();
    }

    public async Task ShowPopupAsync(string message)
    {
        this.BorderContainer.BackgroundColor = Color.FromArgb("#A0DE9D");
        this.DescriptionLabel.Text = message;
        this.DescriptionLabel.FontSize = 14;

        await this.Show();
        await Task.Delay(200);
    }

    private async Task Show()
    {
        await this.TranslateTo(0, 0, length: 300, easing: Easing.CubicOut);
        await Task.Delay(3000);

        await this.FadeTo(0, length: 300, Easing.Linear);
        // Moving it 1200 units down and restoring full opacity means the next Show only has to
        // slide it back to zero.
        this.TranslationY = 1200;
        this.Opacity = 1;
    }
}
