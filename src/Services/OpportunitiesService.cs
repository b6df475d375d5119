using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Web.Http.ModelBinding;
using Act.Framework;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.Users;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Act.Shared.Collections;
using act.web.api.Internal.Extensions.Types;
using act.web.api.models.Utilities;
using act.web.api.OData;
using Act.SDK.Mapping.Exceptions;
using log4net;
using Microsoft.AspNet.OData.Query;
using DateTime = System.DateTime;
using Group = Act.Framework.Groups.Group;
using Opportunities = Act.Framework.Opportunities;
using Opportunity = act.web.api.models.Opportunities.Opportunity;
using Process = act.web.api.models.Opportunities.Process;
using SortCriteria = Act.Shared.Collections.SortCriteria;
using Stage = act.web.api.models.Opportunities.Stage;
using ActFramework = Act.Framework.ActFramework;

namespace act.web.api.Services
{
    /// <summary>
    /// Service that translates between the web models and the framework's opportunities, processes,
    /// stages, products and access settings. Each call takes the framework session and the per-type
    /// mappers.
    /// </summary>
    public class OpportunitiesService : IOpportunitiesService
    {
        private readonly IAccessorService accessorServices;
        private readonly ILog            log;

        public OpportunitiesService(IAccessorService accessorService, ILog logger)
        {
            this.accessorServices = accessorService;
            this.log              = logger;
        }

        /// <summary>
        /// The relation helper returns true instead of a list when only removals occur. Here
        /// removed is always null, so the result is either the added companies or null.
        /// </summary>
        public IEnumerable<act.web.api.models.Companies.Company> AddCompanies(Guid                               id,      Guid[] companies,    ActFramework framework,
                                                                               IDictionary<Type, Mapper> mappers)
        {
            return UpdateRelation(id, models.Opportunities.RelationType.Company, companies, null, framework, mappers) as IEnumerable<act.web.api.models.Companies.Company>;
        }

        public IEnumerable<act.web.api.models.Contacts.Contact> AddContacts(Guid                               id,      Guid[] contacts,     ActFramework framework,
                                                                            IDictionary<Type, Mapper> mappers)
        {
            return UpdateRelation(id, models.Opportunities.RelationType.Contact, contacts, null, framework, mappers) as IEnumerable<act.web.api.models.Contacts.Contact>;
        }

        public IEnumerable<act.web.api.models.Groups.Group> AddGroups(Guid                               id,      Guid[] groups,       ActFramework framework,
                                                                      IDictionary<Type, Mapper> mappers)
        {
            return UpdateRelation(id, models.Opportunities.RelationType.Group, groups, null, framework, mappers) as IEnumerable<act.web.api.models.Groups.Group>;
        }

        public Process AddProcess(models.Opportunities.ProcessRequest process, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            if (process != null)
            {
                var               stageInfo = new List<StageInfo>();

                if (process.Stages != null)
                {
                    // Stages are sorted by the requested Number, and their Ordinals are then
                    // renumbered densely from 0. For example, Numbers 3, 7, 5 become ordinals 0
                    // (for 3), 1 (for 5) and 2 (for 7).
                    List<models.Opportunities.StageInfo> orderedStages = process.Stages.OrderBy(s => s.Number).ToList();

                    for (int i = 0; i < orderedStages.Count(); ++i)
                    {
                        stageInfo.Add(new StageInfo
                                      {
                                              Name        = orderedStages[i].Name,
                                              Description = orderedStages[i].Description,
                                              Probability = orderedStages[i].Probability,
                                              Ordinal     = i
                                      });
                    }
                }
                // The model and framework statuses are matched by name, ignoring case. The
                // TryParse result is not checked, so an unmatched name leaves status at the
                // framework enum's default value.
                Enum.TryParse(process.Status.ToString(), true, out ProcessStatus status);

                Opportunities.Process      newProcess      = framework.StageManager.CreateProcess(process.Name, process.Description, status, stageInfo.ToArray());
                models.Opportunities.Process newProcessModel = mappers[typeof(models.Opportunities.Process)].MapFromWithoutCustomFields<models.Opportunities.Process, FrameworkEntity<Opportunities.Process>, Opportunities.Process>(new FrameworkEntity<Opportunities.Process>(newProcess));
                newProcessModel.StagesCount = newProcess.Stages.Count();

                foreach (Opportunities.Stage newStage in newProcess.Stages)
                {
                    newProcessModel.Stages.Add(mappers[typeof(models.Opportunities.Stage)]
                                                .MapFromWithoutCustomFields<models.Opportunities.Stage, FrameworkEntity<Opportunities.Stage>, Opportunities.Stage>(new FrameworkEntity<Opportunities.Stage>(newStage)));
                }

                return newProcessModel;
            }

            return null;
        }

        public models.Opportunities.OpportunityProduct AddProduct(Guid id, models.Opportunities.OpportunityProduct product, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var opportunity = GetOpportunity(id, framework);
            if (opportunity != null)
            {
                // A new product entity is mapped with partial=false, so every model field is
                // written.
                var opportunityProduct = framework.Products.OpportunityProductManager.CreateCustomEntity();
                product = ManuallyMapModelToDomain(opportunity, product, opportunityProduct, false, framework, mappers[typeof(models.Opportunities.OpportunityProduct)]);
                return product;
            }
            return null;
        }

        public Stage AddStage(Guid processId, models.Opportunities.StageInfo newStage, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            Opportunities.Process domainProcess = framework.StageManager.GetProcess(processId);
            if (domainProcess != null)
            {
                // The new stage's Ordinal is the requested Number as given. It is not compacted
                // like in AddProcess.
                StageInfo[] stageInfo1 = new List<StageInfo>
                                         {
                                                 new StageInfo
                                                 {
                                                         Name        = newStage.Name,
                                                         Description = newStage.Description,
                                                         Probability = newStage.Probability,
                                                         Ordinal     = newStage.Number
                                                 }
                                         }.ToArray();

                // Every existing stage whose Number is at or after the insert position moves up by
                // one, so the new stage can take that slot. For example, with stages 0,1,2 and an
                // insert at 1, the old 1 and 2 become 2 and 3. These shifted stages are passed to
                // UpdateProcess as updates.
                List<Opportunities.Stage> afterNewStage = domainProcess.Stages.Where(s => s.Number >= newStage.Number).OrderBy(s => s.Number).ToList();
                foreach (Opportunities.Stage stage in afterNewStage)
                {
                    ++stage.Number;
                }

                framework.StageManager.UpdateProcess(domainProcess, domainProcess.Name, domainProcess.Description, domainProcess.Status, stageInfo1, afterNewStage.ToArray(),
                                                     Array.Empty<Opportunities.Stage>());

                // The process is re-read so the returned stage reflects what UpdateProcess stored.
                // The stage is located by name, so if names repeat, the first stage in process
                // order with that name is returned.
                domainProcess = framework.StageManager.GetProcess(processId);
                if (domainProcess != null)
                {
                    return domainProcess.Stages
                                        .Select(s => mappers[typeof(Stage)].MapFromWithoutCustomFields<Stage, FrameworkEntity<Opportunities.Stage>,
                                                        Opportunities.Stage>(new FrameworkEntity<Opportunities.Stage>(s)))
                                        .FirstOrDefault(s => s.Name == newStage.Name);
                }
            }
            return null;
        }

