using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Xml;
using System.Xml.Serialization;
using Act.Framework;
using Act.Framework.Database;
using Act.Framework.Multilanguage;
using Act.Framework.SupplementalFiles;
using act.web.api.Auth;
using act.web.api.Internal.Enums;
using act.web.api.Internal.Extensions.Types;
using act.web.api.Internal.Extensions.Types.IO;
using act.web.api.models.Database;
using act.web.api.models.Database.PadFile;
using log4net;
using Microsoft.AspNet.OData.Query;
using Microsoft.Win32;

namespace act.web.api.Services
{
    public class DatabaseService : IDatabaseService
    {
        #region Class Elements
        private readonly ILog log;        
        private PropertyInfo dbImportManagerInfo;
        #endregion Class Elements

        #region Constructors
        public DatabaseService(ILog logger)
        {
            log = logger;
        }
        #endregion Constructors

        #region IDatabaseService Implementation
        private static string GetAdminXmlFullName
        {
            get
            {
                var adminFile = System.Configuration.ConfigurationManager.AppSettings["AdminFileLocation"];
                if (string.IsNullOrEmpty(adminFile))
                {
                    var root = Registry.LocalMachine;
                    object setting;
                    using (var rootKey = root.OpenSubKey(@"Software\Act\Install"))
                    {
                        setting = rootKey?.GetValue("InstallPath");
                    }
                    if (setting != null)
                    {
                        var path = Path.Combine(setting.ToString(), @"PadFiles\Admin.xml");
                        adminFile = path;
                    }
                }
                
                // The AppSetting wins over the registry path. Null is returned whenever the file
                // does not exist, including when neither source gives a path.
                return !File.Exists(adminFile) ? null : adminFile;
            }
        }
        
        /// <summary>
        /// Defaults to "APFW" when the setting is absent.
        /// </summary>
        private static string AdminXmlVirtualDirectory => System.Configuration.ConfigurationManager.AppSettings["VirtualDirectory"] ?? "APFW";
        
        private bool AddNewDatabaseToAdminXml(ACTDatabase padFile)
        {
            // Grab the admin.xml file location
            var adminXmlFile = ActConnector.AdminFileLocation;
            if (adminXmlFile == null)
            {
                return false;
            }

            // Load the xml
            var xDoc = new XmlDocument();
            xDoc.Load(adminXmlFile);

            // Find the web server configured 'virtual directory'
            var virtualDirectory = xDoc.SelectSingleNode(string.Format("//VirtualDirectoryStore/virtualDirectory[@name='{0}']", AdminXmlVirtualDirectory));
            if (virtualDirectory == null)
            {
                return false;
            }

            // Does the node already exists
            var existingDbNode = virtualDirectory.SelectSingleNode(string.Format("//database[@dbName='{0}']", padFile.Name));
            // An existing entry counts as success and nothing is written. The "//" path matches a
            // database of that name anywhere in the file, not only under this virtual directory.
            if (existingDbNode != null)
            {
                return true;
            }

            // Create the new node
            var node = xDoc.CreateNode(XmlNodeType.Element, "database", null);

            // Set the attributes dbName, dbHost and valid
            var dbName = xDoc.CreateAttribute("dbName");
            dbName.Value = padFile.Name;
            node.Attributes?.SetNamedItem(dbName);

            var dbHost = xDoc.CreateAttribute("dbHost");
            dbHost.Value = padFile.Host;
            node.Attributes?.SetNamedItem(dbHost);

            var valid = xDoc.CreateAttribute("valid");
            valid.Value = "True";
            node.Attributes?.SetNamedItem(valid);

            // Add new node to virtual directory
            virtualDirectory.AppendChild(node);

            // Save
            xDoc.Save(adminXmlFile);

            return true;
        }

