// Stand-in for the CRM engine's Act.Framework.Funnels namespace, which the site imports without using
// any of its types: it keeps the namespace present.
namespace Act.Framework.Funnels
{
    internal static class FunnelsNamespace
    {
    }
}
