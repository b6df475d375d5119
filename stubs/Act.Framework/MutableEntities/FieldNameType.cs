// Stand-in for the CRM engine's field naming: whether a field is named by its SQL alias or by its
// display name.
namespace Act.Framework.MutableEntities
{
    public enum FieldNameType
    {
        Sql,
        Display
    }
}
