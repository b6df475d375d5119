// Stand-in for the CRM engine's Act.Framework.Funnels namespace, which the site imports without using its types.
namespace Act.Framework.Funnels
{
    internal static class FunnelsNamespace
    {
    }
}
