using act.web.api.models.Notes;
using act.web.api.models.Utilities;
using Act.Framework;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;

namespace act.web.api.Services
{
    /// <summary>
    /// Interface that defines the NotesService contract.
    /// </summary>
    public interface INotesService
    {
        /// <summary>
        /// Gets a specified note.
        /// </summary>
        /// <param name="id">Note identifier.</param>
        /// <param name="format">Detail format to be used for serialization.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <returns>A note <see cref="models.Notes"/> model object.</returns>
        Note Get(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Gets a note by company.
        /// </summary>
        /// <param name="id">Company identifier.</param>
        /// <param name="format">Detail format to be used for serialization.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <param name="options">OData options.</param>
        /// <returns>A collection of <see cref="models.Notes"/> model objects.</returns>
        IQueryable GetByCompany(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Note> options, Pagination pagination);

        /// <summary>
        /// Gets notes by contact.
        /// </summary>
        /// <param name="contactId">Contact identifier.</param>
        /// <param name="format">Detail format to be used for serialization.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <param name="options">OData options.</param>
        /// <returns>A collection of <see cref="models.Notes"/> model objects.</returns>
        IQueryable GetByContact(Guid contactId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Note> options, Pagination pagination);

        /// <summary>
        /// Gets a note by group.
        /// </summary>
        /// <param name="id">Group identifier.</param>
        /// <param name="format">Detail format to be used for serialization.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <param name="options">OData options.</param>
        /// <returns>A collection of <see cref="models.Notes"/> model objects.</returns>
        IQueryable GetByGroup(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Note> options, Pagination pagination);

        /// <summary>
        /// Gets a note by opportunity.
        /// </summary>
        /// <param name="id">Opportunity identifier.</param>
        /// <param name="format">Detail format to be used for serialization.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <param name="options">OData options.</param>
        /// <returns>A collection of <see cref="models.Notes"/> model objects.</returns>
        IQueryable GetByOpportunity(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Note> options, Pagination pagination);

        /// <summary>
        /// Create a new note.
        /// </summary>
        /// <param name="note">A note to be created.</param>
        /// <param name="format">Detail format to be used for serialization.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <returns>A created note <see cref="models.Notes"/> model object.</returns>
        Note CreateNote(Note note, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Adds a contact to a specified note.
        /// </summary>
        /// <param name="noteId">Note identifier.</param>
        /// <param name="contactId">Contact identifier.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <param name="mappers">Mapper dependencies.</param>
        /// <returns>An updated <see cref="models.Notes"/> model object.</returns>
        Note AddContact(Guid noteId, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers);

        /// <summary>
        /// Removes a contact from a note.
        /// </summary>
        /// <param name="noteId">Note identifier.</param>
        /// <param name="contactId">Contact identifier.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <returns>True if the contact was removed. Otherwise, false.</returns>
        bool RemoveContact(Guid noteId, Guid contactId, ActFramework framework);

        /// <summary>
        /// Deletes a specified note.
        /// </summary>
        /// <param name="id">Note identifier.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <returns>True if the note was deleted. Otherwise, false.</returns>
        bool Delete(Guid id, ActFramework framework);

        /// <summary>
        /// Removes a contact note by the note identifier and the contact identifier.
        /// </summary>
        /// <param name="id">Note identifier.</param>
        /// <param name="contactId">Contact identifier.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <returns>True is the contact note is deleted for the specified contact identifier and the note identifier. Otherwise, false.</returns>
        bool DeleteContactNote(Guid id, Guid contactId, ActFramework framework);

        /// <summary>
        /// Updates a note and returns the result, serialized in the given detail format as Get and
        /// CreateNote do. No separate note identifier is passed, so the note model is the only
        /// place the target note can come from. The partial flag defaults to false, so a caller
        /// that leaves it out gets a full update; set it to true to apply a partial update, as with
        /// the partial flag on the other update contracts in these services. The framework supplies
        /// the database connection and the mappers convert between the domain note and the API
        /// model, as in every other member of this contract.
        /// </summary>
        Note Update(Note note, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);

        /// <summary>
        /// Gets a note domain entity.
        /// </summary>
        /// <param name="id">Note identifier.</param>
        /// <param name="framework"><see cref="ActFramework" /> object.</param>
        /// <returns>A note domain entity.</returns>
        Act.Framework.Notes.Note GetNoteDomainEntity(Guid id, ActFramework framework);
    }
}
