using System;
using System.Collections.Generic;
using System.Linq;
using act.web.api.models.Preferences;
using act.web.api.models.TaskTypes;
using act.web.api.models.Users;
using Act.Framework;
using Act.Framework.Activities;
using Act.SDK.Mapping;
using Microsoft.AspNet.OData.Query;


namespace act.web.api.Services.Preferences
{
	/// <summary>
	/// Reads and writes per-user preferences stored as upper-cased name/value pairs. Calendar
	/// colours are built in memory and never read from storage.
	/// </summary>
	public class TaskPreferencesService : ITaskPreferencesService
	{
		/// <summary>
		/// Evaluates to "ALTSCHEDPREF/SCHEDULING/SCHEDULETYPES/". A type's keys add its Id, so type
		/// 1000's priority key is "ALTSCHEDPREF/SCHEDULING/SCHEDULETYPES/1000/PRIORITY".
		/// </summary>
		private readonly
			string DefaultPreferencesNamePrefix =
				String.Format("ALTSCHEDPREF/{0}", "Scheduling/ScheduleTypes/").ToUpper();

		private readonly IUserPreferencesService preferencesService;

		/// <summary>
		/// Key suffixes for the drop-down flags. The Code sent to clients is the suffix without its
		/// slash, so "/DatePopup" becomes "DatePopup".
		/// </summary>
		private readonly string[] FieldsList = new[]
		{
			"/DatePopup", "/TimePopup", "/EndDatePopup", "/EndTimePopup", "/DurationPopup", "/RegardingPopup",
			"/AlarmLeadPopup"
		};

		public TaskPreferencesService(IUserPreferencesService userPreferencesService)
		{
			this.preferencesService = userPreferencesService;
		}


		/// <summary>
		/// Get the Calendar Color Palette
		/// </summary>
		/// <param name="options"></param>
		/// <returns></returns>
		public IQueryable GetCalendarColors(ODataQueryOptions<CalendarColorPalette> options)
		{
			// The palette is built fresh on every call, so OData options cannot change any shared
			// list.
			var colors = new List<CalendarColorPalette>()
			{
				new CalendarColorPalette()
				{
					Name = CalendarColors.Blue,
					Hex = "#00b19e",
					Rgb = "0,177,158",
					Cmyk = "100,0,11,31",
					Hsv = "174,100,69",
					Hsl = "174,100,35"
				},
				new CalendarColorPalette()
				{
					Name = CalendarColors.Orange,
					Hex = "#fe5000",
					Rgb = "254,80,0",
					Cmyk = "0,69,100,0",
					Hsv = "19,100,100",
					Hsl = "19,100,50"
				},
				new CalendarColorPalette()
				{
					Name = CalendarColors.Indigo,
					Hex = "#566bee",
					Rgb = "86,107,238",
					Cmyk = "64,55,0,7",
					Hsv = "231,64,93",
					Hsl = "231,81,64"
				},
				new CalendarColorPalette()
				{
					Name = CalendarColors.Purple,
					Hex = "#9d04b8",
					Rgb = "157,4,184",
					Cmyk = "15,98,0,28",
					Hsv = "291,98,72",
					Hsl = "291,96,37"
				},
				new CalendarColorPalette()
				{
					Name = CalendarColors.SkyBlue,
					Hex = "#03b3ff",
					Rgb = "3,179,255",
					Cmyk = "99,30,0,0",
					Hsv = "198,99,100",
					Hsl = "198,100,51"
				},
				new CalendarColorPalette()
				{
					Name = CalendarColors.Sunflower,
					Hex = "#e5cd48",
					Rgb = "229,205,72",
					Cmyk = "0,10,69,10",
					Hsv = "51,69,90",
					Hsl = "51,76,59"
				},
				new CalendarColorPalette()
				{
					Name = CalendarColors.Cherry,
					Hex = "#be2951",
					Rgb = "190,41,81",
					Cmyk = "0,78,57,25",
					Hsv = "344,78,75",
					Hsl = "344,64,45"
				},
				new CalendarColorPalette()
				{
					Name = CalendarColors.Jade,
					Hex = "#26906f",
					Rgb = "38,144,111",
					Cmyk = "74,0,23,44",
					Hsv = "161,74,56",
					Hsl = "161,58,36"
				},
				new CalendarColorPalette()
				{
					Name = CalendarColors.DodgerBlue,
					Hex = "#008cc5",
					Rgb = "0,140,197",
					Cmyk = "100,29,0,23",
					Hsv = "197,100,77",
					Hsl = "197,100,39"
				},
				new CalendarColorPalette()
				{
					Name = CalendarColors.Iris,
					Hex = "#263690",
					Rgb = "38,54,144",
					Cmyk = "74,63,0,44",
					Hsv = "231,74,56",
					Hsl = "231,58,36"
				},
			};

			// With no query options, the full palette is returned in the order listed.
			if (options == null)
			{
				return colors.AsQueryable();
			}

			// Returns the non-generic IQueryable because $select can change the element shape.
			return options.ApplyTo(colors.AsQueryable());
		}

