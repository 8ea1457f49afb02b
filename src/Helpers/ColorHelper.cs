/*
 * Turns hex color strings into lighter hex variants by blending them toward light gray, and tells
 * whether a hex color looks dark. Each method parses its input with Color.FromArgb.
 */
using CommunityToolkit.Maui.Core.Extensions;
using Microsoft.Maui.Animations;

namespace VirtualCard.Helpers;

public static class ColorHelper
{
    public static string LightenHexColor(string hexColor)
    {
        return Color.FromArgb(hexColor).Lerp(Colors.LightGray, 0.2).ToHex();
    }

    /// <summary>
    /// The opacity argument is the blend amount: 0 keeps the color, 1 gives light gray, and 0.5
    /// lands halfway between them.
    /// </summary>
    public static string LightenHexColor(string hexColor, double opacity)
    {
        return Color.FromArgb(hexColor).Lerp(Colors.LightGray, opacity).ToHex();
    }

    public static bool IsDarkColor(string hexcolor)
    {
        return Color.FromArgb(hexcolor).IsDarkForTheEye();
    }
}
