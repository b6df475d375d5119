using System;

namespace act.web.api.models.Opportunities
{
    /// <summary>The ids of the opportunities a request links or unlinks.</summary>
    public class OpportunityListRequest
    {
        public Guid[] Opportunities { get; set; }
    }
}
