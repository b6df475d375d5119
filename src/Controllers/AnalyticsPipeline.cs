/*
 * Describes the filter for a pipeline analytics query: an optional start and end date, date and
 * value selectors, a probability comparison and an amount comparison (each a value plus an
 * operation string), a flag for private records, and five string lists of type, user, stage and
 * pick-list item IDs and statuses. Every scalar is nullable, so a field the client leaves out
 * stays null rather than taking a default. The lists start out empty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace act.web.api.Controllers
{
    /// <summary>
    /// The <see cref="AnalyticsPipeline" /> POCO class.
    /// </summary>
    public class AnalyticsPipeline
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="AnalyticsPipeline" /> class.
        /// </summary>
        public AnalyticsPipeline()
        {
            // All five lists are created empty here, so a request that leaves them out gives empty
            // lists rather than null. Because the setters are public, a list can still be set to
            // null after construction.
            TypeIds = new List<string>();
            UserIds = new List<string>();
            StageIds = new List<string>();
            PickListItemIds = new List<string>();
            Statuses = new List<string>();
        }

        /// <summary>
        /// Gets or sets the start.
        /// </summary>
        public DateTime? Start { get; set; }
        /// <summary>
        /// Gets or sets the end.
        /// </summary>
        public DateTime? End { get; set; }
        /// <summary>
        /// Gets or sets the type of the date.
        /// </summary>
        public int? DateType { get; set; }
        /// <summary>
        /// Gets or sets the type of the value.
        /// </summary>
        public int? ValueType { get; set; }

        /// <summary>
        /// Gets or sets the probability value.
        /// </summary>
        public int? ProbabilityValue { get; set; }
        /// <summary>
        /// Gets or sets the probability operation.
        /// </summary>
        public string probabilityOperation { get; set; }
        /// <summary>
        /// Gets or sets the amount value.
        /// </summary>
        public decimal? AmountValue { get; set; }
        /// <summary>
        /// Gets or sets the amount operation.
        /// </summary>
        public string AmountOperation { get; set; }
        /// <summary>
        /// Gets or sets the omit private.
        /// </summary>
        public bool? OmitPrivate { get; set; }


        /// <summary>
        /// Gets the type ids.
        /// </summary>
        public List<String> TypeIds { get; set; }
        /// <summary>
        /// Gets the user ids.
        /// </summary>
        public List<String> UserIds { get; set; }
        /// <summary>
        /// Gets the stage ids.
        /// </summary>
        public List<String> StageIds { get; set; }
        /// <summary>
        /// Gets the pick list item ids.
        /// </summary>
        public List<String> PickListItemIds { get; set; }
        /// <summary>
        /// Gets the statuses.
        /// </summary>
        public List<String> Statuses { get; set; }
    }

}
