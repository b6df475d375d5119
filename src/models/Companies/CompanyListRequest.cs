using System;

namespace act.web.api.models.Companies
{
    /// <summary>
    /// The body of a request that links or unlinks companies: their ids.
    /// </summary>
    public class CompanyListRequest
    {
        public Guid[] Companies { get; set; }
    }
}
