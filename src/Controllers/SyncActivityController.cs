/*
 * Accepts new or changed tasks and recurring tasks over HTTP, checks only the shape of the request
 * on the request thread, reads the caller's claims, then queues the real work as a background item
 * and answers 200 at once. The queued work connects with the captured claims and fetches the
 * user's cached session to get a framework and mappers. With those, it creates any new contacts
 * and appends them to the activity's contact list, then hands the activity to the activity
 * service. The service is given a callback that publishes change events to SNS. Errors in the
 * queued work are only logged, so the HTTP caller never learns whether the save succeeded.
 */
using act.web.api.Auth;
using act.web.api.Models;
using act.web.api.models.ActivityWithContacts;
using Act.Framework;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using log4net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Web.Hosting;
using System.Web.Http;
using AwsClaims = act.web.api.Security.Claims;

namespace act.web.api.Controllers
{
    public class SyncActivityController : BaseActAPIController
    {
        private readonly Services.IActivityService Service;

        private readonly Services.IContactsService ContactsService;

        private readonly Auth.IActAuthenticator ActAuthenticator;

        private readonly Auth.IActInstanceProvider InstanceProvider;

        /// <summary>
        /// Used only by the TaskEventNotification overloads to publish events.
        /// </summary>
        protected Services.INotificationService NotificationService { get; private set; }

        public SyncActivityController(ILog logger, Services.IActivityService service, 
                                        Services.IContactsService contactsService, IActAuthenticator actAuthenticator,
                                        IActInstanceProvider instanceProvider, Services.INotificationService notificationService) : base(logger)
        {
            Service = service;
            ContactsService = contactsService;
            ActAuthenticator = actAuthenticator;
            InstanceProvider = instanceProvider;
            NotificationService = notificationService;
        }

        [System.Web.Http.Description.ApiExplorerSettings(IgnoreApi = true)]
        [System.Web.Http.Route("api/tasks-with-contacts", Name = "post:TasksWithContacts")]
        public System.Web.Http.IHttpActionResult PostTasksWithContacts(ActivityOccurrenceWithContacts task, [FromUri] DetailFormats format = DetailFormats.Detail)
        {
            // Creation takes only a task with no ID: a null or empty ID passes, while a body
            // carrying "abc" gets 400.
            if (task == null || !string.IsNullOrEmpty(task.ID))
                return BadRequest();

            var claims = GetClaims();

            // The Ok() below returns as soon as the item is queued, before contacts or the task
            // are saved.
            System.Web.Hosting.HostingEnvironment.QueueBackgroundWorkItem(async cancellationToken =>
            {
                await WrapExportWithAuthentication(async (framework, mappers) =>
                {
                    // New contacts are created first so their IDs are in task.Contacts before the
                    // task is saved; task.Contacts must therefore be non-null whenever NewContacts
                    // has items.
                    if (task.NewContacts != null && task.NewContacts.Any())
                        task.Contacts.AddRange(CreateContacts(task.NewContacts, framework, mappers));

                    // The notification method is passed as a callback so the service can publish
                    // the change events it produces.
                    Service.Create(task, null, format, framework, mappers, TaskEventNotification);
                }, claims);
                
            });

            return Ok();
        }

        [System.Web.Http.Description.ApiExplorerSettings(IgnoreApi = true)]
        [System.Web.Http.Route("api/tasks-with-contacts/{taskId}", Name = "patch:TasksWithContacts")]
        [System.Web.Http.HttpPatch()]
        public System.Web.Http.IHttpActionResult PatchTasks(string taskId, ActivityOccurrenceWithContacts task, [FromUri] DetailFormats format = DetailFormats.Detail)
        {
            // The route's taskId selects the task to update; only its presence is checked, and it
            // is not compared with task.ID.
            if (task == null || string.IsNullOrEmpty(taskId))
                return BadRequest();

            var claims = GetClaims();

            System.Web.Hosting.HostingEnvironment.QueueBackgroundWorkItem(async cancellationToken =>
            {
                await WrapExportWithAuthentication(async (framework, mappers) =>
                {
                    if (task.NewContacts != null && task.NewContacts.Any())
                        task.Contacts.AddRange(CreateContacts(task.NewContacts, framework, mappers));

                    // Contacts created above are already merged into task before the update runs.
                    Service.Update(taskId, task, null, format,
                                true, framework, mappers, TaskEventNotification);
                }, claims);
                
            });

            return Ok();
        }

        [System.Web.Http.Description.ApiExplorerSettings(IgnoreApi = true)]
        [System.Web.Http.Route("api/recurring-tasks-with-contacts", Name = "post:RecurringTaskWithContacts")]
        public System.Web.Http.IHttpActionResult PostRecurringTask(ActivitySeriesWithContacts series, [FromUri] DetailFormats format = DetailFormats.Detail)
        {
            // A series ID is a Guid, so only Guid.Empty counts as new; any other value gets 400.
            if (series == null || series.ID != Guid.Empty)
                return BadRequest();

            var claims = GetClaims();

            System.Web.Hosting.HostingEnvironment.QueueBackgroundWorkItem(async cancellationToken =>
            {
                await WrapExportWithAuthentication(async (framework, mappers) =>
                {
                    if (series.NewContacts != null && series.NewContacts.Any())
                        series.Contacts.AddRange(CreateContacts(series.NewContacts, framework, mappers));

                    Service.Create(series, null, format, framework, mappers, TaskEventNotification);
                }, claims);
            });

            return Ok();
        }

