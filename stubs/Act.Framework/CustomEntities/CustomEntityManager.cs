// Stand-in for the CRM engine's custom record manager: the rows of one custom entity's table, filtered also by their linked record ids.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Database;
using Act.Framework.MutableEntities;
using Act.Framework.Store;
using Act.Shared.Collections;

namespace Act.Framework.CustomEntities
{
    public partial class CustomEntityManager<T> : MutableEntityManager, ICustomEntityManager where T : CustomSubEntity
    {
        static readonly string[] auditColumns = { "CREATEDATE", "EDITDATE", "EDITUSERNAME", "CREATEUSERNAME", "MANAGERUSERNAME" };

        readonly CustomEntityDefinition definition;

        internal CustomEntityManager(ActFramework framework, CustomEntityDefinition definition)
            : base(framework, RecordType.CustomEntity, definition.TableName)
        {
            this.definition = definition;
        }

        /// <summary>
        /// The entity's fields; a user field is named in SQL by its column (Alias), the audit fields
        /// only by their display names.
        /// </summary>
        public CustomEntityFieldDescriptor[] GetCustomEntityFieldDescriptors()
        {
            lock (Framework.Store.Sync)
                return definition.Seed.Fields.Select(f =>
                {
                    var type = (FieldDataType)Enum.Parse(typeof(FieldDataType), f.Type ?? "String", true);
                    var audit = auditColumns.Contains(f.Column);
                    return new CustomEntityFieldDescriptor(TableName, f.Column, f.Name, type)
                    {
                        Alias = audit ? null : f.Column,
                        AllowEmpty = f.AllowEmpty,
                        IsCustomField = !audit,
                        PickListName = f.PickList,
                        RecordType = RecordType.CustomEntity
                    };
                }).ToArray();
        }

        T Entity(Row row) => (T)new CustomSubEntity(this, row, definition.Name);

        /// <summary>A new record; Update stores it.</summary>
        public T CreateCustomEntity() => Entity(new Row(Guid.NewGuid()));

        public List<T> GetCustomEntitiesByID(SortCriteria[] sort, params Guid[] ids)
        {
            lock (Framework.Store.Sync)
                return Query.Apply((ids ?? new Guid[0]).Distinct().Select(Table.Get).Where(r => r != null), null, sort).Select(Entity).ToList();
        }

        /// <summary>The records that meet the filter, in the order of the sort keys.</summary>
        public List<T> GetCustomEntities(SortCriteria[] sort, IFilterCriteria filter)
        {
            lock (Framework.Store.Sync)
                return Query.Apply(Table.Rows.Where(r => filter == null || Views(r).Any(v => Query.Matches(v, filter))), null, sort).Select(Entity).ToList();
        }

        /// <summary>The record once for each combination of its linked records' ids, as a join of its link tables gives it.</summary>
        static IEnumerable<Row> Views(Row row)
        {
            IEnumerable<object> ids(string column)
            {
                var linked = LinkColumns.Get(row, column);
                return linked.Length == 0 ? new object[] { null } : linked.Cast<object>();
            }
            return from company in ids(LinkColumns.Companies)
                   from contact in ids(LinkColumns.Contacts)
                   from grp in ids(LinkColumns.Groups)
                   from opportunity in ids(LinkColumns.Opportunities)
                   select View(row, company, contact, grp, opportunity);
        }

        static Row View(Row row, object company, object contact, object grp, object opportunity)
        {
            var view = row.Copy(row.ID);
            view["COMPANYID"] = company;
            view["CONTACTID"] = contact;
            view["GROUPID"] = grp;
            view["OPPORTUNITYID"] = opportunity;
            return view;
        }

        public void DeleteMutableEntity(T entity)
        {
            lock (Framework.Store.Sync)
                Table.Remove(entity.ID);
        }
    }
}
