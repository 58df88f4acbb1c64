//------------------------------------------------------------------------------------------------------------------
public class Account
{
  /// <summary>
  /// All four properties are get-only and set once by the constructor, so an Account keeps its
  /// name, id, type and authentication flag for its lifetime.
  /// </summary>
  public string Name { get; }
  public string ID { get; }
  public AccountType Type { get; }
  public bool Authenticated { get; }

  //========================================================================
  public Account(string name, string id, AccountType type, bool authenticated)
  {
    Name = name;
    ID = id;
    Type = type;
    Authenticated = authenticated;
  }
}
