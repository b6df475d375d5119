namespace act.web.api.models.Tasks
{
    /// <summary>The ids of the task occurrences a request acts on.</summary>
    public class TaskListRequest
    {
        public string[] Tasks { get; set; }
    }
}
