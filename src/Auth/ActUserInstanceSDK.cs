/*
 * Keeps one user's Act! framework connection and the field maps built from it. LogOn either signs
 * in with a password or, for bearer tokens, reuses a connection younger than 24 hours and
 * otherwise signs in with an empty password. After sign-in it checks licence and user permission
 * by version, builds a Mapper for each requested type, sets the tier and starts the
 * synchronization file watcher. The mapper dictionary may belong to the caller, and it is cleared
 * and refilled on each map rebuild. Callers bracket work with BeginUserSession and EndUserSession
 * on the same thread, because a Mutex is owned by the thread that acquired it.
 */
using act.web.api.Security;
using Act.Framework;
using Act.SDK.Mapping;
using Act.Shared.Config;
using log4net;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;

namespace act.web.api.Auth
{
    public sealed class ActUserInstanceSDK : ActUserInstance
    {
        #region fields...
        /// <summary>
        /// Framework versions at or above this value get the licence and permission checks in
        /// AuthorizeApi and AuthorizeApiUser.
        /// </summary>
        const double reflectedVersion = 18.2;
        /// <summary>
        /// Framework versions at or above this value make IsPreAuthenticateAllowed true.
        /// </summary>
        const double preauthVersion = 20.0;

        private readonly ILog log;
        /// <summary>
        /// The static members are resolved once in the static constructor and shared by every
        /// instance.
        /// </summary>
        private static readonly Version frameworkVersion;
        private static readonly MethodInfo allowService;
        /// <summary>
        /// Stays null in a 32-bit process, so startupTimer_Elapsed falls back to the public LogOn
        /// with an empty password.
        /// </summary>
        private static readonly MethodInfo logon;
        /// <summary>
        /// Either the caller's dictionary or a new one, and ConstructFieldDescriptorMaps clears and
        /// refills it in place, so anyone holding the same dictionary sees each rebuild.
        /// </summary>
        private readonly ConcurrentDictionary<Type, Mapper> mappers;

        private readonly string serverName;
        private readonly string databaseName;
        #endregion

