// Stand-in for the CRM engine's activity criteria: the fields, comparisons, clauses, In lists and sort keys the activity manager applies.
using System.Collections;
using System.ComponentModel;
using System.Linq;
using Act.Framework.ComponentModel;
using Act.Framework.Database;
using Act.Shared.Collections;

namespace Act.Framework.Activities
{
    public enum ActivityField
    {
        ActivityId,
        OccurTime,
        OccurSequence,
        EndTime,
        TimestampClient,
        StartTimeServer,
        EndTimeServer,
        Doctor,
        Regarding,
        Details,
        Location,
        ExternalId,
        IsPrivate,
        IsTimeless,
        IsAlarmed,
        IsCleared,
        ActivityTypeId,
        RecurSourceActivityId
    }

    /// <summary>An activity field; its column in the ACTIVITY table is named after the field.</summary>
    public partial class ActivityFieldDescriptor : FieldDescriptor
    {
        public ActivityFieldDescriptor(ActivityField field)
            : base("ACTIVITY", field.ToString(), field.ToString(), TypeOf(field))
        {
            Field = field;
        }

        public ActivityField Field { get; }

        /// <summary>
        /// False for the fields given in the client's time (TimestampClient, EndTime), which the
        /// database holds as the server fields StartTimeServer and EndTimeServer.
        /// </summary>
        internal bool IsDB => Field != ActivityField.TimestampClient && Field != ActivityField.EndTime;

        static FieldDataType TypeOf(ActivityField field)
        {
            switch (field)
            {
                case ActivityField.ActivityId:
                case ActivityField.RecurSourceActivityId: return FieldDataType.Guid;
                case ActivityField.OccurSequence:
                case ActivityField.ActivityTypeId: return FieldDataType.Int;
                case ActivityField.IsPrivate:
                case ActivityField.IsTimeless:
                case ActivityField.IsAlarmed:
                case ActivityField.IsCleared: return FieldDataType.Bit;
                case ActivityField.Details: return FieldDataType.Memo;
                case ActivityField.OccurTime:
                case ActivityField.EndTime:
                case ActivityField.TimestampClient:
                case ActivityField.StartTimeServer:
                case ActivityField.EndTimeServer: return FieldDataType.DateTime;
                default: return FieldDataType.String;
            }
        }
    }

    public interface IActivityFilterCriteria : IFilterCriteria
    {
        /// <summary>The fields the criteria tests.</summary>
        ActivityFieldDescriptor[] Fields { get; }

        /// <summary>Whether every field tested is held as such in the database.</summary>
        bool IsDB();
    }

    public partial class ActivityComparisonFilterCriteria : ComparisonFilterCriteria, IActivityFilterCriteria
    {
        public ActivityComparisonFilterCriteria(ActivityFieldDescriptor field, Operation operation, object value)
            : base(field, operation, value)
        {
            Fields = value is ActivityFieldDescriptor other ? new[] { field, other } : new[] { field };
            FilterOperation = operation;
            ComparisonValue = value;
        }

        public ActivityFieldDescriptor[] Fields { get; }

        public Operation FilterOperation { get; }

        public object ComparisonValue { get; }

        public bool IsDB() => Fields.All(f => f.IsDB);
    }

    public partial class ActivityFilterClause : FilterClause, IActivityFilterCriteria
    {
        readonly IActivityFilterCriteria[] criteria;

        public ActivityFilterClause(IActivityFilterCriteria[] criteria, LogicalConnector connector)
            : base(criteria, connector)
        {
            this.criteria = criteria ?? new IActivityFilterCriteria[0];
        }

        public ActivityFieldDescriptor[] Fields => criteria.Where(c => c != null).SelectMany(c => c.Fields).ToArray();

        public bool IsDB() => criteria.Where(c => c != null).All(c => c.IsDB());
    }

    public partial class ActivityInFilterCriteria : InFilterCriteria, IActivityFilterCriteria
    {
        public ActivityInFilterCriteria(ActivityFieldDescriptor field, IEnumerable values)
            : base(field, values?.Cast<object>().ToArray())
        {
            Fields = new[] { field };
        }

        public ActivityFieldDescriptor[] Fields { get; }

        public bool IsDB() => Fields.All(f => f.IsDB);
    }

    public partial class ActivitySortCriteria : SortCriteria
    {
        public ActivitySortCriteria(ActivityFieldDescriptor field, ListSortDirection direction) : base(field, direction) { }
    }
}