		/// <summary>
		/// Get all user preferences related to tasks
		/// </summary>
		/// <param name="userId"></param>
		/// <param name="framework"></param>
		/// <param name="mappers"></param>
		/// <returns></returns>
		public TaskPreferences GetPreferences(Guid userId, ActFramework framework,
			IDictionary<Type, Mapper> mappers)
		{
			// Materialised once so every key lookup below scans the same list.
			var preferences = GetAllPreferences(userId, framework).ToList();

			return new TaskPreferences
			{
				// Activity Preferences
				TaskConflictChecking = GetPreferenceByKeyFromList("Scheduling/ConflictChecking", true, preferences),
				MakeNewTaskPublic = GetPreferenceByKeyFromList("Scheduling/NewActivitiesPublic", true, preferences),
				ScheduleTaskForNewContact =
					GetPreferenceByKeyFromList("StartUp/Contact/NewContact/ScheduleActivity", false, preferences),
				// During Scheduling
				SchedulingSeparateTasks =
					GetPreferenceByKeyFromList("Scheduling/SeparateActivites", false, preferences),
				ClearingTasks =
					GetPreferenceByKeyFromList("Scheduling/ClearingActivities", ClearingTaskActions.Nothing, preferences),
			};
		}

		/// <summary>
		/// Update General Preferences
		/// </summary>
		/// <param name="model"></param>
		/// <param name="userId"></param>
		/// <param name="framework"></param>
		/// <param name="mappers"></param>
		/// <returns></returns>
		public TaskPreferences UpdateGeneralPreferences(TaskPreferences model, Guid userId, ActFramework framework,
			IDictionary<Type, Mapper> mappers)
		{
			var dbPreferences = GetAllPreferences(userId, framework).ToList();
			// Only settings that differ from what is stored are collected, so unchanged keys are
			// never written.
			var changedPreferences = new List<Preference>();

			// Activity Preferences
			if (model.TaskConflictChecking !=
			    GetPreferenceByKeyFromList("Scheduling/ConflictChecking", true, dbPreferences))

			{
				AddChangedPreference("Scheduling/ConflictChecking", model.TaskConflictChecking, ref changedPreferences);
			}

			if (model.MakeNewTaskPublic != GetPreferenceByKeyFromList("Scheduling/NewActivitiesPublic", true, dbPreferences))
			{
				AddChangedPreference("Scheduling/NewActivitiesPublic", model.MakeNewTaskPublic, ref changedPreferences);
			}

			if (model.ScheduleTaskForNewContact !=
			    GetPreferenceByKeyFromList("StartUp/Contact/NewContact/ScheduleActivity", false, dbPreferences))
			{
				AddChangedPreference("StartUp/Contact/NewContact/ScheduleActivity", model.ScheduleTaskForNewContact,
					ref changedPreferences);
			}

			// During Scheduling
			if (model.SchedulingSeparateTasks !=
			    GetPreferenceByKeyFromList("Scheduling/SeparateActivites", false, dbPreferences))
			{
				AddChangedPreference("Scheduling/SeparateActivites", model.SchedulingSeparateTasks,
					ref changedPreferences);
			}

			// Stored values are parsed back into the enum by name, ignoring case, and compared as
			// enums.
			if (model.ClearingTasks != GetPreferenceByKeyFromList("Scheduling/ClearingActivities",
				    ClearingTaskActions.Nothing, dbPreferences))
			{
				AddChangedPreference("Scheduling/ClearingActivities", model.ClearingTasks, ref changedPreferences);
			}

			// save the preferences
			foreach (var preference in changedPreferences)
			{
				this.preferencesService.CreateOrModifyPreference(preference, true, framework);
			}

			// Re-reads from storage so the result shows what was saved.
			return GetPreferences(userId, framework, mappers);
		}

