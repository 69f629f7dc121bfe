namespace Bowling.Game.Physics;

/// <summary>
/// Side profile of a bowling pin, measured in pin radii. The profile parameter
/// t runs from the base (0) to the top (1); a radius of 1 is the belly, the
/// widest point.
/// </summary>
public static class PinShape
{
    /// <summary>Base-to-top height, in radii (≈ 6.29).</summary>
    public static float HeightInRadii => LaneSpec.PinHeight / LaneSpec.PinRadius;

    /// <summary>
    /// Profile t of the belly, the widest point (radius 1).
    /// </summary>
    public const float BellyT = 0.3f;

    /// <summary>
    /// Profile t of the neck, the narrowest point above the belly.
    /// </summary>
    public const float NeckT = 0.67f;

    /// <summary>
    /// Profile t of the head bulge.
    /// </summary>
    public const float HeadT = 0.9f;

    public static float RadiusAt(float t)
    {
        t = Math.Clamp(t, 0f, 1f);
        // Profile points must be in increasing T order for this search to find the right span.
        for (int i = 1; i < Profile.Length; i++)
        {
            if (t <= Profile[i].T)
            {
                var a = Profile[i - 1];
                var b = Profile[i];
                float u = (t - a.T) / Math.Max(1e-5f, b.T - a.T);
                // Smoothstep easing gives zero slope at every profile point, so the outline has no
                // corners there; the drawn radius never passes either endpoint of its span.
                u = u * u * (3f - 2f * u);
                return a.R + (b.R - a.R) * u;
            }
        }
        return Profile[^1].R;
    }

    /// <summary>Height of the belly (the widest point) above the base, in radii.</summary>
    public static float BellyHeight => BellyT * HeightInRadii;

    /// <summary>
    /// Closed outline: the left side from base to top, then the right side from
    /// top back to base. Each sample is (x, height) in radii.
    /// </summary>
    public static (float X, float Height)[] Outline(int samplesPerSide = 20)
    {
        // At least 8 samples per side keep the curve recognizable.
        samplesPerSide = Math.Max(8, samplesPerSide);
        var pts = new (float X, float Height)[samplesPerSide * 2];
        float h = HeightInRadii;
        for (int k = 0; k < samplesPerSide; k++)
        {
            // Samples include both t = 0 and t = 1, so the outline touches the base and the top.
            float t = (float)k / (samplesPerSide - 1);
            float y = t * h;
            float r = RadiusAt(t);
            pts[k] = (-r, y);
            // The right side fills from the end of the array, so the points run up the left side
            // and back down the right in drawing order.
            pts[^(1 + k)] = (r, y);
        }
        return pts;
    }

    // (t along the height, radius relative to the belly).
    private static readonly (float T, float R)[] Profile =
    {
        (0f, 0.426f),
        (0.06f, 0.52f),
        (0.18f, 0.82f),
        (BellyT, 1f),
        (0.42f, 0.78f),
        (0.55f, 0.5f),
        (NeckT, 0.377f),
        (0.78f, 0.41f),
        (HeadT, 0.534f),
        (0.97f, 0.4f),
        (1f, 0.22f),
    };
}
