// Stand-in for the CRM engine's history manager: history items are rows of the HISTORY table.
namespace Act.Framework.Histories
{
    public partial class HistoryManager : Entities.EntityManager
    {
        internal HistoryManager(ActFramework framework) : base(framework, RecordType.History, "HISTORY") { }
    }
}
