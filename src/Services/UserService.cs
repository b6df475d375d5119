using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Web.Http;
using Act.Framework;
using Act.Framework.ActDB;
using Act.Framework.Contacts;
using Act.Framework.Features;
using Act.Framework.MutableEntities;
using Act.Framework.Update;
using Act.Framework.Users;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using Microsoft.AspNet.OData.Query;
using Microsoft.AspNet.OData;
using AuthAccessor = Act.Server.Contracts.Model.Authentication.Accessor;
using AuthContactName = Act.Server.Contracts.Model.Authentication.ContactName;
using AuthAssociationStatus = Act.Server.Contracts.Model.Authentication.AssociationStatus;
using AuthContact = Act.Server.Contracts.Model.Authentication.Contact;
using AuthWarning = Act.Server.Contracts.Model.Authentication.Warning;
using FrameworkFeature = Act.Framework.Features.Feature;
using Feature = act.web.api.models.Users.Feature;
using FeatureSet = act.web.api.models.Users.FeatureSet;
using Accessor = act.web.api.models.Users.Accessor;
using act.web.api.models.Users;

namespace act.web.api.Services
{
    /// <summary>
    /// Users are read and changed through the given ActFramework. Preference calls are passed
    /// unchanged to the preferences service.
    /// </summary>
    public class UserService : IUserService
    {
        private readonly IAccessorService accessorServices;
        private readonly IUserPreferencesService userPreferencesService;
        public Preference CreateOrModifyPreference(Preference preference, bool persist, ActFramework framework) 
            => userPreferencesService.CreateOrModifyPreference(preference, persist, framework);
        public bool DeletePreference(string id, ActFramework framework)
            => userPreferencesService.DeletePreference(id, framework);
        public IQueryable GetAllPreferences(Guid id, ActFramework framework, ODataQueryOptions<Preference> options)
            => userPreferencesService.GetAllPreferences(id, framework, options);
        public IEnumerable<Preference> GetPreferences(Guid id, string[] base64Keys, ActFramework framework)
            => userPreferencesService.GetPreferences(id, base64Keys, framework);

        public UserService(IAccessorService accessorService, IUserPreferencesService preferencesService)
        {
            accessorServices = accessorService;
            userPreferencesService = preferencesService;
        }