		/// <summary>
		/// Method used to map back the preferences stored in the database to the provided task types.
		/// </summary>
		/// <param name="taskTypes">Task Types to map the preferences to</param>
		/// <param name="userId"></param>
		/// <param name="framework"></param>
		/// <param name="preferences"></param>
		/// <returns></returns>
		public List<TaskType> GetListTaskPreferencesForTaskType(IEnumerable<TaskType> taskTypes, Guid userId,
			ActFramework framework, IEnumerable<Preference> preferences = null)
		{
			// Callers can pass preferences they have already loaded to avoid a second read.
			if (preferences == null)
			{
				preferences = this.GetAllPreferences(userId, framework);
			}

			return MapPreferencesToTaskTypes(taskTypes, preferences);
		}

		/// <summary>
		/// Method used to update a specific task preference.
		/// </summary>
		/// <param name="taskType">Task Type model with the correct data use to update</param>
		/// <param name="userId"></param>
		/// <param name="framework"></param>
		/// <returns>TaskType model with newly updated preferences</returns>
		public TaskType UpdateTaskPreferences(TaskType taskType, Guid userId, ActFramework framework)
		{
			var preferences = this.GetAllPreferences(userId, framework);

			var changedPreferences = FindChangesInTaskPreferences(taskType, preferences);

			if (changedPreferences != null && changedPreferences.Any())
			{
				foreach (var preference in changedPreferences)
				{
					this.preferencesService.CreateOrModifyPreference(preference, true, framework);
				}
			}

			// Re-reads after saving so the returned model reflects stored values. The key defaults
			// there can differ from the 0 used when comparing.
			return MapPreferencesToTaskTypes(new[] { taskType }, this.GetAllPreferences(userId, framework))
				.FirstOrDefault();
		}

		/// <summary>
		/// Method used to remove the preferences associated with a specific task type
		/// </summary>
		/// <param name="activityTaskId">Task Id to remove the preferences with</param>
		/// <param name="userId"></param>
		/// <param name="framework"></param>
		/// <returns>True if successful, false if no preferences found</returns>
		public bool RemoveTaskPreferences(int activityTaskId, Guid userId, ActFramework framework)
		{
			var preferences = GetAllPreferences(userId, framework).ToList();
			// Collects both the "ALTSCHEDPREF/..." default keys and the bare
			// "SCHEDULING/SCHEDULETYPES/{id}" key that holds the type's name.
			var task = preferences.Where(x => x.Name.StartsWith(String.Format("{0}{1}/", DefaultPreferencesNamePrefix, activityTaskId).ToUpper()))
				.ToList();
			var schedType = preferences.Where(x => x.Name == String.Format("{0}{1}", "Scheduling/ScheduleTypes/", activityTaskId).ToUpper()
					|| x.Name.StartsWith(String.Format("{0}{1}/", "Scheduling/ScheduleTypes/", activityTaskId).ToUpper()))
				.ToList();

			task.AddRange(schedType);

			// When no preference matches, this still returns true.
			if (!task.Any())
			{
				return true;
			}

			foreach (var preference in task)
			{
				this.preferencesService.DeletePreference(preference.Id, framework);
			}

			return true;
		}

