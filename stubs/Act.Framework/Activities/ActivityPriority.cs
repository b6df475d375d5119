// Stand-in for the CRM engine's activity priority: a row of the ACTIVITYPRIORITY table.
namespace Act.Framework.Activities
{
    public partial class ActivityPriority
    {
        internal ActivityPriority(Store.Row row)
        {
            Row = row;
        }

        internal Store.Row Row { get; }

        public int Id => (int)Row["PRIORITYID"];

        public string Name => (string)Row["NAME"];

        public string Description => (string)Row["DESCRIPTION"];

        public bool IsActive => (bool?)Row["ISACTIVE"] ?? true;

        public override string ToString() => Name;
    }
}
