// Stand-in for the CRM engine's names of the query functions that a filter may wrap around a field.
namespace Act.Shared
{
    /// <summary>Member names are the functions' names as a query writes them.</summary>
    public enum FunctionCalls
    {
        None,
        tolower,
        toupper,
        month,
        day,
        year
    }
}