		/// <summary>
		/// Map the preferences found in the database to the models provided
		/// </summary>
		/// <param name="taskTypes">Task Types to map preferences to</param>
		/// <param name="preferences">Preferences currently saved to the database</param>
		/// <returns></returns>
		private List<TaskType> MapPreferencesToTaskTypes(IEnumerable<TaskType> taskTypes, IEnumerable<Preference> preferences)
		{
			foreach (var taskType in taskTypes)
			{
				// Matches the stored upper-case names. For Id 5 the prefix is
				// "ALTSCHEDPREF/SCHEDULING/SCHEDULETYPES/5".
				var preferenceNamePrefix = string.Format("{0}{1}", this.DefaultPreferencesNamePrefix, taskType.Id)
					.ToUpper();
				// Narrows the scan for each type. The drop-down flags below still search the full
				// list.
				var matchingPreferences = preferences.Where(x => x.Name.StartsWith(preferenceNamePrefix)).ToList();
				// Replaces the model's defaults in place. Missing keys fall back to Medium
				// priority, no duration or reminder, false flags, and a null colour.
				taskType.DefaultPreferences = new TaskDefaultPreferences()
				{
					Priority = (int)GetPreferenceByKeyFromList(string.Format("{0}{1}", preferenceNamePrefix, "/Priority"),
						StandardActivityPriority.Medium, matchingPreferences),
					Duration = (int)GetPreferenceByKeyFromList(string.Format("{0}{1}", preferenceNamePrefix, "/Duration"),
						SchedulingPrefsTime.None, matchingPreferences),
					Reminder = (int)GetPreferenceByKeyFromList(string.Format("{0}{1}", preferenceNamePrefix, "/AlarmLead"),
						SchedulingPrefsTime.None, matchingPreferences),
					AutoRollover = GetPreferenceByKeyFromList(string.Format("{0}{1}", preferenceNamePrefix, "/AutoRollover"),
						false, matchingPreferences),
					IsAllDayEvent = GetPreferenceByKeyFromList(string.Format("{0}/DEFAULTTIMELESS", preferenceNamePrefix),
						false, matchingPreferences),
					Color = GetPreferenceByKeyFromList<string>(string.Format("{0}{1}", preferenceNamePrefix, "/PriorityColor"),
						null, matchingPreferences),
					TaskDropDownFields = FormatFieldsData(preferences, preferenceNamePrefix)
				};
			}

			// taskTypes is enumerated twice. The returned items carry the mapped defaults only if
			// the sequence yields the same objects both times.
			return taskTypes.ToList();
		}

		/// <summary>
		/// Search the list for a preference by a key provided.
		/// </summary>
		/// <typeparam name="T"></typeparam>
		/// <param name="key">Key associated with the specific preference you are trying to find</param>
		/// <param name="defaultValue">Value to return if we don't find a preference</param>
		/// <param name="preferences">List of preferences to search through</param>
		/// <returns></returns>
		private T GetPreferenceByKeyFromList<T>(string key, T defaultValue, IEnumerable<Preference> preferences)
		{
			// Names are compared exactly against the upper-cased key, so stored names must be
			// upper case to be found.
			var preference = preferences.FirstOrDefault(x => x.Name == key.ToUpper());

			if (preference == null)
			{
				return defaultValue;
			}

			// Enums are parsed by name with case ignored, which matches the enum name text that
			// AddChangedPreference writes.
			if (typeof(T).IsEnum)
			{
				return (T)Enum.Parse(typeof(T), preference.Value.ToString(), true);
			}

			// Any other stored value is converted to T. A value that cannot be converted throws
			// rather than falling back to the default.
			return (T)Convert.ChangeType(preference.Value, typeof(T));
		}

		public IEnumerable<Preference> GetAllPreferences(Guid userId, ActFramework framework)
		{
			// Returns a list so callers can enumerate it several times without repeating the call.
			return this.preferencesService.GetAllPreferences(userId, framework, null).Cast<Preference>().ToList();
		}

		/// <summary>
		/// Format the task select drop down data to match swagger docs
		/// </summary>
		/// <param name="preferences">Preferences stored in the database</param>
		/// <param name="preferenceNamePrefix">Name to match on</param>
		/// <returns></returns>
		private List<TaskTypeDropDownFieldPreferences> FormatFieldsData(IEnumerable<Preference> preferences,
			string preferenceNamePrefix)
		{
			// Every field in FieldsList is always returned, with false when nothing is stored.
			return FieldsList.Select(x => new TaskTypeDropDownFieldPreferences()
			{
				Code = x.Replace("/", string.Empty),
				Value = GetPreferenceByKeyFromList(string.Format("{0}{1}", preferenceNamePrefix, x).ToUpper(), false,
					preferences)
			}).ToList();
		}

