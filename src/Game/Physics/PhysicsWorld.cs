/*
 * Simulates one roll of the ball against ten pins. BeginHeld, DragTo and Release move the ball out
 * of the return, and physics runs only while the ball is outside Return and Held. Step splits each
 * frame into substeps that integrate the ball, then the pins, then resolve ball–pin, pin–pin and
 * kickback contacts before updating the settle timer. Step returns the events gathered during that
 * frame. The pin reset methods and PlaceBallInReturn rewrite the shared Pins array and the
 * per-roll flags between rolls.
 */
using Bowling.Game.Geometry;

namespace Bowling.Game.Physics;

/// <summary>Rigid-body lane physics. +Y is downfield; lane spans X ∈ [−W, W].</summary>
public sealed class PhysicsWorld
{
    /// <summary>
    /// Speed in m/s above which a standing pin topples during integration; collisions use 72% and
    /// 70% of it as their thresholds.
    /// </summary>
    public const float FallSpeed = 0.38f;
    public const float BallPinRestitution = 0.4f;
    public const float PinPinRestitution = 0.44f;
    public const float KickbackRestitution = 0.58f;
    /// <summary>
    /// These are Coulomb-style coefficients: LaneFriction blends the oiled and dry values, and
    /// gutter travel uses GutterMu.
    /// </summary>
    public const float SlidingMuOil = 0.028f;
    public const float SlidingMuDry = 0.1f;
    public const float RollingResist = 0.007f;
    public const float GutterMu = 0.08f;

    public BallState Ball { get; } = new();
    /// <summary>
    /// Pins are indexed by pin number, and slot 0 stays null.
    /// </summary>
    public PinState[] Pins { get; } = new PinState[11];

    public bool DeliveryStarted { get; private set; }
    public bool CrossedFoul { get; private set; }
    public bool EnteredGutter { get; private set; }
    public bool ReachedPit { get; private set; }
    public bool TouchedPin { get; private set; }
    /// <summary>
    /// Counts up from the first pin contact and is not restarted by later contacts; only
    /// PlaceBallInReturn clears it.
    /// </summary>
    public float TimeSincePinContact { get; private set; }
    public float SettleTimer { get; private set; }

    private readonly List<PhysicsEvent> _events = new();
    /// <summary>
    /// Simulated time outside Return and Held, which restarts at the first pin contact.
    /// </summary>
    private float _minActionTime;

    public PhysicsWorld()
    {
        for (int i = 1; i <= 10; i++)
        {
            Pins[i] = new PinState
            {
                Number = i,
                Home = LaneSpec.PinSpots[i],
                Pos = LaneSpec.PinSpots[i],
            };
        }
        PlaceBallInReturn(LaneSpec.DefaultBallLb, 0);
    }

    /// <summary>
    /// This also clears every per-roll flag and timer, which starts a new roll; the pins are left
    /// untouched.
    /// </summary>
    public void PlaceBallInReturn(int weightLb, int colorIndex)
    {
        Ball.WeightLb = Math.Clamp(weightLb, LaneSpec.MinBallLb, LaneSpec.MaxBallLb);
        Ball.MassKg = LaneSpec.BallMassKg(Ball.WeightLb);
        Ball.ColorIndex = colorIndex;
        Ball.Pos = LaneSpec.BallReturnPos;
        Ball.Vel = Vec2.Zero;
        Ball.Omega = 0f;
        Ball.RollAngle = 0f;
        Ball.Location = BallLocation.Return;
        Ball.OnFloor = false;
        DeliveryStarted = false;
        CrossedFoul = false;
        EnteredGutter = false;
        ReachedPit = false;
        TouchedPin = false;
        TimeSincePinContact = 0f;
        SettleTimer = 0f;
        _minActionTime = 0f;
    }

    public void ResetPinsFull()
    {
        for (int i = 1; i <= 10; i++)
            ResetPin(Pins[i], standing: true);
    }

    /// <summary>
    /// Returns the pins still upright to their spots; the ones that fell are cleared into the pit.
    /// </summary>
    public void LeaveStandingPins()
    {
        for (int i = 1; i <= 10; i++)
        {
            var pin = Pins[i];
            if (pin.Fallen || !pin.Standing) ResetPin(pin, standing: false);
            else ResetPin(pin, standing: true);
        }
    }

