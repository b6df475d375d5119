// Stand-in for the CRM engine's activity: a row of the ACTIVITY table (single, series source or changed occurrence), or an occurrence made from its series.
using System;
using System.Collections.Generic;
using System.Linq;
using Act.Framework.CalendarDelegates;
using Act.Framework.Companies;
using Act.Framework.Groups;
using Act.Framework.Opportunities;

namespace Act.Framework.Activities
{
    public partial class Activity : IActivity
    {
        internal Activity(ActivityManager manager, Store.Row row)
        {
            Manager = manager;
            Row = row;
        }

        internal ActivityManager Manager { get; }

        internal Store.Row Row { get; }

        ActFramework Framework => Manager.Framework;

        T Get<T>(string column, T empty) => Row[column] is T value ? value : empty;

        /// <summary>The row as last saved (the row itself for an occurrence not saved yet).</summary>
        Store.Row Saved
        {
            get
            {
                lock (Framework.Store.Sync)
                    return Manager.Table.Get(Row.ID) ?? Row;
            }
        }

        public Guid ActivityId => Get(nameof(ActivityField.ActivityId), Guid.Empty);

        /// <summary>The source's id for an occurrence of a recurring series; Guid.Empty otherwise.</summary>
        public Guid RecurSourceActivityId => Get("RECURSOURCEACTIVITYID", Guid.Empty);

        /// <summary>The date that names an occurrence of a series (the date it was first scheduled on).</summary>
        internal DateTime OccurDate => Row["OCCURDATE"] is DateTime date ? date : StartTime.Date;

        /// <summary>The occurrence's id: the activity id, and for an occurrence of a series its date as MMddyyyy.</summary>
        public string ID => RecurSourceActivityId == Guid.Empty ? ActivityId.ToString() : ActivityId.ToString() + OccurDate.ToString("MMddyyyy");

        public int OccurSequence => Get(nameof(ActivityField.OccurSequence), 0);

        public DateTime OccurTime => Get(nameof(ActivityField.OccurTime), StartTime);

        /// <summary>The start in the client's time; the server's (UTC) start and OccurTime follow it.</summary>
        public DateTime StartTime
        {
            get => Get(nameof(ActivityField.TimestampClient), DateTime.MinValue);
            set
            {
                Row[nameof(ActivityField.TimestampClient)] = value;
                Row[nameof(ActivityField.OccurTime)] = value;
                Row[nameof(ActivityField.StartTimeServer)] = value.ToUniversalTime();
            }
        }

        public DateTime EndTime
        {
            get => Get(nameof(ActivityField.EndTime), DateTime.MinValue);
            set
            {
                Row[nameof(ActivityField.EndTime)] = value;
                Row[nameof(ActivityField.EndTimeServer)] = value.ToUniversalTime();
            }
        }

        public TimeSpan Duration => EndTime - StartTime;

        public string Regarding
        {
            get => Row["REGARDING"] as string;
            set => Row["REGARDING"] = value;
        }

        /// <summary>Regarding, under the name the API models use.</summary>
        public string Subject
        {
            get => Regarding;
            set => Regarding = value;
        }

        public string Details
        {
            get => Row["DETAILS"] as string;
            set => Row["DETAILS"] = value;
        }

        public string Location
        {
            get => Row["LOCATION"] as string;
            set => Row["LOCATION"] = value;
        }

        public string ExternalId
        {
            get => Row["EXTERNALID"] as string;
            set => Row["EXTERNALID"] = value;
        }

        public bool IsPrivate
        {
            get => Get("ISPRIVATE", false);
            set => Row["ISPRIVATE"] = value;
        }

        public bool IsTimeless
        {
            get => Get("ISTIMELESS", false);
            set => Row["ISTIMELESS"] = value;
        }

        public bool IsAlarmed
        {
            get => Get("ISALARMED", false);
            set => Row["ISALARMED"] = value;
        }

        public int LeadMinutes
        {
            get => Get("LEADMINUTES", 0);
            set => Row["LEADMINUTES"] = value;
        }

        public bool IsAlarmCleared
        {
            get => Get("ISALARMCLEARED", false);
            set => Row["ISALARMCLEARED"] = value;
        }

        public bool IsCleared
        {
            get => Get("ISCLEARED", false);
            set => Row["ISCLEARED"] = value;
        }

        public ActivityType Type
        {
            get => Manager.GetActivityType(Get("ACTIVITYTYPEID", 0), true);
            set => Row["ACTIVITYTYPEID"] = value?.ActivityTypeId;
        }

        public string TypeName => Type?.Name;

        public int ActivityTypeId => Type?.ActivityTypeId ?? 0;

        public string ActivityTypeName => TypeName;

        public ActivityPriority Priority
        {
            get => Manager.GetActivityPriorities(true).FirstOrDefault(p => p.Id == Get("PRIORITYID", 0));
            set => Row["PRIORITYID"] = value?.Id;
        }

        public int ActivityPriorityId => Priority?.Id ?? 0;

        public string ActivityPriorityName => Priority?.Name;

        public Guid CreateUserId => Get("CREATEUSERID", Guid.Empty);

        public Guid OrganizeUserId => Get("ORGANIZEUSERID", Guid.Empty);

        /// <summary>The user whose calendar holds this row (the organizer's).</summary>
        public Guid AccessorId => Get("ACCESSORID", Guid.Empty);

        public Guid OrganizerId => OrganizeUserId;

