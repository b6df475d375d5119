// Stand-in for the CRM engine's sales process: one row of the PROCESS table and its stages (rows
// of STAGE) in stage order, read as a detached copy; StageManager.UpdateProcess writes it back.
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
