using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Authentication;
using System.Web;
using System.Xml.Serialization;
using Act.SDK.Mapping;
using log4net;
using Microsoft.Win32;
using System.Reflection;

namespace act.web.api.Auth
{
    /// <summary>
    /// Hands out one cached ActInstance per lower-cased (server alias, database) pair and logs
    /// users on through it. Instances enter the cache only after a successful logon.
    /// </summary>
    public sealed class ActConnector : IActInstanceProvider, IActAuthenticator
    {
        /// <summary>
        /// Static, so Connect is serialized across every ActConnector in the AppDomain, not just
        /// this object.
        /// </summary>
        static readonly object instanceLock = new object();

        readonly ConcurrentDictionary<Tuple<string, string>, ActInstance> instances;
        readonly INeededMapProvider mapProvider;
        readonly ILog log;

        public ActConnector(INeededMapProvider mapProvider, ILog logger) : this(mapProvider, new ConcurrentDictionary<Tuple<string, string>, ActInstance>(), logger)
        { }
        public ActConnector(INeededMapProvider mapProvider, ConcurrentDictionary<Tuple<string, string>, ActInstance> instances, ILog logger)
        {
            this.mapProvider = mapProvider;
            this.instances = instances;
            // A live read-only view over the same dictionary, so entries added by Connect appear
            // here without copying.
            Instances = new ReadOnlyDictionary<Tuple<string, string>, ActInstance>(instances);
            log = logger;
        }

        /// <summary>
        /// The config setting wins over the registry install path. The result is null whenever the
        /// chosen file does not exist, including when neither source gives a path.
        /// </summary>
        public static string AdminFileLocation
        {
            get
            {
                var adminFileLocation = ConfigurationManager.AppSettings["AdminFileLocation"];
                if (string.IsNullOrEmpty(adminFileLocation))
                {
                    object installPath;
                    using (var installKey = Registry.LocalMachine.OpenSubKey(@"Software\Act\Install"))
                    {
                        installPath = installKey != null ? installKey.GetValue("InstallPath") : null;
                    }
                    if (installPath != null)
                    {
                        adminFileLocation = Path.Combine(installPath.ToString(), "PadFiles\\Admin.xml");
                    }
                }
                if (!File.Exists(adminFileLocation))
                {
                    return null;
                }

                return adminFileLocation;
            }
        }

        /// <summary>
        /// Case-insensitive compare that maps "localhost", "(local)" and "." to this machine's
        /// name. On machine SRV01, ("Localhost", "srv01") gives true. Neither argument may be null.
        /// </summary>
        static bool CompareServerNames(string server1, string server2)
        {
            server1 = server1.ToLower();
            server2 = server2.ToLower();

            if (server1 == "localhost" || server1 == "(local)" || server1 == ".")
            {
                server1 = Environment.MachineName.ToLower();
            }

            if (server2 == "localhost" || server2 == "(local)" || server2 == ".")
            {
                server2 = Environment.MachineName.ToLower();
            }

            return server1 == server2;
        }

