/*
 * Defines note operations for the API: create, read by id or as OData lists scoped to a company,
 * contact, group or opportunity, update, delete, and linking contacts to a note. The ActFramework
 * session and the mapper dictionary travel with each call. GetNoteDomainEntity returns the
 * framework note unmapped, for callers that work on the record directly.
 */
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
    public interface INotesService
    {
        Note AddContact(Guid noteId, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers);
        Note CreateNote(Note note, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers);
        bool Delete(Guid id, ActFramework framework);
        /// <summary>
        /// Takes a contact id as well as the note id, unlike Delete, so the deletion is tied to
        /// that contact. Neither delete takes mappers, since each returns only a bool.
        /// </summary>
        bool DeleteContactNote(Guid id, Guid contactId, ActFramework framework);
        Note Get(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers);
        IQueryable Get(DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Note> options, Pagination pagination);
        IQueryable GetByCompany(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Note> options, Pagination pagination);
        IQueryable GetByContact(Guid contactId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Note> options, Pagination pagination);
        IQueryable GetByGroup(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Note> options, Pagination pagination);
        IQueryable GetByOpportunity(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Note> options, Pagination pagination);
        Act.Framework.Notes.Note GetNoteDomainEntity(Guid id, ActFramework framework);
        bool RemoveContact(Guid noteId, Guid contactId, ActFramework framework);
        /// <summary>
        /// partial defaults to false, so omitting it selects the non-partial update.
        /// </summary>
        Note Update(Note note, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false);
    }
}
