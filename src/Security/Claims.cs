using System;
using System.Runtime.Serialization;

namespace act.web.api.Security
{
  /// <summary>
  /// These DataMember names are the serialized keys, so renaming one changes the wire format that
  /// readers of these claims expect.
  /// </summary>
  [DataContract]
  public class Claims
  {
    /// <summary>
    /// Role, Est, Api, Product, Ty and Audience are not set here and stay null until assigned
    /// afterwards.
    /// </summary>
    public Claims(Guid id, string username, string server, string database, string tier, string issuer, DateTime issuedAt, string language, string accountId = null, bool preAuth = false)
    {
      this.ID = id;
      this.Username = username;
      this.AccountId = accountId;
      this.Server = server;
      this.Database = database;
      this.Tier = tier;
      this.Issuer = issuer;
      // With preAuth set, IssuedAt is always DateTime.MinValue and the issuedAt argument is
      // ignored.
      this.IssuedAt = preAuth ? DateTime.MinValue : issuedAt;
      this.Language = language;
    }

    [DataMember(Name = "sub")]
    public string Username { get; set; }

    [DataMember(Name = "id")]
    public Guid ID { get; set; }

    [DataMember(Name = "aid")]
    public string AccountId { get; set; }

    [DataMember(Name = "svr")]
    public string Server { get; set; }

    [DataMember(Name = "db")]
    public string Database { get; set; }

    [DataMember(Name = "lng")]
    public string Language { get; set; }

    [DataMember(Name = "role")]
    public string Role { get; set; }

    [DataMember(Name = "tier")]
    public string Tier { get; set; }

    [DataMember(Name = "est")]
    public string Est { get; set; }

    [DataMember(Name = "api")]
    public string Api { get; set; }

    [DataMember(Name = "prd")]
    public string Product { get; set; }

    [DataMember(Name = "ty")]
    public string Ty { get; set; }

    [DataMember(Name = "iat")]
    public DateTime IssuedAt { get; set; }

    [DataMember(Name = "iss")]
    public string Issuer { get; set; }

    [DataMember(Name = "aud")]
    public string Audience { get; set; }
  }
}
