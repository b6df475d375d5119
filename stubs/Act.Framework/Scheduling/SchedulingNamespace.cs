// Stand-in for the CRM engine's Act.Framework.Scheduling namespace, which the site imports without using
// any of its types: it keeps the namespace present.
namespace Act.Framework.Scheduling
{
    internal static class SchedulingNamespace
    {
    }
}
