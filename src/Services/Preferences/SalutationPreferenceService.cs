using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using act.web.api.models.MetaData.Picklists;
using act.web.api.models.Preferences;
using act.web.api.models.Users;
using Act.Framework;
using Act.Framework.PickLists;
using Act.SDK.Mapping;
using PickList = Act.Framework.PickLists.PickList;

namespace act.web.api.Services.Preferences
{
	/// <summary>
	/// Reads and writes salutation options, the auto-show flag and the three name-parser pick
	/// lists.
	/// </summary>
	public class SalutationPreferenceService : ISalutationPreferenceService
	{
		private readonly IUserPreferencesService userPreferencesService;

		private readonly IMetadataService metadataService;

		// Names preferences prefix 
		private readonly string NamePreferencesPrefix = "Names".ToUpper();

		// Names salutation preferences prefix
		private readonly string SalutationPreferencesPrefix =
			String.Format("{0}{1}/", "Names", "/Salutation").ToUpper();

		// All Salutation Preferences available
		private readonly IEnumerable<String> SalutationPreferences = new List<string>()
		{
			"Names/Salutation/DoNotFill",
			"Names/Salutation/UseFirstName",
			"Names/Salutation/UseLastName",
			"Names/Salutation/UseLastNamePrefix",
			"Names/Salutation/UseLastNamePrefixSuffix",
			"Names/Salutation/UseLastNameFirstName"
		};

		public SalutationPreferenceService(IUserPreferencesService preferencesService, IMetadataService metaDataService)
		{
			userPreferencesService = preferencesService;
			metadataService = metaDataService;
		}


		/// <summary>
		/// Get Named Preferences
		/// </summary>
		/// <param name="userId">user requesting the data</param>
		/// <param name="framework">framework object for the instance</param>
		/// <returns>filled out SalutationNamePreferences object</returns>
		public SalutationNamePreferences GetPreferences(Guid userId, ActFramework framework)
		{
			// All "NAMES"-prefixed preferences are fetched once, and the salutation and dialog
			// values are both taken from this list.
			var nameList = GetNamePreferences(userId, framework);

			return new SalutationNamePreferences
			{
				SalutationSettings = FormatSalutationSettingsList(GetSalutationPreferences(nameList)),
				NameAffixSettings = GetFormattedNameAffixesSettings(GetNameAffixes(userId, framework)),
				AutoShowDialog = GetBoolValue(nameList.FirstOrDefault(x => x.Name == "Names/AutoShowDialog".ToUpper())?.Value, false)
			};
		}

		/// <summary>
		/// Update the provided Salutation Name Preferences to match the data
		/// </summary>
		/// <param name="data">JSON body to update the system with</param>
		/// <param name="userId">user updating the settings</param>
		/// <param name="framework">framework object for the instance</param>
		/// <param name="mappers"></param>
		/// <returns></returns>
		public SalutationNamePreferences UpdateNamesPreferences(SalutationNamePreferences data, Guid userId,
			ActFramework framework, IDictionary<Type, Mapper> mappers)
		{
			// Pick lists are updated before the preferences. The input is returned as sent and is
			// not re-read.
			UpdateNameAffixes(data.NameAffixSettings, userId, framework, mappers);
			UpdateSalutationPreferences(data, userId, framework);

			return data;
		}

		/// <summary>
		/// Get all preferences for the Name preferences settings
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="framework"></param>
		/// <returns></returns>
		private IEnumerable<Preference> GetNamePreferences(Guid userId, ActFramework framework)
		{
			return this.userPreferencesService.GetPreferencesByPrefixMatch(userId, NamePreferencesPrefix.ToUpper(), framework);
		}

		/// <summary>
		/// Get all preferences for the Salutation Preferences
		/// </summary>
		/// <param name="namePreferences">preferences containing the possible salutation preferences</param>
		private IEnumerable<Preference> GetSalutationPreferences(IEnumerable<Preference> namePreferences)
		{
			// Only the six known keys are returned, and only when they are already stored. A
			// missing key is omitted rather than defaulted.
			return namePreferences.Where(x => SalutationPreferences.Select(s => s.ToUpper()).Contains(x.Name));
		}

		/// <summary>
		/// Format the salutation settings to properly display Code and Value
		/// </summary>
		/// <param name="preferences"></param>
		/// <returns></returns>
		private IEnumerable<SalutationSetting> FormatSalutationSettingsList(IEnumerable<Preference> preferences)
		{
			var settingsList = new List<SalutationSetting>();

			foreach (var preference in preferences)
			{
				// With the "NAMES/SALUTATION/" prefix removed, "NAMES/SALUTATION/USEFIRSTNAME"
				// gives Code "USEFIRSTNAME", so codes come back upper case.
				settingsList.Add(new SalutationSetting
				{
					Code =  preference.Name?.Replace(SalutationPreferencesPrefix, string.Empty),
					Value = GetBoolValue(preference.Value, false)
				});
			}

			return settingsList;
		}

