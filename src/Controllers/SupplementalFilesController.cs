using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Caching;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Web;
using System.Web.Http;
using System.Web.Http.Description;
using act.web.api.Attributes;
using act.web.api.Auth;
using act.web.api.Internal.Actions;
using act.web.api.Internal.Providers;
using act.web.api.models.Attachments;
using act.web.api.models.SupplementalFiles;
using act.web.api.models.Utilities;
using act.web.api.Security;
using act.web.api.Services;
using Act.Framework;
using Act.Framework.SupplementalFiles;
using Act.Shared.Collections;
using Microsoft.Ajax.Utilities;
using Microsoft.AspNet.OData.Query;
using Newtonsoft.Json;
using log4net;
using Act.Server.Contracts;
using Swashbuckle.Swagger.Annotations;
using Attachment = act.web.api.models.Attachments.Attachment;

namespace act.web.api.Controllers
{
    /// <summary>
    /// Controls the creation, deletion, and retrieval of supplemental files.
    /// </summary>
    public class SupplementalFilesController : BaseActAPIController
    {

        /// <summary>
        /// The attachment path
        /// </summary>
        private string attachmentPath;

        /// <summary>
        /// Initializes a new instance of the <see cref="SupplementalFilesController" /> class.
        /// </summary>
        /// <param name="service">The service.</param>
        /// <param name="logger">The logger.</param>
        public SupplementalFilesController(ISupplementalFileService service, ILog logger) : base(logger)
        {
            // The service supplies every file path, lookup, add and delete used by this
            // controller.
            Service = service;
        }

        /// <summary>
        /// Gets the service.
        /// </summary>
        /// <value>The service.</value>
        protected ISupplementalFileService Service { get; private set; }

        /// <summary>
        /// Returns an HTTP action result indicating a conflict has occured with creating the attachment.
        /// </summary>
        /// <param name="attachment">The attachment.</param>
        /// <returns>IHttpActionResult.</returns>
        private IHttpActionResult AttachmentConflict(Attachment attachment)
        {
            // The existing attachment is returned with the 409 so the caller knows which record
            // blocks the upload.
            return Content(HttpStatusCode.Conflict, new {message = "Attachment already exists.  Delete the existing attachment to continue.", attachment = attachment});
        }

        /// <summary>
        /// Gets the attachment path.
        /// </summary>
        /// <value>The attachment path.</value>
        public string AttachmentPath => attachmentPath ?? (attachmentPath = Service.FilePath("attachments", User.Framework));