        #region constructors and destructors...
        // Reflection as Necessary: System.Reflection.MethodInfo which is a mutable object.
        // Calls to obtain method objects may return a cached method that is also returned to other callers.
        static ActUserInstanceSDK()
        {
            frameworkVersion = typeof(ActFramework).Assembly.GetName().Version;
            // Looked up by name among non-public instance methods, and invoked on the framework
            // after each new sign-in, before InitializeLogin.
            allowService = typeof(ActFramework).GetMethod("AllowService", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (Environment.Is64BitProcess)
            {
                // The five-argument overload ends in a nullable bool, and the bearer path passes
                // true there.
                logon = typeof(ActFramework).GetMethod("LogOn", new Type[] { typeof(string), typeof(string), typeof(string), typeof(string), typeof(bool?) });
            }
        }

        public ActUserInstanceSDK(
            string database,
            string alias,
            string server,
            ConcurrentDictionary<Type, Mapper> mappers,
            string username,
            ILog logger
        ) : this(new ActInstance(database, alias, server, logger), mappers, username, logger)
        {
        }

        public ActUserInstanceSDK(
            ActInstance instance,
            ConcurrentDictionary<Type, Mapper> mappers,
            string username,
            ILog logger
        )
        {
            // A null username becomes empty so ToLower cannot throw, and lowercasing makes "Bob"
            // and "bob" the same user.
            username = username == null ? "" : username;
            log = logger;
            Username = username.ToLower();
            Framework = new ActFramework();
            // With no dictionary supplied, Mappers is not assigned here and gets its value only
            // when InitializeLogin builds the maps.
            if (mappers == null)
            {
                this.mappers = new ConcurrentDictionary<Type, Mapper>();
            }
            else
            {
                this.mappers = mappers;
                Mappers = new ReadOnlyDictionary<Type, Mapper>(mappers);
            }

            serverName = instance.ServerName;
            databaseName = instance.DatabaseName;
            log.InfoFormat("Creating a new user instance.  Username: {0}.", Username);
            log.InfoFormat("Total number of maps in the mappers collection: {0}", this.mappers.Count);

            // A new unnamed mutex per instance, so BeginUserSession serializes only the callers
            // that share this instance.
            userSession = new Mutex();
            log.DebugFormat("Locking model initialized {0} and awaiting {1} session lock...", instance.Key, username);
        }
        #endregion


        #region Methods...
        public override void LogOn(AuthenticationMechanisms mechanism, string password, string tier, bool isElevated, INeededMapProvider neededMaps)
        {
            // The mechanism decides whether an existing connection is reused; an unknown mechanism
            // only logs, and the steps after the switch still run if a connection already exists.
            switch (mechanism)
            {
                case AuthenticationMechanisms.BasicAuthentication:
                    // A basic login always drops a live connection, so the new password is checked
                    // against a fresh sign-in; resetting LogOnDate leaves the instance expired if
                    // the sign-in later fails.
                    if (Framework.IsLoggedOn)
                    {
                        log.Info($"SYNCHRONIZATION:  Stop synchronization file watcher.");
                        Framework.SynchronizationManager.StopFileWatching();
                        log.Debug("CACHE: Log Off and re-establishing a fresh connection.");
                        Framework.LogOff();
                        LogOnDate = DateTime.MinValue;
                        log.Debug("CACHE: Metadata has being dropped from cache and reload.");
                    }

                    try
                    {
                        log.DebugFormat("Calling LogOn({0}, ********, {1}, {2})", Username, serverName, databaseName);
                        Framework.LogOn(Username, password, serverName, databaseName);
                        log.Debug(Framework.IsLoggedOn ? "Success: We are connected to the framework." : "Failed: We were not able to connect to the framework.");
                    }
                    catch (Exception ex)
                    {
                        // An exception from LogOn is swallowed when the framework reports a
                        // connection anyway, and is rethrown only when no connection exists.
                        if (!Framework.IsLoggedOn)
                        {
                            log.ErrorFormat("User ({0}) was not successful logging into {1} on {2}.  Exception: {3}", Username, databaseName, serverName, ex.Message);
                            throw;
                        }
                    }

                    allowService.Invoke(Framework, null);
                    InitializeLogin(neededMaps, isElevated);
                    break;

                case AuthenticationMechanisms.BearerToken:
                    // A bearer token reuses a live connection unless it is older than 24 hours;
                    // when it is reused, InitializeLogin is skipped and the maps built earlier
                    // stay in place.
                    if (IsExpired)
                    {
                        log.Debug("CACHE: Connection has expired and will re-establishing a fresh connection .");
                        Framework.LogOff();
                        log.Debug("CACHE: Metadata has being dropped from cache and reload.");
                    }

                    if (!Framework.IsLoggedOn)
                    {
                        allowService.Invoke(Framework, null);

                        startupTimer_Elapsed();

                        InitializeLogin(neededMaps, isElevated);
                    }
                    break;

                default:
                    log.Debug($"The type of login was not provided: Basic or Bearer authentication.");
                    break;
            }
            // Runs for every mechanism whenever a connection exists, so AuthorizeApi checks even a
            // reused bearer connection.
            if (Framework.IsLoggedOn)
            {
                try
                {
                    // The tier goes to a private setGateManagerInstance(string) method; the call
                    // is skipped when that method is missing or the tier is null, and any failure
                    // is only logged.
                    MethodInfo method = Framework.ActDatabase.GetType().GetMethod("setGateManagerInstance", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(string) }, null);
                    if (method != null && tier != null)
                        method.Invoke(Framework.ActDatabase, new object[] { tier });
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Unable to set tier {0}.", ex.Message);
                }

                // AuthorizeApi may log off and throw ForbiddenException, and in that case the file
                // watcher is not started.
                AuthorizeApi(isElevated);
                log.DebugFormat("User ({0}) has successfully connected to the {1} database on {2}", Username, databaseName, serverName);
                Framework.SynchronizationManager.StartFileWatching();
                log.Info($"SYNCHRONIZATION:  Start synchronization file watcher.");
            }
        }

