// Stand-in for the CRM engine's record links of histories, notes and custom records: the linked record ids, one column per record type.
using System;
using System.Collections.Generic;
using System.Linq;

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

        /// <summary>The rows linked to the record and meeting every filter, in the order of the sort keys.</summary>
        internal static IEnumerable<Row> Scope(IEnumerable<Row> rows, string column, Guid id, IFilterCriteria[] filters, Shared.Collections.SortCriteria[] sort)
            => Query.Apply(rows.Where(r => Get(r, column).Contains(id)), filters, sort);
    }
}
