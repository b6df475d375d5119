// Stand-in for the CRM engine's focus trigger of a field.
namespace Act.Framework.Database
{
    public partial class FocusAttribute : TriggerAttribute
    {
        public FocusAttribute(TriggerType type, string parameter) : base(type, parameter) { }
    }
}
