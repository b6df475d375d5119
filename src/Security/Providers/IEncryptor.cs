/*
 * Encrypts text that is given and returned as a SecureString.
 */
using System.Security;

namespace act.web.api.Security.Providers
{
  public interface IEncryptor
  {
    SecureString Encrypt(SecureString input);
  }
}
