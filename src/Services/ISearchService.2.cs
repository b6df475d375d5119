using Act.Server.Contracts.Search;
using Act.Framework;
using System;
using System.Linq;
using Microsoft.AspNet.OData.Query;

namespace act.web.api.Services
{
	/// <summary>
	/// Interface that defines the SearchService contract.
	/// </summary>
	public interface ISearchService
	{
		/// <summary>
		/// Searches the Act! database for results of the given type.
		/// </summary>
		/// <param name="query">A string representing the user's search query.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="options">OData options.</param>
		/// <returns>Collection <see cref="SearchResult"/>.</returns>
		IQueryable Search(Guid id, string query, ActFramework framework, ODataQueryOptions<SearchResult> options);
	}
}
