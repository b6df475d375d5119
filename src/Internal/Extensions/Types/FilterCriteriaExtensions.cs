using Act.Framework;

namespace act.web.api.Internal.Extensions.Types
{
    public static class FilterCriteriaExtensions
    {
        /// <summary>
        /// The criteria that a list query passes to the engine. No custom criteria are defined, so
        /// the bound criteria go as they are, keeping their own type (activity criteria stay
        /// activity criteria).
        /// </summary>
        public static T AppendCustomCriteria<T>(this T criteria, ActFramework framework) where T : IFilterCriteria
        {
            return criteria;
        }
    }
}