        /// <summary>
        /// The steps run in order: create, log on, culture, settings, preferences, workgroup, then
        /// admin.xml registration. Any exception returns false, even if the database file was
        /// already created. A failed registration only logs a warning, and the method still returns
        /// true.
        /// </summary>
        public bool CreateDatabase(Guid userId, NewDatabaseRequest request, ActFramework framework)
        {
            // Convert the savedFolder string into a DirectoryInfo class
            var directoryInfo = new DirectoryInfo(GetActDataFolder("Databases").PathSeparator());

            // Grab the currency class matching the display text, or use the default on framework
            var currency = new CurrencyCollection().Currencies.FirstOrDefault(c => c.DisplayText == request.Currency) ?? framework.Currency;

            // If static was null, just put false in there
            var isShared = request.Shared ?? false;

            // Impersonate the local user and wrap in untyped dispose (so it cleans up automatically when DB create is complete)
            using (WindowsIdentity.GetCurrent().Impersonate())
            {
                try
                {
                    // Create the Act! database
                    var fullDbFileLocation = framework.CreateActDatabase(request.DatabaseName, directoryInfo.FullName, isShared, request.Username, request.Password, true, currency);

                    // Log on to the database initially
                    framework.LogOn(fullDbFileLocation, request.Username, request.Password);

                    // Insert the baseline setup
                    framework.SetCurrentThreadCultureToDBCulture();

                    // Set the Relevant DB Settings
                    framework.SetRelevantDBSettings(request.DatabaseName);

                    // Required stuff for desktop
                    framework.Preferences["LastUser"] = request.Username;
                    framework.Preferences["LastOutlookUser"] = request.Username;
                    framework.Preferences["LastDBFileUsed"] = fullDbFileLocation;

                    // Rebuild workgroup.mdw file
                    framework.SupplementalFileManager.Workgroup.Build();

                    // Update (if not accessible) the first location to grant access
                    framework.SupplementalFileManager.Workgroup.UpdateLocation(isShared, framework.CurrentUser);
                    // The file returned by CreateActDatabase is read back as ACTDatabase XML to
                    // get the name and host to register.
                    if (!AddNewDatabaseToAdminXml(GetDatabasePadFile(fullDbFileLocation)))
                    {
                        log.WarnFormat("Attemped to register the database ({0}) with Act!, but it failed or it already existed.", request.DatabaseName);
                    }
                }
                catch (Exception e)
                {
                    log.ErrorFormat("Unable to create database: {0}.  Exception: {1}", request.DatabaseName, e.Message);
                    return false;
                }

                return true;
            }
        }
        public DatabaseBackupInfo CreateDatabaseBackupsAsync(Guid userId, string baseUrl, DatabaseBackupUser user, ActFramework framework)
        {
            // Get the backup folder path
            var filePath = GetActDataFolder("Backup").PathSeparator();

            // Create a file name
            DateTime timestamp;
            // BackupFilenameSpan must name a FileNameSpan member, and "Unique" is used when the
            // setting is absent. An unknown value throws before any backup starts.
            var filenameSpan = (FileNameSpan)Enum.Parse(typeof(FileNameSpan), ConfigurationManager.AppSettings["BackupFilenameSpan"] ?? "Unique");
            var filename = framework.CurrentDatabase.TimestampFileName("zip", filenameSpan, out timestamp);

            // If no user password then set an anon user
            if (user == null)
            {
                // Without a user the backup runs under "admin" with no password; only the password
                // reaches BackupDatabase.
                user = new DatabaseBackupUser
                {
                    Username = "admin",
                    Password = null
                };
            }

            // Impersonate
            Exception lastException = null;
            // The identity is captured here, on the request thread, so the backup task can
            // impersonate the same account on a pool thread.
            var impersonatedUser = WindowsIdentity.GetCurrent();

            // Start the backup
            Task.Factory.StartNew(() =>
            {
                using (impersonatedUser.Impersonate())
                {
                    try
                    {
                        // Runs after the response has been returned, so success or failure shows
                        // only in the audit log and the error log.
                        framework.BackupDatabase(string.Format("{0}{1}", filePath, filename), user.Password, CompressionType.ZipFile, null, DatabaseBackupType.Full, true, ref lastException);

                        EventLogs(userId, "DatabaseBackup", "Full", ApiEventLogEntryType.MAINTENANCE_DATABASE_BACKUP, ApiEventLogDetailStatus.CompletedSuccessfully, framework, newValue: filename);
                    }
                    catch (Exception e)
                    {
                        log.ErrorFormat("Backup Failed: {0}", e.Message);
                        EventLogs(userId, "DatabaseBackup", string.Format("Full : {0}", e.Message), ApiEventLogEntryType.MAINTENANCE_DATABASE_BACKUP, ApiEventLogDetailStatus.CompletedWithErrors, framework);
                    }
                }
            });
            // Return the response to tell the user when the request was submitted
            return new DatabaseBackupInfo
            {
                FileName = filename,
                Submitted = timestamp.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz"),
                Message = "Backup Request Accepted: This may take awhile, depending on the database size, before the request is completed."
            };
        }        
       public bool CreateDemoData(string language, ActFramework framework)
        {
            var dbimport = GetDbImportManager(framework);
            if( dbimport != null )
            {
                // The method is found by name. A missing manager or method returns false instead
                // of throwing; exceptions from the call itself arrive wrapped in
                // TargetInvocationException.
                var method = dbimport.GetType().GetMethod("CreateDemoData");
                if (method != null)
                {
                    // The local date is converted to UTC, so the instant passed depends on the
                    // server's time zone.
                    DateTime? dt = new DateTime(2021, 08, 18).ToUniversalTime();
                    return (bool)method.Invoke(dbimport, new object[] { language, dt});
                }
            }
            return false;
        }

