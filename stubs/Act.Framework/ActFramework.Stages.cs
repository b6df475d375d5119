// Stand-in for the CRM engine's session: its stage manager (sales processes and stages).
using Act.Framework.Opportunities;

namespace Act.Framework
{
    public partial class ActFramework
    {
        StageManager stageManager;

        public StageManager StageManager => stageManager ?? (stageManager = new StageManager(this));
    }
}
