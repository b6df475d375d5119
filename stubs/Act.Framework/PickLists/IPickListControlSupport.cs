// Stand-in for the CRM engine's support of the list controls: the name-parser lists.
namespace Act.Framework.PickLists
{
    public interface IPickListControlSupport
    {
        PickList GetNameParserList(NameParserType type);
    }
}
