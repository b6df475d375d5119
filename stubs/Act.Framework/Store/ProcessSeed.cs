// Stand-in for the CRM engine's database: a sales process (and its stages, in order) that a new database has.
using System.Collections.Generic;

namespace Act.Framework.Store
{
    internal class ProcessSeed
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public List<StageSeed> Stages { get; set; } = new List<StageSeed>();
    }

    internal class StageSeed
    {
        public string Name { get; set; }
        public int Probability { get; set; }
    }
}
