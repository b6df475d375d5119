// Stand-in for the CRM engine's default value of a field.
namespace Act.Framework.Database
{
    public partial class DefaultValueAttribute
    {
        public DefaultValueAttribute(object value)
        {
            Value = value;
        }

        public object Value { get; }

        public override string ToString() => Value?.ToString();
    }
}
