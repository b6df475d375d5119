// Stand-in for the CRM engine's search contract: one record a search found.
using System;

namespace Act.Server.Contracts.Search
{
    public partial class SearchResult
    {
        public Guid ID { get; set; }

        /// <summary>The kind of record: Contact, Company, Group or Opportunity.</summary>
        public string EntityType { get; set; }

        public string Name { get; set; }
    }
}
