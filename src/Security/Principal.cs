using Act.Framework;
using act.web.api.Auth;
using System.Security.Principal;

namespace act.web.api.Security
{
  public class Principal : IPrincipal
  {
    public Principal(IIdentity identity, ActFramework framework, ActUserInstance instance, string language)
    {
      Identity = identity;
      Framework = framework;
      Instance = instance;
      Language = language;
    }

    public IIdentity Identity { get; protected set; }
    public ActFramework Framework { get; protected set; }
    public ActUserInstance Instance { get; protected set; }
    public string Language { get; protected set; }

    /// <summary>
    /// Always false, so no role check through this principal ever succeeds.
    /// </summary>
    public bool IsInRole(string role)
    {
      return false;
    }

    /// <summary>
    /// Begins the user session duration date and time.
    /// </summary>
    public void BeginUserSession(int timeout)
    {
      // With no Instance this does nothing rather than throwing; EndUserSession behaves the same
      // way.
      Instance?.BeginUserSession(timeout);
    }

    /// <summary>
    /// Ends the user session duration.
    /// </summary>
    public void EndUserSession()
    {
      Instance?.EndUserSession();
    }
  }
}
