using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using System.Web.Http.ModelBinding;
using act.web.api.models.Companies;
using act.web.api.models.Contacts;
using act.web.api.models.CustomEntities;
using act.web.api.models.Groups;
using act.web.api.models.Opportunities;
using act.web.api.OData;
using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.CustomEntities;
using Act.Framework.Groups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.Search.Criteria;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Act.SDK.Mapping.Exceptions;
using Act.Shared.Collections;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Extensions;
using Microsoft.AspNet.OData.Query;

namespace act.web.api.Services
{
    /// <summary>
    /// Custom records must keep at least one company, contact, group or opportunity link. Create
    /// and Update both enforce this.
    /// </summary>
    public class CustomEntityService : ICustomEntityService
    {
        public object Create(string entityName, ExpandoObject content, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            CustomEntityManager entityManager = new CustomEntityManager(entityName, framework);

            var newEntity = entityManager.DAL.CreateCustomEntity();

            // Need to keep a dictionary of all the lists that come in and make sure not null down the road
            Dictionary<string, Guid[]> integrationLists = new Dictionary<string, Guid[]>
                        {
                            { "companies", null },
                            { "contacts", null },
                            { "groups", null },
                            { "opportunities", null }
                        };


            foreach (var field in content)
            {
                // Relationship keys match case-sensitively and only in lower case, while
                // descriptor lookup below ignores case. A matching key still goes on to the
                // descriptor lookup.
                if (field.Value is ICollection && integrationLists.ContainsKey(field.Key))
                {
                    // Each item must expose an "id" member accepted by the Guid constructor,
                    // otherwise this throws at run time. An empty collection gives an empty array,
                    // which counts as no relationship.
                    integrationLists[field.Key] = MapDynamicParentIdToGuidArray(field.Value);
                }

                // The first descriptor whose display name matches, ignoring case under the current
                // culture, wins. Keys with no descriptor are ignored.
                var descriptor = entityManager.Descriptors.FirstOrDefault(d => d.DisplayName.Equals(field.Key, StringComparison.CurrentCultureIgnoreCase));

                if (descriptor != null)
                {
                    if (descriptor.PropertyType == typeof(DateTime))
                    {
                        DateTime.TryParse(field.Value?.ToString(), out var inMemoryDate);

                        // TryParse leaves default(DateTime), year 1, when the value is null or
                        // unparseable, so this bound also filters those out. In Create such a
                        // value is skipped and the field keeps its default.
                        if (inMemoryDate >= new DateTime(1753, 1, 1))
                        {
                            newEntity.Fields[descriptor.Alias, FieldNameType.Alias] = inMemoryDate;
                        }
                    }
                    else
                    {
                        // Convert.ChangeType throws for null when the target is a value type, and
                        // for text the target type cannot parse.
                        newEntity.Fields[descriptor.Alias, FieldNameType.Alias] = Convert.ChangeType(field.Value, descriptor.PropertyType);
                    }
                }
            }

            // The sum counts records actually found, not ids sent, so ids that resolve to nothing
            // still fail this check. The check runs before Update() is called.
            if (SetCompanies(integrationLists["companies"], newEntity, framework) +
                SetContacts(integrationLists["contacts"], newEntity, framework) +
                SetGroups(integrationLists["groups"], newEntity, framework) +
                SetOpportunities(integrationLists["opportunities"], newEntity, framework) == 0)
            {
                var errors = new ModelStateDictionary();
                errors.AddModelError("Relationships", "At least one of these (Companies, Contacts, Groups, or Opportunities) requires an item");

                throw new ModelStateException("Model validation exceptions")
                {
                    ModelState = errors
                };
            }

            newEntity.Update();

            // The record is read back by ID so the response shows stored values. Only the first
            // match is returned, and null if none is found.
            foreach (var model in MapFromEntity(entityManager.DAL.GetCustomEntitiesByID(null, newEntity.ID), mappers, entityManager))
            {
                return model;
            }

            return null;
        }

        public bool Delete(string entityName, Guid id, ActFramework framework)
        {
            var entityManager = new CustomEntityManager(entityName, framework);
            var entity = entityManager.DAL.GetCustomEntitiesByID(null, id).FirstOrDefault();

            if (entity == null)
            {
                // Returns false when no record has this id.
                return false;
            }

            entityManager.DAL.DeleteMutableEntity(entity);
            return true;
        }

