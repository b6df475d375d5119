// Stand-in for the CRM engine's accessor record: keeps the accessor's id in the non-public field guid, where the site reads it by reflection.
using System;

namespace Act.Framework.MutableEntities
{
    public abstract partial class AccessorRecord
    {
        internal Guid guid;
    }
}
