// Small working replacement of the engine SDK's change tracking: the properties a request set, so a partial update writes only those.
using System.Collections.Generic;

namespace Act.SDK.Mapping
{
    public interface IDelta
    {
        ICollection<string> ChangedProperties { get; }
    }
}
