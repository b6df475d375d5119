/*
 * Returns marketing campaign results for one contact as an OData-queryable set and creates a
 * marketing-automation email record; neither method takes mappers.
 */
using act.web.api.models.MarketingAutomation;
using Act.Framework;
using Microsoft.AspNet.OData.Query;
using System;
using System.Linq;

namespace act.web.api.Services
{
    public interface IMarketingAutomation
    {
        IQueryable GetCampaignResults(Guid contactId, ActFramework framework, ODataQueryOptions<CampaignResult> options, models.Utilities.Pagination pagination);
        MarketingAutomationEmail CreateChronicleAMAEmail(MarketingAutomationEmail email, ActFramework framework);
    }
}
