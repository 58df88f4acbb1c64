/// <summary>
/// Enum order matters if states are saved or compared as ints; append new states rather than insert
/// them.
/// </summary>
public enum CritterState {
    Walking,
    WalkingDitching, // walking but started ditching before falling (goes even faster)
    Falling, // falling over backwards after hanging out a certain amount of checks. needs score and more to escape.
    Flying, // dead, flying in the air.
    Rolling, // dead, rolling on the ground.
    Dying // playing squashing animation before changing to dead
}
