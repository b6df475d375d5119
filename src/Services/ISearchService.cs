/*
 * Runs one search across several record types for a tenant and returns the hits as an
 * OData-queryable set of server-contract SearchResult items, with no mappers or paging.
 */
using Act.Server.Contracts.Search;
using Act.Framework;
using Microsoft.AspNet.OData.Query;
using System;
using System.Linq;
namespace act.web.api.Services
{
    public interface ISearchService
    {
        /// <summary>
        /// Performs a cross-entity search.
        /// </summary>
        /// <param name="id">Tenant identifier</param>
        /// <param name="query">Search query</param>
        IQueryable Search(Guid id, String query, ActFramework framework, ODataQueryOptions<SearchResult> options);
    }
}
