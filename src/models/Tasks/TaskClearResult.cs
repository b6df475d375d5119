namespace act.web.api.models.Tasks
{
    /// <summary>The history type of a clear, by id or by name; neither takes the default.</summary>
    public class TaskClearResult
    {
        public int? Id { get; set; }

        public string Name { get; set; }
    }
}
