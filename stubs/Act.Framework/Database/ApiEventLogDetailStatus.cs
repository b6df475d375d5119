// Stand-in for the CRM engine's outcomes of a logged API event; internal, as the site finds it by reflection beside its own enum.
namespace Act.Framework.Database
{
    internal enum ApiEventLogDetailStatus
    {
        InProgress,
        CompletedSuccessfully,
        CompletedWithErrors
    }
}
