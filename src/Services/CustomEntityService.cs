/*
 * Implements create, delete, filtered listing, single read and update for user-defined custom
 * record types, opening a CustomEntityManager for the named type on every call. Create and Update
 * follow the same path. GetParentAssociatedEntities marks which parent kinds are linked to the
 * type. Collection members of the request body become GUID lists for those kinds, and other
 * members that match a field descriptor are written into entity fields.
 * SetAssociatedParentEntities attaches the parents and collects errors; then either a
 * ModelStateException is thrown, or the entity's Update runs and the record is re-read and shaped
 * by MapFromEntity. Listing turns OData order-by and filter clauses into framework criteria, using
 * GetParentIdFieldDescriptors so filters can name parent IDs, before paging and mapping.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Web.Http.ModelBinding;
using Act.Framework;
using Act.Framework.CustomEntities;
using Act.Framework.MutableEntities;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Act.SDK.Mapping.Exceptions;
using act.web.api.Internal.Extensions.Types;
using act.web.api.models.Companies;
using act.web.api.models.Contacts;
using act.web.api.models.Groups;
using act.web.api.models.Opportunities;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;
using log4net;
using act.web.api.models.Utilities;
using act.web.api.OData;

namespace act.web.api.Services
{
    public class CustomEntityService : ICustomEntityService
    {
        /// <summary>
        /// Used only to report parent-link field descriptors that cannot be resolved while building
        /// query filters.
        /// </summary>
        private readonly ILog log;
        public CustomEntityService(ILog logger)
        {
            log = logger;
        }

        /// <summary>
        /// Returns the newly stored record mapped to the manager's runtime type, or null if
        /// re-reading it by ID finds nothing.
        /// </summary>
        public object Create(string entityName, ExpandoObject content, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var modelState = new ModelStateDictionary();
            var entityManager = new CustomEntityManager(entityName, framework);
            var entity = entityManager.DAL.CreateCustomEntity();

            // Starts with all four parent kinds flagged as linked or not and with no IDs. Body
            // members below may replace these entries with GUID arrays.
            var parents = GetParentAssociatedEntities(entity, framework);
           
            foreach (var member in content)
            {
                // Only collection values whose key exactly matches "companies", "contacts",
                // "groups" or "opportunities" are treated as parent lists, because the dictionary
                // uses the default case-sensitive comparer. The same member still goes on to the
                // descriptor lookup below.
                if (member.Value is System.Collections.ICollection && parents.ContainsKey(member.Key))
                    parents[member.Key] = MapDynamicParentIdToGuidArray(parents[member.Key].Item1, member.Value);

                // Matches the raw display name or the patched display name, the name that reads
                // and Update use.
                var descriptor = entityManager.Descriptors.FirstOrDefault(c => c.DisplayName.Equals(member.Key, StringComparison.CurrentCultureIgnoreCase) || FieldDescriptorPatch.PatchDisplayName(c.DisplayName).Equals(member.Key, StringComparison.CurrentCultureIgnoreCase));
                if (descriptor == null) continue;

                if (descriptor.PropertyType == typeof(DateTime))
                {
                    // A failed parse leaves DateTime.MinValue. That falls below the cutoff, so the
                    // field is left unset instead of being written.
                    DateTime.TryParse(member.Value?.ToString(), out var date);
                    if (date >= new DateTime(1753, 1, 1))
                        entity.Fields[descriptor.Alias, FieldNameType.Sql] = date;
                }
                else
                    entity.Fields[descriptor.Alias, FieldNameType.Sql] = Convert.ChangeType(member.Value, descriptor.PropertyType);
            }

            // Must run after the field loop, because that loop fills in the parent GUID arrays
            // this step reads.
            SetAssociatedParentEntities(parents, entity, modelState, framework);

            if (modelState.Count > 0)
                throw new ModelStateException("Model validation exceptions") { ModelState = modelState };

            // Runs after the error check, so a record with association errors is not stored.
            entity.Update();

            // Re-reads the stored record so the caller gets server-set values such as ID and audit
            // fields. Only the first match is returned.
            foreach (var customEntity in MapFromEntity(
                entityManager.DAL.GetCustomEntitiesByID(null, entity.ID),
                    mappers,
                    entityManager))
                return customEntity;

            return null;
        }

        /// <summary>
        /// Returns false when no record of this type has the given ID, and true after the delete
        /// call.
        /// </summary>
        public bool Delete(string entityName, Guid id, ActFramework framework)
        {
            var entityManager = new CustomEntityManager(entityName, framework);
            var entity = entityManager.DAL.GetCustomEntitiesByID(null, id).FirstOrDefault();
            if (entity == null) return false;
            entityManager.DAL.DeleteMutableEntity(entity);
            return true;
        }

        /// <summary>
        /// Sorting and filtering are pushed into the framework query, and paging is applied by
        /// GetRangeImpl. The final ApplyTo ignores those same options, so they are not applied a
        /// second time, and only the remaining ones, such as $select and $expand, run on the mapped
        /// list.
        /// </summary>
        public IQueryable Get(string entityName, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions options, Pagination pagination)
        {
            // Supplies parent ID fields, for example "CompanyID", to the filter binder. Links
            // whose descriptor could not be resolved are simply absent from this map.
            var parentIdLinkedDescriptors = GetParentIdFieldDescriptors(entityName, framework);

            var entityManager = new CustomEntityManager(entityName, framework);
            var fieldDescriptors = entityManager.Descriptors;

            //not using odata connected query option because it only handles models, not dynamic entities
            options = new ODataQueryOptions(
                new ODataQueryContext(entityManager.EdmModel, entityManager.Type, options.Request.ODataProperties().Path),
                options.Request);

            var orderBys = CustomODataBinder.BindOrderBy(options.OrderBy?.OrderByClause, fieldDescriptors);
            var filterCriteria = CustomODataBinder.Bind(options.Filter?.FilterClause.Expression, fieldDescriptors, parentIdLinkedDescriptors);
            var companies = entityManager.DAL.GetCustomEntities(orderBys, filterCriteria)
                .GetRangeImpl(options, pagination);

            // Materialize OData result and prepare to map from entity
            var mappedEntityList = MapFromEntity(companies, mappers, entityManager);

            // Execute $select or $expand from Odata object
            var odataExpanded = options.ApplyTo(mappedEntityList,
                AllowedQueryOptions.Filter | AllowedQueryOptions.OrderBy | AllowedQueryOptions.Top | AllowedQueryOptions.Skip);

            return odataExpanded;
        }

        /// <summary>
        /// Yields the first mapped record with this ID, or null when none exists.
        /// </summary>
        public object Get(string entityName, Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var entityManager = new CustomEntityManager(entityName, framework);
            var list = MapFromEntity(entityManager.DAL
                .GetCustomEntitiesByID(null, id)
                , mappers, entityManager);

            foreach (var entity in list)
                return entity;

            return null;
        }

        /// <summary>
        /// Each flag is true when a custom sub-entity of that parent record type has the same name
        /// as this entity, compared case-insensitively. The GUID arrays start null, which later
        /// means no IDs were supplied.
        /// </summary>
        private Dictionary<string, Tuple<bool, Guid[]>> GetParentAssociatedEntities(CustomSubEntity entity, ActFramework framework)
        {
            var parents = new Dictionary<string, Tuple<bool, Guid[]>>();
            var linkedCompanies = framework.CustomEntities.GetCustomSubEntities(RecordType.CustomCompany).FirstOrDefault(e => e.Name.Equals(entity.EntityName, StringComparison.OrdinalIgnoreCase));
            var linkedContacts = framework.CustomEntities.GetCustomSubEntities(RecordType.CustomContact).FirstOrDefault(e => e.Name.Equals(entity.EntityName, StringComparison.OrdinalIgnoreCase));
            var linkedGroups = framework.CustomEntities.GetCustomSubEntities(RecordType.CustomGroup).FirstOrDefault(e => e.Name.Equals(entity.EntityName, StringComparison.OrdinalIgnoreCase));
            var linkedOpportunities = framework.CustomEntities.GetCustomSubEntities(RecordType.CustomOpportunity).FirstOrDefault(e => e.Name.Equals(entity.EntityName, StringComparison.OrdinalIgnoreCase));

            parents.Add("companies", new Tuple<bool, Guid[]>(linkedCompanies != null, null));
            parents.Add("contacts", new Tuple<bool, Guid[]>(linkedContacts != null, null));
            parents.Add("groups", new Tuple<bool, Guid[]>(linkedGroups != null, null));
            parents.Add("opportunities", new Tuple<bool, Guid[]>(linkedOpportunities != null, null));

            return parents;
        }

        /// <summary>
        /// Builds descriptors from names shaped like CUST_COMPANY_{upper-cased name}.COMPANYID. For
        /// an entity named "Invoice", that gives CUST_COMPANY_INVOICE.COMPANYID. Every lookup goes
        /// through framework.Contacts. Any failure is logged and that key is left out instead of
        /// failing the query. The opportunity key is "OPPORTUNITYID", unlike the mixed-case keys of
        /// the other kinds.
        /// </summary>
        public Dictionary<string, MutableEntityFieldDescriptor> GetParentIdFieldDescriptors(string entityName, ActFramework framework)
        {

            var parentIdLinkedDescriptors = new Dictionary<string, MutableEntityFieldDescriptor>();

            var linkedCompanies = framework.CustomEntities.GetCustomSubEntities(RecordType.CustomCompany).FirstOrDefault(e => e.Name.Equals(entityName, StringComparison.OrdinalIgnoreCase));
            var linkedContacts = framework.CustomEntities.GetCustomSubEntities(RecordType.CustomContact).FirstOrDefault(e => e.Name.Equals(entityName, StringComparison.OrdinalIgnoreCase));
            var linkedGroups = framework.CustomEntities.GetCustomSubEntities(RecordType.CustomGroup).FirstOrDefault(e => e.Name.Equals(entityName, StringComparison.OrdinalIgnoreCase));
            var linkedOpportunities = framework.CustomEntities.GetCustomSubEntities(RecordType.CustomOpportunity).FirstOrDefault(e => e.Name.Equals(entityName, StringComparison.OrdinalIgnoreCase));

            if (linkedCompanies != null)
            {
                try
                {
                    parentIdLinkedDescriptors.Add("CompanyID", framework.Contacts.GetFieldDescriptor($@"CUST_COMPANY_{entityName.ToUpper()}.COMPANYID", true));
                }
                catch
                {
                    log.ErrorFormat(
                        "Linked Field Descriptor: CUST_COMPANY_{0}.COMPANYID field descriptor is not visible to the API.  Update Act to the latest version.", entityName);
                }
            }

            if (linkedContacts != null)
            {
                try
                {
                    parentIdLinkedDescriptors.Add("ContactID", framework.Contacts.GetFieldDescriptor($@"CUST_CONTACT_{entityName.ToUpper()}.CONTACTID", true));
                }
                catch
                {
                    log.ErrorFormat(
                        "Linked Field Descriptor: CUST_CONTACT_{0}.CONTACTID field descriptor is not visible to the API.  Update Act to the latest version.", entityName);
                }
            }

            if (linkedGroups != null)
            {

                try
                {
                    parentIdLinkedDescriptors.Add("GroupID", framework.Contacts.GetFieldDescriptor($@"CUST_GROUP_{entityName.ToUpper()}.GROUPID", true));
                }
                catch
                {
                    log.ErrorFormat("Linked Field Descriptor: CUST_GROUP_{0}.GROUPID field descriptor is not visible to the API.  Update Act to the latest version.", entityName);
                }
            }

            if (linkedOpportunities != null)
            {
                try
                {
                    parentIdLinkedDescriptors.Add("OPPORTUNITYID", framework.Contacts.GetFieldDescriptor($@"CUST_OPPORTUNITY_{entityName.ToUpper()}.OPPORTUNITYID", true));
                }
                catch
                {
                    log.ErrorFormat(
                        "Linked Field Descriptor: CUST_OPPORTUNITY_{0}.OPPORTUNITYID field descriptor is not visible to the API.  Update Act to the latest version.", entityName);
                }
            }

            return parentIdLinkedDescriptors;
        }

        /// <summary>
        /// Each element must expose an id member holding a GUID string, so [{ "id": "…" }, { "id":
        /// "…" }] yields a two-element array. A missing member or a badly formed GUID throws, and
        /// nothing here catches it. The linked flag passes through unchanged.
        /// </summary>
        private static Tuple<bool, Guid[]> MapDynamicParentIdToGuidArray(bool linked, dynamic items)
        {
            var ids = new List<Guid>();
            foreach (dynamic item in (System.Collections.IEnumerable)items)
                ids.Add(new Guid(item.id));

            return new Tuple<bool, Guid[]>(linked, ids.ToArray());
        }

        /// <summary>
        /// Returns null when the framework gives no collection. The Select is lazy, so the mapper
        /// lookup and each mapping run only when the result is enumerated. A missing mapper for
        /// TModel throws KeyNotFoundException at that point.
        /// </summary>
        private static System.Collections.IEnumerable MapEntities<TEntity, TModel>(System.Collections.IEnumerable entities, IDictionary<Type, Mapper> mappers) where TEntity : MutableEntity where TModel : class
            => entities?.Cast<TEntity>().Select(entity => mappers[typeof(TModel)].MapFromWithoutCustomFields<TModel, BaseFrameworkMutableEntity<TEntity>, TEntity>(new FrameworkEntity<TEntity>(entity)));

        /// <summary>
        /// Creates each instance through the runtime type's parameterless constructor and fills it
        /// by reflection. Every property set is skipped when the type has no property of that name,
        /// so runtime types lacking a parent collection or audit field still map.
        /// </summary>
        private static IQueryable MapFromEntity(IEnumerable<CustomSubEntity> entities, IDictionary<Type, Mapper> mappers, CustomEntityManager entityManager)
        {
            var list = entityManager.CreateGenericList();
            foreach(var entity in entities)
            {
                var instance = Activator.CreateInstance(entityManager.Type);

                entityManager.Type.GetProperty("ID")?.SetValue(instance, entity.ID);

                foreach (var descriptor in entityManager.Descriptors)
                {
                    // Property names come from the patched display name, so descriptor display
                    // names and runtime property names must stay in step with
                    // FieldDescriptorPatch.
                    var property = entityManager.Type.GetProperty(FieldDescriptorPatch.PatchDisplayName(descriptor.DisplayName));
                    if (property == null) continue;

                    var value = descriptor.GetValue(entity);
                    property.SetValue(instance, value);
                }

                // Each parent collection is mapped through the Embedded* model's mapper without
                // custom fields, wrapping each framework record in FrameworkEntity.
                entityManager.Type.GetProperty("Companies")?.SetValue(instance, MapEntities<Act.Framework.Companies.Company, EmbeddedCompany>(entity.GetCompanies(), mappers));
                entityManager.Type.GetProperty("Contacts")?.SetValue(instance, MapEntities<Act.Framework.Contacts.Contact, EmbeddedContact>(entity.GetContacts(), mappers));
                entityManager.Type.GetProperty("Groups")?.SetValue(instance, MapEntities<Act.Framework.Groups.Group, EmbeddedGroup>(entity.GetGroups(), mappers));
                entityManager.Type.GetProperty("Opportunities")?.SetValue(instance, MapEntities<Act.Framework.Opportunities.Opportunity, EmbeddedOpportunity>(entity.GetOpportunities(), mappers));

                entityManager.Type.GetProperty("Created")?.SetValue(instance, entity.Created);
                entityManager.Type.GetProperty("Edited")?.SetValue(instance, entity.LastModified);
                entityManager.Type.GetProperty("EditedBy")?.SetValue(instance, entity.LastEditor);
                entityManager.Type.GetProperty("RecordOwner")?.SetValue(instance, entity.RecordCreator);
                entityManager.Type.GetProperty("RecordManager")?.SetValue(instance, entity.RecordManager);

                list.Add(instance);
            }
            // Returned as IQueryable so the OData ApplyTo in Get can work on the already
            // materialized list.
            return list.AsQueryable();
        }

        /// <summary>
        /// Each parent kind is handled in its own try block, so a failure for one kind is recorded
        /// under its own key, such as "Company Association", and the other kinds are still
        /// processed. Supplying IDs for a kind that is not linked to this type is reported the same
        /// way.
        /// </summary>
        private void SetAssociatedParentEntities(Dictionary<string, Tuple<bool, Guid[]>> parents, CustomSubEntity entity, ModelStateDictionary modelErrors, ActFramework framework)
        {
            Tuple<bool, Guid[]> parent = null;
            var result = 0;

            try
            {
                // All four keys are always present because GetParentAssociatedEntities adds them,
                // so the indexer does not throw here.
                parent = parents["companies"] ?? new Tuple<bool, Guid[]>(false, null);
                if (parent.Item2 != null && parent.Item2.Any())
                {
                    if (!parent.Item1) throw new Exception("Companies are not linked to this custom entity");
                    result += SetCompanies(parent.Item2, entity, framework);
                }
            }
            catch (Exception e)
            {
                modelErrors.AddModelError("Company Association", e.Message);
            }

            try
            {
                parent = parents["contacts"] ?? new Tuple<bool, Guid[]>(false, null);
                if (parent.Item2 != null && parent.Item2.Any())
                {
                    if (!parent.Item1) throw new Exception("Contacts are not linked to this custom entity");
                    result += SetContacts(parent.Item2, entity, framework);
                }
            }
            catch (Exception e)
            {
                modelErrors.AddModelError("Contact Association", e.Message);
            }

            try
            {
                parent = parents["groups"] ?? new Tuple<bool, Guid[]>(false, null);
                if (parent.Item2 != null && parent.Item2.Any())
                {
                    if (!parent.Item1) throw new Exception("Groups are not linked to this custom entity");
                    result += SetGroups(parent.Item2, entity, framework);
                }
            }
            catch (Exception e)
            {
                modelErrors.AddModelError("Group Association", e.Message);
            }

            try
            {
                parent = parents["opportunities"] ?? new Tuple<bool, Guid[]>(false, null);
                if (parent.Item2 != null && parent.Item2.Any())
                {
                    if (!parent.Item1) throw new Exception("Opportunities are not linked to this custom entity");
                    result += SetOpportunities(parent.Item2, entity, framework);
                }
            }
            catch (Exception e)
            {
                modelErrors.AddModelError("Opportunity Association", e.Message);
            }

            // result adds up the parent records actually found, not the IDs sent. Suppose
            // companies and contacts are linked and no lists were sent, or none of the IDs
            // matched. Then result is 0 and the message reads "Linked Tables:
            // (companies,contacts)". On Update this also fires when the body carries no parent
            // lists, since existing links are not counted.
            if (result == 0)
            {
                var linkedTables = string.Join(",", parents.Where(p => p.Value.Item1).Select(s => s.Key));
                modelErrors.AddModelError("Linked Tables", $"At least one linked table is required.  Linked Tables: ({linkedTables}) ");
            }
        }

        /// <summary>
        /// Returns the number of companies the framework found for the IDs. Three IDs with two
        /// matches returns 2, and an empty or null array returns 0 without a lookup. The other Set*
        /// methods below follow the same pattern for their record kinds.
        /// </summary>
        private static int SetCompanies(Guid[] ids, CustomSubEntity entity, ActFramework framework)
        {
            if (ids == null || ids.Count() == 0) return 0;

            var companies = framework.Companies.GetCompaniesByID(null, ids);
            entity.SetCompanies(companies);
            return companies.Count();
        }

        private static int SetContacts(Guid[] ids, CustomSubEntity entity, ActFramework framework)
        {
            if (ids == null || ids.Count() == 0) return 0;

            var contacts = framework.Contacts.GetContactsByID(null, ids);
            entity.SetContacts(contacts);
            return contacts.Count();
        }

        private static int SetGroups(Guid[] ids, CustomSubEntity entity, ActFramework framework)
        {
            if (ids == null || ids.Count() == 0) return 0;

            var groups = framework.Groups.GetGroupsByID(null, ids);
            entity.SetGroups(groups);
            return groups.Count();
        }

        private static int SetOpportunities(Guid[] ids, CustomSubEntity entity, ActFramework framework)
        {
            if (ids == null || ids.Count() == 0) return 0;

            var opps = framework.Opportunities.GetOpportunitiesByID(null, ids);
            entity.SetOpportunities(opps);
            return opps.Count();
        }

        /// <summary>
        /// Follows the same field and association pipeline as Create, but on an existing record.
        /// Returns null when the ID is not found.
        /// </summary>
        public object Update(string entityName, Guid id, ExpandoObject content, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false)
        {
            var modelState = new ModelStateDictionary();
            var entityManager = new CustomEntityManager(entityName, framework);
            var entity = entityManager.DAL.GetCustomEntitiesByID(null, id).FirstOrDefault();
            if (entity == null) return null;

            var parents = GetParentAssociatedEntities(entity, framework);

            foreach (var member in content)
            {
                if (member.Value is System.Collections.ICollection && parents.ContainsKey(member.Key))
                    parents[member.Key] = MapDynamicParentIdToGuidArray(parents[member.Key].Item1, member.Value);

                // Matches body keys against patched display names, the same names MapFromEntity
                // uses for properties. A client can therefore send back the property names it
                // received.
                var descriptor = entityManager.Descriptors.FirstOrDefault(c => FieldDescriptorPatch.PatchDisplayName(c.DisplayName).Equals(member.Key, StringComparison.CurrentCultureIgnoreCase));
                if (descriptor == null) continue;

                if (descriptor.PropertyType == typeof(DateTime))
                {
                    DateTime.TryParse(member.Value?.ToString(), out var date);
                    // Unlike Create, an unparseable or too-early date clears the field to null.
                    // Sending an empty string is therefore a way to blank a date.
                    if (date >= new DateTime(1753, 1, 1))
                        entity.Fields[descriptor.Alias, FieldNameType.Sql] = date;
                    else
                        entity.Fields[descriptor.Alias, FieldNameType.Sql] = null;
                }
                else
                    entity.Fields[descriptor.Alias, FieldNameType.Sql] = Convert.ChangeType(member.Value, descriptor.PropertyType);
            }

            // Association errors here include the at-least-one-link rule. An update body without
            // parent lists therefore ends in a ModelStateException before the record is saved.
            SetAssociatedParentEntities(parents, entity, modelState, framework);

            if (modelState.Count > 0)
                throw new ModelStateException("Model validation exceptions") { ModelState = modelState };

            entity.Update();

            // Re-reads and maps the updated record in the same way as Create, returning the first
            // match or null.
            foreach (var customEntity in MapFromEntity(
                entityManager.DAL.GetCustomEntitiesByID(null, entity.ID),
                    mappers,
                    entityManager))
                return customEntity;

            return null;
        }
    }
}
