namespace act.web.api.models.Tasks
{
    /// <summary>The tasks to clear, the result (history type) to record, and the history's values.</summary>
    public class TaskListClearRequest : TaskListRequest
    {
        public TaskClearResult Result { get; set; }

        public TaskClearHistory History { get; set; }
    }
}
