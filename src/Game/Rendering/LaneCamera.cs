/*
 * Caches the screen layout that LaneProjection produces for the current canvas size, and converts
 * between lane positions in meters and pixels. The shake offsets are added on the way to the
 * screen and removed on the way back. Resize must run before any conversion, because the layout
 * properties start at zero.
 */
using Bowling.Game.Geometry;
using Bowling.Game.Physics;
using SkiaSharp;

namespace Bowling.Game.Rendering;

/// <summary>
/// Maps lane world coordinates to screen pixels through the perspective projection,
/// applying the camera shake offsets.
/// </summary>
public sealed class LaneCamera
{
    public float Width { get; private set; }
    public float Height { get; private set; }

    public float ShakeX { get; set; }
    public float ShakeY { get; set; }

    public float HudTop { get; private set; }
    public float LaneTop { get; private set; }
    public float LaneBottom { get; private set; }
    public float CenterX { get; private set; }
    public float NearScale { get; private set; }

    public float WorldYMin => LaneProjection.WorldYMin;
    public float WorldYMax => LaneProjection.WorldYMax;

    public void Resize(float width, float height)
    {
        Width = width;
        Height = height;

        // The layout depends only on the canvas size, so it is computed here and reused by every
        // conversion below.
        LaneProjection.Layout(width, height, out var hudTop, out var laneTop, out var laneBottom, out var centerX, out var nearScale);
        HudTop = hudTop;
        LaneTop = laneTop;
        LaneBottom = laneBottom;
        CenterX = centerX;
        NearScale = nearScale;
    }

    public float DepthScale(float y) => LaneProjection.DepthScale(y);

    public float YToScreen(float y) => LaneProjection.YToScreen(y, LaneTop, LaneBottom) + ShakeY;
    /// <summary>
    /// Shake is subtracted before inverting, so a point picked on a shaken frame maps back to the
    /// same lane depth.
    /// </summary>
    public float ScreenToY(float py) => LaneProjection.ScreenToY(py - ShakeY, LaneTop, LaneBottom);

    public float MetersToPixels(float y) => LaneProjection.MetersToPixels(y, NearScale);

    public SKPoint WorldToScreen(float x, float y)
        => new(LaneProjection.XToScreen(x, y, CenterX, NearScale) + ShakeX,
               YToScreen(y));

    public SKPoint WorldToScreen(Vec2 p) => WorldToScreen(p.X, p.Y);

    public Vec2 ScreenToWorld(float px, float py)
    {
        var y = ScreenToY(py);
        return new Vec2(
            (px - CenterX - ShakeX) / System.Math.Max(0.001f, MetersToPixels(y)),
            y);
    }

    public float RadiusPx(float radiusM, float y)
        => LaneProjection.RadiusPx(radiusM, y, NearScale);

    public float BallRadiusPx(float y) => LaneProjection.BallRadiusPx(y, NearScale);
}
