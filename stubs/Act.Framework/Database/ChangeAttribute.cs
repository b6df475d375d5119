// Stand-in for the CRM engine's change trigger of a field.
namespace Act.Framework.Database
{
    public partial class ChangeAttribute : TriggerAttribute
    {
        public ChangeAttribute(TriggerType type, string parameter) : base(type, parameter) { }
    }
}