        public Opportunity CreateOpportunity(Opportunity opportunity, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            Opportunities.Opportunity domainOpportunity = framework.Opportunities.CreateOpportunity();
            mappers[typeof(models.Opportunities.Opportunity)].MapToEntity(opportunity, new FrameworkEntity<Opportunities.Opportunity>(domainOpportunity), true);
            MapComplexProperties(ref domainOpportunity, opportunity, false, framework);
            try
            {
                domainOpportunity.Update();
            }
            catch (Exception ex)
            {
                this.log.ErrorFormat("Unable to create opportunity.  Exception: {0}", ex.Message);
                throw;
            }
            // The response is re-read by ID, so it reflects what was stored, including related
            // entities.
            return GetById(domainOpportunity.ID, framework, mappers);
        }

        /// <summary>
        /// Returns false when no opportunity has this ID, and true once deletion has been
        /// requested.
        /// </summary>
        public bool DeleteOpportunity(Guid id, ActFramework framework)
        {
            var    result     = false;
            var    opportunity = GetOpportunity(id, framework);
            if (opportunity != null)
            {
                framework.Opportunities.DeleteMutableEntity(opportunity);
                result = true;
            }
            return result;
        }

        public bool DeleteProcess(Guid id, ActFramework framework)
        {
            if (framework.StageManager.GetProcess(id) != null)
            {
                try
                {
                    framework.StageManager.DeleteProcess(id);
                    return true;
                }
                catch (Exception ex)
                {
                    // Only the message is logged. Callers receive a generic exception without the
                    // original as an inner exception.
                    this.log.ErrorFormat("Unable to delete process.  Exception: {0}", ex.Message);
                    throw new Exception("Unable to delete process.");
                }
            }
            return false;
        }

        public bool DeleteStage(Guid id, ActFramework framework)
        {
            var           result     = false;
            Opportunities.Process       domainProcess = framework.StageManager.GetStage(id)?.Process;
            if (domainProcess == null)
            {
                return result;
            }
            // The process is found through the stage itself, so this array holds at most the one
            // stage with that ID. If the stage is unknown, false is returned before this point.
            Opportunities.Stage[]       stagesToDelete = domainProcess.Stages.Where(s => s.ID == id).ToArray();
            if (stagesToDelete.Length > 0)
            {
                try
                {
                    framework.StageManager.UpdateProcess(domainProcess, domainProcess.Name, domainProcess.Description, domainProcess.Status, Array.Empty<StageInfo>(),
                                                         Array.Empty<Opportunities.Stage>(), stagesToDelete);

                    result = true;
                }
                catch (Exception ex)
                {
                    // The framework's error text is checked for the stage-history foreign key
                    // name. That case becomes a ForbiddenDeleteException, meaning the stage is
                    // still referenced by history records. Any other error is logged and rethrown
                    // with `throw;`, which keeps its stack trace.
                    if (ex.Message.Contains("STAGE_HISTORY_STAGEFROMID_FK"))
                    {
                        throw new ForbiddenDeleteException("Sales stages cannot be deleted when records are associated to it.");
                    }
                    else
                    {
                        this.log.Error($"{ex.Message}");
                        throw;
                    }
                }
            }

            return result;
        }

        public IQueryable GetAll(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination)
        {
            var            opportunityFilter = new List<IFilterCriteria>();
            var filterQueryOption    = options?.Filter;
            SortCriteria[] sortCriteria             = ODataBinder.BindOrderBy<Opportunity>(options?.OrderBy, mappers, framework);
            // A filter that binds to null is skipped here, so the listing is not filtered at the
            // framework level.
            if (filterQueryOption != null)
            {
                IFilterCriteria filters = filterQueryOption.FilterClause.Expression.Bind<Opportunity>(filterQueryOption.Context.Model, mappers, framework);
                if (filters != null)
                {
                    opportunityFilter.Add(filters.AppendCustomCriteria(framework));
                }
            }
            
            var              domainOpportunities = framework.Opportunities.GetOpportunities(sortCriteria, opportunityFilter.ToArray());
            // StagesCount for every row is read from the first opportunity's process. An empty or
            // null list gives 0.
            var              stageCount          = domainOpportunities != null && domainOpportunities.Count() > 0 ? domainOpportunities[0].Stage.Process.Stages.Count() : 0;
            // GetRangeImpl selects the requested page from the framework list, and each entry is
            // mapped with its related companies, contacts and groups. If options exist, ApplyTo
            // then runs again over the mapped page, limited to filter, orderby, top and skip.
            IQueryable<Opportunity> modelOpportunities  = CollectionExtension.GetRangeImpl<IData>(domainOpportunities, options, pagination).Cast<Opportunities.Opportunity>().Select(o => MapOpportunity(o, stageCount, true, mappers)).AsQueryable();
            return options?.ApplyTo(modelOpportunities, AllowedQueryOptions.Filter | AllowedQueryOptions.OrderBy | AllowedQueryOptions.Top | AllowedQueryOptions.Skip) ?? modelOpportunities;
        }

        public Opportunity GetById(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            Opportunities.Opportunity opportunity = GetOpportunity(id, framework);
            if (opportunity == null)
            {
                return null;
            }

            return MapOpportunity(opportunity, opportunity.Stage.Process.Stages.Count(), true, mappers);
        }

        public IQueryable GetByIds(Guid[] ids, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Opportunity> options, Pagination pagination)
        {
            OpportunityList domainOpportunities  = framework.Opportunities.GetOpportunities(ids);
            int       stageCount          = domainOpportunities != null && domainOpportunities.Count() > 0 ? domainOpportunities[0].Stage.Process.Stages.Count() : 0;
            IQueryable<Opportunity> modelOpportunities  = CollectionExtension.GetRangeImpl<IData>(domainOpportunities, options, pagination).Cast<Opportunities.Opportunity>().Select(o => MapOpportunity(o, stageCount, true, mappers)).AsQueryable();
            return options?.ApplyTo(modelOpportunities, AllowedQueryOptions.Top | AllowedQueryOptions.Skip) ?? modelOpportunities;
        }

