// Stand-in for the CRM engine's lost-focus trigger of a field: what it starts, with its parameter.
namespace Act.Framework.Database
{
    public partial class LostFocusAttribute
    {
        public LostFocusAttribute(TriggerType type, string parameter)
        {
            Type = type;
            Parameter = parameter;
        }

        public TriggerType Type { get; }

        public string Parameter { get; }

        /// <summary>The trigger as the site writes it, e.g. "ActivitySeries://id".</summary>
        public override string ToString() => Type + "://" + Parameter;
    }
}
