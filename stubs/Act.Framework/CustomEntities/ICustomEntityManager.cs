// Stand-in for the CRM engine's custom record managers, as their records see them.
namespace Act.Framework.CustomEntities
{
    internal interface ICustomEntityManager
    {
        CustomEntityFieldDescriptor[] GetCustomEntityFieldDescriptors();
    }
}
