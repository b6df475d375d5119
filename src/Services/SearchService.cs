/*
 * Runs a text search against the search service configured for the current database and exposes
 * the results as an OData-queryable sequence.
 */
using act.web.api.OData;
using Act.Framework;
using Act.Server.Contracts.Search;
using Act.Shared.Collections;
using Microsoft.AspNet.OData.Query;
using System;
using System.Linq;

namespace act.web.api.Services
{
    public struct MandatoryExpression
    {
        public Act.Framework.Histories.HistoryField Field { get; set; }

        public Act.Framework.Histories.SystemHistoryType Type { get; set; }

        public Act.Framework.ComparisonFilterCriteria.Operation Expression { get; set; }
    }

    public class SearchService : ISearchService
    {
        public IQueryable Search(Guid id, string query, ActFramework framework, ODataQueryOptions<SearchResult> options)
        {
            // The client targets the database's SearchEndpoint and receives the id as a string, so
            // the caller's Guid selects whose search is run.
            var searchClient = new Act.UI.Search.SearchServiceClient(new System.ServiceModel.EndpointAddress(framework.ActDatabase.SearchEndpoint), id.ToString(), "");
            var result = searchClient.Search(query);

            var queryable = result.AsQueryable();
            // OData options are applied only when supplied; without them the raw result set is
            // returned unfiltered.
            return options == null ? queryable : options.ApplyTo(queryable);
        }
    }
}
