/*
 * Runs a bowling match as a phase machine on top of one shared PhysicsWorld. Pointer input picks
 * up and drags the ball, and on release the recent drag trail becomes a throw velocity; Update
 * then steps physics while the ball rolls and the pins fall. Once the world settles,
 * FinishDelivery counts the pins this ball knocked down, records the roll for the current player
 * and picks a celebration. A timer then starts the ball-return animation, and FinishReturn passes
 * the turn and sets up the rack. CurrentPlayer indexes Players, which stays empty until NewMatch
 * fills it.
 */
using Bowling.Game.Effects;
using Bowling.Game.Geometry;
using Bowling.Game.Physics;
using Bowling.Game.Rules;
using Bowling.Game.Settings;

namespace Bowling.Game;

/// <summary>
/// Full game state machine plus simulation. Drag from the ball, fling, watch it roll.
/// </summary>
public sealed class BowlingEngine
{
    public PhysicsWorld World { get; } = new();
    public List<PlayerGame> Players { get; private set; } = new();
    public int CurrentPlayerIndex { get; private set; }
    public MatchPhase Phase { get; private set; } = MatchPhase.WaitingPickup;

    public string Hint { get; private set; } =
        "Drag the ball onto the approach. Fling it, and release before the foul line.";

    public CelebrationKind Celebration { get; private set; } = CelebrationKind.None;
    public float CelebrationT { get; private set; }
    public float Shake { get; private set; }

    public bool ScoreboardExpanded { get; set; }
    public bool SoundEnabled { get; set; } = true;
    public bool HapticsEnabled { get; set; } = true;

    public event Action<string, float>? SoundRequested;

    public PlayerGame CurrentPlayer => Players[CurrentPlayerIndex];
    public bool IsGameOver => Phase == MatchPhase.GameOver;

    public List<Particle> Particles { get; } = new();
    public IReadOnlyList<(Vec2 P, float T)> DragTrail => _trail;

    private readonly List<(Vec2 P, float T)> _trail = new();
    /// <summary>
    /// Set when the held ball first touches the floor, so the thump sound plays once per hold.
    /// </summary>
    private bool _thumped;
    /// <summary>
    /// Latched true during a drag once the ball reaches the foul line, even if it is pulled back
    /// before release.
    /// </summary>
    private bool _foulOnRelease;
    /// <summary>
    /// Foul state fixed at release time and read later when the roll is recorded.
    /// </summary>
    private bool _deliveryFoul;
    /// <summary>
    /// Offset from the pointer to the ball centre, so grabbing off-centre does not make the ball
    /// jump under the pointer.
    /// </summary>
    private Vec2 _heldOffset;
    /// <summary>
    /// Seconds since release. FinishDelivery waits until this exceeds 0.55 even if the world
    /// already reports settled.
    /// </summary>
    private float _pinActionTime;
    /// <summary>
    /// True while the rolling sound loop runs, so "roll-stop" is emitted only once per delivery.
    /// </summary>
    private bool _rollLooping;
    /// <summary>
    /// Snapshot of which pins stand at release, indexed 1..10; slot 0 is never read.
    /// </summary>
    private bool[] _standingAtBallStart = new bool[11];
    /// <summary>
    /// Standing count at release, passed to RollRecord as StandingBefore; a strike requires this to
    /// be 10.
    /// </summary>
    private int _standingCountAtBallStart = 10;
    /// <summary>
    /// Start point of the return animation, captured in BeginReturn.
    /// </summary>
    public Vec2 ReturnFrom;
    public float ReturnT { get; private set; }
    private const float ReturnDuration = 2.15f;

    public float Time { get; private set; }

    public void NewMatch(GameSettings settings)
    {
        // Clamp forces PlayerCount into 1..12 and pads or trims Players, so settings.Players[i]
        // below stays in range.
        settings.Clamp();
        Players = new List<PlayerGame>();
        for (int i = 0; i < settings.PlayerCount; i++)
        {
            var p = settings.Players[i];
            Players.Add(new PlayerGame(p.Name, p.BallWeightLbs, i));
        }
        CurrentPlayerIndex = 0;
        ScoreboardExpanded = false;
        Celebration = CelebrationKind.None;
        CelebrationT = 0;
        Shake = 0;
        Particles.Clear();
        Time = 0;
        SoundEnabled = settings.SoundEnabled;
        HapticsEnabled = settings.HapticsEnabled;
        // The world is fully racked before ReadyNextBall; ReadyNextBall also racks again because
        // the first frame has no rolls.
        World.ResetPinsFull();
        ReadyNextBall();
    }

