// Stand-in for the CRM engine's search service client: finds records of the endpoint's database with a text field that holds the query.
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using Act.Server.Contracts.Search;

namespace Act.UI.Search
{
    public partial class SearchServiceClient
    {
        static readonly (string Table, string Type, string NameColumn)[] Searched =
        {
            ("CONTACT", "Contact", "FULLNAME"), ("COMPANY", "Company", "NAME"), ("GROUPS", "Group", "NAME"), ("OPPORTUNITY", "Opportunity", "NAME")
        };

        readonly EndpointAddress address;

        public SearchServiceClient(EndpointAddress address, string tenantId, string token)
        {
            this.address = address;
        }

        public SearchResult[] Search(string query)
        {
            if (string.IsNullOrWhiteSpace(query))
                return new SearchResult[0];
            var database = Uri.UnescapeDataString(address.Uri.AbsolutePath.Trim('/'));
            var store = Act.Framework.Store.Database.Open(address.Uri.Host, database);
            var results = new List<SearchResult>();
            lock (store.Sync)
            {
                foreach (var searched in Searched)
                    foreach (var row in store.Table(searched.Table).Rows)
                        if (row.Values.Values.OfType<string>().Any(v => v.IndexOf(query.Trim(), StringComparison.OrdinalIgnoreCase) >= 0))
                            results.Add(new SearchResult { ID = row.ID, EntityType = searched.Type, Name = row[searched.NameColumn] as string });
            }
            return results.ToArray();
        }
    }
}
