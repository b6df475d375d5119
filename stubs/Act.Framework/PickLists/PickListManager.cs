// Stand-in for the CRM engine's drop-down lists: PICKLIST rows and their PICKLIST_ITEM rows.
using System;
using System.Linq;

namespace Act.Framework.PickLists
{
    public partial class PickListManager : IPickListControlSupport
    {
        readonly ActFramework framework;

        internal PickListManager(ActFramework framework)
        {
            this.framework = framework;
        }

        Store.Table Lists => framework.Store.Table("PICKLIST");
        Store.Table Items => framework.Store.Table("PICKLIST_ITEM");

        PickList Read(Store.Row row)
        {
            var list = new PickList(row.ID, (PickListType)row["TYPE"], (string)row["NAME"])
            {
                Description = (string)row["DESCRIPTION"],
                IsEditable = (bool)row["ISEDITABLE"],
                IsAutoInsert = (bool)row["ISAUTOINSERT"],
                NameParser = (NameParserType?)row["NAMEPARSER"]
            };
            foreach (var item in Items.Rows.Where(i => (Guid)i["PICKLISTID"] == row.ID).OrderBy(i => (int)i["SEQUENCE"]))
                list.Items.Add(new PickListItem(item.ID, item["VALUE"], (string)item["DESCRIPTION"]));
            return list;
        }

        void Write(PickList list)
        {
            var items = Items;
            var row = Lists.Get(list.ID) ?? Lists.Insert(list.ID);
            row["NAME"] = list.Name;
            row["DESCRIPTION"] = list.Description;
            row["TYPE"] = list.Type;
            row["ISEDITABLE"] = list.IsEditable;
            row["ISAUTOINSERT"] = list.IsAutoInsert;
            row["NAMEPARSER"] = list.NameParser;
            var kept = list.Items.Cast<PickListItem>().ToList();
            foreach (var old in items.Rows.Where(i => (Guid)i["PICKLISTID"] == list.ID && kept.All(k => k.ID != i.ID)).ToList())
                items.Remove(old.ID);
            for (int i = 0; i < kept.Count; i++)
            {
                var item = items.Get(kept[i].ID) ?? items.Insert(kept[i].ID);
                item["PICKLISTID"] = list.ID;
                item["VALUE"] = kept[i].Value;
                item["DESCRIPTION"] = kept[i].Description;
                item["SEQUENCE"] = i;
            }
        }

        public PickList[] GetPickLists()
        {
            lock (framework.Store.Sync)
                return Lists.Rows.Select(Read).ToArray();
        }

        /// <summary>The list with this id, or null.</summary>
        public PickList GetPickList(Guid id)
        {
            lock (framework.Store.Sync)
            {
                var row = Lists.Get(id);
                return row == null ? null : Read(row);
            }
        }

        /// <summary>The list with this name (case ignored), or null.</summary>
        public PickList GetPickListByName(string name)
        {
            lock (framework.Store.Sync)
            {
                var row = Lists.Rows.FirstOrDefault(r => string.Equals((string)r["NAME"], name, StringComparison.OrdinalIgnoreCase));
                return row == null ? null : Read(row);
            }
        }

        /// <summary>Stores a new, empty list and returns it.</summary>
        public PickList CreatePickList(PickListType type, string name, string description, bool isEditable, bool isAutoInsert)
        {
            var list = new PickList(Guid.NewGuid(), type, name) { Description = description, IsEditable = isEditable, IsAutoInsert = isAutoInsert };
            lock (framework.Store.Sync)
                Write(list);
            return list;
        }

        /// <summary>Writes the list and its items as they are now.</summary>
        public void UpdatePickList(PickList list)
        {
            lock (framework.Store.Sync)
                Write(list);
        }

        public void DeletePickList(PickList list)
        {
            lock (framework.Store.Sync)
            {
                foreach (var item in Items.Rows.Where(i => (Guid)i["PICKLISTID"] == list.ID).ToList())
                    Items.Remove(item.ID);
                Lists.Remove(list.ID);
            }
        }

        /// <summary>The name parser's list of this kind; an empty one is stored on first use.</summary>
        public PickList GetNameParserList(NameParserType type)
        {
            lock (framework.Store.Sync)
            {
                var row = Lists.Rows.FirstOrDefault(r => (NameParserType?)r["NAMEPARSER"] == type);
                if (row != null)
                    return Read(row);
                var list = new PickList(Guid.NewGuid(), PickListType.String, type.ToString()) { IsEditable = true, NameParser = type };
                Write(list);
                return list;
            }
        }
    }
}
