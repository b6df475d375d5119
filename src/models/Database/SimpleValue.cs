namespace act.web.api.models.Database
{
    /// <summary>A single value sent as an object holding it, rather than as a bare value.</summary>
    public class SimpleValue<T>
    {
        public SimpleValue(T value)
        {
            Value = value;
        }

        public T Value { get; set; }
    }
}
