// Stand-in for the CRM engine's analytics: dashboard figures computed from the store at each call, and each user's saved dashboard definitions.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Act.Framework.Opportunities;
using Act.Framework.Store;

namespace Act.Framework.Analytics
{
    public partial class AnalyticsManager
    {
        readonly ActFramework framework;

        internal AnalyticsManager(ActFramework framework)
        {
            this.framework = framework;
        }

        Act.Framework.Store.Database Store => framework.Store;

        #region Saved definitions

        Row Definition(string kind, string userId, string name = null)
            => Store.Table("ANALYTICS_DEFINITION").Rows.FirstOrDefault(r => (string)r["KIND"] == kind
                                                                             && string.Equals((string)r["USERID"], userId, StringComparison.OrdinalIgnoreCase)
                                                                             && (string)r["NAME"] == name);

        string ReadDefinition(string kind, string name = null)
        {
            lock (Store.Sync)
                return (string)Definition(kind, framework.CurrentUser.ID.ToString(), name)?["DEFINITION"];
        }

        bool WriteDefinition(string kind, string userId, string definition, string name = null)
        {
            lock (Store.Sync)
            {
                var row = Definition(kind, userId, name);
                if (row == null)
                {
                    row = Store.Table("ANALYTICS_DEFINITION").Insert(Guid.NewGuid());
                    row["KIND"] = kind;
                    row["USERID"] = userId;
                    row["NAME"] = name;
                }
                row["DEFINITION"] = definition;
                return true;
            }
        }

        bool RemoveDefinition(string kind, string userId)
        {
            lock (Store.Sync)
            {
                var row = Definition(kind, userId);
                return row != null && Store.Table("ANALYTICS_DEFINITION").Remove(row.ID);
            }
        }

        public string GetAnalyticsViewDefinition() => ReadDefinition("Insight");

        public bool UpdateAnalyticsViewDefinition(string userId, string definition) => WriteDefinition("Insight", userId, definition);

        public bool DeleteAnalyticsViewDefinition(string userId) => RemoveDefinition("Insight", userId);

        public string GetMyActViewDefinition() => ReadDefinition("MyAct");

        public bool UpdateMyActViewDefinition(string userId, string definition) => WriteDefinition("MyAct", userId, definition);

        public bool DeleteMyActViewDefinition(string userId) => RemoveDefinition("MyAct", userId);

        public string GetOppPipelineViewSettings() => ReadDefinition("OpportunityPipeline");

        public bool UpdateOppPipelineViewSettings(string userId, string settings) => WriteDefinition("OpportunityPipeline", userId, settings);

        /// <summary>The KPI group's definition as the current user saved it.</summary>
        public string GetKPIGroupDefinition(string name) => ReadDefinition("KPI", name);

        public bool UpdateKPIGroupDefinition(string name, string definition) => WriteDefinition("KPI", framework.CurrentUser.ID.ToString(), definition, name);

        #endregion

        #region Opportunities

        /// <summary>Reads one member of the site's filter object (null when it has none).</summary>
        static object Filter(object filters, string name)
            => filters?.GetType().GetProperty(name)?.GetValue(filters);

        static string[] FilterList(object filters, string name)
            => (Filter(filters, name) as IEnumerable)?.Cast<object>().Where(v => v != null).Select(v => v.ToString()).Where(v => v.Length > 0).ToArray() ?? new string[0];

        IEnumerable<Row> OpportunityRows => Store.Table("OPPORTUNITY").Rows;

        static string Text(Row row, string column) => (string)row[column];
        static Guid? Id(Row row, string column) => (Guid?)row[column];
        static DateTime? Date(Row row, string column) => (DateTime?)row[column];
        static OpportunityStatus StatusOf(Row row) => Opportunity.StatusOf(row);
        static int ProbabilityOf(Row row) => (int?)row["PROBABILITY"] ?? 0;

        IEnumerable<Row> ProductRows(Guid opportunityId) => framework.Products.OpportunityProductManager.RowsOf(opportunityId);

        /// <summary>The opportunity's total: its own, or else the sum of its products' totals.</summary>
        decimal AmountOf(Row row) => (decimal?)row["TOTAL"] ?? ProductRows(row.ID).Sum(p => (decimal?)p["TOTAL"] ?? 0m);

        decimal WeightedOf(Row row) => AmountOf(row) * ProbabilityOf(row) / 100m;

        static bool IdIn(string[] ids, Guid? id) => ids.Length == 0 || (id != null && ids.Any(i => Guid.TryParse(i, out var g) && g == id));

        static bool Within(DateTime? date, DateTime? start, DateTime? end)
            => (start == null || (date != null && date >= start)) && (end == null || (date != null && date <= end));

