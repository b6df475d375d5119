// Stand-in for the CRM engine's Act.Framework.Update namespace, which the site imports without using
// any of its types: it keeps the namespace present.
namespace Act.Framework.Update
{
    internal static class UpdateNamespace
    {
    }
}
