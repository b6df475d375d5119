using System.Collections.Generic;
using System.Linq;
using act.web.api.models.Utilities;
using Microsoft.AspNet.OData.Query;

namespace act.web.api.Internal.Extensions.Types
{
    public static class CollectionExtension
    {
        /// <summary>
        /// The page of the list that the request's $skip and $top select, read by index so a list
        /// that loads its rows on demand loads only that page. Fills pagination with the list's
        /// total count and the number of pages of $top entries. Without $top the page runs to the
        /// end of the list.
        /// </summary>
        public static IList<T> GetRangeImpl<T>(this IList<T> list, ODataQueryOptions options, Pagination pagination)
        {
            var count = list?.Count ?? 0;
            var top = options?.Top?.Value;
            SetCounts(pagination, count, top);

            var skip = options?.Skip?.Value ?? 0;
            var end = top.HasValue ? System.Math.Min(count, skip + top.Value) : count;
            var page = new List<T>();
            for (var i = skip; i < end; i++)
            {
                page.Add(list[i]);
            }
            return page;
        }

        /// <summary>
        /// Fills pagination from the whole sequence (its total count, and the number of pages of
        /// the request's $top entries) and leaves the paging itself to the caller.
        /// </summary>
        public static void SetPagination<T>(this IEnumerable<T> source, ODataQueryOptions options, Pagination pagination)
        {
            SetCounts(pagination, source?.Count() ?? 0, options?.Top?.Value);
        }

        /// <summary>The array, or an empty one for null.</summary>
        public static T[] NoNullsAllowed<T>(this T[] values)
        {
            return values ?? new T[0];
        }

        static void SetCounts(Pagination pagination, int count, int? top)
        {
            if (pagination == null)
            {
                return;
            }

            pagination.Count = count;
            pagination.Pages = top > 0 ? (count + top.Value - 1) / top.Value : (count > 0 ? 1 : 0);
        }
    }
}