        [System.Web.Http.Description.ApiExplorerSettings(IgnoreApi = true)]
        [System.Web.Http.HttpPatch()]
        [System.Web.Http.Route("api/recurring-tasks-with-contacts/{recurringId}", Name = "patch:RecurringTaskWithContacts")]
        public System.Web.Http.IHttpActionResult PatchRecurringTasks(Guid recurringId, ActivitySeriesWithContacts series, [FromUri] DetailFormats format = DetailFormats.Detail)
        {
            // The route ID must be non-empty and equal the body's ID, e.g. route and body both
            // 3f2a… pass, while a mismatched body ID gets 400.
            if (series == null || recurringId == Guid.Empty || recurringId != series.ID)
                return BadRequest();

            var claims = GetClaims();

            System.Web.Hosting.HostingEnvironment.QueueBackgroundWorkItem(async cancellationToken =>
            {
                await WrapExportWithAuthentication(async (framework, mappers) =>
            {
                if (series.NewContacts != null && series.NewContacts.Any())
                    series.Contacts.AddRange(CreateContacts(series.NewContacts, framework, mappers));

                Service.Update(series, format, true, framework, mappers, TaskEventNotification);
            }, claims);
            });

            return Ok();
        }

        /// <summary>
        /// Connects with a bearer token using the captured claims and an empty password, then looks
        /// up the user's cached session. The cache key is the lower-cased username, so "JSmith" is
        /// found under "jsmith". With no session it logs and returns without running workItem.
        /// Exceptions thrown by workItem are logged and swallowed, so the queued item always
        /// finishes normally once the session is found.
        /// </summary>
        private async Task WrapExportWithAuthentication(Func<ActFramework, ReadOnlyDictionary<Type, Mapper>, Task> workItem, AwsClaims claims)
        {
            ActAuthenticator.Connect(AuthenticationMechanisms.BearerToken, claims.Username, "", claims.Server, claims.Database, claims.Tier, true, false);
            var instance = InstanceProvider.GetInstance(claims.Server, claims.Database);
            var session = instance.UserInstances.GetCacheItem(claims.Username.ToLower())?.Value as ActUserInstance;
            if (session == null)
            {
                log.Error("Failed to create user session.");
                return;
            }

            try
            {
                await workItem(session.Framework, session.Mappers);


            }
            catch (Exception e)
            {
                log.Error(e.Message, e);
            }
        }

        /// <summary>
        /// Creates each requested contact in turn through the contacts service and maps the stored
        /// result into an embedded contact. The ID, name and email come from the saved record,
        /// while IsInvited comes from the request. Results keep the input order, and an empty input
        /// gives an empty list. One conflicted flag is passed by ref to every create call.
        /// </summary>
        private IEnumerable<models.Activities.EmbededActivityContact> CreateContacts(List<ActivityNewEmbeddedContact> newContacts, ActFramework framework,
                ReadOnlyDictionary<Type, Mapper> mappers)
        {
            var tempContacts = new List<models.Activities.EmbededActivityContact>();
            bool conflicted = false;

            //add new contacts
            foreach (var nc in newContacts)
            {
                models.Contacts.Contact poco = ContactsService.Create(nc, ref conflicted, framework, mappers);
                tempContacts.Add(new models.Activities.EmbededActivityContact()
                {
                    ID = poco.ID,
                    DisplayName = poco.FullName,
                    EmailAddress = poco.EmailAddress,
                    IsInvited = nc.IsInvited,
                });
            }

            return tempContacts;
        }

        /// <summary>
        /// Publishes an event carrying both the new and the previous object. The last argument is
        /// built from the caller's account and database, e.g. account 42 and database Sales give
        /// "42_Sales".
        /// </summary>
        protected void TaskEventNotification<T>(T eventObj, T eventOldObj, string eventName)
        {
            var claims = GetClaims();
            //Publish to activity SNS
            this.NotificationService.PublishToSNS(
                new ActNotificationEvent<T>() { Event = eventName, Claims = claims, Object = eventObj, OldObject = eventOldObj },
                GetSourceHeader(), $"{claims.AccountId}_{claims.Database}");
        }

        /// <summary>
        /// Used when there is no previous object; default(T) is null for reference types.
        /// </summary>
        protected void TaskEventNotification<T>(T eventObj, string eventName)
        {
            this.TaskEventNotification<T>(eventObj, default(T), eventName);
        }

        /// <summary>
        /// Publishes on behalf of another user when forUserId names someone other than the caller.
        /// In that case the event carries new claims holding that user's ID with the caller's
        /// database and account ID, while the other fields are blank or DateTime.MinValue. A
        /// forUserId that is not a GUID makes Guid.Parse throw FormatException.
        /// </summary>
        protected void TaskEventNotification<T>(T eventObj, string eventName, string forUserId)
        {
            var claims = GetClaims();
            //Publish to activity SNS
            this.NotificationService.PublishToSNS(
                new ActNotificationEvent<T>()
                {
                    Event = eventName,
                    Claims = string.IsNullOrEmpty(forUserId) || forUserId == claims.ID.ToString() ? claims :
                    new AwsClaims(Guid.Parse(forUserId), string.Empty, string.Empty, claims.Database, string.Empty, string.Empty,
                                    DateTime.MinValue, string.Empty, claims.AccountId, false),
                    Object = eventObj
                },
                GetSourceHeader(), $"{claims.AccountId}_{claims.Database}");
        }
    }
}
