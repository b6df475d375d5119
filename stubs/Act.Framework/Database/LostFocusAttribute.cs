// Stand-in for the CRM engine's lost-focus trigger of a field.
namespace Act.Framework.Database
{
    public partial class LostFocusAttribute : TriggerAttribute
    {
        public LostFocusAttribute(TriggerType type, string parameter) : base(type, parameter) { }
    }
}
