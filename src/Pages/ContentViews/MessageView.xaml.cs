/*
 * Shows a success or failure banner for a BLE send, with matching icon, text and colour, then
 * fades it away.
 */
using VirtualCard.Resources.Texts;

namespace VirtualCard.Pages.ContentViews;

public partial class MessageView : ContentView
{
    public MessageView()
    {
        this.InitializeComponent();
    }

    public async Task StartAnimation(bool success)
    {
        this.MessageImage.Source = success ? "check.png" : "close.png";
        this.FirstSpan.Text = success ? Texts.SendBLEData1 : Texts.NotSendBLEData1;
        this.SecondSpan.Text = success ? Texts.SendBLEData2 : string.Empty;
        this.MessageStackLayout.BackgroundColor = success ? Color.FromRgba("#E1B47B") : Color.FromArgb("#EE7575");

        // The fade-in is not awaited, so the 2500 ms delay runs alongside it before the 200 ms
        // fade-out.
        this.MessageStackLayout.FadeTo(1, 250);
        await Task.Delay(2500);
        await this.MessageStackLayout.FadeTo(0, 200);
    }
}
