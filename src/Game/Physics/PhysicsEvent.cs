/*
 * Immutable event record holding a kind such as "pin", a strength and an optional pin number.
 */
namespace Bowling.Game.Physics;

public readonly struct PhysicsEvent
{
    public PhysicsEvent(string kind, float intensity, int pin = 0)
    {
        Kind = kind;
        Intensity = intensity;
        Pin = pin;
    }

    public string Kind { get; }
    public float Intensity { get; }
    public int Pin { get; }
}
