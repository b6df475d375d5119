// Stand-in for the CRM engine's database object of the logged-on session.
namespace Act.Framework
{
    public partial class ActDatabase
    {
        readonly ActFramework framework;

        internal ActDatabase(ActFramework framework)
        {
            this.framework = framework;
        }

        public string Name => framework.Store.Name;

        /// <summary>The pricing tier the session was opened for.</summary>
        internal string Tier { get; private set; }

        void setGateManagerInstance(string tier)
        {
            Tier = tier;
        }
    }
}
