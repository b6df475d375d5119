// Stand-in for the CRM engine's Act.Server.Contracts.Db namespace, which the site imports without
// using any of its types: it keeps the namespace present.
namespace Act.Server.Contracts.Db
{
    internal static class DbNamespace
    {
    }
}
