// Stand-in for the CRM engine's Act.Framework.Identity namespace, which the site imports without using its types.
namespace Act.Framework.Identity
{
    internal static class IdentityNamespace
    {
    }
}
