// Stand-in for the CRM engine's aggregation type: how a record scope joins the filters of a query.
namespace Act.Framework.ComponentModel
{
    public enum AggregationType
    {
        /// <summary>A record must be in the scope and meet the filters.</summary>
        And
    }
}
