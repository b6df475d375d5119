using System;
using System.Configuration;
using System.Runtime.Caching;
using Act.SDK.Mapping;
using log4net;

namespace act.web.api.Auth
{
    /// <summary>
    /// Holds one server alias/database connection and a per-user session cache with sliding expiry.
    /// </summary>
    public sealed class ActInstance
    {
        readonly ILog log;

        /// <summary>
        /// Each instance gets its own MemoryCache, so sessions never leak between databases.
        /// </summary>
        public ActInstance(string databaseName, string serverAlias, string serverName, ILog logger) : this(databaseName, serverAlias, serverName, new MemoryCache("userInstances"), logger)
        { }
        public ActInstance(string databaseName, string serverAlias, string serverName, MemoryCache userInstances, ILog logger)
        {
            // A missing setting converts to 0 and falls back to 120 minutes. A non-numeric value
            // throws FormatException.
            InstanceTimeoutMinutes = Convert.ToInt32(ConfigurationManager.AppSettings["InstanceTimeoutMinutes"]);
            if (InstanceTimeoutMinutes < 1)
            {
                InstanceTimeoutMinutes = 120;
            }

            DatabaseName = databaseName;
            ServerAlias = serverAlias;
            ServerName = serverName;
            UserInstances = userInstances;
            log = logger;
        }

        internal ActUserInstance CreateUserInstance(AuthenticationMechanisms mechanism, string username, string password, string tier, bool isElevated, INeededMapProvider neededMaps, bool refresh)
        {
            // Reuses the cached session for the lower-cased username, otherwise starts a new SDK
            // session.
            var userInstance = UserInstances.GetCacheItem(username.ToLower())?.Value as ActUserInstance;
            if (userInstance == null)
            {
                ActUserInstance created = new ActUserInstanceSDK(this, null, username, log);
                // Another logon may have cached a session for this user meanwhile; that one is kept.
                userInstance = UserInstances.AddOrGetExisting(username.ToLower(), created, new CacheItemPolicy { RemovedCallback = DisposeUserInstanceCallBack, SlidingExpiration = TimeSpan.FromMinutes(InstanceTimeoutMinutes) }) as ActUserInstance ?? created;
                if (!ReferenceEquals(userInstance, created)) created.Dispose();
            }
            
            if (refresh)
            {
                log.DebugFormat("Cache Refresh: {0} is requested a new framework.", username);
                // LogOnDate is documented as the cache invalidation date. It is reset here before
                // LogOn runs.
                userInstance.LogOnDate = DateTime.MinValue;
            }

            userInstance.LogOn(mechanism, password, tier, isElevated, neededMaps);

            // Re-setting on every logon restarts the sliding window and replaces the entry with
            // the same object.
            UserInstances.Set(new CacheItem(userInstance.Username.ToLower(), userInstance),
                               new CacheItemPolicy { RemovedCallback = DisposeUserInstanceCallBack, SlidingExpiration = TimeSpan.FromMinutes(InstanceTimeoutMinutes) });

            log.Debug("Framework is Ready...");
            return userInstance;
        }

        /// <summary>
        /// Replacing an entry through Set reports Removed. Skipping that reason keeps the live
        /// session from being disposed when it is re-cached. Expiry and eviction do dispose it.
        /// </summary>
        static void DisposeUserInstanceCallBack(CacheEntryRemovedArguments arg)
        {
            if (arg.RemovedReason != CacheEntryRemovedReason.Removed)
            {
                (arg.CacheItem.Value as IDisposable)?.Dispose();
            }
        }

        public int InstanceTimeoutMinutes { get; set; }

        public string DatabaseName { get; set; }

        public Tuple<string, string> Key
        {
            get { return new Tuple<string, string>(ServerAlias.ToLower(), DatabaseName.ToLower()); }
        }

        public string ServerAlias { get; set; }

        public string ServerName { get; set; }

        public MemoryCache UserInstances { get; set; }
    }
}
