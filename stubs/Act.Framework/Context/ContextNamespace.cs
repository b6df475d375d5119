// Stand-in for the CRM engine's Act.Framework.Context namespace, which the site imports without using its types.
namespace Act.Framework.Context
{
    internal static class ContextNamespace
    {
    }
}
