// Stand-in for the CRM engine's Act.Framework.Scheduling namespace, which the site imports without using its types.
namespace Act.Framework.Scheduling
{
    internal static class SchedulingNamespace
    {
    }
}
