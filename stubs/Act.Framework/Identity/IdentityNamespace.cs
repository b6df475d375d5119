// Stand-in for the CRM engine's Act.Framework.Identity namespace, which the site imports without using
// any of its types: it keeps the namespace present.
namespace Act.Framework.Identity
{
    internal static class IdentityNamespace
    {
    }
}