        /// <summary>
        /// LogOnDate is stamped first, and the permission check may throw before any maps are
        /// built; a map failure is wrapped in a new Exception that keeps the original as its inner
        /// exception.
        /// </summary>
        private void InitializeLogin(INeededMapProvider neededMaps, bool isElevated)
        {
            LogOnDate = DateTime.UtcNow;

            AuthorizeApiUser(isElevated);

            try
            {
                Mappers = ConstructFieldDescriptorMaps(neededMaps.Types);
            }
            catch (Exception ex)
            {
                log.ErrorFormat("MAP: Unable to construct field descriptor maps.  Exception: {0}", ex.Message);
                throw new Exception("MAP: Unable to construct field descriptor maps", ex);
            }

            ID = Framework.CurrentUser.ID;
        }

        /// <summary>
        /// True when the last sign-in is over 24 hours old: a sign-in at 08:00 UTC expires after
        /// 08:00 UTC next day, and DateTime.MinValue always counts as expired.
        /// </summary>
        public bool IsExpired
        {
            get { return LogOnDate < DateTime.UtcNow.AddHours(-24); }
        }

        public override string Server
        {
            get { return serverName; }
        }

        public override string Database
        {
            get { return databaseName; }
        }

        /// <summary>
        /// The framework source for each type's fields is chosen by the type's simple Name.
        /// History, Note and Product get no record type, so their schema list is empty, and a
        /// default type without a MutableEntityManager still gets a Mapper with no fields.
        /// </summary>
        private ReadOnlyDictionary<Type, Mapper> ConstructFieldDescriptorMaps(ReadOnlyDictionary<Type, MapHint> typeMaps)
        {
            log.Debug("MAPS: Start mapping field descriptor maps.");
            var tableAliasNames = new List<string>();
            if (mappers.Count > 0)
            {
                mappers.Clear();
            }

            foreach (var typeMap in typeMaps)
            {
                var customFields = new List<ICustomFieldInfo>();
                RecordType? recordType = null;

                // One alias list serves every type and is emptied at the start of each, so names
                // from one type do not carry into the next.
                tableAliasNames.Clear();

                switch (typeMap.Key.Name)
                {
                    case "History":
                        customFields = Framework.Histories.GetFieldDescriptors().Select((e) => { return new ActSDKHistoryFieldInfo(e) as ICustomFieldInfo; }).ToList();
                        break;

                    case "Note":
                        customFields = Framework.Notes.GetFieldDescriptors().Select((e) => { return new ActSDKNoteFieldInfo(e) as ICustomFieldInfo; }).ToList();
                        break;

                    case "Product":
                        customFields = Framework.Products.GetFieldDescriptors().Select((e) => { return new ActSDKProductFieldInfo(e) as ICustomFieldInfo; }).ToList();
                        break;

                    case "OpportunityProduct":
                        customFields = ((global::Act.Framework.Entities.EntityManager)Framework.Products.OpportunityProductManager).GetFieldDescriptors().Select((e) =>
                        {
                            return new ActSdkCustomFieldInfo(e, tableAliasNames, GetFrameworkVersion()) as ICustomFieldInfo;
                        }).ToList();
                        recordType = RecordType.OpportunityProduct;
                        break;

                    default:
                        if (typeMap.Value.FrameworkCollectionProperty != null)
                        {
                            var manager = typeMap.Value.FrameworkCollectionProperty.GetValue(Framework) as global::Act.Framework.MutableEntities.MutableEntityManager;
                            if (manager != null)
                            {
                                customFields = manager.GetMutableEntityFieldDescriptors().Select((e) => { return new ActSdkCustomFieldInfo(e, tableAliasNames, GetFrameworkVersion()) as ICustomFieldInfo; }).ToList();
                                recordType = typeMap.Value.RecordType;
                            }
                        }
                        break;
                }

                var schemaDescriptors = GetSchemaDescriptors(recordType, customFields);
                mappers.TryAdd(typeMap.Key, new Mapper(typeMap.Value, customFields, schemaDescriptors, GetFrameworkVersion()));
            }

            log.Debug($"MAPS: Successfully built all field descriptor maps.");
            log.InfoFormat("Total number of maps in the mappers collection: {0}", mappers.Count);
            // The read-only wrapper is a view over the same dictionary, so a later rebuild shows
            // through it.
            return new ReadOnlyDictionary<Type, Mapper>(mappers);
        }