    public void ToggleScoreboard() => ScoreboardExpanded = !ScoreboardExpanded;

    // ------------------------------------------------------------------ input

    public void PointerDown(Vec2 world)
    {
        if (Phase == MatchPhase.GameOver) return;
        if (Phase is not (MatchPhase.WaitingPickup or MatchPhase.Returning)) return;

        var b = World.Ball;
        // The ball can only be grabbed within 2.4 ball radii of its centre.
        if (Vec2.Distance(world, b.Pos) > b.Radius * 2.4f) return;
        if (Phase == MatchPhase.Returning)
        {
            // Caught on its way back: the return still finishes (turn, rack), the ball stays in hand.
            var caught = b.Pos;
            // FinishReturn places the ball back in the return. Restoring the caught position
            // afterwards keeps it in the player's hand.
            FinishReturn();
            b.Pos = caught;
        }

        Phase = MatchPhase.Dragging;
        _heldOffset = b.Pos - world;
        _trail.Clear();
        // Starting from OnFloor means a ball picked up off the floor does not thump straight away.
        _thumped = b.OnFloor;
        _foulOnRelease = false;
        World.BeginHeld(b.Pos);
        Hint = "Bring it onto the approach, then fling toward the pins.";
    }

    public void PointerMove(Vec2 world, float dt)
    {
        if (Phase != MatchPhase.Dragging) return;
        var target = world + _heldOffset;
        target = ClampHeld(target);
        World.DragTo(target);
        // Each sample is stamped with engine Time, which Update advances; only the newest 14 are
        // kept for the velocity estimate.
        _trail.Add((World.Ball.Pos, Time));
        while (_trail.Count > 14) _trail.RemoveAt(0);

        if (!_thumped && World.Ball.OnFloor)
        {
            _thumped = true;
            Emit("thump", 0.9f);
        }

        // Held past the foul line = foul on the attempt
        if (World.Ball.Pos.Y >= LaneSpec.FoulY)
            _foulOnRelease = true;
    }

    public void PointerUp(Vec2 world)
    {
        if (Phase != MatchPhase.Dragging) return;

        var release = EstimateReleaseVelocity();
        // The sideways release component becomes the lane-forward input; the ball radius is always
        // above 0.04, so the divisor is fixed.
        float laneFwd = release.X / MathF.Max(0.04f, LaneSpec.BallRadius) * 0.55f;

        // A ball let go in the air is not a delivery: it goes back to the return and no roll is
        // recorded.
        if (!World.Ball.OnFloor)
        {
            World.PlaceBallInReturn(CurrentPlayer.BallWeightLbs, CurrentPlayer.ColorIndex);
            Phase = MatchPhase.WaitingPickup;
            Hint = "Lift the ball out of the return and set it on the approach.";
            return;
        }

        // Ball weight scales the release speed slightly
        float massScale = MathF.Sqrt(CurrentPlayer.BallWeightLbs / 14f);
        // For example, 16 lb gives sqrt(16/14) ≈ 1.07, about 7% slower; 6 lb gives 0.65, which is
        // clamped to 0.78, so the speed is multiplied by about 1.28.
        release /= Math.Clamp(massScale, 0.78f, 1.12f);

        release *= 0.96f;

        float speed = release.Length;
        // Caps speed at 9.6 but keeps the direction, so (0, 12) becomes (0, 9.6).
        if (speed > 9.6f) release *= 9.6f / speed;

        // A delivery fouls if the ball is released on or past the line, or was held past it at any
        // point during the drag.
        bool foulRelease = World.Ball.Pos.Y >= LaneSpec.FoulY || _foulOnRelease;
        _deliveryFoul = foulRelease;

        // A weak forward fling (Y below 0.55) while the ball is clearly behind the line just drops
        // the ball on the approach. No roll is recorded and the player picks it up again.
        if (release.Y < 0.55f && World.Ball.Pos.Y < LaneSpec.FoulY - 0.05f)
        {
            World.Release(Vec2.Zero, 0);
            World.Ball.Location = BallLocation.Approach;
            Phase = MatchPhase.WaitingPickup;
            Hint = "Not enough speed — pick it up and fling it forward. Release before the foul line.";
            return;
        }

        World.Release(release, laneFwd);
        Phase = MatchPhase.Rolling;
        LastRollFoul = _deliveryFoul;
        LastRollGutter = false;
        LastRollSplit = false;
        // Snapshot taken before any pin moves, so FinishDelivery counts only what this ball knocks
        // down.
        _standingAtBallStart = World.StandingMask();
        _standingCountAtBallStart = World.StandingCount();
        _pinActionTime = 0;
        _rollLooping = true;
        Emit("roll", 0.7f);
        Hint = _deliveryFoul ? "FOUL — foot / release past the line." : "Ball's rolling...";
    }

