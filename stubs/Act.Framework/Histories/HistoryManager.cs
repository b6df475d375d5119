// Stand-in for the CRM engine's history manager: history items are rows of the HISTORY table; the history types come from the seed data.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Companies;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Opportunities;
using Act.Framework.Store;
using Act.Shared.Collections;

namespace Act.Framework.Histories
{
    public partial class HistoryManager : Entities.EntityManager
    {
        internal HistoryManager(ActFramework framework) : base(framework, RecordType.History, "HISTORY") { }

        internal HistoryList List(IEnumerable<Row> rows) => new HistoryList(rows.Select(r => new History(this, r)));

        /// <summary>A new history; Update stores it.</summary>
        public History CreateHistory() => new History(this, new Row(Guid.NewGuid()));

        public void UpdateHistory(History history) => history.Update();

        public void DeleteHistory(History history)
        {
            lock (Framework.Store.Sync)
                Table.Remove(history.ID);
        }

        public new HistoryFieldDescriptor[] GetFieldDescriptors()
            => Database.FieldDescriptorCollection.GetFields<HistoryFieldDescriptor>(Framework.Store, RecordType);

        /// <summary>
        /// A history field by its name (HistoryField, also with "Id" after it, as HistoryTypeId), its
        /// column or its display name; throws InvalidColumnException when there is none.
        /// </summary>
        public HistoryFieldDescriptor GetFieldDescriptor(string name)
        {
            var trimmed = name != null && name.EndsWith("Id", StringComparison.OrdinalIgnoreCase) ? name.Substring(0, name.Length - 2) : name;
            if (Enum.TryParse(name, true, out HistoryField field) || Enum.TryParse(trimmed, true, out field))
                return new HistoryFieldDescriptor(field);
            return GetFieldDescriptors().FirstOrDefault(f => string.Equals(f.ColumnName, name, StringComparison.OrdinalIgnoreCase) || string.Equals(f.DisplayName, name, StringComparison.OrdinalIgnoreCase))
                ?? throw new Lookups.InvalidColumnException(string.Format("{0} field does not exists.", name));
        }

        /// <summary>The histories that meet every filter, in the order of the sort keys.</summary>
        public HistoryList GetHistories(SortCriteria[] sort, IFilterCriteria[] filters)
        {
            lock (Framework.Store.Sync)
                return List(Query.Apply(Table.Rows, filters, sort));
        }

        public HistoryList GetHistories(SortCriteria[] sort, Company company, AggregationType aggregation, IFilterCriteria[] filters)
            => Scope(sort, LinkColumns.Companies, company.ID, filters);

        public HistoryList GetHistories(SortCriteria[] sort, Contact contact, IFilterCriteria[] filters)
            => Scope(sort, LinkColumns.Contacts, contact.ID, filters);

        public HistoryList GetHistories(SortCriteria[] sort, Group group, AggregationType aggregation, IFilterCriteria[] filters)
            => Scope(sort, LinkColumns.Groups, group.ID, filters);

        public HistoryList GetHistories(SortCriteria[] sort, Opportunity opportunity, IFilterCriteria[] filters)
            => Scope(sort, LinkColumns.Opportunities, opportunity.ID, filters);

        /// <summary>The histories that clearing the activity recorded.</summary>
        public HistoryList GetHistories(Activities.Activity activity)
        {
            lock (Framework.Store.Sync)
                return List(Table.Rows.Where(r => (Guid?)r["ACTIVITYID"] == activity.ActivityId));
        }

        HistoryList Scope(SortCriteria[] sort, string column, Guid id, IFilterCriteria[] filters)
        {
            lock (Framework.Store.Sync)
                return List(LinkColumns.Scope(Table.Rows, column, id, filters, sort));
        }

        /// <summary>Every history type of the database.</summary>
        public HistoryType[] GetHistoryTypes()
            => Framework.Store.Seed.HistoryTypes.Select(t => new HistoryType(t.ID, t.Name, t.ActivityTypeID) { ClearType = t.ClearType, IsDefault = t.IsDefault }).Concat(StoredHistoryTypes()).ToArray();

        /// <summary>The history types; without includeAttachment the document type (Attachment, -1) is left out. The site never asks for activity-linked types only.</summary>
        public HistoryType[] GetHistoryTypes(bool includeAttachment, bool activityLinkedOnly)
            => GetHistoryTypes().Where(t => includeAttachment || t.HistoryTypeId != (int)SystemHistoryType.Attachment).ToArray();

        /// <summary>
        /// The history types that the activity type records; with includeGeneral also the types
        /// that no activity type records.
        /// </summary>
        public HistoryType[] GetHistoryTypes(Activities.ActivityType activityType, bool includeAttachment, bool includeGeneral)
            => GetHistoryTypes(includeAttachment, false).Where(t => t.ActivityTypeID == activityType.ActivityTypeId || (includeGeneral && t.ActivityTypeID <= 0)).ToArray();

        /// <summary>The history type of this name (case ignored), or null.</summary>
        public HistoryType GetHistoryType(string name)
            => GetHistoryTypes().FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

        internal HistoryType GetHistoryType(int? id)
            => id == null ? null : GetHistoryTypes().FirstOrDefault(t => t.HistoryTypeId == id.Value);
    }
}
