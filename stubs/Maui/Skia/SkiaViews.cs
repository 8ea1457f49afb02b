// Stand-in for SkiaSharp.Views.Maui: SKCanvasView raises PaintSurface on a real SkiaSharp surface of its requested size.
using Microsoft.Maui.Controls;
using Microsoft.Maui.Hosting;
using SkiaSharp;

namespace SkiaSharp.Views.Maui
{
    public class SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info) : EventArgs
    {
        public SKSurface Surface { get; } = surface;
        public SKImageInfo Info { get; } = info;
    }
}

namespace SkiaSharp.Views.Maui.Controls
{
    public class SKCanvasView : View
    {
        SKSurface surface;

        public event EventHandler<SKPaintSurfaceEventArgs> PaintSurface;

        /// <summary>
        /// Paints synchronously at WidthRequest by HeightRequest pixels, or 200 each when unset,
        /// whereas SkiaSharp schedules a redraw at the laid-out size.
        /// </summary>
        public void InvalidateSurface()
        {
            var info = new SKImageInfo((int)(WidthRequest > 0 ? WidthRequest : 200), (int)(HeightRequest > 0 ? HeightRequest : 200));
            if (surface == null || surface.Canvas.DeviceClipBounds.Width != info.Width || surface.Canvas.DeviceClipBounds.Height != info.Height)
            {
                surface?.Dispose();
                surface = SKSurface.Create(info);
            }
            PaintSurface?.Invoke(this, new SkiaSharp.Views.Maui.SKPaintSurfaceEventArgs(surface, info));
        }
    }
}

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
    }
}
