/*
 * Plays a short press animation by scaling a view down for 40 ms, restoring it, then waiting 10
 * ms.
 */
namespace VirtualCard.Helpers.Extensions;

public static class ViewExtensions
{
    public static async Task ClickEffect(this View view, double strong = .95)
    {
        view.Scale = strong;
        await Task.Delay(40);
        view.Scale = 1;
        await Task.Delay(10);
    }
}
