// Stand-in for the CRM engine's triggers of a field: what a field event starts, with its parameter.
namespace Act.Framework.Database
{
    public abstract class TriggerAttribute
    {
        protected TriggerAttribute(TriggerType type, string parameter)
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
