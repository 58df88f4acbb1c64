/*
 * Names every upgrade item; the trailing Count has the value forty, equal to the number of items
 * declared before it.
 */
using UnityEngine;

public enum UpgradeType {
    Pacemaker,
    Aspirin,
    Stethoscope,
    Heart,
    SuperHeart,
    PocketWatch,
    PillBottle,
    LooseChange,
    MovieTicket,
    Rosary,
    PaperStraw,
    Talisman,
    BallCap,
    DiceBag,
    CreditCard,
    LuckyCoin,
    SafetyPin,
    LotteryTicket,
    ElectricFence,
    SillyPutty,
    SpareBoards,
    Spire,
    Thorns,
    DartBoard,
    BananaPeel,
    BubbleTea,
    ParkingTicket,
    NutCracker,
    Burrito,
    Firecracker,
    ExcerciseBall,
    ExcerciseMat,
    RubberBand,
    RubberGlove,
    KnittingNeedles,
    RustySpring,
    Hankerchief,
    BugSpray,
    Scorecard,
    Scoreboard,
    /// <summary>
    /// Keep Count last; inserting a member elsewhere renumbers every later member and shifts stored
    /// integer values.
    /// </summary>
    Count
};
