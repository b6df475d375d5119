// Stand-in for the CRM engine's Act.Server.Contracts namespace, which the site imports without using its types.
namespace Act.Server.Contracts
{
    internal static class ContractsNamespace
    {
    }
}
