// Stand-in for the CRM engine's kinds of drop-down list: lists of text or of numbers.
namespace Act.Framework.PickLists
{
    public enum PickListType
    {
        String,
        Number
    }
}
