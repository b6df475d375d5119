// Stand-in for the CRM engine's process status: whether a sales process is in use.
namespace Act.Framework.Opportunities
{
    public enum ProcessStatus
    {
        Active = 0,
        Inactive
    }
}
