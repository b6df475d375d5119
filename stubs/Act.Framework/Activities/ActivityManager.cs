// Stand-in for the CRM engine's activity manager: ACTIVITY rows, a recurring series' occurrences made from its source, and lists over them.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Act.Framework.ActivityAccessors;
using Act.Framework.CalendarDelegates;
using Act.Framework.Companies;
using Act.Framework.Contacts;
using Act.Framework.Opportunities;

namespace Act.Framework.Activities
{
    public partial class ActivityManager
    {
        internal ActivityManager(ActFramework framework)
        {
            Framework = framework;
        }

        internal ActFramework Framework { get; }

        internal Store.Table Table => Framework.Store.Table("ACTIVITY");

        Store.Table Types => Framework.Store.Table("ACTIVITYTYPE");

        Store.Table Priorities => Framework.Store.Table("ACTIVITYPRIORITY");

        static Guid Source(Store.Row row) => row["RECURSOURCEACTIVITYID"] is Guid id ? id : Guid.Empty;

        static Guid IdOf(Store.Row row) => row[nameof(ActivityField.ActivityId)] is Guid id ? id : Guid.Empty;

        static DateTime StartOf(Store.Row row) => row[nameof(ActivityField.TimestampClient)] is DateTime d ? d : DateTime.MinValue;

        static DateTime EndOf(Store.Row row) => row[nameof(ActivityField.EndTime)] is DateTime d ? d : StartOf(row);

        static bool IsDeleted(Store.Row row) => row["ISDELETED"] is bool b && b;

        static ActivityRecurSpec SpecOf(Store.Row row) => row["RECURSPEC"] as ActivityRecurSpec;

        static bool IsRecurring(Store.Row row) => SpecOf(row) != null && SpecOf(row).Period != ActivityRecurPeriod.Never;

        /// <summary>An activity on a copy of the row, so that its changes are kept only when it is saved.</summary>
        Activity Wrap(Store.Row row)
        {
            var copy = row.Copy(row.ID);
            if (SpecOf(row) != null)
                copy["RECURSPEC"] = SpecOf(row).Copy();
            return new Activity(this, copy);
        }

        #region Types and priorities

        /// <summary>Fills the type and priority tables from the seed data when they are still empty.</summary>
        void Seed()
        {
            lock (Framework.Store.Sync)
            {
                if (!Types.Rows.Any())
                    foreach (var type in Framework.Store.Seed.ActivityTypes)
                    {
                        var row = Types.Insert(Guid.NewGuid());
                        row["ACTIVITYTYPEID"] = type.ID;
                        row["NAME"] = type.Name;
                        row["ISACTIVE"] = true;
                        row["ISCUSTOM"] = false;
                        row["PICKLISTID"] = RegardingList(type.Name);
                    }
                if (!Priorities.Rows.Any())
                    foreach (var priority in Framework.Store.Seed.ActivityPriorities)
                    {
                        var row = Priorities.Insert(Guid.NewGuid());
                        row["PRIORITYID"] = priority.ID;
                        row["NAME"] = priority.Name;
                        row["ISACTIVE"] = true;
                    }
            }
        }

        /// <summary>Each activity type has a Regarding drop-down list of its own, empty when made.</summary>
        Guid RegardingList(string typeName) => Framework.PickLists.CreatePickList(PickLists.PickListType.String, typeName + " Regarding", null, true, false).ID;

        public ActivityPriority[] GetActivityPriorities(bool includeInactive)
        {
            Seed();
            lock (Framework.Store.Sync)
                return Priorities.Rows.Select(r => new ActivityPriority(r)).Where(p => includeInactive || p.IsActive).OrderBy(p => p.Id).ToArray();
        }

        public ActivityType[] GetActivityTypes() => GetActivityTypes(false);

        /// <summary>Every type in id order, each on a copy of its row.</summary>
        public ActivityType[] GetActivityTypes(bool includeInactive)
        {
            Seed();
            lock (Framework.Store.Sync)
                return Types.Rows.Select(r => new ActivityType(r.Copy(r.ID))).Where(t => includeInactive || t.IsActive).OrderBy(t => t.ActivityTypeId).ToArray();
        }

