// Stand-in for the CRM engine's web info: named groups of links of a record type, kept as WEBINFO rows.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Act.Framework.MutableEntities
{
    public partial class MutableEntityURLs
    {
        readonly MutableEntityManager manager;
        readonly string entity;

        public MutableEntityURLs(object preferences, string entity, MutableEntityManager manager)
        {
            this.entity = entity;
            this.manager = manager;
            lock (manager.Framework.Store.Sync)
            {
                foreach (var row in Table.Rows.Where(r => string.Equals((string)r["ENTITY"], entity, StringComparison.OrdinalIgnoreCase)))
                {
                    var name = (string)row["GROUPNAME"];
                    var group = MutableEntityURLGroups.FirstOrDefault(g => g.Name == name);
                    if (group == null)
                        MutableEntityURLGroups.Add(group = new MutableEntityURLGroup(name));
                    if (row["NAME"] != null)
                        group.AddMutableEntity((string)row["NAME"], (string)row["URL"], false, (bool?)row["EDITABLE"] ?? true);
                }
            }
        }

        Store.Table Table => manager.Framework.Store.Table("WEBINFO");

        public List<MutableEntityURLGroup> MutableEntityURLGroups { get; } = new List<MutableEntityURLGroup>();

        /// <summary>Stores the groups and their links as they now are.</summary>
        public void SaveToDBPreference()
        {
            lock (manager.Framework.Store.Sync)
            {
                foreach (var row in Table.Rows.Where(r => string.Equals((string)r["ENTITY"], entity, StringComparison.OrdinalIgnoreCase)).ToList())
                    Table.Remove(row.ID);
                foreach (var group in MutableEntityURLGroups)
                {
                    if (group.MutableEntityURLs.Count == 0)
                        Add(group.Name, null);
                    foreach (var url in group.MutableEntityURLs)
                        Add(group.Name, url);
                }
            }
        }

        void Add(string groupName, MutableEntityURL url)
        {
            var row = Table.Insert(Guid.NewGuid());
            row["ENTITY"] = entity;
            row["GROUPNAME"] = groupName;
            row["NAME"] = url?.Name;
            row["URL"] = url?.SourceURL;
            row["EDITABLE"] = url?.IsEditable;
        }
    }

    public partial class MutableEntityURLGroup
    {
        internal MutableEntityURLGroup(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public List<MutableEntityURL> MutableEntityURLs { get; } = new List<MutableEntityURL>();

        /// <summary>Takes off the links that users may edit.</summary>
        public void RemoveEditableURLs() => MutableEntityURLs.RemoveAll(u => u.IsEditable);

        /// <summary>Adds a link (at the start when first is set).</summary>
        public void AddMutableEntity(string name, string url, bool first, bool editable)
        {
            var link = new MutableEntityURL(name, url, editable);
            if (first)
                MutableEntityURLs.Insert(0, link);
            else
                MutableEntityURLs.Add(link);
        }
    }

    public partial class MutableEntityURL
    {
        internal MutableEntityURL(string name, string sourceUrl, bool editable)
        {
            Name = name;
            SourceURL = sourceUrl;
            IsEditable = editable;
        }

        public string Name { get; }

        public string SourceURL { get; }

        public bool IsEditable { get; }
    }
}