        public IQueryable GetOpportunitiesByCompany(System.Guid companyId, bool includeCompanyContacts, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<models.Opportunities.Opportunity> options, models.Utilities.Pagination pagination)
        {
            var            opportunityFilter = new List<IFilterCriteria>();
            var filterQueryOption    = options?.Filter;
            SortCriteria[] sortCriteria             = ODataBinder.BindOrderBy<Opportunity>(options?.OrderBy, mappers, framework);

            // Without an $orderby, company listings sort by opportunity name in ascending order.
            if (sortCriteria == null)
            {
                sortCriteria = new[] {new SortCriteria(framework.Opportunities.GetMutableEntityFieldDescriptor("TBL_OPPORTUNITY.NAME", true), ListSortDirection.Ascending)};
            }

            // Unlike GetAll, a filter that cannot be bound to framework criteria is rejected with
            // an ArgumentException rather than dropped.
            if (filterQueryOption != null)
            {
                IFilterCriteria filters = filterQueryOption.FilterClause.Expression.Bind<Opportunity>(filterQueryOption.Context.Model, mappers, framework);
                if (filters != null)
                {
                    opportunityFilter.Add(filters.AppendCustomCriteria(framework));
                }
                else
                {
                    throw new ArgumentException("Unable to process filter");
                }
            }

            if (sortCriteria == null)
            {
                sortCriteria = new SortCriteria[0];
            }

            var              domainOpportunities = framework.Opportunities.GetOpportunitiesByCompany(companyId, includeCompanyContacts, sortCriteria, opportunityFilter.ToArray());

            var              stageCount          = domainOpportunities != null && domainOpportunities.Count() > 0 ? domainOpportunities[0].Stage.Process.Stages.Count() : 0;

            IQueryable<Opportunity> modelOpportunities  = CollectionExtension.GetRangeImpl<IData>(domainOpportunities, options, pagination).Cast<Opportunities.Opportunity>().Select(o => MapOpportunity(o, stageCount, true, mappers)).AsQueryable();

            return options?.ApplyTo(modelOpportunities, AllowedQueryOptions.Filter | AllowedQueryOptions.OrderBy | AllowedQueryOptions.Top | AllowedQueryOptions.Skip) ?? modelOpportunities;
        }

        public IQueryable GetOpportunitiesByContact(System.Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<models.Opportunities.Opportunity> options, models.Utilities.Pagination pagination)
        {
            var            opportunityFilter = new List<IFilterCriteria>();
            var filterQueryOption    = options?.Filter;
            SortCriteria[] sortCriteria             = ODataBinder.BindOrderBy<Opportunity>(options?.OrderBy, mappers, framework);
            if (filterQueryOption != null)
            {
                IFilterCriteria filters = filterQueryOption.FilterClause.Expression.Bind<Opportunity>(filterQueryOption.Context.Model, mappers, framework);
                if (filters != null)
                {
                    opportunityFilter.Add(filters.AppendCustomCriteria(framework));
                }
                else
                {
                    throw new ArgumentException("Unable to process filter");
                }
            }

            var              domainOpportunities = framework.Opportunities.GetOpportunitiesByContact(contactId, sortCriteria, opportunityFilter.ToArray());
            var              stageCount          = domainOpportunities != null && domainOpportunities.Count() > 0 ? domainOpportunities[0].Stage.Process.Stages.Count() : 0;
            IQueryable<Opportunity> modelOpportunities  = CollectionExtension.GetRangeImpl<IData>(domainOpportunities, options, pagination).Cast<Opportunities.Opportunity>().Select(o => MapOpportunity(o, stageCount, true, mappers)).AsQueryable();
            return options?.ApplyTo(modelOpportunities, AllowedQueryOptions.Filter | AllowedQueryOptions.OrderBy | AllowedQueryOptions.Top | AllowedQueryOptions.Skip) ?? modelOpportunities;
        }

        public IQueryable GetOpportunitiesByGroup(System.Guid groupId, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<models.Opportunities.Opportunity> options, models.Utilities.Pagination pagination)
        {
            var            opportunityFilter = new List<IFilterCriteria>();
            var filterQueryOption    = options?.Filter;
            SortCriteria[] sortCriteria             = ODataBinder.BindOrderBy<Opportunity>(options?.OrderBy, mappers, framework);
            if (filterQueryOption != null)
            {
                IFilterCriteria filters = filterQueryOption.FilterClause.Expression.Bind<Opportunity>(filterQueryOption.Context.Model, mappers, framework);
                if (filters != null)
                {
                    opportunityFilter.Add(filters.AppendCustomCriteria(framework));
                }
                else
                {
                    throw new ArgumentException("Unable to process filter");
                }
            }

            var              domainOpportunities = framework.Opportunities.GetOpportunitiesByGroup(groupId, sortCriteria, opportunityFilter.ToArray());
            var              stageCount          = domainOpportunities != null && domainOpportunities.Count() > 0 ? domainOpportunities[0].Stage.Process.Stages.Count() : 0;
            IQueryable<Opportunity> modelOpportunities  = CollectionExtension.GetRangeImpl<IData>(domainOpportunities, options, pagination).Cast<Opportunities.Opportunity>().Select(o => MapOpportunity(o, stageCount, true, mappers)).AsQueryable();
            return options?.ApplyTo(modelOpportunities, AllowedQueryOptions.Filter | AllowedQueryOptions.OrderBy | AllowedQueryOptions.Top | AllowedQueryOptions.Skip) ?? modelOpportunities;
        }

        /// <summary>
        /// Returns the first match, or null when the list is null or empty.
        /// </summary>
        private static Opportunities.Opportunity GetOpportunity(Guid id, ActFramework framework)
        {
            OpportunityList domainOpportunities = framework.Opportunities.GetOpportunities(new[] {id});
            if (domainOpportunities == null || domainOpportunities.Count <= 0)
            {
                return null;
            }

            return domainOpportunities[0];
        }

        public models.Contacts.AccessLevel GetOpportunityAccessLevel(System.Guid opportunityId, ActFramework framework)
        {
            // Looks up by ID with the first argument null. The result is cast with `as`, so any
            // non-opportunity or missing entry gives null and the method returns null.
            Opportunities.Opportunity opportunity = (framework.Opportunities.GetOpportunitiesByID(null, opportunityId)).FirstOrDefault() as Opportunities.Opportunity;
            if (opportunity != null)
            {
                var       insightItemPublic = opportunity.AccessType == AccessType.AllUsers ? 1 : 0;
                var       limitedAccess     = opportunity.IsLimitedAccess();
                // Precedence is: AllUsers access is Public, otherwise limited access is
                // Restricted, and anything else is Private. Only user and team accessors are
                // reported.
                models.Contacts.AccessTypes accessType        = insightItemPublic == 1 ? models.Contacts.AccessTypes.Public : limitedAccess ? models.Contacts.AccessTypes.Restricted : models.Contacts.AccessTypes.Private;
                var               accessors         = framework.Opportunities.GetAccessors(opportunity).Where(a => a.AccessorType == AccessorType.User || a.AccessorType == AccessorType.Team).ToList();
                return new models.Contacts.AccessLevel
                       {
                               Type      = accessType,
                               Accessors = this.accessorServices.MapToModel(accessors).ToList()
                       };
            }
            return null;
        }

        public Process GetProcess(Guid processId, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var     domainProcess = framework.StageManager.GetProcess(processId);
            if (domainProcess == null)
            {
                return null;
            }
            Process modelProcess = mappers[typeof(Process)]
                                   .MapFromWithoutCustomFields<Process, FrameworkEntity<Opportunities.Process>, Opportunities.Process>(new FrameworkEntity<Opportunities.Process>(domainProcess));
            modelProcess.StagesCount = domainProcess.Stages.Count();

            foreach (Opportunities.Stage domainStage in domainProcess.Stages)
            {
                modelProcess.Stages.Add(mappers[typeof(Stage)]
                                        .MapFromWithoutCustomFields<Stage, FrameworkEntity<Opportunities.Stage>, Opportunities.Stage>(new FrameworkEntity<Opportunities.Stage>(domainStage)));
            }
            return modelProcess;
        }

