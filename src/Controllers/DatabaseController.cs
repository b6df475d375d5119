#region Using Directives

using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Description;

using Act.Framework;
using act.web.api.Attributes;
using act.web.api.Internal.Actions;
using act.web.api.Internal.Providers;
using act.web.api.models.Database;
using act.web.api.Services;

using log4net;
using Microsoft.AspNet.OData;
using Microsoft.AspNet.OData.Query;
using Swashbuckle.Swagger.Annotations;

#endregion

namespace act.web.api.Controllers
{
    /// <summary>
    /// Handles database creation, backups, maintenance locks, demo data and open sessions. Every
    /// action acts through the caller's User.Framework. Only database creation and the backup
    /// routes carry RestrictedOnCloudDeployment; lock, demo data and session routes do not.
    /// </summary>
    public class DatabaseController : BaseActAPIController
    {
        #region Properties

        /// <summary>
        /// All database work is delegated to this service. The controller only maps its results to
        /// HTTP responses.
        /// </summary>
        private IDatabaseService Service { get; set; }

        #endregion

        #region Constructors

        /// <summary>
        /// The service and logger are supplied by the caller. The logger is handed to the base
        /// controller.
        /// </summary>
        public DatabaseController(IDatabaseService service , ILog logger)
            : base(logger)
        {
            Service = service;
        }

        #endregion

        #region Methods: Api

