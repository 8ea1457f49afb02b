/*
 * Draws a ring progress indicator with SkiaSharp. Setting Color or Progress stores the value and
 * invalidates the surface, which triggers a fresh PaintSurface. Each paint draws a light grey full
 * circle, then a coloured arc over it.
 */
using SkiaSharp;
using SkiaSharp.Views.Maui;
using SkiaSharp.Views.Maui.Controls;

namespace VirtualCard.Pages.ContentViews;

/// <summary>
/// Round progress indicator of the QR page: an arc that closes as Progress goes from 0 to 1.
/// </summary>
public class CircularProgressBar : SKCanvasView
{
    private Color color = Color.FromArgb("#277ED5");
    private double progress;

    public Color Color
    {
        get => color;
        set
        {
            color = value;
            InvalidateSurface();
        }
    }

    public double Progress
    {
        get => progress;
        set
        {
            progress = value;
            InvalidateSurface();
        }
    }

    public CircularProgressBar()
    {
        PaintSurface += OnPaintSurface;
    }

    void OnPaintSurface(object sender, SKPaintSurfaceEventArgs args)
    {
        SKCanvas canvas = args.Surface.Canvas;
        canvas.Clear();

        // The stroke is an eighth of the shorter side, and the oval is inset by one stroke, so a
        // 200×200 surface gives a stroke of 25 and a rect from 25 to 175.
        float stroke = Math.Min(args.Info.Width, args.Info.Height) / 8f;
        SKRect rect = new(stroke, stroke, args.Info.Width - stroke, args.Info.Height - stroke);

        using SKPaint paint = new()
        {
            Style = SKPaintStyle.Stroke,
            StrokeWidth = stroke,
            IsAntialias = true,
            Color = SKColors.LightGray
        };
        canvas.DrawOval(rect, paint);

        // Only red, green and blue are copied, so Color's alpha is ignored and the arc is always
        // opaque.
        paint.Color = new SKColor((byte)(Color.Red * 255), (byte)(Color.Green * 255), (byte)(Color.Blue * 255));
        using SKPath arc = new();
        // The arc starts at the top (-90°) and Skia sweeps clockwise, so a Progress of 0.25 draws
        // a 90° quarter from the top to the right.
        arc.AddArc(rect, -90, (float)(360 * Progress));
        canvas.DrawPath(arc, paint);
    }
}