    /// <summary>
    /// Expects an array indexed by pin number with at least 11 entries; slot 0 is ignored.
    /// </summary>
    public void ApplyStandingMask(bool[] standing)
    {
        for (int i = 1; i <= 10; i++)
            ResetPin(Pins[i], standing[i]);
    }

    private static void ResetPin(PinState pin, bool standing)
    {
        // A cleared pin keeps its home X but moves to the pit line, at rest with FallT at 1.
        pin.Pos = standing ? pin.Home : new Vec2(pin.Home.X, LaneSpec.PitY);
        pin.Vel = Vec2.Zero;
        pin.Standing = standing;
        pin.Fallen = !standing;
        pin.FallT = standing ? 0f : 1f;
        pin.Lean = 0f;
        pin.LeanAngle = 0f;
        pin.Spin = 0f;
        // Cleared pins lie in the pit and are inactive, so they no longer collide or move.
        pin.Active = standing;
    }

    public bool[] StandingMask()
    {
        var m = new bool[11];
        for (int i = 1; i <= 10; i++)
            m[i] = Pins[i].Standing && !Pins[i].Fallen;
        return m;
    }

    public int StandingCount()
    {
        int n = 0;
        for (int i = 1; i <= 10; i++)
            if (Pins[i].Standing && !Pins[i].Fallen) n++;
        return n;
    }

    public int DownedCount() => 10 - StandingCount();

    public void BeginHeld(Vec2 pos)
    {
        Ball.Location = BallLocation.Held;
        Ball.Pos = pos;
        Ball.Vel = Vec2.Zero;
    }

    /// <summary>
    /// OnFloor latches true the first time the dragged ball passes over the approach, and later
    /// drags do not clear it.
    /// </summary>
    public void DragTo(Vec2 pos)
    {
        Ball.Pos = pos;
        if (!Ball.OnFloor && IsOverApproach(pos))
            Ball.OnFloor = true;
    }

    public void Release(Vec2 velocity, float sideSpin)
    {
        Ball.Vel = velocity;
        Ball.Omega = sideSpin;
        // A ball never dragged over the approach snaps back to the return at rest. A ball on the
        // floor starts on the lane if it is at or past the foul line, and on the approach
        // otherwise.
        Ball.Location = Ball.OnFloor
            ? (Ball.Pos.Y >= LaneSpec.FoulY ? BallLocation.Lane : BallLocation.Approach)
            : BallLocation.Return;

        if (Ball.Location == BallLocation.Return)
        {
            Ball.Pos = LaneSpec.BallReturnPos;
            Ball.Vel = Vec2.Zero;
            Ball.Omega = 0f;
            Ball.OnFloor = false;
        }
    }

    /// <summary>
    /// Allows the lane width plus 4 cm on each side, from 5 cm behind the approach end to 2 cm past
    /// the foul line.
    /// </summary>
    public bool IsOverApproach(Vec2 p) =>
        MathF.Abs(p.X) <= LaneSpec.LaneHalf + 0.04f &&
        p.Y >= LaneSpec.ApproachMinY - 0.05f &&
        p.Y < LaneSpec.FoulY + 0.02f;

    public IReadOnlyList<PhysicsEvent> Step(float dt)
    {
        // The same list instance is returned on every call and cleared by the next Step, so
        // callers must copy any events they keep.
        _events.Clear();
        if (dt <= 0f) return _events;
        // Frames longer than 1/30 s are capped, then cut into equal substeps of at most 1/240 s;
        // dt = 0.02 gives 5 substeps of 0.004 s.
        dt = MathF.Min(dt, 1f / 30f);
        int sub = Math.Max(1, (int)MathF.Ceiling(dt / (1f / 240f)));
        float h = dt / sub;
        for (int i = 0; i < sub; i++)
            StepOnce(h);
        if (TouchedPin)
            TimeSincePinContact += dt;
        return _events;
    }

    public bool IsSettled
    {
        get
        {
            // There are two ways to finish: the ball stops on the lane without reaching the gutter
            // or pit, or the ball leaves play and the pins then have to come to rest.
            if (!DeliveryStarted) return false;
            bool gutterOrPit = ReachedPit || EnteredGutter ||
                               Ball.Location == BallLocation.Gutter ||
                               Ball.Location == BallLocation.Pit;
            if (!gutterOrPit)
            {
                return Ball.Location == BallLocation.Lane &&
                       Ball.Speed < 0.15f &&
                       Ball.Pos.Y > 1f &&
                       SettleTimer > 0.55f;
            }

            // Requires 0.7 s after the first contact if there was one, 0.45 s of action time, no
            // active pin faster than 0.22 m/s, no fallen pin early in its fall, and then 0.4 s of
            // quiet.
            if (TouchedPin && TimeSincePinContact < 0.7f) return false;
            if (_minActionTime < 0.45f) return false;

            for (int i = 1; i <= 10; i++)
            {
                var pin = Pins[i];
                if (pin.Active && pin.Vel.Length > 0.22f) return false;
                if (pin.Fallen && pin.FallT < 0.35f) return false;
            }

            return SettleTimer > 0.4f;
        }
    }

