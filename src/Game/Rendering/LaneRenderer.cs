/*
 * Renders one frame of a bowling scene onto a SkiaSharp canvas from the current state of a
 * BowlingEngine. Draw is the entry point. It creates the shared paints and fonts on first use,
 * sizes the camera to the surface, and sets the shake offsets. It then paints layers back to
 * front: backdrop, lane, approach, foul line, pin deck, ball return, pins and ball, HUD,
 * celebration text and hint, so later layers cover earlier ones. World positions go through Camera
 * before drawing. The shared _fill, _stroke, _font and _fontBold objects are changed by each
 * helper, so helpers set the color, width or size they need just before drawing, and Dispose
 * releases them.
 */
using Bowling.Game.Effects;
using Bowling.Game.Physics;
using Bowling.Game.Rules;
using SkiaSharp;

namespace Bowling.Game.Rendering;

/// <summary>2D synthy lane: bands, gutters, foul line, pins, shadows, balls, UI overlays.</summary>
public sealed class LaneRenderer : IDisposable
{
    /// <summary>
    /// Shared projection used by every helper. Draw resizes it and rewrites its shake offsets each
    /// frame, so its values are valid only after Draw has started.
    /// </summary>
    public LaneCamera Camera { get; } = new();

    /// <summary>
    /// Twelve-entry palette. DrawBall indexes it with a clamped ColorIndex, and DrawBallReturn
    /// indexes it modulo its length.
    /// </summary>
    private static readonly SKColor[] BallColors =
    {
        new(196, 30, 58), new(30, 76, 196), new(26, 26, 30), new(107, 42, 154),
        new(212, 160, 36), new(26, 138, 138), new(224, 106, 26), new(46, 139, 58),
        new(224, 90, 138), new(240, 240, 244), new(20, 40, 107), new(139, 195, 74),
    };

    /// <summary>
    /// Reads engine state only and never changes it. time drives every animated element (shake,
    /// glow pulse, celebration pulse, turkey bob) through sine functions, so it only needs to grow
    /// smoothly between frames.
    /// </summary>
    public void Draw(SKCanvas canvas, SKImageInfo info, BowlingEngine engine, float time)
    {
        // After Dispose the paint fields still hold disposed objects, and EnsurePaints would not
        // replace them because they are not null. Returning here keeps them from being used.
        if (_disposed) return;
        // Must run before any helper, because the helpers use _fill, _stroke and the fonts
        // directly.
        EnsurePaints();
        // Runs every frame so a change in surface size takes effect on the next frame.
        Camera.Resize(info.Width, info.Height);
        float shake = engine.Shake;
        if (shake > 0f)
        {
            // Different sine and cosine frequencies (62 and 51) keep the jitter from tracing a
            // regular path. The offset peaks at 10 px horizontally and 7 px vertically per unit of
            // shake; for example, a shake of 0.5 moves at most 5 px and 3.5 px.
            Camera.ShakeX = MathF.Sin(time * 62f) * shake * 10f;
            Camera.ShakeY = MathF.Cos(time * 51f) * shake * 7f;
        }
        else
        {
            // Zeroing here keeps the last shake offset from lingering once Shake drops to zero.
            Camera.ShakeX = 0f;
            Camera.ShakeY = 0f;
        }

        // Order below matters: each call paints over the previous ones, and the HUD, celebration
        // and hint come last so the scene never hides them.
        canvas.Clear(new SKColor(16, 8, 12));
        DrawAlleyBackdrop(canvas, time);
        DrawGuttersAndLane(canvas);
        DrawApproach(canvas);
        DrawFoulLine(canvas, engine);
        DrawPinDeck(canvas);
        DrawBallReturn(canvas, engine, time);
        DrawPinsAndBall(canvas, engine);
        DrawHud(canvas, engine);
        DrawCelebration(canvas, engine, time);
        DrawHint(canvas, engine);
    }

