/*
 * Manages per-user webhook registrations stored through a WebhookContext: creating, reading,
 * updating, suspending, resuming and deleting them, and re-keying their connection token. Every
 * lookup filters on the user id, so a user only reaches their own rows. The write methods collect
 * problems in a ModelStateDictionary, replace local server names with the machine name, and
 * encrypt tokens with the shared static encryptor. Create and Update also build an OData resource
 * URL from the monitor, the trigger and the user's query through ResourceUrl and its helpers.
 * Database failures are logged and added to the same dictionary, which is thrown as a
 * ModelStateException after the context is disposed. After a successful change, each write method
 * posts to a configured cache-refresh endpoint.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web.Http.ModelBinding;
using Act.SDK.Mapping.Exceptions;
using Act.Shared.Collections;
using act.web.api.Internal.Extensions.Types;
using act.web.api.Internal.Extensions.Types.IO;
using act.web.api.models.WebHooks;
using act.web.api.Security.Providers;
using act.web.api.Webhooks.Schema;
using Microsoft.AspNet.OData.Query;
using AutoMapper;
using log4net;
using Newtonsoft.Json.Linq;

namespace act.web.api.Services {
  public class WebhooksService : IWebhooksService {

    /// <summary>
    /// Static, so every instance shares one encryptor; each constructor call replaces it with a new
    /// one built from the same key and IV arrays.
    /// </summary>
    private static AESEncryptor         encryptor;
    private readonly ILog                     log;

    /// <summary>
    /// Both arrays are static readonly and are never written here, so every encryptor gets the same
    /// bytes; the 16-byte IV length matches the AES block size.
    /// </summary>
    private static readonly byte[] _initialVector = new byte[16];
    private static readonly byte[] _key           = new byte[32];

    public WebhooksService(ILog logger) {
      encryptor = new AESEncryptor(_key, _initialVector);

      log = logger;
    }

    /// <summary>
    /// Resumes a registration by clearing Suspended and FailedAttempts. Returns null when this user
    /// has no registration with this id; otherwise it returns true only when SaveChanges reported
    /// zero rows written, and false when at least one row was written.
    /// </summary>
    public bool? Continue(Guid id, Guid userID)
    {
      bool? result;
      using (var ctx = new WebhookContext()) {
        var hook = ctx.Registrations.FirstOrDefault(r => r.Id == id && r.UserId == userID);
        if (hook == null)
        {
          result = null;
        }
        else
        {
          hook.Suspended = null;
          hook.FailedAttempts = 0;
          // byte.MaxValue is the value Suspend writes, so only that marker is cleared; a lower
          // restart count is kept as it was.
          if (hook.FailedRestarts == byte.MaxValue)
            hook.FailedRestarts = 0;

          var count = ctx.SaveChanges();
          WebHookRefreshNotification();

          result = count <= 0;
        }
      }

      return result;
    }

    /// <summary>
    /// Validation errors are collected first but thrown only after the entity is built, so
    /// ResourceUrl can still throw its own exception for bad query parameters before them.
    /// </summary>
    public RegistrationViewModel Create(Guid userID, string server, string database, string name, string url, string authority, SecureString token, WebhookRequest webhook) {
      var errors = new ModelStateDictionary();
      RegistrationViewModel registered = null;

      using (var db = new WebhookContext()) {

        if (webhook.TriggerEvent == TriggerEvents.On && webhook.Monitor != MonitorHooks.activity)
          errors.AddModelError("Unsupported event", "Alarms can only be set for activities.");

        if (webhook.Monitor == MonitorHooks.database && string.IsNullOrWhiteSpace(webhook.MonitorName))
          errors.AddModelError("Missing Custom Table", "Custom tables require the monitor name to be supplied.");

        // Local aliases become the machine name, so one server is stored under a single name and
        // the group lookup below matches across aliases.
        if (server == "." || server == "(local)" || server == "localhost")
          server = System.Environment.MachineName;

        // GroupId numbers registrations per user, server and database. DefaultIfEmpty(0) makes an
        // empty set give 0, so the first registration gets 1; with existing groups 1 and 3, the
        // next gets 4.
        var groupId = db.Registrations.Where(group => group.ServerName == server &&
                                                       group.DatabaseName == database &&
                                                       group.UserId == userID)
                               .Select(r => r.GroupId)
                               .DefaultIfEmpty(0)
                               .Max();

        var appSettings = Mapper.Map<WebhookRequest, Registration>(webhook);
        // QueryId is a 64-bit hash of the raw query string; Update recomputes it whenever it
        // rebuilds the URL.
        appSettings.QueryId         = webhook.QueryOption.Get64BitHashCode();
        appSettings.QueryOption     = webhook.QueryOption;
        appSettings.ServerName      = server;
        appSettings.DatabaseName    = database;
        appSettings.Authority       = authority;
        // Both the connection token and the callback token are encrypted with the shared encryptor
        // before they are stored on the entity.
        appSettings.Token           = encryptor.Encrypt(token).Unsecure();
        appSettings.CallbackToken   = encryptor.Encrypt(webhook.CallbackToken.Secure()).Unsecure();
        appSettings.GroupId         = groupId + 1;
        appSettings.UserId          = userID;
        appSettings.Username        = name;
        // For database monitors the custom table name is kept; every other monitor stores its enum
        // name.
        appSettings.MonitorName     = webhook.Monitor == MonitorHooks.database
                                          ? webhook.MonitorName
                                          : webhook.Monitor.ToString();
        appSettings.ResourceUrl     = ResourceUrl(webhook.Monitor, webhook.TriggerEvent, url, webhook.MonitorName, webhook.QueryOption);

        if (errors.Count > 0)
          throw new ModelStateException("Model validation exceptions") {ModelState = errors};

        try {
          // Save failures don't escape here: they are logged and added to errors, and registered
          // stays null.
          db.Registrations.Add(appSettings);
          db.SaveChanges();
          registered = Mapper.Map<Registration, RegistrationViewModel>(appSettings);
        }
        catch (DbEntityValidationException dbEx) {
          foreach (var validationErrors in dbEx.EntityValidationErrors) {
            foreach (var validationError in validationErrors.ValidationErrors) {
              log.ErrorFormat("Error trying to save EF changes - {0}", validationError.ErrorMessage);
              errors.AddModelError("DbEntityValidationException", string.Format("Error trying to save EF changes - {0}", validationError.ErrorMessage));
            }
          }
        }
        catch (DbUpdateException dbUpdate) {
          var sb = new StringBuilder();

          // The message is read two InnerException levels down; the null-conditional operators
          // give an empty detail when either level is missing.
          sb.AppendLine(string.Format("DbUpdateException error details - {0}", dbUpdate?.InnerException?.InnerException?.Message));

          foreach (var entry in dbUpdate.Entries)
            sb.AppendLine(string.Format("Entity of type {0} in state {1} could not be updated", entry.Entity.GetType().Name, entry.State));

          log.ErrorFormat(sb.ToString());
          errors.AddModelError("DbUpdateException", sb.ToString());
        }
      }

      // Thrown outside the using block, so the context is disposed first; the refresh notification
      // runs only when the save succeeded.
      if (errors.Count > 0)
        throw new ModelStateException("Model validation exceptions") {ModelState = errors};

      WebHookRefreshNotification();
      return registered;
    }

    /// <summary>
    /// Membership test used by QuerySelectBuilder to skip user fields that the defaults already
    /// add.
    /// </summary>
    private static readonly Func<string, string[], bool> FoundMatch = (item, compare) => compare.Contains(item);
    /// <summary>
    /// Fields that every payload carries, chosen by trigger. On hooks get start time and lead
    /// minutes, created and edited hooks get both timestamp fields in the monitor's naming, and
    /// every case includes id.
    /// </summary>
    private static string[] DefaultSelectQueryOption(MonitorHooks monitor, TriggerEvents trigger) {
      switch (trigger) {
        case TriggerEvents.On:
          return new[] { "startTime", "leadMinutes", "id" };
        case TriggerEvents.Created:
          return new[] { $"{FieldCreated(monitor)}",
                         $"{FieldEdited(monitor)}", 
                         "id" };
        case TriggerEvents.Edited:
          return new[] { $"{FieldCreated(monitor)}",
                         $"{FieldEdited(monitor)}", 
                         "id" };
        default:
          return new[] { "id" };
      }
    }

    /// <summary>
    /// Returns null when the user owns no such registration; otherwise it returns true only when
    /// SaveChanges reported zero rows.
    /// </summary>
    public bool? Delete(Guid id, Guid userId) {
      bool? result;
      using (var ctx = new WebhookContext()) {
        var hook = ctx.Registrations.FirstOrDefault(r => r.Id == id && r.UserId == userId);
        if (hook == null)
        {
          result = null;
        }
        else
        {
          ctx.Registrations.Remove(hook);
          result = ctx.SaveChanges() <= 0;

          WebHookRefreshNotification();
        }
      }
      return result;
    }

    /// <summary>
    /// Contact and undated records name their timestamps createDate and editDate; every other
    /// monitor uses created and edited.
    /// </summary>
    private static string FieldCreated(MonitorHooks monitor) => (monitor == MonitorHooks.contact || monitor == MonitorHooks.undated) ? "createDate" : "created";

    private static string FieldEdited(MonitorHooks monitor) => (monitor == MonitorHooks.contact || monitor == MonitorHooks.undated) ? "editDate" : "edited";

    /// <summary>
    /// Because the filter uses both the id and the user id, another user's registration is treated
    /// the same as a missing one.
    /// </summary>
    public RegistrationViewModel Get(Guid id, Guid userId)
    {
      using var ctx = new WebhookContext();
      return Mapper.Map<Registration, RegistrationViewModel>(ctx.Registrations.FirstOrDefault(r => r.Id == id && r.UserId == userId));
    }

    public IQueryable Get(Guid userId, ODataQueryOptions<RegistrationViewModel> options) {
      IQueryable<RegistrationViewModel> models;
      using (var db = new WebhookContext()) {
        // ToList loads the rows before the context is disposed; the OData options are then applied
        // to the mapped objects in memory, not translated into the database query.
        models = (from hook
                    in db.Registrations.Where(r => r.UserId == userId)
                          .ToList()
                  select Mapper.Map<Registration, RegistrationViewModel>(hook)
                 ).AsQueryable();
      }

      // A null options argument returns all of the user's registrations unfiltered, which
      // ResetToken relies on.
      return options == null ? models : options.ApplyTo(models);
    }

    /// <summary>
    /// Splits a query such as "?$select=name,id&amp;top=5" on ?, &amp;, #, | and ^ into the parts
    /// "$select=name,id" and "top=5". Each part is keyed by its bare option name plus the equals
    /// sign: "select=" maps to "$select=name,id" and "top=" maps to "$top=5", with a missing $
    /// added. Null or empty input gives an empty dictionary.
    /// </summary>
    private static Dictionary<string, string> GetODataQueryOptions(string queryOption)
    {
      var queryOptions = new Dictionary<string, string>();
      var errorOptions = new List<string>();
      if (queryOption == null)
        return queryOptions;
      var match = Regex.Match(queryOption, "([^?|^&#]+)");
      while (match.Success)
      {

        //e.g. urlInfo = $select=
        var urlInfo = Regex.Match(match.Value, @"(\$)?(?:select|expand|filter|orderby|top|skip)=");

        if (urlInfo.Success) {
          var keyName  = urlInfo.Value.Replace("$", string.Empty);
          var keyValue = match.Value.StartsWith("$") ? match.Value : $"${match.Value}";
          // A repeated option, such as two top parts, makes Dictionary.Add throw.
          queryOptions.Add(keyName,keyValue);
        } else {
          // Any part that is not one of the six options is collected, and all such parts are
          // reported together in one exception after the loop.
          errorOptions.Add(match.Value);
        }

        match = match.NextMatch();
      }

      if (errorOptions.Count > 0)
        throw new Exception($"Invalid query parameters: {string.Join(", ", errorOptions)}");

      return queryOptions;
    }

    /// <summary>
    /// Builds $select from the user's fields followed by the defaults, skipping user fields the
    /// defaults already hold. For example, user ["name","id"] with defaults
    /// ["created","edited","id"] gives "$select=name,created,edited,id". With no user fields, only
    /// the defaults follow.
    /// </summary>
    private static string QuerySelectBuilder(string[] queryOption, string[] defaults)
    {
      var result = new StringBuilder();
      result.Append("$select=");
      foreach (var s in queryOption)
      {
        if (FoundMatch.Invoke(s, defaults))
          continue;
        result.Append(s);
        result.Append(",");
      }
      result.Append(string.Join(",", defaults));

      return result.ToString();
    }

    /// <summary>
    /// selectQueryValue is a dictionary value such as "$select=name,id", and splitting on '='
    /// leaves the field list in the second part. A null value, or one that contains a second '=',
    /// falls back to the defaults alone.
    /// </summary>
    private static string QuerySelectOption(MonitorHooks monitor, TriggerEvents trigger, string selectQueryValue) {
      var selectQueries = selectQueryValue?.Split('=');
      return QuerySelectBuilder(selectQueries != null && selectQueries.Length == 2
                                  ? selectQueries[1].Split(',')
                                  : Array.Empty<string>(),
                                DefaultSelectQueryOption(monitor, trigger));
    }

    /// <summary>
    /// Rewrites the connection details and encrypted token on every registration the user owns. On
    /// success it notifies and returns all of them through the unfiltered Get. When nothing is
    /// saved, including when the user has no registrations, it logs and throws a
    /// ModelStateException; the catch blocks below don't handle it because it is not a database
    /// exception.
    /// </summary>
    public IQueryable ResetToken(Guid userID, string server, string database, string name, string authority, SecureString token) {
      var errors = new ModelStateDictionary();
      using (var db = new WebhookContext()) {
        if (server == "." || server == "(local)" || server == "localhost")
          server = System.Environment.MachineName;

        foreach (var hook in db.Registrations.Where(r => r.UserId == userID))
        {
          hook.ServerName = server;
          hook.DatabaseName = database;
          hook.Authority = authority;
          hook.Token = encryptor.Encrypt(token).Unsecure();
          hook.Username = name;
          hook.UserId = userID;
          hook.Edited = DateTime.UtcNow;
        }

        try {
          if (db.SaveChanges() > 0) {
            WebHookRefreshNotification();
            return Get(userID, null);
          }

          log.ErrorFormat("Token Reset: Unable to reset token.  UserID:{0}, UserName: {1}.", userID, name);
          errors.AddModelError("Token Reset", "Unable to reset token.");
          throw new ModelStateException("Model validation exceptions") {ModelState = errors};
        }
        catch (DbEntityValidationException dbEx) {
          foreach (var validationErrors in dbEx.EntityValidationErrors) {
            foreach (var validationError in validationErrors.ValidationErrors) {
              log.ErrorFormat("Error trying to save EF changes - {0}", validationError.ErrorMessage);
              errors.AddModelError("DbEntityValidationException", string.Format("Error trying to save EF changes - {0}", validationError.ErrorMessage));
            }
          }
        }
        catch (DbUpdateException dbUpdate) {
          var sb = new StringBuilder();

          sb.AppendLine(string.Format("DbUpdateException error details - {0}", dbUpdate?.InnerException?.InnerException?.Message));

          foreach (var entry in dbUpdate.Entries)
            sb.AppendLine(string.Format("Entity of type {0} in state {1} could not be updated", entry.Entity.GetType().Name, entry.State));

          log.ErrorFormat(sb.ToString());
          errors.AddModelError("DbUpdateException", sb.ToString());
        }
      }

      if (errors.Count > 0)
        throw new ModelStateException("Model validation exceptions") {ModelState = errors};

      // Reached only when a caught database exception added no error to the dictionary.
      return null;
    }

    /// <summary>
    /// Builds the OData URL for the registration. The part of url from "webhooks" onward is
    /// replaced by the entity path and the whole URL is lowercased, so ".../api/webhooks/7" for a
    /// contact monitor becomes ".../api/metadata/fields". Then $select, an optional $expand,
    /// $orderby, $top and $skip are appended, with $filter always last.
    /// </summary>
    private static string ResourceUrl(MonitorHooks monitor, TriggerEvents trigger, string url, string name, string queryOption)
    {
      var query     = new StringBuilder();
      var options   = GetODataQueryOptions(queryOption);
      var uri       = Regex.Replace(url, @"webhooks(.+)?", UriEntity(monitor, name)).ToLower();
      var select    = QuerySelectOption(monitor, trigger, options.FirstOrDefault(k => k.Key == "select=").Value);
      var expand    = options.FirstOrDefault(k => k.Key == "expand=").Value;
      // Without a user filter an empty "$filter=()" is used, so the trigger condition below always
      // has a place to go.
      var filter    = options.FirstOrDefault(k => k.Key == "filter=").Value ?? "$filter=()";
      // On hooks are always ordered by start time, and this overrides any $orderby the user gave.
      var orderBy   = trigger == TriggerEvents.On ? "$orderby=startTime asc" : options.FirstOrDefault(k => k.Key == "orderby=").Value;
      var top       = options.FirstOrDefault(k => k.Key == "top=").Value;
      var skip      = options.FirstOrDefault(k => k.Key == "skip=").Value;

      query.Append(uri);
      query.Append($"?{select}");
      if (expand != null)
        query.Append($"&{expand}");
      if (orderBy != null)
        query.Append($"&{orderBy}");
      if (top != null)
        query.Append($"&{top}");
      if (skip != null)
        query.Append($"&{skip}");

      // start lands just past "$filter=" and an optional "(". For "$filter=()" it is 9, where the
      // character is ")", so there is no user filter and no " and " is needed. For "$filter=name
      // eq 'a'" it is 8 and the user filter exists.
      var result    = Regex.Match(filter, @"\$filter=(\()?");
      var start     = result.Index + result.Length;
      var hasFilter = start > 0 && filter.Substring(start, 1) != ")";
      var and       = hasFilter ? " and " : string.Empty;
      // The user's filter is wrapped whole, so the condition below covers every term of it.
      if (hasFilter) {
        // start moves back to just after "$filter=", so the inserted condition sits outside the
        // new parentheses. For example, "$filter=(a) or (b)" becomes "$filter=((a) or (b))", and
        // for a created hook then "$filter=(created gt T) and ((a) or (b))".
        start  = result.Index + "$filter=".Length;
        filter = filter.Insert(start, "(") + ")";
      }

      // Any other trigger adds no condition, and the filter is appended unchanged, which is
      // "$filter=()" when the user gave none.
      switch (trigger) {
        case TriggerEvents.On:
          // On hooks look back 30 days from now and require a positive lead time; the time is
          // written in UTC in ISO 8601 form with a Z suffix.
          var startTime = DateTimeOffset.UtcNow.Subtract(new TimeSpan(30, 0, 0, 0));
          filter = filter.Insert(start, $"(leadMinutes gt 0) and (startTime ge {startTime:yyyy-MM-ddTHH:mm:ssZ}){and}");
          break;
        case TriggerEvents.Created:
          // Created and edited hooks match only records stamped after the moment the URL is built,
          // so the stored URL keeps that instant until Create or Update rebuilds it.
          filter = filter.Insert(start, $"({FieldCreated(monitor)} gt {DateTimeOffset.UtcNow:yyyy-MM-ddTHH:mm:ssZ}){and}");
          break;
        case TriggerEvents.Edited:
          filter = filter.Insert(start, $"({FieldEdited(monitor)} gt {DateTimeOffset.UtcNow:yyyy-MM-ddTHH:mm:ssZ}){and}");
          break;
      }
        
      query.Append($"&{filter}");

      return query.ToString();
    }

    /// <summary>
    /// Returns null when the user owns no such registration, and false when it is already
    /// suspended, in which case nothing is saved or notified. Otherwise it returns true only when
    /// SaveChanges reported zero rows.
    /// </summary>
    public bool? Suspend(Guid id, Guid userID)
    {
      bool? result;
      using (var ctx = new WebhookContext()) {
        var hook = ctx.Registrations.FirstOrDefault(r => r.Id == id && r.UserId == userID);
        if (hook == null) {
          result = null;
        }
        else {
          if (hook.Suspended.HasValue) {
            result = false;
          }
          else {
            hook.Suspended      = DateTime.UtcNow;
            // byte.MaxValue marks a manual suspension; Continue resets exactly this value to 0.
            hook.FailedRestarts = byte.MaxValue;
            
            result = ctx.SaveChanges() <= 0;

            WebHookRefreshNotification();
          }
        }
      }

      return result;
    }

    /// <summary>
    /// Applies a full or partial change to one registration the user owns, and returns null without
    /// notifying when none matches. With partial set, Description, CallbackUrl and CallbackToken
    /// change only when ChangedProperties names them. The server, database, authority, token, user
    /// name and Edited time are overwritten on every call.
    /// </summary>
    public RegistrationViewModel Update(Guid id, Guid userID, string server, string database, string name, string url, string authority, SecureString token, WebhookRequest webhook, bool partial = false) {
      RegistrationViewModel registered = null;
      var                         errors = new ModelStateDictionary();

      using (var db = new WebhookContext()) {
        if (webhook.TriggerEvent == TriggerEvents.On && webhook.Monitor != MonitorHooks.activity)
          errors.AddModelError("Unsupported event", "Alarms can only be set for activities.");

        if (webhook.Monitor == MonitorHooks.database && string.IsNullOrWhiteSpace(webhook.MonitorName))
          errors.AddModelError("Missing Custom Table", "Custom tables require the monitor name to be supplied.");

        if (server == "." || server == "(local)" || server == "localhost")
          server = System.Environment.MachineName;

        var app = db.Registrations.FirstOrDefault(r => r.Id == id && r.UserId == userID);
        if (app != null) {
          // The URL and QueryId are rebuilt for a full update or when any query property changed.
          // Inside this block, each of the three fields is copied only when ChangedProperties
          // names it. The rebuild then uses the resulting stored values with the request's monitor
          // name, falling back to the stored one.
          if (!partial || webhook.ChangedProperties.Contains("Monitor")
                       || webhook.ChangedProperties.Contains("TriggerEvent")
                       || webhook.ChangedProperties.Contains("QueryOption"))
          {
            if (webhook.ChangedProperties.Contains("Monitor"))
              app.Monitor       = webhook.Monitor;
            if (webhook.ChangedProperties.Contains("TriggerEvent"))
              app.TriggerEvent  = webhook.TriggerEvent;
            if (webhook.ChangedProperties.Contains("QueryOption"))
              app.QueryOption        = webhook.QueryOption;

            app.QueryId         = app.QueryOption.Get64BitHashCode();
            app.ResourceUrl     = ResourceUrl(app.Monitor, app.TriggerEvent, url, webhook.MonitorName ?? app.MonitorName, app.QueryOption);
          }

          if (!partial || webhook.ChangedProperties.Contains("Description")) 
            app.Description     = webhook.Description;
          if (!partial || webhook.ChangedProperties.Contains("CallbackUrl"))
            app.CallbackUrl     = webhook.CallbackUrl;
          if (!partial || webhook.ChangedProperties.Contains("CallbackToken"))
            app.CallbackToken   = encryptor.Encrypt(webhook.CallbackToken.Secure()).Unsecure();

          app.ServerName        = server;
          app.DatabaseName      = database;
          app.Authority         = authority;
          app.Token             = encryptor.Encrypt(token).Unsecure();
          app.Username          = name;
          app.UserId            = userID;
          app.Edited            = DateTime.UtcNow;
       
          // Throwing here leaves the tracked changes unsaved, because the context is disposed
          // without SaveChanges.
          if (errors.Count > 0)
            throw new ModelStateException("Model validation exceptions") {ModelState = errors};

          try {
            db.SaveChanges();
            registered = Mapper.Map<Registration, RegistrationViewModel>(app);
          }
          catch (DbEntityValidationException dbEx) {
            foreach (var validationErrors in dbEx.EntityValidationErrors) {
              foreach (var validationError in validationErrors.ValidationErrors) {
                log.ErrorFormat(string.Format("Error trying to save EF changes - {0}", validationError.ErrorMessage));
                errors.AddModelError("DbEntityValidationException", string.Format("Error trying to save EF changes - {0}", validationError.ErrorMessage));
              }
            }
          }
          catch (DbUpdateException dbUpdate) {
            var sb = new StringBuilder();

            sb.AppendLine(string.Format("DbUpdateException error details - {0}", dbUpdate?.InnerException?.InnerException?.Message));

            foreach (var entry in dbUpdate.Entries)
              sb.AppendLine(string.Format("Entity of type {0} in state {1} could not be updated", entry.Entity.GetType().Name, entry.State));

            log.ErrorFormat(sb.ToString());
            errors.AddModelError("DbUpdateException", sb.ToString());
          }
        }
        else
          return null;
      }

      if (errors.Count > 0)
        throw new ModelStateException("Model validation exceptions") {ModelState = errors};

      WebHookRefreshNotification();
      return registered;
    }

    /// <summary>
    /// Posts an empty body to the cache-refresh path under the CacheNotificationUrl app setting.
    /// Only a 200 response counts as success; any other status is logged and gives false.
    /// </summary>
    private async Task<bool> WebHookRefreshNotification()
    {
      using (var client = new HttpClient())
      {
        var url = $"{System.Configuration.ConfigurationManager.AppSettings["CacheNotificationUrl"]}/api/registrations/cache-refresh";
        using (var response = await client.PostAsync(url, null))
        {
          if (response.StatusCode == HttpStatusCode.OK)
            return true;
        }

        log.ErrorFormat("Unable to notify webhook service of registration: {0}", url);
        return false;
      }
    }

    /// <summary>
    /// Maps a monitor to the path that replaces "webhooks..." in the URL. Contacts read field
    /// metadata, database monitors address the named custom entity, and the rest use the enum name,
    /// which ResourceUrl lowercases.
    /// </summary>
    private static string UriEntity(MonitorHooks monitor, string name) =>
      monitor switch
      {
        MonitorHooks.contact  => "metadata/fields",
        MonitorHooks.database => $"custom/entities/{name}",
        _ => monitor.ToString()
      };
  }
}