    private void StepOnce(float dt)
    {
        // While the ball is held or in the return, the whole simulation is frozen, pins included.
        if (Ball.Location is BallLocation.Return or BallLocation.Held) return;

        // Integration moves bodies first, contacts then separate them and exchange impulses, and
        // the settle timer sees the speeds after contact.
        _minActionTime += dt;
        IntegrateBall(dt);
        IntegratePins(dt);
        CollideBallPins();
        CollidePins();
        CollideKickbacks();
        UpdateSettle(dt);
    }

    private void IntegrateBall(float dt)
    {
        if (ReachedPit && Ball.Location == BallLocation.Pit) return;

        var pos = Ball.Pos;
        var vel = Ball.Vel;

        if (Ball.Location == BallLocation.Approach)
        {
            // The approach decelerates the ball at a constant 0.0112 × 9.81 ≈ 0.11 m/s².
            ApplyFriction(ref vel, RollingResist * 1.6f, dt);
            pos += vel * dt;
            if (pos.Y >= LaneSpec.FoulY)
            {
                Ball.Location = BallLocation.Lane;
                DeliveryStarted = true;
                CrossedFoul = true;
            }
            ConstrainToApproach(ref pos, ref vel);
        }
        else if (Ball.Location == BallLocation.Lane)
        {
            DeliveryStarted = true;
            if (pos.Y >= LaneSpec.FoulY) CrossedFoul = true;

            float mu = LaneFriction(pos);
            float speed = vel.Length;
            if (speed > 1e-4f)
            {
                var dir = vel / speed;
                var perp = new Vec2(-dir.Y, dir.X);
                // Rolling resistance (about 0.069 m/s²) and 15% of lane friction times g slow the
                // ball along its path. The hook term is spin × friction × 1.8 along dir turned 90°
                // counterclockwise, so positive Omega pushes a +Y ball toward −X, and the push
                // grows on drier boards.
                vel -= dir * (RollingResist * LaneSpec.Gravity * dt);
                vel -= dir * (mu * 0.15f * LaneSpec.Gravity) * dt;
                vel += perp * (Ball.Omega * mu * 1.8f) * dt;
            }
            pos += vel * dt;
            // Spin decays with a half-life of about 3.15 s, and RollAngle advances by distance
            // divided by radius.
            Ball.Omega *= MathF.Exp(-dt * 0.22f);
            Ball.RollAngle += speed / LaneSpec.BallRadius * dt;

            // The ball drops into the gutter once its center passes about 0.511 m from center,
            // within 0.15 radius of the edge, but not within the first 5 cm past the foul line.
            if (MathF.Abs(pos.X) > LaneSpec.LaneHalf - LaneSpec.BallRadius * 0.15f && pos.Y > 0.05f)
            {
                EnterGutter(pos, vel);
                return;
            }

            // Both exits return early because EnterGutter and EnterPit write Ball.Pos and Ball.Vel
            // themselves.
            if (pos.Y >= LaneSpec.PitY)
            {
                EnterPit();
                return;
            }
        }
        else if (Ball.Location == BallLocation.Gutter)
        {
            // Gutter travel keeps only the Y direction at 1.6 m/s or more, so a ball rolling
            // backward keeps rolling backward.
            float dir = vel.Y >= 0 ? 1f : -1f;
            vel = new Vec2(0f, MathF.Max(1.6f, MathF.Abs(vel.Y)) * dir);
            ApplyFriction(ref vel, GutterMu, dt);
            // Keep the ball inside the gutter channel.
            pos = new Vec2(MathF.CopySign(LaneSpec.LaneHalf + LaneSpec.GutterWidth * 0.45f, pos.X), pos.Y + vel.Y * dt);
            if (pos.Y >= LaneSpec.PitY)
            {
                EnterPit();
                return;
            }
        }

        Ball.Pos = pos;
        Ball.Vel = vel;
    }

