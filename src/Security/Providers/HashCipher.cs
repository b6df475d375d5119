namespace act.web.api.Security.Providers
{
  /// <summary>
  /// Pairs a hash with the salt used for it; both are kept as strings.
  /// </summary>
  public class HashCipher
  {
    public string HashValue { get; set; }

    public string SaltValue { get; set; }
  }
}
