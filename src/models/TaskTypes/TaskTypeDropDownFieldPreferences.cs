namespace act.web.api.models.TaskTypes
{
    /// <summary>Whether a field of the task dialog opens its drop-down, by the field's code (e.g. "DatePopup").</summary>
    public class TaskTypeDropDownFieldPreferences
    {
        public string Code { get; set; }

        public bool Value { get; set; }
    }
}
