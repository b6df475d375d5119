// Stand-in for the CRM engine's session: its marketing automation manager (campaign results).
using Act.Framework.MarketingAutomation;

namespace Act.Framework
{
    public partial class ActFramework
    {
        MarketingAutomationManager marketingAutomationManager;

        public MarketingAutomationManager MarketingAutomationManager => marketingAutomationManager ?? (marketingAutomationManager = new MarketingAutomationManager(this));
    }
}