    private Vec2 EstimateReleaseVelocity()
    {
        // With fewer than two samples, it falls back to a straight throw at 3.6.
        if (_trail.Count < 2) return new Vec2(0, 3.6f);
        var last = _trail[^1];
        Vec2 accum = Vec2.Zero;
        float wsum = 0;
        // Walks back from the newest sample. Samples under 10 ms old are skipped as noise and the
        // walk stops past 220 ms. Each velocity is weighted by 1/(0.04+age): 20 ms gives about
        // 16.7 and 100 ms gives about 7.1. The first sample older than 100 ms is still included,
        // then the walk stops.
        for (int i = _trail.Count - 2; i >= 0; i--)
        {
            var dtT = last.T - _trail[i].T;
            if (dtT < 0.010f) continue;
            if (dtT > 0.22f) break;
            var vel = (last.P - _trail[i].P) / dtT;
            // Heavier weight on the last ~50ms (release window)
            float w = 1f / (0.04f + dtT);
            accum += vel * w;
            wsum += w;
            if (dtT > 0.10f) break;
        }

        // If every sample was skipped, for example all within 10 ms, the default throw is used.
        return wsum > 0 ? accum / wsum : new Vec2(0, 3.6f);
    }

    private static Vec2 ClampHeld(Vec2 p)
    {
        // The held ball is kept within the lane width plus small margins, and can go up to 0.55
        // past the foul line, which makes a foul possible.
        float minX = -LaneSpec.TotalHalf - 0.35f;
        float maxX = LaneSpec.TotalHalf + 0.55f;
        float minY = LaneSpec.ApproachMinY - 0.35f;
        float maxY = LaneSpec.FoulY + 0.55f;
        return new Vec2(
            Math.Clamp(p.X, minX, maxX),
            Math.Clamp(p.Y, minY, maxY));
    }

    // ------------------------------------------------------------------ frame update

    public void Update(float dt)
    {
        // Time advances in every phase; the drag trail timestamps depend on it.
        Time += dt;
        // Shake decays at 4.5 per second, so a strike's 0.22 fades in about 0.05 s.
        if (Shake > 0) Shake = MathF.Max(0, Shake - dt * 4.5f);
        StepParticles(dt);

        switch (Phase)
        {
            case MatchPhase.Rolling:
            case MatchPhase.PinAction:
                StepPhysics(dt);
                break;

            case MatchPhase.Celebrating:
                CelebrationT += dt;
                if (CelebrationT >= CelebrationDuration(Celebration))
                    BeginReturn();
                break;

            case MatchPhase.Returning:
                ReturnT += dt;
                AnimateReturn();
                if (ReturnT >= ReturnDuration)
                    FinishReturn();
                break;

            case MatchPhase.GameOver:
                CelebrationT += dt;
                break;
        }
    }

