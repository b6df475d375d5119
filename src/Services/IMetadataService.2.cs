using Act.Framework;
using act.web.api.models.MetaData.Entities;
using act.web.api.models.MetaData.Layout;
using Microsoft.AspNet.OData.Query;
using act.web.api.models.MetaData.Picklists;
using act.web.api.models.MetaData.Schema;
using System;
using System.Collections.Generic;
using System.Linq;
using act.web.api.models.MetaData.TypeCodes;
using Act.SDK.Mapping;

namespace act.web.api.Services
{
    /// <summary>
    /// Interface that defines the MetadataService contract.
    /// </summary>
    public interface IMetadataService
    {
        /// <summary>
        /// Deletes a field or column.
        /// </summary>
        /// <param name="entityName">Entity name.</param>
        /// <param name="id">Field identifier.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <returns>True if the field was deleted. Otherwise, false. </returns>
        bool DeleteField(string entityName, Guid id, ActFramework framework);

        /// <summary>
        /// Creates a new dropdown list.
        /// </summary>
        /// <param name="list">DropDownList to create.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <returns>The created <see cref="DropDownList"/>.</returns>
        DropDownList CreateDropDownList(CreateDropDownList list, ActFramework framework, IDictionary<Type, Mapper> mappers);

       /// <summary>
       /// Creates a new field.
       /// </summary>
       /// <param name="recordType">RecordType for field.</param>
       /// <param name="column">Field to create.</param>
       /// <param name="framework"><see cref="ActFramework" /> object.</param>
       /// <param name="mappers">Mapper dependencies.</param>
       /// <returns>The created <see cref="Column"/>.</returns>
        Column CreateField(string recordType, NewColumn column, ActFramework framework, IDictionary<Type, Mapper> mappers);

       /// <summary>
       /// Create address fields for the specified entity, and returns
       /// a list <see cref="BaseColumn" /> objects.
       /// </summary>
       /// <param name="entityName">Entity name.</param>
       /// <param name="column">Column information.</param>
       /// <param name="framework"><see cref="ActFramework" /> object.</param>
       /// <param name="mapper">Mapper dependencies.</param>
       /// <returns>A list of <see cref="BaseColumn" /> objects.</returns>
        List<Column> CreateAddressFields(string entityName, NewColumn column, ActFramework framework, IDictionary<Type, Mapper> mapper);

      /// <summary>
      /// Create phone fields for the specified entity, and returns a list <see cref="Column" /> objects.
      /// </summary>
      /// <param name="entityName">Entity name.</param>
      /// <param name="column">Column information.</param>
      /// <param name="framework"><see cref="ActFramework" /> object.</param>
      /// <param name="mapper">Mapper dependencies.</param>
      /// <returns>A list of <see cref="BaseColumn" /> objects.</returns>
        List<Column> CreatePhoneFields(string entityName, NewColumn column, ActFramework framework, IDictionary<Type, Mapper> mapper);

       /// <summary>
       /// Deletes a dropdown list.
       /// </summary>
       /// <param name="id">DropDownList identifier.</param>
       /// <param name="framework"><see cref="ActFramework" /> object.</param>
       /// <returns>True if the dropdown list was deleted. Otherwise, false. </returns>
        bool DeleteDropDownList(Guid id, ActFramework framework);

      /// <summary>
      ///  Gets the enumderation stored for the column type.
      /// </summary>
      /// <param name="entityName">Entity name.</param>
      /// <returns>Collection of <see cref="EnumTypes" /> objects.</returns>
        IEnumerable<EnumTypes> GetAllowedDataTypes(string entityName);