        /// <summary>
        /// Deletes the specified attachments associated with a activity.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>IHttpActionResult.</returns>
        [Route("api/attachments/activities/{id}")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult DeleteByActivity(Guid id)
        {
            // An all-zero id is rejected before it reaches the service.
            if (id == Guid.Empty)
            {
                return BadRequest();
            }
            // A false result from the service is reported as 404, and true as 204.
            return !Service.DeleteActivityAttachments(User.Framework, id) ? (IHttpActionResult) NotFound() : NoContent();
        }

        /// <summary>
        /// Deletes the attachments for the specified Document.
        /// </summary>
        /// <param name="id">The document id.</param>
        /// <returns>IHttpActionResult.</returns>
        [Route("api/attachments/documents/{id}")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult DeleteByDocument(Guid id)
        {
            if (id == Guid.Empty)
            {
                return BadRequest();
            }
            // Document ids are deleted through the history attachment store.
            return !Service.DeleteHistoryAttachments(User.Framework, id) ? (IHttpActionResult) NotFound() : NoContent();
        }

        /// <summary>
        /// Deletes the specified attachments associated with a document.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>IHttpActionResult.</returns>
        [Route("api/attachments/history/{id}")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult DeleteByHistory(Guid id)
        {
            // History deletes share the document handler and its empty-id check.
            return DeleteByDocument(id);
        }

        /// <summary>
        /// Deletes the specified attachments associated with a note.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>IHttpActionResult.</returns>
        [Route("api/attachments/notes/{id}")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.NoContent, "NoContent indicates that the request has been successfully processed and that the response is intentionally blank.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult DeleteByNote(Guid id)
        {
            if (id == Guid.Empty)
            {
                return BadRequest();
            }
            // A false result means nothing was deleted for this note, reported as 404.
            return !Service.DeleteNoteAttachments(User.Framework, id) ? (IHttpActionResult) NotFound() : NoContent();
        }

        /// <summary>
        /// Streams the file content of an attachment tied to an activity, notice the similarities between this method and
        /// the document retrieval.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>IHttpActionResult.</returns>
        [Route("api/attachments/activities/{id:guid}", Name = "get:activityattachments")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetByActivity(Guid id)
        {
            // An all-zero id is refused before any lookup.
            if (id == Guid.Empty)
            {
                return BadRequest();
            }
            return StreamAttachment(Service.GetActivityAttachment(User.Framework, User.Instance.Mappers, id));
        }

        /// <summary>
        /// Initiates the download of a specific attachment that currently resides within a document.  The identifier returned by this method
        /// makes direct reference to the attachment record in the database.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>IHttpActionResult.</returns>
        [Route("api/attachments/documents/{id:guid}", Name = "get:documentsattachments")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetByDocument(Guid id)
        {
            if (id == Guid.Empty)
            {
                return BadRequest();
            }
            // Document downloads read from the history attachment store.
            return StreamAttachment(Service.GetHistoryAttachment(User.Framework, User.Instance.Mappers, id));
        }

        /// <summary>
        /// Initiates a download based on a specific document identifier.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>IHttpActionResult.</returns>
        [Route("api/attachments/history/{id:guid}", Name = "get:historyattachments")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetByHistory(Guid id)
        {
            // History downloads share the document handler and its empty-id check.
            return GetByDocument(id);
        }

        /// <summary>
        /// Initiates the download of the speciified attachment via a note.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>IHttpActionResult.</returns>
        [Route("api/attachments/notes/{id:guid}", Name = "get:noteattachments")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetByNote(Guid id)
        {
            if (id == Guid.Empty)
            {
                return BadRequest();
            }
            // Note downloads go through the same streaming path as activities and documents.
            return StreamAttachment(Service.GetNoteAttachment(User.Framework, User.Instance.Mappers, id));
        }

        /// <summary>
        /// Gets a layout definition either in XML or JSON format.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <returns>XML or JSON definition of layout.</returns>
        [Route("api/layouts/{filename}", Name = "get:layout")]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IHttpActionResult))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetLayoutDefinition(string filename)
        {
            // An empty name is rejected before the file-name checks.
            if (filename == string.Empty)
            {
                return BadRequest();
            }
            // The name must stay a single file name. Invalid file-name characters, which include
            // path separators, are rejected, and so are "." and "..".
            if (filename != null && (filename.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || filename == "." || filename == ".."))
            {
                return BadRequest();
            }
            var mediaType = Request.Headers.Accept.FirstOrDefault(f => f.MediaType == "application/json");
            // With no JSON entry found, mediaType is null and the XML branch runs.
            return mediaType?.MediaType == null ? StreamXmlLayoutDefinitions(filename, User.Framework) : StreamJsonLayoutDefinitions(filename, User.Framework);
        }


        /// <summary>
        /// Gets the layout definitions.
        /// </summary>
        /// <param name="options">The options.</param>
        /// <returns>Hashtable of Name and Scope.</returns>
        [Route("api/layouts", Name = "get:layouts")]
        [Paginated("get:layouts")]
        [ResponseType(typeof(IEnumerable<Layout>))]
        [SwaggerResponse(HttpStatusCode.OK, "OK indicates that the request succeeded and that the requested information is in the response.", typeof(IEnumerable<Layout>))]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        public IHttpActionResult GetLayoutDefinitions(ODataQueryOptions<Layout> options)
        {
            // A new Pagination is created for each request and handed to the service together with
            // the OData options.
            var paging = new Pagination();
            var results = Service.GetLayoutDefinitions(User.Framework, options, paging);
            // The same paging object goes on to PaginationContent to shape the paged response.
            return PaginationContent<Layout>(results, paging);
        }

        /// <summary>
        /// Posts the specified attachment to an *activity*, notice the similarities between this method and
        /// the document creation.
        /// </summary>
        /// <param name="id">The activity id.</param>
        /// <returns>Path to attachment</returns>
        [Route("api/attachments/activities/{id}")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Accepted, "Accepted indicates that the request has been accepted for processing, but the processing may or may not been completed.", typeof(Attachment))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Conflict, "Conflict indicates that the request could not be completed due to a conflict with the current state of the resource.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.UnsupportedMediaType, "UnsupportedMediaType indicates that the entity of the request is in a format not supported by the requested resource.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Attachment))]
        [MimeMultipartContentFilter]
        public async Task<IHttpActionResult> PostActivityAttachment(Guid id)
        {
            if (id == Guid.Empty)
            {
                return BadRequest();
            }

            // The existing attachment is checked before the body is read, so a duplicate upload is
            // refused without storing anything.
            var attachmentEntity = Service.GetActivityAttachment(User.Framework, User.Instance.Mappers, id);
            if (attachmentEntity?.Attachment != null)
            {
                // The 409 body includes the existing attachment, so the client can see what it
                // must delete first.
                return AttachmentConflict(attachmentEntity.Attachment);
            }

            // The request is passed to the result together with the name of the matching download
            // route, "get:activityattachments" (GetByActivity).
            var request = Request;
            var attachment = await StreamAttachmentAsync(id, AttachmentMate.Activity);
            return new AcceptedAttachmentActionResult(request, attachment, "get:activityattachments");
        }

        /// <summary>
        /// Posts the specified attachment to a document.
        /// </summary>
        /// <param name="id">The document id.</param>
        /// <returns>A path that represents where the attachment is post attached to.</returns>
        [Route("api/attachments/documents/{id}")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Accepted, "Accepted indicates that the request has been accepted for processing, but the processing may or may not been completed.", typeof(Attachment))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Conflict, "Conflict indicates that the request could not be completed due to a conflict with the current state of the resource.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.UnsupportedMediaType, "UnsupportedMediaType indicates that the entity of the request is in a format not supported by the requested resource.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Attachment))]
        [MimeMultipartContentFilter]
        public async Task<IHttpActionResult> PostDocumentAttachments(Guid id)
        {
            if (id == Guid.Empty)
            {
                return BadRequest();
            }
            
            // Documents and history share the history attachment store, so a document id is looked
            // up with GetHistoryAttachment.
            var attachmentEntity = Service.GetHistoryAttachment(User.Framework, User.Instance.Mappers, id);
            if (attachmentEntity?.Attachment != null)
            {
                return AttachmentConflict(attachmentEntity.Attachment);
            }

            var request = Request;
            var attachment = await StreamAttachmentAsync(id, AttachmentMate.Document);
            // Document uploads point at the history download route, which serves the same records
            // through GetByDocument.
            return new AcceptedAttachmentActionResult(request, attachment, "get:historyattachments");
        }

