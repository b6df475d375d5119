using System.Collections.Generic;
using System.Xml.Serialization;

namespace act.web.api.Models
{
    /// <summary>
    /// Shares the root name status with ThrottleAPIResponse; the type given to XmlSerializer
    /// decides which shape is read.
    /// </summary>
    [XmlRoot("status")]
    public class ThreeScaleAuthResponse
    {
        [XmlElement("authorized")]
        public bool Authorized { get; set; }

        [XmlElement("application")]
        public ThreeScaleApplication Application { get; set; }

        [XmlElement("plan")]
        public string Plan { get; set; }

    }

    public class ThreeScaleApplication
    {
        [XmlElement("id")]
        public string ID { get; set; }

        /// <summary>
        /// Secret is filled from the key element of the reply.
        /// </summary>
        [XmlElement("key")]
        public string Secret { get; set; }

        [XmlElement("redirect_url")]
        public string RedirectUrl { get; set; }
    }

    [XmlRoot("status")]
    public class ThrottleAPIResponse
    {
        [XmlElement("plan")]
        public string Plan { get; set; }

        [XmlElement("reason")]
        public string Reason { get; set; }

        [XmlElement("authorized")]
        public bool Authorized { get; set; }

        /// <summary>
        /// Entries come from usage_report elements inside a usage_reports wrapper.
        /// </summary>
        [XmlArray("usage_reports")]
        [XmlArrayItem("usage_report", typeof(UsageItem))]
        public List<UsageItem> Usages { get; set; }

        public class UsageItem
        {
            [XmlAttribute("period")]
            public string Period { get; set; }

            [XmlAttribute("metric")]
            public string Metric { get; set; }

            [XmlElement("period_start")]
            public string PeriodStart { get; set; }

            [XmlElement("period_end")]
            public string PeriodEnd { get; set; }

            /// <summary>
            /// Both counts must be whole numbers within int range, or deserialization fails.
            /// </summary>
            [XmlElement("current_value")]
            public int CurrentValue { get; set; }

            [XmlElement("max_value")]
            public int MaxValue { get; set; }
        }
    }
}