        private static void AddMissingUserPermissions(Guid id, User user, RequestPermissionManager requested, ActFramework framework)
        {
            // AddPermission is not public, so it is found by reflection. If it is not found, no
            // extra permissions are added and no error is raised.
            MethodInfo method = user.GetType().GetMethod("AddPermission", BindingFlags.Instance | BindingFlags.NonPublic);
            if (method != null)
            {
                // A feature is granted only if it was requested and also appears in the list from
                // GetAvaiableFeatures, meaning the reference user's role holds it.
                var availablePermissions = GetAvaiableFeatures(id, framework).ToList();
                var emarketing = availablePermissions.Find(f => f.ID == Guid.Parse("69c2303b-96a1-4de5-8d41-10e51e325f9f"));
                if (requested.EmarketingAdministration && emarketing != null)
                    method.Invoke(user, new object[] { emarketing });

                var webToLead = availablePermissions.Find(f => f.ID == Guid.Parse("57d76be8-5456-4669-8245-6c331524a558"));
                if (requested.EmarketingWebToLead && webToLead != null)
                    method.Invoke(user, new object[] { webToLead });

                var campaign = availablePermissions.Find(f => f.ID == Guid.Parse("b8d89bea-5f9b-4306-bb74-a9c8704f15e0"));
                if (requested.EmarketingSendCampaign && campaign != null)
                    method.Invoke(user, new object[] { campaign });

                var actApi = availablePermissions.Find(f => f.ID == Guid.Parse("d2722a8f-2d66-44f3-b859-02cba8240156"));
                if (requested.ActApi && actApi != null)
                    method.Invoke(user, new object[] { actApi });

                var autoAttachEmail = availablePermissions.Find(f => f.ID == Guid.Parse("10fb265c-f622-4428-8f80-67e380811b73"));
                if (requested.AutoAttachEmail && autoAttachEmail != null)
                    method.Invoke(user, new object[] { autoAttachEmail });
            }
        }
        private ContactName AssignNewContact(NewUser user)
        {
            // FullName sets the starting name, and each non-blank part then overrides its field.
            // Salutation is always copied, even when blank or null.
            var contactName = new ContactName(user.FullName);
            if (!string.IsNullOrWhiteSpace(user.FirstName))
            {
                contactName.FirstName = user.FirstName;
            }
            if (!string.IsNullOrWhiteSpace(user.NamePrefix))
            {
                contactName.FirstNamePrefix = user.NamePrefix;
            }
            if (!string.IsNullOrWhiteSpace(user.LastName))
            {
                contactName.LastName = user.LastName;
            }
            if (!string.IsNullOrWhiteSpace(user.MiddleName))
            {
                contactName.MiddleName = user.MiddleName;
            }
            if (!string.IsNullOrWhiteSpace(user.NameSuffix))
            {
                contactName.Suffix = user.NameSuffix;
            }
            contactName.Salutation = user.Salutation;

            return contactName;
        }
        // This method is used to Create a user based on a contact
        public UserInfo Create(Guid id, ConvertContact contact, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // Returns null, creating no user, when no contact has this ID.
            var contactActual = framework.Contacts.GetContactsByID(null, id).Cast<Contact>().FirstOrDefault();
            if (contactActual == null)
            {
                return null;
            }

            var request = new RequestPermissionManager(contact.RoleName, contact.Permissions, framework);
            var user = framework.Users.CreateUser(
                contact.Username,
                contact.Password,
                request.Role,
                contactActual,
                contact.Status,
                request.SyncHandhelds,
                request.UseAccountingLink,
                request.SubscriberDatabaseAdministrator,
                request.AllowDelete,
                request.ExportToExcel,
                request.ManageSyncSubscriptionList,
                contact.MustChangePassword,
                contact.CanChangePassword,
                contact.PasswordExpires);

            AddMissingUserPermissions(id, user, request, framework);

            var mapper = mappers[typeof(UserInfo)];
            var result = mapper.MapFromWithoutCustomFields<UserInfo, BaseFrameworkMutableEntity<User>, User>(new FrameworkEntity<User>(user));
            // Email stays null when the user has no contact.
            result.Email = user.Contact?.ValidEmailAddress;
            result.Role = user.Role.Name;
            return result;
        }
        // This method is used to create a new user, and a new contact.
        public UserInfo Create(Guid id, NewUser newUser, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            // Here the contact is built from the request's name fields instead of being looked up.
            var request = new RequestPermissionManager(newUser.RoleName, newUser.Permissions, framework);
            var user = framework.Users.CreateUser(
                newUser.Username,
                newUser.Password, 
                request.Role, 
                AssignNewContact(newUser),
                newUser.Status,
                request.SyncHandhelds,
                request.UseAccountingLink,
                request.SubscriberDatabaseAdministrator,
                request.AllowDelete,
                request.ExportToExcel,
                request.ManageSyncSubscriptionList,
                newUser.MustChangePassword,
                newUser.CanChangePassword,
                newUser.PasswordExpires);

            AddMissingUserPermissions(id, user, request, framework);

            var mapper = mappers[typeof(UserInfo)];
            var result = mapper.MapFromWithoutCustomFields<UserInfo, BaseFrameworkMutableEntity<User>, User>(new FrameworkEntity<User>(user));
            result.Email = user.Contact?.ValidEmailAddress;
            result.Role = user.Role.Name;
            return result;
        }
        // This method is used to delete a user.
        public bool Delete(Guid id, Guid? reassignTo, bool removeContact, ActFramework framework)
        {
            // A missing user, or one with an empty ID, gives false rather than an exception.
            var user = framework.Users.GetUser(id);
            if (user == null || user.ID == Guid.Empty)
            {
                return false;
            }

            // Every check runs before MassReassign, so a rejected request leaves records
            // unchanged.
            if (user.Equals(framework.CurrentUser))
            {
                throw new Exception("You cannot delete yourself");
            }

            if (framework.ActDatabase.IsUserLoggedOn(user))
            {
                throw new Exception("The user is logged in");
            }

            if (reassignTo != null)
            {
                var reassignUser = framework.Users.GetUser((Guid)reassignTo);
                if (reassignUser == null)
                {
                    throw new Exception("Reassign user was not found");
                }
                if (reassignUser.ID == user.ID)
                {
                    throw new Exception("Can't reassign to the deleted user.");
                }
                // The target user comes first and the user being deleted second. Records are moved
                // while that user still exists, before RemoveUser runs.
                framework.Users.MassReassign(reassignUser, user);
            }
            return framework.Users.RemoveUser(user, removeContact);
        }
        public IQueryable Get(ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<UserInfo> options = null) 
        {
            List<UserInfo> users = new List<UserInfo>();
            // All users are mapped in memory before the OData options run, so filtering and paging
            // work over the full list.
            foreach (var user in framework.Users.Users.Cast<User>())
            {
                var mapper = mappers[typeof(UserInfo)];
                var info = mapper.MapFromWithoutCustomFields<UserInfo, BaseFrameworkMutableEntity<User>, User>(new FrameworkEntity<User>(user));
                info.Email = user.Contact?.ValidEmailAddress;
                info.Role = user.Role.Name;
                users.Add(info);
            }
            // Without options, the full unfiltered list is returned.
            return options != null ? options.ApplyTo(users.AsQueryable()) : users.AsQueryable();
        }
        // This method is used to get a specific user.
        public UserInfo Get(Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var user = framework.Users.GetUser(id);       
            if (user == null) return null;
            var mapper = mappers[typeof(UserInfo)];
            var result = mapper.MapFromWithoutCustomFields<UserInfo, BaseFrameworkMutableEntity<User>, User>(new FrameworkEntity<User>(user));
            result.Email = user.Contact?.ValidEmailAddress;
            result.Role = user.Role.Name;
            return result;
        }
        // This method is used to get all accessors in a system.
        public IQueryable GetAccessors(ActFramework framework, ODataQueryOptions<Accessor> options)
        {
            // Keeps organization accessors and user accessors other than the two excluded IDs,
            // ordered by accessor type in descending enum order.
            var accessors = framework.Contacts
                            .GetAccessors()
                            .Where(a => (a.AccessorType == AccessorType.Assoc_Accessor_To_Org)
                                || ((a.AccessorType == AccessorType.Assoc_Accessor_To_User)
                                && (a.guid != new Guid("0ac60f79-3e8d-45be-95ff-8960be93c162")) //framework
                                && (a.guid != new Guid("040b284c-0718-4d25-a847-f5d3e759b609")))) //support admin.
                           .OrderByDescending(o => o.AccessorType)
                           .ToList();
            var accessorResult = accessorServices.MapToModel(accessors).AsQueryable();

            return options != null ? options.ApplyTo(accessorResult) : accessorResult;
        }
        private static IEnumerable<FrameworkFeature> GetAvaiableFeatures(Guid userId, ActFramework framework)
        {
            // Only role features whose ID is in this list are returned. Guids compare by value, so
            // these upper-case literals match the lower-case ones in AddMissingUserPermissions.
            var exceptions = new[] {
                Guid.Parse("05ABA45D-3ED4-47C7-872A-2437E9BDDAB0"),
                Guid.Parse("492B52DA-CEB8-493B-A90B-FD5C5D7A5468"),
                Guid.Parse("12F4652A-CEF3-4422-AB9F-1DC816B41E35"),
                Guid.Parse("D49AF4C0-727B-4F4A-9DC3-F8B06D345187"),
                Guid.Parse("356F3A71-1FB9-4E4D-B41B-F5F07D93A6CE"),
                Guid.Parse("D0090D76-4BDF-480B-AD27-6194909AB6B4"),
                Guid.Parse("69C2303B-96A1-4DE5-8D41-10E51E325F9F"),
                Guid.Parse("57D76BE8-5456-4669-8245-6C331524A558"),
                Guid.Parse("B8D89BEA-5F9B-4306-BB74-A9C8704F15E0"),
                Guid.Parse("10FB265C-F622-4428-8F80-67E380811B73"),
                Guid.Parse("D2722A8F-2D66-44F3-B859-02CBA8240156") //API
            };
            var result = new List<FrameworkFeature>();
            // Find the user, if non found, use the given one.
            var authorizedUser = framework.Users.GetUsers(framework.Features.GetFeature(Guid.Parse("B8D90559-54AF-4F74-9011-E00AFEF75571"))).FirstOrDefault() ?? framework.Users.GetUser(userId);

            var permissions = authorizedUser.Role.Permissions;
            while (permissions.MoveNext())
            {
                // A null entry casts to null and is skipped by the check below.
                var feature = (FrameworkFeature)permissions.Current;
                if (feature != null && exceptions.Contains(feature.ID))
                {
                    result.Add(feature);
                }
            }
            return result;
        }

