/*
 * Declares shared enums for shot outcomes, game modes and log severity; the file holds no logic,
 * and every member takes its value from its declared position.
 */
using Godot;

namespace Bowling.Scripts.Core
{
    public enum ShotCondition
    {
        None,
        Strike,
        Spare,
        Gutter,
        DoubleGutter,
        Turkey,
        FourBagger,
        SevenTenSplit,
        GoldenGate,
        BigFour,
        Washout,
        SplitConverted,
        LastFrameStrike,
        LastFrameSpare,
        PerfectGame
    }

    public enum GameMode
    {
        SinglePlayer,
        Multiplayer,
        Tournament,
        TrickShot,
        BestOfFive,
        Custom
    }

    public enum LogLevel
    {
        /// <summary>
        /// By declaration order Debug is 0 and Error is 3.
        /// </summary>
        Debug,
        Info,
        Warning,
        Error
    }
}