        static bool Compare(decimal value, string operation, decimal target)
        {
            switch (operation)
            {
                case "gt": return value > target;
                case "ge": return value >= target;
                case "lt": return value < target;
                case "le": return value <= target;
                case "ne": return value != target;
                default: return value == target;
            }
        }

        /// <summary>
        /// The opportunities that meet the dashboard filters: a date range on the date DateType
        /// names (0 estimated close, 1 actual close, 2 created), the record managers, processes
        /// (TypeIds), stages and statuses listed, a probability and an amount comparison (on the
        /// weighted amount when ValueType is 1), and no private ones when OmitPrivate is set.
        /// </summary>
        IEnumerable<Row> Opportunities(object filters)
        {
            var dateColumn = (int?)Filter(filters, "DateType") == 1 ? "ACTUALCLOSEDATE" : (int?)Filter(filters, "DateType") == 2 ? "CREATEDATE" : "ESTIMATEDCLOSEDATE";
            var start = (DateTime?)Filter(filters, "Start");
            var end = (DateTime?)Filter(filters, "End");
            var users = FilterList(filters, "UserIds");
            var processes = FilterList(filters, "TypeIds");
            var stages = FilterList(filters, "StageIds");
            var statuses = FilterList(filters, "Statuses");
            var probability = (int?)Filter(filters, "ProbabilityValue");
            var amount = (decimal?)Filter(filters, "AmountValue");
            var weighted = (int?)Filter(filters, "ValueType") == 1;
            var omitPrivate = (bool?)Filter(filters, "OmitPrivate") == true;
            return OpportunityRows.Where(o => Within(Date(o, dateColumn), start, end)
                                              && IdIn(users, Id(o, "MANAGEUSERID"))
                                              && IdIn(processes, Id(o, "PROCESSID"))
                                              && IdIn(stages, Id(o, "STAGEID"))
                                              && (statuses.Length == 0 || statuses.Contains(StatusOf(o).ToString(), StringComparer.OrdinalIgnoreCase))
                                              && (probability == null || Compare(ProbabilityOf(o), (string)Filter(filters, "ProbabilityOperation"), probability.Value))
                                              && (amount == null || Compare(weighted ? WeightedOf(o) : AmountOf(o), (string)Filter(filters, "AmountOperation"), amount.Value))
                                              && !(omitPrivate && (bool?)o["ISPRIVATE"] == true)).ToList();
        }

        object Summary(Row o) => new
        {
            ID = o.ID,
            Name = Text(o, "NAME"),
            Status = StatusOf(o).ToString(),
            StageID = Id(o, "STAGEID"),
            StageName = Text(o, "STAGENAME"),
            ProcessID = Id(o, "PROCESSID"),
            ProcessName = Text(o, "PROCESSNAME"),
            Probability = ProbabilityOf(o),
            Total = AmountOf(o),
            WeightedTotal = WeightedOf(o),
            EstimatedCloseDate = Date(o, "ESTIMATEDCLOSEDATE"),
            ActualCloseDate = Date(o, "ACTUALCLOSEDATE"),
            Reason = Text(o, "REASON"),
            RecordManagerID = Id(o, "MANAGEUSERID"),
            RecordManager = Text(o, "RECORDMANAGER")
        };

        List<object> Summaries(IEnumerable<Row> rows) => rows.Select(Summary).ToList();

        public IEnumerable GetPipelineOpportunities(object filters)
        {
            lock (Store.Sync)
                return Summaries(Opportunities(filters).OrderBy(o => Date(o, "ESTIMATEDCLOSEDATE")));
        }

        /// <summary>The open opportunities that meet the filters, the largest first; at most max of them when max is given.</summary>
        public IEnumerable GetTopOpenOpportunities(object filters, int? max)
        {
            lock (Store.Sync)
            {
                var open = Opportunities(filters).Where(o => StatusOf(o) == OpportunityStatus.Open).OrderByDescending(AmountOf);
                return Summaries(max.HasValue ? open.Take(max.Value) : open);
            }
        }

        /// <summary>For each stage, in process and stage order, the count and totals of the opportunities at it.</summary>
        public IEnumerable OpportunityCountByStage(object filters)
        {
            lock (Store.Sync)
            {
                var rows = Opportunities(filters).ToList();
                var stageFilter = FilterList(filters, "StageIds");
                return framework.StageManager.Processes.SelectMany(p => p.Stages)
                                .Where(s => IdIn(stageFilter, s.ID))
                                .Select(s =>
                                {
                                    var at = rows.Where(o => Id(o, "STAGEID") == s.ID).ToList();
                                    return (object)new { StageID = s.ID, StageName = s.Name, ProcessID = s.Process.ID, ProcessName = s.Process.Name, Number = s.Number, Count = at.Count, Total = at.Sum(AmountOf), WeightedTotal = at.Sum(WeightedOf) };
                                }).ToList();
            }
        }