        /// <summary>
        /// Returns the column names of fields that are both removable and define fields. It also
        /// sets AcceptsNull from AllowEmpty on each descriptor whose UniqueName matches a column.
        /// The cast holds because a record type is set only in the cases that built
        /// ActSdkCustomFieldInfo objects.
        /// </summary>
        private List<string> GetSchemaDescriptors(RecordType? recordType, List<ICustomFieldInfo> fieldDescriptors)
        {
            if (recordType == null)
                return new List<string>();

            var fields = Framework.Fields.GetFields((RecordType)recordType).Cast<global::Act.Framework.Database.FieldDescriptor>().ToList();
            var schemaDescriptors = fields.Where(s => s.IsRemovable && s.IsDefineField).Select(s => s.ColumnName).ToList();
            for (int j = 0; j < fields.Count; ++j)
            {
                var field = fields[j];
                for (int i = 0; i < fieldDescriptors.Count; ++i)
                {
                    var descriptor = fieldDescriptors[i];
                    if (descriptor.UniqueName == field.ColumnName)
                        ((ActSdkCustomFieldInfo)descriptor).AcceptsNull = field.AllowEmpty;
                }
            }
            return schemaDescriptors;
        }

        /// <summary>
        /// Skipped for framework versions below 18.2 and for elevated requests. The licence flag is
        /// read through a public isAPIAllowed property: if the property is missing, the version
        /// counts as incompatible; if it is false, a subscription is required. In both cases the
        /// method logs off before throwing.
        /// </summary>
        private void AuthorizeApi(bool isElevated)
        {
            if (!IsReflectionRequired || isElevated)
                return;

            PropertyInfo isAPIAllowed = Framework.LicenseManager.GetType().GetProperty("isAPIAllowed", BindingFlags.Instance | BindingFlags.Public);
            if (isAPIAllowed == null)
            {
                if (Framework.IsLoggedOn)
                {
                    Framework.LogOff();
                }

                var version = GetFrameworkVersion();
                log.ErrorFormat("Permissions: Incompatibility issue with Act! version {0}", version);
                throw new ForbiddenException(ExceptionCode.ForbiddenIncompatibility, string.Format("Incompatibility issue with Act! version {0}", version));
            }

            if ((bool)isAPIAllowed.GetValue(Framework.LicenseManager, null) != true)
            {
                if (Framework.IsLoggedOn)
                {
                    Framework.LogOff();
                }
                log.Error("Permissions: Subscription required");
                throw new ForbiddenException(ExceptionCode.ForbiddenSubscriptionRequired, "Subscription required.");
            }
        }

        /// <summary>
        /// Users in the Browse or Restricted role cannot be elevated, whatever the request asks.
        /// </summary>
        private bool IsRoleAllowedToBeElevated()
        {
            var role_restricted = Framework.Roles.Role_Restricted;
            var role_browse = Framework.Roles.Role_Browse;
            var user_role = Framework.CurrentUser.Role;
            return user_role != role_browse && user_role != role_restricted;
        }

        /// <summary>
        /// Because &amp;&amp; binds tighter than ||, the user passes without a feature check when
        /// not logged on, when the version is below 18.2, or when elevated with an allowed role.
        /// Otherwise the API feature identified by the GUID must be allowed; if it is not, the
        /// method logs off, resets LogOnDate and throws.
        /// </summary>
        private void AuthorizeApiUser(bool isElevated)
        {
            if (!Framework.IsLoggedOn || !IsReflectionRequired || isElevated && IsRoleAllowedToBeElevated())
            {
                log.Debug("User is authorized to use the API.");

                if (isElevated)
                    log.InfoFormat("Permission Level: Elevated.  User: {0}, Role: {1}", Framework.CurrentUser.DisplayName, Framework.CurrentUser.Role.Name);

                return;
            }
            else
            {
                if (Framework.Features.IsAllowed(Framework.Features.GetFeature(new Guid("D2722A8F-2D66-44F3-B859-02CBA8240156"))))
                {
                    log.DebugFormat("User has been granted permission for access.  User: {0}, Role: {1}", Framework.CurrentUser.DisplayName, Framework.CurrentUser.Role.Name);
                    return;
                }
                else
                {
                    Framework.LogOff();
                    LogOnDate = DateTime.MinValue;

                    log.ErrorFormat("Permissions: API access permission required.  User: {0}, Role: {1}", Framework.CurrentUser.DisplayName, Framework.CurrentUser.Role.Name);
                    throw new ForbiddenException(ExceptionCode.ForbiddenUserAccessNotAllowed, "API access permission required.");
                }
            }
        }

