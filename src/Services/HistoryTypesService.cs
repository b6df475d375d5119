using Act.Framework;
using act.web.api.models.MetaData.TypeCodes;
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNet.OData.Query;
using Act.SDK.Mapping.Converters;
using Act.SDK.Mapping;


namespace act.web.api.Services
{
	/// <summary>
	/// Maps framework history types to API models without custom fields, and applies OData query
	/// options in memory.
	/// </summary>
	public class HistoryTypesService : IHistoryTypesService
	{
		#region Properties

		IMetadataService MetadataService { get; set; }
		#endregion

		#region Constructors

		public HistoryTypesService(IMetadataService metadataService)
		{
			MetadataService = metadataService;
		}

		#endregion

		#region Methods

		public IQueryable GetHistoryTypes(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<HistoryType> options)
		{
			// ToList maps every type up front, so the OData options below filter, sort and page
			// the mapped list rather than a framework query.
			var nonactivitylinked = framework.Histories.GetHistoryTypes(true, false)
				.Select((Act.Framework.Histories.HistoryType types) => mappers[typeof(HistoryType)].MapFromWithoutCustomFields
					<HistoryType, BaseFrameworkMutableEntity<Act.Framework.Histories.HistoryType>,
					Act.Framework.Histories.HistoryType>(new FrameworkEntity<Act.Framework.Histories.HistoryType>(types),
						default(HistoryType), default(DetailFormats))).ToList();

			// Without query options the full mapped list comes back unfiltered.
			if (options == null)
			{
				return nonactivitylinked.AsQueryable<HistoryType>();
			}

			return options.ApplyTo(nonactivitylinked.AsQueryable<HistoryType>());
		}

		public HistoryType GetHistoryTypes(int id, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			// Searches the same set the list call returns, matching on HistoryTypeId; an unknown
			// id yields null.
			var type = framework.Histories.GetHistoryTypes(true, false).FirstOrDefault((Act.Framework.Histories.HistoryType ht) => ht.HistoryTypeId == id);
			if (type == null)
			{
				return null;
			}

			return mappers[typeof(HistoryType)].MapFromWithoutCustomFields
				<HistoryType, BaseFrameworkMutableEntity<Act.Framework.Histories.HistoryType>,
					Act.Framework.Histories.HistoryType>(new FrameworkEntity<Act.Framework.Histories.HistoryType>(type),
						default(HistoryType), default(DetailFormats));
		}

		public HistoryType GetHistoryTypes(string name, ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			var type = framework.Histories.GetHistoryType(name);
			if (type == null)
			{
				return null;
			}

			return mappers[typeof(HistoryType)].MapFromWithoutCustomFields
				<HistoryType, BaseFrameworkMutableEntity<Act.Framework.Histories.HistoryType>,
					Act.Framework.Histories.HistoryType>(new FrameworkEntity<Act.Framework.Histories.HistoryType>(type),
						default(HistoryType), default(DetailFormats));
		}

		public IQueryable GetHistoryTypesByActivityType(models.MetaData.TypeCodes.ActivityType activitytype, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<HistoryType> options)
		{
			// A non-blank Name takes precedence; Id is used only when Name is null, empty or
			// whitespace.
			var at = !string.IsNullOrWhiteSpace(activitytype.Name) ?
					framework.Activities.GetActivityType(activitytype.Name) :
					framework.Activities.GetActivityType(activitytype.Id);

			// An unknown activity type returns null rather than an empty query.
			if (at == null)
			{
				return null;
			}

			var historyTypes = framework.Histories.GetHistoryTypes(at, false, true);

			// Types with ActivityTypeID -1 are dropped here; DocumentTypesService returns exactly
			// those.
			return options.ApplyTo(historyTypes.Where(filter => !(filter.ActivityTypeID == -1)).Select((Act.Framework.Histories.HistoryType types) => mappers[typeof(HistoryType)].MapFromWithoutCustomFields
				 <HistoryType, BaseFrameworkMutableEntity<Act.Framework.Histories.HistoryType>,
					Act.Framework.Histories.HistoryType>(new FrameworkEntity<Act.Framework.Histories.HistoryType>(types),
						default(HistoryType), default(DetailFormats))).AsQueryable<HistoryType>());
		}

		#endregion
	}
}