        public CalendarDelegateGrantor Organizer
        {
            get => Framework.CalendarDelegates.GetCalendarDelegateGrantorByAccessorId(OrganizeUserId);
            set
            {
                if (value == null)
                    throw new ArgumentNullException(nameof(value));
                Row["ORGANIZEUSERID"] = value.Key;
                Row["ACCESSORID"] = value.Key;
            }
        }

        public SupplementalFiles.Attachment Attachment
        {
            get => Row["ATTACHMENT"] as SupplementalFiles.Attachment;
            set => Row["ATTACHMENT"] = value;
        }

        /// <summary>How far the next change of a recurring activity reaches; not saved.</summary>
        public RecurringChangeOption RecurChangeOption { get; set; }

        public ActivityRecurSpec RecurSpec
        {
            get
            {
                if (!(Row["RECURSPEC"] is ActivityRecurSpec spec))
                    Row["RECURSPEC"] = spec = new ActivityRecurSpec();
                return spec;
            }
        }

        public int RecurModifier => RecurSpec.Modifier;

        /// <summary>The start of the series (for an occurrence, its source's start).</summary>
        public DateTime SeriesStart => Row["SERIESSTART"] is DateTime start ? start : StartTime;

        public DateTime SeriesEnd
        {
            get => RecurSpec.EndDate;
            set => RecurSpec.EndDate = value;
        }

        public int Month
        {
            get => RecurSpec.Month;
            set => RecurSpec.Month = value;
        }

        public int Frequency
        {
            get => RecurSpec.Frequency;
            set => RecurSpec.Frequency = value;
        }

        public bool IsEndless
        {
            get => RecurSpec.IsEndless;
            set => RecurSpec.IsEndless = value;
        }

        public ActivityRecurPeriod RecurType
        {
            get => RecurSpec.Period;
            set => RecurSpec.Period = value;
        }

        public ActivityRecurDay Day => RecurSpec.Day;

        ActivityContactList contacts;

        public ActivityContactList ActivityContacts => contacts ?? (contacts = ContactsOf(Row));

        ActivityContactList ContactsOf(Store.Row row)
        {
            var ids = IdsOf(row, "CONTACTS");
            var invited = IdsOf(row, "INVITED");
            return new ActivityContactList(Framework.Contacts.GetContactsByID(null, ids)
                .Select(c => new ActivityContact(c, invited.Contains(c.ID))));
        }

        static Guid[] IdsOf(Store.Row row, string column) => (row[column] as Guid[]) ?? new Guid[0];

        public ActivityContactList GetActivityContactsFromDB() => ContactsOf(Saved);

        public CompanyList GetCompanies() => Framework.Companies.GetCompaniesByID(null, IdsOf(Row, "COMPANIES"));

        public CompanyList GetCompaniesFromDB() => Framework.Companies.GetCompaniesByID(null, IdsOf(Saved, "COMPANIES"));

        public GroupList GetGroups() => Framework.Groups.GetGroupsByID(null, IdsOf(Row, "GROUPS"));

        public GroupList GetGroupsFromDB() => Framework.Groups.GetGroupsByID(null, IdsOf(Saved, "GROUPS"));

        public OpportunityList GetOpportunities() => Framework.Opportunities.GetOpportunities(IdsOf(Row, "OPPORTUNITIES"));

        public OpportunityList GetOpportunitiesFromDB() => Framework.Opportunities.GetOpportunities(IdsOf(Saved, "OPPORTUNITIES"));

        public void SetCompanies(CompanyList companies) => Row["COMPANIES"] = (companies ?? new CompanyList()).Select(c => c.ID).Distinct().ToArray();

        public void SetGroups(GroupList groups) => Row["GROUPS"] = (groups ?? new GroupList()).Select(g => g.ID).Distinct().ToArray();

        public void SetOpportunities(OpportunityList opportunities) => Row["OPPORTUNITIES"] = (opportunities ?? new OpportunityList()).Cast<Opportunity>().Select(o => o.ID).Distinct().ToArray();

        /// <summary>Saves the activity's values without its contacts.</summary>
        public void UpdateCoreFields() => Save(false);

        /// <summary>Saves the activity with its contacts.</summary>
        public virtual void Update() => Save(true);

        internal void Save(bool withContacts)
        {
            lock (Framework.Store.Sync)
            {
                if (withContacts && contacts != null)
                {
                    Row["CONTACTS"] = contacts.Select(c => c.Key).Distinct().ToArray();
                    Row["INVITED"] = contacts.Where(c => c.IsInvited).Select(c => c.Key).Distinct().ToArray();
                }
                if (RecurSourceActivityId != Guid.Empty && Manager.Table.Get(Row.ID) == null)
                    foreach (var other in Manager.Table.Rows.Where(r => r["RECURSOURCEACTIVITYID"] as Guid? == RecurSourceActivityId && r["OCCURDATE"] as DateTime? == OccurDate).ToList())
                        Manager.Table.Remove(other.ID);
                Row["EDITDATE"] = DateTime.UtcNow;
                if (Row["CREATEDATE"] == null) Row["CREATEDATE"] = DateTime.UtcNow;
                Manager.Table.Put(Row);
            }
        }

        /// <summary>A new activity with this one's values and links (a series' source for an occurrence).</summary>
        public ActivityTemplate CreateCopyTemplate()
        {
            var copy = new ActivityTemplate(Manager);
            foreach (var value in Row.Values)
                if (!ActivityTemplate.OwnColumns.Contains(value.Key))
                    copy.Row[value.Key] = value.Value is ActivityRecurSpec spec ? spec.Copy() : value.Value;
            copy.StartTime = StartTime;
            copy.EndTime = EndTime;
            return copy;
        }

        public override string ToString() => Regarding;
    }
}