    private void IntegratePins(float dt)
    {
        for (int i = 1; i <= 10; i++)
        {
            var pin = Pins[i];
            if (!pin.Active)
            {
                // Inactive pins that have not fallen stay fixed.
                if (!pin.Fallen) continue;
                // Tipped but carom-quiet: just lie there on the floor.
                pin.Vel *= MathF.Exp(-dt * 2.4f);
                pin.Pos += pin.Vel * dt;
                pin.FallT = MathF.Min(1f, pin.FallT + dt * 2.8f);
                continue;
            }

            if (pin.Standing && !pin.Fallen)
            {
                // Standing pins are damped hard (rate 7.5/s) and pulled toward Home at 8/s,
                // snapping to it once within 12 mm. A push above FallSpeed still topples the pin.
                pin.Vel *= MathF.Exp(-dt * 7.5f);
                pin.Pos += pin.Vel * dt;
                var toHome = pin.Home - pin.Pos;
                if (toHome.LengthSquared < 0.000144f) pin.Pos = pin.Home;
                else pin.Pos += toHome * MathF.Min(1f, dt * 8f);
                if (pin.Vel.Length > FallSpeed)
                    KnockDown(pin, pin.Vel);
            }
            else
            {
                pin.Vel *= MathF.Exp(-dt * 1.8f);
                pin.Pos += pin.Vel * dt;
                // Starting from KnockDown's FallT of 0.01, a fall completes in about 0.31 s; the
                // pin goes inactive only once fully down and slower than 0.25 m/s.
                pin.FallT = MathF.Min(1f, pin.FallT + dt * 3.2f);
                pin.Spin += dt * 8f;
                // Down and carom-quiet (as slow as settling asks), the pin lies as inactive deadwood.
                if (pin.FallT >= 1f && pin.Vel.Length < 0.25f) pin.Active = false;
            }

            // Pins are held within ±0.742 m and bounce back at 35% of their sideways speed.
            float maxX = LaneSpec.TotalHalf - 0.02f;
            if (MathF.Abs(pin.Pos.X) > maxX)
            {
                pin.Pos = new Vec2(MathF.CopySign(maxX, pin.Pos.X), pin.Pos.Y);
                pin.Vel = new Vec2(-pin.Vel.X * 0.35f, pin.Vel.Y);
            }
        }
    }

    private void CollideBallPins()
    {
        // Balls in the gutter or pit never touch pins.
        if (Ball.Location is not (BallLocation.Approach or BallLocation.Lane)) return;

        for (int i = 1; i <= 10; i++)
        {
            var pin = Pins[i];
            // Skips inactive pins unless they are fallen with FallT of 0.7 or less.
            if (!pin.Active && pin.Fallen && pin.FallT > 0.7f) continue;
            if (!pin.Active && !pin.Fallen) continue;

            float minDist = Ball.Radius + pin.Radius;
            var delta = pin.Pos - Ball.Pos;
            float d2 = delta.LengthSquared;
            if (d2 > minDist * minDist || d2 < 1e-10f) continue;

            float dist = MathF.Sqrt(d2);
            var n = delta / dist;
            float pen = minDist - dist;
            float invT = 1f / Ball.MassKg;
            float invP = 1f / pin.Mass;
            float invSum = invT + invP;
            // Overlap is split by inverse mass: a 6.35 kg ball against a 1.59 kg pin moves 20% of
            // the overlap and the pin moves 80%.
            Ball.Pos -= n * pen * (invT / invSum);
            pin.Pos += n * pen * (invP / invSum);

            // Bodies already separating get only the position correction and no impulse.
            float rel = Vec2.Dot(pin.Vel - Ball.Vel, n);
            if (rel > 0f) continue;

            // For a ball at 8 m/s hitting a resting pin head-on, rel = −8 and j = 1.4 × 8 / 0.787
            // ≈ 14.2. The pin leaves at about 9.0 m/s, the ball drops to about 5.8 m/s, and the
            // event intensity clamps to 1.4.
            float j = -(1f + BallPinRestitution) * rel / invSum;
            var imp = n * j;
            Ball.Vel -= imp * invT;
            pin.Vel += imp * invP;

            // Side is 0 when the normal lines up with the ball's travel, so head-on hits add no
            // spin. The sign of the added spin follows which side of the ball the pin is on.
            float side = 1f - MathF.Abs(Vec2.Dot(n, Ball.Vel.Normalized()));
            Ball.Omega += side * MathF.CopySign(j * 0.15f, n.X);

            // Restarting the action clock at the first hit makes IsSettled count its 0.45 s from
            // that contact.
            if (!TouchedPin) _minActionTime = 0f;
            TouchedPin = true;
            _events.Add(new PhysicsEvent("pin", Math.Clamp(j / 8f, 0.15f, 1.4f), pin.Number));

            // Uses a lower threshold of about 0.27 m/s, checked before the next substep's
            // standing-pin damping can slow the pin.
            if (pin.Standing && pin.Vel.Length > FallSpeed * 0.72f)
                KnockDown(pin, pin.Vel);
        }
    }