        public IQueryable GetProcesses(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Process> options)
        {
            // The mapping is deferred and runs each time the returned query is enumerated.
            var processes = framework.StageManager.Processes.Select(p =>
                                                                     {
                                                                         Process processModel = mappers[typeof(Process)]
                                                                                                .MapFromWithoutCustomFields<Process, FrameworkEntity<Opportunities.Process>, Opportunities.Process>(new FrameworkEntity<Opportunities.Process>(p));
                                                                         processModel.StagesCount = p.Stages.Count();

                                                                         foreach (Opportunities.Stage domainStage in p.Stages)
                                                                         {
                                                                             processModel.Stages.Add(mappers[typeof(Stage)]
                                                                                                     .MapFromWithoutCustomFields<Stage, FrameworkEntity<Opportunities.Stage>, Opportunities.Stage>(new FrameworkEntity<Opportunities.Stage>(domainStage)));
                                                                         }
                                                                         return processModel;
                                                                     });
            if (options != null)
            {
                return options.ApplyTo(processes.AsQueryable());
            }
            else
            {
                return processes.AsQueryable();
            }
        }

        public models.Opportunities.OpportunityProduct GetProduct(Guid id, Guid productId, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            if (GetOpportunity(id, framework) != null)
            {
                Opportunities.OpportunityProduct domainProduct = framework.Products.GetOpportunityProduct(productId).FirstOrDefault();
                if (domainProduct == null)
                {
                    return null;
                }

                models.Opportunities.OpportunityProduct productModel = mappers[typeof(models.Opportunities.OpportunityProduct)]
                                                                       .MapFromEntity<models.Opportunities.OpportunityProduct, FrameworkMutableEntity<Opportunities.OpportunityProduct>, Opportunities.OpportunityProduct>(new FrameworkMutableEntity<Opportunities.OpportunityProduct>(domainProduct));
                // OpportunityID is taken from the route ID. The product itself is looked up by
                // productId alone.
                productModel.OpportunityID = id;
                productModel.ProductID = domainProduct.ProductID;
                return productModel;
            }
            return null;
        }

        public Stage GetStage(Guid stageId, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            Opportunities.Stage stage = framework.StageManager.GetStage(stageId);
            if (stage == null)
            {
                return null;
            }
            Stage stageModel = mappers[typeof(Stage)].MapFromWithoutCustomFields<Stage, FrameworkEntity<Opportunities.Stage>, Opportunities.Stage>(new FrameworkEntity<Opportunities.Stage>(stage));
            if (stageModel != null && stage.Process != null)
            {
                Process processModel = mappers[typeof(models.Opportunities.Process)].MapFromWithoutCustomFields<models.Opportunities.Process, FrameworkEntity<Opportunities.Process>,
                        Opportunities.Process>(new FrameworkEntity<Opportunities.Process>(stage.Process));
                processModel.StagesCount = stage.Process.Stages.Count();
                stageModel.Process       = processModel;
                // The embedded process carries only StagesCount. Its stage list is cleared so the
                // stage does not embed its siblings.
                stageModel.Process.Stages = null;
            }
            return stageModel;
        }

        public IQueryable GetStages(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Stage> options)
        {
            var       stages     = new List<Stage>();
            // The parameterless GetStages overload is looked up by reflection. If it is not found,
            // an empty list is returned instead of an error.
            MethodInfo methodInfo = typeof(StageManager).GetMethod("GetStages", new Type[0]);
            if (methodInfo == null)
            {
                return stages.AsQueryable();
            }
            Opportunities.Stage[] domainStages = methodInfo.Invoke(framework.StageManager, new object[0]) as Opportunities.Stage[];
            if (domainStages != null)
            {
                foreach (Opportunities.Stage stage in domainStages)
                {
                    Stage stageModel = mappers[typeof(Stage)]
                                       .MapFromWithoutCustomFields<Stage, FrameworkEntity<Opportunities.Stage>, Opportunities.Stage>(new FrameworkEntity<Opportunities.Stage>(stage));
                    Process processModel = mappers[typeof(Process)]
                                           .MapFromWithoutCustomFields<Process, FrameworkEntity<Opportunities.Process>, Opportunities.Process>(new FrameworkEntity<Opportunities.Process>(stage.Process));
                    processModel.StagesCount = stage.Process.Stages.Count();
                    stageModel.Process       = processModel;
                    stageModel.Process.Stages = null;
                    stages.Add(stageModel);
                }
            }
            if (options != null)
            {
                return options.ApplyTo(stages.AsQueryable());
            }
            else
            {
                return stages.AsQueryable();
            }
        }

        public IQueryable GetStages(Guid processId, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Stage> options)
        {
            var       stages = new List<Stage>();
            Opportunities.Process domainProcess = framework.StageManager.GetProcess(processId);
            if (domainProcess == null)
            {
                return stages.AsQueryable();
            }
            foreach (Opportunities.Stage stage in domainProcess.Stages)
            {
                Stage stageModel = mappers[typeof(Stage)]
                                   .MapFromWithoutCustomFields<Stage, FrameworkEntity<Opportunities.Stage>, Opportunities.Stage>(new FrameworkEntity<Opportunities.Stage>(stage));
                Process processModel = mappers[typeof(Process)]
                                       .MapFromWithoutCustomFields<Process, FrameworkEntity<Opportunities.Process>, Opportunities.Process>(new FrameworkEntity<Opportunities.Process>(stage.Process));
                processModel.StagesCount = stage.Process.Stages.Count();
                stageModel.Process       = processModel;
                stageModel.Process.Stages = null;
                stages.Add(stageModel);
            }
            if (options != null)
            {
                return options.ApplyTo(stages.AsQueryable());
            }
            else
            {
                return stages.AsQueryable();
            }
        }

        /// <summary>
        /// Shared by AddProduct (always a full mapping on a newly created entity) and UpdateProduct
        /// (partial allowed). The domain product is saved here.
        /// </summary>
        private static models.Opportunities.OpportunityProduct ManuallyMapModelToDomain(Opportunities.Opportunity                          opportunity,
                                                                                        models.Opportunities.OpportunityProduct            product, Opportunities.OpportunityProduct domainProduct,
                                                                                        bool                                               partial, ActFramework framework,
                                                                                        Mapper                                             mapper)
        {
            var                                    domainProductMutableEntity = new FrameworkMutableEntity<Opportunities.OpportunityProduct>(domainProduct);
            mapper.MapToEntity(product, domainProductMutableEntity, partial);

            // An empty ProductID in the model means "no catalog product". In that case any
            // existing link on the domain product is cleared, except on a partial update, where an
            // absent ProductID keeps the link. A non-empty ProductID replaces the link.
            bool productIdChanged = product.ProductID != Guid.Empty;

            if (productIdChanged)
            {
                domainProduct.ProductID = product.ProductID;
            }
            else if (!partial && domainProduct.ProductID != Guid.Empty)
            {
                framework.Products.ClearOpportunityProductRelation(domainProduct);
            }

            // This links the product to exactly this opportunity. HasOpportunitiesChanged is set
            // together with the list so that Update persists the link.
            domainProduct.CustomSubEntityFields.Opportunities            = framework.Opportunities.GetOpportunityAsOpportunityList(opportunity);
            domainProduct.CustomSubEntityFields.HasOpportunitiesChanged = true;
            // Total is always recomputed from the stored values, for example a DiscountPrice of
            // 12.50 with a Quantity of 4 gives a Total of 50.00. Any Total sent in the request is
            // overwritten.
            domainProduct.Total = domainProduct.DiscountPrice * domainProduct.Quantity;
            domainProduct.Update();

            // The model is rebuilt from the saved entity, so the caller gets persisted values
            // rather than the request's values.
            product               = mapper.MapFromEntity<models.Opportunities.OpportunityProduct, FrameworkMutableEntity<Opportunities.OpportunityProduct>, Opportunities.OpportunityProduct>(
                                                                                                                                                                             new
                                                                                                                                                                                     FrameworkMutableEntity
                                                                                                                                                                                     <Opportunities.OpportunityProduct>
                                                                                                                                                                                 (domainProduct));
            product.OpportunityID = opportunity.ID;
            if (!productIdChanged && !partial)
            {
                product.ProductID = Guid.Empty;
                //hack to remove the product id
            }
            return product;
        }

