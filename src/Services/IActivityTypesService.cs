/*
 * Declares the operations for activity types and priorities. It covers reading types and
 * priorities, creating, updating and deleting custom activity types, and reading a type's
 * Regarding pick list. Every call takes the ActFramework it works against. The type calls also
 * take a table of SDK mappers keyed by type; the priority read and the delete take none.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework;
using Act.SDK.Mapping;
using act.web.api.models.ActivityTypes;
using act.web.api.models.MetaData.Picklists;
using Microsoft.AspNet.OData.Query;

namespace act.web.api.Services
{
    /// <summary>Activity types (built-in and custom), their Regarding pick lists, and the activity priorities.</summary>
    public interface IActivityTypesService
    {
        IQueryable GetActivityPriority(ActFramework framework, ODataQueryOptions<act.web.api.models.Activities.ActivityPriority> options);

        IQueryable GetActivityTypes(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<CustomActivityType> options);

        /// <summary>
        /// A single type is looked up either by integer id or by name. The two overloads differ
        /// only in that key.
        /// </summary>
        CustomActivityType GetActivityTypes(int id, ActFramework framework, IDictionary<Type, Mapper> mappers);

        CustomActivityType GetActivityTypes(string name, ActFramework framework, IDictionary<Type, Mapper> mappers);

        IEnumerable<DropDownPickListItem> GetActivityTypesRegardingPicklist(int id, ActFramework framework, IDictionary<Type, Mapper> mappers);

        IEnumerable<DropDownPickListItem> GetActivityTypesRegardingPicklist(string name, ActFramework framework, IDictionary<Type, Mapper> mappers);

        CustomActivityType CreateCustomActivityType(CustomActivityType customActivityType, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// partial defaults to false, so callers that leave it out ask for a full update.
        /// </summary>
        CustomActivityType UpdateCustomActivityType(CustomActivityType customActivityType, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);

        bool DeleteCustomActivityType(int id, ActFramework framework);
    }
}
