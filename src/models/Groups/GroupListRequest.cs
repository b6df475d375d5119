using System;

namespace act.web.api.models.Groups
{
    /// <summary>
    /// The body of a request that links or unlinks groups: their ids.
    /// </summary>
    public class GroupListRequest
    {
        public Guid[] Groups { get; set; }
    }
}
