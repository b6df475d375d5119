/*
 * Stores, reads and deletes per-user preferences through the Act framework, identifying each
 * preference by the Base64 encoding of its UTF-8 name. Several database calls on UserPreferencesDB
 * are reached by reflection, three of them on non-public members. Default calendar settings,
 * loaded by the constructor into a per-instance dictionary, fill gaps: GetAllPreferences appends
 * any that are missing from the stored list, and GetPreferences answers with a default when a
 * calendar key has no stored value. GetPreferencesByPrefixMatch filters the result of
 * GetAllPreferences, so its results include those defaults.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Linq;
using System.Net.Http;
using System.Reflection;
using System.Runtime.Remoting.Lifetime;
using System.Text;
using System.Web.Http.ModelBinding;
using Act.Framework;
using Act.Framework.Preferences;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Exceptions;
using act.web.api.Internal.Configurations;
using act.web.api.models.Users;
using Act.Shared.Config;
using Microsoft.AspNet.OData.Query;
using Newtonsoft.Json;

namespace act.web.api.Services
{
    public class UserPreferencesService : IUserPreferencesService
    {
        /// <summary>
        /// Keys starting with this text, compared case-insensitively, count as calendar preferences
        /// and may fall back to a default value.
        /// </summary>
        private const string CalendarPreferencePrefix = "CALENDARS/PREFERENCES/";
        /// <summary>
        /// Built with the default comparer, so default lookups by key are case-sensitive even
        /// though prefix and duplicate checks elsewhere ignore case.
        /// </summary>
        private Dictionary<string, object> DefaultCalendarPreferences = new Dictionary<string, object>();

        public UserPreferencesService()
        {
            var settings = CalendarDefaultSettings.GetSettings();
            foreach (SettingsElement preference in settings)
            {
                // Dictionary.Add throws ArgumentException on a repeated name, so two settings with
                // the same name would make the constructor fail.
                DefaultCalendarPreferences.Add(preference.Name, preference.Value);
            }
        }

        /// <summary>
        /// Creates or modifies a preference given its key and value
        /// </summary>
        /// <param name="preference">The preference key and value; its id is the base64 encoded key</param>
        /// <returns>The preference, or null if it could not be saved</returns>
        public Preference CreateOrModifyPreference(Preference preference, bool persist, ActFramework framework)
        {
            // A blank name is recovered from the Id; an Id that is not valid Base64 throws
            // FormatException here, outside the try block, so the caller sees it.
            if (string.IsNullOrWhiteSpace(preference.Name))
            {
                preference.Name = Encoding.UTF8.GetString(Convert.FromBase64String(preference.Id));
            }

            var bytes = Encoding.UTF8.GetBytes(preference.Name);
            var encodedId = Convert.ToBase64String(bytes);
            // For example, the name "A" encodes to "QQ==", so a request pairing "A" with any other
            // non-blank Id is rejected rather than saved under two keys.
            if (!string.IsNullOrWhiteSpace(preference.Id) && preference.Id != encodedId)
            {
                throw new Exception("Mismatched id and name keys.");
            }

            preference.Id = Convert.ToBase64String(bytes);
            try
            {
                // Admin preferences go to the database-level admin store; all other preferences go
                // through SetStringValue.
                if (preference.IsAdmin)
                {
                    var pref = framework.Preferences.UserPreferences.AdminGetDBPreference(preference.Name);

                    if (pref == null)
                    {
                        // Creation uses a non-public AdminAddDBPreference method; if it is not
                        // found, nothing is written and the preference is still returned as if
                        // saved.
                        var createMethod = framework.Preferences.UserPreferencesDB.GetType()
                            .GetMethod("AdminAddDBPreference", BindingFlags.NonPublic | BindingFlags.Instance);

                        if (createMethod != null)
                            createMethod.Invoke(framework.Preferences.UserPreferencesDB,
                                new object[] { preference.Name, preference.Value });
                    }
                    else
                    {
                        framework.Preferences.UserPreferences.AdminUpdateDBPreference(preference.Name, preference.Value);
                    }
                }
                else
                {
                    // Value is stored as its ToString text, so a null Value throws here and the
                    // catch below turns that into a null result.
                    framework.Preferences.UserPreferences.SetStringValue(preference.Name, preference.Value.ToString(), persist);  
                }
            }
            catch
            {
                // Any failure while saving is reported only as a null return, with the exception
                // itself discarded.
                return null;
            }

            return preference;
        }

        /// <summary>
        /// The id is Base64 of the name; an id that is not valid Base64 throws FormatException.
        /// </summary>
        public bool DeletePreference(string id, ActFramework framework)
        {
            var name = Encoding.UTF8.GetString(Convert.FromBase64String(id));

            var removeMethod = framework.Preferences.UserPreferencesDB.GetType().GetMethod("RemoveDBPreference", BindingFlags.NonPublic | BindingFlags.Instance, null, new[]{ typeof(string) }, null);
            // False means only that the remove method could not be found; any call that reaches it
            // returns true.
            if (removeMethod == null)
                return false;

            // Exceptions thrown inside the reflected method surface as TargetInvocationException
            // rather than being caught.
            removeMethod.Invoke(framework.Preferences.UserPreferencesDB, new object[]{ name });

            return true;
        }

        public IQueryable GetAllPreferences(Guid id, ActFramework framework, ODataQueryOptions<Preference> options)
        {
            var response = new List<Preference>();

            var getMethod = framework.Preferences.UserPreferencesDB.GetType().GetMethod("GetUserPreference",
                BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(string), typeof(Guid), typeof(DBAccessLevel) }, null);
            // Without the reflected getter the result is empty and the calendar defaults are not
            // appended either.
            if (getMethod == null)
                return response.AsQueryable();

            // A result that is not a Hashtable is treated like no stored preferences, but the
            // defaults are still added.
            var preferences = getMethod.Invoke(framework.Preferences.UserPreferencesDB, new object[] { string.Empty, id, DBAccessLevel.USER }) as Hashtable;
            if (preferences != null)
                foreach (DictionaryEntry preference in preferences)
                {
                    string name = preference.Key.ToString();

                    var bytes = Encoding.UTF8.GetBytes(name);
                    var encodedId = Convert.ToBase64String(bytes);

                    // Admin status is checked with a separate lookup for every stored name.
                    bool isAdmin = framework.Preferences.UserPreferences.AdminGetDBPreference(name) != null;

                    response.Add(new Preference
                    {
                        Id = encodedId,
                        Name = name,
                        Value = preference.Value,
                        IsAdmin = isAdmin,
                    });
                }

            AddDefaultCalendarPreferencesIfNotExist(response);

            // Sorting by name before applying OData gives a stable default order when no $orderby
            // is supplied.
            var query = response.OrderBy(p => p.Name)
                .AsQueryable();

            return options == null ? query : options.ApplyTo(query);
        }

        public IEnumerable<Preference> GetPreferences(Guid id, string[] base64Keys, ActFramework framework)
        {
            var preferences = new List<Preference>();
            var modelState = new ModelStateDictionary();

            var getMethod = framework.Preferences.UserPreferencesDB.GetType().GetMethod("GetUserPreferenceExt", BindingFlags.Public | BindingFlags.Instance);

            // This key is answered from the count key through GetUserPreferenceExt instead of the
            // normal lookup.
            var activityTypesKey = string.Format("{0}_ACTOUTLOOKSYNC_ACTIVITYTYPES", id);
            var activityTypesCountKey = string.Format("{0}_ACTOUTLOOKSYNC_ACTIVITYTYPESCOUNT", id);

            foreach (var base64Key in base64Keys)
            {
                try
                {
                    Value userPreference = null;
                    var key = Encoding.UTF8.GetString(Convert.FromBase64String(base64Key));

                    if (key.Equals(activityTypesKey, StringComparison.CurrentCultureIgnoreCase))
                    {
                        if (getMethod != null)
                        {
                            // Trailing commas are trimmed from the returned text, so "3," becomes
                            // "3".
                            var activityTypesCount = getMethod.Invoke(framework.Preferences.UserPreferencesDB, new object[] { key, activityTypesCountKey }).ToString().TrimEnd(',');
                            userPreference = new Value(key, activityTypesCount);
                        }
                        else
                        {
                            // If GetUserPreferenceExt is absent, this key is skipped silently: it
                            // is neither returned nor reported as an error.
                            continue;
                        }
                    }
                    else
                    {
                        userPreference = framework.Preferences.UserPreferencesDB.GetUserPreference(key, id);
                    }

                    if (userPreference == null)
                    {
                        // A default is used only when the key has the calendar prefix and exactly
                        // matches a default setting name; otherwise the key is recorded as
                        // invalid.
                        if (IsCalendarPreference(key) && GetDefaultCalendarValueByKey(key) != null)
                        {
                            // Add the default calendar preference instead of error response
                            preferences.Add(new Preference
                            {
                                Id = base64Key,
                                Name = key,
                                Value = GetDefaultCalendarValueByKey(key),
                                IsAdmin = false
                            });
                        }
                        else
                        {
                            modelState.AddModelError("Preferences", $"Invalid key: {key}, base64: {base64Key}");
                        }

                        continue;
                    }

                    bool isAdmin = framework.Preferences.UserPreferences.AdminGetDBPreference(userPreference.KeyPath) != null;

                    preferences.Add(new Preference
                    {
                        Id = base64Key,
                        Name = userPreference.KeyPath,
                        Value = userPreference.Content,
                        IsAdmin = isAdmin
                    });
                }
                catch (FormatException)
                {
                    // Only a malformed Base64 key reaches this handler; errors from reflected
                    // calls arrive wrapped and are handled below.
                    modelState.AddModelError("Preferences", $"Invalid base64: {base64Key}");
                }
                catch (Exception ex)
                {
                    // GetBaseException unwraps nested exceptions, such as
                    // TargetInvocationException from the reflected call, so the message names the
                    // underlying failure.
                    modelState.AddModelError("Preferences", $"Error reading preference, base64: {base64Key}: {ex.GetBaseException().Message}");
                }
            }

            // Errors are gathered for every key first, then a single exception reports them all;
            // if any key fails, the valid preferences found are not returned.
            if (modelState.Count > 0) throw new ModelStateException("Model validation exceptions") { ModelState = modelState };
            return preferences;
        }

        /// <summary>
        /// Query preferences by a prefix.
        /// This is NOT part of <seealso cref="Act.SDK.Mapping.Mapper"/>-based endpoints.
        /// </summary>
        /// <param name="id">Id of the user</param>
        /// <param name="name">The prefix of the preference names</param>
        /// <param name="framework">an instance of the act framework</param>
        public IEnumerable<Preference> GetPreferencesByPrefixMatch(Guid id, string name, ActFramework framework)
        {
            // Passing null options returns every preference, defaults included; the name match
            // ignores case, and a null name throws.
            return GetAllPreferences(id, framework, null)
                .Cast<Preference>()
                .AsQueryable()
                .Where(x => x.Name.StartsWith(name, StringComparison.CurrentCultureIgnoreCase))
                .ToList();
        }

        private object GetDefaultCalendarValueByKey(string key)
        {
            return DefaultCalendarPreferences.ContainsKey(key) ? DefaultCalendarPreferences[key] : null;
        }

        private void AddDefaultCalendarPreferencesIfNotExist(List<Preference> preferences)
        {
            foreach(KeyValuePair<string, object> preference in DefaultCalendarPreferences)
            {
                // Stored preferences take precedence: a default is added only when no entry has
                // the same name, compared case-insensitively.
                if (preferences.Any(p => p.Name.Equals(preference.Key, StringComparison.CurrentCultureIgnoreCase)))
                    continue;
                var bytes = Encoding.UTF8.GetBytes(preference.Key);
                var encodedId = Convert.ToBase64String(bytes);

                // IsAdmin is left unset, so every added default reports false.
                preferences.Add(new Preference
                {
                    Id = encodedId,
                    Name = preference.Key,
                    Value = preference.Value,
                });
            }
        }

        private bool IsCalendarPreference(string preferenceName)
        {
            return preferenceName.StartsWith(UserPreferencesService.CalendarPreferencePrefix, StringComparison.CurrentCultureIgnoreCase);
        }
    }
}