        /// <summary>
        /// Creates an empty ACT database
        /// </summary>
        /// <param name="database">Database.</param>
        /// <example>
        /// /api/database
        /// POST /api/database
        /// </example>
        [SwaggerResponse(HttpStatusCode.NoContent, Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.")]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [SwaggerResponseRemoveDefaults]
        [Route("api/database", Name = "post:database")]
        [RestrictedOnCloudDeployment]
        public IHttpActionResult PostDatabase(NewDatabaseRequest database)
        {
            if (database == null)
            {
                return BadRequest();
            }

            // A false result from the service answers 404, not 400. A null body has already been
            // turned away with 400.
            if(!Service.CreateDatabase(User.Instance.ID, database, User.Framework))
            {
                return NotFound();
            }

            return new CreatedNewDatabaseActionResult(Request);
        }

        /// <summary>
        /// Initiates a database backup
        /// </summary>
        /// <remarks>
        /// The backup process is asynchronous: thus meaning that this method will return prior to completion.
        /// If an attempt to save is made prior to the completion of the backup, a conflict response will be returned.
        /// In these cases, try again at a later time.
        /// </remarks>
        /// <param name="user">The <see cref="DatabaseBackupUser" /> instance submitted by the Client requesting the backup.</param>
        /// <response code="202">Accepted indicates that the request is accepted for processing, but the processing has not been completed.</response>
        /// <response code="400">BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.</response>
        /// <response code="401">Unauthorized indicates that the requested resource requires authentication.The WWW-Authenticate header contains the details of how to perform the authentication.</response>
        /// <response code="404">NotFound indicates that the requested resource does not exist on the server.</response>
        /// <response code="500">InternalServerError indicates that the service has encountered an unexpected condition that prevented it from fulfilling the request.</response>
        /// <example>POST /api/database/backups</example>
        [ResponseType(typeof(DatabaseBackupInfo))]
        [SwaggerResponse(HttpStatusCode.Accepted, Description = "Accepted indicates that the request is accepted for processing, but the processing has not been completed.", Type = typeof(DatabaseBackupUser))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [SwaggerResponseRemoveDefaults]
        [Route("api/database/backups", Name = "post:database-backup")]
        [RestrictedOnCloudDeployment]
        public IHttpActionResult PostDatabaseBackup(DatabaseBackupUser user)
        {
            // The backup runs after this call returns. A null result, or one without a file name,
            // is treated as a failed start.
            DatabaseBackupInfo info = Service.CreateDatabaseBackupsAsync(User.Instance.ID , Request.RequestUri.AbsoluteUri , user , User.Framework);

            if(string.IsNullOrWhiteSpace(info?.FileName))
            {
                return BadRequest("Unable to backupUser file, please contact your systems administrator");
            }

            // The 202 response points at "get:database-backup", so the client can fetch the backup
            // by the returned file name once it is finished.
            return new AcceptedDatabaseBackupActionResult(Request , info , "get:database-backup");
        }

        /// <summary>
        /// Uploads a database backup file to restore later
        /// </summary>
        /// <remarks>
        /// Issue a multi-part (multipart/form-data) request to upload a database backup file
        /// </remarks>
        /// <response code="202">Accepted indicates that the request is accepted for processing, but the processing has not been completed.</response>
        /// <response code="400">BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.</response>
        /// <response code="401">Unauthorized indicates that the requested resource requires authentication.The WWW-Authenticate header contains the details of how to perform the authentication.</response>
        /// <response code="404">NotFound indicates that the requested resource does not exist on the server.</response>
        /// <response code="500">InternalServerError indicates that the service has encountered an unexpected condition that prevented it from fulfilling the request.</response>
        /// <example>PUT /api/database/backups</example>
        [ResponseType(typeof(DatabaseBackupInfo))]
        [SwaggerResponse(HttpStatusCode.Accepted, Description = "Accepted indicates that the request is accepted for processing, but the processing has not been completed.", Type = typeof(DatabaseBackupUser))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [SwaggerResponseRemoveDefaults]
        [Route("api/database/backups", Name = "put:database-upload-backup")]
        [MimeMultipartContentFilter]
        [RestrictedOnCloudDeployment]
        public async Task<IHttpActionResult> PutDatabaseBackup()
        {
            // The returned record describes the stored upload file. The 202 response links it to
            // the "get:database-backup" route, keyed by that file name.
            DatabaseBackupInfo info = await StreamBackupFileAsync();
            
            return new AcceptedDatabaseBackupActionResult(Request , info , "get:database-backup");
        }

        /// <summary>
        /// Gets information about the database side's current lock state
        /// </summary>
        /// <response code="200">OK indicates that the request succeeded and that the requested information is in the response.</response>
        /// <response code="401">Unauthorized indicates that the requested resource requires authentication.The WWW-Authenticate header contains the details of how to perform the authentication.</response>
        /// <response code="500">InternalServerError indicates that the service has encountered an unexpected condition that prevented it from fulfilling the request.</response>
        /// <example>GET /api/database/maintenance/lock</example>
        [ResponseType(typeof(object))]
        [SwaggerResponse(HttpStatusCode.OK, Description = "OK indicates that the request succeeded and that the requested information is in the response.", Type = typeof(object))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/database/maintenance/lock", Name = "get:lock")]
        public IHttpActionResult GetLock()
        {
            // The lock state is returned exactly as the service supplies it, with no status
            // mapping.
            return Ok(Service.GetCurrentDatabaseLockState(User.Framework));
        }

        /// <summary>
        /// Attempts to acquire a database side ACT server lock
        /// </summary>
        /// <response code="200">OK indicates that the request succeeded and that the requested information is in the response.</response>
        /// <response code="202">Accepted indicates that the request was successfully received and is being processed.</response>
        /// <response code="401">Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.</response>
        /// <response code="500">InternalServerError indicates that the service has encountered an unexpected condition that prevented it from fulfilling the request.</response>
        /// <example>POST /api/database/maintenance/lock</example>
        [ResponseType(typeof(LockResult))]
        [SwaggerResponse(HttpStatusCode.OK, Description = "OK indicates that the request succeeded and that the requested information is in the response.", Type = typeof(LockResult))]
        [SwaggerResponse(HttpStatusCode.Accepted, Description = "Accepted indicates that the request was successfully received and is being processed.", Type = typeof(LockResult))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/database/maintenance/lock")]
        public IHttpActionResult PostLock(LockRequest content)
        {
            if (content == null)
            {
                return BadRequest();
            }

            // A fresh LockRequest copies only DelayUntilLock, Reason and Comments, so any other
            // values the client sends never reach the service.
            LockResult result = Service.Lock(User.Instance.ID , new LockRequest() { DelayUntilLock = content.DelayUntilLock , Reason = content.Reason , Comments = content.Comments} , User.Framework);

            // LockTypeId decides the status. NoLockActive gives 204. LockAttemptInProcess gives
            // 202, pointing the client at "get:lock" to poll. LockAttemptCompleted gives 200 with
            // the result.
            switch(result.LockTypeId)
            {
                case DatabaseLockType.NoLockActive:
                    return NoContent();
                case DatabaseLockType.LockAttemptInProcess:
                    return new AcceptedDatabaseLockResult(Request , result , "get:lock");
                case DatabaseLockType.LockAttemptCompleted:
                    return Ok(result);
            }

            // Any other LockTypeId value also answers 204.
            return NoContent();
        }

        /// <summary>
        /// Attempts to release a database side ACT server lock
        /// </summary>
        /// <response code="200">OK indicates that the request succeeded and that the requested information is in the response.</response>
        /// <response code="401">Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.</response>
        /// <response code="500">InternalServerError indicates that the service has encountered an unexpected condition that prevented it from fulfilling the request.</response>
        /// <example>POST /api/database/maintenance/unlock</example>
        [ResponseType(typeof(object))]
        [SwaggerResponse(HttpStatusCode.OK, Description = "OK indicates that the request succeeded and that the requested information is in the response.", Type = typeof(object))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/database/maintenance/unlock")]
        public IHttpActionResult PostUnlock()
        {
            // The unlock result is always returned as 200; this action never maps it to another
            // status.
            return Ok(Service.UnLock(User.Instance.ID , User.Framework));
        }

        /// <summary>
        /// Gets a list of database backups saved for this ACT database
        /// </summary>
        /// <param name="options">The <see cref="ODataQueryOptions" /> options.</param>
        /// <example>GET /api/database/backups</example>
        [ResponseType(typeof(DatabaseBackupInfo))]
        [SwaggerResponse(HttpStatusCode.OK, Description = "OK indicates that the request succeeded and that the requested information is in the response.", Type = typeof(DatabaseBackupInfo))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/database/backups", Name = "get:database-backups")]
        [RestrictedOnCloudDeployment]
        public IQueryable GetDatabaseBackups(ODataQueryOptions<DatabaseBackupInfo> options = null)
        {
            // options may be null when the client sends no query options. The returned IQueryable
            // is handed back as is.
            return Service.GetDatabaseBackups(User.Framework , options);
        }

        /// <summary>
        /// Gets a saved database backup
        /// </summary>
        /// <param name="filename">The backup file name.</param>
        /// <example>GET /api/database/backups/{filename}</example>
        [ResponseType(typeof(DatabaseBackupInfo))]
        [SwaggerResponse(HttpStatusCode.OK, Description = "OK indicates that the request succeeded and that the requested information is in the response.", Type = typeof(DatabaseBackupInfo))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/database/backups/{filename}", Name = "get:database-backup")]
        [RestrictedOnCloudDeployment]
        public IHttpActionResult GetDatabaseBackup(string filename)
        {
            // An empty or whitespace file name is rejected before any lookup.
            if(string.IsNullOrWhiteSpace(filename))
            {
                return BadRequest();
            }

            // This lookup takes only the file name, not User.Framework.
            DatabaseBackupInfo info = Service.GetDatabaseBackups(filename);

            // Both a null result and a record with a blank FileName count as "no such backup".
            if(string.IsNullOrWhiteSpace(info?.FileName))
            {
                return NotFound();
            }

            return Ok(info);
        }

        /// <summary>
        /// Deletes a saved database backup
        /// </summary>
        /// <param name="filename">The backup file name.</param>
        /// <example>DELETE /api/database/backups/{filename}</example>
        [SwaggerResponse(HttpStatusCode.NoContent, Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", Type = typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, Description = "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [SwaggerResponseRemoveDefaults]
        [Route("api/database/backups/{filename}", Name = "delete:database-backup")]
        [RestrictedOnCloudDeployment]
        public IHttpActionResult DeleteDatabaseBackup(string filename)
        {
            // An empty or whitespace file name is rejected before the service is called.
            if(string.IsNullOrWhiteSpace(filename))
            {
                return BadRequest();
            }

            // Any false result from the service, whatever its cause, answers 404.
            if(Service.DeleteDatabaseBackups(User.Instance.ID , filename , User.Framework))
            {
                return NoContent();
            }

            return NotFound();
        }

        /// <summary>
        /// Generates synthetic Deal Scenario data relative to the languages supported by the active client
        /// </summary>
        /// <response code="400">BadRequest indicates that the request could not be understood by the server.</response>
        /// <example>
        /// /api/database/demo-data
        /// POST /api/database/demo-data
        /// </example>
        [SwaggerResponse(HttpStatusCode.NoContent, Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", Type = typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [SwaggerResponseRemoveDefaults]
        [Route("api/database/demo-data", Name = "post:database-demo-data")]
        public IHttpActionResult PostDemoData()
        {
            // Demo data is generated for the caller's User.Language. A false result answers 400.
            if(!Service.CreateDemoData(User.Language , User.Framework))
            {
                return BadRequest();
            }

            return NoContent();
        }

        /// <summary>
        /// Gets the status of the current synthetic data
        /// </summary>
        /// <response code="200">OK indicates that the request succeeded and that the requested information is in the response.</response>
        /// <response code="401">Unauthorized indicates that the requested resource requires authentication.The WWW-Authenticate header contains the details of how to perform the authentication.</response>
        /// <response code="500">InternalServerError indicates that the service has encountered an unexpected condition that prevented it from fulfilling the request.</response>
        /// <example>
        /// GET /api/database/demo-data-status
        /// </example>
        [ResponseType(typeof(object))]
        [SwaggerResponse(HttpStatusCode.OK, Description = "OK indicates that the request succeeded and that the requested information is in the response.", Type = typeof(object))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [Route("api/database/demo-data-status", Name = "get:demo-data-status")]
        public IHttpActionResult GetDemoDataStatus()
        {
            // The status is turned into its string form and wrapped in SimpleValue, so the body is
            // an object holding the value rather than a bare string.
            SimpleValue<string> simpleValue = new SimpleValue<string>(Service.GetDemoDataStatus(User.Framework).ToString());

            return Ok(simpleValue);
        }

        /// <summary>
        /// Deletes the Current Synthetic Data
        /// </summary>
        /// <response code="400">BadRequest indicates that the request could not be understood by the server.</response>
        /// <example>
        /// /api/database/demo-data
        /// DELETE /api/database/demo-data
        /// </example>
        [SwaggerResponse(HttpStatusCode.NoContent, Description = "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", Type = typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, Description = "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [SwaggerResponseRemoveDefaults]
        [Route("api/database/demo-data", Name = "delete:database-demo-data")]
        public IHttpActionResult DeleteDemoData()
        {
            // A false result from the service answers 400, the same as a failed create.
            if(!Service.DeleteDemoData(User.Framework))
            {
                return BadRequest();
            }

            return NoContent();
        }

        [SwaggerResponse(HttpStatusCode.OK , Description = "OK indicates that the request succeeded and that the requested information is in the response." , Type = typeof(object))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, Description = "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, Description = "Unexpected error.")]
        [ResponseType(typeof(object))]
        [Route("api/opened/sessions", Name = "get:opened:sessions")]
        public IHttpActionResult GetOpenSessions(ODataQueryOptions<OpenSession> options)
        {
            // options are passed through unchanged, and the service's result is returned with 200.
            return Ok(Service.GetOpenedSession(User.Framework, options));
        }

        #endregion

        #region Methods: Helpers

        /// <summary>
        /// AsyncTask to Stream
        /// </summary>
        /// <exception cref="System.Web.Http.HttpResponseException">Thrown when reading the multipart content fails.</exception>
        private async Task<DatabaseBackupInfo> StreamBackupFileAsync()
        {
            // Uploaded parts are written to the "Backup" folder under the ACT data folder, the
            // same place the backup listing and lookup actions read from.
            string root = Service.GetActDataFolder("Backup");
            UploadFormDataStreamProvider provider = new UploadFormDataStreamProvider(root , false);
            StreamContent content = await StreamBackupFileAsyncProvider();
            // Backup records are built only after the multipart body has been fully read. A
            // faulted or cancelled read becomes a 500 response; for a cancelled read t.Exception
            // is null, so that response carries no exception detail.
            DatabaseBackupInfo info = await content.ReadAsMultipartAsync(provider).ContinueWith(t =>
                                                                                                {
                                                                                                    if(t.IsFaulted || t.IsCanceled)
                                                                                                    {
                                                                                                        throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError , t.Exception));
                                                                                                    }

                                                                                                    // Only the first file part is reported, even when
                                                                                                    // several were uploaded. With no file parts, First
                                                                                                    // throws, and the awaited task faults. FileName
                                                                                                    // holds the name only, without the Backup folder
                                                                                                    // path. Submitted is server local time with its UTC
                                                                                                    // offset in the "zzz" form, such as "+02:00".
                                                                                                    return provider.FileData.Select(i => new DatabaseBackupInfo
                                                                                                    {
                                                                                                        FileName = new FileInfo(i.LocalFileName).Name,
                                                                                                        Submitted = DateTime.Now.ToLocalTime().ToString("yyyy-MM-ddTHH:mm:sszzz"),
                                                                                                        Message = "Backup upload Request Accepted: This may take awhile, depending on the database size, before the request is completed."
                                                                                                    }).First();
                                                                                                });
            return info;
        }

        /// <summary>
        /// Copies the whole request body into memory and appends a line break, so the multipart
        /// reader gets a body whose closing boundary is always followed by a line end. The whole
        /// upload is held in memory, so its size is bounded by the memory available to the process.
        /// </summary>
        private async Task<StreamContent> StreamBackupFileAsyncProvider()
        {
            Stream stream = await Request.Content.ReadAsStreamAsync();
            MemoryStream memoryStream = new MemoryStream();
            stream.CopyTo(memoryStream);
            memoryStream.Seek(0 , SeekOrigin.End);
            // The writer is flushed and not disposed, because disposing it would also close
            // memoryStream before StreamContent reads it.
            StreamWriter writer = new StreamWriter(memoryStream);
            writer.WriteLine();
            writer.Flush();
            // StreamContent reads from the current position. Without this rewind the copied body
            // would be read as empty.
            memoryStream.Position = 0;
            StreamContent content = new StreamContent(memoryStream);
            // The original Content-Type, including its multipart boundary parameter, has to be
            // carried over. Without it, ReadAsMultipartAsync cannot split the copied body into
            // parts.
            foreach(var header in Request.Content.Headers)
            {
                content.Headers.Add(header.Key , header.Value);
            }

            return content;
        }

        #endregion
    }
}
