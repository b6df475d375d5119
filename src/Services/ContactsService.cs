/*
 * Implements the web API's contact operations on top of a caller-supplied ActFramework session. It
 * reads contacts in several ways: all of them, by id, by company, group or opportunity, by
 * proximity, or as secondaries of a primary. It also creates, duplicates, updates and deletes
 * contacts, and edits their company, group and opportunity links, access levels and web-link
 * groups. Reads bind OData $orderby, and sometimes $filter, into Act criteria, page the results
 * with GetRangeImpl, map each entity through MapContactsFromEntities, and then call ApplyTo while
 * telling it to ignore the options already handled. Writes follow one order: generic mapper, then
 * SetNonMappableProperties (record manager, name parts, company link), then phone numbers, then
 * Update, then a fresh mapping back. Several Act members are reached by reflection, so the code
 * still runs when those members are absent.
 */
using Microsoft.AspNet.OData.Query;
using Microsoft.OData.Edm;
using Microsoft.OData.UriParser;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Http.ModelBinding;
using Act.Framework;
using Act.Framework.ComponentModel;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Database;
using Act.Framework.Entities;
using Act.Framework.Groups;
using Act.Framework.Lookups;
using Act.Framework.MutableEntities;
using Act.Framework.Opportunities;
using Act.Framework.Phones;
using Act.Framework.Users;
using Act.Server.Contracts;
using Act.Shared.Collections;
using Act.Shared.Config;
using act.web.api.Internal.Extensions.Types;
using act.web.api.Internal.Extensions.Types.Strings;
using act.web.api.Models;
using act.web.api.models;
using act.web.api.models.Users;
using act.web.api.models.Utilities;
using act.web.api.OData;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Act.SDK.Mapping.Exceptions;
using log4net;

using CollectionExtension = act.web.api.Internal.Extensions.Types.CollectionExtension;
using TypeExtensions = act.web.api.Internal.Extensions.Types.TypeExtensions;
using HyperLinks = act.web.api.models.Users.HyperLinks;
using System.Reflection;

namespace act.web.api.Services
{
    /// <summary>
    /// Holds only its two injected services. The caller's framework session and the mapper
    /// dictionary, keyed by model type, arrive as arguments on every call, so per-user context
    /// lives in those arguments rather than in the instance.
    /// </summary>
    public class ContactsService : IContactsService
    {
        /// <summary>
        /// Used by DuplicateContacts to record per-field, company-link and save failures without
        /// aborting the rest of the batch.
        /// </summary>
        private readonly ILog log;
        /// <summary>
        /// Converts Act accessors into API accessor models for GetContactAccessLevel.
        /// </summary>
        private readonly IAccessorService accessorServices;

        /// <summary>
        /// Creates a 'Secondary' contact using the 'Primary' contact as the template. This contact IS NOT saved to the database.
        /// <param name="primaryContactId"></param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns>Contact</returns>
        /// </summary>
        public models.Contacts.Contact CreateSecondary(Guid primaryContactId, ref bool hasExceededLimit, 
            models.Contacts.Contact contact, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // Looks the primary up by id with no sort. The cast plus FirstOrDefault turns an
            // unknown id into null, which ends the call before any secondary is created.
            var sourceContact = framework.Contacts.GetContactsByID(null, primaryContactId).Cast<Act.Framework.Contacts.Contact>().FirstOrDefault();

            if (sourceContact == null)
            {
                return null;
            }

            // CreateSecondaryContact builds the new entity using the primary as a template. The
            // request body is mapped onto it afterwards.
            var domainContact = framework.Contacts.CreateSecondaryContact(sourceContact);
            var contactMapper = mappers[typeof(models.Contacts.Contact)];

            // ContactLimit and CurrentContactCount are read by reflection on the runtime type of
            // ActDatabase, so a database type without them leaves both lookups null and the check
            // is skipped. A value that is not an int becomes null through 'as int?', and
            // comparisons with null are false. Example: a limit of 500 and a count of 500 gives
            // 500 >= 500, so hasExceededLimit becomes true. The contact is still built and
            // updated; acting on the flag is left to the caller.
            var contactLimitProp = framework.ActDatabase.GetType().GetProperty("ContactLimit");
            var contactCountProp = framework.ActDatabase.GetType().GetProperty("CurrentContactCount");
            if (contactLimitProp != null || contactCountProp != null)
            {
                var contactLimit = contactLimitProp?.GetValue(framework.ActDatabase) as int?;
                if (contactLimit > 0) //if contactLimit is 0, it is considered to be unlimited
                {
                    var currentContactCount = contactCountProp?.GetValue(framework.ActDatabase) as int?;
                    if (currentContactCount >= contactLimit)
                    {
                        hasExceededLimit = true;
                    }
                }
            }

            // Generic mapping runs first because SetNamePart, called next, checks name parts
            // against the FullName as it stands after this mapping. The phone step after that then
            // writes phone fields through their own descriptors.
            contactMapper.MapToEntity<models.Contacts.Contact, BaseFrameworkMutableEntity<Act.Framework.Contacts.Contact>, Act.Framework.Contacts.Contact>(contact, new FrameworkMutableEntity<Act.Framework.Contacts.Contact>(domainContact), true);

            SetNonMappableProperties(contact, ref domainContact, false, framework);

            /* Phone Number Mapping */
            MapPhoneNumbersToEntities(contact, domainContact, framework);

            // Update is called once, after all three write steps. The response is mapped from the
            // updated entity, so it carries values as they now stand, phone country codes and
            // masks included.
            domainContact.Update();

            return MapContactsFromEntities(new List<Act.Framework.Contacts.Contact> { domainContact }, framework, mappers).FirstOrDefault();

        }

        /// <summary>
        /// Gets all the Contacts in the 'Secondary' list for the 'Primary' contact with the specified id
        /// </summary>
        /// <param name="primaryContactId"></param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <param name="options"></param>
        /// <param name="pagination"></param>
        /// <returns>List of Contact objects</returns>
        public IQueryable GetSecondary(Guid primaryContactId, ActFramework framework,
            IDictionary<Type, Mapper> mappers, ODataQueryOptions<models.Contacts.Contact> options, Pagination pagination)
        {
            // An unknown primary gives an empty queryable. Pagination is left untouched on this
            // path.
            var sourceContact = framework.Contacts.GetContactsByID(null, primaryContactId).Cast<Act.Framework.Contacts.Contact>().FirstOrDefault();

            if (sourceContact == null)
            {
                return (new List<models.Contacts.Contact>()).AsQueryable();
            }

            /* Sorting */
            var sort = ODataBinder.BindOrderBy<models.Contacts.Contact>(options?.OrderBy, mappers, framework);

            // Sorting and paging happen on the Act side. GetSecondaryContacts applies the bound
            // sort, and GetRangeImpl cuts the page described by options and pagination before any
            // mapping, so only that page is converted.
            IEnumerable<Act.Framework.Contacts.Contact> domainContacts =
                framework.Contacts.GetSecondaryContacts(sort, sourceContact)
                .GetRangeImpl(options, pagination)
                .Cast<Act.Framework.Contacts.Contact>();

            var contacts = MapContactsFromEntities(domainContacts, framework, mappers).AsQueryable();

            // The flags given to ApplyTo name options to ignore, because skip, top and orderby
            // were already applied above. $filter is not among them, so here it is evaluated in
            // memory over the mapped page only. With null options the mapped page is returned as
            // is.
            return options?.ApplyTo(contacts, AllowedQueryOptions.Skip | AllowedQueryOptions.Top | AllowedQueryOptions.OrderBy) ?? contacts;
        }