        /// <summary>
        /// Posts the specified attachment to a document.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>IHttpActionResult.</returns>
        [Route("api/attachments/history/{id}")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Accepted, "Accepted indicates that the request has been accepted for processing, but the processing may or may not been completed.", typeof(Attachment))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Conflict, "Conflict indicates that the request could not be completed due to a conflict with the current state of the resource.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.UnsupportedMediaType, "UnsupportedMediaType indicates that the entity of the request is in a format not supported by the requested resource.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Attachment))]
        [MimeMultipartContentFilter]
        public async Task<IHttpActionResult> PostHistoryAttachments(Guid id)
        {
            // History uploads follow exactly the same path as document uploads, conflict check
            // included.
            return await PostDocumentAttachments(id);
        }

        /// <summary>
        /// Posts the note attachment.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <returns>IHttpActionResult.</returns>
        [Route("api/attachments/notes/{id}")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Accepted, "Accepted indicates that the request has been accepted for processing, but the processing may or may not been completed.", typeof(Attachment))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Conflict, "Conflict indicates that the request could not be completed due to a conflict with the current state of the resource.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.UnsupportedMediaType, "UnsupportedMediaType indicates that the entity of the request is in a format not supported by the requested resource.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Attachment))]
        [MimeMultipartContentFilter]
        public async Task<IHttpActionResult> PostNoteAttachments(Guid id)
        {
            if (id == Guid.Empty)
            {
                return BadRequest();
            }

            // Notes get the same conflict check as activities and documents before any body is
            // read.
            var attachmentEntity = Service.GetNoteAttachment(User.Framework, User.Instance.Mappers, id);
            if (attachmentEntity?.Attachment != null)
            {
                return AttachmentConflict(attachmentEntity.Attachment);
            }

            var request = Request;
            // The note's upload goes through the same buffered multipart path, tagged as a note.
            var attachment = await StreamAttachmentAsync(id, AttachmentMate.Note);
            // The route name matches GetByNote.
            return new AcceptedAttachmentActionResult(request, attachment, "get:noteattachments");
        }

        /// <summary>
        /// Posts the templates.
        /// </summary>
        /// <returns>IHttpActionResult.</returns>
        [Route("api/templates")]
        [SwaggerResponseRemoveDefaults]
        [SwaggerResponse(HttpStatusCode.Accepted, "Accepted indicates that the request has been accepted for processing, but the processing may or may not been completed.", typeof(Attachment))]
        [SwaggerResponse(HttpStatusCode.BadRequest, "BadRequest indicates that the request could not be understood by the server. BadRequest is sent when no other error is applicable, or if the exact error is unknown or does not have its own error code.")]
        [SwaggerResponse(HttpStatusCode.Conflict, "Conflict indicates that the request could not be completed due to a conflict with the current state of the resource.")]
        [SwaggerResponse(HttpStatusCode.Unauthorized, "Unauthorized indicates that the requested resource requires authentication. The WWW-Authenticate header contains the details of how to perform the authentication.")]
        [SwaggerResponse(HttpStatusCode.UnsupportedMediaType, "UnsupportedMediaType indicates that the entity of the request is in a format not supported by the requested resource.")]
        [SwaggerResponse(HttpStatusCode.NotFound, "NotFound indicates that the requested resource does not exist on the server.")]
        [SwaggerResponse(HttpStatusCode.InternalServerError, "Unexpected error.")]
        [ResponseType(typeof(Attachment))]
        [MimeMultipartContentFilter]
        public async Task<IHttpActionResult> PostTemplates()
        {
            try
            {
                // Debug logging traces each template upload and its headers.
                log.Debug("TEMPLATES: File upload...");

                // This local variable hides the field of the same name. It points at the templates
                // folder and leaves the cached attachments path unset.
                var attachmentPath = Service.FilePath("templates", User.Framework);
                if (!Directory.Exists(attachmentPath))
                {
                    var message = string.Format("Path does not exists or you do not have permission to access it. PATH: {0}", attachmentPath);
                    log.Error(message);
                    // This exception is caught below and so reaches the client as a 400, not a
                    // 404.
                    throw new DirectoryNotFoundException(message);
                }

                log.DebugFormat("TEMPLATES: PATH: {0}", attachmentPath);
                // Uploaded template parts are written straight into the templates folder.
                var provider = new FileUploadDataStreamProvider(attachmentPath);

                // The request body is read unbuffered, and passing true lifts the configured
                // maximum request length for this read.
                var content = new StreamContent(HttpContext.Current.Request.GetBufferlessInputStream(true));
                //Copy headers over to new request
                foreach (var header in Request.Content.Headers)
                {
                    // Headers are copied without validation so that Content-Type, with its
                    // multipart boundary, reaches the parser exactly as sent.
                    content.Headers.TryAddWithoutValidation(header.Key, header.Value);
                    log.DebugFormat("TEMPLATE Header: Key:{0}, Value:{1}", header.Key.ToString(), header.Value.FirstOrDefault());

                }
                await content.ReadAsMultipartAsync(provider).ContinueWith(t => {
                    if (t.IsFaulted || t.IsCanceled)
                    {
                        throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, t.Exception));
                    }
                });
                // Success returns 204 with no body.
                return NoContent();
            }
            catch (Exception ex)
            {
                log.Error(ex.Message);
                // Any failure here, including a missing templates folder, is logged and reported
                // as 400.
                return BadRequest();
            }
        }

        /// <summary>
        /// Streams the attachment.
        /// </summary>
        /// <param name="attachmentEntity">The attachment entity.</param>
        /// <returns>IHttpActionResult.</returns>
        private IHttpActionResult StreamAttachment(AttachmentEntity attachmentEntity)
        {
            // A missing entity, a missing attachment or an attachment with no file name all give
            // 404.
            if (attachmentEntity == null || attachmentEntity.Attachment?.FileName == null)
            {
                return NotFound();
            }

            // The path comes from the stored attachment record. If the file is no longer on disk,
            // FileMode.Open throws rather than returning 404.
            var stream = new FileStream(attachmentEntity.Attachment.FileName, FileMode.Open, FileAccess.Read, FileShare.Read);

            //-- Build the response message for the file.
            var response = new HttpResponseMessage(HttpStatusCode.OK)
            {
                Content = new StreamContent(stream)
            };

            // Only the last path segment is sent as the download name, so the server-side folder
            // does not appear in the header.
            response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("attachment")
            {
                FileName = Path.GetFileName(attachmentEntity.Attachment.FileName)
            };
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/octet-stream");
            response.Content.Headers.ContentLength = stream.Length;
            return ResponseMessage(response);
        }

        /// <summary>
        /// Streams the attachment asynchronous.
        /// </summary>
        /// <param name="id">The identifier.</param>
        /// <param name="mate">The mate.</param>
        /// <returns>Task&lt;AttachmentEntity&gt;.</returns>
        /// <exception cref="System.Web.Http.HttpResponseException">Attachment already exist</exception>
        private async Task<AttachmentEntity> StreamAttachmentAsync(Guid id, AttachmentMate mate)
        {
            //-- Get the user session.
            var session = RequestContext.Principal as Principal;

            //-- We need to use the root temp path
            //   to avoid the permission issue
            //   with non-admins
            var tempPath = Service.TemporaryFolder;

            //-- Upload the file from the multi-part content.
            var provider = new UploadFormDataStreamProvider(tempPath, true);
            var attachment = await StreamAttachmentAsyncProvider().ReadAsMultipartAsync(provider).ContinueWith(t =>
            {
                if (t.IsFaulted || t.IsCanceled)
                {
                    throw new HttpResponseException(Request.CreateErrorResponse(HttpStatusCode.InternalServerError, t.Exception));
                }

                return provider.FileData.Select(i =>
                {
                    var info = new FileInfo(i.LocalFileName);
                    // The display name is the stored name cut at its last underscore, with the
                    // extension put back, so "report_x1.pdf" becomes "report.pdf". The stored name
                    // must contain an underscore: with none, LastIndexOf returns -1 and Substring
                    // throws.
                    var filename = string.Concat(info.Name.Substring(0, info.Name.LastIndexOf('_')), info.Extension);
                    // The saved path keeps the full stored name, underscore suffix included, while
                    // only the display name drops it.
                    var attachmentPath = Path.Combine(AttachmentPath, info.Name);
                    // Size in KB, rounded up: 1 byte gives 1, 1024 gives 1, 1025 gives 2, and 0
                    // gives 0.
                    var size = (info.Length + 1024 - 1)/1024;
                    return new AttachmentEntity
                    {
                        Id = id,
                        Attachment = new Attachment
                        {
                            DisplayName = filename,
                            FileExtension = info.Extension,
                            FileName = attachmentPath,
                            FileSize = size,
                            FileSizeDisplay = size + "KB",
                            TempPath = info.FullName
                        }
                    };
                }).First();
            });

            //-- Copy the file from the temp location to the attachments location.
            //   Be sure to adde the correct time session to the entire activity
            //   so we don't time out on a file copy for a longer duration.
            try
            {
                // The user session is extended for the length of the copy, so a large file does
                // not outlast it. The session is null when the principal is not a Principal, and
                // then this step is skipped.
                session.IfNotNull(p => p.BeginUserSession(ActUserInstance.TimeoutInMilliseconds));
                if (!Service.AddAttachment(User.Framework, mate, id, attachment.Attachment))
                {
                    // A false result from the service becomes a 409. This also covers another
                    // upload that lands between the conflict check in the caller and this add.
                    throw new HttpResponseException(HttpStatusCode.Conflict);
                }
            }
            finally
            {
                session.IfNotNull(p => p.EndUserSession());
                // The temporary file is deleted whether the add succeeds, returns false or throws.
                // The session is closed first.
                File.Delete(attachment.Attachment.TempPath);
            }

            //-- Return the response.
            return attachment;
        }

        /// <summary>
        /// We need to read an entire stream from memory.
        /// this makes a working with files that greater than 10MB possible.
        /// we have have had "malformed part body," which was taken care of within
        /// a server setting, using this alternate scheme.
        /// </summary>
        /// <returns>StreamContent.</returns>
        private StreamContent StreamAttachmentAsyncProvider()
        {
            // The whole request body is copied into memory here, so memory use grows with the size
            // of each upload. This buffering, plus the extra line written below, is the scheme the
            // summary credits with avoiding "malformed part body" errors on larger files.
            Stream preClonedStream = Request.Content.ReadAsStreamAsync().Result;

            var initialStream = new MemoryStream();
            preClonedStream.CopyTo(initialStream);
            // Seeking to the end makes the line below go after the received body rather than
            // overwrite its start.
            initialStream.Seek(0, SeekOrigin.End);

            // The writer is flushed but never disposed, because disposing a StreamWriter also
            // closes the MemoryStream it wraps, and the content below still has to read from it.
            var streamWriter = new StreamWriter(initialStream);
            streamWriter.WriteLine();
            streamWriter.Flush();

            // Rewind after the append so the multipart parser reads from the first byte.
            initialStream.Position = 0;

            StreamContent streamContent = new StreamContent(initialStream);
            foreach (var header in Request.Content.Headers)
            {
                // The original content headers, and Content-Type with its boundary in particular,
                // must travel with the copy, or ReadAsMultipartAsync cannot find the parts.
                streamContent.Headers.Add(header.Key, header.Value);
            }
            return streamContent;
        }

        /// <summary>
        /// Streams the XML layout definitions.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="framework">The framework.</param>
        /// <returns>IHttpActionResult.</returns>
        private IHttpActionResult StreamXmlLayoutDefinitions(string filename, ActFramework framework)
        {
            try
            {
                var stream = Service.GetLayout(filename, framework);
                if (stream != null)
                {
                    var response = new HttpResponseMessage(HttpStatusCode.OK)
                    {
                        Content = new StreamContent(stream)
                    };
                    response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("layout")
                    {
                        FileName = Path.GetFileName(filename)
                    };
                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/xml");
                    // Length needs a seekable stream from GetLayout. If the stream cannot seek,
                    // this throws and the catch turns it into a 404.
                    response.Content.Headers.ContentLength = stream.Length;
                    return ResponseMessage(response);
                }
            }
            catch
            {
                // ignored
            }
            // Reached both when GetLayout returns null and when any step above throws.
            return NotFound();
        }

        /// <summary>
        /// Streams the json layout definitions.
        /// </summary>
        /// <param name="filename">The filename.</param>
        /// <param name="framework">The framework.</param>
        /// <returns>IHttpActionResult.</returns>
        private IHttpActionResult StreamJsonLayoutDefinitions(string filename, ActFramework framework)
        {
            try
            {
                var stream = Service.GetLayout(filename, framework);
                if (stream != null)
                {
                    var xml = new System.Xml.XmlDocument();
                    // Loading fails on anything that is not well-formed XML; the catch below then
                    // turns that into a 404.
                    using (stream)
                    {
                        xml.Load(stream);
                    }
                    var jsonText = JsonConvert.SerializeXmlNode(xml, Newtonsoft.Json.Formatting.Indented);
                    jsonText = Regex.Replace(jsonText, @"/\*[^/]*/", string.Empty);
                    var response = new HttpResponseMessage(HttpStatusCode.OK)
                    {
                        Content = new StringContent(jsonText)
                    };
                    response.Content.Headers.ContentDisposition = new ContentDispositionHeaderValue("layout")
                    {
                        FileName = filename
                    };
                    response.Content.Headers.ContentType = new MediaTypeHeaderValue("application/json");
                    // The length is counted in UTF-8 bytes, the encoding StringContent uses by
                    // default, not in characters: "é" is 1 character but 2 bytes.
                    response.Content.Headers.ContentLength = Encoding.UTF8.GetByteCount(jsonText);
                    return ResponseMessage(response);
                }
            }
            catch
            {
                // ignored
            }
            // Reached both when GetLayout returns null and when loading, converting or building
            // the response throws.
            return NotFound();
        }
    }
}
