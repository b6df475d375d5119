// Stand-in for the CRM engine's change trigger of a field: what it starts, with its parameter.
namespace Act.Framework.Database
{
    public partial class ChangeAttribute
    {
        public ChangeAttribute(TriggerType type, string parameter)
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
