// Stand-in for the CRM engine's stage manager: sales processes and their stages; a stage the stage history names cannot be removed.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Act.Framework.Opportunities
{
    public partial class StageManager
    {
        readonly ActFramework framework;

        static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Store.Database, object> seeded = new System.Runtime.CompilerServices.ConditionalWeakTable<Store.Database, object>();

        /// <summary>The first session of a database gives it the sales processes of its seed.</summary>
        internal StageManager(ActFramework framework)
        {
            this.framework = framework;
            lock (framework.Store.Sync)
            {
                if (seeded.TryGetValue(framework.Store, out _))
                    return;
                seeded.Add(framework.Store, new object());
                if (ProcessTable.Rows.Any())
                    return;
                foreach (var process in framework.Store.Seed.Processes)
                    CreateProcess(process.Name, process.Description, ProcessStatus.Active,
                                  process.Stages.Select((s, i) => new StageInfo { Name = s.Name, Probability = s.Probability, Ordinal = i }).ToArray());
            }
        }

        Store.Table ProcessTable => framework.Store.Table("PROCESS");
        Store.Table StageTable => framework.Store.Table("STAGE");

        internal IEnumerable<Store.Row> StageRows(Guid processId)
            => StageTable.Rows.Where(r => (Guid?)r["PROCESSID"] == processId).OrderBy(r => (int?)r["NUMBER"] ?? 0).ToList();

        public Process[] Processes
        {
            get
            {
                lock (framework.Store.Sync)
                    return ProcessTable.Rows.Select(r => new Process(this, r)).ToArray();
            }
        }

        public Process GetProcess(Guid id)
        {
            lock (framework.Store.Sync)
            {
                var row = ProcessTable.Get(id);
                return row == null ? null : new Process(this, row);
            }
        }

        public Stage GetStage(Guid id)
        {
            lock (framework.Store.Sync)
            {
                var row = StageTable.Get(id);
                var process = row == null ? null : GetProcess((Guid)row["PROCESSID"]);
                return process?.GetStage(id);
            }
        }

        /// <summary>Every stage of every process.</summary>
        public Stage[] GetStages() => Processes.SelectMany(p => p.Stages).ToArray();

        /// <summary>The stages with this name, in process order.</summary>
        public Stage[] GetStages(string name)
            => GetStages().Where(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase)).ToArray();

        public Process CreateProcess(string name, string description, ProcessStatus status, StageInfo[] stages)
        {
            lock (framework.Store.Sync)
            {
                var row = ProcessTable.Insert(Guid.NewGuid());
                Write(row, name, description, status);
                foreach (var info in stages ?? new StageInfo[0])
                    AddStage(row.ID, info);
                return GetProcess(row.ID);
            }
        }

        /// <summary>
        /// Writes the process's name, description and status, adds the new stages, writes the
        /// changed stages and removes the others given; nothing changes when a stage to remove is one
        /// that stage history names.
        /// </summary>
        public void UpdateProcess(Process process, string name, string description, ProcessStatus status, StageInfo[] added, Stage[] updated, Stage[] removed)
        {
            lock (framework.Store.Sync)
            {
                var row = ProcessTable.Get(process.ID) ?? throw new ArgumentException("The process does not exist.");
                foreach (var stage in removed ?? new Stage[0])
                {
                    if (framework.Store.Table("STAGE_HISTORY").Rows.Any(h => (Guid?)h["STAGEFROMID"] == stage.ID || (Guid?)h["STAGETOID"] == stage.ID))
                        throw new InvalidOperationException("The DELETE statement conflicted with the REFERENCE constraint \"STAGE_HISTORY_STAGEFROMID_FK\".");
                }
                Write(row, name, description, status);
                foreach (var stage in removed ?? new Stage[0])
                    StageTable.Remove(stage.ID);
                foreach (var stage in updated ?? new Stage[0])
                {
                    var stageRow = StageTable.Get(stage.ID);
                    if (stageRow == null) continue;
                    stageRow["NUMBER"] = stage.Number;
                    stageRow["NAME"] = stage.Name;
                    stageRow["DESCRIPTION"] = stage.Description;
                    stageRow["PROBABILITY"] = stage.Probability;
                    foreach (var opportunity in framework.Store.Table("OPPORTUNITY").Rows.Where(o => (Guid?)o["STAGEID"] == stage.ID))
                        opportunity["STAGENAME"] = stage.Name;
                }
                foreach (var info in added ?? new StageInfo[0])
                    AddStage(row.ID, info);
                foreach (var opportunity in framework.Store.Table("OPPORTUNITY").Rows.Where(o => (Guid?)o["PROCESSID"] == row.ID))
                    opportunity["PROCESSNAME"] = name;
            }
        }

        /// <summary>Removes a process and its stages; one that opportunities still use stays.</summary>
        public void DeleteProcess(Guid id)
        {
            lock (framework.Store.Sync)
            {
                if (framework.Store.Table("OPPORTUNITY").Rows.Any(o => (Guid?)o["PROCESSID"] == id))
                    throw new InvalidOperationException("The process is used by opportunities.");
                foreach (var stage in StageRows(id))
                    StageTable.Remove(stage.ID);
                ProcessTable.Remove(id);
            }
        }

        static void Write(Store.Row row, string name, string description, ProcessStatus status)
        {
            row["NAME"] = name;
            row["DESCRIPTION"] = description;
            row["STATUS"] = (int)status;
        }

        void AddStage(Guid processId, StageInfo info)
        {
            var stage = StageTable.Insert(Guid.NewGuid());
            stage["PROCESSID"] = processId;
            stage["NUMBER"] = info.Ordinal;
            stage["NAME"] = info.Name;
            stage["DESCRIPTION"] = info.Description;
            stage["PROBABILITY"] = info.Probability;
        }
    }
}
