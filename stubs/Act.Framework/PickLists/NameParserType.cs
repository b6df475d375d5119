// Stand-in for the CRM engine's name-parser lists: the words the name parser takes as first names, last names or prefixes.
namespace Act.Framework.PickLists
{
    public enum NameParserType
    {
        FirstName,
        LastName,
        Prefix
    }
}
