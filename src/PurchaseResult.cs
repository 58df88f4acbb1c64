/// <summary>
/// Four purchase outcomes; Success is zero, so an unset value reads as Success.
/// </summary>
public enum PurchaseResult {
    Success,
    Coins,
    Lives,
    Unknown
}
