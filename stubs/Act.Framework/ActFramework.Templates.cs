// Stand-in for the CRM engine's field groups of the session: created on first use.
using Act.Framework.Database;

namespace Act.Framework
{
    public partial class ActFramework
    {
        TemplateManager templates;

        public TemplateManager Templates => templates ?? (templates = new TemplateManager(this));
    }
}