    private void CollidePins()
    {
        for (int i = 1; i <= 10; i++)
        {
            var a = Pins[i];
            // An inactive pin takes part in pin contacts only while it is fallen with FallT below
            // 0.85.
            if (!a.Active && (!a.Fallen || a.FallT >= 0.85f)) continue;
            for (int j = i + 1; j <= 10; j++)
            {
                var b = Pins[j];
                if (!b.Active && (!b.Fallen || b.FallT >= 0.85f)) continue;

                float minDist = a.Radius + b.Radius;
                var delta = b.Pos - a.Pos;
                float d2 = delta.LengthSquared;
                if (d2 > minDist * minDist || d2 < 1e-10f) continue;

                float dist = MathF.Sqrt(d2);
                var n = delta / dist;
                float pen = minDist - dist;
                // Pins have equal mass, so the overlap is split half and half.
                a.Pos -= n * (pen * 0.5f);
                b.Pos += n * (pen * 0.5f);

                float rel = Vec2.Dot(b.Vel - a.Vel, n);
                if (rel > 0f) continue;

                float invA = 1f / a.Mass;
                float invB = 1f / b.Mass;
                // Two pins closing at 2 m/s give j2 = 1.44 × 2 / 1.26 ≈ 2.29, which changes each
                // pin's velocity by about 1.44 m/s and gives an event intensity of 0.57.
                float j2 = -(1f + PinPinRestitution) * rel / (invA + invB);
                var imp = n * j2;
                a.Vel -= imp * invA;
                b.Vel += imp * invB;

                // Taps below 0.35 raise no event, and each event is tagged with the
                // higher-numbered pin of the pair.
                if (j2 > 0.35f)
                    _events.Add(new PhysicsEvent("pin", Math.Clamp(j2 / 4f, 0.1f, 1f), b.Number));

                if (a.Standing && a.Vel.Length > FallSpeed * 0.7f) KnockDown(a, a.Vel);
                if (b.Standing && b.Vel.Length > FallSpeed * 0.7f) KnockDown(b, b.Vel);
            }
        }
    }

    private void CollideKickbacks()
    {
        // The walls sit half an inch inside the lane edges, at ±0.514 m, and act only from 8 cm
        // before the head pin onward.
        float minX = -LaneSpec.LaneHalf + LaneSpec.KickbackInset;
        float maxX = LaneSpec.LaneHalf - LaneSpec.KickbackInset;
        float kickbackY = LaneSpec.HeadPinY - 0.08f;

        for (int i = 1; i <= 10; i++)
        {
            var pin = Pins[i];
            if (!pin.Active && !pin.Fallen) continue;
            if (pin.Pos.Y < kickbackY) continue;

            // Only velocity heading into the wall is reflected; a pin already moving away keeps
            // its velocity.
            if (pin.Pos.X - pin.Radius < minX)
            {
                pin.Pos = new Vec2(minX + pin.Radius, pin.Pos.Y);
                // Bounces off the wall at 58% of the sideways speed.
                if (pin.Vel.X < 0) pin.Vel = new Vec2(-pin.Vel.X * KickbackRestitution, pin.Vel.Y);
            }
            else if (pin.Pos.X + pin.Radius > maxX)
            {
                pin.Pos = new Vec2(maxX - pin.Radius, pin.Pos.Y);
                if (pin.Vel.X > 0) pin.Vel = new Vec2(-pin.Vel.X * KickbackRestitution, pin.Vel.Y);
            }
        }
    }

    private void KnockDown(PinState pin, Vec2 dir)
    {
        // Has no effect on pins already fallen. Otherwise it re-activates the pin and gives it at
        // least 1.1 m/s along dir when it is slower than 0.5 m/s.
        if (pin.Fallen) return;
        pin.Standing = false;
        pin.Fallen = true;
        pin.FallT = 0.01f;
        pin.LeanAngle = MathF.Atan2(dir.Y, dir.X);
        pin.Active = true;
        if (pin.Vel.Length < 0.5f)
            pin.Vel = dir.Normalized() * 1.1f;
    }