        /// <summary>
        /// Retrieves a DropDownList
        /// </summary>
        /// <param name="id">DropDownList identifier.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <returns>The specified <see cref="DropDownList"/>.</returns>
        DropDownList GetDropDownList(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Retrieves a collection of DropDownLists.
        /// </summary>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <param name="options">Options such as filter, sorting, etc.</param>
        /// <returns>A list of <see cref="DropDownList" /> objects.</returns>
        IQueryable GetDropDownLists(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<DropDownList> options);

       /// <summary>
       /// Gets a list of items for the specified dropdown list.
       /// </summary>
       /// <param name="list">DropDownList identifier.</param>
       /// <param name="framework"><see cref="ActFramework" /> object.</param>
       /// <param name="mappers">Mapper dependencies.</param>
       /// <returns>A collection of <see cref="DropDownPickListItem"/>.</returns>
        IEnumerable<DropDownPickListItem> GetDropDownPickListItem(Guid list, ActFramework framework, IDictionary<Type, Mapper> mappers);

       /// <summary>
       /// Gets a list of items for the specified dropdown list.
       /// </summary>
       /// <param name="list">DropDownList identifier.</param>
       /// <param name="framework"><see cref="ActFramework" /> object.</param>
       /// <param name="mappers">Mapper dependencies.</param>
       /// <param name="options">Options such as filter, sorting, etc.</param>
       /// <returns>The defined collection of <see cref="DropDownPickListItem"/>.</returns>
        IQueryable GetDropDownPickListItem(Guid list, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<DropDownPickListItem> options);

        /// <summary>
        /// Retrieves a specified item.
        /// </summary>
        /// <param name="list">DropDownList identifier.</param>
        /// <param name="item">PickListItem identifier.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <returns>The specifed <see cref="DropDownPickListItem"/>.</returns>
        DropDownPickListItem GetDropDownPickListItem(Guid list, Guid item, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Retrieves a collection of Entities.
        /// </summary>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <param name="options">Options such as filter, sorting, etc.</param>
        /// <returns>A collection of <see cref="Entity"/>.</returns>
        IQueryable GetEntities(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Entity> options);

        /// <summary>
        /// Gets a specified field.
        /// </summary>
        /// <param name="id">Field identifier.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <returns>The specified <see cref="Column"/>.</returns>
        Column GetFields(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Gets a specified field.
        /// </summary>
        /// <param name="id">Field identifier.</param>
        /// <param name="entityName">Entity name.</param>
        /// <param name="isVisible">IsVisible flag.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <returns>The specified <see cref="Column"/>.</returns>
        Column GetFields(Guid id, string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Retrieves a collection of fields by IsVisible.
        /// </summary>
        /// <param name="isVisible">IsVisible filter.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <param name="options">Options such as filter, sorting, etc.</param>
        /// <returns>A queryable collection of <see cref="Column"/>.</returns>
        IQueryable GetFields(bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Column> options);

        /// <summary>
        /// Retrieves a collection of fields.
        /// </summary>
        /// <param name="entityName">Entity name.</param>
        /// <param name="isVisible">IsVisible filter.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <param name="options">Options such as filter, sorting, etc.</param>
        /// <returns>A queryable collection of <see cref="Column"/>.</returns>
        IQueryable GetFields(string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Column> options);

       /// <summary>
       /// Gets a specified picklist.
       /// </summary>
       /// <param name="id">Picklist identifier.</param>
       /// <param name="entityName">Entity name.</param>
       /// <param name="isVisible">Flag indicating if a picklist is visible.</param>
       /// <param name="framework"><see cref="ActFramework" /> object.</param>
       /// <param name="mappers">Mapper dependencies.</param>
       /// <returns>The specified <see cref="PickList"/>.</returns>
        PickList GetPicklists(Guid id, string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Retrieves a collection of picklists.
        /// </summary>
        /// <param name="entityName">Entity name.</param>
        /// <param name="isVisible">IsVisible flag.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <param name="options">Options such as filter, sorting, etc.</param>
        /// <returns>A collection of <see cref="PickList"/>.</returns>
        IQueryable GetPicklists(string entityName, bool isVisible, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<PickList> options);

       /// <summary>
       /// Updates the specified drop down list.
       /// </summary>
       /// <param name="modified">Modified <see cref="DropDownList" /> object.</param>
       /// <param name="framework"><see cref="ActFramework" /> object.</param>
       /// <param name="mappers">Mapper dependencies.</param>
       /// <param name="partial">Enables partial updates. Default is false.</param>
       /// <returns>The updated <see cref="DropDownList"/>.</returns>
        DropDownList UpdateDropDownList(DropDownList modified, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);

       /// <summary>
       /// Updates the specified field.
       /// </summary>
       /// <param name="column">Modified column information.</param>
       /// <param name="framework"><see cref="ActFramework" /> object.</param>
       /// <param name="mappers">Mapper dependencies.</param>
       /// <returns>The updated <see cref="Column"/>.</returns>
        Column UpdateField(Column column, ActFramework framework, IDictionary<Type, Mapper> mappers);
    }
}