    private void DrawAlleyBackdrop(SKCanvas canvas, float time)
    {
        // Fills the whole canvas with a vertical gradient, then adds two side panels covering 0 to
        // 8 percent and 90 to 100 percent of the width between LaneTop and LaneBottom.
        float w = Camera.Width, h = Camera.Height;
        using var bgShader = SKShader.CreateLinearGradient(
            new SKPoint(0, 0), new SKPoint(0, h),
            new[] { new SKColor(26, 12, 20), new SKColor(42, 18, 28), new SKColor(20, 10, 16) },
            new[] { 0f, 0.45f, 1f }, SKShaderTileMode.Clamp);
        using var bgPaint = new SKPaint { Shader = bgShader };
        canvas.DrawRect(0, 0, w, h, bgPaint);

        // Side panels each side of the lane
        _fill.Color = new SKColor(58, 24, 34);
        canvas.DrawRect(0, Camera.LaneTop, w * 0.08f, Camera.LaneBottom - Camera.LaneTop, _fill);
        canvas.DrawRect(w * 0.9f, Camera.LaneTop, w * 0.1f, Camera.LaneBottom - Camera.LaneTop, _fill);

        // Overhead glow washes
        for (int i = 0; i < 4; i++)
        {
            // Four glows sit at 18, 36, 54 and 72 percent of the width. Adding i to the phase
            // keeps them out of step. pulse ranges from 0.33 to 0.57, so alpha varies from about
            // 13 to 22.
            float cx = w * (0.18f + i * 0.18f);
            float pulse = 0.45f + 0.12f * MathF.Sin(time * 1.4f + i);
            // The blur filter and paint are created and disposed for each glow on every frame.
            using var blur = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 28f);
            using var glow = new SKPaint
            {
                Color = new SKColor(255, 232, 192, (byte)(40 * pulse)),
                MaskFilter = blur,
            };
            canvas.DrawCircle(cx, Camera.LaneTop + 8f, 36f, glow);
        }
    }

    private void DrawGuttersAndLane(SKCanvas canvas)
    {
        // Draw lane in depth slices from approach to pit
        float y0 = LaneSpec.ApproachMinY;
        // Splits the distance from ApproachMinY to PitY into 36 equal depth slices. Each slice
        // gets its own wood shade, which produces the gradual darkening with distance.
        float y1 = LaneSpec.PitY;
        const int slices = 36;
        for (int i = 0; i < slices; i++)
        {
            float a = i / (float)slices;
            float b = (i + 1) / (float)slices;
            float ya = y0 + (y1 - y0) * a;
            float yb = y0 + (y1 - y0) * b;
            DrawLaneSlice(canvas, ya, yb);
        }
        // Drawn after all slices so the arrows, dots and sheen lie on top of the wood.
        DrawArrowsAndDots(canvas);
        DrawOilSheen(canvas);
    }

    private void DrawLaneSlice(SKCanvas canvas, float yNear, float yFar)
    {
        // Gutters
        var gl0 = Camera.WorldToScreen(-LaneSpec.TotalHalf, yNear);
        // Eight corner points: for the near and far edges of the slice, the outer gutter edge at
        // TotalHalf and the lane edge at LaneHalf on each side.
        var gr0 = Camera.WorldToScreen(-LaneSpec.LaneHalf, yNear);
        var gr1 = Camera.WorldToScreen(LaneSpec.LaneHalf, yNear);
        var gl1 = Camera.WorldToScreen(LaneSpec.TotalHalf, yNear);
        var fl0 = Camera.WorldToScreen(-LaneSpec.TotalHalf, yFar);
        var fr0 = Camera.WorldToScreen(-LaneSpec.LaneHalf, yFar);
        var fr1 = Camera.WorldToScreen(LaneSpec.LaneHalf, yFar);
        var fl1 = Camera.WorldToScreen(LaneSpec.TotalHalf, yFar);

        using (var gut = new SKPath())
        {
            gut.MoveTo(gl0); gut.LineTo(gr0); gut.LineTo(fr0); gut.LineTo(fl0); gut.Close();
            _fill.Color = new SKColor(42, 44, 50);
            canvas.DrawPath(gut, _fill);
            // Reset reuses the same path for the right gutter, which shares the fill color just
            // set.
            gut.Reset();
            gut.MoveTo(gr1); gut.LineTo(gl1); gut.LineTo(fl1); gut.LineTo(fr1); gut.Close();
            canvas.DrawPath(gut, _fill);
        }

        // Hardwood lane
        using var lane = new SKPath();
        lane.MoveTo(gr0); lane.LineTo(gr1); lane.LineTo(fr1); lane.LineTo(fr0); lane.Close();
        // Darkens the wood slightly with distance. At yNear 0 the shade is 18, and at the head pin
        // it reaches 28. The byte cast would wrap if yNear were far past the pit.
        byte shade = (byte)(18 + 10 * (yNear / LaneSpec.FoulToHeadPin));
        // Integer division spreads the shade unevenly across channels. Shade 18 gives (195, 159,
        // 103), and shade 28 gives (192, 156, 101).
        var wood = new SKColor((byte)(201 - shade / 3), (byte)(163 - shade / 4), (byte)(106 - shade / 5));
        _fill.Color = wood;
        canvas.DrawPath(lane, _fill);

        // Board lines
        _stroke.Color = new SKColor(180, 138, 82, 70);
        // Board lines are semi-transparent (alpha 70), so the slice shade shows through them.
        _stroke.StrokeWidth = 1f;
        const int boards = 39;
        for (int i = 1; i < boards; i++)
        {
            float t = (float)i / boards;
            // Spreads 38 interior board lines evenly across the lane width starting at the left
            // lane edge. Boards 0 and 39 fall on the lane edges and are skipped by the loop bounds.
            float x = -LaneSpec.LaneHalf + LaneSpec.LaneWidth * t;
            var p0 = Camera.WorldToScreen(x, yNear);
            var p1 = Camera.WorldToScreen(x, yFar);
            canvas.DrawLine(p0, p1, _stroke);
        }
    }

    private void DrawArrowsAndDots(SKCanvas canvas)
    {
        // Targeting arrows
        float[] arrowYs = { 3.6576f, 4.572f };
        // Seven marks at board offsets -3 to 3. Each offset is multiplied by the board width and
        // by 5.5, so the marks sit 5.5 board widths apart and are mirrored around lane center x =
        // 0.
        int[] boardIdx = { -3, -2, -1, 0, 1, 2, 3 };
        foreach (float yw in arrowYs)
        {
            foreach (int bi in boardIdx)
            {
                float lx = bi * (LaneSpec.LaneWidth / 39f) * 5.5f;
                var sp = Camera.WorldToScreen(lx, yw);
                // Sized by depth through RadiusPx, so farther rows draw smaller. Each triangle's
                // tip is 1.6 r above the projected point and its base is r below it.
                float r = Camera.RadiusPx(0.040f, yw);
                using var path = new SKPath();
                path.MoveTo(sp.X, sp.Y - r * 1.6f);
                path.LineTo(sp.X + r, sp.Y + r);
                path.LineTo(sp.X - r, sp.Y + r);
                path.Close();
                _fill.Color = new SKColor(107, 66, 34, 180);
                canvas.DrawPath(path, _fill);
            }
        }
        // Approach dots
        float[] dotYs = { LaneSpec.FoulY - 3.6576f, LaneSpec.FoulY - 4.572f };
        foreach (float yw in dotYs)
        {
            // Skips a dot row that would fall behind the start of the approach.
            if (yw < LaneSpec.ApproachMinY) continue;
            foreach (int bi in boardIdx)
            {
                float lx = bi * (LaneSpec.LaneWidth / 39f) * 5.5f;
                var sp = Camera.WorldToScreen(lx, yw);
                _fill.Color = new SKColor(90, 56, 28, 200);
                canvas.DrawCircle(sp, Camera.RadiusPx(0.012f, yw), _fill);
            }
        }
    }

    private void DrawOilSheen(SKCanvas canvas)
    {
        // Subtle oil sheen along the front of the lane
        var a = Camera.WorldToScreen(-LaneSpec.LaneHalf, 0.3f);
        // The gradient runs from the near-left point at Y 0.3 to the far-right point at
        // OilPatternLength and fades from alpha 28 to 0.
        var b = Camera.WorldToScreen(LaneSpec.LaneHalf, LaneSpec.OilPatternLength);
        using var sheenShader = SKShader.CreateLinearGradient(
            new SKPoint(a.X, a.Y), new SKPoint(b.X, b.Y),
            new SKColor[] { new(255, 244, 208, 28), new(255, 244, 208, 0) },
            null, SKShaderTileMode.Clamp);
        using var sheen = new SKPaint { Shader = sheenShader };
        // Min and Abs turn the two projected points into a valid rectangle whatever their relative
        // screen positions.
        canvas.DrawRect(Math.Min(a.X, b.X), Math.Min(a.Y, b.Y), Math.Abs(b.X - a.X), Math.Abs(b.Y - a.Y), sheen);
    }

    private void DrawApproach(SKCanvas canvas)
    {
        // Covers the lane-width part of the slices between ApproachMinY and FoulY with a flat
        // color, while the gutters beside it stay visible.
        float y0 = LaneSpec.ApproachMinY;
        float y1 = LaneSpec.FoulY;
        var p0 = Camera.WorldToScreen(-LaneSpec.LaneHalf, y0);
        var p1 = Camera.WorldToScreen(LaneSpec.LaneHalf, y0);
        var p2 = Camera.WorldToScreen(LaneSpec.LaneHalf, y1);
        var p3 = Camera.WorldToScreen(-LaneSpec.LaneHalf, y1);
        using var path = new SKPath();
        path.MoveTo(p0); path.LineTo(p1); path.LineTo(p2); path.LineTo(p3); path.Close();
        _fill.Color = new SKColor(194, 154, 98);
        canvas.DrawPath(path, _fill);
    }

    private void DrawFoulLine(SKCanvas canvas, BowlingEngine engine)
    {
        float fy = LaneSpec.FoulY;
        var a = Camera.WorldToScreen(-LaneSpec.LaneHalf, fy);
        var b = Camera.WorldToScreen(LaneSpec.LaneHalf, fy);
        // The line is highlighted only while dragging and once the ball's Y passes -0.35.
        bool near = engine.Phase == MatchPhase.Dragging && engine.World.Ball.Pos.Y > -0.35f;

        _stroke.Color = near ? new SKColor(255, 58, 74) : new SKColor(196, 30, 58);
        _stroke.StrokeWidth = near ? 5f : 3f;
        canvas.DrawLine(a, b, _stroke);
        // The label takes its color from _stroke.Color, so it matches the normal or highlighted
        // line.
        DrawLabel(canvas, "FOUL", a.X + 6f, a.Y - 6f, 11f, _stroke.Color, SKTextAlign.Left, bold: true);
    }

    private void DrawPinDeck(SKCanvas canvas)
    {
        // The deck runs from 0.12 in front of the head pin to 0.2 past the pit line, covering the
        // far end of the lane slices.
        float yFront = LaneSpec.HeadPinY - 0.12f;
        float yBack = LaneSpec.PitY + 0.2f;
        var f0 = Camera.WorldToScreen(-LaneSpec.LaneHalf, yFront);
        var f1 = Camera.WorldToScreen(LaneSpec.LaneHalf, yFront);
        var b0 = Camera.WorldToScreen(-LaneSpec.LaneHalf, yBack);
        var b1 = Camera.WorldToScreen(LaneSpec.LaneHalf, yBack);
        using (var deck = new SKPath())
        {
            deck.MoveTo(f0); deck.LineTo(f1); deck.LineTo(b1); deck.LineTo(b0); deck.Close();
            _fill.Color = new SKColor(138, 104, 58);
            canvas.DrawPath(deck, _fill);
        }
        // Pit
        _fill.Color = new SKColor(34, 20, 24);
        var pitL = Camera.WorldToScreen(-LaneSpec.TotalHalf, LaneSpec.PitY + 0.15f);
        var pitR = Camera.WorldToScreen(LaneSpec.TotalHalf, LaneSpec.PitY + 0.15f);
        var pitTop = Camera.WorldToScreen(0f, LaneSpec.PitY + 0.8f);
        // The pit rectangle spans the full gutter-to-gutter width from PitY + 0.15 out to PitY +
        // 0.8, plus 8 extra pixels at the bottom.
        canvas.DrawRect(pitL.X, pitTop.Y, pitR.X - pitL.X, pitL.Y - pitTop.Y + 8f, _fill);

        // Lane sign
        using var sign = new SKPaint { Color = new SKColor(196, 30, 58), Style = SKPaintStyle.Stroke, StrokeWidth = 3f, IsAntialias = true };
        float cx = (pitL.X + pitR.X) * 0.5f;
        canvas.DrawRoundRect(pitL.X + 8f, pitTop.Y + 6f, pitR.X - pitL.X - 16f, 22f, 4f, 4f, sign);
        // The label size is 6 percent of the pit's screen width, clamped to 10 to 18. For example,
        // a 200 px wide pit gives size 12.
        DrawLabel(canvas, "LANE 7", cx, pitTop.Y + 22f, Math.Clamp((pitR.X - pitL.X) * 0.06f, 10f, 18f), new SKColor(255, 209, 102), SKTextAlign.Center, bold: true);
    }

    /// <summary>
    /// Paints far-to-near (painter's order) by sorting pins on descending world Y, so nearer pins
    /// cover farther ones. The ball is slotted in just before the first pin whose Y is at or below
    /// the ball's Y, which puts it in front of every pin farther down the lane and behind every
    /// nearer one. Slot 0 of the list, which holds no pin, is skipped, and only pins still standing,
    /// still falling (FallT below 1), still moving (speed of at least 0.05) or not yet within 0.05 of
    /// the pit are drawn. Pins that have settled in the pit drop out of the list.
    /// </summary>
    private void DrawPinsAndBall(SKCanvas canvas, BowlingEngine engine)
    {
        // Draw far-to-near; ball between rows.
        var pins = engine.World.Pins.Skip(1)
            .Where(p => p.Standing || p.FallT < 1f || p.Vel.Length >= 0.05f || p.Pos.Y <= LaneSpec.PitY - 0.05f)
            .OrderByDescending(p => p.Pos.Y).ThenBy(p => p.Pos.X)
            .ToArray();
        float ballY = engine.World.Ball.Pos.Y;
        bool ballDrawn = false;
        foreach (var p in pins)
        {
            // Example: with pins at Y 18.5, 18.2 and 17.9 and the ball at 18.3, the 18.5 pin is
            // drawn first, then the ball, then the other two pins.
            if (!ballDrawn && ballY >= p.Pos.Y)
            {
                DrawBall(canvas, engine);
                ballDrawn = true;
            }
            DrawPin(canvas, p);
        }
        // Covers a ball nearer than every listed pin, and an empty pin list. In both cases the
        // ball is drawn last.
        if (!ballDrawn) DrawBall(canvas, engine);
    }

    private void DrawPin(SKCanvas canvas, PinState pin)
    {
        // scale is the pin radius in pixels at the pin's depth. Every pin-local coordinate below
        // is in radii and is multiplied by it.
        var origin = Camera.WorldToScreen(pin.Pos);
        float scale = Camera.RadiusPx(LaneSpec.PinRadius, pin.Pos.Y);
        // A pin counts as fallen if either flag says so. This one value selects both the rotated
        // outline in PinToScreen and the flatter shadow.
        bool fallen = pin.Fallen || !pin.Standing;

        // The same path is used for the fill and the outline, and it is disposed when the method
        // ends.
        using var path = BuildPinPath(pin, origin, scale, fallen);
        // shadow
        _fill.Color = new SKColor(0, 0, 0, 50);
        // A downed pin gets a wide, flat shadow (2.4 by 0.7 radii), and an upright pin gets a
        // small one (0.95 by 0.42).
        if (fallen)
            DrawOval(canvas, origin.X + scale * 0.2f, origin.Y + scale * 0.25f, scale * 2.4f, scale * 0.7f, _fill);
        else
            DrawOval(canvas, origin.X + scale * 0.22f, origin.Y + scale * 0.18f, scale * 0.95f, scale * 0.42f, _fill);

        _fill.Color = new SKColor(244, 239, 228);
        canvas.DrawPath(path, _fill);
        _stroke.Color = new SKColor(192, 182, 164);
        // Keeps the outline at least 1 px wide for distant pins.
        _stroke.StrokeWidth = Math.Max(1f, scale * 0.06f);
        canvas.DrawPath(path, _stroke);

        DrawPinStripe(canvas, pin, origin, scale, fallen, 0.50f, 0.57f);

        if (!fallen)
        {
            // Highlight and number on standing pin
            var crest = PinToScreen(pin, origin, scale, fallen, -0.28f, PinShape.HeightInRadii * 0.62f);
            _fill.Color = new SKColor(255, 255, 255, 90);
            canvas.DrawCircle(crest, scale * 0.16f, _fill);
            DrawLabel(canvas, pin.Number.ToString(), origin.X, origin.Y - scale * 0.15f,
                Math.Max(8f, scale * 0.7f), new SKColor(196, 30, 58, 180), SKTextAlign.Center, bold: true);
        }
    }

    private SKPath BuildPinPath(PinState pin, SKPoint origin, float scale, bool fallen)
    {
        // The caller owns the returned path and must dispose it. DrawPin does this with a using
        // declaration.
        var outline = PinShape.Outline(20);
        var path = new SKPath();
        for (int i = 0; i < outline.Length; i++)
        {
            var sp = PinToScreen(pin, origin, scale, fallen, outline[i].X, outline[i].Height);
            if (i == 0) path.MoveTo(sp);
            else path.LineTo(sp);
        }
        path.Close();
        return path;
    }

    /// <summary>Red neck band between height fractions t0 (lower) and t1 (upper).</summary>
    private void DrawPinStripe(SKCanvas canvas, PinState pin, SKPoint origin, float scale, bool fallen, float t0, float t1)
    {
        // Converts the height fractions into pin-local heights, and reads the half-widths at the
        // same fractions. The result is a trapezoid that follows the pin's taper.
        float y0 = t0 * PinShape.HeightInRadii;
        float y1 = t1 * PinShape.HeightInRadii;
        float rw0 = PinShape.RadiusAt(t0);
        float rw1 = PinShape.RadiusAt(t1);
        using var band = new SKPath();
        band.MoveTo(PinToScreen(pin, origin, scale, fallen, -rw0, y0));
        band.LineTo(PinToScreen(pin, origin, scale, fallen, rw0, y0));
        band.LineTo(PinToScreen(pin, origin, scale, fallen, rw1, y1));
        band.LineTo(PinToScreen(pin, origin, scale, fallen, -rw1, y1));
        band.Close();
        _fill.Color = new SKColor(196, 30, 58);
        canvas.DrawPath(band, _fill);
    }

    /// <summary>Map pin-local coords (x right, y up) to screen, honoring downed lean orientation.</summary>
    private static SKPoint PinToScreen(PinState pin, SKPoint origin, float scale, bool fallen, float lx, float ly)
    {
        // Upright pins are only scaled. Y is negated because screen Y grows downward while
        // pin-local Y grows upward.
        if (!fallen)
            return new SKPoint(origin.X + lx * scale, origin.Y - ly * scale);

        // Rotate around the belly by the lean angle.
        float uy = ly - PinShape.BellyHeight;
        // Spin adds 0.22 radians per unit to the lean angle, so a spinning downed pin keeps
        // turning on screen.
        float ang = pin.LeanAngle + pin.Spin * 0.22f;
        float cs = MathF.Cos(ang), sn = MathF.Sin(ang);
        float rx = lx * cs - uy * sn;
        // The belly point (lx 0, ly BellyHeight) maps to uy 0 and lands exactly on the pin origin,
        // so a downed pin pivots around that point.
        float ry = lx * sn + uy * cs;
        // Foreshorten vertically
        return new SKPoint(origin.X + rx * scale, origin.Y - ry * scale * 0.82f);
    }

    private void DrawBall(SKCanvas canvas, BowlingEngine engine)
    {
        var ball = engine.World.Ball;
        var sp = Camera.WorldToScreen(ball.Pos);
        float r = Camera.BallRadiusPx(ball.Pos.Y);
        // Clamping means an out-of-range ColorIndex shows the first or last palette color instead
        // of throwing.
        var col = BallColors[Math.Clamp(ball.ColorIndex, 0, BallColors.Length - 1)];

        // shadow
        _fill.Color = new SKColor(0, 0, 0, 70);
        DrawOval(canvas, sp.X + r * 0.15f, sp.Y + r * 0.35f, r * 1.05f, r * 0.38f, _fill);

        // The gradient center is offset up and to the left, with radius 1.35 r, so the lit side
        // faces the specular dot drawn below.
        using (var grad = SKShader.CreateRadialGradient(
            new SKPoint(sp.X - r * 0.28f, sp.Y - r * 0.32f), r * 1.35f,
            new[] { Lighten(col, 48), col, Darken(col, 40) },
            new[] { 0f, 0.45f, 1f }, SKShaderTileMode.Clamp))
        {
            using var body = new SKPaint { Shader = grad, IsAntialias = true };
            canvas.DrawCircle(sp, r, body);
            // finger holes rotate with roll
            float rot = ball.RollAngle;
            DrawHole(canvas, sp, r, rot, -0.28f, -0.22f);
            DrawHole(canvas, sp, r, rot, 0.02f, -0.30f);
            // Hole offsets are in ball radii before rotation. For example, at roll angle 0 the
            // first hole sits 0.28 r left of center and 0.22 r above it.
            DrawHole(canvas, sp, r, rot, -0.12f, 0.05f);
            // specular
            _fill.Color = new SKColor(255, 255, 255, 70);
            canvas.DrawCircle(sp.X - r * 0.32f, sp.Y - r * 0.34f, r * 0.18f, _fill);

            // Ready highlight
            if (engine.Phase == MatchPhase.SelectingBall || engine.Phase == MatchPhase.Dragging)
            {
                // The ring at 1.18 r marks the ball while the player can still select or drag it.
                using var ring = new SKPaint { Color = new SKColor(255, 209, 102, 160), Style = SKPaintStyle.Stroke, StrokeWidth = 2f, IsAntialias = true };
                canvas.DrawCircle(sp, r * 1.18f, ring);
            }
        }
    }

    private void DrawHole(SKCanvas canvas, SKPoint c, float r, float ang, float lx, float ly)
    {
        float cs = MathF.Cos(ang), sn = MathF.Sin(ang);
        float wx = c.X + (lx * cs - ly * sn) * r;
        // Rotates the local offset by ang, then scales it by r, so the three holes keep their
        // pattern as the ball rolls. Each hole has radius 0.11 r.
        float wy = c.Y + (lx * sn + ly * cs) * r;
        _fill.Color = new SKColor(18, 8, 12, 220);
        canvas.DrawCircle(wx, wy, r * 0.11f, _fill);
    }

    private void DrawBallReturn(SKCanvas canvas, BowlingEngine engine, float time)
    {
        var pos = LaneSpec.BallReturnPos;
        var sp = Camera.WorldToScreen(pos);
        // The housing is sized from the ball radius at the return's depth: half-width 3.15 r and
        // total height about 3.1 r (1.45 r × 2.15).
        float r = Camera.BallRadiusPx(pos.Y);
        float w = r * 3.15f;
        float h = r * 1.45f;

        // Housing
        _fill.Color = new SKColor(26, 28, 34);
        canvas.DrawRoundRect(sp.X - w, sp.Y - h, w * 2f, h * 2.15f, 10f, 10f, _fill);
        _stroke.Color = new SKColor(160, 166, 176);
        _stroke.StrokeWidth = 2.5f;
        canvas.DrawRoundRect(sp.X - w, sp.Y - h, w * 2f, h * 2.15f, 10f, 10f, _stroke);

        // Three ball wells with rotating colors
        for (int i = 0; i < 3; i++)
        {
            // Wells sit at -1.7 r, 0 and +1.7 r from the housing center.
            float ox = sp.X - r * 1.7f + i * r * 1.7f;
            float oy = sp.Y + r * 0.08f;
            // For player 0 the wells use palette entries 3, 4 and 5. The modulo wraps the index
            // for higher player indices.
            var col = BallColors[(engine.CurrentPlayerIndex + i + 3) % BallColors.Length];
            if ((engine.Phase == MatchPhase.SelectingBall || engine.Phase == MatchPhase.Dragging) && i == 1) continue; // chosen ball is in play
            _fill.Color = Darken(col, 10);
            canvas.DrawCircle(ox, oy, r * 0.72f, _fill);
        }
        // The label size is at least 14 px and grows with the ball radius beyond that.
        DrawLabel(canvas, "RETURN", sp.X, sp.Y - h * 0.72f, Math.Max(14f, r * 0.42f), new SKColor(200, 200, 208), SKTextAlign.Center, bold: false);
    }

    private void DrawHud(SKCanvas canvas, BowlingEngine engine)
    {
        float w = Camera.Width, h = Camera.HudTop;
        _fill.Color = new SKColor(12, 10, 16, 235);
        // The HUD band always covers the top of the scene up to HudTop, even when there are no
        // players.
        canvas.DrawRect(0, 0, w, h, _fill);
        _stroke.Color = new SKColor(196, 30, 58, 160);
        _stroke.StrokeWidth = 2f;
        canvas.DrawLine(0, h, w, h, _stroke);

        // Returning here keeps CurrentPlayer from being read when the player list is empty.
        if (engine.Players.Count == 0) return;
        var player = engine.CurrentPlayer;
        // The name size is 16 percent of the HUD height, clamped to 12 to 18 px.
        DrawLabel(canvas, player.Name, 10f, 18f, Math.Clamp(h * 0.16f, 12f, 18f), new SKColor(255, 209, 102), SKTextAlign.Left, bold: true);
        DrawLabel(canvas, $"{player.BallWeightLbs} lb   Frame {player.CurrentFrame.Number} of 10",
            10f, 34f, Math.Clamp(h * 0.12f, 10f, 14f), new SKColor(208, 192, 176), SKTextAlign.Left);

        // The strip starts at y 42 and ends 8 px above the HUD's bottom edge.
        DrawScoreStrip(canvas, player, 8f, 42f, w - 16f, h - 50f);

        if (engine.Players.Count > 1)
            DrawPlayerTotals(canvas, engine, 8f, h - 16f, w - 16f);

        // Drawn last within the HUD so the sheet lies over the lane below it.
        if (engine.ScoreboardExpanded)
            DrawExpandedSheet(canvas, engine);
    }

    private void DrawScoreStrip(SKCanvas canvas, PlayerGame player, float x, float y, float w, float h)
    {
        // Ten equal frame cells, each drawn 2 px narrower than its share to leave a gap.
        float fw = w / 10f;
        var cum = player.CumulativeScores;
        for (int i = 0; i < 10; i++)
        {
            float fx = x + i * fw;
            // No cell is highlighted once the player's game is complete.
            bool cur = i == player.CurrentFrameIndex && !player.IsComplete;
            _fill.Color = cur ? new SKColor(58, 24, 34) : new SKColor(24, 20, 26);
            canvas.DrawRect(fx, y, fw - 2f, h, _fill);
            _stroke.Color = cur ? new SKColor(255, 209, 102) : new SKColor(90, 64, 72);
            _stroke.StrokeWidth = 1f;
            canvas.DrawRect(fx, y, fw - 2f, h, _stroke);

            var fr = player.Frames[i];
            int slots = fr.IsTenth ? 3 : 2;
            // The tenth frame has three mark slots and the others have two. For example, w = 400
            // gives fw = 40, with slots 17 px wide in normal frames and about 11.3 px in the
            // tenth.
            float slotW = (fw - 6f) / slots;
            for (int s = 0; s < slots; s++)
            {
                string mark = fr.BallMark(s);
                float mx = fx + 4f + s * slotW + slotW * 0.5f;
                DrawLabel(canvas, mark, mx, y + h * 0.42f, Math.Max(9f, h * 0.28f), new SKColor(244, 239, 228), SKTextAlign.Center);
                if (s < slots - 1)
                {
                    _stroke.Color = new SKColor(90, 64, 72, 160);
                    canvas.DrawLine(fx + 4f + (s + 1) * slotW, y + 2f, fx + 4f + (s + 1) * slotW, y + h * 0.48f, _stroke);
                }
            }
            // A running total is printed only where CumulativeScores has a value, so frames
            // without one stay blank.
            if (cum[i] is { } total)
                DrawLabel(canvas, total.ToString(), fx + (fw - 2f) * 0.5f, y + h * 0.88f,
                    Math.Max(10f, h * 0.36f), new SKColor(255, 209, 102), SKTextAlign.Center, bold: true);
        }
    }

    private void DrawPlayerTotals(SKCanvas canvas, BowlingEngine engine, float x, float y, float w)
    {
        int n = engine.Players.Count;
        float cell = w / n;
        for (int i = 0; i < n; i++)
        {
            var p = engine.Players[i];
            bool cur = i == engine.CurrentPlayerIndex;
            var col = cur ? new SKColor(255, 209, 102) : new SKColor(160, 144, 136);
            // The score falls back from Score to the latest non-null cumulative total, and then to
            // "0" when neither exists.
            string score = p.Score?.ToString() ?? p.CumulativeScores.LastOrDefault(v => v != null)?.ToString() ?? "0";
            // Names longer than 8 characters are cut to 8 so they fit the equal-width cells.
            string name = p.Name.Length > 8 ? p.Name[..8] : p.Name;
            DrawLabel(canvas, $"{name} {score}", x + i * cell, y, 10f, col, SKTextAlign.Left);
        }
    }

    private void DrawExpandedSheet(SKCanvas canvas, BowlingEngine engine)
    {
        float w = Camera.Width, h = Camera.Height;
        _fill.Color = new SKColor(10, 8, 12, 230);
        // The panel height is 36 px per player plus 28, capped at 42 percent of the screen height.
        // For example, two players give 100 px unless the cap is smaller.
        canvas.DrawRect(8f, Camera.HudTop + 6f, w - 16f, Math.Min(h * 0.42f, engine.Players.Count * 36 + 28), _fill);
        float y = Camera.HudTop + 24f;
        DrawLabel(canvas, "Scoreboard  (tap to close)", 16f, y, 13f, new SKColor(255, 209, 102), SKTextAlign.Left, bold: true);
        y += 8f;
        foreach (var p in engine.Players)
        {
            // Each row advances 28 px. The strip is 26 px tall and starts 18 px above the row
            // position, and the name is drawn 20 px above it, along the strip's top edge.
            y += 28f;
            DrawScoreStrip(canvas, p, 16f, y - 18f, w - 32f, 26f);
            DrawLabel(canvas, p.Name, 18f, y - 20f, 11f, new SKColor(244, 239, 228), SKTextAlign.Left);
        }
    }

    private void DrawCelebration(SKCanvas canvas, BowlingEngine engine, float time)
    {
        // Draws only in these two phases.
        if (engine.Phase != MatchPhase.Celebrating && engine.Phase != MatchPhase.GameOver) return;
        string title = CelebrationNames.Title(engine.Celebration);
        // An empty celebration title shows nothing while celebrating, but GameOver always shows
        // text because the winner text replaces the title.
        if (string.IsNullOrEmpty(title) && engine.Phase != MatchPhase.GameOver) return;
        if (engine.Phase == MatchPhase.GameOver) title = engine.WinnerText();

        // pulse swings between 0.94 and 1.06, scaling the title size. That size is 9 percent of
        // the screen width, clamped to 28 to 56 px before the pulse is applied.
        float pulse = 1f + 0.06f * MathF.Sin(time * 8f);
        float cy = Camera.Height * 0.38f;
        float size = Math.Clamp(Camera.Width * 0.09f, 28f, 56f) * pulse;
        var color = engine.Celebration switch
        {
            CelebrationKind.Foul => new SKColor(255, 58, 74),
            CelebrationKind.Gutter => new SKColor(160, 160, 176),
            CelebrationKind.Spare => new SKColor(192, 224, 255),
            CelebrationKind.Perfect => new SKColor(255, 224, 96),
            CelebrationKind.Turkey => new SKColor(255, 154, 42),
            _ => new SKColor(255, 209, 102),
        };

        // glow
        using var blur = SKMaskFilter.CreateBlur(SKBlurStyle.Normal, 12f);
        using var glow = new SKPaint { Color = new SKColor(color.Red, color.Green, color.Blue, 50), IsAntialias = true, MaskFilter = blur };
        // Set directly because this DrawText call bypasses DrawLabel. The blurred, low-alpha copy
        // drawn first forms a halo behind the crisp title.
        _fontBold.Size = size;
        canvas.DrawText(title, Camera.Width * 0.5f, cy, SKTextAlign.Center, _fontBold, glow);
        DrawLabel(canvas, title, Camera.Width * 0.5f, cy, size, color, SKTextAlign.Center, bold: true);

        if (engine.Celebration == CelebrationKind.Turkey)
            DrawTurkey(canvas, Camera.Width * 0.5f, cy - size * 1.35f, size * 0.8f, time);

        if (engine.Phase == MatchPhase.GameOver)
            DrawLabel(canvas, "Open settings to start a new game", Camera.Width * 0.5f, cy + size * 0.8f, 14f,
                new SKColor(208, 192, 176), SKTextAlign.Center, bold: false);
    }

    /// <summary>Stylized turkey for three strikes in a row.</summary>
    private void DrawTurkey(SKCanvas canvas, float x, float y, float s, float time)
    {
        // The whole figure bobs up and down by up to 6 percent of s.
        float bob = MathF.Sin(time * 6f) * s * 0.06f;
        _fill.Color = new SKColor(196, 90, 20);
        canvas.DrawCircle(x, y + bob, s * 0.45f, _fill);
        _fill.Color = new SKColor(244, 196, 74);
        canvas.DrawCircle(x + s * 0.35f, y - s * 0.05f + bob, s * 0.22f, _fill);
        _fill.Color = new SKColor(196, 30, 58);
        canvas.DrawCircle(x + s * 0.48f, y + s * 0.02f + bob, s * 0.08f, _fill);
        for (int i = 0; i < 5; i++)
        {
            // Five feathers fan from -2.4 to -1.0 radians in 0.35-radian steps, alternating red
            // and gold. They are drawn after the body, so they overlap it.
            float ang = -2.4f + i * 0.35f;
            _stroke.Color = i % 2 == 0 ? new SKColor(196, 30, 58) : new SKColor(255, 209, 102);
            _stroke.StrokeWidth = s * 0.12f;
            _stroke.StrokeCap = SKStrokeCap.Round;
            canvas.DrawLine(x - s * 0.1f, y + bob, x - s * 0.1f + MathF.Cos(ang) * s * 0.7f, y + bob + MathF.Sin(ang) * s * 0.55f, _stroke);
        }
    }
    private void DrawHint(SKCanvas canvas, BowlingEngine engine)
    {
        string hint = engine.Hint;
        if (string.IsNullOrEmpty(hint)) return;
        // Both the font size and the bottom band come from the screen width. The baseline sits 28
        // percent of the band height above the bottom edge.
        float fontSize = LaneProjection.HintFontSize(Camera.Width);
        float band = LaneProjection.HintBand(Camera.Width);
        float y = Camera.Height - band * 0.28f;
        _font.Size = fontSize;
        // The font size is set before measuring so the backing box, padded 14 px on each side,
        // matches the text DrawLabel will draw at that size.
        float w = _font.MeasureText(hint, null);
        _fill.Color = new SKColor(16, 8, 12, 175);
        canvas.DrawRoundRect((Camera.Width - w) * 0.5f - 14f, y - fontSize * 0.85f, w + 28f, fontSize + 14f, 10f, 10f, _fill);
        DrawLabel(canvas, hint, Camera.Width * 0.5f, y, fontSize, new SKColor(244, 239, 228, 230), SKTextAlign.Center);
    }

    private void DrawLabel(SKCanvas canvas, string text, float x, float y, float size, SKColor color,
        SKTextAlign align = SKTextAlign.Left, bool bold = false)
    {
        // Null or empty text draws nothing.
        if (string.IsNullOrEmpty(text)) return;
        var font = bold ? _fontBold : _font;
        font.Size = size;
        // This overwrites _fill.Color, so any caller that fills after a label must set the color
        // again.
        _fill.Color = color;
        canvas.DrawText(text, x, y, align, font, _fill);
    }

    private static void DrawOval(SKCanvas canvas, float cx, float cy, float rx, float ry, SKPaint paint)
    {
        // rx and ry are half-extents, so the oval is twice as wide and tall as the values passed.
        canvas.DrawOval(new SKRect(cx - rx, cy - ry, cx + rx, cy + ry), paint);
    }

    private void EnsurePaints()
    {
        // Each object is created only while its field is null, so later frames reuse the same
        // instances.
        _fill ??= new SKPaint { IsAntialias = true, Style = SKPaintStyle.Fill };
        _stroke ??= new SKPaint { IsAntialias = true, Style = SKPaintStyle.Stroke, StrokeCap = SKStrokeCap.Round };
        // Falls back to the default typeface if the family lookup returns null.
        _font ??= new SKFont(SKTypeface.FromFamilyName("sans-serif") ?? SKTypeface.Default, 14f);
        _fontBold ??= new SKFont(SKTypeface.FromFamilyName("sans-serif", SKFontStyle.Bold) ?? SKTypeface.Default, 14f);
    }

    private static SKColor Lighten(SKColor c, int d) =>
        new((byte)Math.Min(255, c.Red + d), (byte)Math.Min(255, c.Green + d), (byte)Math.Min(255, c.Blue + d), c.Alpha);

    private static SKColor Darken(SKColor c, int d) =>
        new((byte)Math.Max(0, c.Red - d), (byte)Math.Max(0, c.Green - d), (byte)Math.Max(0, c.Blue - d), c.Alpha);

    /// <summary>
    /// These stay null until the first Draw calls EnsurePaints.
    /// </summary>
    private SKPaint? _fill, _stroke;
    private SKFont? _font, _fontBold;
    private bool _disposed;

    public void Dispose()
    {
        // Repeated calls do nothing. Once disposed, Draw returns at its first check.
        if (_disposed) return;
        _disposed = true;
        _fill?.Dispose();
        _stroke?.Dispose();
        _font?.Dispose();
        _fontBold?.Dispose();
    }
}
