/*
 * Holds an opportunity's values, with FieldMap tying the scalar fields to engine columns. Each
 * tracked setter also adds its property name to ChangedProperties, a HashSet, so repeats collapse
 * to one entry and assigning an unchanged value still counts. ID, ProductTotal and
 * RelatedEntitiesResolver are plain auto-properties and never appear in the set. Because the set
 * starts empty for each instance, a record built by deserializing a partial body lists only the
 * members that body carried.
 */
using System;
using System.Collections.Generic;
using Act.Framework;
using Act.SDK.Mapping;
using act.web.api.models.Companies;
using act.web.api.models.Contacts;
using act.web.api.models.Groups;
using Newtonsoft.Json;
using OpportunityStatus = Act.Framework.Opportunities.OpportunityStatus;

namespace act.web.api.models.Opportunities
{
    /// <summary>
    /// An opportunity: a possible sale, at a stage of a sales process. ChangedProperties names
    /// each member the request set, so a partial update touches only those.
    /// </summary>
    [MapHint("Opportunities", RecordType.Opportunity)]
    public partial class Opportunity
    {
        /// <summary>
        /// Backing fields for the tracked properties; reading through the getters never records a
        /// change.
        /// </summary>
        string name;
        OpportunityStatus status;
        int? probability;
        DateTime? estimatedCloseDate;
        DateTime? actualCloseDate;
        decimal? total;
        string reason;
        string description;
        string recordManager;
        bool? isPrivate;
        Stage stage;
        Dictionary<string, object> customFields;
        List<EmbeddedCompany> companies;
        List<EmbeddedContact> contacts;
        List<EmbeddedGroup> groups;

        /// <summary>
        /// Kept out of JSON, so a client can neither see nor send the change list. It is get-only,
        /// so setters can only add to it.
        /// </summary>
        [JsonIgnore]
        public ICollection<string> ChangedProperties { get; } = new HashSet<string>();

        /// <summary>
        /// Untracked, so setting the id never marks the opportunity as changed.
        /// </summary>
        public Guid ID { get; set; }

        [FieldMap("NAME")]
        public string Name
        {
            get => name;
            set { name = value; ChangedProperties.Add(nameof(Name)); }
        }

        /// <summary>
        /// Status, RecordManager, Stage and the link lists carry no FieldMap, so no attribute ties
        /// them to a named column.
        /// </summary>
        public OpportunityStatus Status
        {
            get => status;
            set { status = value; ChangedProperties.Add(nameof(Status)); }
        }

        [FieldMap("PROBABILITY")]
        public int? Probability
        {
            get => probability;
            set { probability = value; ChangedProperties.Add(nameof(Probability)); }
        }

        [FieldMap("ESTIMATEDCLOSEDATE")]
        public DateTime? EstimatedCloseDate
        {
            get => estimatedCloseDate;
            set { estimatedCloseDate = value; ChangedProperties.Add(nameof(EstimatedCloseDate)); }
        }

        [FieldMap("ACTUALCLOSEDATE")]
        public DateTime? ActualCloseDate
        {
            get => actualCloseDate;
            set { actualCloseDate = value; ChangedProperties.Add(nameof(ActualCloseDate)); }
        }

        [FieldMap("TOTAL")]
        public decimal? Total
        {
            get => total;
            set { total = value; ChangedProperties.Add(nameof(Total)); }
        }

        [FieldMap("REASON")]
        public string Reason
        {
            get => reason;
            set { reason = value; ChangedProperties.Add(nameof(Reason)); }
        }

        [FieldMap("DESCRIPTION")]
        public string Description
        {
            get => description;
            set { description = value; ChangedProperties.Add(nameof(Description)); }
        }

        /// <summary>The user who manages the opportunity.</summary>
        public string RecordManager
        {
            get => recordManager;
            set { recordManager = value; ChangedProperties.Add(nameof(RecordManager)); }
        }

        [FieldMap("ISPRIVATE")]
        public bool? IsPrivate
        {
            get => isPrivate;
            set { isPrivate = value; ChangedProperties.Add(nameof(IsPrivate)); }
        }

        /// <summary>
        /// ProductTotal is not tracked, so setting it never enters ChangedProperties, unlike Total
        /// above.
        /// </summary>
        public decimal ProductTotal { get; set; }

        /// <summary>
        /// Replacing the Stage object is recorded here, but setting a member of the Stage records
        /// the change only in that Stage's own ChangedProperties.
        /// </summary>
        public Stage Stage
        {
            get => stage;
            set { stage = value; ChangedProperties.Add(nameof(Stage)); }
        }

        /// <summary>
        /// Only assigning a whole list is recorded. Changing the contents of the list returned by
        /// the getter leaves ChangedProperties as it was.
        /// </summary>
        public List<EmbeddedCompany> Companies
        {
            get => companies;
            set { companies = value; ChangedProperties.Add(nameof(Companies)); }
        }

        public List<EmbeddedContact> Contacts
        {
            get => contacts;
            set { contacts = value; ChangedProperties.Add(nameof(Contacts)); }
        }

        public List<EmbeddedGroup> Groups
        {
            get => groups;
            set { groups = value; ChangedProperties.Add(nameof(Groups)); }
        }

        /// <summary>
        /// Assigning a new dictionary records CustomFields as one entry. Adding keys to the
        /// existing dictionary through the getter is not recorded.
        /// </summary>
        public Dictionary<string, object> CustomFields
        {
            get => customFields;
            set { customFields = value; ChangedProperties.Add(nameof(CustomFields)); }
        }

        /// <summary>Set when the related companies, contacts and groups have been filled in.</summary>
        [JsonIgnore]
        public bool RelatedEntitiesResolver { get; set; }
    }
}