        IEnumerable<Row> Closed(DateTime start, DateTime end, OpportunityStatus status)
            => OpportunityRows.Where(o => StatusOf(o) == status && Within(Date(o, "ACTUALCLOSEDATE"), start, end));

        public IEnumerable OpportunityCloseReasonCount(DateTime start, DateTime end, OpportunityStatus status)
        {
            lock (Store.Sync)
                return Closed(start, end, status).GroupBy(o => Text(o, "REASON") ?? string.Empty)
                                                 .Select(g => (object)new { Reason = g.Key, Count = g.Count(), Total = g.Sum(AmountOf) }).ToList();
        }

        public IEnumerable OpportunityCloseReasonDetails(DateTime start, DateTime end, OpportunityStatus status, string closeReason)
        {
            lock (Store.Sync)
                return Summaries(Closed(start, end, status).Where(o => (Text(o, "REASON") ?? string.Empty) == (closeReason ?? string.Empty)));
        }

        public IEnumerable WonVersusLostOpportunities(DateTime start, DateTime end)
        {
            lock (Store.Sync)
                return new[] { OpportunityStatus.Won, OpportunityStatus.Lost }
                       .Select(s => { var rows = Closed(start, end, s).ToList(); return (object)new { Status = s.ToString(), Count = rows.Count, Total = rows.Sum(AmountOf) }; }).ToList();
        }

        /// <summary>
        /// For each stage, the average days opportunities spent at it, over the stage changes
        /// (STAGE_HISTORY) made in the period; a stage not yet left counts until now.
        /// </summary>
        public IEnumerable AverageTimeInStage(DateTime start, DateTime end, string[] stageIds)
        {
            lock (Store.Sync)
            {
                var stays = new List<Tuple<Guid, double>>();
                foreach (var changes in Store.Table("STAGE_HISTORY").Rows.GroupBy(h => Id(h, "OPPORTUNITYID")))
                {
                    var ordered = changes.OrderBy(h => Date(h, "CHANGEDATE")).ToList();
                    for (int i = 0; i < ordered.Count; i++)
                    {
                        var entered = Date(ordered[i], "CHANGEDATE") ?? DateTime.UtcNow;
                        var left = i + 1 < ordered.Count ? Date(ordered[i + 1], "CHANGEDATE") ?? DateTime.UtcNow : DateTime.UtcNow;
                        var stage = Id(ordered[i], "STAGETOID");
                        if (stage != null && Within(entered, start, end) && IdIn(stageIds ?? new string[0], stage))
                            stays.Add(Tuple.Create(stage.Value, (left - entered).TotalDays));
                    }
                }
                return stays.GroupBy(s => s.Item1).Select(g =>
                {
                    var stage = framework.StageManager.GetStage(g.Key);
                    return (object)new { StageID = g.Key, StageName = stage?.Name, ProcessName = stage?.Process?.Name, Count = g.Count(), AverageDays = g.Average(s => s.Item2) };
                }).ToList();
            }
        }

        IEnumerable<Row> Open => OpportunityRows.Where(o => StatusOf(o) == OpportunityStatus.Open);

        object Line(Row line, Row opportunity) => new
        {
            OpportunityID = opportunity.ID,
            OpportunityName = Text(opportunity, "NAME"),
            ProductID = Id(line, "PRODUCTID"),
            ProductName = Text(line, "NAME"),
            Quantity = (decimal?)line["QUANTITY"] ?? 0m,
            Total = (decimal?)line["TOTAL"] ?? 0m,
            Probability = ProbabilityOf(opportunity),
            WeightedTotal = ((decimal?)line["TOTAL"] ?? 0m) * ProbabilityOf(opportunity) / 100m,
            EstimatedCloseDate = Date(opportunity, "ESTIMATEDCLOSEDATE"),
            ActualCloseDate = Date(opportunity, "ACTUALCLOSEDATE"),
            RecordManager = Text(opportunity, "RECORDMANAGER")
        };

        /// <summary>The product lines of the given opportunities, with each line's opportunity.</summary>
        List<Tuple<Row, Row>> Lines(IEnumerable<Row> opportunities)
            => opportunities.SelectMany(o => ProductRows(o.ID).Select(p => Tuple.Create(p, o))).ToList();

