// Stand-in for the CRM engine's Act.Framework.Extensions namespace, which the site imports without using
// any of its types: it keeps the namespace present.
namespace Act.Framework.Extensions
{
    internal static class ExtensionsNamespace
    {
    }
}
