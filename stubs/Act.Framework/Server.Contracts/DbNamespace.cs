// Stand-in for the CRM engine's Act.Server.Contracts.Db namespace, which the site imports without using its types.
namespace Act.Server.Contracts.Db
{
    internal static class DbNamespace
    {
    }
}
