/*
 * Holds the fields shared by the activity models, with each property backed by a private field.
 * Every setter stores the value and adds the property's name to ChangedProperties. The set
 * therefore lists which properties were assigned, whether or not the value changed. JsonIgnore
 * keeps that set and Transformation out of the JSON. FieldMap ties a property to a named activity
 * field. Properties without it, such as LeadMinutes, ActivityPriorityId and the linked-record
 * lists, have no such tie.
 */
using System;
using System.Collections.Generic;
using Act.SDK.Mapping;
using Act.SDK.Mapping.Converters;
using act.web.api.models.Companies;
using act.web.api.models.Groups;
using act.web.api.models.Opportunities;
using Newtonsoft.Json;

namespace act.web.api.models.Activities
{
    /// <summary>
    /// What a task occurrence and a recurring series share: subject, times, flags, type, priority
    /// and the records it is linked to. The setters record the names of the properties set, so a
    /// PATCH writes only those. FieldMap names the activity field that the database filters and
    /// sorts a property by.
    /// </summary>
    public abstract class BaseActivity<TModel>
    {
        string subject, details, location, externalId, activityTypeName, activityPriorityName;
        DateTime startTime, endTime;
        bool isPrivate, isTimeless, isAlarmed;
        int leadMinutes, activityTypeId, activityPriorityId;
        List<EmbeddedCompany> companies;
        List<EmbededActivityContact> contacts;
        List<EmbeddedGroup> groups;
        List<EmbeddedOpportunity> opportunities;
        RecurSpec recurSpec;

        /// <summary>
        /// Json.NET runs these setters while deserializing. After a request body is read, the set
        /// therefore names exactly the properties present in it. Assigning the same property twice
        /// records its name once.
        /// </summary>
        [JsonIgnore]
        public HashSet<string> ChangedProperties { get; } = new HashSet<string>();

        /// <summary>The detail format the activity was last read or written with.</summary>
        [JsonIgnore]
        public DetailFormats Transformation { get; private set; }

        /// <summary>
        /// Transformation has a private setter, so this method is the only way to change it from
        /// outside the class.
        /// </summary>
        public void SetTransformation(DetailFormats format) => Transformation = format;

        [FieldMap("Regarding")]
        public string Subject { get => subject; set { subject = value; ChangedProperties.Add(nameof(Subject)); } }

        [FieldMap("Details")]
        public string Details { get => details; set { details = value; ChangedProperties.Add(nameof(Details)); } }

        [FieldMap("Location")]
        public string Location { get => location; set { location = value; ChangedProperties.Add(nameof(Location)); } }

        /// <summary>
        /// StartTime is tied to the TimestampClient field, just as Subject is tied to Regarding, so
        /// filters and sorts use those field names, not the property names.
        /// </summary>
        [FieldMap("TimestampClient")]
        public DateTime StartTime { get => startTime; set { startTime = value; ChangedProperties.Add(nameof(StartTime)); } }

        [FieldMap("EndTime")]
        public DateTime EndTime { get => endTime; set { endTime = value; ChangedProperties.Add(nameof(EndTime)); } }

        [FieldMap("IsPrivate")]
        public bool IsPrivate { get => isPrivate; set { isPrivate = value; ChangedProperties.Add(nameof(IsPrivate)); } }

        [FieldMap("IsTimeless")]
        public bool IsTimeless { get => isTimeless; set { isTimeless = value; ChangedProperties.Add(nameof(IsTimeless)); } }

        [FieldMap("IsAlarmed")]
        public bool IsAlarmed { get => isAlarmed; set { isAlarmed = value; ChangedProperties.Add(nameof(IsAlarmed)); } }

        public int LeadMinutes { get => leadMinutes; set { leadMinutes = value; ChangedProperties.Add(nameof(LeadMinutes)); } }

        [FieldMap("ExternalId")]
        public string ExternalId { get => externalId; set { externalId = value; ChangedProperties.Add(nameof(ExternalId)); } }

        [FieldMap("ActivityTypeId")]
        public int ActivityTypeId { get => activityTypeId; set { activityTypeId = value; ChangedProperties.Add(nameof(ActivityTypeId)); } }

        /// <summary>
        /// The type and the priority each carry both an id and a name, but only ActivityTypeId has
        /// a FieldMap.
        /// </summary>
        public string ActivityTypeName { get => activityTypeName; set { activityTypeName = value; ChangedProperties.Add(nameof(ActivityTypeName)); } }

        public int ActivityPriorityId { get => activityPriorityId; set { activityPriorityId = value; ChangedProperties.Add(nameof(ActivityPriorityId)); } }

        public string ActivityPriorityName { get => activityPriorityName; set { activityPriorityName = value; ChangedProperties.Add(nameof(ActivityPriorityName)); } }

        /// <summary>
        /// The linked-record lists count as changed only when a new list is assigned. Adding to or
        /// removing from the existing list leaves ChangedProperties untouched, so the caller must
        /// assign a whole list for the change to be recorded.
        /// </summary>
        public List<EmbeddedCompany> Companies { get => companies; set { companies = value; ChangedProperties.Add(nameof(Companies)); } }

        public List<EmbededActivityContact> Contacts { get => contacts; set { contacts = value; ChangedProperties.Add(nameof(Contacts)); } }

        public List<EmbeddedGroup> Groups { get => groups; set { groups = value; ChangedProperties.Add(nameof(Groups)); } }

        public List<EmbeddedOpportunity> Opportunities { get => opportunities; set { opportunities = value; ChangedProperties.Add(nameof(Opportunities)); } }

        public RecurSpec RecurSpec { get => recurSpec; set { recurSpec = value; ChangedProperties.Add(nameof(RecurSpec)); } }
    }
}
