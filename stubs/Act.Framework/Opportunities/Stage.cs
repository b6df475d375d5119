// Stand-in for the CRM engine's sales stage: a detached copy of a STAGE row, written back by StageManager.UpdateProcess.
using System;

namespace Act.Framework.Opportunities
{
    public partial class Stage
    {
        public Stage(Guid id, int number, string name, string description, int probability, Process process)
        {
            ID = id;
            Number = number;
            Name = name;
            Description = description;
            Probability = probability;
            Process = process;
        }

        internal Stage(Store.Row row, Process process)
            : this(row.ID, (int?)row["NUMBER"] ?? 0, (string)row["NAME"], (string)row["DESCRIPTION"], (int?)row["PROBABILITY"] ?? 0, process) { }

        public Guid ID { get; }
        public int Number { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public int Probability { get; set; }
        public Process Process { get; }
    }
}