        protected models.Opportunities.Opportunity MapCollectionEntities(Opportunities.Opportunity domainOpportunity, models.Opportunities.Opportunity opportunity, IDictionary<Type, Mapper> mappers)
        {
            List<act.web.api.models.Companies.EmbeddedCompany> companies = domainOpportunity
                                                                           .GetCompanies().Cast<Act.Framework.Companies.Company>().Select(
                                                                                                                                      c =>
                                                                                                                                              mappers[typeof(act.web.api.models.Companies.EmbeddedCompany)]
                                                                                                                                                  .MapFromWithoutCustomFields<act.web.api.models.Companies.
                                                                                                                                                                  EmbeddedCompany, FrameworkEntity<Act.Framework.Companies.Company>,
                                                                                                                                                          Act.Framework.Companies.Company>(new FrameworkEntity<Act.Framework.Companies.Company>(c))).ToList();
            opportunity.Companies = companies;

            List<act.web.api.models.Contacts.EmbeddedContact> contacts = domainOpportunity
                                                                         .GetContacts().Cast<Act.Framework.Contacts.Contact>().Select(
                                                                                                                                  c =>
                                                                                                                                          mappers[typeof(act.web.api.models.Contacts.EmbeddedContact)]
                                                                                                                                              .MapFromWithoutCustomFields<act.web.api.models.Contacts.EmbeddedContact,
                                                                                                                                                              FrameworkEntity
                                                                                                                                                              <Act.Framework.Contacts.Contact>,
                                                                                                                                                              Act.Framework.Contacts.Contact>(new FrameworkEntity<Act.Framework.Contacts.Contact>(c))).ToList();
            opportunity.Contacts = contacts;

            List<act.web.api.models.Groups.EmbeddedGroup> groups = domainOpportunity
                                                                   .GetGroups().Cast<Group>().Select(g => mappers[typeof(act.web.api.models.Groups.EmbeddedGroup)]
                                                                                                         .MapFromWithoutCustomFields<act.web.api.models.Groups.EmbeddedGroup,
                                                                                                                 FrameworkEntity<Group>, Group>(new FrameworkEntity<Group>(g))).ToList();
            opportunity.Groups = groups;
            return opportunity;
        }

        /// <summary>
        /// Applies the fields the generic mapper does not handle: record manager, close dates,
        /// stage, probability/status rules and the company/contact/group links. The caller saves
        /// the entity afterwards. An unknown RecordManager is ignored without error.
        /// </summary>
        private void MapComplexProperties(ref Opportunities.Opportunity domainOpportunity, models.Opportunities.Opportunity opportunity, bool partial, ActFramework framework)
        {
            var modelStateErrors   = new ModelStateDictionary();

            if (opportunity.RecordManager != null)
            {
                User mutableEntity = framework.Users.GetUser(opportunity.RecordManager);
                if (mutableEntity != null)
                {
                   domainOpportunity.SetRecordManager(mutableEntity);
                }
            }
            
            // EstimatedCloseDate is required on a full update, and on a partial update only when
            // the request marks it as changed. The error is collected here and thrown only after
            // all other mapping and the relation update below have been applied to the entity.
            if (!partial || opportunity.ChangedProperties.Intersect(new[] {nameof(Opportunity.EstimatedCloseDate)}).Any())
            {
                if (!opportunity.EstimatedCloseDate.HasValue)
                {
                    modelStateErrors.AddModelError($"{nameof(opportunity)}.{nameof(opportunity.EstimatedCloseDate)}", $"The {nameof(opportunity.EstimatedCloseDate)} field is required.");
                }
            }

            // An ActualCloseDate still at DateTime.MinValue, or earlier than the estimated close
            // date, is replaced by DateTime.MaxValue. The Won and Lost branches further down then
            // overwrite it with the current UTC time, so this value only survives for
            // opportunities that are still open.
            if (domainOpportunity.ActualCloseDate == DateTime.MinValue || domainOpportunity.ActualCloseDate < domainOpportunity.EstimatedCloseDate)
            {
                domainOpportunity.ActualCloseDate = DateTime.MaxValue;
            }

            // The stage must be assigned before the status switch below, because its default
            // branch falls back to domainOpportunity.Stage.Probability. A non-empty Stage.ID is
            // resolved by ID. An empty one is resolved by name, taking the first stage with that
            // name, and Guid.Empty if none matches. With Guid.Empty no process yields a stage, so
            // the current stage is kept.
            if (opportunity.Stage != null)
            {
                Guid stageId = opportunity.Stage.ID != Guid.Empty ? framework.StageManager.GetStage(opportunity.Stage.ID)?.ID ?? Guid.Empty : framework.StageManager.GetStages(opportunity.Stage.Name).FirstOrDefault()?.ID ?? Guid.Empty;
                if (opportunity.Stage.ID != Guid.Empty && stageId == Guid.Empty)
                {
                    modelStateErrors.AddModelError($"{nameof(opportunity)}.{nameof(opportunity.Stage)}", $"The {nameof(opportunity.Stage)} was not found.");
                }
                foreach (Opportunities.Process process in framework.StageManager.Processes)
                {
                    Opportunities.Stage stage;
                    if ((stage = process.GetStage(stageId)) == null)
                    {
                        continue;
                    }
                    else
                    {
                        domainOpportunity.Stage = stage;
                        // A null or zero probability in the request leaves the domain probability
                        // unchanged. Only a non-zero value replaces it.
                        if (opportunity.Probability == null)
                        {
                            break;
                        }

                        if (opportunity.Probability.Value == 0)
                        {
                            break;
                        }

                        domainOpportunity.Probability = opportunity.Probability.Value;
                        break;
                    }
                }
            }

            // This runs on a full update, or on a partial one that names Status or Probability.
            // Won forces probability 100 and Lost forces 0, both stamping ActualCloseDate with
            // DateTime.UtcNow. Any other status keeps its probability unless it is 0, in which
            // case it takes the stage's probability. For example, a stage at 25 turns an open
            // opportunity with probability 0 into 25.
            if (!partial || opportunity.ChangedProperties.Contains(nameof(Opportunity.Status)) || opportunity.ChangedProperties.Contains(nameof(Opportunity.Probability)))
            {
                switch (domainOpportunity.Status)
                {
                    case OpportunityStatus.Won:
                        domainOpportunity.Probability     = 100;
                        domainOpportunity.ActualCloseDate = DateTime.UtcNow;
                        break;
                    case OpportunityStatus.Lost:
                        domainOpportunity.Probability     = 0;
                        domainOpportunity.ActualCloseDate = DateTime.UtcNow;
                        break;
                    default:
                        if (domainOpportunity.Probability == 0)
                        {
                            domainOpportunity.Probability = domainOpportunity.Stage.Probability;
                        }

                        if (domainOpportunity.ActualCloseDate == DateTime.MinValue)
                        {
                            domainOpportunity.ActualCloseDate = DateTime.MaxValue;
                        }
                        break;
                }
            }

            UpdateRelation(domainOpportunity, opportunity, partial);

            // Validation errors surface as a ModelStateException carrying the ModelState. This
            // happens after the domain entity has already been modified, but before the caller
            // reaches its Update call in UpdateOpportunity.
            if (modelStateErrors.Count > 0)
            {
                throw new ModelStateException("Model validation exceptions") {ModelState = modelStateErrors};
            }
        }