        IEnumerable ByProduct(List<Tuple<Row, Row>> lines, string[] productIds)
            => lines.Where(l => IdIn(productIds ?? new string[0], Id(l.Item1, "PRODUCTID")))
                    .GroupBy(l => Id(l.Item1, "PRODUCTID"))
                    .Select(g => (object)new
                    {
                        ProductID = g.Key,
                        ProductName = (g.Key == null ? null : (string)Store.Table("PRODUCT").Get(g.Key.Value)?["NAME"]) ?? Text(g.First().Item1, "NAME"),
                        Count = g.Select(l => l.Item2.ID).Distinct().Count(),
                        Quantity = g.Sum(l => (decimal?)l.Item1["QUANTITY"] ?? 0m),
                        Total = g.Sum(l => (decimal?)l.Item1["TOTAL"] ?? 0m),
                        WeightedTotal = g.Sum(l => ((decimal?)l.Item1["TOTAL"] ?? 0m) * ProbabilityOf(l.Item2) / 100m)
                    }).ToList();

        IEnumerable ByRep(IEnumerable<Row> opportunities, string[] userIds)
            => opportunities.Where(o => IdIn(userIds ?? new string[0], Id(o, "MANAGEUSERID")))
                            .GroupBy(o => Id(o, "MANAGEUSERID"))
                            .Select(g => (object)new { UserID = g.Key, UserName = Text(g.First(), "RECORDMANAGER"), Count = g.Count(), Total = g.Sum(AmountOf), WeightedTotal = g.Sum(WeightedOf) })
                            .ToList();

        public IEnumerable ForecastByProduct(string[] productIds)
        {
            lock (Store.Sync)
                return ByProduct(Lines(Open), productIds);
        }

        public IEnumerable ForecastByProductDetails(Guid productId)
        {
            lock (Store.Sync)
                return Lines(Open).Where(l => Id(l.Item1, "PRODUCTID") == productId).Select(l => Line(l.Item1, l.Item2)).ToList();
        }

        public IEnumerable ForecastByRep(string[] userIds)
        {
            lock (Store.Sync)
                return ByRep(Open, userIds);
        }

        public IEnumerable ForecastByRepDetails(Guid userId)
        {
            lock (Store.Sync)
                return Summaries(Open.Where(o => Id(o, "MANAGEUSERID") == userId));
        }

        IEnumerable<Row> Won(DateTime start, DateTime end) => Closed(start, end, OpportunityStatus.Won);

        public IEnumerable SalesByProduct(DateTime start, DateTime end, string[] productIds)
        {
            lock (Store.Sync)
                return ByProduct(Lines(Won(start, end)), productIds);
        }

        public IEnumerable SalesByProductDetails(DateTime start, DateTime end, Guid productId)
        {
            lock (Store.Sync)
                return Lines(Won(start, end)).Where(l => Id(l.Item1, "PRODUCTID") == productId).Select(l => Line(l.Item1, l.Item2)).ToList();
        }

        public IEnumerable SalesByRep(DateTime start, DateTime end, string[] userIds)
        {
            lock (Store.Sync)
                return ByRep(Won(start, end), userIds);
        }

        public IEnumerable SalesByRepDetails(DateTime start, DateTime end, Guid userId)
        {
            lock (Store.Sync)
                return Summaries(Won(start, end).Where(o => Id(o, "MANAGEUSERID") == userId));
        }

        /// <summary>
        /// The periods from start to end: months, quarters or years (interval "Month", "Quarter"
        /// or "Year"); quarters and years begin at the fiscal year's first month (1 to 12).
        /// </summary>
        static List<Tuple<DateTime, DateTime>> Periods(string interval, DateTime start, DateTime end, int fiscalYearStart)
        {
            var months = string.Equals(interval, "Year", StringComparison.OrdinalIgnoreCase) ? 12 : string.Equals(interval, "Quarter", StringComparison.OrdinalIgnoreCase) ? 3 : 1;
            var from = new DateTime(start.Year, start.Month, 1);
            while (months > 1 && ((from.Month - fiscalYearStart) % months + months) % months != 0)
                from = from.AddMonths(-1);
            var periods = new List<Tuple<DateTime, DateTime>>();
            for (; from <= end; from = from.AddMonths(months))
                periods.Add(Tuple.Create(from, from.AddMonths(months).AddTicks(-1)));
            return periods;
        }

        /// <summary>For each period: the total won (closed in it) and the weighted total of the open opportunities expected to close in it.</summary>
        public IEnumerable OpportunityActualVersusPredictedRevenue(string interval, DateTime start, DateTime end, int fiscalYearStart)
        {
            lock (Store.Sync)
                return Periods(interval, start, end, fiscalYearStart).Select(p => (object)new
                {
                    PeriodStart = p.Item1,
                    PeriodEnd = p.Item2,
                    Actual = Won(p.Item1, p.Item2).Sum(AmountOf),
                    Predicted = Open.Where(o => Within(Date(o, "ESTIMATEDCLOSEDATE"), p.Item1, p.Item2)).Sum(WeightedOf)
                }).ToList();
        }