        public IQueryable GetAvailablePermissions(Guid userId, ActFramework framework, ODataQueryOptions<Permission> options)
        {
            var result = GetAvaiableFeatures(userId, framework)
                         .Select(feature => new Permission { Id = feature.ID, Alias = feature.FeatureDisplayName})
                         .AsQueryable();
            // options must not be null here, unlike in Get and GetAccessors.
            return options.ApplyTo(result);
        }
        // This method is used to get the permissions on a user.
        #region Permissions
        public IQueryable GetPermissions(Guid userId, ActFramework framework, IDictionary<Type, Mapper> mappers, ODataQueryOptions<Feature> options)
        {
            var result = new List<Feature>();
            // Unlike GetAvaiableFeatures, this lists every feature of the user's own role, not
            // just those in the ID list.
            var user = framework.Users.GetUser(userId);
            if (user == null)
            {
                return null;
            }
            var permissions = user.Role.Permissions;
            while (permissions.MoveNext())
            {
                var feature = (FrameworkFeature)permissions.Current;
                if (feature != null)
                {
                    var mapper = mappers[typeof(Feature)];
                    var item = mapper.MapFromWithoutCustomFields<Feature, BaseFrameworkMutableEntity<FrameworkFeature>, FrameworkFeature>(new FrameworkEntity<FrameworkFeature>(feature));
                    item.Category = MapFeatureSet(feature.FeatureSet);
                    result.Add(item);
                }
            }

            return options.ApplyTo(result.AsQueryable());
        }
        public Feature GetPermissions(Guid userId, Guid id, ActFramework framework, IDictionary<Type, Mapper> mappers)
        {
            var user = framework.Users.GetUser(userId);
            if (user == null)
            {
                return null;
            }
            var permissions = user.Role.Permissions;
            while (permissions.MoveNext())
            {
                var feature = (FrameworkFeature)permissions.Current;
                if (feature != null && feature.ID == id)
                {
                    var mapper = mappers[typeof(Feature)];
                    var item = mapper.MapFromWithoutCustomFields<Feature, BaseFrameworkMutableEntity<FrameworkFeature>, FrameworkFeature>(new FrameworkEntity<FrameworkFeature>(feature));
                    item.Category = MapFeatureSet(feature.FeatureSet);

                    return item;
                }
            }
            // Returns null when the user's role has no feature with this ID. Otherwise the first
            // match is returned.
            return null;
        }
        /// <summary>
        /// StaticName becomes Name and DisplayName becomes Alias.
        /// </summary>
        private static FeatureSet MapFeatureSet(Act.Framework.Features.FeatureSet featureSet)
        {
            return new FeatureSet
            {
                Id = featureSet.ID,
                Name = featureSet.StaticName,
                Alias = featureSet.DisplayName,
                Description = featureSet.Description
            };
        }

        #endregion
    }
}
