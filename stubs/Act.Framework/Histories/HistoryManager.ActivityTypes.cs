// Stand-in for the CRM engine's history manager, continued: the history types of custom activity types, kept as HISTORYTYPE rows.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Activities;

namespace Act.Framework.Histories
{
    public partial class HistoryManager
    {
        Store.Table HistoryTypeTable => Framework.Store.Table("HISTORYTYPE");

        /// <summary>The history types that the activity type records.</summary>
        public HistoryType[] GetHistoryTypes(ActivityType activityType) => GetHistoryTypes(activityType, true, false);

        /// <summary>The history types that users added with custom activity types.</summary>
        internal IEnumerable<HistoryType> StoredHistoryTypes()
        {
            lock (Framework.Store.Sync)
                return HistoryTypeTable.Rows.Select(r => new HistoryType((int)r["HISTORYTYPEID"], (string)r["NAME"], (int)r["ACTIVITYTYPEID"])
                {
                    Description = (string)r["DESCRIPTION"],
                    ClearType = (HistoryClearType)r["CLEARTYPE"],
                    IsDefault = (bool)r["ISDEFAULT"]
                }).ToList();
        }

        /// <summary>
        /// Replaces the history types of a custom activity type; a type of the same name keeps its
        /// id, so histories already recorded with it keep their type.
        /// </summary>
        internal void SetHistoryTypes(ActivityType activityType, BareCustomHistoryType[] historyTypes)
        {
            lock (Framework.Store.Sync)
            {
                var old = HistoryTypeTable.Rows.Where(r => (int)r["ACTIVITYTYPEID"] == activityType.ActivityTypeId).ToList();
                foreach (var row in old)
                    HistoryTypeTable.Remove(row.ID);
                foreach (var type in historyTypes ?? new BareCustomHistoryType[0])
                {
                    var kept = old.FirstOrDefault(r => string.Equals((string)r["NAME"], type.Name, StringComparison.OrdinalIgnoreCase));
                    var id = kept?["HISTORYTYPEID"] ?? GetHistoryTypes().Select(t => t.HistoryTypeId).DefaultIfEmpty(0).Max() + 1;
                    var row = HistoryTypeTable.Insert(kept?.ID ?? Guid.NewGuid());
                    row["HISTORYTYPEID"] = id;
                    row["NAME"] = type.Name;
                    row["DESCRIPTION"] = type.Description;
                    row["CLEARTYPE"] = type.ClearType;
                    row["ISDEFAULT"] = type.IsDefault;
                    row["ACTIVITYTYPEID"] = activityType.ActivityTypeId;
                }
            }
        }
    }
}
