// Stand-in for the CRM engine's Act.Framework.Context namespace, which the site imports without using
// any of its types: it keeps the namespace present.
namespace Act.Framework.Context
{
    internal static class ContextNamespace
    {
    }
}
