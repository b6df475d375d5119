// Stand-in for the CRM engine's Act.Framework.Extensions namespace, which the site imports without using its types.
namespace Act.Framework.Extensions
{
    internal static class ExtensionsNamespace
    {
    }
}
