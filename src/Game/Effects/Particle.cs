using Bowling.Game.Geometry;

namespace Bowling.Game.Effects;

/// <summary>One spark of a celebration; BowlingEngine moves it and drops it when its life runs out.</summary>
public sealed class Particle
{
    public float Life;
    public Vec2 Pos;
    public Vec2 Vel;
}