        public ActivityType GetActivityType(int id, bool includeInactive = true) => GetActivityTypes(includeInactive).FirstOrDefault(t => t.ActivityTypeId == id);

        public ActivityType GetActivityType(string name) => GetActivityTypes(true).FirstOrDefault(t => string.Equals(t.Name, name, StringComparison.OrdinalIgnoreCase));

        public void InsertCustomActivityType(string name, string description, Image icon, bool isActive, Histories.BareCustomHistoryType[] historyTypes)
        {
            Seed();
            ActivityType type;
            lock (Framework.Store.Sync)
            {
                var row = Types.Insert(Guid.NewGuid());
                row["ACTIVITYTYPEID"] = Types.Rows.Select(r => r["ACTIVITYTYPEID"] as int? ?? 0).DefaultIfEmpty(0).Max() + 1;
                row["NAME"] = name;
                row["DESCRIPTION"] = description;
                row["ICON"] = icon;
                row["ISACTIVE"] = isActive;
                row["ISCUSTOM"] = true;
                row["PICKLISTID"] = RegardingList(name);
                type = new ActivityType(row);
            }
            Framework.Histories.SetHistoryTypes(type, historyTypes);
        }

        /// <summary>Saves a custom type's name and description, its active flag and its history types.</summary>
        public void UpdateCustomActivityType(ActivityType type, bool isActive, Histories.BareCustomHistoryType[] historyTypes)
        {
            lock (Framework.Store.Sync)
            {
                var row = type.Row.Copy(type.Row.ID);
                row["ISACTIVE"] = isActive;
                Types.Put(row);
            }
            Framework.Histories.SetHistoryTypes(type, historyTypes);
        }

        /// <summary>Removes a custom type with its history types, and its Regarding pick list when it has one.</summary>
        public void DeleteCustomActivityType(ActivityType type, Guid pickListId)
        {
            lock (Framework.Store.Sync)
                Types.Remove(type.Row.ID);
            var pickList = pickListId == Guid.Empty ? null : Framework.PickLists.GetPickList(pickListId);
            if (pickList != null)
                Framework.PickLists.DeletePickList(pickList);
            Framework.Histories.SetHistoryTypes(type, new Histories.BareCustomHistoryType[0]);
        }

        public bool IsActivityTypeInUse(ActivityType type)
        {
            lock (Framework.Store.Sync)
                return Table.Rows.Any(r => r["ACTIVITYTYPEID"] as int? == type.ActivityTypeId);
        }

        #endregion

        #region Activities and occurrences

        public ActivityTemplate CreateActivity() => new ActivityTemplate(this);

        /// <summary>
        /// The saved activities (single activities and the sources of series, not their
        /// occurrences) that meet the criteria and fall in the range: a series falls in it when it
        /// starts before its end and has not ended before its start.
        /// </summary>
        public ActivityList GetActivityList(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, DateTime start, DateTime end)
        {
            List<Store.Row> rows;
            lock (Framework.Store.Sync)
                rows = Table.Rows.Where(r => Source(r) == Guid.Empty && !IsDeleted(r) && StartOf(r) <= end
                                             && (IsRecurring(r) ? SpecOf(r).IsEndless || SpecOf(r).EndDate == DateTime.MinValue || SpecOf(r).EndDate >= start.Date : EndOf(r) >= start)).ToList();
            return new ActivityList(Store.Query.Apply(rows, filters, sort == null ? null : new Shared.Collections.SortCriteria[] { sort }).Select(Wrap));
        }

        public ActivityList GetActivityList(ActivitySortCriteria sort, IActivityFilterCriteria filter, DateTime start, DateTime end)
            => GetActivityList(sort, new[] { filter }, start, end);

        /// <summary>The occurrences of an activity, from the start of its series (one for a single activity).</summary>
        public IEnumerable<Activity> GetActivityInstancesByActivityId(Guid activityId)
            => Occurrences(DateTime.MinValue, DateTime.MaxValue, activityId).Select(Wrap);

