// Stand-in for the CRM engine's lookups: criteria rows run over a record type, and the columns and operators criteria can use.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.Database;
using Act.Framework.MetaData;
using Act.Framework.MutableEntities;

namespace Act.Framework.Lookups
{
    public partial class LookupManager
    {
        readonly ActFramework framework;

        internal LookupManager(ActFramework framework)
        {
            this.framework = framework;
        }

        Guid[] Run(MutableEntityManager manager, Criteria[] criteria, Func<Store.Row, bool> where = null)
        {
            lock (framework.Store.Sync)
                return Store.Query.Apply(manager.Table.Rows.Where(where ?? (r => true)), criteria).Select(r => r.ID).ToArray();
        }

        static Guid[] Or(Guid[] a, Guid[] b) => a.Union(b).ToArray();

        static Guid[] And(Guid[] a, Guid[] b) => a.Intersect(b).ToArray();

        Guid[] Contacts(Criteria[] criteria) => Run(framework.Contacts, criteria, r => r["PRIMARYCONTACTID"] == null);

        public ContactLookup LookupContactsReplace(Criteria[] criteria, bool includePrivate, bool includeUsers)
            => new ContactLookup(framework, Contacts(criteria));

        public ContactLookup LookupContactsAppend(Criteria[] criteria, ContactLookup lookup)
            => new ContactLookup(framework, Or(lookup?.IDs ?? new Guid[0], Contacts(criteria)));

        public ContactLookup LookupContactsNarrow(Criteria[] criteria, ContactLookup lookup)
            => new ContactLookup(framework, And(lookup?.IDs ?? new Guid[0], Contacts(criteria)));

        public CompanyLookup LookupCompaniesReplace(Criteria[] criteria)
            => new CompanyLookup(framework, Run(framework.Companies, criteria));

        public CompanyLookup LookupCompaniesAppend(Criteria[] criteria, CompanyLookup lookup)
            => new CompanyLookup(framework, Or(lookup?.IDs ?? new Guid[0], Run(framework.Companies, criteria)));

        public CompanyLookup LookupCompaniesNarrow(Criteria[] criteria, CompanyLookup lookup)
            => new CompanyLookup(framework, And(lookup?.IDs ?? new Guid[0], Run(framework.Companies, criteria)));

        public GroupLookup LookupGroupsReplace(Criteria[] criteria)
            => new GroupLookup(framework, Run(framework.Groups, criteria));

        public GroupLookup LookupGroupsAppend(Criteria[] criteria, GroupLookup lookup)
            => new GroupLookup(framework, Or(lookup?.IDs ?? new Guid[0], Run(framework.Groups, criteria)));

        public GroupLookup LookupGroupsNarrow(Criteria[] criteria, GroupLookup lookup)
            => new GroupLookup(framework, And(lookup?.IDs ?? new Guid[0], Run(framework.Groups, criteria)));

        public OpportunityLookup LookupOpportunitiesReplace(Criteria[] criteria)
            => new OpportunityLookup(framework, Run(framework.Opportunities, criteria));

        /// <summary>The columns of a record type that criteria can test.</summary>
        CriteriaColumn[] Schema(RecordType recordType)
        {
            var pickLists = framework.PickLists.GetPickLists();
            return FieldDescriptorCollection.GetFields<FieldDescriptor>(framework.Store, recordType).Select(f =>
            {
                var column = new CriteriaColumn(f);
                var pickList = f.PickListName == null ? null : pickLists.FirstOrDefault(p => string.Equals(p.Name, f.PickListName, StringComparison.OrdinalIgnoreCase));
                if (pickList != null)
                    column.Column.PickList = new Column.PickListInfo(pickList.ID);
                return column;
            }).ToArray();
        }

        static readonly Dictionary<string, RecordType> Entities = new Dictionary<string, RecordType>(StringComparer.OrdinalIgnoreCase)
        {
            { "CONTACT", RecordType.Contact }, { "COMPANY", RecordType.Company }, { "GROUP", RecordType.Group },
            { "OPPORTUNITY", RecordType.Opportunity }, { "PRODUCT_SERVICE", RecordType.OpportunityProduct }
        };

        /// <summary>A record type by its entity name; a name that no record type has gives an entity without columns.</summary>
        public Entity GetEntityByName(string name)
        {
            var table = Entities.TryGetValue(name ?? string.Empty, out var recordType) && FieldDescriptorCollection.RecordTypeNames.TryGetValue(recordType, out var typeName) && framework.Store.Schema.TryGetValue(typeName, out var schema) ? schema.Table : name;
            return new Entity(name, table);
        }

        public CriteriaColumn[] GetColumnsByEntity(Entity entity)
            => entity != null && Entities.TryGetValue(entity.Name, out var recordType) ? Schema(recordType) : new CriteriaColumn[0];

        public CriteriaColumn[] GetContactSchema() => Schema(RecordType.Contact);

        public CriteriaColumn[] GetOpportunitiesSchema() => Schema(RecordType.Opportunity);

        public CriteriaColumn[] GetProductsSchema() => Schema(RecordType.OpportunityProduct);

        /// <summary>The column of a table that criteria can test; throws InvalidColumnException when there is none.</summary>
        public CriteriaColumn GetCriteriaColumn(string table, string column, bool byName)
        {
            var schema = framework.Store.Schema.Values.FirstOrDefault(s => string.Equals(s.Table, table, StringComparison.OrdinalIgnoreCase));
            var recordType = FieldDescriptorCollection.RecordTypeNames.FirstOrDefault(n => schema != null && n.Value == schema.Name).Key;
            var field = schema == null ? null : FieldDescriptorCollection.GetFields<FieldDescriptor>(framework.Store, recordType)
                .FirstOrDefault(f => string.Equals(f.ColumnName, column, StringComparison.OrdinalIgnoreCase));
            if (field == null)
                throw new InvalidColumnException(string.Format("{0}.{1} is not a column that lookups can search.", table, column));
            return new CriteriaColumn(field);
        }

        /// <summary>The operators that criteria on a kind of column may use.</summary>
        public OperatorEnum[] GetOperators(DomainEnum domain)
        {
            var ops = new List<OperatorEnum> { OperatorEnum.IsEqual, OperatorEnum.IsNotEqual };
            switch (domain)
            {
                case DomainEnum.Text:
                    ops.AddRange(new[] { OperatorEnum.Includes, OperatorEnum.StartsWith, OperatorEnum.EndsWith, OperatorEnum.Wildcarded, OperatorEnum.NotWildcarded });
                    break;
                case DomainEnum.Bits:
                    break;
                case DomainEnum.Date:
                case DomainEnum.DateTime:
                    ops.AddRange(new[] { OperatorEnum.GreaterThanDate, OperatorEnum.LessThanDate, OperatorEnum.YearEquals, OperatorEnum.MonthEquals, OperatorEnum.DayEquals, OperatorEnum.Wildcarded, OperatorEnum.NotWildcarded });
                    break;
                default:
                    ops.AddRange(new[] { OperatorEnum.IsGreaterThan, OperatorEnum.IsGreaterThanOrEqual, OperatorEnum.IsLessThan, OperatorEnum.IsLessThanOrEqual, OperatorEnum.Wildcarded, OperatorEnum.NotWildcarded });
                    break;
            }
            ops.AddRange(new[] { OperatorEnum.IsNull, OperatorEnum.IsNotNull });
            return ops.ToArray();
        }
    }
}
