using System;
using System.Security.Principal;

namespace act.web.api.Security
{
  /// <summary>
  /// AuthenticationType is always "Bearer"; ID and Name read straight from the claims given at
  /// construction.
  /// </summary>
  public class Identity : IIdentity
  {
    protected Claims claims;

    public Identity(bool isAuthenticated, Claims claims)
    {
      this.claims = claims;
      this.IsAuthenticated = isAuthenticated;
    }

    public string AuthenticationType
    {
      get { return "Bearer"; }
    }

    public Guid ID
    {
      get { return claims.ID; }
    }

    public bool IsAuthenticated { get; protected set; }

    public string Name
    {
      get { return claims.Username; }
    }
  }
}
