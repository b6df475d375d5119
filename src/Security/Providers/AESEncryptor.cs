using act.web.api.Internal.Extensions.Types;
using System;
using System.IO;
using System.Security;
using System.Security.Cryptography;

namespace act.web.api.Security.Providers
{
  /// <summary>
  /// Both directions use the key and IV set at construction, so text encrypted with one pair
  /// decrypts only with that same pair.
  /// </summary>
  public class AESEncryptor : IEncryptor
  {
    private readonly AesCryptoServiceProvider _aesCryptoServiceProvider;

    public AESEncryptor(byte[] key, byte[] initialVector)
    {
      this._aesCryptoServiceProvider = new AesCryptoServiceProvider
      {
        Key = key,
        IV = initialVector
      };
    }

    public SecureString Decrypt(SecureString input)
    {
      // Empty input is rejected like null, with ArgumentNullException in both cases.
      if (input == null || input.Length == 0)
      {
        throw new ArgumentNullException(nameof(input));
      }

      string result = null;
      ICryptoTransform decryptorTransform = _aesCryptoServiceProvider.CreateDecryptor(_aesCryptoServiceProvider.Key, _aesCryptoServiceProvider.IV);

      // Input must be Base64 text as produced by Encrypt; anything else makes
      // Convert.FromBase64String throw FormatException.
      using (MemoryStream memoryStream = new MemoryStream(Convert.FromBase64String(input.Unsecure()))) {
        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptorTransform, CryptoStreamMode.Read)) {
          using (StreamReader streamReader = new StreamReader(cryptoStream)) {
            result = streamReader.ReadToEnd();
          }
        }
      }

      return result.Secure();
    }

    public SecureString Encrypt(SecureString input)
    {
      if (input == null || input.Length == 0)
      {
        throw new ArgumentNullException(nameof(input));
      }

      byte[] cipherText;
      ICryptoTransform encryptorTransform = _aesCryptoServiceProvider.CreateEncryptor(_aesCryptoServiceProvider.Key, _aesCryptoServiceProvider.IV);

      using (MemoryStream memoryStream = new MemoryStream()) {
        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptorTransform, CryptoStreamMode.Write)) {
          using (StreamWriter streamWriter = new StreamWriter(cryptoStream)) {
            streamWriter.Write(input.Unsecure());
          }

          // Read only after the writer is disposed: disposing it flushes and closes the
          // CryptoStream, which writes the final padded block. ToArray still works on the closed
          // MemoryStream.
          cipherText = memoryStream.ToArray();
        }
      }

      return Convert.ToBase64String(cipherText).Secure();
    }

    public static AESCredentials GenerateCredentials()
    {
      AESCredentials credentials = null;

      // A new provider creates a random key and IV, which are read before it is disposed.
      using (AesCryptoServiceProvider aesCryptoServiceProvider = new AesCryptoServiceProvider())
      {
        credentials = new AESCredentials
        {
          Key = aesCryptoServiceProvider.Key,
          InitialVector = aesCryptoServiceProvider.IV,
        };
      }

      return credentials;
    }
  }
}
