using Act.Framework;
using Act.Framework.Companies;
using Act.Framework.ComponentModel;
using Act.Framework.Contacts;
using Act.Framework.Groups;
using Act.Framework.Notes;
using Act.Framework.Opportunities;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Act.SDK.Mapping.Exceptions;
using Act.Shared.Collections;
using act.web.api.Internal.Extensions.Types;
using act.web.api.models.Attachments;
using act.web.api.models.Companies;
using act.web.api.models.Contacts;
using act.web.api.models.Groups;
using act.web.api.models.Notes;
using act.web.api.models.Opportunities;
using act.web.api.models.Utilities;
using act.web.api.OData;
using Microsoft.AspNet.OData.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http.ModelBinding;
using Note = act.web.api.models.Notes.Note;

namespace act.web.api.Services
{
    /// <summary>
    /// Service class for Notes that provides functionality 
    /// exposed by the subroutes under the api/notes route.
    /// </summary>
    public class NotesService : INotesService
    {
        /// <summary>
        /// ApplyTo is limited to these four options. Other query options, such as $select or
        /// $expand, are not applied by this service.
        /// </summary>
        private const AllowedQueryOptions AppliedQueryOptions =
            AllowedQueryOptions.Filter | AllowedQueryOptions.OrderBy | AllowedQueryOptions.Top | AllowedQueryOptions.Skip;

