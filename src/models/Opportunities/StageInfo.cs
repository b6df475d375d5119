namespace act.web.api.models.Opportunities
{
    /// <summary>A stage to add to a process; Number is its place in the process.</summary>
    public class StageInfo
    {
        public string Name { get; set; }

        public string Description { get; set; }

        public int Probability { get; set; }

        public int Number { get; set; }
    }
}
