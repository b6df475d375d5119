// Stand-in for the CRM engine's field naming: a field is named by its SQL alias.
namespace Act.Framework.MutableEntities
{
    public enum FieldNameType
    {
        Sql
    }
}