        /// <summary>For each period: the revenue and the cost (quantity times the line's cost) of the products won in it.</summary>
        public IEnumerable OpportunityRevenueVersusCost(string interval, DateTime start, DateTime end, int fiscalYearStart, string[] productIds)
        {
            lock (Store.Sync)
                return Periods(interval, start, end, fiscalYearStart).Select(p =>
                {
                    var lines = Lines(Won(p.Item1, p.Item2)).Where(l => IdIn(productIds ?? new string[0], Id(l.Item1, "PRODUCTID"))).ToList();
                    return (object)new
                    {
                        PeriodStart = p.Item1,
                        PeriodEnd = p.Item2,
                        Revenue = lines.Sum(l => (decimal?)l.Item1["TOTAL"] ?? 0m),
                        Cost = lines.Sum(l => ((decimal?)l.Item1["COST"] ?? 0m) * ((decimal?)l.Item1["QUANTITY"] ?? 0m))
                    };
                }).ToList();
        }

        /// <summary>The key figures of the opportunities that meet the filters; the group's name is given back with them.</summary>
        public IEnumerable GetKPIDataByGroup(string name, object filters)
        {
            lock (Store.Sync)
            {
                var rows = Opportunities(filters).ToList();
                var won = rows.Where(o => StatusOf(o) == OpportunityStatus.Won).ToList();
                var lost = rows.Where(o => StatusOf(o) == OpportunityStatus.Lost).ToList();
                var open = rows.Where(o => StatusOf(o) == OpportunityStatus.Open).ToList();
                return new List<object>
                {
                    new { Group = name, Name = "OpenCount", Value = (decimal)open.Count },
                    new { Group = name, Name = "OpenTotal", Value = open.Sum(AmountOf) },
                    new { Group = name, Name = "OpenWeightedTotal", Value = open.Sum(WeightedOf) },
                    new { Group = name, Name = "WonCount", Value = (decimal)won.Count },
                    new { Group = name, Name = "WonTotal", Value = won.Sum(AmountOf) },
                    new { Group = name, Name = "LostCount", Value = (decimal)lost.Count },
                    new { Group = name, Name = "WinRate", Value = won.Count + lost.Count == 0 ? 0m : Math.Round(100m * won.Count / (won.Count + lost.Count), 2) }
                };
            }
        }

        #endregion
        #region Marketing

        MarketingAutomation.MarketingAutomationManager Marketing => framework.MarketingAutomationManager;

        IEnumerable<Row> Results(DateTime start, DateTime end)
            => Marketing.Results.Rows.Where(r => Within(Date(r, "SENDDATE") ?? Date(r, "CREATEDATE"), start, end));

        static bool Opened(Row r) => ((int?)r["OPENS"] ?? 0) > 0;
        static bool Clicked(Row r) => ((int?)r["CLICKS"] ?? 0) > 0;
        static bool Flag(Row r, string column) => (bool?)r[column] == true;

        /// <summary>For each campaign with e-mails sent in the period: how many were sent, opened, clicked, bounced and unsubscribed.</summary>
        public IEnumerable GetCampaignInfo(DateTime start, DateTime end)
        {
            lock (Store.Sync)
                return Results(start, end).GroupBy(r => Id(r, "CAMPAIGNID")).Select(g => (object)new
                {
                    CampaignID = g.Key,
                    CampaignName = Text(g.First(), "CAMPAIGN_NAME"),
                    Sent = g.Count(),
                    Opened = g.Count(Opened),
                    Clicked = g.Count(Clicked),
                    Bounced = g.Count(r => Flag(r, "ISBOUNCED")),
                    Unsubscribed = g.Count(r => Flag(r, "ISUNSUBSCRIBED")),
                    Complained = g.Count(r => Flag(r, "HASCOMPLAINED"))
                }).ToList();
        }

        /// <summary>For each e-mail of the campaigns listed (all when none), sent in the period: its figures.</summary>
        public IEnumerable GetCampaignResults(DateTime start, DateTime end, string[] campaignIds)
        {
            lock (Store.Sync)
                return Results(start, end).Where(r => IdIn(campaignIds ?? new string[0], Id(r, "CAMPAIGNID")))
                                          .GroupBy(r => Id(r, "CAMPAIGN_EMAILID")).Select(g => (object)new
                                          {
                                              CampaignID = Id(g.First(), "CAMPAIGNID"),
                                              CampaignName = Text(g.First(), "CAMPAIGN_NAME"),
                                              CampaignEmailID = g.Key,
                                              Subject = Text(g.First(), "SUBJECT_LINE"),
                                              SendDate = g.Min(r => Date(r, "SENDDATE")),
                                              Sent = g.Count(),
                                              Opens = g.Sum(r => (int?)r["OPENS"] ?? 0),
                                              UniqueOpens = g.Count(Opened),
                                              Clicks = g.Sum(r => (int?)r["CLICKS"] ?? 0),
                                              UniqueClicks = g.Count(Clicked),
                                              Bounced = g.Count(r => Flag(r, "ISBOUNCED")),
                                              Unsubscribed = g.Count(r => Flag(r, "ISUNSUBSCRIBED"))
                                          }).ToList();
        }

