// Small working replacement of the engine SDK's framework wrapper: resolves a mapped field to the column lookup criteria test.
using Act.Framework;
using Act.Framework.Database;
using Act.Framework.Lookups;

namespace Act.SDK.Mapping
{
    public interface IActFrameworkWrapper
    {
        /// <summary>The column behind a mapped field; throws InvalidColumnException when there is none.</summary>
        CriteriaColumn GetCriteriaColumn(ICustomFieldInfo field, string propertyName);
    }

    public class ActFrameworkWrapper : IActFrameworkWrapper
    {
        public ActFrameworkWrapper(ActFramework framework)
        {
            ActFramework = framework;
        }

        public ActFramework ActFramework { get; }

        public CriteriaColumn GetCriteriaColumn(ICustomFieldInfo field, string propertyName)
        {
            var descriptor = field?.Descriptor as DBFieldDescriptor;
            if (descriptor == null)
                throw new InvalidColumnException(string.Format("{0} field does not exists.", propertyName));
            return new CriteriaColumn(descriptor);
        }
    }
}