        /// <summary>The occurrence of an activity that the date names (for a single activity, the one that starts on it).</summary>
        public ActivityList GetActivityInstancesByActivityId(Guid activityId, DateTime date)
        {
            var rows = Occurrences(date.Date, date.Date.AddDays(1).AddTicks(-1), activityId, date.Date)
                .Where(r => (r["OCCURDATE"] is DateTime named ? named : StartOf(r).Date) == date.Date);
            return new ActivityList(rows.Select(Wrap));
        }

        /// <summary>
        /// The occurrences that start in the range: single activities, the occurrences of each
        /// series and their changed occurrences, without removed ones. With an activity id, only
        /// that activity's; with a date, changed occurrences first scheduled on it are kept
        /// wherever they were moved.
        /// </summary>
        IEnumerable<Store.Row> Occurrences(DateTime min, DateTime max, Guid? activityId = null, DateTime? named = null)
        {
            List<Store.Row> rows;
            lock (Framework.Store.Sync)
                rows = Table.Rows.Where(r => activityId == null || IdOf(r) == activityId).ToList();
            var changed = rows.Where(r => Source(r) != Guid.Empty).ToList();
            var me = Framework.CurrentUser.ID;
            Func<Store.Row, bool> visible = r => !(r["ISPRIVATE"] is bool p && p) || (Guid?)r["ACCESSORID"] == me || (Guid?)r["CREATEUSERID"] == me;
            foreach (var row in rows.Where(r => Source(r) == Guid.Empty && !IsDeleted(r)).Where(visible))
            {
                if (!IsRecurring(row))
                {
                    if (StartOf(row) >= min && StartOf(row) <= max)
                        yield return row;
                    continue;
                }
                var id = IdOf(row);
                var own = changed.Where(r => Source(r) == id).GroupBy(r => (DateTime)r["OCCURDATE"])
                                 .ToDictionary(g => g.Key, g => g.OrderBy(r => r.Sequence).Last());
                var start = StartOf(row);
                var length = EndOf(row) - start;
                var spec = SpecOf(row);
                int sequence = 0;
                foreach (var date in spec.Dates(start, min == DateTime.MinValue ? start : min, max))
                {
                    sequence++;
                    if (own.ContainsKey(date))
                        continue;
                    var occurrence = row.Copy(Guid.NewGuid());
                    occurrence["RECURSOURCEACTIVITYID"] = id;
                    occurrence["OCCURDATE"] = date;
                    occurrence["SERIESSTART"] = start;
                    occurrence["RECURSPEC"] = spec.Copy();
                    occurrence[nameof(ActivityField.OccurSequence)] = sequence;
                    var begins = date + start.TimeOfDay;
                    occurrence[nameof(ActivityField.TimestampClient)] = begins;
                    occurrence[nameof(ActivityField.OccurTime)] = begins;
                    occurrence[nameof(ActivityField.StartTimeServer)] = begins.ToUniversalTime();
                    occurrence[nameof(ActivityField.EndTime)] = begins + length;
                    occurrence[nameof(ActivityField.EndTimeServer)] = (begins + length).ToUniversalTime();
                    if (begins >= min && begins <= max)
                        yield return occurrence;
                }
                foreach (var occurrence in own.Values.Where(r => !IsDeleted(r)))
                    if ((StartOf(occurrence) >= min && StartOf(occurrence) <= max) || (named != null && (DateTime)occurrence["OCCURDATE"] == named))
                        yield return occurrence;
            }
        }

        /// <summary>Occurrences in the range that meet the criteria, in the order of the sort key (else by start).</summary>
        ActivityList List(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, DateTime start, DateTime end, Func<Store.Row, bool> where)
        {
            var rows = Occurrences(start, end).Where(where).ToList();
            var order = new Shared.Collections.SortCriteria[] { sort ?? new ActivitySortCriteria(new ActivityFieldDescriptor(ActivityField.OccurTime), System.ComponentModel.ListSortDirection.Ascending) };
            return new ActivityList(Store.Query.Apply(rows, filters, order).Select(Wrap));
        }

