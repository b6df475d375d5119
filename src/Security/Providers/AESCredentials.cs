namespace act.web.api.Security.Providers
{
  /// <summary>
  /// Holds a key and IV pair; GenerateCredentials fills one from a fresh AES provider.
  /// </summary>
  public class AESCredentials
  {
    public byte[] Key { get; set; }

    public byte[] InitialVector { get; set; }
  }
}
