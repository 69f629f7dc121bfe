// Stand-in for the package SkiaSharp.Views.Maui.Controls, which NuGet here does not serve: the canvas
// view with only the members the lane app calls, and a hook through which a platform (here
// hosts/LaneApp) paints the view and delivers touches.
using Microsoft.Maui.Hosting;

namespace SkiaSharp.Views.Maui
{
    public class SKPaintSurfaceEventArgs : EventArgs
    {
        public SKPaintSurfaceEventArgs(SKSurface surface, SKImageInfo info)
        {
            Surface = surface;
            Info = info;
        }

        public SKSurface Surface { get; }
        public SKImageInfo Info { get; }
    }

    public enum SKTouchAction
    {
        Pressed,
        Moved,
        Released,
    }

    public class SKTouchEventArgs : EventArgs
    {
        public SKTouchEventArgs(SKTouchAction actionType, SKPoint location)
        {
            ActionType = actionType;
            Location = location;
        }

        public SKTouchAction ActionType { get; }
        /// <summary>Where the finger is, in canvas pixels.</summary>
        public SKPoint Location { get; }
        public bool Handled { get; set; }
    }
}

namespace SkiaSharp.Views.Maui.Controls
{
    /// <summary>What a platform calls to paint the view and to pass on touches.</summary>
    public interface ISKCanvasViewController
    {
        void OnPaintSurface(SKPaintSurfaceEventArgs e);
        void OnTouch(SKTouchEventArgs e);
    }

    public class SKCanvasView : View, ISKCanvasViewController
    {
        public event EventHandler<SKPaintSurfaceEventArgs>? PaintSurface;
        public event EventHandler<SKTouchEventArgs>? Touch;

        public bool EnableTouchEvents { get; set; }

        /// <summary>The platform paints the view when it is shown; nothing is queued here.</summary>
        public void InvalidateSurface() { }

        void ISKCanvasViewController.OnPaintSurface(SKPaintSurfaceEventArgs e) => PaintSurface?.Invoke(this, e);

        void ISKCanvasViewController.OnTouch(SKTouchEventArgs e)
        {
            if (EnableTouchEvents)
                Touch?.Invoke(this, e);
        }
    }
}

namespace SkiaSharp.Views.Maui.Controls.Hosting
{
    public static class AppHostBuilderExtensions
    {
        /// <summary>The real package registers its platform handlers here; no platform runs here.</summary>
        public static MauiAppBuilder UseSkiaSharp(this MauiAppBuilder builder) => builder;
    }
}