        static bool Has(Store.Row row, string column, Guid id) => (row[column] as Guid[])?.Contains(id) ?? false;

        /// <summary>The occurrences on the calendars of the accessors (all calendars when none are given).</summary>
        public Activity[] GetActivitiesForCalendar(IActivityFilterCriteria[] filters, ActivityAccessor[] accessors, bool excludeCleared, DateTime start, DateTime end)
        {
            var keys = accessors?.Where(a => a != null).Select(a => a.Key).ToArray();
            return List(null, filters, start, end, r => (keys == null || keys.Length == 0 || keys.Contains(r["ACCESSORID"] as Guid? ?? Guid.Empty))
                                                        && !(excludeCleared && r["ISCLEARED"] is bool c && c)).ToArray();
        }

        /// <summary>
        /// The task list: occurrences in the range; with OngoingPendingTasks, only the first
        /// occurrence not yet cleared of each series (and every single activity).
        /// </summary>
        public ActivityList GetTaskListItems(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, DateTime start, DateTime end, FirstInstanceRestriction restriction, bool includeCleared = true)
        {
            var list = List(sort, filters, start, end, r => includeCleared || !(r["ISCLEARED"] is bool c && c));
            if (restriction == FirstInstanceRestriction.OngoingPendingTasks)
            {
                var first = list.Where(a => a.RecurSourceActivityId != Guid.Empty && !a.IsCleared)
                                .GroupBy(a => a.RecurSourceActivityId)
                                .Select(g => g.OrderBy(a => a.StartTime).First())
                                .ToList();
                list = new ActivityList(list.Where(a => a.RecurSourceActivityId == Guid.Empty || first.Contains(a)));
            }
            return list;
        }

        public ActivityList GetActivitiesForContact(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, Contact contact, DateTime start, DateTime end)
            => List(sort, filters, start, end, r => Has(r, "CONTACTS", contact.ID));

        public ActivityList GetActivitiesForCompany(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, Company company, DateTime start, DateTime end)
            => List(sort, filters, start, end, r => Has(r, "COMPANIES", company.ID));

        /// <summary>The occurrences with one of the company's contacts.</summary>
        public ActivityList GetActivitiesForCompanyContacts(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, Company company, DateTime start, DateTime end)
        {
            var contacts = company.GetContacts(null).Select(c => c.ID).ToArray();
            return List(sort, filters, start, end, r => contacts.Any(c => Has(r, "CONTACTS", c)));
        }

        /// <summary>The occurrences with the company or with one of its contacts.</summary>
        public ActivityList GetActivitiesForAllCompanies(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, Company company, DateTime start, DateTime end)
        {
            var contacts = company.GetContacts(null).Select(c => c.ID).ToArray();
            return List(sort, filters, start, end, r => Has(r, "COMPANIES", company.ID) || contacts.Any(c => Has(r, "CONTACTS", c)));
        }

        public ActivityList GetActivitiesForOpportunities(ActivitySortCriteria sort, IActivityFilterCriteria[] filters, Opportunity opportunity, DateTime start, DateTime end)
            => List(sort, filters, start, end, r => Has(r, "OPPORTUNITIES", opportunity.ID));

        /// <summary>
        /// Removes an activity from the grantor's calendar: a single activity, or with
        /// deleteSeries a whole series with its changed occurrences; an occurrence alone is kept
        /// as a removed occurrence of its series.
        /// </summary>
        public void DeleteActivity(Activity activity, CalendarDelegateGrantor grantor, bool deleteSeries)
        {
            if (grantor == null)
                throw new ArgumentNullException(nameof(grantor));
            if (activity.RecurSourceActivityId != Guid.Empty && !deleteSeries)
            {
                activity.Row["ISDELETED"] = true;
                activity.Save(false);
                return;
            }
            lock (Framework.Store.Sync)
                foreach (var row in Table.Rows.Where(r => IdOf(r) == activity.ActivityId).ToList())
                    Table.Remove(row.ID);
        }

        public void ClearAlarm(Activity activity)
        {
            activity.IsAlarmCleared = true;
            activity.Save(false);
        }

        #endregion
    }
}
