using System.Collections.Generic;

namespace act.web.api.models.Opportunities
{
    /// <summary>A new sales process and its stages.</summary>
    public class ProcessRequest
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public ProcessStatus Status { get; set; }

        public List<StageInfo> Stages { get; set; }
    }
}