        /// <summary>What a recipient did with an e-mail: Sent, Opened, Clicked, Bounced, Unsubscribed, Complained.</summary>
        static IEnumerable<string> Actions(Row r)
        {
            yield return "Sent";
            if (Opened(r)) yield return "Opened";
            if (Clicked(r)) yield return "Clicked";
            if (Flag(r, "ISBOUNCED")) yield return "Bounced";
            if (Flag(r, "ISUNSUBSCRIBED")) yield return "Unsubscribed";
            if (Flag(r, "HASCOMPLAINED")) yield return "Complained";
        }

        Guid[] ContactsOf(Row result)
            => Marketing.ResultContacts.Rows.Where(l => Id(l, "CAMPAIGN_RESULTSID") == result.ID).Select(l => (Guid)l["CONTACTID"]).ToArray();

        object Lead(Guid contactId, IEnumerable<Row> results)
        {
            var contact = Store.Table("CONTACT").Get(contactId);
            var list = results.ToList();
            return new
            {
                ContactID = contactId,
                ContactName = contact == null ? null : Text(contact, "FULLNAME"),
                Email = Text(list.First(), "RECIPIENT_EMAIL"),
                RecordManager = contact == null ? null : Text(contact, "RECORDMANAGER"),
                Campaigns = list.Select(r => Text(r, "CAMPAIGN_NAME")).Distinct().ToArray(),
                Sent = list.Count,
                Opens = list.Sum(r => (int?)r["OPENS"] ?? 0),
                Clicks = list.Sum(r => (int?)r["CLICKS"] ?? 0),
                LastActivity = LastActivity(list)
            };
        }

        static DateTime? LastActivity(IEnumerable<Row> results)
            => results.SelectMany(r => new[] { Date(r, "SENDDATE"), Date(r, "OPENDATE"), Date(r, "LASTCLICKDATE") }).Max();

        /// <summary>
        /// The contacts that e-mails of the period went to, with their figures, for results with
        /// any of the actions listed, of the campaigns listed and of contacts the users listed
        /// manage (each list: all when empty).
        /// </summary>
        public IEnumerable GetCampaignLeadInfo(DateTime start, DateTime end, string[] statuses, string[] userIds, string[] campaignIds)
        {
            lock (Store.Sync)
            {
                var wanted = statuses ?? new string[0];
                return Results(start, end).Where(r => IdIn(campaignIds ?? new string[0], Id(r, "CAMPAIGNID"))
                                                      && (wanted.Length == 0 || Actions(r).Any(a => wanted.Contains(a, StringComparer.OrdinalIgnoreCase))))
                                          .SelectMany(r => ContactsOf(r).Select(c => Tuple.Create(c, r)))
                                          .Where(t => IdIn(userIds ?? new string[0], (Guid?)Store.Table("CONTACT").Get(t.Item1)?["MANAGEUSERID"]))
                                          .GroupBy(t => t.Item1)
                                          .Select(g => Lead(g.Key, g.Select(t => t.Item2))).ToList();
            }
        }

        /// <summary>For each day of the period with e-mails sent: how many were sent, opened, clicked, bounced and unsubscribed.</summary>
        public IEnumerable EmarketingHistory(DateTime start, DateTime end)
        {
            lock (Store.Sync)
                return Results(start, end).GroupBy(r => (Date(r, "SENDDATE") ?? Date(r, "CREATEDATE") ?? DateTime.MinValue).Date).OrderBy(g => g.Key)
                                          .Select(g => (object)new
                                          {
                                              Date = g.Key,
                                              Sent = g.Count(),
                                              Opened = g.Count(Opened),
                                              Clicked = g.Count(Clicked),
                                              Bounced = g.Count(r => Flag(r, "ISBOUNCED")),
                                              Unsubscribed = g.Count(r => Flag(r, "ISUNSUBSCRIBED"))
                                          }).ToList();
        }

        /// <summary>Follows (or stops following) a contact's campaign activity as a hot lead of the current user.</summary>
        public bool HotLeadsSubscription(string contactId, bool isActive)
        {
            lock (Store.Sync)
            {
                var id = Guid.Parse(contactId);
                if (Store.Table("CONTACT").Get(id) == null)
                    return false;
                var table = Store.Table("HOTLEAD_SUBSCRIPTION");
                var row = table.Rows.FirstOrDefault(r => Id(r, "CONTACTID") == id && Id(r, "USERID") == framework.CurrentUser.ID)
                          ?? table.Insert(Guid.NewGuid());
                row["CONTACTID"] = id;
                row["USERID"] = framework.CurrentUser.ID;
                row["ISACTIVE"] = isActive;
                return true;
            }
        }