		/// <summary>
		/// Format Name Affixes to afix to Salutation Settings
		/// </summary>
		/// <param name="list">PickList of nameafixes settings from the database</param>
		/// <returns></returns>
		private IEnumerable<NameAffixSetting> GetFormattedNameAffixesSettings(IEnumerable<PickList> list)
		{
			// Items is a non-generic collection, so each entry is cast to PickListItem. The Select
			// is deferred until the result is enumerated.
			return list.Select(x =>
			{
				var itemEnumerator = x.Items.GetEnumerator();
				var values = new List<string>();
				while (itemEnumerator.MoveNext())
				{
					var item = (PickListItem)itemEnumerator.Current;
					values.Add((string)item.Value);
				}

				return new NameAffixSetting
				{
					Id = x.ID,
					Name = x.Name,
					Items = values
				};
			});
		}

		/// <summary>
		/// Update the Salutation Preferences
		/// </summary>
		/// <param name="data"></param>
		/// <param name="userId"></param>
		/// <param name="framework"></param>
		private void UpdateSalutationPreferences(SalutationNamePreferences data, Guid userId, ActFramework framework)
		{
			IEnumerable<Preference> nameList = GetNamePreferences(userId, framework);
			List<Preference> modifyList = new List<Preference>();

			foreach (var inputSetting in data.SalutationSettings)
			{
				// Codes are upper-cased before matching, so any casing is accepted. A code with no
				// stored preference is ignored.
				var preference = nameList.FirstOrDefault(x => x.Name == (SalutationPreferencesPrefix + inputSetting.Code).ToUpper());
				if (preference != null && GetBoolValue(preference.Value, false) != inputSetting.Value)
				{
					// bool.ToString writes "True" or "False", and GetBoolValue parses these back.
					preference.Value = inputSetting.Value.ToString();
					modifyList.Add(preference);
				}
			}

			var autoCreateDialog = nameList.FirstOrDefault(x =>
				x.Name == "Names/AutoShowDialog".ToUpper());
			// The flag is saved only if it already exists in storage and its value differs.
			if (autoCreateDialog != null && GetBoolValue(autoCreateDialog.Value, false) != data.AutoShowDialog)
			{
				autoCreateDialog.Value = data.AutoShowDialog.ToString();
				modifyList.Add(autoCreateDialog);
			}

			if (modifyList.Any())
			{
				foreach (var preference in modifyList)
				{
					this.userPreferencesService.CreateOrModifyPreference(preference, true, framework);
				}
			}
		}

		/// <summary>
		/// Get NameAffixes from database
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="framework"></param>
		/// <returns></returns>
		private IEnumerable<PickList> GetNameAffixes(Guid userId, ActFramework framework)
		{
			// Always three lists, in the order first name, last name, prefix.
			return new List<PickList>()
			{
				GetNameAffixList(NameParserType.FirstName, framework),
				GetNameAffixList(NameParserType.LastName, framework),
				GetNameAffixList(NameParserType.Prefix, framework),
			};
		}

		private PickList GetNameAffixList(NameParserType type, ActFramework framework)
		{
			return ((IPickListControlSupport)framework.PickLists).GetNameParserList(type);
		}

		/// <summary>
		/// Update the name affixes pick lists
		/// </summary>
		/// <param name="affixSettings"></param>
		/// <param name="userId"></param>
		/// <param name="framework"></param>
		/// <param name="mappers"></param>
		private void UpdateNameAffixes(IEnumerable<NameAffixSetting> affixSettings, Guid userId, ActFramework framework,
			IDictionary<Type, Mapper> mappers)
		{
			var dbLists = GetNameAffixes(userId, framework);

			foreach (var dbList in dbLists)
			{
				var list = affixSettings.FirstOrDefault(x => x.Id == dbList.ID);

				// A stored list with no matching Id in the input is left untouched.
				if (list == null)
				{
					continue;
				}

				var dbItems = metadataService.GetDropDownPickListItem(dbList.ID, framework, mappers);
				var matchingItems = new List<string>();
				foreach (var dbItem in dbItems)
				{
					if (!list.Items.Contains(dbItem.Value))
					{
						// Stored items missing from the input are removed. With stored {Dr, Mr}
						// and input {Mr, Ms, Ms}, Dr is removed.
						dbList.Items.Remove(dbList.Items[dbItem.Value]);
					}
					else
					{
						matchingItems.Add(dbItem.Value);
					}
				}

				var updatedItemsList = list.Items.Except(matchingItems);
				// Distinct and the null check add each new value once, so Ms from the example
				// above is added a single time.
				foreach (var updatedItem in updatedItemsList.Distinct())
				{
					if (dbList.Items[updatedItem] == null)
					{
						dbList.Items.Add(new PickListItem(updatedItem, String.Empty));
					}
				}

				// Saved for every matched list, even when no item changed.
				framework.PickLists.UpdatePickList(dbList);
			}
		}


		/// <summary>
		/// Parse the preference value into a boolean and return it
		/// </summary>
		/// <param name="value"></param>
		/// <param name="defaultValue"></param>
		/// <returns></returns>
		private bool GetBoolValue(dynamic value, bool defaultValue)
		{
			bool trueFalse = defaultValue;

			// A null or unparsable value gives the default. Parsing ignores case, so "TRUE" counts
			// as true.
			if (!bool.TryParse(value?.ToString(), out trueFalse))
			{
				// TryParse sets the out value to false on failure, so the default has to be
				// restored here.
				trueFalse = defaultValue;
			}

			return trueFalse;
		}
	}
}
