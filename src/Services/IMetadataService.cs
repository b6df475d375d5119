/*
 * Exposes the configurable metadata of the database: picklists, drop-down lists and their items,
 * custom fields described as Column objects, the entities that own them and the data types a field
 * may use. Most methods take the ActFramework session and the mapper dictionary per call, but the
 * delete methods take no mappers and GetAllowedDataTypes takes no session at all. Lookups mostly
 * come in pairs: an OData list form returning IQueryable and a single-item form keyed by Guid.
 */
using act.web.api.models.MetaData.Picklists;
using act.web.api.models.MetaData.Schema;
using act.web.api.models.MetaData.TypeCodes;
using Act.Framework;
using Act.SDK.Mapping;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;
namespace act.web.api.Services
{
    /// <summary>
    /// Augments the Entity Framework strongly typed ORM to support the dynamic nature of 
    /// interfacing with Chronicle DTOs for metadata because of the extensible nature of the picklists dropdown lists which
    /// are intended to make the DTOs for opportunities, tasks and contacts extensible through configuration and not code.
    /// </summary>
    public interface IMetadataService
    {
        IQueryable GetPicklists(string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<PickList> options);
        /// <summary>
        /// The single lookup by Guid still takes entityName and isVisible, the same scoping
        /// arguments as the list form.
        /// </summary>
        PickList GetPicklists(Guid id, string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IQueryable GetDropDownLists(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<DropDownList> options);
        DropDownList GetDropDownList(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);
        /// <summary>
        /// The input is the separate CreateDropDownList type, while the result is a DropDownList,
        /// so the create request and the returned list have different shapes.
        /// </summary>
        DropDownList CreateDropDownList(CreateDropDownList list, ActFramework framework, IDictionary<Type, Mapper> mappers);
        DropDownList UpdateDropDownList(DropDownList modified, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);
        bool DeleteDropDownList(Guid id, ActFramework framework);

        /// <summary>
        /// The first overload returns a plain IEnumerable with no OData options, for callers that
        /// want every item of the list. The second applies options, and the third returns one item
        /// by list id and item id.
        /// </summary>
        IEnumerable<DropDownPickListItem> GetDropDownPickListItem(Guid list, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IQueryable GetDropDownPickListItem(Guid list, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<DropDownPickListItem> options);
        DropDownPickListItem GetDropDownPickListItem(Guid list, Guid item, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Gets the cosmetic schema definition of a SQL table as a list of pseudo columns. Any screen updates
        /// that add new pseudo columns (custom data fields) will flow back through the entity framework update method using this definition.
        /// </summary>
        IQueryable GetFields(string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Column> options);
        IQueryable GetFields(bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Column> options);
        Column GetFields(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);
        Column GetFields(Guid id, string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers);

        Column CreateField(string recordType, NewColumn column, ActFramework framework, IDictionary<Type, Mapper> mappers);
        /// <summary>
        /// One NewColumn request yields a List of Column, so an address or phone field is created
        /// as several columns from a single definition.
        /// </summary>
        List<Column> CreateAddressFields(string entityName, NewColumn column, ActFramework framework, IDictionary<Type, Mapper> mapper);
        List<Column> CreatePhoneFields(string entityName, NewColumn column, ActFramework framework, IDictionary<Type, Mapper> mapper);

        /// <summary>
        /// The field to change is identified through the Column argument itself, since there is no
        /// separate id parameter.
        /// </summary>
        Column UpdateField(Column column, ActFramework framework, IDictionary<Type, Mapper> mappers);
        bool DeleteField(string entityName, Guid id, ActFramework framework);
        IEnumerable<EnumTypes> GetAllowedDataTypes(string entityName);
        IQueryable GetEntities(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Entity> options);
    }
}
