using Act.Framework.Histories;
using Act.SDK.Mapping;

namespace act.web.api.models.TaskTypes
{
    /// <summary>A history type that clearing a task of a type records.</summary>
    [MapHint]
    public class TaskTypesHistoryType
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public HistoryClearType ClearType { get; set; }

        public bool IsDefault { get; set; }
    }
}