        /// <summary>
        /// StagesCount comes from the caller, not from this opportunity's process. When
        /// hasRelatedEntities is true, companies, contacts and groups are embedded and
        /// RelatedEntitiesResolver is set.
        /// </summary>
        public Opportunity MapOpportunity(Opportunities.Opportunity domainOpportunity, int stageCount, bool hasRelatedEntities, IDictionary<Type, Mapper> mappers)
        {
            Stage stageModel    = mappers[typeof(Stage)]
                                  .MapFromWithoutCustomFields<Stage, FrameworkEntity<Opportunities.Stage>, Opportunities.Stage>(new FrameworkEntity<Opportunities.Stage>(domainOpportunity.Stage));
            stageModel.Process = mappers[typeof(models.Opportunities.Process)].MapFromWithoutCustomFields<models.Opportunities.Process, FrameworkEntity<Opportunities.Process>, Opportunities.Process>(new FrameworkEntity<Opportunities.Process>(domainOpportunity.Stage.Process));
            stageModel.Process.StagesCount = stageCount;
            Opportunity modelOpportunity                                                                   = mappers[typeof(Opportunity)]
                                                                          .MapFromEntity<Opportunity, FrameworkMutableEntity<Opportunities.Opportunity>, Opportunities.Opportunity>(new FrameworkMutableEntity<Opportunities.Opportunity>(domainOpportunity));
            modelOpportunity.Stage = stageModel;
            if (hasRelatedEntities)
            {
                MapCollectionEntities(domainOpportunity, modelOpportunity, mappers);
                modelOpportunity.RelatedEntitiesResolver = true;
            }
            return modelOpportunity;
        }

        /// <summary>
        /// Maps null to an empty array so the framework update calls never receive null.
        /// </summary>
        private static Guid[] NoNullsAllowed(Guid[] col)
        {
            if (col == null)
            {
                return new Guid[0];
            }
            return col;
        }

        /// <summary>
        /// Returns false when the opportunity is missing or the ID list is null or empty. Otherwise
        /// the removal is attempted and true is returned.
        /// </summary>
        public bool RemoveCompanies(Guid id, Guid[] companies, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return UpdateRelation(id, models.Opportunities.RelationType.Company, null, companies, framework, mappers) != null;
        }
        
        public bool RemoveContacts(Guid id, Guid[] contacts, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return UpdateRelation(id, models.Opportunities.RelationType.Contact, null, contacts, framework, mappers) != null;
        }

        public bool RemoveGroups(Guid id, Guid[] groups, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return UpdateRelation(id, models.Opportunities.RelationType.Group, null, groups, framework, mappers) != null;
        }
        
        public bool RemoveProducts(Guid id, Guid[] products, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return UpdateRelation(id, models.Opportunities.RelationType.Product, null, products, framework, mappers) != null;
        }
        
        public models.Contacts.AccessLevel SetAccessors(System.Guid opportunityId, models.Contacts.AccessLevel accessLevel, ActFramework framework)
        {
            Opportunities.Opportunity opportunity = (framework.Opportunities.GetOpportunitiesByID(null, opportunityId)).FirstOrDefault() as Opportunities.Opportunity;
            if (opportunity != null)
            {
                // Restricted is stored as LimitedAccess. The access type is saved first and the
                // accessor list after, each followed by Update. Each requested ID maps to its
                // first user or team accessor.
                if (accessLevel.Type == models.Contacts.AccessTypes.Restricted)
                {
                    opportunity.AccessType = AccessType.LimitedAccess;
                    opportunity.Update();
                    Accessor[] accessors = accessLevel.Accessors.Select(accessor => framework.Opportunities.GetAccessors(accessor.Id).FirstOrDefault(a => a.AccessorType == AccessorType.User || a.AccessorType == AccessorType.Team)).ToArray();
                    framework.Opportunities.SetAccessors(opportunity, accessors);
                    opportunity.Update();
                }
                else
                {
                    // Public is stored as AllUsers, which is what GetOpportunityAccessLevel reads
                    // as public. Other types are converted by member name. Enum.Parse throws if the
                    // domain enum lacks the name. Any type but LimitedAccess gets a fixed accessor
                    // set: the admin team, the all-users team and the admin user, so that the
                    // earlier restricted list no longer limits it.
                    opportunity.AccessType = accessLevel.Type == models.Contacts.AccessTypes.Public ? AccessType.AllUsers : (AccessType) Enum.Parse(typeof(AccessType), accessLevel.Type.ToString());
                    if (opportunity.AccessType != AccessType.LimitedAccess)
                    {
                        Accessor[] accessors = new[] {framework.Opportunities.GetAccessorAdminTeam(), framework.Opportunities.GetAccessorAllUsersTeam(), framework.Opportunities.GetAccessorAdminUser()};
                        framework.Opportunities.SetAccessors(opportunity, accessors);
                    }
                    opportunity.Update();
                }
            }
            // The access level is re-read after saving, and it is null when the opportunity does
            // not exist.
            return GetOpportunityAccessLevel(opportunityId, framework);
        }

        /// <summary>
        /// When added is empty but removed is not, the helper returns true, and the as-cast turns
        /// that into null.
        /// </summary>
        public IEnumerable<act.web.api.models.Companies.Company> UpdateCompanies(Guid                               id,      Guid[] added, Guid[] removed, ActFramework framework,
                                                                                 IDictionary<Type, Mapper> mappers)
        {
            return UpdateRelation(id, models.Opportunities.RelationType.Company, added, removed, framework, mappers) as IEnumerable<act.web.api.models.Companies.Company>;
        }

        public IEnumerable<act.web.api.models.Contacts.EmbeddedContact> UpdateContacts(Guid                               id,      Guid[] added, Guid[] removed, ActFramework framework,
                                                                                       IDictionary<Type, Mapper> mappers)
        {
            return UpdateRelation(id, models.Opportunities.RelationType.Contact, added, removed, framework, mappers) as IEnumerable<act.web.api.models.Contacts.EmbeddedContact>;
        }

