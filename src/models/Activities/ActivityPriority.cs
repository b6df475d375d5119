/*
 * Plain data for one task priority: its number, name, description and active flag.
 */
namespace act.web.api.models.Activities
{
    /// <summary>A task priority.</summary>
    public class ActivityPriority
    {
        public int Id { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public bool IsActive { get; set; }
    }
}
