/*
 * Shows a loading overlay with a message and a spinner. The start method makes it visible and
 * fades it in over 300 ms, while the stop method hides it at once.
 */
namespace VirtualCard.Pages.ContentViews;

public partial class LoadingView : ContentView
{
    public LoadingView()
    {
        this.InitializeComponent();
    }

    public async Task StartLoadingAsync(string loadingMessage)
    {
        this.LoadingLabel.Text = loadingMessage;
        this.ActivityIndicator.IsRunning = true;
        this.IsVisible = true;

        await this.FadeTo(1, length: 300, Easing.Linear);
    }

    public void UpdateLoadingText(string loadingMessage = "")
    {
        this.LoadingLabel.Text = loadingMessage;
    }

    public void StopLoading()
    {
        this.IsVisible = false;
        // Opacity goes back to 0 so the next StartLoadingAsync fades in again.
        this.Opacity = 0;
        this.LoadingLabel.Text = string.Empty;
        this.ActivityIndicator.IsRunning = false;
    }
}