        public IEnumerable<act.web.api.models.Groups.Group> UpdateGroups(Guid                               id,      Guid[] added, Guid[] removed, ActFramework framework,
                                                                         IDictionary<Type, Mapper> mappers)
        {
            return UpdateRelation(id, models.Opportunities.RelationType.Group, added, removed, framework, mappers) as IEnumerable<act.web.api.models.Groups.Group>;
        }

        public Process UpdateProcess(Guid id, models.Opportunities.Process process, bool partial, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            Opportunities.Process domainProcess = framework.StageManager.GetProcess(id);
            if (domainProcess != null)
            {
                // For a partial update, Name, Description and Status not listed as changed are
                // taken from the stored process, so the unconditional assignments below keep them
                // as they are.
                if (partial && !process.ChangedProperties.Contains(nameof(Process.Name)))
                {
                    process.Name = domainProcess.Name;
                }
                
                if (partial && !process.ChangedProperties.Contains(nameof(Process.Description)))
                {
                    process.Description = domainProcess.Description;
                }
                
                if (partial && !process.ChangedProperties.Contains(nameof(Process.Status)))
                {
                    process.Status = (models.Opportunities.ProcessStatus) Enum.Parse(typeof(models.Opportunities.ProcessStatus), domainProcess.Status.ToString());
                }
                
                domainProcess.Name        = process.Name;
                domainProcess.Description = process.Description;
                // The model status is converted to the framework enum by member name. Enum.Parse
                // throws if the name has no counterpart.
                domainProcess.Status      = (ProcessStatus) Enum.Parse(typeof(ProcessStatus), process.Status.ToString());

                var        stagesToAdd          = new List<StageInfo>();
                var        stagesToUpdate       = new List<Opportunities.Stage>();
                var        stagesToRemove       = new List<Opportunities.Stage>();

                // Only a full update removes stages. Any stored stage whose ID is absent from the
                // request is deleted. A partial update never removes stages.
                if (!partial)
                {
                    foreach (Opportunities.Stage domainStage in domainProcess.Stages)
                    {
                        if (process.Stages.FirstOrDefault(s => s.ID == domainStage.ID) == null)
                        {
                            stagesToRemove.Add(domainStage);
                        }
                    }
                }

                // Request stages are matched to stored stages by ID. A match is mapped onto the
                // stored stage and sent as an update. A stage with an unknown or empty ID is added
                // as new, with a missing Probability or Number defaulting to 0.
                foreach (Stage stage in process.Stages)
                {
                    Opportunities.Stage domainStage = domainProcess.Stages.FirstOrDefault(s => s.ID == stage.ID);
                    if (domainStage != null)
                    {
                        mappers[typeof(Stage)].MapToWithoutCustomFields(stage, new FrameworkEntity<Opportunities.Stage>(domainStage), partial);
                        stagesToUpdate.Add(domainStage);
                    }
                    else
                    {
                        stagesToAdd.Add(new StageInfo
                                        {
                                                Name        = stage.Name,
                                                Description = stage.Description,
                                                Probability = stage.Probability ?? 0,
                                                Ordinal     = stage.Number ?? 0
                                        });
                    }
                }
                framework.StageManager.UpdateProcess(domainProcess, domainProcess.Name, domainProcess.Description, domainProcess.Status, stagesToAdd.ToArray(),
                                                     stagesToUpdate.ToArray(), stagesToRemove.ToArray());
                return GetProcess(id, framework, mappers);
            }
            return null;
        }

        public Opportunity UpdateOpportunity(Opportunity opportunity, bool partial, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            Mapper model    = mappers[typeof(Opportunity)];
            Opportunities.Opportunity itemInDb = GetOpportunity(opportunity.ID, framework);
            if (itemInDb == null)
            {
                return null;
            }
            // Plain fields are mapped first, so MapComplexProperties sees the merged Status and
            // Probability. The entity is saved afterwards and then re-read for the response.
            model.MapToEntity(opportunity, new FrameworkEntity<Opportunities.Opportunity>(itemInDb), partial);
            MapComplexProperties(ref itemInDb, opportunity, partial, framework);
            itemInDb.Update();
            return GetById(opportunity.ID, framework, mappers);
        }

        public models.Opportunities.OpportunityProduct UpdateProduct(Guid id, models.Opportunities.OpportunityProduct product, bool partial, ActFramework framework,
                                                                     IDictionary<Type, Mapper> mappers)
        {
            var opportunity = GetOpportunity(id, framework);
            if (opportunity != null)
            {
                Opportunities.OpportunityProduct domainProduct = framework.Products.GetOpportunityProduct(product.ID).FirstOrDefault();
                if (domainProduct == null)
                {
                    return null;
                }

                product = ManuallyMapModelToDomain(opportunity, product, domainProduct, partial, framework, mappers[typeof(models.Opportunities.OpportunityProduct)]);
                return product;
            }
            return null;
        }

        /// <summary>
        /// Returns null when the opportunity does not exist or both lists are null or empty.
        /// Otherwise null lists are replaced by empty arrays before the per-type update runs.
        /// </summary>
        private static object UpdateRelation(Guid id, models.Opportunities.RelationType type, Guid[] added, Guid[] removed, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            object       result = null;
            Opportunities.Opportunity opportunity = GetOpportunity(id, framework);
            if (opportunity != null)
            {
                if ((added != null && added.Length > 0) || (removed != null && removed.Length > 0))
                {
                    result = UpdateRelation(opportunity, type, NoNullsAllowed(added), NoNullsAllowed(removed), framework, mappers);
                }
            }
            return result;
        }

        /// <summary>
        /// On a full update, each list in the request replaces the current links, and a null list
        /// counts as empty, so it removes every link of that kind. A partial update touches only
        /// the lists named in ChangedProperties. The diff is a set difference: current {A,B} with
        /// requested {B,C} adds C and removes A, and duplicate IDs collapse.
        /// </summary>
        private static void UpdateRelation(Opportunities.Opportunity domainOpportunity, models.Opportunities.Opportunity opportunity, bool partial)
        {
            if (!partial || opportunity.ChangedProperties.Contains(nameof(Opportunity.Companies)))
            {
                List<act.web.api.models.Companies.EmbeddedCompany> companies      = opportunity.Companies ?? new List<act.web.api.models.Companies.EmbeddedCompany>();
                var                                                 currentItems      = domainOpportunity.GetCompanies().Select(c => c.ID).ToArray();
                var                                                 updatedItems      = companies.Select(c => c.ID).ToArray();
                var                                                 companiesToAdd    = updatedItems.Except(currentItems).ToArray();
                var                                                 companiesToRemove = currentItems.Except(updatedItems).ToArray();
                domainOpportunity.UpdateCompanies(companiesToAdd, companiesToRemove);
            }

            if (!partial || opportunity.ChangedProperties.Contains(nameof(Opportunity.Contacts)))
            {
                List<act.web.api.models.Contacts.EmbeddedContact> contacts      = opportunity.Contacts ?? new List<act.web.api.models.Contacts.EmbeddedContact>();
                var                                                currentItems = domainOpportunity.GetContacts().Select(c => c.ID).ToArray();
                var                                                updatedItems = contacts.Select(c => c.ID).ToArray();
                var contactsToAdd    = updatedItems.Except(currentItems).ToArray();
                var contactsToRemove = currentItems.Except(updatedItems).ToArray();
                domainOpportunity.UpdateContacts(contactsToAdd, contactsToRemove);
            }

            if (!partial || opportunity.ChangedProperties.Contains(nameof(Opportunity.Groups)))
            {
                List<act.web.api.models.Groups.EmbeddedGroup> groups = opportunity.Groups ?? new List<act.web.api.models.Groups.EmbeddedGroup>();

                Guid[] currentItems = domainOpportunity.GetGroups().Select(g => g.ID).ToArray();
                Guid[] updatedItems = groups.Select(g => g.ID).ToArray();

                Guid[] groupsToAdd    = updatedItems.Except(currentItems).ToArray();
                Guid[] groupsToRemove = currentItems.Except(updatedItems).ToArray();

                domainOpportunity.UpdateGroups(groupsToAdd, groupsToRemove);
            }
        }

