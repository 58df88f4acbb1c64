/// <summary>
/// Idle is zero, so a fresh slingshot starts idle.
/// </summary>
public enum SlingshotState {
    Idle,
    Drawing, // pointer is down, and we are currently aiming
    Firing, // pointer has been released, and we are flinging
    Recoiling // flinging finished, and we are settling back into idle
}