        /// <summary>
        /// Maps each dbHost to the database names exposed under the current virtual directory. With
        /// no admin file, the caller's server and database are allowed as the single entry. Host
        /// grouping is case-sensitive, so "SRV" and "srv" become separate keys.
        /// </summary>
        public Dictionary<string, List<string>> GetAllowedServers(string server, string defaultDatabase)
        {
            var adminFileLocation = AdminFileLocation;
            if (string.IsNullOrEmpty(adminFileLocation))
            {
                return new Dictionary<string, List<string>> { { server, new List<string> { defaultDatabase } } };
            }

            var s = new XmlSerializer(typeof(AdminFile.VirtualDirectoryStore));
            AdminFile.VirtualDirectoryStore virtualDirectoryStore;
            // FileShare.ReadWrite lets the admin file be read while another process holds it open
            // for writing.
            using (var stream = new FileStream(adminFileLocation, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                virtualDirectoryStore = s.Deserialize(stream) as AdminFile.VirtualDirectoryStore;
            }
            if (virtualDirectoryStore == null)
            {
                return null;
            }

            var res =
                virtualDirectoryStore.virtualDirectories.Where(v => string.Equals(v.Name, VirtualDirectory, StringComparison.OrdinalIgnoreCase))
                                                        .SelectMany(v => v.database)
                                                        .GroupBy(d => d.dbHost)
                                                        .ToDictionary(g => g.Key, g => g.Select(d => d.dbName).ToList());
            return res;
        }

        public ActInstance GetInstance(string server, string database)
        {
            // Lower-cased to match the keys built by CreateInstances and ActInstance.Key.
            var key = new Tuple<string, string>(server.ToLower(), database.ToLower());
            ActInstance value;
            if (!Instances.TryGetValue(key, out value))
            {
                return null;
            }

            return value;
        }

        /// <summary>
        /// Returns the cached instance or a new one that is not yet cached. Throws
        /// UnauthorizedAccessException when the admin file does not expose the database on the
        /// requested server.
        /// </summary>
        public ActInstance CreateInstances(string serverAlias, string database)
        {
            ActInstance actInstance;
            var key = new Tuple<string, string>(serverAlias.ToLower(), database.ToLower());
            if (!Instances.TryGetValue(key, out actInstance))
            {
                var serverName = serverAlias;
                // "(local)" becomes "localhost" only for the fallback entry used when there is no
                // admin file. Database names match ignoring case.
                var dicoAllowedServers = (GetAllowedServers(serverName == "(local)" ? "localhost" : serverName, database)).Where(s => s.Value.Any(d => string.Equals(d, database, StringComparison.CurrentCultureIgnoreCase))).ToList();
                if (dicoAllowedServers.Count == 0)
                {
                    log.ErrorFormat("Could not find any database named '{0}' configured to be exposed for web access.", database);
                    throw new UnauthorizedAccessException(string.Format("Could not find any database named '{0}' configured to be exposed for web access", database));
                }

                // With no server given, or "(local)", the first host exposing the database is
                // used.
                if (string.IsNullOrEmpty(serverName) || serverName == "(local)")
                {
                    serverName = dicoAllowedServers.First().Key;
                }
                else
                {
                    // Otherwise the alias must name an exposed host, where local aliases count as
                    // this machine.
                    serverName = dicoAllowedServers.Where(s => CompareServerNames(s.Key, serverAlias)).Select(s => s.Key).FirstOrDefault();
                    if (string.IsNullOrEmpty(serverName))
                    {
                        log.ErrorFormat("Could not locate a database '{0}' on server '{1}' configured for web access.", database, serverAlias);
                        throw new UnauthorizedAccessException(string.Format("Could not locate a database '{0}' on server '{1}' configured for web access", database, serverAlias));
                    }
                }
                log.DebugFormat("Login: Could not find existing connection in cache: {0}.  Creating a new connection.", key);
                // The instance is keyed by the alias as requested, so two aliases for the same
                // host get separate instances and user caches.
                return new ActInstance(database, serverAlias, serverName, log);
            }
            else
            {
                log.DebugFormat("LogIn: Found existing connection: {0} on server {1}", key, actInstance.ServerName);
                return actInstance;
            }
        }

        /// <summary>
        /// Lookup, logon and TryAdd all run under the static lock, so two concurrent first logons
        /// cannot both create an instance for one key. TryAdd runs only after a successful logon,
        /// so failed logons leave nothing cached.
        /// </summary>
        public Guid Connect(AuthenticationMechanisms mechanism, string username, string password, string server, string database, string tier, bool isElevated, bool refresh)
        {
            lock (instanceLock)
            {
                var instance = CreateInstances(server, database);

                var user = instance.CreateUserInstance(mechanism, username, password, tier, isElevated, mapProvider, refresh);

                if (!user.Framework.IsLoggedOn)
                {
                    log.ErrorFormat("Login Failure: {0}:{1} unable to login.", username, database);
                    throw new Act.Framework.InvalidLogonException();
                }

                instances.TryAdd(instance.Key, instance);
                return user.ID;
            }
        }

        /// <summary>
        /// Checks credentials without a full logon. Any cached instance for the pair is dropped
        /// first, so the next Connect builds a fresh one.
        /// </summary>
        public Guid PreConnect(string username, string password, string server, string database)
        {
            if (!ActUserInstanceSDK.IsPreAuthenticateAllowed)
            {
                log.Error("Pre-Authorization: Only supported in Act! V20.0 or above.");
                throw new AuthenticationException(string.Format("{0}  Only supported in Act! V20.0 or above.", "Unable to authorize pre-authentication."));
            }


            try
            {
                ActInstance instance;
                var key = new Tuple<string, string>(server.ToLower(), database.ToLower());
                instances.TryRemove(key, out instance);

                var fw = new Act.Framework.ActFramework();

                // Looked up by reflection because older framework builds lack this method. When it
                // is missing or returns null, control falls through to the final throw.
                var preAuthMethod = fw.GetType().GetMethod("PreAuthenticateUserCredentials", BindingFlags.Public | BindingFlags.Instance);
                // Slots 4 and 5 receive the method's out values: the user id and a message.
                object[] args = { server, database, username, password, null,null };
                if (preAuthMethod != null && preAuthMethod.Invoke(fw, args) != null)
                {
                    var userid = (Guid)args[4];
                    if (userid != Guid.Empty)
                    {
                        return userid;
                    }
                    log.ErrorFormat("Pre-Authorization: Unable to authorize user: {0}", username);
                    // Thrown inside the try, so the catch below wraps it as the inner exception of
                    // an AuthenticationException.
                    throw new Exception(args[5].ToString());
                }
            }
            catch (Exception ex)
            {
                log.ErrorFormat("Pre-Authorization: Unable to authorize user: {0} : Exception: {1}", username, ex.Message);
                throw new AuthenticationException("Unable to authorize pre-authentication.", ex);
            }
            throw new AuthenticationException("Unable to authorize pre-authentication.");
        }

        public ReadOnlyDictionary<Tuple<string, string>, ActInstance> Instances { get; set; }

        /// <summary>
        /// The config setting wins. Otherwise the second-to-last application path segment is used,
        /// or the only one: "/a/b" gives "a" and "/api" gives "api". An empty result or
        /// "act.web.api" falls back to "APFW".
        /// </summary>
        public string VirtualDirectory
        {
            get
            {
                var virtualDir = ConfigurationManager.AppSettings["VirtualDirectory"];
                if (string.IsNullOrEmpty(virtualDir))
                {
                    if (HttpContext.Current != null && HttpContext.Current.Request.ApplicationPath != null)
                    {
                        var parts = HttpContext.Current.Request.ApplicationPath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries);
                        virtualDir = parts.Length > 1 ? parts[parts.Length - 2] : parts.FirstOrDefault();
                    }
                    if (string.IsNullOrEmpty(virtualDir) || virtualDir.ToLower() == "act.web.api")
                    {
                        virtualDir = "APFW";
                    }
                }
                return virtualDir;
            }
        }

        #region Nested type: AdminFile

        /// <summary>
        /// XML shape read from the admin file: virtualDirectory elements with a name attribute,
        /// each holding database elements with dbName and dbHost attributes.
        /// </summary>
        public class AdminFile
        {
            #region Nested type: VirtualDirectoryStore

            [XmlRoot(Namespace = "", IsNullable = false)]
            public class VirtualDirectoryStore
            {
                [XmlElement("virtualDirectory")]
                public vdir[] virtualDirectories { get; set; }
            }

            #endregion

            #region Nested type: db

            public class db
            {
                [XmlAttribute]
                public string dbName { get; set; }

                [XmlAttribute]
                public string dbHost { get; set; }
            }

            #endregion

            #region Nested type: vdir

            public class vdir
            {
                [XmlAttribute("name")]
                public string Name { get; set; }

                [XmlElement("database")]
                public db[] database { get; set; }
            }

            #endregion
        }

        #endregion
    }
}
