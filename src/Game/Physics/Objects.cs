/*
 * Mutable state for the ball and each pin, read and written by PhysicsWorld; BallLocation tracks
 * which phase of a roll the ball is in.
 */
using Bowling.Game.Geometry;

namespace Bowling.Game.Physics;

public enum BallLocation
{
    Return,
    Held,
    Approach,
    Lane,
    Gutter,
    Pit,
}

public sealed class BallState
{
    public Vec2 Pos;
    public Vec2 Vel;
    public float Omega;
    public float RollAngle;
    public int ColorIndex;
    public BallLocation Location;
    public bool OnFloor;
    public float MassKg = LaneSpec.BallMassKg(LaneSpec.DefaultBallLb);
    public int WeightLb = LaneSpec.DefaultBallLb;
    public float Radius => LaneSpec.BallRadius;
    public float Speed => Vel.Length;
}

public sealed class PinState
{
    public int Number;
    public Vec2 Pos;
    public Vec2 Vel;
    public Vec2 Home;
    public bool Fallen;
    public float FallT;
    public float Lean;
    public float LeanAngle;
    public float Spin;
    /// <summary>
    /// Toppled or fallen pins use a larger fixed collision radius than the standing pin radius.
    /// </summary>
    public float Radius => Standing && !Fallen ? LaneSpec.PinRadius : 0.10668f;
    public float Mass => LaneSpec.PinMassKg;
    public bool Standing = true;
    public bool Active = true;
}