    private void StepPhysics(float dt)
    {
        // Each step, all pin events are reduced to one "pins" sound at the step's highest
        // intensity, clamped to 0.25..1.2.
        var evs = World.Step(dt);
        int pinCount = 0;
        float maxPinInt = 0;
        foreach (var e in evs)
        {
            if (e.Kind == "pin")
            {
                pinCount++;
                if (e.Intensity > maxPinInt) maxPinInt = e.Intensity;
            }
            else if (e.Kind == "gutter")
            {
                LastRollGutter = true;
                Emit("gutter", 1f);
            }
        }

        if (pinCount > 0)
        {
            // The first pin contact turns Rolling into PinAction; both phases keep stepping
            // physics.
            if (Phase == MatchPhase.Rolling) Phase = MatchPhase.PinAction;
            Emit("pins", Math.Clamp(maxPinInt, 0.25f, 1.2f));
        }

        float speed = World.Ball.Speed;
        // The rumble volume follows speed (speed 4 gives 0.5). Once the ball leaves the lane or
        // approach, the loop stops for good.
        if (_rollLooping)
        {
            // Rumble on both surfaces: lane floor AND the approach behind the foul line
            if (World.Ball.Location is BallLocation.Lane or BallLocation.Approach)
                Emit("roll-level", Math.Clamp(speed / 8f, 0.05f, 1f));
            else
            {
                Emit("roll-stop", 0);
                _rollLooping = false;
            }
        }

        _pinActionTime += dt;

        // The delivery ends only when physics has settled and at least 0.55 s has passed since
        // release.
        if (World.IsSettled && _pinActionTime > 0.55f)
            FinishDelivery();
    }

    public bool LastRollFoul { get; private set; }
    public bool LastRollGutter { get; private set; }
    public bool LastRollSplit { get; private set; }
    public int LastPinsThisBall { get; private set; }

    private void FinishDelivery()
    {
        if (_rollLooping)
        {
            Emit("roll-stop", 0);
            _rollLooping = false;
        }

        var standingAfter = World.StandingMask();
        int newDowns = 0;
        // Only pins that stood at release and are down now count; pins already down before this
        // ball are ignored.
        for (int i = 1; i <= 10; i++)
            if (_standingAtBallStart[i] && !standingAfter[i])
                newDowns++;

        bool foul = _deliveryFoul;
        // A gutter counts only if no pins fell during the delivery.
        bool gutter = LastRollGutter && newDowns == 0;

        int pins = foul ? 0 : newDowns;

        // Split check: first ball of the frame only
        bool firstBallOfFrame = CurrentPlayer.CurrentFrame.Rolls.Count == 0 ||
                                CurrentPlayer.CurrentFrame.NextBallResetsRack();
        bool split = false;
        // This runs before AddRoll, so a count of zero means this ball is the frame's first;
        // splits are checked only then, and never on a foul.
        if (!foul && firstBallOfFrame && CurrentPlayer.CurrentFrame.Rolls.Count == 0)
            split = SplitDetector.IsSplit(standingAfter);

        var roll = RollRecord.From(pins, _standingCountAtBallStart, foul, gutter, split);
        // AddRoll returns the frame that received the roll, and that frame is what gets
        // classified.
        var frame = CurrentPlayer.AddRoll(roll);

        LastPinsThisBall = roll.Pins;
        LastRollFoul = foul;
        LastRollGutter = gutter;
        LastRollSplit = split;

        var kind = Classify(frame, roll);
        Celebration = kind;
        CelebrationT = 0;
        Phase = MatchPhase.Celebrating;
        Hint = BuildHint(kind, frame);

        // Every kind ordered from Strike through ElevenInARow gets the strike sound and the larger
        // shake.
        if (kind >= CelebrationKind.Strike && kind <= CelebrationKind.ElevenInARow)
        {
            Emit("strike", 1f);
            Shake = 0.22f;
        }
        else if (kind == CelebrationKind.Spare)
        {
            Emit("spare", 0.9f);
            Shake = 0.12f;
        }
        else if (kind == CelebrationKind.Foul)
        {
            Emit("foul", 1f);
        }
        else if (kind == CelebrationKind.Gutter)
        {
            Emit("gutter", 0.8f);
        }
        else if (kind == CelebrationKind.Split)
        {
            Emit("split", 0.7f);
        }

        // When the last player finishes, the celebration timer is skipped and BeginReturn goes
        // straight to GameOver.
        if (CurrentPlayer.IsComplete)
        {
            // Whole game over: straight to the winner text
            if (Players.All(p => p.IsComplete))
                BeginReturn();
        }
    }