        public IQueryable Get(string entityName, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions options)
        {
            var entityManager = new CustomEntityManager(entityName, framework);

            // The model type is only known at run time, so the options are rebuilt against this
            // entity's EDM model before $filter and $orderby can be bound to its descriptors.
            options = new ODataQueryOptions(new ODataQueryContext(entityManager.EdmModel, entityManager.Type, options.Request.ODataProperties().Path), options.Request);

            SortCriteria[] sortOrder = CustomODataBinder.BindOrderBy(options.OrderBy?.OrderByClause, entityManager.Descriptors);
            IFilterCriteria filterCriteria = CustomODataBinder.Bind(options.Filter?.FilterClause.Expression, entityManager.Descriptors);

            var entities = entityManager.DAL.GetCustomEntities(sortOrder, filterCriteria);

            // ApplyTo runs every query option again in memory, including $top, $skip and $select,
            // on the rows the DAL already filtered and sorted.
            return options.ApplyTo(MapFromEntity(entities, mappers, entityManager));
        }

        public object Get(string entityName, Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var entityManager = new CustomEntityManager(entityName, framework);

            foreach (var model in MapFromEntity(entityManager.DAL.GetCustomEntitiesByID(null, id), mappers, entityManager))
            {
                return model;
            }

            return null;
        }

        private static Guid[] MapDynamicParentIdToGuidArray(dynamic items)
        {
            var integrationIds = new List<Guid>();

            foreach (var item in items)
            {
                integrationIds.Add(new Guid(item.id));
            }

            return integrationIds.ToArray();
        }

        private static IEnumerable MapEntities<TEntity, TModel>(IEnumerable entities, IDictionary<Type, Mapper> mappers)
            where TEntity : MutableEntity
            where TModel : class
        {
            if (entities == null)
            {
                return null;
            }

            // Mapping is lazy, so a mappers dictionary without TModel throws only when the
            // collection is enumerated. A null source gives a null property.
            return entities
                .Cast<TEntity>()
                .Select(entity => mappers[typeof(TModel)]
                    .MapFromWithoutCustomFields<TModel, BaseFrameworkMutableEntity<TEntity>, TEntity>(new FrameworkEntity<TEntity>(entity), default, DetailFormats.ReadOnly));
        }

        /// <summary>
        /// Builds one model per entity by reflection. The runtime type needs a parameterless
        /// constructor. Properties missing from the type are skipped by the null-conditional calls.
        /// </summary>
        private static IQueryable MapFromEntity(IEnumerable<CustomSubEntity> entities, IDictionary<Type, Mapper> mappers, CustomEntityManager entityManager)
        {
            var models = entityManager.CreateGenericList();

            foreach (var entity in entities)
            {
                var model = Activator.CreateInstance(entityManager.Type);

                entityManager.Type.GetProperty("ID")?.SetValue(model, entity.ID, null);

                foreach (var descriptor in entityManager.Descriptors)
                {
                    // Descriptor display names double as model property names.
                    entityManager.Type.GetProperty(descriptor.DisplayName)?.SetValue(model, descriptor.GetValue(entity), null);
                }

                entityManager.Type.GetProperty("Companies")?.SetValue(model, MapEntities<Company, EmbeddedCompany>(entity.GetCompanies(), mappers));
                entityManager.Type.GetProperty("Contacts")?.SetValue(model, MapEntities<Contact, EmbeddedContact>(entity.GetContacts(), mappers));
                entityManager.Type.GetProperty("Groups")?.SetValue(model, MapEntities<Group, EmbeddedGroup>(entity.GetGroups(), mappers));
                entityManager.Type.GetProperty("Opportunities")?.SetValue(model, MapEntities<Opportunity, EmbeddedOpportunity>(entity.GetOpportunities(), mappers));

                entityManager.Type.GetProperty("Created")?.SetValue(model, entity.Created);
                entityManager.Type.GetProperty("Edited")?.SetValue(model, entity.LastModified);
                entityManager.Type.GetProperty("EditedBy")?.SetValue(model, entity.LastEditor);
                entityManager.Type.GetProperty("RecordOwner")?.SetValue(model, entity.RecordCreator);
                entityManager.Type.GetProperty("RecordManager")?.SetValue(model, entity.RecordManager);

                models.Add(model);
            }

            return models.AsQueryable();
        }