        public bool DeleteDatabaseBackups(Guid userId, string filename, ActFramework framework)
        {
            // Convert the savedFolder string into a DirectoryInfo class
            var directoryInfo = new DirectoryInfo(GetActDataFolder("Backup").PathSeparator());

            // Get the file from the client
            var file = directoryInfo.GetFiles(string.Format("*{0}", filename), SearchOption.AllDirectories).FirstOrDefault(f => f.Name == string.Format("{0}", filename) || f.Name == string.Format("__-{0}", filename));
            // The backup matches either its plain name or the same name with the "__-" prefix that
            // marks uploaded files. Subfolders are searched too, and the first match wins.
            if (file == null || !file.Exists)
            {
                return false;
            }

            try
            {
                // Delete the file
                file.Delete();
                EventLogs(userId, "DatabaseBackup", "Delete", ApiEventLogEntryType.MAINTENANCE_DATABASE_BACKUP, ApiEventLogDetailStatus.CompletedSuccessfully, framework, oldValue: filename);
                return true;
            }
            catch (Exception e)
            {
                EventLogs(userId, "DatabaseBackup", string.Format("Delete : {0}", e.Message), ApiEventLogEntryType.MAINTENANCE_DATABASE_BACKUP, ApiEventLogDetailStatus.CompletedWithErrors, framework);
                return false;
            }
        }

        public bool DeleteDemoData(ActFramework framework)
        {
            var dbimport = GetDbImportManager(framework);
            if (dbimport != null)
            {
                var method = dbimport.GetType().GetMethod("DeleteDemoData");
                if (method != null)
                {
                    return (bool)method.Invoke(dbimport, new object[0]);
                }
            }
            return false;
        }

