using Act.Framework;
using Act.SDK.Mapping;
using act.web.api.models.MetaData.Picklists;
using act.web.api.models.MetaData.Schema;
using act.web.api.models.TaskTypes;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace act.web.api.Services
{
	/// <summary>
	/// Interface that defines the TaskTypes contract.
	/// </summary>
	public interface ITaskTypesService
	{
		/// <summary>
		/// Gets all defined task types.
		/// </summary>
		/// <returns><see cref="IQueryable"/>.</returns>
		IQueryable Get(Guid userId, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<TaskType> options);

        /// <summary>
        /// Gets the task type.
        /// </summary>
        /// <param name="id">Task type identifier.</param>
        /// <param name="userId">Active user identifier.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mappers.</param>
		/// <returns><see cref="TaskType"/>.</returns>
        TaskType GetById(int id, Guid userId, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        ///  Creates a custom activity type.
        /// </summary>
        /// <param name="type">Task Type to create.</param>
        /// <param name="userId">Active user identifier.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mappers.</param>
		/// <returns>The created <see cref="TaskType"/> model.</returns>
        TaskType CreateCustomTaskType(TaskType type, Guid userId, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Gets the Regarding picklist for the specified task type.
		/// </summary>
		/// <param name="taskTypeId">The task type identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mappers.</param>
		/// <returns>Collection of <see cref="DropDownPickListItem"/>.</returns>
		IEnumerable<DropDownPickListItem> GetRegardingDropdownList(int taskTypeId, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Gets the Regarding picklist for the specified task type.
		/// </summary>
		/// <param name="name">Task type name.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mappers.</param>
		/// <returns>Collection of <see cref="DropDownPickListItem"/>.</returns>
		IEnumerable<DropDownPickListItem> GetRegardingDropdownList(string name, ActFramework framework, IDictionary<Type, Mapper> mappers);

		/// <summary>
		/// Deletes the custom task type.
		/// </summary> 
		/// <param name="id">Task type identifier.</param>
		/// <param name="userId">Active user identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>True if the custom task typ was deleted. Otherwise, false.</returns>
		bool DeleteCustomTaskType(int id, Guid userId, ActFramework framework);

		/// <summary>
		/// Updates the custom task type.
		/// </summary>
		/// <param name="type">Task type model to updae.</param>
		/// <param name="userId">Active user identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mappers.</param>
		/// <param name="partial">Indicatest whether to apply partial updates.</param>
		/// <returns>The updated <see cref="TaskType" /> model.</returns>
		TaskType UpdateCustomTaskType(TaskType type, Guid userId, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);
	}
}
