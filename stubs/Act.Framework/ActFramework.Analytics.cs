// Stand-in for the CRM engine's session: its analytics (dashboard figures and saved dashboard definitions).
using Act.Framework.Analytics;

namespace Act.Framework
{
    public partial class ActFramework
    {
        AnalyticsManager analytics;

        public AnalyticsManager Analytics => analytics ?? (analytics = new AnalyticsManager(this));
    }
}