    private void EnterGutter(Vec2 pos, Vec2 vel)
    {
        // Runs once per roll: the ball moves to the middle of the gutter channel on its side,
        // about ±0.633 m, and rolls forward at 1.4 m/s or more.
        if (EnteredGutter) return;
        EnteredGutter = true;
        Ball.Location = BallLocation.Gutter;
        Ball.Pos = new Vec2(MathF.CopySign(LaneSpec.LaneHalf + LaneSpec.GutterWidth * 0.45f, pos.X), pos.Y);
        Ball.Vel = new Vec2(0f, MathF.Max(1.4f, vel.Y));
        _events.Add(new PhysicsEvent("gutter", 1f));
    }

    private void EnterPit()
    {
        if (ReachedPit) return;
        ReachedPit = true;
        Ball.Location = BallLocation.Pit;
        Ball.Vel = Vec2.Zero;
        // The ball is parked 10 cm past the pit line with X held within the lane.
        Ball.Pos = new Vec2(Math.Clamp(Ball.Pos.X, -LaneSpec.LaneHalf, LaneSpec.LaneHalf), LaneSpec.PitY + 0.1f);
        _events.Add(new PhysicsEvent("pit", 0.6f));
    }

    private void UpdateSettle(float dt)
    {
        // The timer runs only while the ball is slow or out of play and every active pin is at or
        // below 0.25 m/s; any motion resets it to zero.
        if (Ball.Speed < 0.35f || Ball.Location is BallLocation.Gutter or BallLocation.Pit)
        {
            bool pinsQuiet = true;
            for (int i = 1; i <= 10; i++)
                if (Pins[i].Active && Pins[i].Vel.Length > 0.25f) { pinsQuiet = false; break; }
            SettleTimer = pinsQuiet ? SettleTimer + dt : 0f;
        }
        else SettleTimer = 0f;
    }

    private static void ConstrainToApproach(ref Vec2 pos, ref Vec2 vel)
    {
        // Keeps the ball center 0.2 radius inside the lane edge. Only outward velocity is zeroed,
        // and backward motion stops at the approach end.
        float maxX = LaneSpec.LaneHalf - LaneSpec.BallRadius * 0.2f;
        if (pos.X > maxX) { pos = new Vec2(maxX, pos.Y); if (vel.X > 0) vel = new Vec2(0, vel.Y); }
        else if (pos.X < -maxX) { pos = new Vec2(-maxX, pos.Y); if (vel.X < 0) vel = new Vec2(0, vel.Y); }

        if (pos.Y < LaneSpec.ApproachMinY)
        {
            pos = new Vec2(pos.X, LaneSpec.ApproachMinY);
            if (vel.Y < 0) vel = new Vec2(vel.X, 0);
        }
    }

    // Oil fades toward the end of the pattern; the outer boards add extra friction.
    private static float LaneFriction(Vec2 pos)
    {
        // At y = 0, mu = 0.028; at mid-pattern (6.1 m) oily = 0.795 and mu ≈ 0.043; past 12.192 m
        // oily drops to 0.12 and mu ≈ 0.091. Boards beyond 78% of the half-width add up to 0.0468
        // at the edge.
        float ny = Math.Clamp(pos.Y, 0f, LaneSpec.OilPatternLength) / LaneSpec.OilPatternLength;
        float oily = pos.Y < LaneSpec.OilPatternLength ? (1f - 0.82f * ny * ny) : 0.12f;
        float nx = MathF.Abs(pos.X) / LaneSpec.LaneHalf;
        float gutter = MathF.Max(0f, nx - 0.78f) / 0.22f;
        return SlidingMuOil * oily + SlidingMuDry * (1f - oily) + gutter * 0.072f * 0.65f;
    }

    private static void ApplyFriction(ref Vec2 vel, float mu, float dt)
    {
        float speed = vel.Length;
        // Decelerates by mu × g × dt without ever reversing; if that amount exceeds the speed, the
        // velocity becomes zero.
        if (speed < 1e-5f) { vel = Vec2.Zero; return; }
        float a = mu * LaneSpec.Gravity * dt;
        if (a >= speed) { vel = Vec2.Zero; return; }
        vel = vel * ((speed - a) / speed);
    }
}
