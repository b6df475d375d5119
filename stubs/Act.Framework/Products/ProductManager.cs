// Stand-in for the CRM engine's product manager: the product catalogue and the products placed on opportunities.
namespace Act.Framework.Products
{
    public partial class ProductManager : Entities.EntityManager
    {
        internal ProductManager(ActFramework framework) : base(framework, RecordType.Product, "PRODUCT")
        {
            OpportunityProductManager = new OpportunityProductManager(framework);
        }

        public OpportunityProductManager OpportunityProductManager { get; }
    }

    public partial class OpportunityProductManager : Entities.EntityManager
    {
        internal OpportunityProductManager(ActFramework framework) : base(framework, RecordType.OpportunityProduct, "OPPORTUNITY_PRODUCT") { }
    }
}
