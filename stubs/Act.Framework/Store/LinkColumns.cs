// Stand-in for the CRM engine's record links of histories, notes and custom records: the ids of
// the linked companies, contacts, groups and opportunities, each list kept in a column of the row.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.ComponentModel;

namespace Act.Framework.Store
{
    internal static class LinkColumns
    {
        internal const string Companies = "COMPANYIDS";
        internal const string Contacts = "CONTACTIDS";
        internal const string Groups = "GROUPIDS";
        internal const string Opportunities = "OPPORTUNITYIDS";

        internal static Guid[] Get(Row row, string column) => row[column] as Guid[] ?? new Guid[0];

        internal static void Set(Row row, string column, IEnumerable<Guid> ids) => row[column] = (ids ?? new Guid[0]).Distinct().ToArray();

        /// <summary>
        /// The rows linked to the record (And: and meeting every filter; Or: or meeting every
        /// filter), in the order of the sort keys.
        /// </summary>
        internal static IEnumerable<Row> Scope(IEnumerable<Row> rows, string column, Guid id, AggregationType aggregation, IFilterCriteria[] filters, Shared.Collections.SortCriteria[] sort)
        {
            var present = (filters ?? new IFilterCriteria[0]).Where(f => f != null).ToArray();
            var found = rows.Where(r =>
            {
                var linked = Get(r, column).Contains(id);
                var matches = present.All(f => Query.Matches(r, f));
                return aggregation == AggregationType.Or && present.Length > 0 ? linked || matches : linked && matches;
            });
            return Query.Apply(found, null, sort);
        }
    }
}
