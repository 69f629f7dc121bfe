/*
 * Holds one roll's outcome, and From normalizes the raw counts so a foul scores zero and pins
 * never exceed those standing.
 */
namespace Bowling.Game.Rules;

/// <summary>Immutable record of one roll: pins knocked, foul/gutter/split flags and pins standing before it.</summary>
public readonly struct RollRecord
{
    public int Pins { get; init; }
    public bool Foul { get; init; }
    public bool Gutter { get; init; }
    public bool Split { get; init; }
    public int StandingBefore { get; init; }

    public int StandingAfter => System.Math.Max(0, StandingBefore - Pins);

    public static RollRecord From(int pinsKnocked, int standingBefore, bool foul, bool gutter, bool split)
    {
        // E.g. 12 knocked with 4 standing records 4, and the gutter flag is kept only when the
        // count is zero.
        var clean = foul ? 0 : System.Math.Clamp(pinsKnocked, 0, standingBefore);
        return new RollRecord
        {
            Pins = clean,
            Foul = foul,
            Gutter = gutter && clean == 0,
            Split = split,
            StandingBefore = standingBefore,
        };
    }
}
