// Stand-in for the CRM engine's history type: a seeded history type and the activity type it records (-1 for none).
namespace Act.Framework.Histories
{
    public partial class HistoryType
    {
        internal HistoryType(int id, string name, int activityTypeId)
        {
            HistoryTypeId = id;
            Name = name;
            ActivityTypeID = activityTypeId;
        }

        public int HistoryTypeId { get; }

        /// <summary>The type's number, under the name the API models read.</summary>
        public int Id => HistoryTypeId;

        public string Name { get; }

        public int ActivityTypeID { get; }

        public override string ToString() => Name;
    }
}
