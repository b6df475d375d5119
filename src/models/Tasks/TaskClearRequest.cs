namespace act.web.api.models.Tasks
{
    /// <summary>The result (history type) and history values of clearing one task.</summary>
    public class TaskClearRequest
    {
        public TaskClearResult Result { get; set; }

        public TaskClearHistory History { get; set; }
    }
}