        public Note AddContact(Guid noteId, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // GetNoteByID is non-public on NoteManager, so it is found by reflection. If the
            // lookup fails, the null-conditional call yields null, and so does the "as" cast for
            // any other result. Either way the note is treated as not found.
            Act.Framework.Notes.Note note = typeof(NoteManager).GetMethod("GetNoteByID", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(framework.Notes, new object[] { noteId }) as Act.Framework.Notes.Note;
            if (note != null)
            {
                // The contact must resolve, and it must not already be on the note. Adding a
                // contact that is already linked changes nothing and saves nothing.
                if (framework.Contacts.GetContactsByID(null, new[] { contactId }) != null && !note.ContactList.Cast<Act.Framework.Contacts.Contact>().Any(c => c.ID == contactId))
                {
                    List<Guid> contactIds = note.ContactList.Select(c => c.ID).ToList();
                    contactIds.Add(contactId);

                    // The whole list is reloaded from the ids rather than appended to, so
                    // ContactList holds only contacts that resolve.
                    note.ContactList = 
                        framework.Contacts.GetContactsByID(null, contactIds.ToArray());

                    // Save the note with the new relationship
                    framework.Notes.UpdateNote(note);
                }
            }

            // A note that was not found maps to null.
            return MapNote(note, mappers);
        }

        /// <summary>
        /// Creates a note based on a JSON body provided by the consumer.
        /// </summary>
        /// <param name="framework"></param>
        /// <param name="note"> Note to create</param>
        /// <param name="format">Format that tells the mapper how to process the request.</param>
        /// <param name="mappers"></param>
        /// <returns></returns>
        public Note CreateNote(Note note, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            Act.Framework.Notes.Note domainNote = framework.Notes.CreateNote();
            // Scalar fields are mapped first. MapComplexProperties then sets the owners, the type
            // and the relationships, and validates them before Update saves anything.
            mappers[typeof(Note)].MapToWithoutCustomFields(note, new FrameworkEntity<Act.Framework.Notes.Note>(domainNote), true, null, format);
            MapComplexProperties(ref domainNote, note, false, framework);
            domainNote.Update();
            return MapNote(domainNote, mappers, format);
        }

        /// <summary>
        /// Deletes a note.
        /// </summary>
        /// <param name="id">Unique identifier for the note to be deleted.</param>
        /// <param name="framework"></param>
        /// <returns>True if deleted, false otherwise.</returns>
        public bool Delete(Guid id, ActFramework framework)
        {
            Act.Framework.Notes.Note note = typeof(NoteManager).GetMethod("GetNoteByID", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(framework.Notes, new object[] { id }) as Act.Framework.Notes.Note;
            if (note != null)
            {
                try
                {
                    // Any exception from DeleteNote is swallowed. A failed delete and a missing
                    // note both return false.
                    framework.Notes.DeleteNote(note);
                    return true;
                }
                catch
                {
                    // handled below
                }
            }

            return false;
        }

        /// <summary>
        /// Deletes a contact's note.
        /// </summary>
        /// <param name="id">Unique identifier for the note to be deleted.</param>
        /// <param name="contactId">Unique identifier for the parent contact</param>
        /// <param name="framework"></param>
        /// <returns>True if deleted, false otherwise.</returns>
        public bool DeleteContactNote(Guid id, Guid contactId, ActFramework framework)
        {
            bool result = false;
            // The note is deleted only if it is among the given contact's notes. Unlike Delete,
            // exceptions from DeleteNote reach the caller.
            Act.Framework.Notes.Note note = GetContactNote(id, contactId, framework);
            if (note != null)
            {
                framework.Notes.DeleteNote(note);
                result = true;
            }

            return result;
        }

        /// <summary>
        /// Gets a Note by its identifier.
        /// </summary>
        /// <param name="id">Note identifier</param>
        /// <param name="format"></param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns>Note</returns>
        public Note Get(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // Any failure is reported as null, including an exception thrown inside GetNoteByID,
            // which reflection wraps as TargetInvocationException, and any mapping error.
            try
            {
                MethodInfo getNoteByID = typeof(NoteManager).GetMethod("GetNoteByID", BindingFlags.Instance | BindingFlags.NonPublic);
                if (getNoteByID != null)
                {
                    Act.Framework.Notes.Note note = getNoteByID.Invoke(framework.Notes, new object[] { id }) as Act.Framework.Notes.Note;
                    return MapNote(note, mappers, format);
                }
            }
            catch
            {
            }

            return null;
        }

        /// <summary>
        /// Get Notes for a Company.
        /// </summary>
        /// <param name="id">Company identifer</param>
        /// <param name="format"></param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <param name="options"></param>
        /// <param name="pagination"></param>
        /// <returns>List of notes</returns>
        public IQueryable GetByCompany(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Note> options, Pagination pagination)
        {
            IFilterCriteria[] filterCriteria = null;
            FilterQueryOption filter = options?.Filter;
            OrderByQueryOption orderBy = options?.OrderBy;
            NoteSortCriteria[] noteSortCriteria = null;
            // Sort criteria are bound before the company is looked up, so an invalid $orderby
            // fails even when the company does not exist.
            SortCriteria[] sortCriteria = ODataBinder.BindOrderBy<Note>(orderBy, mappers, framework);
            if (sortCriteria != null)
                noteSortCriteria = sortCriteria.Select(sort => new NoteSortCriteria((NoteFieldDescriptor)sort.Property, sort.Order)).ToArray();

            CompanyList companies = framework.Companies.GetCompaniesByID(null, new[] { id });
            // An unknown company yields an empty result with Count set to 0 rather than an error.
            if (companies == null || companies.Count == 0)
            {
                pagination.Count = 0;
                return new List<Note>().AsQueryable();
            }

            if (filter != null)
                filterCriteria = new[] { ODataBinder.Bind<Note>(filter.FilterClause.Expression, filter.Context.Model, mappers, framework) };

            // Only the first company returned for the id is used.
            var notes = framework.Notes.GetNotes(noteSortCriteria, companies[0], AggregationType.And, filterCriteria, false);

            IQueryable<Note> data = MapList(notes, mappers, options, pagination, format).AsQueryable();
            // Without query options, the mapped list is returned as is.
            return options != null ? options.ApplyTo(data, AppliedQueryOptions) : data;
        }

        /// <summary>
        /// Get Notes for Contact.
        /// </summary>
        /// <param name="contactId">Contact identifer</param>
        /// <param name="format"></param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <param name="options"></param>
        /// <param name="pagination"></param>
        /// <returns>List of notes</returns>
        public IQueryable GetByContact(Guid contactId, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Note> options, Pagination pagination)
        {
            FilterQueryOption filter = options?.Filter;
            OrderByQueryOption orderBy = options?.OrderBy;
            NoteSortCriteria[] noteSortCriteria = null;
            SortCriteria[] sortCriteria = ODataBinder.BindOrderBy<Note>(orderBy, mappers, framework);
            if (sortCriteria != null)
                noteSortCriteria = sortCriteria.Select(sort => new NoteSortCriteria((NoteFieldDescriptor)sort.Property, sort.Order)).ToArray();

            ContactList contacts = framework.Contacts.GetContactsByID(null, new[] { contactId });

            if (contacts == null || contacts.Count == 0)
            {
                pagination.Count = 0;
                return new List<Note>().AsQueryable();
            }

            NoteList notes = null;
            if (filter != null)
            {
                IFilterCriteria filterCriteria = ODataBinder.Bind<Note>(filter.FilterClause.Expression, filter.Context.Model, mappers, framework);
                if (filterCriteria != null)
                {
                    notes = framework.Notes.GetNotes(noteSortCriteria, contacts[0], new[] { filterCriteria });
                }
                else
                {
                    // Unlike the company, group and opportunity lists, a $filter that cannot be
                    // bound is rejected here with an ArgumentException.
                    throw new ArgumentException("Unable to process filter");
                }
            }
            else
            {
                notes = framework.Notes.GetNotes(noteSortCriteria, contacts[0]);
            }

            IQueryable<Note> data = MapList(notes, mappers, options, pagination, format).AsQueryable();
            return options != null ? options.ApplyTo(data, AppliedQueryOptions) : data;
        }

        /// <summary>
        /// Get Notes for Group.
        /// </summary>
        /// <param name="id">Group identifer</param>
        /// <param name="format"></param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <param name="options"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        public IQueryable GetByGroup(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Note> options, Pagination pagination)
        {
            IFilterCriteria[] filterCriteria = null;
            FilterQueryOption filter = options?.Filter;
            OrderByQueryOption orderBy = options?.OrderBy;
            NoteSortCriteria[] noteSortCriteria = null;
            SortCriteria[] sortCriteria = ODataBinder.BindOrderBy<Note>(orderBy, mappers, framework);
            if (sortCriteria != null)
                noteSortCriteria = sortCriteria.Select(sort => new NoteSortCriteria((NoteFieldDescriptor)sort.Property, sort.Order)).ToArray();

            GroupList groups = framework.Groups.GetGroupsByID(null, new[] { id });
            if (groups == null || groups.Count == 0)
            {
                pagination.Count = 0;
                return new List<Note>().AsQueryable();
            }

            if (filter != null)
                filterCriteria = new[] { ODataBinder.Bind<Note>(filter.FilterClause.Expression, filter.Context.Model, mappers, framework) };

            var notes = framework.Notes.GetNotes(noteSortCriteria, groups[0], AggregationType.And, filterCriteria, false);

            IQueryable<Note> data = MapList(notes, mappers, options, pagination, format).AsQueryable();
            return options != null ? options.ApplyTo(data, AppliedQueryOptions) : data;
        }

        /// <summary>
        /// Get Notes for Opportunity.
        /// </summary>
        /// <param name="id">Opportunity identifer</param>
        /// <param name="format"></param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <param name="options"></param>
        /// <param name="pagination"></param>
        /// <returns></returns>
        public IQueryable GetByOpportunity(Guid id, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Note> options, Pagination pagination)
        {
            IFilterCriteria[] filterCriteria = null;
            FilterQueryOption filter = options?.Filter;
            OrderByQueryOption orderBy = options?.OrderBy;
            NoteSortCriteria[] noteSortCriteria = null;
            SortCriteria[] sortCriteria = ODataBinder.BindOrderBy<Note>(orderBy, mappers, framework);
            if (sortCriteria != null)
                noteSortCriteria = sortCriteria.Select(sort => new NoteSortCriteria((NoteFieldDescriptor)sort.Property, sort.Order)).ToArray();

            OpportunityList opportunities = framework.Opportunities.GetOpportunitiesByID(null, new[] { id });
            if (opportunities == null || opportunities.Count == 0)
            {
                pagination.Count = 0;
                return new List<Note>().AsQueryable();
            }

            if (filter != null)
                filterCriteria = new[] { ODataBinder.Bind<Note>(filter.FilterClause.Expression, filter.Context.Model, mappers, framework) };

            var notes = framework.Notes.GetNotes(noteSortCriteria, opportunities[0], filterCriteria, false);

            IQueryable<Note> data = MapList(notes, mappers, options, pagination, format).AsQueryable();
            return options != null ? options.ApplyTo(data, AppliedQueryOptions) : data;
        }

        private Act.Framework.Notes.Note GetContactNote(Guid id, Guid contactId, ActFramework framework)
        {
            Act.Framework.Notes.Note note = null;

            ContactList contacts = framework.Contacts.GetContactsByID(null, new[] { contactId });
            // A contact id with no match returns null instead of searching notes.
            if (contacts.Count == 0)
                return null;

            Act.Framework.Notes.NoteList notes = framework.Notes.GetNotes(null, contacts[0]);
            // Keys and the list share positions, so the index of the id in Keys selects the note.
            // An id that is absent gives -1 and returns null.
            int index = Array.IndexOf(notes.Keys, id);
            if (index > -1)
                note = notes[index];

            return note;
        }

        public Act.Framework.Notes.Note GetNoteDomainEntity(Guid id, ActFramework framework)
        {
            try
            {
                // Any exception, including one thrown by GetNoteByID, yields null.
                return typeof(NoteManager).GetMethod("GetNoteByID", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(framework.Notes, new object[] { id }) as Act.Framework.Notes.Note;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Map complex properties.
        /// </summary>
        /// <param name="domainNote"></param>
        /// <param name="note"></param>
        /// <param name="partial"></param>
        /// <param name="framework"></param>
        private void MapComplexProperties(ref Act.Framework.Notes.Note domainNote, Note note, bool partial, ActFramework framework)
        {
            ModelStateDictionary entityErrors = new ModelStateDictionary();
            IDelta delta = note;

            // The current user becomes the creator only when none is set yet, so an update keeps
            // the original creator.
            domainNote.CreateUserID = (domainNote.CreateUserID == Guid.Empty) ? framework.CurrentUser.ID : domainNote.CreateUserID;
            // An empty ManageUserID in the request falls back to the creator. For example, an
            // empty value on a note created by user A makes A the manager.
            domainNote.ManageUserID = (note.ManageUserID != Guid.Empty) ? note.ManageUserID : domainNote.CreateUserID;

            List<Act.Framework.Notes.NoteType> noteTypes = framework.Notes.GetNoteTypes().ToList();
            Act.Framework.Notes.NoteType noteType = noteTypes.FirstOrDefault(t => t.NoteTypeId == note.NoteTypeID);
            // An unknown NoteTypeID falls back to the first available note type. If there are no
            // note types at all, NoteType becomes null.
            domainNote.NoteType = noteType ?? noteTypes.FirstOrDefault();

            // In partial mode, only the relationship lists named in ChangedProperties are
            // replaced. In full mode, every list is rebuilt, and a list that is null in the
            // request clears that relationship.
            if (!partial || delta.ChangedProperties.Contains(nameof(note.Companies)))
            {
                Guid[] companyIds = note.Companies != null ? note.Companies.Select(c => c.ID).ToArray() : new Guid[] { };
                domainNote.CompanyList = framework.Companies.GetCompaniesByID(null, companyIds);
            }
            if (!partial ||
                 delta.ChangedProperties.Contains(nameof(note.Contacts)))
            {
                Guid[] contactIds = note.Contacts != null ? note.Contacts.Select(c => c.ID).ToArray() : new Guid[] { };
                domainNote.ContactList = framework.Contacts.GetContactsByID(null, contactIds);
            }
            if (!partial || delta.ChangedProperties.Contains(nameof(note.Groups)))
            {
                Guid[] groupIds = note.Groups != null ? note.Groups.Select(g => g.ID).ToArray() : new Guid[] { };
                domainNote.GroupList = framework.Groups.GetGroupsByID(null, groupIds);
            }
            if (!partial || delta.ChangedProperties.Contains(nameof(note.Opportunities)))
            {
                Guid[] opportunityIds = note.Opportunities != null ? note.Opportunities.Select(o => o.ID).ToArray() : new Guid[] { };
                domainNote.OpportunityList = framework.Opportunities.GetOpportunitiesByID(null, opportunityIds);
            }

            // This runs after all four lists are assigned, so in a partial update the lists left
            // untouched still count towards the rule.
            if (!IsRelationshipValid(domainNote))
            {
                entityErrors.AddModelError("Relationships", "At least one of these (Companies, Contacts, Groups, or Opportunities) requires an item");
            }

            if (entityErrors.Count > 0)
            {
                // Throwing here stops CreateNote and Update before they save. A note with no
                // company, contact, group or opportunity is never stored.
                throw new ModelStateException("Model validation exceptions") { ModelState = entityErrors };
            }
        }

        private static bool IsRelationshipValid(Act.Framework.Notes.Note note)
        {
            // all possibilities
            return note.CompanyList != null && note.CompanyList.Count > 0 ||
                note.ContactList != null && note.ContactList.Count > 0 ||
                note.GroupList != null && note.GroupList.Count > 0 ||
                note.OpportunityList != null && note.OpportunityList.Count > 0;
        }
        protected List<Note> MapList(NoteList list, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Note> options, Pagination pagination, DetailFormats format = DetailFormats.Summary)
        {
            // The range is taken from the domain list before mapping, so only those notes are
            // mapped. The cast requires NoteList to be an IList<IData>; otherwise an
            // InvalidCastException is thrown.
            var notes = CollectionExtension.GetRangeImpl<IData>((IList<IData>)list, options, pagination).Cast<Act.Framework.Notes.Note>();
            return notes.Select(h => MapNote(h, mappers, format)).ToList();
        }

        protected Note MapNote(Act.Framework.Notes.Note domainNote, IDictionary<Type, Mapper> mappers, DetailFormats format = DetailFormats.Summary)
        {
            // A null domain note maps to null, which lets callers pass a lookup result straight
            // through.
            if (domainNote == null) { return null; }

            Note note = mappers[typeof(Note)].MapFromWithoutCustomFields<Note, Act.SDK.Mapping.FrameworkEntity<Act.Framework.Notes.Note>, Act.Framework.Notes.Note>(new Act.SDK.Mapping.FrameworkEntity<Act.Framework.Notes.Note>(domainNote), null, format);

            // Map the complex object properties

            if (domainNote.CompanyList != null && domainNote.CompanyList.Count > 0)
                note.Companies = domainNote.CompanyList.Cast<Act.Framework.Companies.Company>().Select(c => mappers[typeof(EmbeddedCompany)].MapFromWithoutCustomFields
                    <EmbeddedCompany, Act.SDK.Mapping.FrameworkEntity<Act.Framework.Companies.Company>, Act.Framework.Companies.Company>(new Act.SDK.Mapping.FrameworkEntity<Act.Framework.Companies.Company>(c), null, format)).ToList();

            // Contacts, groups, opportunities and the attachment are mapped without the requested
            // format, so only companies honour it.
            if (domainNote.ContactList != null && domainNote.ContactList.Count > 0)
                note.Contacts = domainNote.ContactList.Cast<Act.Framework.Contacts.Contact>().Select(c => mappers[typeof(EmbeddedContact)].MapFromWithoutCustomFields
                    <EmbeddedContact, Act.SDK.Mapping.FrameworkEntity<Act.Framework.Contacts.Contact>, Act.Framework.Contacts.Contact>(new Act.SDK.Mapping.FrameworkEntity<Act.Framework.Contacts.Contact>(c), null)).ToList();

            if (domainNote.GroupList != null && domainNote.GroupList.Count > 0)
                note.Groups = domainNote.GroupList.Cast<Act.Framework.Groups.Group>().Select(g => mappers[typeof(EmbeddedGroup)].MapFromWithoutCustomFields
                    <EmbeddedGroup, Act.SDK.Mapping.FrameworkEntity<Act.Framework.Groups.Group>, Act.Framework.Groups.Group>(new Act.SDK.Mapping.FrameworkEntity<Act.Framework.Groups.Group>(g), null)).ToList();

            if (domainNote.OpportunityList != null && domainNote.OpportunityList.Count > 0)
                note.Opportunities = domainNote.OpportunityList.Cast<Act.Framework.Opportunities.Opportunity>().Select(o => mappers[typeof(EmbeddedOpportunity)].MapFromWithoutCustomFields
                    <EmbeddedOpportunity, Act.SDK.Mapping.FrameworkEntity<Act.Framework.Opportunities.Opportunity>, Act.Framework.Opportunities.Opportunity>(new Act.SDK.Mapping.FrameworkEntity<Act.Framework.Opportunities.Opportunity>(o), null)).ToList();

            if (domainNote.Attachment != null)
                note.Attachment = mappers[typeof(Attachment)].MapFromWithoutCustomFields
                    <Attachment, Act.SDK.Mapping.FrameworkEntity<Act.Framework.SupplementalFiles.Attachment>, Act.Framework.SupplementalFiles.Attachment>(new Act.SDK.Mapping.FrameworkEntity<Act.Framework.SupplementalFiles.Attachment>(domainNote.Attachment), null);

            return note;
        }

        /// <summary>
        /// Removes an contact's  relationship from the note.
        /// </summary>
        /// <param name="noteId">The unique ID of the note being updated</param>
        /// <param name="contactId">The unique ID of the contact to remove</param>
        /// <param name="framework"></param>
        /// <returns>true if the note's association with the contact was removed.</returns>
        public bool RemoveContact(Guid noteId, Guid contactId, ActFramework framework)
        {
            Act.Framework.Notes.Note note = typeof(NoteManager).GetMethod("GetNoteByID", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(framework.Notes, new object[] { noteId }) as Act.Framework.Notes.Note;
            if (note != null)
            {
                // Nothing is saved when the contact is not on the note, and the method then
                // returns false.
                if (framework.Contacts.GetContactsByID(null, new[] { contactId }) != null && note.ContactList.Cast<Act.Framework.Contacts.Contact>().Any(c => c.ID == contactId))
                {
                    List<Guid> contactIds = note.ContactList.Select(c => c.ID).ToList();
                    // List.Remove drops only the first matching id.
                    contactIds.Remove(contactId);

                    note.ContactList =
                        framework.Contacts.GetContactsByID(null, contactIds.ToArray());

                    // Save the note with the new relationship
                    framework.Notes.UpdateNote(note);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Updates a Note.
        /// </summary>
        /// <param name="note"></param>
        /// <param name="format"></param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <param name="partial"></param>
        /// <returns></returns>
        public Note Update(Note note, DetailFormats format, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false)
        {
            // The note is looked up by the id carried in the request body.
            Act.Framework.Notes.Note domainNote = 
                typeof(NoteManager).GetMethod("GetNoteByID", BindingFlags.Instance | BindingFlags.NonPublic)?.Invoke(framework.Notes, new object[] { note.ID }) as Act.Framework.Notes.Note;
            // A missing note returns null without mapping anything.
            if (domainNote == null) { return null; }

            mappers[typeof(Note)].MapToWithoutCustomFields(note, new Act.SDK.Mapping.FrameworkEntity<Act.Framework.Notes.Note>(domainNote), partial, null, format);
            MapComplexProperties(ref domainNote, note, partial, framework);

            framework.Notes.UpdateNote(domainNote);

            // The response is remapped from the saved domain note, so it shows the relationships
            // as they were resolved, not as they were sent.
            note = MapNote(domainNote, mappers, format);

            return note;
        }
    }
}
