// Stand-in for the CRM engine's Act.Framework.ActDB namespace, which the site imports without using its types.
namespace Act.Framework.ActDB
{
    internal static class ActDBNamespace
    {
    }
}