        /// <summary>
        /// Writes one audit header row, then one detail row, through non-public framework methods
        /// found by reflection. The API enums are passed by member name, so they must keep the same
        /// names as the framework enums. Any missing type or method turns logging into a silent
        /// no-op.
        /// </summary>
        private static void EventLogs(Guid userId, string detailTitle, string details, ApiEventLogEntryType type, ApiEventLogDetailStatus status, ActFramework framework, string oldValue = null, string newValue = null)
        {
            // Get the ApiEventLogEntryType enum
            var dbType = framework.Database.GetType().Assembly.GetType("Act.Framework.Database.ApiEventLogEntryType");
            if (dbType == null)
            {
                return;
            }

            var method = framework.Database.GetType().GetMethod("InsertLogEvent", BindingFlags.Instance | BindingFlags.NonPublic);
            if (method == null)
            {
                return;
            }

            // Insert the log event
            var apiEventLogId = Convert.ToInt32(method.Invoke(framework.Database, new object[] { Enum.Parse(dbType, type.ToString()), "API", userId }), CultureInfo.InvariantCulture);
            // A non-positive id means no header row exists, so no detail is attached.
            if (apiEventLogId <= 0)
            {
                return;
            }

            // Grab the detail status type
            var detailType = framework.Database.GetType().Assembly.GetType("Act.Framework.Database.ApiEventLogDetailStatus");
            if (detailType == null)
            {
                return;
            }

            // Grab the method to insert an event detail
            var eventD = framework.Database.GetType().GetMethod("InsertEventDetail", BindingFlags.Instance | BindingFlags.NonPublic, null, new Type[] { typeof(int), detailType, typeof(string), typeof(string), typeof(string) }, null);
            if (eventD == null)
            {
                return;
            }

            // The detail text is "title : details", e.g. "DatabaseBackup : Full".
            eventD.Invoke(framework.Database, new object[] { apiEventLogId, Enum.Parse(detailType, status.ToString()), string.Format("{0} : {1}", detailTitle, details), oldValue, newValue });
        }

        public string GetActDataFolder(string subfolder)
        {
            var dataFolder = System.Configuration.ConfigurationManager.AppSettings["ActDataFolder"] ?? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), "ACT", "ACT Data");
            var folder = Path.Combine(dataFolder, subfolder);
            // Throws when the subfolder is missing, even if the data folder itself exists.
            if (!Directory.Exists(folder))
            {
                throw new DirectoryNotFoundException("Missing Act! data folder location in the web.config.  Sample: <add key=\"ActDataFolder\" value=\"C:\\Users\\Sample User\\Documents\\ACT\\ACT Data\" />");
            }