        /// <summary>The contacts the current user follows as hot leads, with their campaign figures, the most recently active first.</summary>
        public IEnumerable GetHotLeads()
        {
            lock (Store.Sync)
            {
                var followed = Store.Table("HOTLEAD_SUBSCRIPTION").Rows.Where(r => Id(r, "USERID") == framework.CurrentUser.ID && (bool?)r["ISACTIVE"] == true)
                                    .Select(r => (Guid)r["CONTACTID"]).ToList();
                var results = Marketing.Results.Rows.SelectMany(r => ContactsOf(r).Select(c => Tuple.Create(c, r))).ToList();
                return followed.Select(c => new { Contact = c, Results = results.Where(t => t.Item1 == c).Select(t => t.Item2).ToList() })
                               .Where(l => l.Results.Count > 0)
                               .OrderByDescending(l => LastActivity(l.Results))
                               .Select(l => Lead(l.Contact, l.Results)).ToList();
            }
        }

        #endregion

        #region Contacts and custom data

        /// <summary>The number of contacts in each country, state and city of their business address.</summary>
        public IEnumerable ContactCountByLocation()
        {
            lock (Store.Sync)
                return Store.Table("CONTACT").Rows.GroupBy(c => new { Country = Text(c, "BUSINESS_COUNTRY"), State = Text(c, "BUSINESS_STATE"), City = Text(c, "BUSINESS_CITY") })
                                             .Select(g => (object)new { g.Key.Country, g.Key.State, g.Key.City, Count = g.Count() }).ToList();
        }

        /// <summary>The rows of a record type (Contact, Company, Group, Opportunity...), the opportunities filtered as the dashboard asks, others by create date and record manager.</summary>
        IEnumerable<Row> EntityRows(string entity, object filters)
        {
            var schema = SchemaOf(entity);
            if (string.Equals(schema.Table, "OPPORTUNITY", StringComparison.OrdinalIgnoreCase))
                return Opportunities(filters);
            var users = FilterList(filters, "UserIds");
            return Store.Table(schema.Table).Rows.Where(r => Within(Date(r, "CREATEDATE"), (DateTime?)Filter(filters, "Start"), (DateTime?)Filter(filters, "End"))
                                                             && IdIn(users, Id(r, "MANAGEUSERID"))).ToList();
        }

        /// <summary>A record type by its name, or by the plural the routes use (contacts, opportunities).</summary>
        RecordTypeSeed SchemaOf(string entity)
        {
            var name = entity ?? string.Empty;
            if (Store.Schema.TryGetValue(name, out var schema)
                || name.EndsWith("ies", StringComparison.OrdinalIgnoreCase) && Store.Schema.TryGetValue(name.Substring(0, name.Length - 3) + "y", out schema)
                || name.EndsWith("s", StringComparison.OrdinalIgnoreCase) && Store.Schema.TryGetValue(name.Substring(0, name.Length - 1), out schema))
                return schema;
            throw new ArgumentException(string.Format("'{0}' is not a record type.", entity));
        }

        /// <summary>A field's column, by its name (case ignored).</summary>
        string ColumnOf(string entity, string field)
            => SchemaOf(entity).Fields.FirstOrDefault(f => string.Equals(f.Column, field, StringComparison.OrdinalIgnoreCase))?.Column
               ?? throw new ArgumentException(string.Format("'{0}' is not a field of {1}.", field, entity));

        static decimal? Number(object value)
        {
            if (value == null) return null;
            try { return Convert.ToDecimal(value, CultureInfo.InvariantCulture); }
            catch (FormatException) { return null; }
            catch (InvalidCastException) { return null; }
        }

        /// <summary>
        /// A field of a record type over the records the filters select: with operation "count",
        /// the number of records for each value; with "sum", "avg", "min" or "max", that aggregate
        /// of the field's numeric values.
        /// </summary>
        public IEnumerable GetCustomData(string entity, string field, string operation, object filters)
        {
            lock (Store.Sync)
            {
                var rows = EntityRows(entity, filters).ToList();
                var column = ColumnOf(entity, field);
                var numbers = rows.Select(r => Number(r[column])).Where(n => n != null).Select(n => n.Value).ToList();
                switch ((operation ?? "count").ToLowerInvariant())
                {
                    case "sum": return new List<object> { new { Field = field, Value = (object)null, Result = numbers.Sum() } };
                    case "avg": return new List<object> { new { Field = field, Value = (object)null, Result = numbers.Count == 0 ? 0m : numbers.Average() } };
                    case "min": return new List<object> { new { Field = field, Value = (object)null, Result = numbers.Count == 0 ? 0m : numbers.Min() } };
                    case "max": return new List<object> { new { Field = field, Value = (object)null, Result = numbers.Count == 0 ? 0m : numbers.Max() } };
                    default:
                        return rows.GroupBy(r => r[column] == null ? null : Convert.ToString(r[column], CultureInfo.InvariantCulture))
                                   .Select(g => (object)new { Field = field, Value = (object)g.Key, Result = (decimal)g.Count() }).ToList();
                }
            }
        }