        /// <summary>
        /// Gets the 'Secondary' Contact with the specified id of the 'Primary' contact with the specified id.
        /// </summary>
        /// <param name="primaryContactId"></param>
        /// <param name="id"></param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns>Contact</returns>
        public models.Contacts.Contact GetSecondary(Guid primaryContactId, Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // Resolving both ids is shared with delete, update and promote through
            // GetSecondaryContact. A null result means either id failed to match.
            var domainContact = GetSecondaryContact(primaryContactId, id, framework);

            if (domainContact == null)
            {
                return null;
            }

            return MapContactsFromEntities(new List<Act.Framework.Contacts.Contact> { domainContact }, framework, mappers).FirstOrDefault();
        }

        /// <summary>
        /// Deletes the Contact with the specified id from the 'Secondary' list of the 'Primary' contact with the specified id.
        /// </summary>
        /// <param name="primaryContactId"></param>
        /// <param name="id"></param>
        /// <param name="framework"></param>
        /// <returns>true or false</returns>
        public bool DeleteSecondary(Guid primaryContactId, Guid id, ActFramework framework)
        {
            var domainContact = GetSecondaryContact(primaryContactId, id, framework);

            if (domainContact == null)
            {
                return false;
            }

            // The whole contact is passed to DeleteContact. The primary only serves to confirm
            // that the secondary belongs to it.
            framework.Contacts.DeleteContact(domainContact);

            return true;
        }

        public models.Contacts.Contact UpdateSecondary(Guid primaryContactId, models.Contacts.Contact contact, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false)
        {
            
            // Updates only when contact.ID names a secondary of the given primary. The write
            // itself is the same private Update used by the public Update, so partial behaves the
            // same in both.
            var domainContact = GetSecondaryContact(primaryContactId, contact.ID, framework);

            if (domainContact == null)
            {
                return null;
            }
            
            return Update(domainContact, contact, framework, mappers, partial);
        }

        public bool PromoteSecondary(Guid primaryContactId, Guid id, ActFramework framework)
        {
            var domainContact = GetSecondaryContact(primaryContactId, id, framework);

            if (domainContact == null)
            {
                return false;
            }

            // False from this method means the pair was not found. Exceptions from
            // PromoteSecondaryContact propagate to the caller.
            framework.Contacts.PromoteSecondaryContact(domainContact);

            return true;
        }

        /// <summary>
        /// Returns the 'Secondary' conttact of the 'Primary' contact with the specified id
        /// </summary>
        /// <param name="primaryContactId"></param>
        /// <param name="id"></param>
        /// <param name="framework"></param>
        /// <returns>Contact</returns>
        private Act.Framework.Contacts.Contact GetSecondaryContact(Guid primaryContactId, Guid id, ActFramework framework)
        {
            // Loads the full secondary list unsorted and scans it in memory for the id, so the
            // cost grows with the number of secondaries the primary has.
            var sourceContact = framework.Contacts.GetContactsByID(null, primaryContactId).Cast<Act.Framework.Contacts.Contact>().FirstOrDefault();

            if (sourceContact == null)
            {
                return null;
            }

            var secondaryContacts = framework.Contacts.GetSecondaryContacts(null, sourceContact);

            var domainContact = secondaryContacts.Cast<Act.Framework.Contacts.Contact>()
                .FirstOrDefault(c => c.ID == id);

            if (domainContact == null)
            {
                return null;
            }

            return domainContact;
        }

        public ContactsService(IAccessorService accessorService, ILog logger)
        {
            // Both dependencies are stored as given; neither is checked for null here.
            accessorServices = accessorService;
            log = logger;
        }

        public IEnumerable<models.Companies.Company> AddCompanies(Guid id, Guid[] companies, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // UpdateRelationType returns object. The 'as' cast yields the refreshed list after a
            // successful add, and null when the contact was not found, no ids were given, or the
            // relation step produced true or null.
            return UpdateRelationType(id, models.Contacts.ContactRelationType.company, companies, null, framework, mappers) as IEnumerable<models.Companies.Company>;
        }

        public IEnumerable<models.Groups.Group> AddGroups(Guid id, Guid[] groups, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return UpdateRelationType(id, models.Contacts.ContactRelationType.group, groups, null, framework, mappers) as IEnumerable<models.Groups.Group>;
        }

        public IEnumerable<models.Opportunities.Opportunity> AddOpportunities(Guid id, Guid[] opportunities, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            return UpdateRelationType(id, models.Contacts.ContactRelationType.opportunity, opportunities, null, framework, mappers) as IEnumerable<models.Opportunities.Opportunity>;
        }

        /// <summary>
        /// Creates a new contact in the database.
        /// </summary>
        /// <param name="contact"></param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns>Contact</returns>
        public models.Contacts.Contact Create(models.Contacts.Contact contact, ref bool hasExceededLimit, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // Follows the same pipeline as CreateSecondary, except the entity comes from
            // CreateContact with no template.
            var contactMapper = mappers[typeof(models.Contacts.Contact)];

            var domainContact = framework.Contacts.CreateContact();

            // Same reflective limit check as in CreateSecondary. The flag is only ever raised,
            // never cleared, so a true value passed in stays true.
            var contactLimitProp = framework.ActDatabase.GetType().GetProperty("ContactLimit");
            var contactCountProp = framework.ActDatabase.GetType().GetProperty("CurrentContactCount");
            if (contactLimitProp != null || contactCountProp != null)
            {
                var contactLimit = contactLimitProp?.GetValue(framework.ActDatabase) as int?;
                if (contactLimit > 0) //if contactLimit is 0, it is considered to be unlimited
                {
                    var currentContactCount = contactCountProp?.GetValue(framework.ActDatabase) as int?;
                    if (currentContactCount >= contactLimit)
                    {
                        hasExceededLimit = true;
                    }
                }
            }

            contactMapper.MapToEntity<models.Contacts.Contact, BaseFrameworkMutableEntity<Act.Framework.Contacts.Contact>, Act.Framework.Contacts.Contact>(contact, new FrameworkMutableEntity<Act.Framework.Contacts.Contact>(domainContact), true);

            SetNonMappableProperties(contact, ref domainContact, false, framework);

            /* Phone Number Mapping */
            MapPhoneNumbersToEntities(contact, domainContact, framework);

            domainContact.Update();

            return MapContactsFromEntities(new List<Act.Framework.Contacts.Contact> { domainContact }, framework, mappers).FirstOrDefault();

        }

        /// <summary>
        /// Deletes the Contact with the specified id from the database.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="framework"></param>
        /// <returns>true or false</returns>
        public bool Delete(Guid id, ActFramework framework)
        {
            // Returns false only when the id resolves to no contact. Exceptions from DeleteContact
            // propagate.
            var domainContact = framework.Contacts.GetContactsByID(null, id).Cast<Act.Framework.Contacts.Contact>().FirstOrDefault();

            if (domainContact == null)
            {
                return false;
            }

            framework.Contacts.DeleteContact(domainContact);

            return true;
        }

