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

        [JsonIgnore]
        public ICollection<string> ChangedProperties { get; } = new HashSet<string>();

        public Guid ID { get; set; }

        [FieldMap("NAME")]
        public string Name
        {
            get => name;
            set => Set(ref name, value, nameof(Name));
        }

        public OpportunityStatus Status
        {
            get => status;
            set => Set(ref status, value, nameof(Status));
        }

        [FieldMap("PROBABILITY")]
        public int? Probability
        {
            get => probability;
            set => Set(ref probability, value, nameof(Probability));
        }

        [FieldMap("ESTIMATEDCLOSEDATE")]
        public DateTime? EstimatedCloseDate
        {
            get => estimatedCloseDate;
            set => Set(ref estimatedCloseDate, value, nameof(EstimatedCloseDate));
        }

        [FieldMap("ACTUALCLOSEDATE")]
        public DateTime? ActualCloseDate
        {
            get => actualCloseDate;
            set => Set(ref actualCloseDate, value, nameof(ActualCloseDate));
        }

        [FieldMap("TOTAL")]
        public decimal? Total
        {
            get => total;
            set => Set(ref total, value, nameof(Total));
        }

        [FieldMap("REASON")]
        public string Reason
        {
            get => reason;
            set => Set(ref reason, value, nameof(Reason));
        }

        [FieldMap("DESCRIPTION")]
        public string Description
        {
            get => description;
            set => Set(ref description, value, nameof(Description));
        }

        /// <summary>The user who manages the opportunity.</summary>
        public string RecordManager
        {
            get => recordManager;
            set => Set(ref recordManager, value, nameof(RecordManager));
        }

        [FieldMap("ISPRIVATE")]
        public bool? IsPrivate
        {
            get => isPrivate;
            set => Set(ref isPrivate, value, nameof(IsPrivate));
        }

        public decimal ProductTotal { get; set; }

        public Stage Stage
        {
            get => stage;
            set => Set(ref stage, value, nameof(Stage));
        }

        public List<EmbeddedCompany> Companies
        {
            get => companies;
            set => Set(ref companies, value, nameof(Companies));
        }

        public List<EmbeddedContact> Contacts
        {
            get => contacts;
            set => Set(ref contacts, value, nameof(Contacts));
        }

        public List<EmbeddedGroup> Groups
        {
            get => groups;
            set => Set(ref groups, value, nameof(Groups));
        }

        public Dictionary<string, object> CustomFields
        {
            get => customFields;
            set => Set(ref customFields, value, nameof(CustomFields));
        }

        /// <summary>Set when the related companies, contacts and groups have been filled in.</summary>
        [JsonIgnore]
        public bool RelatedEntitiesResolver { get; set; }

        void Set<T>(ref T field, T value, string propertyName)
        {
            field = value;
            ChangedProperties.Add(propertyName);
        }
    }
}
