// Stand-in for the CRM engine's Act.Framework.ActDB namespace, which the site imports without using
// any of its types: it keeps the namespace present.
namespace Act.Framework.ActDB
{
    internal static class ActDBNamespace
    {
    }
}