        /// <summary>
        /// Duplicates the Contacts with the specified ids. Based on the primaryFields boolean, it will 
        /// copy ONLY the primary fields of the contacts (true) OR it will copy ALL the fields of the contacts (false).
        /// <param name="contactIds"></param>
        /// <param name="primaryFields"></param>
        /// <param name="framework"></param>
        /// <param name="mappers"></param>
        /// <returns>List of Contacts</returns>
        public List<models.Contacts.Contact> DuplicateContacts(Guid[] contactIds, bool primaryFields, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // Ids with no matching contact are simply absent, so the returned list can be shorter
            // than contactIds. Each copy is built and saved independently of the others.
            var sourceContacts = framework.Contacts.GetContactsByID(null, contactIds).Cast<Act.Framework.Contacts.Contact>();
            var newContacts = new List<models.Contacts.Contact>();

            foreach (var sourceContact in sourceContacts)
            {
                var domainContact = framework.Contacts.CreateContact();

                /* Primary Fields */
                var primaryDescriptors = primaryFields ? framework.Contacts.GetPrimaryFieldDescriptors().ToArray() :
                    framework.Contacts.GetContactFieldDescriptors().Cast<MutableEntityFieldDescriptor>().ToArray();

                // With primaryFields true, only the primary field descriptors are copied.
                // Otherwise every contact field descriptor is copied, cast to
                // MutableEntityFieldDescriptor.
                foreach (var field in primaryDescriptors)
                {
                    try
                    {
                        // Skips read-only fields, image fields, and the full name, salutation,
                        // create user name and manager user name fields.
                        if (!field.IsReadOnly && field.Name != "TBL_CONTACT.FULLNAME" && field.Name != "TBL_CONTACT.SALUTATION" && field.ACTFieldType != FieldDataType.Image && field.Name != "TBL_CONTACT.CREATEUSERNAME" && field.Name != "TBL_CONTACT.MANAGERUSERNAME")
                        {
                            var dataType = field.ACTFieldType;
                            // Phone fields go through the PhoneManager's phone descriptor, so the
                            // whole PhoneNumber value is copied, including its country code and
                            // mask.
                            if (dataType == FieldDataType.PhoneNumber)
                            {
                                var phoneFieldDescriptor = framework.PhoneManager.GetPhoneNumberFieldDescriptor(field.Name);
                                phoneFieldDescriptor.SetValue(domainContact, phoneFieldDescriptor.GetValue(sourceContact));
                            }
                            else
                            {
                                field.SetValue(domainContact, field.GetValue(sourceContact));
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failing field is logged with source id, target id and field name, and
                        // the loop moves on. A copy can therefore be saved with some fields
                        // missing.
                        log.ErrorFormat("Duplicate Contact: Unable to set field.  Source:{0}, Target:{1}, Field:{2}.  Exception: {3}", sourceContact.ID, domainContact.ID, field.Name, ex.Message);
                    }

                    // For a limited-access source, the copy is made Public and saved, then given
                    // the source's accessor list. This block sits inside the field loop and so
                    // runs once per field.
                    if (sourceContact.IsLimitedAccess())
                    {
                        domainContact.AccessType = AccessType.Public;
                        domainContact.Update();
                        framework.Contacts.SetAccessors(domainContact, framework.Contacts.GetAccessors(sourceContact));
                    }
                }

                /* Company Link */
                try
                {
                    // A Guid.Empty CompanyID means no company link, so nothing is copied.
                    // Otherwise the linked company is reattached when GetLinkedCompany returns
                    // one; if it returns null, only the company text is copied.
                    if (sourceContact.CompanyID != Guid.Empty)
                    {
                        var companyLink = framework.Contacts.GetLinkedCompany(sourceContact);
                        if (companyLink != null)
                        {
                            domainContact.SetCompanyLink(companyLink);
                        }
                        else
                        {
                            domainContact.Company = sourceContact.Company;
                        }
                    }

                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Duplicate Contact: Unable to link company.  Source: {0}, Target: {1}.  Exception: {2}", sourceContact.ID, domainContact.ID, ex);
                }

                try
                {
                    // A save failure is logged and the copy is skipped, so it never reaches the
                    // returned list.
                    domainContact.Update();
                }
                catch (Exception ex)
                {
                    log.ErrorFormat("Duplicate Contact: Unable to create new contact.  Source:{0}, Target:{1}.  Exception: {2}", sourceContact.ID, domainContact.ID, ex);
                    continue;
                }

                /* Add it to my list to pass back to caller */
                newContacts.Add(mappers[typeof(models.Contacts.Contact)].MapFromEntity<models.Contacts.Contact, BaseFrameworkMutableEntity<Act.Framework.Contacts.Contact>, Act.Framework.Contacts.Contact>(new FrameworkMutableEntity<Act.Framework.Contacts.Contact>(domainContact), null));
            }

            // The returned models come straight from the contact mapper. They lack the phone
            // country-code and mask fields that MapContactsFromEntities adds.
            return newContacts;
        }

        /// <summary>
        /// Gets all contacts for Act! subject to query options.
        /// </summary>
        /// <param name="framework">Requesting user framework context</param>
        /// <param name="options">Query options</param>
        /// <param name="pagination">Pagination info</param>
        /// <returns>List of Contacts queried</returns>
        public IQueryable Get(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<models.Contacts.Contact> options, Pagination pagination)
        {
            // There are two fetch paths. With a $filter, the OData expression is translated into
            // an Act ContactLookup. Without one, all contacts are read with the bound sort.
            var filter = options?.Filter;

            IEnumerable<Act.Framework.Contacts.Contact> domainContacts;

            /* Sorting */
            var sort = ODataBinder.BindOrderBy<models.Contacts.Contact>(options?.OrderBy, mappers, framework);

            if (filter != null)
            {
                var node = filter.FilterClause?.Expression;
                // Lambda any/all filters have no lookup translation here, so they are rejected
                // before any query runs.
                if (node is AnyNode || node is AllNode)
                {
                    throw new NotImplementedException("OData 'Any/All' functions are currently not supported for this entity.");
                }

                // LookupContact takes the wrapper interface but casts it back to
                // ActFrameworkWrapper internally to reach the concrete framework's Lookups.
                var lookup = LookupContact(node, new ActFrameworkWrapper(framework) as IActFrameworkWrapper, mappers);
                var contacts = lookup.GetContacts(sort);

                domainContacts = contacts.GetRangeImpl(options, pagination).Cast<Act.Framework.Contacts.Contact>();
            }
            else
            {
                var contacts = framework.Contacts.GetContacts(sort);
                domainContacts = contacts.GetRangeImpl(options, pagination).Cast<Act.Framework.Contacts.Contact>();
            }

            var mapContacts = MapContactsFromEntities(domainContacts, framework, mappers).AsQueryable();

            // Filter is in the ignore list here as well, since the lookup already applied it on
            // the Act side.
            return options?.ApplyTo(mapContacts, AllowedQueryOptions.Filter | AllowedQueryOptions.Skip | AllowedQueryOptions.Top | AllowedQueryOptions.OrderBy) ?? mapContacts;
        }

        /// <summary>
        /// Gets all contacts for Act! subject to query options.
        /// </summary>
        /// <param name="framework">Requesting user framework context</param>
        /// <param name="pagination">Pagination info</param>
        /// <returns>List of Contacts queried</returns>
        public IQueryable Get(ActFramework framework, IDictionary<Type, Mapper> mappers, Pagination pagination)
        {
           // Passes null options, so the unfiltered path is taken and the mapped page is returned
           // without ApplyTo.
           return Get(framework, mappers, null, pagination);
        }

        /// <summary>
        /// Gets a contact from Act! by its unique identifier.
        /// </summary>
        /// <param name="id">Contact identifier</param>
        /// <param name="framework">Requesting user framework context</param>
        /// <returns>Contact matching unique identifier</returns>
        public models.Contacts.Contact Get(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // An unknown id leaves domainContact null. It is still wrapped in a list and mapped,
            // and the phone step returns early on null.
            var domainContact = framework.Contacts.GetContactsByID(null, id).Cast<Act.Framework.Contacts.Contact>().FirstOrDefault();

            return MapContactsFromEntities(new List<Act.Framework.Contacts.Contact> { domainContact }, framework, mappers).FirstOrDefault();
        }

        /// <summary>
        /// Walks every contact field of PhoneNumber type and swaps each for the PhoneManager's
        /// phone descriptor by name. Each descriptor is paired with the contact's current value,
        /// and a value that is not a PhoneNumber becomes null. Names the PhoneManager does not know
        /// are skipped, and a null contact yields an empty list.
        /// </summary>
        private static IEnumerable<Phone> GetAllPhoneDescriptors(Act.Framework.Contacts.Contact domainContact, ActFramework framework)
        {
            var phoneDescs = new List<Phone>();

            foreach (var field in framework.Contacts.GetFieldDescriptors().Where(d => d.ACTFieldType == FieldDataType.PhoneNumber))
            {
                var descriptor = framework.PhoneManager.GetPhoneNumberFieldDescriptor(field.Name);
                if (descriptor != null)
                {
                    if (domainContact != null)
                        phoneDescs.Add(new Phone(descriptor, descriptor.GetValue(domainContact) as PhoneNumber));
                }
            }

            return phoneDescs;
        }

        public IQueryable GetByCompany(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers,
            ODataQueryOptions<models.Contacts.Contact> options, Pagination pagination)
        {
            // Rejects lambda any/all filters up front, as Get does.
            var node = options?.Filter?.FilterClause?.Expression;
            if (node is AnyNode || node is AllNode)
            {
                throw new NotImplementedException("OData 'Any/All' functions are currently not supported for this entity.");
            }

            /* Sorting */
            var sort = ODataBinder.BindOrderBy<models.Contacts.Contact>(options?.OrderBy, mappers, framework);

            var domainCompany = framework.Companies.GetCompaniesByID(null, id).Cast<Company>().FirstOrDefault();

            if (domainCompany == null)
            {
                // Count is reset to 0 so the caller's paging metadata reports no results.
                // pagination must be non-null on this path.
                pagination.Count = 0;
                return (new List<models.Contacts.Contact>()).AsQueryable();
            }
            
            // Company.GetContacts returns the company's contacts in the bound sort, and the page
            // is cut before mapping.
            var domains = domainCompany.GetContacts(sort).GetRangeImpl(options, pagination).Cast<Act.Framework.Contacts.Contact>();

            var contacts = MapContactsFromEntities(domains, framework, mappers).AsQueryable();

            return options?.ApplyTo(contacts, AllowedQueryOptions.Filter | AllowedQueryOptions.Skip | AllowedQueryOptions.Top | AllowedQueryOptions.OrderBy) ?? contacts;
        }

        public IQueryable GetByGroup(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers,
            ODataQueryOptions<models.Contacts.Contact> options, Pagination pagination)
        {
            var node = options?.Filter?.FilterClause?.Expression;
            if (node is AnyNode || node is AllNode)
            {
                throw new NotImplementedException("OData 'Any/All' functions are currently not supported for this entity.");
            }

            /* Sorting */
            var sort = ODataBinder.BindOrderBy<models.Contacts.Contact>(options?.OrderBy, mappers, framework);

            // Groups are looked up with an empty sort array rather than null.
            var domainGroup = framework.Groups.GetGroupsByID(new SortCriteria[0], id).Cast<Act.Framework.Groups.Group>().FirstOrDefault();

            if (domainGroup == null)
            {
                // Reports zero results through pagination, as GetByCompany does.
                pagination.Count = 0;
                return (new List<models.Contacts.Contact>()).AsQueryable();
            }

            var domains = domainGroup.GetContacts(sort).GetRangeImpl(options, pagination).Cast<Act.Framework.Contacts.Contact>();            

            var contacts = MapContactsFromEntities(domains, framework, mappers).AsQueryable();

            // Skip, top and orderby are ignored by ApplyTo because sorting and paging happened on
            // the Act side.
            return options?.ApplyTo(contacts, AllowedQueryOptions.Skip | AllowedQueryOptions.Top | AllowedQueryOptions.OrderBy);
        }

        public models.Contacts.Contact GetByGroup(Guid id, Guid contactId, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var domainGroup = framework.Groups.GetGroupsByID(new SortCriteria[0], id).Cast<Act.Framework.Groups.Group>().FirstOrDefault();

            if (domainGroup == null)
            {
                return null;
            }

            // The group's contacts are fetched unsorted and scanned in memory for contactId. A
            // contact outside the group leaves a null entry that is still passed to the mapper.
            var domainContact = domainGroup.GetContacts().Cast<Act.Framework.Contacts.Contact>().FirstOrDefault(c => c.ID == contactId);

            return MapContactsFromEntities(new List<Act.Framework.Contacts.Contact> { domainContact }, framework, mappers).FirstOrDefault();
        }

        public IQueryable GetByGroup(Guid[] ids, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<models.Contacts.Contact> options, Pagination pagination)
        {
            var node = options?.Filter?.FilterClause?.Expression;
            if (node is AnyNode || node is AllNode)
            {
                throw new NotImplementedException("OData 'Any/All' functions are currently not supported for this entity.");
            }

            /* Sorting */
            var sort = ODataBinder.BindOrderBy<models.Contacts.Contact>(options?.OrderBy, mappers, framework);

            // All groups found for ids are passed together to GetContactsFromGroups, which returns
            // their contacts as one list with the bound sort.
            var groups = framework.Groups.GetGroupsByID(new SortCriteria[0], ids);

            var domains = framework.Contacts.GetContactsFromGroups(groups, sort).GetRangeImpl(options, pagination).Cast<Act.Framework.Contacts.Contact>();

            var mapContacts = MapContactsFromEntities(domains, framework, mappers).AsQueryable();

            return options?.ApplyTo(mapContacts, AllowedQueryOptions.Skip | AllowedQueryOptions.Top | AllowedQueryOptions.OrderBy);
        }

        public IQueryable GetByOpportunity(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers,
            ODataQueryOptions<models.Contacts.Contact> options, Pagination pagination)
        {
            var filter = options?.Filter;

            var node = options?.Filter?.FilterClause?.Expression;
            if (node is AnyNode || node is AllNode)
            {
                throw new NotImplementedException("OData 'Any/All' functions are currently not supported for this entity.");
            }

            /* Sorting */
            var sort = ODataBinder.BindOrderBy<models.Contacts.Contact>(options?.OrderBy, mappers, framework);

            /* Is it in this users space */
            var domainOpp = framework.Opportunities.GetOpportunities(new[] { id }, null, null).Cast<Opportunity>().FirstOrDefault();

            // A missing opportunity falls through to the zero-count empty result at the end of the
            // method.
            if (domainOpp != null)
            {
                IEnumerable<Act.Framework.Contacts.Contact> domains = null;

                /* It is so get the contacts */
                var mi = typeof(Opportunity).GetMethod("GetContacts", BindingFlags.Instance | BindingFlags.Public, null, CallingConventions.Any, new[] { typeof(SortCriteria[]), typeof(IFilterCriteria[]) }, null);

                // The GetContacts(SortCriteria[], IFilterCriteria[]) overload is looked up by
                // reflection. When it exists and a $filter is present, the filter is bound into a
                // single Act criterion and passed through that overload. Otherwise the sort-only
                // overload is called.
                if (mi != null && filter != null)
                {
                    var filters = new[] { ODataBinder.Bind<models.Contacts.Contact>(filter.FilterClause.Expression, filter.Context.Model, mappers, framework) };
                    domains = (mi.Invoke(domainOpp, new object[] { sort, filters }) as ContactList).GetRangeImpl(options, pagination).Cast<Act.Framework.Contacts.Contact>();
                }
                else
                {
                    domains = domainOpp.GetContacts(sort).GetRangeImpl(options, pagination).Cast<Act.Framework.Contacts.Contact>();
                }
                    

                /* Convert em */
                var contacts = MapContactsFromEntities(domains, framework, mappers).AsQueryable();

                return options?.ApplyTo(contacts, AllowedQueryOptions.Filter | AllowedQueryOptions.Skip | AllowedQueryOptions.Top | AllowedQueryOptions.OrderBy) ?? contacts;
            }

            // Reached only when the opportunity id resolved to nothing. pagination must be
            // non-null here.
            pagination.Count = 0;
            return (new List<models.Contacts.Contact>()).AsQueryable();
        }

        /// <summary>
        /// Gets contacts in proximity to a local point.
        /// </summary>
        /// <param name="latitude">Origin point latitude</param>
        /// <param name="longitude">Origin point longitude</param>
        /// <param name="framework">Requesting user framework context</param>
        /// <param name="pagination">Pagination info</param>
        /// <returns>List of Contacts queried</returns>
        public IQueryable GetNearby(decimal latitude, decimal longitude, int radius,
            ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<models.Contacts.Contact> options, Pagination pagination)
        
        {
            // GetContactsByProximity is found by reflection on ContactManager. If the Act
            // framework lacks it, the call fails before any query option is read.
            var mi = typeof(ContactManager).GetMethod("GetContactsByProximity", BindingFlags.Instance | BindingFlags.Public);
            if (mi == null)
                throw new NotImplementedException("Requires Act! 21.1 or greater.");
            
            var filter = options?.Filter;

            var node = filter?.FilterClause?.Expression;
            if (node is AnyNode || node is AllNode)
            {
                throw new NotImplementedException("OData 'Any/All' functions are currently not supported for this entity.");
            }
            
            /* Sorting */
            var sort = ODataBinder.BindOrderBy<models.Contacts.Contact>(options?.OrderBy, mappers, framework);

            // _filter stays null when there is no $filter or the binder returns null, and that
            // null is passed to the proximity method. Invoke binds by position, so the argument
            // order sort, latitude, longitude, radius, filter must match that method's parameters.
            IFilterCriteria[] _filter = null;
            if (filter != null)
            {
                var bFilter = ODataBinder.Bind<models.Contacts.Contact>(node, filter.Context.Model, mappers, framework);
                if(bFilter != null)
                    _filter = new[] {bFilter };
            }
            
            /* Get contacts */
            IEnumerable<Act.Framework.Contacts.Contact> domains = 
                (mi.Invoke(framework.Contacts, new object[] { sort, latitude, longitude, radius, _filter }) as ContactList).GetRangeImpl(options, pagination).Cast<Act.Framework.Contacts.Contact>();

            /* Convert em */
            var contacts = MapContactsFromEntities(domains, framework, mappers).AsQueryable();
            // Filter is in the ignore list because it was already passed to the proximity query.
            return options?.ApplyTo(contacts, AllowedQueryOptions.Filter | AllowedQueryOptions.Skip | AllowedQueryOptions.Top | AllowedQueryOptions.OrderBy) ?? contacts;
        }
        
        /// <summary>
        /// Gets the 'System defined' web info
        /// </summary>
        /// <param name="framework"></param>
        /// <param name="options"></param>
        /// <returns>List of WebInfo method</returns>
        public IQueryable GetWebInfo(ActFramework framework, ODataQueryOptions<WebInfo> options)
        {
            ContactURLs contactUrls;
            // The ContactURLs output is not needed for reading; UpdateWebInfo uses it to save
            // changes.
            var webInfos = GetWebInfoURLGroups(framework, out contactUrls);
            
            // No ignore flags are given here, so every query option is evaluated in memory over
            // the full group list.
            return options?.ApplyTo(webInfos.AsQueryable()) ?? webInfos.AsQueryable();
        }

        private static IEnumerable<WebInfo> GetWebInfoURLGroups(ActFramework framework, out ContactURLs contactUrls)
        {
            var urlgroups = new List<WebInfo>();
            // ContactURLs is built from the user's preferences for the "Contact" entity. The same
            // instance goes back through contactUrls so that edits to its groups can later be
            // saved.
            contactUrls = new ContactURLs(framework.Preferences.UserPreferences, "Contact", framework.Contacts);

            foreach (var groups in contactUrls.MutableEntityURLGroups)
            {
                // Group and link Ids are the ToBase64String form of their names. UpdateWebInfo
                // matches Ids against these, so two items with the same name share an Id.
                var info = new WebInfo
                {
                    Id = groups.Name.ToBase64String(),
                    Name = groups.Name,
                    MutableEntityURLGroup = groups,

                };
                foreach (var URL in groups.MutableEntityURLs)
                {
                    var hyperlink = new HyperLinks()
                    {
                        Id = URL.Name.ToBase64String(),
                        Name = URL.Name,
                        Href = URL.SourceURL,
                        MutableEntityURL = URL
                    };
                    info.HyperLinks.Add(hyperlink);
                }
                urlgroups.Add(info);
            }

            return urlgroups;
        }


        /// <summary>
        /// Binds the filter options to Act! contact lookup.
        /// </summary>
        /// <param name="node">Filter node</param>
        /// <param name="framework">Requesting user framework context</param>
        /// <returns>Act! ContactLookup object</returns>
        private static ContactLookup LookupContact(QueryNode node, IActFrameworkWrapper framework, IDictionary<Type, Mapper> mappers)
        {
            var contactMapper = mappers[typeof(models.Contacts.Contact)];

            // Sql is a non-public instance property of ContactLookup. When it cannot be found, the
            // NOT LIKE rewrite below is skipped.
            var sqlPropInfo = typeof(Act.Framework.Lookups.ContactLookup).GetProperty("Sql", BindingFlags.NonPublic | BindingFlags.Instance);

            // BindLookup flattens the filter into nodes, each holding criteria and the operator
            // that joins it to the nodes before it. An empty result means the filter could not be
            // expressed as a lookup, and an ArgumentException is thrown.
            var lnodes = ODataBinder.BindLookup(node, framework, contactMapper);
            if (lnodes.Count == 0)
            {
                throw new ArgumentException("Unable to process filter");
            }

            ContactLookup lookup = null;

            for (int i = 0; i < lnodes.Count; i++)
            {
                if (i == 0)
                {
                    // The first node always starts a fresh lookup through LookupContactsReplace,
                    // whatever its operator.
                    lookup = ((ActFrameworkWrapper)framework).ActFramework.Lookups.LookupContactsReplace(lnodes[i].CriteriaNode.ToArray(), true, true);
                    if (sqlPropInfo != null)
                    {
                        // Only for the first node: if its operator is NotEqual and the generated
                        // SQL contains "LIKE", every occurrence of "LIKE" becomes "NOT LIKE", and
                        // the text is written back through reflection.
                        var prop = sqlPropInfo.GetValue(lookup).ToString();
                        if (prop.Contains("LIKE") && lnodes[i].OperatorKind == BinaryOperatorKind.NotEqual)
                            prop = prop.Replace("LIKE", "NOT LIKE");

                        sqlPropInfo.SetValue(lookup, prop);
                    }
                }
                else if(lnodes[i].OperatorKind == BinaryOperatorKind.Or)
                {
                    // Later nodes combine with the running lookup: Or appends matches and And
                    // narrows them. Any other operator on a later node is skipped.
                    lookup = ((ActFrameworkWrapper)framework).ActFramework.Lookups.LookupContactsAppend(lnodes[i].CriteriaNode.ToArray(), lookup);
                }     
                else if (lnodes[i].OperatorKind == BinaryOperatorKind.And)
                {
                    lookup = ((ActFrameworkWrapper)framework).ActFramework.Lookups.LookupContactsNarrow(lnodes[i].CriteriaNode.ToArray(), lookup);
                }
            }

            return lookup;
        }

        /// <summary>
        /// Binds Act! contacts to the API's RESTFul contact entity.
        /// </summary>
        /// <param name="domainContacts">Source Act! contacts</param>
        /// <param name="framework">Requesting user framework context</param>
        /// <returns>API contact entities</returns>
        public IEnumerable<models.Contacts.Contact> MapContactsFromEntities(IEnumerable<Act.Framework.Contacts.Contact> domainContacts, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // This method is an iterator, so nothing is mapped until the result is enumerated, and
            // each enumeration maps again. Callers wrap it in AsQueryable, so mapping of a page
            // actually runs when the returned queryable is read, and the framework must still be
            // usable then.
            foreach (var domainContact in domainContacts)
            {
                models.Contacts.Contact contact = mappers[typeof(models.Contacts.Contact)].MapFromEntity<models.Contacts.Contact, BaseFrameworkMutableEntity<Act.Framework.Contacts.Contact>, Act.Framework.Contacts.Contact>(new FrameworkMutableEntity<Act.Framework.Contacts.Contact>(domainContact), null);

                // Adds phone country codes and mask formats after the generic mapping.
                MapPhoneNumbersFromEntities(domainContact, contact, framework);

                yield return contact;
            }
        }

        private static void MapPhoneNumbersFromEntities(Act.Framework.Contacts.Contact domainContact, models.Contacts.Contact contact, ActFramework framework)
        {

            if (domainContact == null || contact == null)
            {
                return;
            }

            var phoneDescs = GetAllPhoneDescriptors(domainContact, framework);
            /* Fixed properties */
            foreach (var phoneDesc in phoneDescs)
            {
                // The target name is the first word of the descriptor's display name with "Phone"
                // replaced by "Business". For example, a display name of "Phone" gives
                // BusinessCountryCode, and "Mobile Phone" gives MobileCountryCode.
                var phoneName = phoneDesc.Descriptor.DisplayName.Split(' ').FirstOrDefault() ?? phoneDesc.Descriptor.DisplayName;
                var businessCC = $"{phoneName.Replace("Phone", "Business")}CountryCode";
                var businessMF = $"{phoneName.Replace("Phone", "Business")}MaskFormat";

                // A matching model property is set by reflection when one exists. Otherwise the
                // value goes into CustomFields under a lower-case key such as mobile_countrycode,
                // added only when that key is absent, so an existing entry is kept.
                var prop = contact.GetType().GetProperty(businessCC);
                if (prop != null)
                {
                    prop.SetValue(contact, phoneDesc.Number?.CountryCode);
                }
                else
                {
                    var customKey = $"{phoneName.ToLower()}_countrycode";
                    if (!contact.CustomFields.ContainsKey(customKey))
                    {
                        contact.CustomFields.Add(customKey, phoneDesc.Number?.CountryCode);
                    }
                }

                // Same pattern for the mask text. The null-conditional chain stores null when the
                // contact has no number or no mask.
                prop = contact.GetType().GetProperty(businessMF);
                if (prop != null)
                {
                    prop.SetValue(contact, phoneDesc.Number?.Mask?.MaskText);
                }
                else
                {
                    var customKey = $"{phoneName.ToLower()}_maskformat";
                    if (!contact.CustomFields.ContainsKey(customKey))
                    {
                        contact.CustomFields.Add($"{customKey}", phoneDesc.Number?.Mask?.MaskText);
                    }
                }
            }
        }

        private static void MapPhoneNumbersToEntities(models.Contacts.Contact contact, Act.Framework.Contacts.Contact domainContact, ActFramework framework)
        {
            if (domainContact == null || contact == null)
            {
                return;
            }

            var pnDescriptors = GetAllPhoneDescriptors(domainContact, framework);
            foreach (var dec in pnDescriptors)
            {
                var phoneName = dec.Descriptor.DisplayName.Split(' ').FirstOrDefault() ?? dec.Descriptor.DisplayName;
                // For example, a display name of "Phone" reads BusinessPhone, BusinessCountryCode
                // and BusinessMaskFormat from the model.
                var businessPhone = $"{phoneName.Replace("Phone", "Business")}Phone";
                var businessCountryCode = $"{phoneName.Replace("Phone", "Business")}CountryCode";
                var businessMaskFormat = $"{phoneName.Replace("Phone", "Business")}MaskFormat";

                //get input properties
                var number = "";
                var digits = "";
                var countryCode = "";
                // Country code 1 is the fallback when the model has no country-code property or
                // its value is 0.
                var countryCodeVal = 1;

                var prop = contact.GetType().GetProperty(businessPhone);
                if (prop != null)
                {
                    number = prop.GetValue(contact)?.ToString() ?? string.Empty;
                    // Keeps only the digits 0-9, so "+1 (555) 010-0199" becomes "15550100199".
                    digits = Regex.Replace(number, "[^0-9]", "");
                }

                // A phone is written only when the model supplies a non-empty number, so a null or
                // empty value leaves the stored phone as it was.
                if (!string.IsNullOrEmpty(number))
                {
                    prop = contact.GetType().GetProperty(businessCountryCode);
                    if (prop != null)
                    {
                        // Convert.ToInt32 of a null string returns 0, which the next line turns
                        // into 1. Non-numeric text throws FormatException.
                        countryCodeVal = Convert.ToInt32(prop.GetValue(contact)?.ToString());
                        if (countryCodeVal == 0) countryCodeVal = 1;
                    }

                    prop = contact.GetType().GetProperty(businessMaskFormat);
                    if (prop != null)
                    {
                        // countryCode receives the MaskFormat value here. It stays empty when the
                        // property does not exist, and takes the fixed default format when the
                        // value is null.
                        countryCode = prop.GetValue(contact) as string ?? "%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%%";
                    }

                    //generate the phone number
                    var pn = new PhoneNumber(number, digits, GetMaskForCountryCode(countryCodeVal, countryCode, domainContact, framework), countryCodeVal);
                    // Stores a new PhoneNumber built from the raw text, the digits, the resolved
                    // mask and the country code.
                    dec.Descriptor.SetValue(domainContact, pn);
                }
            }
        }

        public bool RemoveCompanies(Guid contactId, Guid[] companies, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // Only a bool result counts. Null, from an unknown contact, no ids, or no matching
            // records, becomes false.
            var res = UpdateRelationType(contactId, models.Contacts.ContactRelationType.company, null, companies, framework, mappers) as bool?;
            if (!res.HasValue) return false;
            return res.Value;
        }

        public bool RemoveGroups(Guid contactId, Guid[] groups, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var res = UpdateRelationType(contactId, models.Contacts.ContactRelationType.group, null, groups, framework, mappers) as bool?;
            if (!res.HasValue) return false;
            return res.Value;
        }

        public bool RemoveOpportunities(Guid contactId, Guid[] opportunities, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var res = UpdateRelationType(contactId, models.Contacts.ContactRelationType.opportunity, null, opportunities, framework, mappers) as bool?;
            if (!res.HasValue) return false;
            return res.Value;
        }

        /// <summary>
        /// Gets web contact and provides its access level.
        /// </summary>
        /// <param name="contactId">Contact identifier</param>
        /// <param name="framework">Requesting user framework context</param>
        /// <returns>AccessLevel object</returns>
        /// <remarks>if Access Type of Accessor is 'Restricted' and the type of Accessor is 'Team' or 'User'</remarks>
        public models.Contacts.AccessLevel GetContactAccessLevel(Guid contactId, ActFramework framework)
        {
            var contact = framework.Contacts.GetContactsByID(null, contactId).FirstOrDefault() as Act.Framework.Contacts.Contact;
            if (contact != null)
            {

                // Precedence is Private, then Limited, then Public, so a private contact reports
                // Private even when IsLimitedAccess would be true.
                var entity = contact.AccessType == AccessType.Private ? 1 : 0;
                var isLimitedAccess = contact.IsLimitedAccess();
                var accessType = entity != 0 ? models.Contacts.AccessTypes.Private : isLimitedAccess ? models.Contacts.AccessTypes.Limited : models.Contacts.AccessTypes.Public;

                // Only Team and User accessors are reported; other accessor kinds are dropped
                // before mapping.
                var accessors = framework.Contacts.GetAccessors(contact).Where(a => a.AccessorType == AccessorType.Team || a.AccessorType == AccessorType.User).ToList();
                var accessList = accessorServices.MapToModel(accessors).ToList();
                return new models.Contacts.AccessLevel() { Type = accessType, Accessors = accessList };
            }
            return null;
        }

        private static Mask GetMaskForCountryCode(int countryCode, string format, Act.Framework.Contacts.Contact domainContact, ActFramework framework)
        {
            // An existing mask whose country name and text both match is reused: it is activated
            // and returned. Otherwise, when the code maps to a country name, AddCountry and
            // AddMask are called and the new mask is returned. If there is no country name or
            // either add returns null, the contact's default mask is used.
            var countryName = framework.PhoneManager.GetCountryFromCountryCode(countryCode);
            foreach (Mask mask in framework.PhoneManager.GetAllMasks(true))
            {
                if (mask.Country.Name == countryName && mask.MaskText == format)
                {
                    framework.PhoneManager.ActivateMask(mask);
                    return mask;
                }
            }

            if (!string.IsNullOrEmpty(countryName))
            {
                var country = framework.PhoneManager.AddCountry(countryName);
                if (country != null)
                {
                    var newMask = framework.PhoneManager.AddMask(format, country, false);
                    if (newMask != null)
                    {
                        return newMask;
                    }
                }
            }

            return framework.PhoneManager.GetDefaultMask(domainContact);
        }

        /// <summary>
        /// Update the 'Contacts' accessors.
        /// </summary>
        /// <param name="contactId">Contact identifier</param>
        /// <param name="accessLevel">Access Level</param>
        /// <param name="framework">Requesting user framework context</param>
        /// <returns>The updated AccessLevel object</returns>
        public models.Contacts.AccessLevel SetAccessors(Guid contactId, models.Contacts.AccessLevel accessLevel, ActFramework framework)
        {
            var contact = framework.Contacts.GetContactsByID(null, contactId).FirstOrDefault() as Act.Framework.Contacts.Contact;
            if (contact != null)
            {
                // A contact that is a user is refused with a plain Exception before anything
                // changes.
                if (contact.IsUser)
                {
                    throw new Exception("Access Level Violation:  Can't modify the 'Access Levels' for a user");
                }

                if (accessLevel.Type == models.Contacts.AccessTypes.Limited)
                {
                    // Limited is written as AccessType Public, saved, and then given an explicit
                    // accessor list.
                    contact.AccessType = AccessType.Public;
                    contact.Update();
                    //convert the accessors
                    var accs = accessLevel.Accessors.Select(accessor => framework.Contacts.GetAccessors(accessor.Id).FirstOrDefault(a => a.AccessorType == AccessorType.Team || a.AccessorType == AccessorType.User)).ToArray();

                    // Each requested accessor id resolves to its first Team or User accessor. An
                    // id with no such accessor becomes a null entry in the array.
                    framework.Contacts.SetAccessors(contact, accs);
                    contact.Update();
                }
                else
                {
                    // The model's type name is parsed into Act's AccessType, so the two enums must
                    // share member names. A name with no match throws ArgumentException.
                    contact.AccessType = (AccessType)Enum.Parse(typeof(Act.Framework.MutableEntities.AccessType), accessLevel.Type.ToString());
                    if (contact.AccessType == AccessType.Public)
                    {
                        // A public contact gets the admin team, the all-users team and the admin
                        // user as its accessors.
                        Act.Framework.MutableEntities.Accessor[] adminAccs = { framework.Contacts.GetAccessorAdminTeam(), framework.Contacts.GetAccessorAllUsersTeam(), framework.Contacts.GetAccessorAdminUser() };
                        framework.Contacts.SetAccessors(contact, adminAccs);
                    }
                    contact.Update();
                }
            }

            // The access level is re-read rather than echoing the input. An unknown contactId
            // yields null.
            return GetContactAccessLevel(contactId, framework);
        }

        private static void SetCompany(Guid companyId, Act.Framework.Contacts.Contact contact, ActFramework framework)
        {
            // Nothing changes when the id already equals the current link.
            if (companyId == contact.CompanyID)
            {
                return;
            }
            // If it was blank, lets unlink and setup the company text.
            var domainCompany = framework.Companies.GetCompaniesByID(null, companyId).Cast<Company>().FirstOrDefault();

            if (domainCompany != null)
            {
                contact.SetCompanyLink(domainCompany);
               
            }
            else
            {
                contact.ClearCompanyLink();
                
            }            
        }

        private static void SetNamePart(Act.Framework.Contacts.Contact domainContact, models.Contacts.Contact contact)
        {
            // Runs only when the model flags its name parts as set; otherwise nothing is validated
            // or written.
            if (domainContact == null || contact == null || !contact.IsSetNamePart)
            {
                return;
            }

            var dict = new ModelStateDictionary();

            /* Avoid basename mixed with other nameparts */
            try
            {
                // Prefix and suffix must appear in the current FullName, checked with
                // case-sensitive Contains. For example, FullName "Ann Lee" with NamePrefix "Dr."
                // records an error. Errors recorded here still cause the throw below even if
                // SetNameParts succeeds.
                if (contact.NamePrefix != null && !domainContact.FullName.Contains(contact.NamePrefix))
                {
                    dict.AddModelError("NamePrefix", string.Format("The {0} '{1}' conflicts with the fullName: {2}", "namePrefix", contact.NamePrefix, domainContact.FullName));
                }

                if (contact.NameSuffix != null && !domainContact.FullName.Contains(contact.NameSuffix))
                {
                    dict.AddModelError("NameSuffix", string.Format("The {0} '{1}' conflicts with the fullName: {2}", "nameSuffix", contact.NameSuffix, domainContact.FullName));
                }

                // Parts are set against the FullName as already mapped from the request.
                domainContact.ContactFields.SetNameParts(domainContact.FullName, contact.FirstName, contact.MiddleName, contact.LastName);

            }
            catch
            {
                // When SetNameParts throws, the cause is narrowed to the parts that do not appear
                // in FullName. If none of them fails and no prefix or suffix error exists, a
                // single FullName error is added, so this path always ends in the throw below.
                if (contact.FirstName != null && !domainContact.FullName.Contains(contact.FirstName))
                {
                    dict.AddModelError("FirstName", string.Format("The {0} '{1}' conflicts with the fullName: {2}", "firstName", contact.FirstName, domainContact.FullName));
                }

                if (contact.MiddleName != null && !domainContact.FullName.Contains(contact.MiddleName))
                {
                    dict.AddModelError("MiddleName", string.Format("The {0} '{1}' conflicts with the fullName: {2}", "middleName", contact.MiddleName, domainContact.FullName));
                }

                if (contact.LastName != null && !domainContact.FullName.Contains(contact.LastName))
                {
                    dict.AddModelError("LastName", string.Format("The {0} '{1}' conflicts with the fullName: {2}", "lastName", contact.LastName, domainContact.FullName));
                }

                if (dict.Count == 0)
                {
                    dict.AddModelError("FullName", string.Format("The name parts could not be set for the fullName: {0}", domainContact.FullName));
                }
            }

            if (dict.Count > 0) // catch all the StateDictionaryAddException and add it to modelState
                throw new ModelStateException("Model validation exceptions")
                {
                    ModelState = dict
                };
        }

        private static void SetNonMappableProperties(models.Contacts.Contact contact, ref Act.Framework.Contacts.Contact domainContact, bool partial, ActFramework framework)
        {
            //quick hack to support record manager
            if (!domainContact.IsUser && contact.RecordManager != null)
            {
                var user = framework.Users.GetUser(contact.RecordManager);
                if (user != null && contact.RecordManager != domainContact.RecordManager)
                {
                    domainContact.SetRecordManager(user);
                }
            }

            // Name parts are set before the company, and both come after the generic mapping done
            // by the caller.
            SetNamePart(domainContact, contact);
            // A null CompanyID is replaced by a new Guid, which will not equal the current link.
            // SetCompany then finds no company for it and clears the link. Partial updates avoid
            // this by copying the existing CompanyID first.
            SetCompany(contact.CompanyID ?? Guid.NewGuid(), domainContact, framework);
        }

        public models.Contacts.Contact Update(models.Contacts.Contact contact, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false)
        {
            // Returns null when contact.ID matches no contact; otherwise the shared private Update
            // does the write.
            var domainContact = framework.Contacts.GetContactsByID(null, contact.ID).Cast<Act.Framework.Contacts.Contact>().FirstOrDefault();

            if (domainContact == null)
            {
                return null;
            }
            
            return Update(domainContact, contact, framework, mappers, partial);
        }
        private models.Contacts.Contact Update(Act.Framework.Contacts.Contact domainContact, models.Contacts.Contact contact, ActFramework framework, IDictionary<Type, Mapper> mappers, bool partial = false)
        {
         
            var contactMapper = mappers[typeof(models.Contacts.Contact)];

            // Saved so it can be restored below if mapping leaves a text contact without a name.
            var origFullName = domainContact.FullName;
            if (partial)
            {
                // When patching with no 'CompanyID' reset it to proper value.
                if (!contact.ChangedProperties.Contains("CompanyID"))
                {
                    // Without this copy, a patch that omits CompanyID would reach SetCompany with
                    // null and clear the link.
                    contact.CompanyID = domainContact.CompanyID;
                }
            }

            //When patching the DataExtension of 'Company', end user probably doesn't know the companyID, so let find it via our contacts CompanyID
            if (contact.ChangedProperties.Contains("Company") && contact.Company != domainContact.Company)
            {
                // When the company text changes and CompanyID is non-empty, the text is replaced
                // by the name of the company the contact is currently linked to, found through
                // domainContact.CompanyID rather than the request.
                if (contact.CompanyID != Guid.Empty)
                {
                    var cSearch = framework.Companies.GetCompaniesByID(null, domainContact.CompanyID ).Cast<Company>().FirstOrDefault();
                    if (cSearch != null)
                    {
                        contact.Company = cSearch.Name;
                    }
                }
            }

            // partial is passed to the mapper here, while SetNonMappableProperties always receives
            // false.
            contactMapper.MapToEntity<models.Contacts.Contact, BaseFrameworkMutableEntity<Act.Framework.Contacts.Contact>, Act.Framework.Contacts.Contact>(contact, new FrameworkMutableEntity<Act.Framework.Contacts.Contact>(domainContact), partial);

            /* FullName cannot be empty on text contacts */
            if (domainContact.ContactType == ContactType.Text && string.IsNullOrWhiteSpace(domainContact.FullName))
            {
                // Puts back the name saved before mapping when a text contact's FullName ends up
                // blank or whitespace.
                domainContact.FullName = origFullName;
            }

            /* write up what doesn't map */
            SetNonMappableProperties(contact, ref domainContact, false, framework);

            /* Phone Number Mapping */
            MapPhoneNumbersToEntities(contact, domainContact, framework);

            domainContact.Update();

            return MapContactsFromEntities(new List<Act.Framework.Contacts.Contact> { domainContact }, framework, mappers).FirstOrDefault();
        }

        private static object UpdateRelation(Act.Framework.Contacts.Contact contact, models.Contacts.ContactRelationType type, Guid[] added, Guid[] removed, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            switch (type)
            {
                case models.Contacts.ContactRelationType.company:
                    // Both lookups run even when one array is empty, and
                    // UpdateContactStaticMembership applies removals and additions in a single
                    // call.
                    var addCompanies = framework.Companies.GetCompaniesByID(null, added);
                    var removeCompanies = framework.Companies.GetCompaniesByID(null, removed);
                    framework.Companies.UpdateContactStaticMembership(contact, removeCompanies, addCompanies);
                    // After an add, the full list of the contact's static companies is returned,
                    // not just the new ones. A pure removal returns true. If neither lookup found
                    // any record, control falls through to null.
                    if (addCompanies != null && addCompanies.Count > 0)
                    {
                        return framework.Companies.GetCompaniesByStaticContact(contact, null).Cast<Act.Framework.Companies.Company>().Select(c => mappers[typeof(models.Companies.Company)].MapFromWithoutCustomFields<models.Companies.Company, BaseFrameworkMutableEntity<Act.Framework.Companies.Company>, Act.Framework.Companies.Company>(new FrameworkMutableEntity<Act.Framework.Companies.Company>(c), null)).ToList();
                    }

                    if (removeCompanies != null && removeCompanies.Count > 0)
                    {
                        return true;
                    }
                    break;
                case models.Contacts.ContactRelationType.group:
                    // Same shape as the company case. After an add, every group the contact
                    // belongs to is returned.
                    var addGroup = framework.Groups.GetGroupsByID(null, added);
                    var removeGroup = framework.Groups.GetGroupsByID(null, removed);
                    framework.Groups.UpdateContactStaticMembership(contact, removeGroup, addGroup);
                    if (addGroup != null && addGroup.Count > 0)
                    {
                        return framework.Groups.GetGroupsByContact(contact.ID, null, null).Cast<Act.Framework.Groups.Group>().Select(g => mappers[typeof(models.Groups.Group)].MapFromWithoutCustomFields<models.Groups.Group, BaseFrameworkMutableEntity<Act.Framework.Groups.Group>, Act.Framework.Groups.Group>(new FrameworkMutableEntity<Act.Framework.Groups.Group>(g), null)).ToList();
                    }

                    if (removeGroup != null && removeGroup.Count > 0)
                    {
                        return true;
                    }
                    break;
                case models.Contacts.ContactRelationType.opportunity:
                    // Opportunities are linked by id directly on the contact. Unlike companies and
                    // groups, the add result lists only the opportunities named in added.
                    contact.UpdateOpportunities(added, removed);

                    if (added != null && added.Length > 0)
                    {
                        var mapper = mappers[typeof(models.Opportunities.Opportunity)];
                        return framework.Opportunities.GetOpportunitiesByID(null, added).Cast<Act.Framework.Opportunities.Opportunity>().Select(c => mapper.MapFromWithoutCustomFields<models.Opportunities.Opportunity, 
                            BaseFrameworkMutableEntity<Act.Framework.Opportunities.Opportunity>, Act.Framework.Opportunities.Opportunity>(new FrameworkMutableEntity<Act.Framework.Opportunities.Opportunity>(c), null)).ToList();
                    }

                    if (removed != null && removed.Length > 0)
                    {
                        return true;
                    }
                    break;
            }

            return null;
        }

        private object UpdateRelationType(Guid id, models.Contacts.ContactRelationType type, Guid[] added, Guid[] removed, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            object result = null;

            var domainContact = framework.Contacts.GetContactsByID(null, id).Cast<Act.Framework.Contacts.Contact>().FirstOrDefault();

            if (domainContact != null)
            {
                // Nothing happens when the contact is not found or both arrays are null or empty;
                // result then stays null.
                if ((added != null && added.Any()) || (removed != null && removed.Any()))
                {
                    result = UpdateRelation(domainContact, type, added.NoNullsAllowed(), removed.NoNullsAllowed(), framework, mappers);
                }
            }

            return result;
        }

        /// <summary>
        /// Updates a weblink by either adding a link, removing links passed in or both..
        /// </summary>
        /// <param name="id">Weblink Id</param>
        /// <param name="framework">Requesting user framework context</param>
        /// <returns>WebLinks that have been updated</returns>
        public IQueryable UpdateWebInfo(string id, string linkId, HyperLinks hyperLink, ActFramework framework)
        {
            // Becomes true only when linkId matched a link in the chosen group.
            bool test = false;
            ContactURLs contactUrls;
            var webInfos = GetWebInfoURLGroups(framework, out contactUrls);
            var webInfo = webInfos.FirstOrDefault(item => item.Id == id);
            
            if (webInfo != null)
            {
               // Editable links are removed first. Then every link from the snapshot taken above
               // is re-added in order, with the one matching linkId replaced by hyperLink. A
               // linkId with no match re-adds the group's links as they were.
               webInfo.MutableEntityURLGroup.RemoveEditableURLs();
               
                foreach (var link in webInfo.HyperLinks)
                {
                    if (link.Id == linkId)
                    {
                        webInfo.MutableEntityURLGroup.AddMutableEntity(hyperLink.Name, hyperLink.Href, false, true);
                        test = true;
                    }
                    else
                    {
                        webInfo.MutableEntityURLGroup.AddMutableEntity(link.Name, link.Href, false, true);
                    }     
                }
            }

            // Preferences are saved even when id matched no group.
            contactUrls.SaveToDBPreference();

            // Returns the fresh list only when a link was replaced; otherwise the result is null.
            return test ? GetWebInfo(framework, null) :  null;
        }
    }
}
