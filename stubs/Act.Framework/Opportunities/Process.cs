// Stand-in for the CRM engine's sales process: a detached copy of a PROCESS row and its STAGE rows, written back by StageManager.
using System;
using System.Linq;

namespace Act.Framework.Opportunities
{
    public partial class Process
    {
        internal Process(StageManager manager, Store.Row row)
        {
            ID = row.ID;
            Name = (string)row["NAME"];
            Description = (string)row["DESCRIPTION"];
            Status = (ProcessStatus?)(int?)row["STATUS"] ?? ProcessStatus.Active;
            Stages = manager.StageRows(row.ID).Select(s => new Stage(s, this)).ToArray();
        }

        public Guid ID { get; }
        public string Name { get; set; }
        public string Description { get; set; }
        public ProcessStatus Status { get; set; }
        public Stage[] Stages { get; }

        public Stage GetStage(Guid id) => Stages.FirstOrDefault(s => s.ID == id);
    }
}