		/// <summary>
		/// Iterate through the task type model provided to compare changes before we save them to the database.
		/// </summary>
		/// <param name="taskType">Model to compare to database preferences</param>
		/// <param name="preferences">Preferences stored in the database for this task type</param>
		/// <returns></returns>
		private List<Preference> FindChangesInTaskPreferences(TaskType taskType, IEnumerable<Preference> preferences)
		{
			var changedPreferences = new List<Preference>();

			// Not upper-cased here; lookups and AddChangedPreference upper-case the full key.
			var typeNamePrefix = string.Format("{0}{1}", this.DefaultPreferencesNamePrefix, taskType.Id);

			// The name lives under the key without the ALTSCHEDPREF prefix. A missing name
			// compares as null, so a non-null name is written.
			if (taskType.Name !=
			    GetPreferenceByKeyFromList<string>(string.Format("{0}{1}", "Scheduling/ScheduleTypes/", taskType.Id), null,
				    preferences))
			{
				AddChangedPreference(string.Format("{0}{1}", "Scheduling/ScheduleTypes/", taskType.Id), taskType.Name,
					ref changedPreferences);
			}

			// Missing keys compare as 0 here, so any non-zero value is written on the first save.
			if (taskType.DefaultPreferences.Priority !=
			    GetPreferenceByKeyFromList(string.Format("{0}{1}", typeNamePrefix, "/Priority"), 0, preferences))
			{
				AddChangedPreference(string.Format("{0}{1}", typeNamePrefix, "/Priority"),
					taskType.DefaultPreferences.Priority, ref changedPreferences);
			}

			if (taskType.DefaultPreferences.Duration !=
			    GetPreferenceByKeyFromList(string.Format("{0}{1}", typeNamePrefix, "/Duration"), 0, preferences))
			{
				AddChangedPreference(string.Format("{0}{1}", typeNamePrefix, "/Duration"),
					taskType.DefaultPreferences.Duration,
					ref changedPreferences);
			}

			if (taskType.DefaultPreferences.Reminder !=
			    GetPreferenceByKeyFromList(string.Format("{0}{1}", typeNamePrefix, "/AlarmLead"), 0, preferences))
			{
				AddChangedPreference(string.Format("{0}{1}", typeNamePrefix, "/AlarmLead"),
					taskType.DefaultPreferences.Reminder,
					ref changedPreferences);
			}

			if (taskType.DefaultPreferences.AutoRollover !=
			    GetPreferenceByKeyFromList(string.Format("{0}{1}", typeNamePrefix, "/AutoRollover"), false,
				    preferences))
			{
				AddChangedPreference(string.Format("{0}{1}", typeNamePrefix, "/AutoRollover"),
					taskType.DefaultPreferences.AutoRollover,
					ref changedPreferences);
			}

			// Colors can only be set for custom types 1000+
			if (taskType.Id >= 1000)
			{
				// The all-day flag is also written only for Ids of 1000 and above.
				if (taskType.DefaultPreferences.IsAllDayEvent !=
				    GetPreferenceByKeyFromList(string.Format("{0}/DEFAULTTIMELESS", typeNamePrefix), false,
					    preferences))
				{
					AddChangedPreference(string.Format("{0}/DEFAULTTIMELESS", typeNamePrefix),
						taskType.DefaultPreferences.IsAllDayEvent,
						ref changedPreferences);
				}

				if (taskType.DefaultPreferences.Color !=
				    GetPreferenceByKeyFromList<string>(
					    string.Format("{0}{1}", typeNamePrefix, "/PriorityColor"), null, preferences))
				{
					AddChangedPreference(string.Format("{0}{1}", typeNamePrefix, "/PriorityColor"),
						taskType.DefaultPreferences.Color,
						ref changedPreferences);
				}
			}

			// Find changed task drop downs.
			foreach (var field in FieldsList)
			{
				// A field absent from the model's drop-down list leaves its stored flag unchanged.
				var taskDropDown = taskType.DefaultPreferences.TaskDropDownFields.FirstOrDefault(x =>
					x.Code == field.Replace("/", string.Empty));

				if (taskDropDown != null && taskDropDown.Value !=
				    GetPreferenceByKeyFromList(string.Format("{0}{1}", typeNamePrefix, field), false, preferences))
				{
					AddChangedPreference(string.Format("{0}{1}", typeNamePrefix, field), taskDropDown.Value,
						ref changedPreferences);
				}
			}

			return changedPreferences;
		}

		/// <summary>
		/// Add preferences we have found to have been changed by the user.
		/// </summary>
		/// <param name="key">preference name key</param>
		/// <param name="value">preference value</param>
		/// <param name="changed">preference list to add the preference to</param>
		private void AddChangedPreference(string key, dynamic value, ref List<Preference> changed)
		{
			// Keys are stored upper-cased to match the lookups. Values are stored as text, so true
			// becomes "True" and an enum becomes its name.
			changed.Add(new Preference()
			{
				Name = key.ToUpper(),
				Value = value.ToString()
			});
		}
	}
}
