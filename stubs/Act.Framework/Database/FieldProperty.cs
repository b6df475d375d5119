// Stand-in for the CRM engine's field attributes: the kinds of attribute a field can have.
namespace Act.Framework.Database
{
    public enum FieldProperty
    {
        DefaultValue,
        Mask,
        Length,
        DecimalPrecision,
        PickList,
        ChangeAction,
        FocusAction,
        LostFocusAction
    }
}
