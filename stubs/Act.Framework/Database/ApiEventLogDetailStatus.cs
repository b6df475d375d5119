// Stand-in for the CRM engine's outcomes of a logged API event.
// Internal: the site has its own enum of the same name and finds this one by reflection.
namespace Act.Framework.Database
{
    internal enum ApiEventLogDetailStatus
    {
        InProgress,
        CompletedSuccessfully,
        CompletedWithErrors
    }
}