        public object Update(string entityName, Guid id, ExpandoObject content, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false)
        {
            var entityManager = new CustomEntityManager(entityName, framework);

            var customEntity = entityManager.DAL.GetCustomEntitiesByID(null, id).FirstOrDefault();
            if (customEntity == null)
            {
                // A missing record returns the boxed value false, not null as Get does.
                return false;
            }

            // Need to keep a dictionary of all the lists that come in and make sure not null down the road
            Dictionary<string, Guid[]> integrationLists = new Dictionary<string, Guid[]>
            {
                { "companies", null },
                { "contacts", null },
                { "groups", null },
                { "opportunities", null }
            };

            foreach (var field in content)
            {
                // integration list key and value must be valid
                if (field.Value is ICollection && integrationLists.ContainsKey(field.Key))
                {
                    integrationLists[field.Key] = MapDynamicParentIdToGuidArray(field.Value);
                }

                var descriptor = entityManager.Descriptors.FirstOrDefault(d => d.DisplayName.Equals(field.Key, StringComparison.CurrentCultureIgnoreCase));

                if (descriptor != null)
                {
                    if (descriptor.PropertyType == typeof(DateTime))
                    {
                        DateTime.TryParse(field.Value?.ToString(), out var inMemoryDate);

                        // Unlike Create, a null, unparseable or pre-1753 date clears the stored
                        // field to null instead of leaving it unchanged.
                        if (inMemoryDate >= new DateTime(1753, 1, 1))
                        {
                            customEntity.Fields[descriptor.Alias, FieldNameType.Alias] = inMemoryDate;
                        }
                        else
                        {
                            customEntity.Fields[descriptor.Alias, FieldNameType.Alias] = null;
                        }
                    }
                    else
                    {
                        customEntity.Fields[descriptor.Alias, FieldNameType.Alias] = Convert.ChangeType(field.Value, descriptor.PropertyType);
                    }
                }
            }

            // Lists missing from the request count as zero here, so an update must resend at least
            // one non-empty relationship list even if the record is already linked. The + operator
            // evaluates all four setters, so every supplied list is applied before the check.
            if (SetCompanies(integrationLists["companies"], customEntity, framework) +
                SetContacts(integrationLists["contacts"], customEntity, framework) +
                SetGroups(integrationLists["groups"], customEntity, framework) +
                SetOpportunities(integrationLists["opportunities"], customEntity, framework) == 0)
            {
                var errors = new ModelStateDictionary();
                errors.AddModelError("Relationships", "At least one of these (Companies, Contacts, Groups, or Opportunities) requires an item");

                throw new ModelStateException("Model validation exceptions")
                {
                    ModelState = errors
                };
            }

            customEntity.Update();

            foreach (var model in MapFromEntity(entityManager.DAL.GetCustomEntitiesByID(null, customEntity.ID), mappers, entityManager))
            {
                return model;
            }

            return null;
        }

        private static int SetCompanies(Guid[] ids, CustomSubEntity entity, ActFramework framework)
        {
            // Null or empty returns before entity.SetCompanies is called, so a list left out of
            // the request does not replace the record's existing companies.
            if (ids == null || ids.Count() == 0)
            {
                return 0;
            }

            var companies = framework.Companies.GetCompaniesByID(null, ids);

            entity.SetCompanies(companies);

            return companies.Count();
        }

        private static int SetContacts(Guid[] ids, CustomSubEntity entity, ActFramework framework)
        {
            if (ids == null || ids.Count() == 0)
            {
                return 0;
            }

            var contacts = framework.Contacts.GetContactsByID(null, ids);

            entity.SetContacts(contacts);

            return contacts.Count();
        }

        private static int SetGroups(Guid[] ids, CustomSubEntity entity, ActFramework framework)
        {
            if (ids == null || ids.Count() == 0)
            {
                return 0;
            }

            var groups = framework.Groups.GetGroupsByID(null, ids);

            entity.SetGroups(groups);

            return groups.Count();
        }

        private static int SetOpportunities(Guid[] ids, CustomSubEntity entity, ActFramework framework)
        {
            if (ids == null || ids.Count() == 0)
            {
                return 0;
            }

            var opportunities = framework.Opportunities.GetOpportunitiesByID(null, ids);

            entity.SetOpportunities(opportunities);

            return opportunities.Count();
        }
    }
}
