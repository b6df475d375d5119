// Stand-in for the CRM engine's new-stage description: what a stage is made from when a process gains it.
namespace Act.Framework.Opportunities
{
    public partial class StageInfo
    {
        public string Name { get; set; }
        public string Description { get; set; }
        public int Probability { get; set; }
        public int Ordinal { get; set; }
    }
}