    /// <summary>
    /// The checks run in order: foul beats gutter, gutter beats strike, and so on down to Split and
    /// Open.
    /// </summary>
    private CelebrationKind Classify(FrameRecord frame, RollRecord roll)
    {
        if (roll.Foul) return CelebrationKind.Foul;
        if (roll.Gutter && roll.Pins == 0) return CelebrationKind.Gutter;

        if (CurrentPlayer.IsComplete && Players.All(p => p.IsComplete))
        {
            // Perfect is awarded only when the whole match is finished and this player scored 300.
            if (CurrentPlayer.Score == 300) return CelebrationKind.Perfect;
        }

        int streak = BowlingScorer.ConsecutiveStrikesEndingNow(CurrentPlayer);
        // A strike is 10 pins on a ball that had all ten standing; the strike streak sets which
        // named celebration is used.
        if (roll.Pins == 10 && roll.StandingBefore == 10)
        {
            // A strike needs all ten pins standing on this ball
            var totalAfter = CurrentPlayer.Score;
            if (totalAfter == 300)
                return CelebrationKind.Perfect;
            return CelebrationNames.FromStrikeStreak(streak);
        }

        // A spare is celebrated in frames 1 to 9, but in the tenth frame only on its second ball.
        if (frame.IsSpare && (frame.Rolls.Last().Equals(roll) || frame.Rolls.Count <= 2))
        {
            if (frame.Number < 10 && frame.IsSpare) return CelebrationKind.Spare;
            if (frame.Number == 10 && frame.IsSpare && frame.Rolls.Count == 2) return CelebrationKind.Spare;
        }

        if (roll.Split) return CelebrationKind.Split;
        return CelebrationKind.Open;
    }

    /// <summary>
    /// Durations are in seconds; GameOver uses 999 so it never ends by time.
    /// </summary>
    private static float CelebrationDuration(CelebrationKind kind) => kind switch
    {
        CelebrationKind.Strike => 1.35f,
        CelebrationKind.Double => 1.55f,
        CelebrationKind.Turkey => 1.85f,
        CelebrationKind.Hambone => 1.9f,
        CelebrationKind.FiveBagger => 1.9f,
        CelebrationKind.SixPack => 2.0f,
        CelebrationKind.SevenBagger => 2.0f,
        CelebrationKind.EightBagger => 2.0f,
        CelebrationKind.NineBagger => 2.0f,
        CelebrationKind.TenBagger => 2.1f,
        CelebrationKind.ElevenInARow => 2.2f,
        CelebrationKind.Perfect => 3.2f,
        CelebrationKind.Spare => 1.15f,
        CelebrationKind.GameOver => 999f,
        _ => 0.7f
    };

    /// <summary>
    /// Named celebrations show their title. Otherwise the hint reports either a completed frame or
    /// the count of pins still standing.
    /// </summary>
    private string BuildHint(CelebrationKind kind, FrameRecord frame)
    {
        var p = CurrentPlayer;
        string name = CelebrationNames.Title(kind);
        if (kind == CelebrationKind.GameOver)
            return WinnerText();

        if (!string.IsNullOrEmpty(name))
            return $"{p.Name}  ·  {name}";

        int standing = World.StandingCount();
        if (frame.IsComplete)
            return $"{p.Name}  ·  Frame {frame.Number} complete";
        return $"{p.Name}  ·  {standing} pin{(standing == 1 ? "" : "s")} left";
    }

    // ------------------------------------------------------------------ transitions

    private void BeginReturn()
    {
        // Once every player is complete, the match ends here instead of animating a return.
        if (Players.All(p => p.IsComplete))
        {
            Phase = MatchPhase.GameOver;
            Celebration = CelebrationKind.GameOver;
            CelebrationT = 0;
            Hint = WinnerText();
            return;
        }

        Phase = MatchPhase.Returning;
        ReturnT = 0;
        ReturnFrom = World.Ball.Pos;
        Hint = "Ball return...";
    }

    /// <summary>
    /// The winner is the highest score, with an unscored player counted as 0. Scores of 180, 180
    /// and 150 give "Tie at 180: " followed by the two names.
    /// </summary>
    public string WinnerText()
    {
        if (Players.Count == 0) return "Game over";
        int best = Players.Max(p => p.Score ?? 0);
        var tied = Players.Where(p => (p.Score ?? 0) == best).Select(p => p.Name).ToArray();
        if (best == 300)
            return tied.Length == 1 ? $"{tied[0]} — PERFECT 300!" : $"Perfect games: {string.Join(", ", tied)}";
        return tied.Length == 1 ? $"{tied[0]} wins with {best}" : $"Tie at {best}: {string.Join(", ", tied)}";
    }