        /// <summary>
        /// The result is a list of the newly added items when added is non-empty, true when only
        /// removals were made, and null otherwise. Callers tell these cases apart with `as` or a
        /// null check.
        /// </summary>
        private static object UpdateRelation(Opportunities.Opportunity opp, models.Opportunities.RelationType type, Guid[] added, Guid[] removed, ActFramework framework,
                                             IDictionary<Type, Mapper> mappers)
        {
            switch (type)
            {
                case models.Opportunities.RelationType.Company:
                    opp.UpdateCompanies(added, removed);
                    if (added != null && added.Length > 0)
                    {
                        Mapper mapModel = mappers[typeof(act.web.api.models.Companies.Company)];
                        return framework.Companies.GetCompaniesByID(null, added)
                                                  .Cast<Act.Framework.Companies.Company>()
                                                  .Select(
                                                          c => mapModel.MapFromWithoutCustomFields<act.web.api.models.Companies.Company,
                                                                  FrameworkMutableEntity<Act.Framework.Companies.Company>,
                                                                  Act.Framework.Companies.Company>(new FrameworkMutableEntity<Act.Framework.Companies.Company>(c)))
                                                  .ToList();
                    }

                    if (removed != null && removed.Length > 0)
                    {
                        return true;
                    }

                    return null;
                case models.Opportunities.RelationType.Contact:
                    opp.UpdateContacts(added, removed);
                    if (added != null && added.Length > 0)
                    {
                        Mapper mapModel = mappers[typeof(act.web.api.models.Contacts.Contact)];
                        return framework.Contacts.GetContactsByID(null, added)
                                                 .Cast<Act.Framework.Contacts.Contact>()
                                                 .Select(c => mapModel
                                                              .MapFromWithoutCustomFields<act.web.api.models.Contacts.Contact, FrameworkMutableEntity<Act.Framework.Contacts.Contact>,
                                                                      Act.Framework.Contacts.Contact>(new FrameworkMutableEntity<Act.Framework.Contacts.Contact>(c)))
                                                 .ToList();
                    }

                    if (removed != null && removed.Length > 0)
                    {
                        return true;
                    }

                    return null;
                case models.Opportunities.RelationType.Group:
                    opp.UpdateGroups(added, removed);
                    if (added != null && added.Length > 0)
                    {
                        Mapper mapModel = mappers[typeof(act.web.api.models.Groups.Group)];
                        return framework.Groups.GetGroupsByID(null, added)
                                               .Cast<Group>()
                                               .Select(c => mapModel.MapFromWithoutCustomFields<act.web.api.models.Groups.Group, FrameworkMutableEntity<Group>, Group>(
                                                                                                                                                        new FrameworkMutableEntity<Group>(c)))
                                               .ToList();
                    }

                    if (removed != null && removed.Length > 0)
                    {
                        return true;
                    }

                    return null;
                case models.Opportunities.RelationType.Product:
                    // Product IDs are resolved to opportunity product entities before the update.
                    // After NoNullsAllowed the arrays are non-null, so an empty request yields
                    // empty arrays.
                    Opportunities.OpportunityProduct[] addedProducts = added != null ? framework.Products.GetOpportunityProducts(added).ToArray() : null;
                    Opportunities.OpportunityProduct[] removedProducts = removed != null ? framework.Products.GetOpportunityProducts(removed).ToArray() : null;
                    opp.UpdateProducts(addedProducts, removedProducts);
                    if (added != null && added.Length > 0)
                    {
                        Mapper mapModel = mappers[typeof(models.Opportunities.OpportunityProduct)];
                        return framework.Products.GetOpportunityProducts(added).Select(p => mapModel
                                                                                            .MapFromEntity<models.Opportunities.OpportunityProduct,
                                                                                                    FrameworkMutableEntity<Opportunities.OpportunityProduct>, Opportunities.OpportunityProduct>(
                                                                                                                                                                                               new
                                                                                                                                                                                                       FrameworkMutableEntity
                                                                                                                                                                                                       <Opportunities.OpportunityProduct>
                                                                                                                                                                                                   (p))).ToList();
                    }

                    if (removed != null && removed.Length > 0)
                    {
                        return true;
                    }

                    return null;
                default:
                    return null;
            }
        }

        public Stage UpdateStage(Guid id, Stage newStage, bool partial, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            Opportunities.Stage stage = framework.StageManager.GetStage(id);
            if (stage != null)
            {
                Opportunities.Process process = stage.Process;
                // For a partial update, fields not listed as changed are copied from the stored
                // stage. A new stage object carrying the same ID is then sent as the single
                // update. A null Number or Probability becomes 0.
                if (partial && !newStage.ChangedProperties.Contains(nameof(Stage.Number)))
                {
                   newStage.Number = stage.Number;
                }
                
                if (partial && !newStage.ChangedProperties.Contains(nameof(Stage.Name)))
                {
                    newStage.Name = stage.Name;
                }
                
                if (partial && !newStage.ChangedProperties.Contains(nameof(Stage.Description)))
                {
                    newStage.Description = stage.Description;
                }
                
                if (partial && !newStage.ChangedProperties.Contains(nameof(Stage.Probability)))
                {
                    newStage.Probability = stage.Probability;
                }
                
                Opportunities.Stage[] stagesToUpdate        = {new Opportunities.Stage(id, newStage.Number ?? 0, newStage.Name, newStage.Description, newStage.Probability ?? 0, process)};
                framework.StageManager.UpdateProcess(process, process.Name, process.Description, process.Status, Array.Empty<StageInfo>(), stagesToUpdate, Array.Empty<Opportunities.Stage>());
                // The stage is re-read after the update so the returned model shows the stored
                // values.
                stage                         = framework.StageManager.GetStage(id);

                Stage stageModel    = mappers[typeof(Stage)].MapFromWithoutCustomFields<Stage, FrameworkEntity<Opportunities.Stage>, Opportunities.Stage>(new FrameworkEntity<Opportunities.Stage>(stage));
                if (stageModel != null && stage.Process != null)
                {
                    Process processModel = mappers[typeof(Process)]
                            .MapFromWithoutCustomFields<Process, FrameworkEntity<Opportunities.Process>, Opportunities.Process>(new FrameworkEntity<Opportunities.Process>(stage.Process));
                    processModel.StagesCount = stage.Process.Stages.Count();
                    stageModel.Process       = processModel;
                }

                return stageModel;
            }
            return null;
        }
    }
}
