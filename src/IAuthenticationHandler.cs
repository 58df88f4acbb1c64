/// <summary>
/// Callback contract that receives the Account once authentication has completed.
/// </summary>
public interface IAuthenticationHandler {
    void AuthenticationCompleted(Account account);
}