            return folder;
        }

        public LockResult GetCurrentDatabaseLockState(ActFramework framework)
        {
            var result = new LockResult(framework.ActDatabase.RetrieveDatabaseLockInfo());
            return result;
        }

        public IQueryable GetDatabaseBackups(ActFramework framework, ODataQueryOptions<DatabaseBackupInfo> options)
        {
            // Convert the savedFolder string into a DirectoryInfo class
            var directoryInfo = new DirectoryInfo(GetActDataFolder("Backup").PathSeparator());
            var files = directoryInfo.GetFiles("*.zip", SearchOption.AllDirectories);
            if (files.Length > 0)
            {
                // A leading "__-" marks an uploaded backup. It is removed from the shown name, so
                // an uploaded file and a local file can show the same FileName.
                var backups = files.Select<FileInfo, DatabaseBackupInfo>(file =>
                {
                    var backup = new DatabaseBackupInfo
                    {
                        FileName = file.Name.Replace("__-", string.Empty),
                        Created =
                            file.CreationTimeUtc.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz"),
                        IsUploaded = file.Name.IndexOf("__-", StringComparison.Ordinal) == 0
                    };

                    return backup;
                });

                return options.ApplyTo(backups.AsQueryable());
            }

            return files.AsQueryable();
        }

        public DatabaseBackupInfo GetDatabaseBackups(string filename)
        {
            // Locate the backup file
            var backupFolder = Path.GetFullPath(GetActDataFolder("Backup").PathSeparator());
            // The trailing separator keeps the prefix check from also matching a sibling folder
            // such as "Backup2".
            if (!backupFolder.EndsWith(Path.DirectorySeparatorChar.ToString(), StringComparison.Ordinal))
            {
                backupFolder += Path.DirectorySeparatorChar;
            }

            var file = new FileInfo(Path.GetFullPath(string.Format("{0}{1}", backupFolder, filename)));
            // GetFullPath has already resolved "..", so a name that leads outside the backup
            // folder returns null.
            if (!file.FullName.StartsWith(backupFolder, StringComparison.OrdinalIgnoreCase))
            {
                return null;
            }

            if (!file.Exists)
            {
                return null;
            }

            var backup = new DatabaseBackupInfo()
            {
                FileName = filename.Replace("__-", string.Empty),
                Created = file.CreationTimeUtc.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz"),
            };

            return backup;
        }

        private static ACTDatabase GetDatabasePadFile(string padFileName)
        {
            var deserializer = new XmlSerializer(typeof(ACTDatabase));
            return (ACTDatabase)deserializer.Deserialize(new FileStream(padFileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
        }

        public object GetDbImportManager(ActFramework framework)
        {
            // The PropertyInfo is cached per service instance. A failed lookup stays null and is
            // tried again on the next call.
            if (dbImportManagerInfo == null)
            {
                dbImportManagerInfo = framework.GetType().GetProperty("DatabaseImportManager");
            }
            return dbImportManagerInfo != null ? dbImportManagerInfo.GetValue(framework) : null;
        }

        public DDStatusType GetDemoDataStatus(ActFramework framework)
        {
            var dbimport = GetDbImportManager(framework);
            if (dbimport != null)
            {
                var prop = dbimport.GetType().GetProperty("DemoDataStatus");
                if (prop == null)
                {
                    // A missing property is treated the same as a status that was never set.
                    return DDStatusType.Nothing; // not available is same as never set.
                }
                return prop != null ? (DDStatusType)prop.GetValue(dbimport) : DDStatusType.Nothing;
            }
            return DDStatusType.Nothing;
        }

        public IQueryable GetOpenedSession(ActFramework framework, ODataQueryOptions<OpenSession> options)
        {
            // One row per user and host, e.g. two connections from the same user on the same
            // computer give one row with OpenConnections = 2.
            var sessions = framework.ActDatabase.GetSessionUsers().GroupBy(su => new { su.UserId, su.UserName, su.HostName }).Select(au => new OpenSession { UserId = au.Key.UserId, UserName = au.Key.UserName, ComputerName = au.Key.HostName, OpenConnections = au.Count() });
            // Null options return every row unfiltered.
            return options == null ? sessions.AsQueryable() : options.ApplyTo(sessions.AsQueryable());
        }

        public LockResult Lock(Guid userId, LockRequest request, ActFramework framework)
        {
            var currentState = GetCurrentDatabaseLockState(framework);
            // Only a full lock returns early, with no audit entry; a pending lock falls through to
            // the steps below.
            if (currentState.LockTypeId == DatabaseLockType.Locked)
            {
                return currentState;
            }

            // Maps the request reason to the framework enum by name. A name that
            // DatabaseLockReason lacks throws ArgumentException before anything is locked.
            var reason = (DatabaseLockReason)Enum.Parse(typeof(DatabaseLockReason), request.Reason.ToString());

            // Locks at once when the framework allows it; otherwise a pending lock is set with the
            // requested delay.
            if (framework.Database.CanILockImmediately())
            {
                try
                {
                    framework.Database.LockDatabase(reason, request.Comments);
                    EventLogs(userId, "DatabaseLock", reason.ToString(), ApiEventLogEntryType.MAINTENANCE_DATABASE_LOCK, ApiEventLogDetailStatus.CompletedSuccessfully,  framework, currentState.LockType, DatabaseLockType.Locked.ToString());
                }
                catch (Exception e)
                {
                    EventLogs(userId, "DatabaseLock", string.Format("{0} : {1}", reason.ToString(), e.Message), ApiEventLogEntryType.MAINTENANCE_DATABASE_LOCK, ApiEventLogDetailStatus.CompletedWithErrors, framework);
                }
                return GetCurrentDatabaseLockState(framework);
            }

            try
            {
                framework.Database.PendingLockDatabase(request.DelayUntilLock, reason, request.Comments);
                EventLogs(userId, "DatabaseLock", reason.ToString(), ApiEventLogEntryType.MAINTENANCE_DATABASE_PENDING_LOCK, ApiEventLogDetailStatus.InProgress, framework, currentState.LockType, DatabaseLockType.PendingLock.ToString());
                // Re-read after the pending lock is set, so the timer gets the Effective time and
                // user id the database recorded and the caller sees the pending state.
                currentState = GetCurrentDatabaseLockState(framework);
                // The wait runs on a task, so the request returns at once with the pending state.
                // The timer's due time is Effective minus UtcNow, so a lock effective 10 minutes
                // from now fires once after about 10 minutes, and the zero period keeps it from
                // repeating.
                var task = new Task(() =>
                {
                    if (currentState != null && currentState.LockTypeId == DatabaseLockType.PendingLock)
                    {
                        // If the pending lock time is set (which it always should be)
                        if (currentState.Effective.HasValue)
                        {
                            // Setup a timer to wait until that point, and then move to the actual lock (which sets a lock state)
#pragma warning disable CC0090 // Fix 'new' class instance that can be using
                            var execute = new Timer(lockout => MovePendingLockToLocked(userId, reason, request.Comments, framework), null, currentState.Effective.Value - DateTime.UtcNow, TimeSpan.Zero);
#pragma warning restore CC0090
                        }
                    }
                });
                task.Start();
                return currentState;
            }
            catch (Exception e)
            {
                EventLogs(userId, "DatabaseLock", string.Format("{0} : {1}", reason.ToString(), e.Message), ApiEventLogEntryType.MAINTENANCE_DATABASE_PENDING_LOCK, ApiEventLogDetailStatus.CompletedWithErrors, framework);
                // A failed pending lock is logged and passed to the caller. A failed immediate
                // lock is only logged, and the state read afterwards is returned.
                throw;
            }
        }

        private void MovePendingLockToLocked(Guid userId, DatabaseLockReason reason, string comments, ActFramework framework)
        {
            // Only the user who set the pending lock moves it to locked. The check uses a fresh
            // read from the database, so a lock unlocked since the timer was set stays unlocked.
            var currentState = GetCurrentDatabaseLockState(framework);
            if (currentState.UserId != userId || currentState.LockTypeId != DatabaseLockType.PendingLock)
            {
                return;
            }

            try
            {
                framework.Database.LockDatabase(reason, comments);
                EventLogs(userId, "DatabaseLock", reason.ToString(), ApiEventLogEntryType.MAINTENANCE_DATABASE_LOCK, ApiEventLogDetailStatus.CompletedSuccessfully, framework, currentState.LockType, DatabaseLockType.Locked.ToString());
            }
            catch (Exception e)
            {
                EventLogs(userId, "DatabaseLock", string.Format("{0} : {1}", reason.ToString(), e.Message), ApiEventLogEntryType.MAINTENANCE_DATABASE_LOCK, ApiEventLogDetailStatus.CompletedWithErrors, framework);
                // Runs from the timer callback, where nothing would catch a rethrow, so the
                // failure is only written to the audit log.
            }
        }

        public LockResult UnLock(Guid userId, ActFramework framework)
        {
            var currentState = GetCurrentDatabaseLockState(framework);
            if (currentState.LockTypeId == DatabaseLockType.Unlocked)
            {
                return currentState;
            }

            // The reason comes from the stored lock state. A null throws ArgumentNullException and
            // an unknown name throws ArgumentException, both before the unlock is tried.
            var reason = (DatabaseLockReason)Enum.Parse(typeof(DatabaseLockReason), currentState.Reason);

            try
            {
                framework.Database.UnlockDatabase();
                EventLogs(userId, "DatabaseLock", reason.ToString(), ApiEventLogEntryType.MAINTENANCE_DATABASE_UNLOCK, ApiEventLogDetailStatus.CompletedSuccessfully, framework, currentState.LockType, DatabaseLockType.Unlocked.ToString());
            }
            catch (Exception e)
            {
                EventLogs(userId, "DatabaseLock", string.Format("{0} : {1}", reason.ToString(), e.Message), ApiEventLogEntryType.MAINTENANCE_DATABASE_UNLOCK, ApiEventLogDetailStatus.CompletedWithErrors, framework);
            }
            // Re-read, so a failed unlock reports the state that is still in effect.
            return GetCurrentDatabaseLockState(framework);
        }
        #endregion IDatabaseService Implementation
    }
}
