using System;
using System.Linq;
using System.Security.Cryptography;
using System.Web;
using System.Web.Hosting;
using Act.Framework;
using Act.Framework.Database;
using Act.Framework.Entities;
using Act.Framework.Extensions;
using act.web.api.models.Database;
using act.web.api.models.Utilities;
using Act.Framework.Serialization;
using Act.Server.Contracts;
using Microsoft.AspNet.OData.Query;
using Configuration = System.Configuration.Configuration;
using Database = act.web.api.models.Database;

namespace act.web.api.Services
{
    /// <summary>
    /// All members but GetActDataFolder and the filename overload of GetDatabaseBackups need an
    /// ActFramework.
    /// </summary>
    public interface IDatabaseService
    {
	    bool CreateDatabase(Guid userId, NewDatabaseRequest request, ActFramework framework);
	    DatabaseBackupInfo CreateDatabaseBackupsAsync(Guid userId, string baseUrl, DatabaseBackupUser user, ActFramework framework);
	    bool CreateDemoData(string language, ActFramework framework);
	    bool DeleteDatabaseBackups(Guid userId, string filename, ActFramework framework);
	    bool DeleteDemoData(ActFramework framework);
	    /// <summary>
	    /// This takes no framework, so it can be called before any database session exists.
	    /// </summary>
	    string GetActDataFolder(string subfolder);
	    Database.LockResult GetCurrentDatabaseLockState(ActFramework framework);
	    IQueryable GetDatabaseBackups(ActFramework framework, ODataQueryOptions<DatabaseBackupInfo> options);
	    /// <summary>
	    /// This overload looks up a single backup by file name, without a framework or OData
	    /// options.
	    /// </summary>
	    DatabaseBackupInfo GetDatabaseBackups(string filename);
	    DDStatusType GetDemoDataStatus(ActFramework framework);
	    IQueryable GetOpenedSession(ActFramework framework, ODataQueryOptions<OpenSession> options);
	    Database.LockResult Lock(Guid userId, LockRequest request, ActFramework framework);
	    /// <summary>
	    /// Unlike Lock, unlocking takes no request body, only the user id.
	    /// </summary>
	    Database.LockResult UnLock(Guid userId, ActFramework framework);
    }
}