        /// <summary>
        /// The version is built as "Major.Minor" and parsed as a number, so 20.0 gives 20.0 ≥ 18.2
        /// (true), while a minor of 10 gives "18.10", which parses to 18.1 and is below 18.2.
        /// </summary>
        static bool IsReflectionRequired
        { get { return GetFrameworkVersion() >= reflectedVersion; } }

        internal static bool IsPreAuthenticateAllowed
        { get { return GetFrameworkVersion() >= preauthVersion; } }

        /// <summary>
        /// Resolve the version of act application
        ///     Scheme = x.y
        ///        x - shift schemes that are incompatible
        ///        y - update to the scheme
        ///     Version has four components.
        ///         e.g. 22.0.213.1154 = 22.0 (arc numbers) + 213 (build number) + 1154 (revision) > 22.0
        /// </summary>
        public static double GetFrameworkVersion()
        { return Convert.ToDouble(string.Format("{0}.{1}", frameworkVersion.Major, frameworkVersion.Minor), CultureInfo.InvariantCulture); }

        /// <summary>
        /// WaitOne blocks for up to timeout milliseconds and throws TimeoutException if the mutex
        /// is not acquired. The owning thread can acquire it again, but each acquisition needs its
        /// own release.
        /// </summary>
        public override void BeginUserSession(int timeout)
        {
            log.DebugFormat("Mutex Lock ({0}): {1} has established a session lock for {2} milliseconds or until released.", Thread.CurrentThread.ManagedThreadId, Username, timeout);
            if (!userSession.WaitOne(timeout, true))
                throw new TimeoutException(string.Format("Unable to obtain the session lock for {0} within {1} milliseconds.", Username, timeout));
        }

        /// <summary>
        /// Releasing from a thread that does not own the mutex throws, and that failure is only
        /// logged, so the caller never sees it.
        /// </summary>
        public override void EndUserSession()
        {
            try
            {
                if (userSession != null)
                {
                    userSession.ReleaseMutex();
                    log.DebugFormat("Mutex Unlock ({0}): {1} session lock has been released.", Thread.CurrentThread.ManagedThreadId, Username);
                }
            }
            catch (Exception)
            {
                log.ErrorFormat($"Mutex Error ({Thread.CurrentThread.ManagedThreadId}): Can't release mutex.");
            }
        }

        /// <summary>
        /// Signs in for a bearer token with an empty password. The reflected overload is tried
        /// first, and its exceptions are not caught here. With the public LogOn, a failure is
        /// rethrown only if no connection resulted.
        /// </summary>
        private void startupTimer_Elapsed()
        {
            if (logon != null)
            {
                log.DebugFormat("Invoking Bearer Token LogOn({0}, ********, {1}, {2})", Username, serverName, databaseName);
                logon.Invoke(Framework, new object[] { Username, string.Empty, serverName, databaseName, true });
                log.Debug(Framework.IsLoggedOn ? "Success: We are connected to the framework." : "Failed: We were not able to connect to the framework.");
                return;
            }

            try
            {
                log.DebugFormat("Calling LogOn({0}, ********, {1}, {2})", Username, serverName, databaseName);
                Framework.LogOn(Username, string.Empty, serverName, databaseName);
                log.Debug(Framework.IsLoggedOn ? "Success: We are connected to the framework." : "Failed: We were not able to connect to the framework.");
            }
            catch (Exception ex)
            {
                log.ErrorFormat("User ({0}) was not successful logging into {1} on {2}", Username, databaseName, serverName);
                Console.WriteLine(ex.Message);
                if (!Framework.IsLoggedOn)
                {
                    throw;
                }
            }
        }

        #endregion
    }
}
