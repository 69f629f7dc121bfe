/*
 * Maps lane world coordinates in meters (foul line at Y = 0, approach at negative Y, pins
 * downfield) to screen pixels. Layout turns the screen size into a lane band, a horizontal center
 * and a near scale, and the other mapping methods take those outputs as arguments. Vertical
 * placement is a two-piece linear map that gives the approach a fixed share of the band.
 * Horizontal size shrinks with depth through DepthScale, so the far end draws narrower.
 */
namespace Bowling.Game.Physics;

/// <summary>Perspective: foul line near the bottom; the pit receding/narrowing toward the top.</summary>
public static class LaneProjection
{
    public const float HintFontWidthFactor = 0.056f;
    public const float HintFontMin         = 22f;
    public const float HintFontMax         = 30f;
    public const float MinBallRadiusPx     = 16f;
    public const float ScreenPad           = 0.035f;
    /// <summary>
    /// The approach, from WorldYMin up to the foul line, fills the bottom 26% of the lane band
    /// height; the rest of the lane up to WorldYMax fills the remaining 74%.
    /// </summary>
    public const float ApproachScreenFraction = 0.26f;

    /// <summary>World Y of the near edge of the drawn approach.</summary>
    public static float WorldYMin => LaneSpec.ApproachMinY - 0.25f;

    /// <summary>World Y just past the pit.</summary>
    public static float WorldYMax => LaneSpec.PitY + 0.85f;

    /// <summary>
    /// The horizontal extent runs from just outside the left gutter to past the ball return on the
    /// right, about −0.842 m to 1.052 m, so the drawing is not symmetric about X = 0.
    /// </summary>
    public static float WorldXMin => -LaneSpec.TotalHalf - 0.08f;

    public static float WorldXMax =>
        LaneSpec.BallReturnPos.X + LaneSpec.BallRadius + 0.16f;

    /// <summary>
    /// Font size grows with screen width and is clamped to 22–30 px; a width of 400 gives 22.4, and
    /// a width of 1000 gives 56, which is clamped to 30.
    /// </summary>
    public static float HintFontSize(float width) =>
        Math.Clamp(width * HintFontWidthFactor, HintFontMin, HintFontMax);

    /// <summary>
    /// This is the bottom strip that Layout takes away from the lane; a width of 1000 gives 30 ×
    /// 1.85 + 12 = 67.5 px.
    /// </summary>
    public static float HintBand(float width) =>
        HintFontSize(width) * 1.85f + 12f;

    /// <summary>Perspective scale (largest at the near end, shrinks toward the pit).</summary>
    public static float DepthScale(float y)
    {
        // The scale is linear in depth, with t from 0 at WorldYMin to 1 at WorldYMax and clamped
        // outside that range; the foul line gives t ≈ 0.12 and a scale of about 1.116.
        float t = (y - WorldYMin) / Math.Max(0.001f, WorldYMax - WorldYMin);
        t = Math.Clamp(t, 0f, 1f);
        const float near = 1.18f;
        const float far = 0.66f;
        return near + (far - near) * t;
    }

    /// <summary>
    /// nearScale is the smaller of a width fit and a height fit that limits the ball radius to 38%
    /// of the approach band. At 1000×800 the lane runs from 138.4 to 732.5 px, scaleW = 930 / 1.894
    /// ≈ 491 and scaleH ≈ 541, so nearScale ≈ 491.
    /// </summary>
    public static void Layout(float width, float height,
        out float hudTop, out float laneTop, out float laneBottom,
        out float centerX, out float nearScale)
    {
        // The HUD takes 16.8% of the height but never more than 210 px.
        hudTop = MathF.Min(height * 0.168f, 210f);
        laneTop = hudTop + 4f;
        laneBottom = height - HintBand(width);

        float worldW = WorldXMax - WorldXMin;
        float availW = width * (1f - 2f * ScreenPad);
        float scaleW = availW / Math.Max(0.001f, worldW);

        float laneH = Math.Max(1f, laneBottom - laneTop);
        float approachPx = laneH * ApproachScreenFraction * 0.38f;
        float scaleH = approachPx / Math.Max(0.001f, LaneSpec.BallRadius);

        nearScale = MathF.Min(scaleW, scaleH);

        float contentW = worldW * nearScale;
        float hThin = MathF.Max(0f, width - contentW);
        // Half of the leftover width becomes a margin, and the origin shifts so WorldXMin lands on
        // that margin; in the 1000×800 example centerX ≈ 35 + 0.842 × 491 ≈ 448 px.
        centerX = hThin * 0.5f - WorldXMin * nearScale;
    }