        /// <summary>The records the filters select whose field has the value given.</summary>
        public IEnumerable GetCustomDataDetails(string entity, string field, string fieldValue, object filters)
        {
            lock (Store.Sync)
            {
                var column = ColumnOf(entity, field);
                var name = SchemaOf(entity).Fields.Select(f => f.Column).FirstOrDefault(c => c == "FULLNAME" || c == "NAME");
                return EntityRows(entity, filters).Where(r => string.Equals(r[column] == null ? null : Convert.ToString(r[column], CultureInfo.InvariantCulture), fieldValue, StringComparison.OrdinalIgnoreCase))
                                                  .Select(r => (object)new { ID = r.ID, Name = name == null ? null : Convert.ToString(r[name], CultureInfo.InvariantCulture), Value = fieldValue }).ToList();
            }
        }

        #endregion
        #region Activities

        /// <summary>The activities (occurrences of series included) in the range, of the types listed (all when none).</summary>
        List<Activities.Activity> ActivitiesIn(DateTime start, DateTime end, string[] typeIds, bool includeCleared)
        {
            var types = typeIds ?? new string[0];
            return framework.Activities.GetTaskListItems(null, null, start, end, Activities.FirstInstanceRestriction.Basic, includeCleared)
                            .Where(a => types.Length == 0 || types.Contains(a.ActivityTypeId.ToString(CultureInfo.InvariantCulture)))
                            .ToList();
        }

        string UserName(Guid id) => framework.Users.GetUser(id)?.Name;

        object Item(Activities.Activity a) => new
        {
            ID = a.ID,
            ActivityID = a.ActivityId,
            Regarding = a.Regarding,
            StartTime = a.StartTime,
            EndTime = a.EndTime,
            ActivityTypeID = a.ActivityTypeId,
            ActivityTypeName = a.ActivityTypeName,
            PriorityID = a.ActivityPriorityId,
            PriorityName = a.ActivityPriorityName,
            IsCleared = a.IsCleared,
            ScheduledForID = a.OrganizeUserId,
            ScheduledFor = UserName(a.OrganizeUserId)
        };

        /// <summary>The current user's activities not cleared in the range, of the types and priorities listed (all when none), the earliest first; at most max.</summary>
        public IEnumerable GetTaskListActivities(DateTime start, DateTime end, int max, string[] typeIds, string[] priorityIds)
        {
            var priorities = priorityIds ?? new string[0];
            var me = framework.CurrentUser.ID;
            List<Activities.Activity> items = ActivitiesIn(start, end, typeIds, false);
            lock (Store.Sync)
                return items.Where(a => a.OrganizeUserId == me && (priorities.Length == 0 || priorities.Contains(a.ActivityPriorityId.ToString(CultureInfo.InvariantCulture))))
                            .OrderBy(a => a.StartTime).Take(max).Select(Item).ToList();
        }

        /// <summary>For each user listed (all when none) and activity type: the number of activities scheduled in the range and how many are cleared.</summary>
        public IEnumerable ActivitiesByUser(DateTime start, DateTime end, string[] typeIds, string[] userIds)
        {
            List<Activities.Activity> items = ActivitiesIn(start, end, typeIds, true);
            lock (Store.Sync)
                return items.Where(a => IdIn(userIds ?? new string[0], a.OrganizeUserId))
                            .GroupBy(a => new { a.OrganizeUserId, a.ActivityTypeId })
                            .Select(g => (object)new
                            {
                                UserID = g.Key.OrganizeUserId,
                                UserName = UserName(g.Key.OrganizeUserId),
                                ActivityTypeID = g.Key.ActivityTypeId,
                                ActivityTypeName = g.First().ActivityTypeName,
                                Count = g.Count(),
                                ClearedCount = g.Count(a => a.IsCleared)
                            }).ToList();
        }

        /// <summary>The activities scheduled for the user in the range, of the types listed (all when none).</summary>
        public IEnumerable ActivityByUserDetails(DateTime start, DateTime end, string[] typeIds, Guid userId)
        {
            List<Activities.Activity> items = ActivitiesIn(start, end, typeIds, true);
            lock (Store.Sync)
                return items.Where(a => a.OrganizeUserId == userId).OrderBy(a => a.StartTime).Select(Item).ToList();
        }

        #endregion
    }
}
