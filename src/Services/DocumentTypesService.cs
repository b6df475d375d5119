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
	public class DocumentTypesService : IDocumentTypesService
	{
		#region Properties

		IMetadataService MetadataService { get; set; }
		#endregion

		#region Constructors

		public DocumentTypesService(IMetadataService metadataService)
		{
			MetadataService = metadataService;
		}

		#endregion

		#region Methods

		/// <summary>
		/// The mapping is deferred, so it runs only when ApplyTo's result is enumerated.
		/// </summary>
		public IQueryable GetHistoryTypesForDocuments(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<HistoryType> options)
		{
			// Keeps only history types whose ActivityTypeID is -1, the complement of the
			// per-activity-type list.
			var nonactivitylinked = framework.Histories.GetHistoryTypes(true, false)
				.Where<Act.Framework.Histories.HistoryType>(filter => filter.ActivityTypeID == -1)
				.Select((Act.Framework.Histories.HistoryType types) => mappers[typeof(HistoryType)].MapFromWithoutCustomFields<HistoryType, BaseFrameworkMutableEntity<Act.Framework.Histories.HistoryType>,
					Act.Framework.Histories.HistoryType>(new FrameworkEntity<Act.Framework.Histories.HistoryType>(types),
						default(HistoryType), default(DetailFormats)));
			return options.ApplyTo(nonactivitylinked.AsQueryable<HistoryType>());
		}

		public HistoryType GetHistoryTypesForDocuments(string name, ActFramework framework,
			IDictionary<Type, Mapper> mappers)
		{
			var hisType = framework.Histories.GetHistoryType(name);

				// A name that exists but has an ActivityTypeID other than -1 returns null, the
				// same as an unknown name.
				if (hisType != null && hisType.ActivityTypeID == -1)
				{
					return mappers[typeof(HistoryType)].MapFromWithoutCustomFields
						<HistoryType, BaseFrameworkMutableEntity<Act.Framework.Histories.HistoryType>,
							Act.Framework.Histories.HistoryType>
							(new FrameworkEntity<Act.Framework.Histories.HistoryType>(framework.Histories.GetHistoryType(name)),
							default(HistoryType), default(DetailFormats));
				}
				else
				{
					return null;
				}
		}

		#endregion
	}
}