    /// <summary>
    /// Approach depths and lane depths use different pixels per meter, and depths outside the world
    /// range clamp to the band edges. The foul line lands at laneBottom − 0.26 × laneH, which is
    /// 578 px in the Layout example.
    /// </summary>
    public static float YToScreen(float y, float laneTop, float laneBottom)
    {
        float laneH = Math.Max(1f, laneBottom - laneTop);
        float frac;
        if (y <= LaneSpec.FoulY)
        {
            float t = (y - WorldYMin) / Math.Max(0.001f, LaneSpec.FoulY - WorldYMin);
            t = Math.Clamp(t, 0f, 1f);
            frac = t * ApproachScreenFraction;
        }
        else
        {
            float t = (y - LaneSpec.FoulY) / Math.Max(0.001f, WorldYMax - LaneSpec.FoulY);
            t = Math.Clamp(t, 0f, 1f);
            frac = ApproachScreenFraction + t * (1f - ApproachScreenFraction);
        }
        return laneBottom - frac * laneH;
    }

    /// <summary>
    /// This inverts YToScreen with the same split; pixels below laneBottom clamp to WorldYMin and
    /// pixels above laneTop clamp to WorldYMax.
    /// </summary>
    public static float ScreenToY(float py, float laneTop, float laneBottom)
    {
        float laneH = Math.Max(1f, laneBottom - laneTop);
        float frac = (laneBottom - py) / laneH;
        if (frac <= ApproachScreenFraction)
        {
            float t = Math.Clamp(frac / Math.Max(0.001f, ApproachScreenFraction), 0f, 1f);
            return WorldYMin + t * (LaneSpec.FoulY - WorldYMin);
        }
        float u = (frac - ApproachScreenFraction) / Math.Max(0.001f, 1f - ApproachScreenFraction);
        u = Math.Clamp(u, 0f, 1f);
        return LaneSpec.FoulY + u * (WorldYMax - LaneSpec.FoulY);
    }

    /// <summary>
    /// Gives pixels per meter at depth y, normalized so the ball-return depth gets exactly
    /// nearScale; at the pit line the result is about 0.59 × nearScale.
    /// </summary>
    public static float MetersToPixels(float y, float nearScale) =>
        nearScale * (DepthScale(y) / DepthScale(LaneSpec.BallReturnPos.Y));

    public static float XToScreen(float x, float y, float centerX, float nearScale) =>
        centerX + x * MetersToPixels(y, nearScale);

    public static float RadiusPx(float radiusM, float y, float nearScale) =>
        radiusM * MetersToPixels(y, nearScale);

    /// <summary>
    /// The radius never goes below 16 px, even where the depth scale alone would make it smaller.
    /// </summary>
    public static float BallRadiusPx(float y, float nearScale) =>
        MathF.Max(MinBallRadiusPx, RadiusPx(LaneSpec.BallRadius, y, nearScale));

    /// <summary>
    /// Both maps apply the same 1 px floor to the band height, so the result equals
    /// ApproachScreenFraction.
    /// </summary>
    public static float FoulLineFromBottom(float laneTop, float laneBottom)
    {
        float lineY = YToScreen(LaneSpec.FoulY, laneTop, laneBottom);
        return (laneBottom - lineY) / Math.Max(1f, laneBottom - laneTop);
    }
}
