// Stand-in for the CRM engine's opportunities: OPPORTUNITY rows, each holding its stage and process (id and name).
using Act.Framework.Database;
using Act.Framework.MutableEntities;

namespace Act.Framework.Opportunities
{
    public enum OpportunityStatus
    {
        Open = 0,
        Won,
        Lost,
        Inactive
    }

    public partial class Opportunity : RecordEntity
    {
        internal Opportunity(OpportunityManager manager, Store.Row row) : base(manager, row) { }
    }

    public partial class OpportunityManager : Entities.EntityManager
    {
        internal OpportunityManager(ActFramework framework) : base(framework, RecordType.Opportunity, "OPPORTUNITY") { }

        /// <summary>The field of an opportunity's stage: its id (true) or its name (false).</summary>
        public MutableEntityFieldDescriptor GetStageFieldDescriptor(bool id)
            => Field(id ? "STAGEID" : "STAGENAME", id ? "Stage ID" : "Stage", id);

        /// <summary>The field of an opportunity's process: its id (true) or its name (false).</summary>
        public MutableEntityFieldDescriptor GetProcessFieldDescriptor(bool id)
            => Field(id ? "PROCESSID" : "PROCESSNAME", id ? "Process ID" : "Process", id);

        /// <summary>The field of an opportunity's process id.</summary>
        public MutableEntityFieldDescriptor GetProcessFieldDescriptor() => GetProcessFieldDescriptor(true);

        MutableEntityFieldDescriptor Field(string column, string displayName, bool id)
            => new MutableEntityFieldDescriptor(TableName, column, displayName, id ? FieldDataType.Guid : FieldDataType.String) { RecordType = RecordType };
    }
}
