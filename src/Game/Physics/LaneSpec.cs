/*
 * Holds fixed lane, ball and pin dimensions in SI units, plus positions derived from them. In this
 * frame the foul line is Y = 0, the approach is negative Y, pins stand at positive Y, and X = 0 is
 * the lane center. Pin data in PinSpots and Neighbors is indexed by pin number 1–10, and slot 0
 * carries no pin.
 */
using Bowling.Game.Geometry;

namespace Bowling.Game.Physics;

/// <summary>Real PBA / WQA lane dimensions (SI).</summary>
public static class LaneSpec
{
    public const float Inch = 0.0254f;
    public const float Foot = 0.3048f;
    public const float LbToKg = 0.45359236f;

    public const float LaneWidth      = 41.5f * Inch;            // 1.0541 m
    public const float GutterWidth    = 9.25f * Inch;            // 0.23495 m
    public const float GutterDepth    = 1.875f * Inch;           // 0.047625 m
    public const float FoulToHeadPin  = 60f * Foot;              // 18.288 m
    public const float PinDeckLength  = 34.1875f * Inch;         // 0.86836 m
    public const float ApproachShown  = 8.5f * Foot;             // 2.5908 m drawn
    public const float PitDepth       = 28.8f * Inch;            // 0.73152 m

    public const float BallDiameter   = 8.55f * Inch;            // 0.21717 m
    public const float BallRadius     = BallDiameter * 0.5f;     // 0.108585 m
    public const float PinDiameter    = 4.766f * Inch;           // 0.12106 m
    public const float PinRadius      = PinDiameter * 0.5f;      // 0.06053 m
    public const float PinHeight      = 15f * Inch;              // 0.381 m
    public const float PinSpacing     = 12f * Inch;              // center-to-center = circle sides
    public const float PinMassKg      = 3.5f * LbToKg;           // ≈ 1.5876 kg

    public const int TenPinCount = 10;

    public const int MinBallLb = 6;
    public const int MaxBallLb = 16;
    public const int DefaultBallLb = 14;

    /// <summary>
    /// Weights are clamped before conversion: 14 lb gives about 6.35 kg, and 20 lb is treated as 16
    /// lb, about 7.26 kg.
    /// </summary>
    public static float BallMassKg(int pounds) => Math.Clamp(pounds, MinBallLb, MaxBallLb) * LbToKg;

    public static float LaneHalf => LaneWidth / 2f;
    /// <summary>
    /// Lane plus one gutter gives 0.52705 + 0.23495 = 0.762 m from the center.
    /// </summary>
    public static float TotalHalf => LaneHalf + GutterWidth;
    public static float HeadPinY => FoulToHeadPin;
    /// <summary>
    /// The pit line sits 0.15 m past the end of the pin deck, about 19.306 m from the foul line.
    /// </summary>
    public static float PitY => HeadPinY + PinDeckLength + 0.15f;
    public static float ApproachMinY => -ApproachShown;
    public static float FoulY => 0f;
    /// <summary>
    /// The ball return is just outside the right gutter and 1.22 m up from the approach end, at
    /// about (0.784, −1.371).
    /// </summary>
    public static Vec2 BallReturnPos => new Vec2(TotalHalf + BallRadius * 0.2f, ApproachMinY + 1.22f);

    public static Vec2[] PinSpots { get; } = BuildPinSpots();

    // Row 0 = pin 1, rows toward pit; columns centered, spacing 12 in.
    private static Vec2[] BuildPinSpots()
    {
        // This is the row gap of an equilateral triangle with 12 in sides, about 0.264 m, so every
        // neighboring pair of pins is exactly PinSpacing apart.
        float rowH = PinSpacing * MathF.Sqrt(3f) * 0.5f;
        var spots = new Vec2[11];

        void Place(int pin, int row, int colInRow, int countInRow)
        {
            // Columns are centered on X = 0; pin 7 (column 0 of 4) sits at −1.5 × 0.3048 = −0.457
            // m, and row 3 lies at about 19.08 m.
            float x = (colInRow - (countInRow - 1) * 0.5f) * PinSpacing;
            float y = HeadPinY + row * rowH;
            spots[pin] = new Vec2(x, y);
        }

        Place(1, 0, 0, 1);
        Place(2, 1, 0, 2);
        Place(3, 1, 1, 2);
        Place(4, 2, 0, 3);
        Place(5, 2, 1, 3);
        Place(6, 2, 2, 3);
        Place(7, 3, 0, 4);
        Place(8, 3, 1, 4);
        Place(9, 3, 2, 4);
        Place(10, 3, 3, 4);
        return spots;
    }

    /// <summary>
    /// Lists the pins that are one PinSpacing apart in the rack; the lists are symmetric, so if a
    /// lists b then b lists a.
    /// </summary>
    public static readonly int[][] Neighbors =
    {
        Array.Empty<int>(),
        new[] { 2, 3 },
        new[] { 1, 3, 4, 5 },
        new[] { 1, 2, 5, 6 },
        new[] { 2, 5, 7, 8 },
        new[] { 2, 3, 4, 6, 8, 9 },
        new[] { 3, 5, 9, 10 },
        new[] { 4, 8 },
        new[] { 4, 5, 7, 9 },
        new[] { 5, 6, 8, 10 },
        new[] { 6, 9 },
    };

    public const float Gravity        = 9.80665f;
    public const float OilPatternLength = 40f * Foot;     // 12.192 m
    public const float KickbackInset  = 0.5f * Inch;      // pin-to-gutter ledge
}
