// Stand-in for the CRM engine's Act.Framework.Update namespace, which the site imports without using its types.
namespace Act.Framework.Update
{
    internal static class UpdateNamespace
    {
    }
}
