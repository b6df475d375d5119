using System.IO;
using Act.Framework;
using act.web.api.models.Utilities;
using Act.Framework.SupplementalFiles;
using act.web.api.models.Attachments;
using Act.SDK.Mapping;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using act.web.api.models.SupplementalFiles;

namespace act.web.api.Services
{
	/// <summary>
	/// Interface that defines the SupplementalFileService contract.
	/// </summary>
	public interface ISupplementalFileService
	{
		/// <summary>
		/// Gets the notes attachment.
		/// </summary>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="noteId">Note identifier.</param>
		/// <returns><see cref="AttachmentEntity"/>.</returns>
		AttachmentEntity GetNoteAttachment(ActFramework framework, IDictionary<Type, Mapper> mappers, Guid noteId);

		/// <summary>
		/// Deletes an attachment for a note.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>True if attachment deleted. Otherwise, false.</returns>
		bool DeleteNoteAttachments(ActFramework framework, Guid id);

		/// <summary>
		/// Gets the activity attachment.
		/// </summary>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="activityId">The activity identifier.</param>
		/// <returns><see cref="AttachmentEntity"/>.</returns>
		AttachmentEntity GetActivityAttachment(ActFramework framework, IDictionary<Type, Mapper> mappers, Guid activityId);


		/// <summary>
		/// Deletes the activity attachments.
		/// </summary>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="id">The identifier.</param>
		/// <returns>True if the attachments were deleted. Otherwise, false.</returns>
		bool DeleteActivityAttachments(ActFramework framework, Guid id);

		/// <summary>
		/// Gets the history attachment.
		/// </summary>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="mappers">Mapper dependencies.</param>
		/// <param name="historyId">The history identifier.</param>
		/// <returns><see cref="AttachmentEntity"/>.</returns>
		AttachmentEntity GetHistoryAttachment(ActFramework framework, IDictionary<Type, Mapper> mappers, Guid historyId);

		/// <summary>
		/// Deletes the history attachments.
		/// </summary> 
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="id">The identifier.</param>
		/// <returns>True if the attachments were deleted. Otherwise, false.</returns>
		bool DeleteHistoryAttachments(ActFramework framework, Guid id);

		/// <summary>
		/// Saves the attachment as a file in a temporary folder.
		/// </summary>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="associateTo">Generic object <see cref="AttachmentMate"/>.</param>
		/// <param name="id">Identifier.</param>
		/// <param name="attachment">Attachment object representing the file.</param>
		bool AddAttachment(ActFramework framework, AttachmentMate associateTo, Guid id, models.Attachments.Attachment attachment);

		/// <summary>
		/// Returns the full path to the supplemental file folder.
		/// </summary>
		/// <param name="folder">Folder name underneath the supplemental file path.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>Quaified path to the specified folder.</returns>
		string FilePath(string folder, ActFramework framework);

		/// <summary>
		/// Gets an existing layout for the entity.
		/// </summary>
		/// <param name="filename">Layout filename.</param>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <returns>The layout file stream <see cref="FileStream"/>.</returns>
		FileStream GetLayout(string filename, ActFramework framework);

		/// <summary>
		/// Retrieves a collection of layout definitions.
		/// </summary>
		/// <param name="framework"><see cref="ActFramework" /> object.</param>
		/// <param name="options">Options such as filter, sorting, etc.</param>
		/// <param name="pagination">Pagination settings.</param>
		/// <returns>A collection of <see cref="Layout"/>.</returns>
		IQueryable GetLayoutDefinitions(ActFramework framework, ODataQueryOptions<Layout> options, Pagination pagination);

		/// <summary>
		/// Gets the temporary folder.
		/// </summary>
		/// <value>The temporary folder.</value>
		string TemporaryFolder { get;}
	}
}
