namespace Bowling.Game;

/// <summary>Where the match stands between one ball and the next.</summary>
public enum MatchPhase
{
    WaitingPickup,
    SelectingBall,
    Dragging,
    Rolling,
    PinAction,
    Celebrating,
    Returning,
    GameOver,
}
