using Bowling.Game.Rules;

namespace Bowling.Game.Effects;

/// <summary>
/// What the banner celebrates after a ball. Strike through ElevenInARow are declared one after
/// another, one per length of the strike streak.
/// </summary>
public enum CelebrationKind
{
    None,
    Open,
    Strike,
    Double,
    Turkey,
    Hambone,
    FiveBagger,
    SixPack,
    SevenBagger,
    EightBagger,
    NineBagger,
    TenBagger,
    ElevenInARow,
    Perfect,
    Spare,
    Split,
    Foul,
    Gutter,
    GameOver,
}

public static class CelebrationNames
{
    /// <summary>
    /// Banner and hint title; empty for None, Open and GameOver, which show no name.
    /// </summary>
    public static string Title(CelebrationKind kind) => kind switch
    {
        >= CelebrationKind.Strike and <= CelebrationKind.Perfect => BowlingScorer.StreakName(kind - CelebrationKind.Strike + 1),
        CelebrationKind.Spare => "Spare",
        CelebrationKind.Split => "Split",
        CelebrationKind.Foul => "Foul",
        CelebrationKind.Gutter => "Gutter",
        _ => "",
    };

    public static CelebrationKind FromStrikeStreak(int streak) => streak switch
    {
        < 1 => CelebrationKind.None,
        _ => CelebrationKind.Strike + (streak - 1),
    };
}
