// Stand-in for MAUI's colour lerping (Microsoft.Maui.Animations), used by the app's ColorHelper.
using Microsoft.Maui.Graphics;

namespace Microsoft.Maui.Animations;

public static class AnimationLerpingExtensions
{
    public static Color Lerp(this Color color, Color endColor, double progress) => new(
        (float)(color.Red + (endColor.Red - color.Red) * progress),
        (float)(color.Green + (endColor.Green - color.Green) * progress),
        (float)(color.Blue + (endColor.Blue - color.Blue) * progress),
        (float)(color.Alpha + (endColor.Alpha - color.Alpha) * progress));
}