    private void AnimateReturn()
    {
        // The whole return is eased with smoothstep. The first 55% of eased progress moves the
        // ball beside the lane and the rest moves it to the return drum; each leg is eased again.
        // At t = 0.5, ease is 0.5, so the first leg is at about 0.91 and its eased position is
        // about 0.98.
        float t = Math.Clamp(ReturnT / ReturnDuration, 0, 1);
        float ease = t * t * (3f - 2f * t);

        Vec2 backEnd = new(LaneSpec.LaneHalf + LaneSpec.GutterWidth + 0.12f, LaneSpec.HeadPinY * 0.45f);
        Vec2 returnDrum = LaneSpec.BallReturnPos;

        float curveT;
        if (ease < 0.55f)
        {
            curveT = ease / 0.55f;
            float c = curveT * curveT * (3f - 2f * curveT);
            World.Ball.Pos = Vec2.Lerp(ReturnFrom, backEnd, c);
        }
        else
        {
            curveT = (ease - 0.55f) / 0.45f;
            float c = curveT * curveT * (3f - 2f * curveT);
            World.Ball.Pos = Vec2.Lerp(backEnd, returnDrum, c);
        }

        // Every frame the ball is forced off the floor and stopped, so physics leaves it where the
        // animation puts it.
        World.Ball.Location = BallLocation.Return;
        World.Ball.OnFloor = false;
        World.Ball.Vel = Vec2.Zero;
    }

    private void FinishReturn()
    {
        Emit("ballreturn", 1f);
        // AdvanceTurn must run before ReadyNextBall, so the rack and hint are set up for the next
        // player.
        AdvanceTurn();
        ReadyNextBall();
    }

    private void AdvanceTurn()
    {
        // The turn passes only when a frame finishes (the current frame is then a fresh one); if
        // every other player is done, the index stays on the current player.
        if (CurrentPlayer.IsComplete || CurrentPlayer.CurrentFrame.Rolls.Count == 0)
        {
            int n = Players.Count;
            for (int step = 1; step <= n; step++)
            {
                // Steps are tried up to n, so the search can wrap back to the current player.
                int idx = (CurrentPlayerIndex + step) % n;
                if (!Players[idx].IsComplete)
                {
                    CurrentPlayerIndex = idx;
                    break;
                }
            }
        }
    }

    private void ReadyNextBall()
    {
        var p = CurrentPlayer;
        if (p.IsComplete)
        {
            Phase = MatchPhase.GameOver;
            Celebration = CelebrationKind.GameOver;
            Hint = WinnerText();
            return;
        }

        // Full rack at the start of a frame, or when the frame says the rack resets, as in the
        // tenth frame after a strike or spare; otherwise the standing pins stay.
        if (p.CurrentFrame.Rolls.Count == 0 || p.CurrentFrame.NextBallResetsRack())
            World.ResetPinsFull();
        else
            World.LeaveStandingPins();

        World.PlaceBallInReturn(p.BallWeightLbs, p.ColorIndex);
        Phase = MatchPhase.WaitingPickup;
        Celebration = CelebrationKind.None;
        _deliveryFoul = false;
        _foulOnRelease = false;
        _thumped = false;
        Hint = $"{p.Name}  ·  Frame {p.CurrentFrame.Number}  ·  {p.BallWeightLbs} lb  ·  drag the ball";
    }

    // ------------------------------------------------------------------ effects

    private void Emit(string sound, float intensity)
    {
        // Exceptions from sound listeners are swallowed so a failing handler cannot interrupt the
        // update.
        if (!SoundEnabled) return;
        try
        {
            SoundRequested?.Invoke(sound, intensity);
        }
        catch
        {
        }
    }

    private void StepParticles(float dt)
    {
        // Iterates backwards so RemoveAt does not skip elements. Velocity decays by exp(-2.2·dt),
        // leaving about 11% after one second.
        for (int i = Particles.Count - 1; i >= 0; i--)
        {
            var particle = Particles[i];
            particle.Life -= dt;
            particle.Pos += particle.Vel * dt;
            particle.Vel *= MathF.Exp(-dt * 2.2f);
            if (particle.Life <= 0)
                Particles.RemoveAt(i);
        }
    }
}
